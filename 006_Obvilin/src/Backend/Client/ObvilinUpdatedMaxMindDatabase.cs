/*
 * Pairs a byte payload with its sha256 string for MessagePack serialization.
 */
using MessagePack;
using Newtonsoft.Json;

#nullable disable

namespace Obvilin.Backend.Client
{
    /// <summary>
    /// Keys 0 and 1 set wire positions; renumbering breaks existing payloads.
    /// </summary>
    [MessagePackObject()]
    internal record ObvilinUpdatedMaxMindDatabase
    (
        [property: Key(0)]
        byte[] data,
        [property: Key(1)]
        string sha256
    )
    {
    }
}
