/*
 * MessagePack message that links an authentication ticket to a label and an optional token, at
 * keys 0 to 2. Token may be null.
 */
using System;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

[MessagePackObject(false)]
public sealed class ProfileLink : MessageBase2
{
    public ProfileLink(AuthenticationTicket profile, String label, String? token)
    {
        Profile = profile;
        Label = label;
        Token = token;
    }

    [Key(0)]
    public AuthenticationTicket Profile
    {
        get;
    }

    [Key(1)]
    public String Label
    {
        get;
    }

    [Key(2)]
    public String? Token
    {
        get;
    }
}
