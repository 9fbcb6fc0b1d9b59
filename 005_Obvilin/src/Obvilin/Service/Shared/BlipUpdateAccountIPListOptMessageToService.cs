/*
 * Immutable MessagePack message naming an IP list by Guid with a nullable opt flag, which gives
 * three states: true, false or null.
 */
using System;
using MessagePack;

namespace Obvilin.Service.Shared
{
    [MessagePackObject]
    public class BlipUpdateAccountIPListOptMessageToService : BlipMessageToService
    {
        public BlipUpdateAccountIPListOptMessageToService(Guid ipListID, bool? opt) : base()
        {
            IPListID = ipListID;
            Opt = opt;
        }

        [Key(0)]
        public Guid IPListID { get; }

        [Key(1)]
        public bool? Opt { get; }
    }
}
