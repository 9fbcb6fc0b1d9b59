/*
 * Serializes message objects with MessagePack and attaches detached signatures, so a receiver can
 * get a typed value back and check who signed it. One pair of wrapper classes uses a Sodium key
 * pair, and the other uses an RSA key with SHA-384 and PSS padding. The RSA path also checks that
 * the key carried inside the contents matches the verifying key, through a hook that must be
 * installed first. EncryptedPayload signs a model, builds request objects through a reflection
 * constructor cache, and verifies against one or several RSA keys. ByteArrayComparer lets byte
 * arrays act as dictionary keys, comparing either in fixed time or byte by byte.
 */
using MessagePack;
using Sodium;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;

namespace Obvilin.RelayCommunicationCommon
{
    /// <summary>
    /// Holds serialized bytes together with a detached signature over exactly those bytes, so
    /// verification never depends on serializing the value again.
    /// </summary>
    [MessagePackObject]
    public class SignatureAndContents<T> where T : class, ISignedContents
    {
        /// <summary>
        /// Used when deserializing. The bytes are stored as received and nothing is checked until
        /// ReadFromContents runs.
        /// </summary>
        [SerializationConstructor]
        public SignatureAndContents(byte[] contents, byte[] signature)
        {
            this.Contents = contents;
            this.Signature = signature;
        }
        /// <summary>
        /// Serializes first and signs the resulting bytes, so the signature covers the exact byte
        /// sequence later stored in Contents.
        /// </summary>
        public SignatureAndContents(T item, KeyPair keyPair)
        {
            byte[] contents = MessagePackSerializer.Serialize(item);
            byte[] signature = PublicKeyAuth.SignDetached(contents, keyPair.PrivateKey);
            this.Contents = contents;
            this.Signature = signature;
        }

        [Key(0)]
        public byte[] Contents { get; }
        [Key(1)]
        public byte[] Signature { get; }

        /// <summary>
        /// Deserializes before verifying because the public key is read out of the contents. It
        /// returns null when the signature does not match. A non-null result only shows that the
        /// signer held the private key matching the embedded key; the caller still has to decide
        /// whether that key is acceptable.
        /// </summary>
        public T ReadFromContents()
        {
            T contentsKey = MessagePackSerializer.Deserialize<T>(this.Contents);
            if (this.Verify(contentsKey.PublicKeyForSignature))
            {
                return contentsKey;
            }
            return null;
        }

        private bool Verify(byte[] publicKey)
        {
            return PublicKeyAuth.VerifyDetached(this.Signature, this.Contents, publicKey);
        }
    }

    [MessagePackObject]
    public class SignatureAndContentsNodeKey<T> where T : class, ISignedContentsNodeSignature
    {
        [SerializationConstructor]
        public SignatureAndContentsNodeKey(byte[] contents, byte[] signature)
        {
            this.Contents = contents;
            this.Signature = signature;
        }
        /// <summary>
        /// The RSA parameters used here (SHA-384, PSS) must match those used in
        /// VerifyAndCheckSameKey, or every verification fails.
        /// </summary>
        public SignatureAndContentsNodeKey(T item, RSA rsa)
        {
            byte[] contents = MessagePackSerializer.Serialize(item);
            byte[] signature = rsa.SignData(contents, HashAlgorithmName.SHA384, RSASignaturePadding.Pss);
            this.Contents = contents;
            this.Signature = signature;
        }

        [Key(0)]
        public byte[] Contents { get; }
        [Key(1)]
        public byte[] Signature { get; }

        /// <summary>
        /// Returns null unless the signature verifies with this RSA key and the key embedded in the
        /// contents equals this key's public key bytes.
        /// </summary>
        public T ReadFromContentsVerifySameKey(RSA rsa)
        {
            T data = MessagePackSerializer.Deserialize<T>(this.Contents);
            if (this.VerifyAndCheckSameKey(data.PublicNodeKeyForSignature, rsa))
            {
                return data;
            }
            return null;
        }

        /// <summary>
        /// Performs no signature check, so the result may come from any sender.
        /// </summary>
        public T ReadFromContentsWithoutVerifying()
        {
            return MessagePackSerializer.Deserialize<T>(this.Contents);
        }

        /// <summary>
        /// Both checks must pass, and the key comparison runs only after the signature is valid.
        /// CryptoHooksGetPublicKey throws if the hooks were never set.
        /// </summary>
        private bool VerifyAndCheckSameKey(byte[] publicKey, RSA rsa)
        {
            bool verify = rsa.VerifyData(this.Contents, this.Signature, HashAlgorithmName.SHA384, RSASignaturePadding.Pss);
            if (verify)
            {
                byte[] rsaPublicKey = rsa.CryptoHooksGetPublicKey();
                return Sodium.Utilities.Compare(publicKey, rsaPublicKey);
            }
            return verify;
        }
    }

    /// <summary>
    /// Process-wide state. Set must be called before any CryptoHooksGetPublicKey call, and a later
    /// Set replaces the earlier hooks.
    /// </summary>
    internal static class RSACryptoHooks
    {
        static bool _hasSet = false;
        static IRSACryptoHooks? _cryptoHooks;
        internal static void Set(IRSACryptoHooks cryptoHooks)
        {
            _cryptoHooks = cryptoHooks;
            _hasSet = true;
        }

        internal static byte[] CryptoHooksGetPublicKey(this RSA rsa)
        {
            ThrowUnlessHasBeenSet();
            return _cryptoHooks!.GetPublicKey(rsa);
        }

        private static void ThrowUnlessHasBeenSet()
        {
            if (_hasSet == false)
                throw new InvalidOperationException($"Has not initialized {nameof(RSACryptoHooks)}");
        }
    }

    public static class EncryptedPayload
    {
        /// <summary>
        /// Returns the signature along with the exact bytes it covers. Callers should send these
        /// bytes rather than serializing the model again.
        /// </summary>
        public static (byte[] signature, byte[] signedData) SignedData<TData>(this TData data, RSA rsa) where TData : ISignedDataModel
        {
            var signed = MessagePackSerializer.Serialize(data);
            return (rsa.SignData(signed, HashAlgorithmName.SHA384, RSASignaturePadding.Pss), signed);
        }

        /// <summary>
        /// Keyed by request type, so the reflection lookup of the constructor runs once per type
        /// and later calls reuse the stored factory.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Func<SignedDataConstructionArguments, object>> _signedDataConstructors =
            new ConcurrentDictionary<Type, Func<SignedDataConstructionArguments, object>>();

        /// <summary>
        /// TRequest needs a constructor taking three byte arrays in the order public key, signed
        /// data, signature. The factory passes the arguments in that order.
        /// </summary>
        public static TRequest ConstructSignedData<TData, TRequest>(this TData data, RSA rsa, byte[] publicKey) where TData : ISignedDataModel 
            where TRequest : IMessagePackSignedContents<TData>
        {
            var (signature, signed) = data.SignedData(rsa);
            return (TRequest)_signedDataConstructors.GetOrAdd(typeof(TRequest), new Func<Type, Func<SignedDataConstructionArguments, object>>(type => {
                var ctor = type.GetConstructor(new Type[] { typeof(byte[]), typeof(byte[]), typeof(byte[]) });
                return new Func<SignedDataConstructionArguments, object>(args =>
                {
                    var val = ctor.Invoke(new object[] { args.PublicKey, args.SignedData, args.Signature });
                    return val is TRequest A ? A : null;
                });
            })).Invoke(new SignedDataConstructionArguments(publicKey, signed, signature));
        }

        public static (bool verified, TData data) UnwrapAndVerifySignedData<TData>(this IMessagePackSignedContents<TData> obj, RSA rsa) 
            where TData : ISignedDataModel
            => obj.SignedData.UnwrapAndVerifySignedData<TData>(rsa, obj.Signature);

        public static (bool verified, TData data) UnwrapAndVerifySignedData<TData>(this IMessagePackSignedContents<TData> obj, IRSAAlternatives rsaAlternatives)
            where TData : ISignedDataModel
            => obj.SignedData.UnwrapAndVerifySignedData<TData>(rsaAlternatives, obj.Signature);

        public static TData UnwrapWithoutVerifyingSignedData<TData>(this byte[] bytes) where TData : ISignedDataModel
            => MessagePackSerializer.Deserialize<TData>(bytes);

        public static TData UnwrapWithoutVerifyingSignedData<TData>(this IMessagePackSignedContents<TData> obj)
            where TData : ISignedDataModel
            => obj.SignedData.UnwrapWithoutVerifyingSignedData<TData>();

        /// <summary>
        /// Deserializes before verifying, so data is returned even when verified is false, and
        /// callers must check the flag.
        /// </summary>
        public static (bool verified, TData data) UnwrapAndVerifySignedData<TData>(this byte[] bytes, RSA rsa, byte[] signature) where TData : ISignedDataModel
        {
            var data = MessagePackSerializer.Deserialize<TData>(bytes);
            return (rsa.VerifyData(bytes, signature, HashAlgorithmName.SHA384, RSASignaturePadding.Pss), data);
        }

        /// <summary>
        /// Tries each alternative key in order and stops at the first one that verifies. For
        /// example, with three keys where only the second matches, it returns (true, data) without
        /// trying the third. If none match, it returns (false, data).
        /// </summary>
        public static (bool verified, TData data) UnwrapAndVerifySignedData<TData>(this byte[] bytes, IRSAAlternatives rsaAlternatives, byte[] signature) where TData : ISignedDataModel
        {
            var data = MessagePackSerializer.Deserialize<TData>(bytes);
            foreach (var alt in rsaAlternatives.Alternatives)
            {
                var valid = alt.VerifyData(bytes, signature, HashAlgorithmName.SHA384, RSASignaturePadding.Pss);
                if (valid)
                    return (valid, data);
            }
            return (false, data);
        }

        private record SignedDataConstructionArguments(byte[] PublicKey, byte[] SignedData, byte[] Signature);
    }

    /// <summary>
    /// Exposes two shared instances only, because the constructor is private.
    /// </summary>
    public class ByteArrayComparer : IEqualityComparer<byte[]>
    {
        readonly bool _fixedTimeEquals;

        public static ByteArrayComparer InstanceCryptoFixedTimeEquals { get; } = new ByteArrayComparer(true);
        public static ByteArrayComparer InstanceNonCryptoEquals { get; } = new ByteArrayComparer(false);


        private ByteArrayComparer(bool fixedTimeEquals)
        {
            this._fixedTimeEquals = fixedTimeEquals;
        }

        /// <summary>
        /// The fixed-time branch takes the same time wherever the arrays differ, while the other
        /// branch returns at the first mismatch. For example, {1,2,3} against {1,9,3} returns false
        /// at index 1. Arrays of different lengths are unequal in both branches.
        /// </summary>
        public bool Equals(byte[] x, byte[] y)
        {
            if (this._fixedTimeEquals)
            {
                return CryptographicOperations.FixedTimeEquals(x, y);
            }
            else
            {
                if (x.Length != y.Length)
                    return false;
                if (x.Length <= 0)
                    return true;
                for(int i=0; i<x.Length; i++)
                {
                    byte xIndexedValue = x[i];
                    byte yIndexedValue = y[i];
                    if(xIndexedValue != yIndexedValue)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Mixes in the length and every byte, so the hash does not depend on the comparison mode
        /// and equal arrays always hash equally.
        /// </summary>
        public int GetHashCode(byte[] obj)
        {
            HashCode hashCode = new HashCode();
            hashCode.Add(obj.Length);
            foreach (byte b in obj)
                hashCode.Add(b);
            return hashCode.ToHashCode();
        }
    }
}
