using System;
using System.Collections.Generic;

/// <summary>
/// Sign-ups the directory accepted whose account the user has not signed in to yet, each with the
/// time after which it is dropped.
/// </summary>
internal sealed class PendingSignUps
{
    private readonly List<Entry> entries = new();

    internal sealed record Entry(string Email, string Password, DateTime ExpiresUtc);

    /// <summary>
    /// Keeps a sign-up until it expires; expired ones are dropped first.
    /// </summary>
    public Entry Add(string email, string password, DateTime expiresUtc)
    {
        lock (entries)
        {
            entries.RemoveAll(e => e.ExpiresUtc <= DateTime.UtcNow);
            var entry = new Entry(email, password, expiresUtc);
            entries.Add(entry);
            return entry;
        }
    }

    /// <summary>
    /// The user went on to the sign-in with it.
    /// </summary>
    public void Remove(Entry entry)
    {
        lock (entries)
        {
            entries.Remove(entry);
        }
    }
}
