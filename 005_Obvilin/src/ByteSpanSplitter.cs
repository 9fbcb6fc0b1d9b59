using System;
using System.Text;

/// <summary>
/// Splits text into its lines without copying them.
/// </summary>
internal static class ByteSpanSplitter
{
    public static SpanLineEnumerator SplitLines(string text) => text.AsSpan().EnumerateLines();
}
