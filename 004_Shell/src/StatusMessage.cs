using Newtonsoft.Json;

/// <summary>
/// Represents a status message with its level, text and id.
/// </summary>
[JsonObject]
public sealed class StatusMessage
{
    /// <summary>
    /// Parameterless constructor so Json.NET can create the object and then fill the settable
    /// properties.
    /// </summary>
    public StatusMessage()
    {
    }

    /// <summary>
    /// The level of the message.
    /// </summary>
    [JsonProperty("level")]
    public string Level { get; set; }

    /// <summary>
    /// The text of the message.
    /// </summary>
    [JsonProperty("text")]
    public string Text { get; set; }

    /// <summary>
    /// The id of the message.
    /// </summary>
    [JsonProperty("id")]
    public string Id { get; set; }
} // class StatusMessage
