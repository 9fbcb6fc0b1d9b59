using System.Linq;
using System.Net;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;
using Xunit;

namespace Obvilin.Client.Tests
{
    public class IPRangeTests
    {
        [Fact]
        public void ParsesRangeCidrAndSingleAddress()
        {
            IIPRange parsed;
            Assert.Equal(IPRangeParseAttempt.IPAddressRange, IPRange.TryParse("10.0.0.5-10.0.0.9", out parsed));
            Assert.Equal("10.0.0.5-10.0.0.9", parsed.ToString());
            Assert.Equal(IPRangeParseAttempt.IPAddressCIDR, IPRange.TryParse("192.168.4.0/22", out parsed));
            Assert.Equal("192.168.4.0-192.168.7.255", parsed.ToString());
            Assert.Equal(IPRangeParseAttempt.IPAddress, IPRange.TryParse("8.8.8.8", out parsed));
            Assert.True(((IPRange)parsed).CoversSingleAddress);
        }

        [Theory]
        [InlineData("10.0.0.9-10.0.0.5")]
        [InlineData("10.0.0")]
        [InlineData("::1")]
        [InlineData("")]
        [InlineData("10.0.0.1-10.0.0.300")]
        [InlineData("10.0.0.0/33")]
        public void RejectsReversedShortAndNonIPv4Input(string text)
        {
            IIPRange parsed;
            Assert.Equal(IPRangeParseAttempt.Failed, IPRange.TryParse(text, out parsed));
            Assert.Null(parsed);
        }

        [Fact]
        public void CuttingARangeOutSplitsAndTrimsAtTheEdges()
        {
            var range = IPRange.TryParse("10.0.0.0-10.0.0.255");
            Assert.Equal(new[] { "10.0.0.0-10.0.0.9", "10.0.0.21-10.0.0.255" },
                range.RangesWithoutIPRange(IPRange.TryParse("10.0.0.10-10.0.0.20")).Select(r => r.ToString()));
            Assert.Equal(new[] { "10.0.0.1-10.0.0.255" },
                range.RangesWithoutIPAddress(IPAddress.Parse("10.0.0.0")).Select(r => r.ToString()));
            Assert.Empty(range.RangesWithoutIPRange(IPRange.TryParse("9.0.0.0-11.0.0.0")));
            Assert.Equal(new[] { "10.0.0.0/24" }, range.GetCIDRMasks().Select(m => m.ToString()));
        }

        [Fact]
        public void CuttingARangeThatSharesAnEdgeKeepsTheRest()
        {
            var range = IPRange.TryParse("10.0.0.10-10.0.0.20");
            Assert.Equal(new[] { "10.0.0.11-10.0.0.20" },
                range.RangesWithoutIPRange(IPRange.TryParse("10.0.0.0-10.0.0.10")).Select(r => r.ToString()));
            Assert.Equal(new[] { "10.0.0.10-10.0.0.19" },
                range.RangesWithoutIPRange(IPRange.TryParse("10.0.0.20-10.0.0.30")).Select(r => r.ToString()));
        }

        [Fact]
        public void BagRemovesOverlapAndAnswersMembership()
        {
            var bag = new IPBag(new[] { IPRange.TryParse("10.0.0.0/24"), IPRange.TryParse("172.16.0.1") });
            bag.RemoveOverlap(IPRange.TryParse("10.0.0.128/25"));
            Assert.True(bag.Contains(IPAddress.Parse("10.0.0.127")));
            Assert.False(bag.Contains(IPAddress.Parse("10.0.0.128")));
            Assert.True(bag.ContainsExactDuplicateOfRange(IPRange.TryParse("172.16.0.1")));
            Assert.False(bag.ContainsOverlap(IPRange.TryParse("10.0.0.200-10.0.1.0")));
        }
    }
}
