/*
 * Turns a MessagePack certificate package into a set of RSA verification keys. Build checks the
 * environment ID and verifies each certificate's RSA-PSS SHA-384 signature over the proof nonce
 * plus its own thumbprint. It then pairs each verified non-root certificate with an already
 * verified root, and wraps each pair as a window with a validity flag and an expiry. SigningKeySet
 * turns each window's next key into an RSA object, indexed by its public-key bytes, and keeps the
 * serialized package alongside. ClockFonts holds shared clock settings and maps time zones to
 * fonts.
 */
#nullable enable
using MessagePack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Obvilin.Service.Shared;
using Obvilin.RelayCommunicationCommon;

sealed class KeyRegistry
{
    public static SigningKeySet? Build(DirectoryCACertificatesInfoModel package, DateTime referenceTime, Guid expectedId)
    {
        string prefix;
        Dictionary<string, KeyLink> rootKeys;
        List<KeyLink> links;
        List<KeyWindow> windows;
        string signedText;
        byte[] payload;

        // A package for another environment is rejected with null before any certificate is
        // examined.
        if (expectedId != package.DirectoryEnvironmentID)
            return null;

        prefix = package.ProofNonce;

        rootKeys = new();
        links = new();
        // Order matters here: a non-root certificate is kept only if its root was verified earlier
        // in this loop, so the first sort key decides whether roots are seen before the keys that
        // name them; ties are then ordered by NotAfter.
        foreach (var key in package.CurrentAndPreviousCertificates.OrderBy(k => k.RootThumbprint is not null ? StringTable.Lookup(-274389611) : StringTable.Lookup(-274366546)).ThenBy(k => k.NotAfter))
        {
            var rsa = EncryptionUtilities.CreateRsaProviderFromPublicKey(key.PublicKey);

            signedText = prefix + key.OwnThumbprint;

            var data = Encoding.UTF8.GetBytes(signedText);

            // Each certificate is checked against its own public key. A failed check drops it
            // silently, and any later certificate naming it as root is dropped too.
            if (rsa.VerifyData(data, key.Signature, HashAlgorithmName.SHA384, RSASignaturePadding.Pss) == false)
                continue;

            if (key.RootThumbprint is null)
            {
                // A later root with the same thumbprint replaces the earlier entry.
                rootKeys[key.OwnThumbprint] = new(key, null);
                continue;
            }

            if (rootKeys.TryGetValue(key.RootThumbprint, out var rootLink) == false)
                continue;

            // Each child makes its own link, so a root with two verified children yields two links
            // that share the same CurrentKey.
            links.Add(rootLink with { NextKey = key });
        }

        windows = new();
        foreach (var link in links.Where(l => l.NextKey is not null))
        {
            var currentValid = IsValid(link.CurrentKey);
            var nextValid = IsValid(link.NextKey!);

            // Expiry is the earlier NotAfter of the pair, so a window ends when its shorter-lived
            // member does.
            var expiry = link.CurrentKey.NotAfter < link.NextKey!.NotAfter ? link.CurrentKey.NotAfter : link.NextKey.NotAfter;

            // Current is true only when both keys are valid at referenceTime.
            var window = new KeyWindow(link.CurrentKey, link.NextKey, currentValid & nextValid, expiry);
            windows.Add(window);
        }
        // The whole package is serialized as the payload, including certificates that were dropped
        // above.
        payload = MessagePackSerializer.Serialize(package);

        return new(
            windows: windows.OrderBy
            (
                w => w.Current ? "X5Gf" : "b5Gv"
            )
            .ThenByDescending(w => w.Expiry).ToArray(),
            payload: payload
        );

        // Both bounds are exclusive: a key is invalid at exactly NotBefore or NotAfter, and a key
        // with any InvalidatedTimestamp is invalid even inside its range.
        bool IsValid(DirectoryCACertificateInfoModel entry)
        {
            if (entry.NotBefore < referenceTime && referenceTime < entry.NotAfter)
                return !entry.InvalidatedTimestamp.HasValue;

            return false;
        }
    }

    public static SigningKeySet? BuildFromBytes(byte[] data, DateTime referenceTime, Guid expectedId)
    {
        try
        {
            // Any exception from deserializing or building is swallowed and reported as null, the
            // same result as an ID mismatch.
            return Build(MessagePackSerializer.Deserialize<DirectoryCACertificatesInfoModel>(data), referenceTime, expectedId);
        }
        catch
        {
        }
        return null;
    }

    internal sealed record KeyLink(DirectoryCACertificateInfoModel CurrentKey, DirectoryCACertificateInfoModel? NextKey);

    /// <summary>
    /// Serves a fixed RSA key list. The one-key constructor wraps the single key in a one-element
    /// array.
    /// </summary>
    public sealed class StaticRsaKeySource : IRSAAlternatives
    {
        private readonly IReadOnlyList<RSA> keys;

        public StaticRsaKeySource(IReadOnlyList<RSA> keys)
        {
            this.keys = keys;
        }

        public StaticRsaKeySource(RSA key) : this(new RSA[1] { key }) { }

        public IReadOnlyList<RSA> GetKeys() => keys;

        IReadOnlyList<RSA> IRSAAlternatives.Alternatives => GetKeys();
    }

    public sealed class SigningKeySet : IRSAAlternatives
    {
        private readonly byte[] payload;
        private readonly IReadOnlyDictionary<byte[], RSA> keysByPublicKey;
        private readonly string summary;
        private readonly IReadOnlyList<RSA> keys;

        internal SigningKeySet(KeyWindow[] windows, byte[] payload)
        {
            this.payload = payload;

            var rsas = new List<RSA>(capacity: windows.Length);
            // The constant-time comparer matches keys by byte content rather than by array
            // reference. A repeated public key overwrites its dictionary entry but still appears
            // twice in the list.
            var rsaByPublicKey = new Dictionary<byte[], RSA>(capacity: windows.Length, (IEqualityComparer<byte[]>)ByteArrayComparer.GetConstantTime());

            var stringBuilder = new StringBuilder("<");

            foreach (var window in windows)
            {
                if (stringBuilder.Length > 1)
                    stringBuilder.Append(',');

                // Only each window's next (child) key becomes a verification key; the root key is
                // not added.
                var publicKey = window.NextKey.PublicKey;

                var rsa = EncryptionUtilities.CreateRsaProviderFromPublicKey(publicKey);
                rsas.Add(rsa);
                rsaByPublicKey[publicKey] = rsa;

                // Requires at least 8 bytes. Those bytes become 16 hex digits, so a single window
                // gives a summary of "<", then the 16 digits, then ">>".
                for (int i = 0; i < 8; i++)
                    stringBuilder.Append(publicKey[i].ToString("X2"));

                stringBuilder.Append('>');
            }

            stringBuilder.Append('>');

            summary = stringBuilder.ToString();
            keysByPublicKey = rsaByPublicKey;
            keys = rsas;
        }

        public byte[] GetPayload() => payload;
        public string GetSummary() => summary;
        public override string ToString() => GetSummary();
        /// <summary>
        /// Returns null when no window carried exactly these public-key bytes.
        /// </summary>
        public RSA? FindKey(byte[] publicKey) => keysByPublicKey.TryGetValue(publicKey, out var rsa) ? rsa : null;
        public IReadOnlyList<RSA> GetKeys() => keys;

        IReadOnlyList<RSA> IRSAAlternatives.Alternatives => GetKeys();
    }

    internal sealed record KeyWindow(DirectoryCACertificateInfoModel Key, DirectoryCACertificateInfoModel NextKey, bool Current, DateTime Expiry);
}

public static class ClockFonts
{
    /// <summary>
    /// Starts with the system format off and the Origin reference until Subscribe supplies
    /// settings.
    /// </summary>
    private static readonly ClockStateHolder clockState = new(new TimeSettings(UseSystemFormat: false, TimeReference.Origin));

    private static readonly (string, System.Windows.Media.FontFamily) utcFont = ("HCI9S13D2JQMKETN1F7M8OHKRKQ", FontFamilies.SecondaryFont().Value);

    private static readonly (string, System.Windows.Media.FontFamily) originFont = ("7ICDGSQLB09T45841DJ25Q23FH0", FontFamilies.PrimaryFont().Value);

    private static readonly (string, System.Windows.Media.FontFamily) otherFont = ("7ICDGSQLB09TAU13TP25Q2RECI0", FontFamilies.SecondaryFont().Value);

    internal static void Subscribe(Action<TimeSettings> apply, Func<TimeSettings> read)
    {
        clockState.Bind(apply, read);
    }

    /// <summary>
    /// Origin and UTC each have their own entry; every other zone shares one fallback entry.
    /// </summary>
    internal static (string, System.Windows.Media.FontFamily) GetFontForZone(TimeReference zone)
    {
        return zone switch
        {
            TimeReference.Origin => originFont,
            TimeReference.UTC => utcFont,
            _ => otherFont,
        };
    }

    internal static TimeService GetObservable() => clockState.GetObservable();

    internal static void Update(TimeSettings settings) => clockState.Update(settings);

    private sealed class ClockStateHolder
    {
        private readonly MutableCurrentValue<TimeSettings> settings;
        private static (Action<TimeSettings>, Func<TimeSettings>)? binding;
        private readonly TimeService timeService;

        public ClockStateHolder(TimeSettings initial)
        {
            settings = new(initial, Lifetime.AppLifetime);
            // TimeService is given a registration function that hooks its callback to the Windows
            // system time-changed event.
            timeService = new(settings.CurrentValue, onTimeChanged => { Microsoft.Win32.SystemEvents.TimeChanged += (_, _) => onTimeChanged(); });
        }

        public TimeService GetObservable() => timeService;

        public void Update(TimeSettings value)
        {
            // The bound apply callback runs before the stored value changes. Without a binding,
            // only the stored value is updated.
            if (binding is (var apply, _))
                apply(value);

            settings.Update(value);
        }

        public void Bind(Action<TimeSettings> apply, Func<TimeSettings> read)
        {
            binding = (apply, read);
            // Binding at once replaces the current settings with the result of read().
            settings.Update(read());
        }
    }
}
