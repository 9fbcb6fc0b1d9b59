using System;

/// <summary>
/// The identity a service session is signed in with: its state, and the signed-in record in full
/// (id, organisation, name) and in short (id, name) when known.
/// </summary>
public interface AuthChallenge
{
    DefaultMarker GetState();

    (Guid, string, string)? FullRecord { get; }

    (Guid, string)? ShortRecord { get; }
}
