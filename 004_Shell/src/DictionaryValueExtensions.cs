#nullable enable
using System;
using System.Globalization;

public static class DictionaryValueExtensions {
    /// <summary>
    /// Returns null both when the key is absent and when the text is not a valid GUID, so callers
    /// cannot tell the two apart.
    /// </summary>
    public static Guid? GetGuid(this SourceInfo source, string key) {
        if (!source.Metadata.TryGetValue(key, out var text)) {
            return null;
        }
        if (!Guid.TryParse(text, out var value)) {
            return null;
        }
        return value;
    }

    public static int? GetInt(this SourceInfo source, string key) {
        if (!source.Metadata.TryGetValue(key, out var text)) {
            return null;
        }
        // Parsing uses invariant culture with NumberStyles.Any. For example, "1,000" parses to
        // 1000, while overflow or bad text gives null.
        if (!int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var value)) {
            return null;
        }
        return value;
    }

    public static string? GetString(this SourceInfo source, string key) {
        if (!source.Metadata.TryGetValue(key, out var text)) {
            return null;
        }
        return text;
    }
}
