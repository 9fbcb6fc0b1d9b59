using System;
using System.Text;

/// <summary>
/// An encoding defined by two span conversions; with write unset they only count.
/// </summary>
internal abstract class TranscodingEncoding : Encoding
{
    protected abstract int EncodeCore(ReadOnlySpan<char> chars, Span<byte> bytes, bool write);

    protected abstract int DecodeCore(ReadOnlySpan<byte> bytes, Span<char> chars, bool write);

    public override int GetByteCount(char[] chars, int index, int count) => EncodeCore(chars.AsSpan(index, count), Span<byte>.Empty, false);

    public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) => EncodeCore(chars.AsSpan(charIndex, charCount), bytes.AsSpan(byteIndex), true);

    public override int GetCharCount(byte[] bytes, int index, int count) => DecodeCore(bytes.AsSpan(index, count), Span<char>.Empty, false);

    public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) => DecodeCore(bytes.AsSpan(byteIndex, byteCount), chars.AsSpan(charIndex), true);
}
