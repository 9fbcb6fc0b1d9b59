/*
 * Immutable record pairing a status color with a description; RelayID defaults to null when
 * omitted.
 */
using System.Runtime;
using Obvilin.RelayNodeCommon;
using Newtonsoft.Json;

namespace Obvilin.RelayNode.NodeClientCommon
{
    public record RelayStatus(RelayStatusColor Color, string Description, string? RelayID = null);
}
