#nullable enable
using System;
using System.Text.RegularExpressions;

internal sealed class ServiceUrl
{
  private readonly string baseUrl;

  public ServiceUrl (string url)
  {
    // Trailing slashes are removed so that joining with a path starting with '/' gives exactly one
    // slash.
    baseUrl = url.TrimEnd ('/');
  }

  private static Regex hostPattern = new Regex (StringTable.Lookup (-274346118), RegexOptions.Compiled);

  public static ServiceUrl? TryCreate (string host)
  {
    // Hosts longer than 255 characters are rejected even if the pattern matches.
    if (!hostPattern.IsMatch (host) || host.Length > 255)
      return null;

    return new ServiceUrl (new UriBuilder (StringTable.Lookup (-274345989), host).ToString());
  }

  public string ResolvePath (string path)
  {
    if (path == null)
      throw new ArgumentNullException (StringTable.Lookup (-274346009));

    if (!path.StartsWith ('/'))
      throw new ArgumentException (StringTable.Lookup (-274346004) + path, StringTable.Lookup (-274346435));

    // A path containing the separator is not joined to the base URL; the part after the separator
    // is placed before the part before it.
    if (path.Contains (StringTable.Lookup (-274346454)))
    {
      var parts = path.Split (StringTable.Lookup (-274346454), StringSplitOptions.None);
      var first = parts[0];
      return parts[1] + first;
    }

    return baseUrl + path;
  }
}
