using System;
using System.IO;
using System.Reflection;

/// <summary>
/// The console's embedded resources, read from the running assembly.
/// </summary>
internal sealed class ResourceProvider
{
    public Assembly CurrentAssembly() => typeof(ResourceProvider).Assembly;
}

internal static class ManifestResources
{
    /// <summary>
    /// A text resource by its name; Absent when the assembly has none of that name.
    /// </summary>
    public static Maybe<string> GetManifestResourceString(this Assembly assembly, string name)
    {
        using var stream = assembly.GetManifestResourceStream(name);
        if (stream is null)
        {
            return Maybe<string>.Absent();
        }

        using var reader = new StreamReader(stream);
        return Maybe<string>.Of(reader.ReadToEnd().Trim());
    }

    public static T GetValueOrThrow<T>(this Maybe<T> maybe)
        => maybe.GetStatus() == MaybeStatus.Present ? maybe.GetValue() : throw new InvalidOperationException(maybe.GetStatus().ToString());
}
