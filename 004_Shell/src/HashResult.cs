/// <summary>
/// The digests of one input, each as lowercase hex.
/// </summary>
internal sealed record HashResult(string Sha1, string Sha256, string Md5, string Custom);
