#nullable enable
using System;

/// <summary>
/// Settings the engine reads and writes by name. Which of the numbered settings each of them is
/// cannot be told from the sources (their keys are hidden strings), so each is kept under its own
/// name and loaded on first use.
/// </summary>
internal sealed partial class SettingsStore
{
    private TextSetting? _blockingProvider;
    private TextSetting? _activeBlockingProvider;
    private DateSetting? _latestGeoIpUpdateCheck;
    private TextSetting? _localNetwork;
    private TextSetting? _nickname;
    private TextSetting? _color;
    private TextSetting? _notes;
    private TextSetting? _maxMindAccountId;
    private TextSetting? _maxMindLicenseKey;
    private TextSetting? _globalBlockListDays;
    private FlagSetting? _allowLoopback;
    private FlagSetting? _trialFlag;
    private TextSetting? _licenseStep;
    private BlobSetting? _activityNonce;
    private BlobSetting? _activitySecret;
    private BlobSetting? _pendingLicense;
    private TextSetting? _pendingTokenId;

    private T Named<T>(ref T? setting, Func<T> create) where T : SettingBinding
    {
        if (setting == null)
        {
            setting = create();
            setting.Load();
        }
        return setting;
    }

    private TextSetting NamedText(ref TextSetting? setting, string name) => Named(ref setting, () => new TextSetting(_database, name, null));

    private BlobSetting NamedBlob(ref BlobSetting? setting, string name) => Named(ref setting, () => new BlobSetting(_database, name, null));

    private FlagSetting NamedFlag(ref FlagSetting? setting, string name) => Named(ref setting, () => new FlagSetting(_database, name, false));

    public StateObservable<string?> BlockingProvider => NamedText(ref _blockingProvider, nameof(BlockingProvider)).Value;

    public string? GetBlockingProvider() => BlockingProvider.Value();

    public void SetBlockingProvider(string? value) => NamedText(ref _blockingProvider, nameof(BlockingProvider)).SetValue(value);

    public StateObservable<string?> ActiveBlockingProvider => NamedText(ref _activeBlockingProvider, nameof(ActiveBlockingProvider)).Value;

    public StateObservable<DateTime?> LatestGeoIpUpdateCheck => Named(ref _latestGeoIpUpdateCheck, () => new DateSetting(_database, nameof(LatestGeoIpUpdateCheck))).GetValue();

    public StateObservable<string?> LocalNetwork => NamedText(ref _localNetwork, nameof(LocalNetwork)).Value;

    public StateObservable<string?> Nickname => NamedText(ref _nickname, nameof(Nickname)).Value;

    public void SetNickname(string? value) => NamedText(ref _nickname, nameof(Nickname)).SetValue(value);

    public StateObservable<string?> Color => NamedText(ref _color, nameof(Color)).Value;

    public void SetColor(string? value) => NamedText(ref _color, nameof(Color)).SetValue(value);

    public StateObservable<string?> Notes => NamedText(ref _notes, nameof(Notes)).Value;

    public void SetNotes(string? value) => NamedText(ref _notes, nameof(Notes)).SetValue(value);

    public void SetMaxMindAccountId(string? value) => NamedText(ref _maxMindAccountId, nameof(SetMaxMindAccountId)).SetValue(value);

    public void SetMaxMindLicenseKey(string? value) => NamedText(ref _maxMindLicenseKey, nameof(SetMaxMindLicenseKey)).SetValue(value);

    public void SetGlobalBlockListDays(string? value) => NamedText(ref _globalBlockListDays, nameof(SetGlobalBlockListDays)).SetValue(value);

    public void SetAllowLoopback(bool value) => NamedFlag(ref _allowLoopback, nameof(SetAllowLoopback)).SetValue(value);

    public StateObservable<bool> TrialFlag => NamedFlag(ref _trialFlag, nameof(TrialFlag)).GetValue();

    public bool GetTrialFlag() => TrialFlag.Value();

    public void SetTrialFlag(bool value) => NamedFlag(ref _trialFlag, nameof(TrialFlag)).SetValue(value);

    public string? GetLicenseStep() => NamedText(ref _licenseStep, nameof(GetLicenseStep)).Value.Value();

    public void SetLicenseStep(string? value) => NamedText(ref _licenseStep, nameof(GetLicenseStep)).SetValue(value);

    public byte[]? GetActivityNonce() => NamedBlob(ref _activityNonce, nameof(GetActivityNonce)).Value.Value();

    public void SetActivityNonce(byte[]? value) => NamedBlob(ref _activityNonce, nameof(GetActivityNonce)).SetValue(value);

    public byte[]? GetActivitySecret() => NamedBlob(ref _activitySecret, nameof(GetActivitySecret)).Value.Value();

    public void SetActivitySecret(byte[]? value) => NamedBlob(ref _activitySecret, nameof(GetActivitySecret)).SetValue(value);

    public byte[]? GetPendingLicense() => NamedBlob(ref _pendingLicense, nameof(GetPendingLicense)).Value.Value();

    public void SetPendingLicense(byte[]? value) => NamedBlob(ref _pendingLicense, nameof(GetPendingLicense)).SetValue(value);

    public string? GetPendingTokenId() => NamedText(ref _pendingTokenId, nameof(GetPendingTokenId)).Value.Value();

    public void SetPendingTokenId(string? value) => NamedText(ref _pendingTokenId, nameof(GetPendingTokenId)).SetValue(value);
}
