using System.Net;
using Obvilin.Common;
using Xunit;

namespace Obvilin.Service.Tests
{
    public class IPRangeTests
    {
        [Fact]
        public void ABlockRangeThatStartsOnTheLastSafelistedAddressKeepsTheRest()
        {
            var block = new IPSpan(IPAddress.Parse("203.0.113.10"), IPAddress.Parse("203.0.113.20"));

            var rest = Assert.Single(block.Exclude(new IPSpan(IPAddress.Parse("203.0.113.0"), IPAddress.Parse("203.0.113.10"))));
            Assert.Equal((IPAddress.Parse("203.0.113.11"), IPAddress.Parse("203.0.113.20")), (rest.StartAddress(), rest.EndAddress()));
        }

        [Fact]
        public void MergingARangeInsideAWiderOneKeepsTheWiderEnd()
        {
            var merged = Assert.Single(IPRange.Merge(new IPRange[]
            {
                new IPSpan(IPAddress.Parse("198.51.100.0"), IPAddress.Parse("198.51.100.255")),
                new IPSpan(IPAddress.Parse("198.51.100.10"), IPAddress.Parse("198.51.100.20")),
            }));
            Assert.Equal((IPAddress.Parse("198.51.100.0"), IPAddress.Parse("198.51.100.255")), (merged.StartAddress(), merged.EndAddress()));
        }
    }
}
