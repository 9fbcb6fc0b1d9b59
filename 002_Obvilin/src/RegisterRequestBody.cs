using System;
using Newtonsoft.Json;

[JsonObjectAttribute]
public sealed class RegisterRequestBody
{
    private Guid remoteStatusAccountId;
    private Guid nodeId;

    public RegisterRequestBody()
    {
    }

    /// <summary>
    /// These JSON names are the wire format. Renaming the C# property leaves the payload unchanged,
    /// but editing the attribute string changes it.
    /// </summary>
    [JsonPropertyAttribute("remoteStatusAccountID")]
    public Guid RemoteStatusAccountID
    {
        get
        {
            return remoteStatusAccountId;
        }
        set
        {
            remoteStatusAccountId = value;
        }
    }

    [JsonPropertyAttribute("nodeID")]
    public Guid NodeID
    {
        get
        {
            return nodeId;
        }
        set
        {
            nodeId = value;
        }
    }
}
