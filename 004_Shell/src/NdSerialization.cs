/*
 * Converts ConfigEntry lists to and from MessagePack bytes. A single entry is written as a
 * one-element array, so Deserialize reads both forms the same way. Empty input or any
 * deserialization exception gives an empty list.
 */
using System;
using System.Collections.Generic;
using MessagePack;

internal static class NdSerialization {
    public static byte[] Serialize(IReadOnlyList<ConfigEntry> entries) {
        return MessagePackSerializer.Serialize(entries);
    }
    public static byte[] Serialize(ConfigEntry entry) {
        return MessagePackSerializer.Serialize(new[] { entry });
    }
    public static IReadOnlyList<ConfigEntry> Deserialize(byte[] data) {
        if (data.Length == 0) {
            return Array.Empty<ConfigEntry>();
        }
        try {
            return MessagePackSerializer.Deserialize<IReadOnlyList<ConfigEntry>>(data);
        } catch (Exception) {
            return Array.Empty<ConfigEntry>();
        }
    }
}
