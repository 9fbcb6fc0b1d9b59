/*
 * Reply holding one Confirmed flag as a one-element MessagePack array; the type has no other field
 * to explain a false result.
 */
using MessagePack;
using System.Reactive;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Backend.Client
{
    [MessagePackObject(keyAsPropertyName: false)]
    public class DirectoryConfirmLicenseCheckResponseModel : IMessagePackModelObject
    {
        public DirectoryConfirmLicenseCheckResponseModel(bool confirmed)
        {
            this.Confirmed = confirmed;
        }

        [Key(0)]
        public bool Confirmed { get; }
    }
}
