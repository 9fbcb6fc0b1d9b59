using System;
using System.Windows;
using Newtonsoft.Json;

internal static class ClipboardSerializer
{
    public static void SaveToClipboard(ClipboardPayload payload, DataObject dataObject)
    {
        var serialized = JsonConvert.SerializeObject(payload);
        // This custom format name has to match the one read in LoadFromClipboard.
        dataObject.SetData(StringTable.Lookup(-274390377), serialized, false);
    }

    public static ClipboardPayload? LoadFromClipboard(IDataObject dataObject)
    {
        // Returns null when the format is absent, the data is not a string, or the JSON fails to
        // parse.
        if (dataObject.GetDataPresent(StringTable.Lookup(-274390377), false))
        {
            if (dataObject.GetData(StringTable.Lookup(-274390377), false) is string json)
            {
                try
                {
                    return JsonConvert.DeserializeObject<ClipboardPayload>(json);
                }
                catch { }
            }
        }

        return null;
    }

    [JsonObject]
    public sealed class ClipboardPayload
    {
        /// <summary>
        /// The short JSON names are the clipboard contract; renaming them breaks reading earlier
        /// payloads.
        /// </summary>
        [JsonProperty("l")]
        public Guid FirstId { get; set; }

        [JsonProperty("c")]
        public Guid SecondId { get; set; }

        [JsonProperty("s")]
        public Guid ThirdId { get; set; }
    }
}
