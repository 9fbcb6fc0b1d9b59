/*
 * Immutable internal record holding a tunnel's Guid together with the info about that tunnel's
 * other participant.
 */
using System;
using Obvilin.RelayNodeCommon;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace Obvilin.RelayNode.NodeClientCommon
{
    internal record RelayTunnelPossibleReplacementInfo(
        Guid TunnelID,
        TunnelParticipantInfo OtherParticipantInfo);
}
