using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32.SafeHandles;

/// <summary>
/// The CNG calls NativeCipherContext makes (ncrypt.dll, Windows Vista and later).
/// </summary>
internal static class NativeCrypto
{
    /// <summary>
    /// BCRYPT_RSAKEY_BLOB: the header of an RSA key blob, followed by the exponent and the modulus.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct KeyBlobHeader
    {
        public uint Magic;
        public int BitLength;
        public int PublicExponentLength;
        public int ModulusLength;
        public int Prime1Length;
        public int Prime2Length;
    }

    internal sealed class SafeKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeKeyHandle() : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return FreeObject(handle) == 0;
        }
    }

    internal sealed class SafeCipherHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeCipherHandle() : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return FreeObject(handle) == 0;
        }
    }

    public static void CheckStatus(int status)
    {
        if (status != 0) throw new CryptographicException(status);
    }

    [DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
    public static extern int OpenStorageProvider(out SafeKeyHandle provider, string providerName, uint flags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
    public static extern int ImportKey(SafeKeyHandle provider, IntPtr importKey, string blobType, IntPtr parameterList,
        out SafeCipherHandle key, byte[] data, int dataLength, uint flags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptEncrypt")]
    public static extern int Encrypt(SafeCipherHandle key, byte[] input, int inputLength, IntPtr paddingInfo,
        byte[] output, int outputLength, out int written, uint flags);

    [DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject")]
    private static extern int FreeObject(IntPtr handle);
}
