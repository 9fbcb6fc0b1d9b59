/*
 * Carries a write request of three strings whose JSON field names come from the JsonProperty
 * attributes, not from the C# property names.
 */
using Newtonsoft.Json;

[JsonObject]
public sealed class BucketWriteRequest
{
    [JsonProperty("bucketID")]
    public string BucketId { get; set; }

    [JsonProperty("writeKey")]
    public string WriteKey { get; set; }

    [JsonProperty("newValue")]
    public string NewValue { get; set; }
}
