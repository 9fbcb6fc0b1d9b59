internal static class CountExtensions
{
  /// <summary>
  /// For example, 1 gives "1 s", 0 with zero set gives zero, and 0 or 2 otherwise give "0 p" or "2
  /// p".
  /// </summary>
  public static string FormatCount(this int n, string s, string p, string? zero)
    => (n == 1) ? $"{n} {s}" :
      ((n == 0) && (zero is not null)) ? zero :
      $"{n} {p}";
}
