/*
 * Keeps 63 persisted settings of four kinds (text, flag, date and byte array) in a
 * ClientStateDatabase, and gives each one a getter, a setter and a StateObservable. The
 * constructor calls CreateBindings, which builds one binding object per setting and stores each in
 * its typed field; it then calls Load on every binding, so each observable starts from the stored
 * value or from that binding's default. Each public setter goes through its binding, which writes
 * to the database first and then updates the in-memory ObservableValue. The observable and the
 * database therefore agree as long as every write goes through this class. Keys come from
 * StringTable.GetPropertyName with fixed integer ids.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Persisted settings, each exposed as an observable value.
/// </summary>
internal sealed partial class SettingsStore
{
    #region data

    /// <summary>
    /// Every binding made in CreateBindings gets this reference and keeps its own copy of it, then
    /// reads and writes its key through that copy.
    /// </summary>
    private readonly ClientStateDatabase _database;
    /// <summary>
    /// Holds the same 63 binding objects as the typed fields below, in the order they were created;
    /// the constructor walks it once to load them.
    /// </summary>
    private readonly IReadOnlyList<SettingBinding> _bindings;

    /// <summary>
    /// Each typed field is assigned inside the list initializer in CreateBindings, so it is
    /// non-null once the constructor returns. The number in the field name matches the entry's
    /// position in that list and the accessor group that uses it.
    /// </summary>
    private TextSetting _textSetting01;
    /// <summary>
    /// Flag fields hold FlagSetting bindings, which store a bool through the database's bool calls.
    /// </summary>
    private FlagSetting _flagSetting02;
    private TextSetting _textSetting03;
    /// <summary>
    /// Blob fields hold BlobSetting bindings, whose values are byte arrays or null.
    /// </summary>
    private BlobSetting _blobSetting04;
    private BlobSetting _blobSetting05;
    private TextSetting _textSetting06;
    private BlobSetting _blobSetting07;
    private TextSetting _textSetting08;
    private TextSetting _textSetting09;
    private BlobSetting _blobSetting10;
    /// <summary>
    /// Date fields hold DateSetting bindings, which keep a nullable DateTime in memory but store it
    /// as text.
    /// </summary>
    private DateSetting _dateSetting11;
    private TextSetting _textSetting12;
    private TextSetting _textSetting13;
    private TextSetting _textSetting14;
    private TextSetting _textSetting15;
    private TextSetting _textSetting16;
    private TextSetting _textSetting17;
    private DateSetting _dateSetting18;
    private TextSetting _textSetting19;
    private TextSetting _textSetting20;
    private FlagSetting _flagSetting21;
    private TextSetting _textSetting22;
    private FlagSetting _flagSetting23;
    private TextSetting _textSetting24;
    private TextSetting _textSetting25;
    private TextSetting _textSetting26;
    private TextSetting _textSetting27;
    private TextSetting _textSetting28;
    private TextSetting _textSetting29;
    private DateSetting _dateSetting30;
    private DateSetting _dateSetting31;
    private TextSetting _textSetting32;
    private TextSetting _textSetting33;
    private TextSetting _textSetting34;
    private TextSetting _textSetting35;
    private BlobSetting _blobSetting36;
    private BlobSetting _blobSetting37;
    private TextSetting _textSetting38;
    private TextSetting _textSetting39;
    private TextSetting _textSetting40;
    private TextSetting _textSetting41;
    private TextSetting _textSetting42;
    private TextSetting _textSetting43;
    private TextSetting _textSetting44;
    private TextSetting _textSetting45;
    private DateSetting _dateSetting46;
    private TextSetting _textSetting47;
    private FlagSetting _flagSetting48;
    private FlagSetting _flagSetting49;
    private FlagSetting _flagSetting50;
    private TextSetting _textSetting51;
    private TextSetting _textSetting52;
    private DateSetting _dateSetting53;
    private TextSetting _textSetting54;
    private FlagSetting _flagSetting55;
    private FlagSetting _flagSetting56;
    private TextSetting _textSetting57;
    private TextSetting _textSetting58;
    private DateSetting _dateSetting59;
    private TextSetting _textSetting60;
    private TextSetting _textSetting61;
    private TextSetting _textSetting62;
    private TextSetting _textSetting63;

    #endregion


    // ctor

    public SettingsStore(ClientStateDatabase database)
    {
        // This must be assigned before CreateBindings runs, because every binding constructor in
        // that list receives _database and would otherwise get null.
        _database = database;
        // Builds all bindings and, as a side effect, fills the typed fields; at this point each
        // observable holds only its default value.
        _bindings = CreateBindings();
        foreach (SettingBinding binding in _bindings)
        {
            // Loads the bindings in list order, replacing each default with the stored value. A
            // setting read before this loop would show only its default. If any Load throws, the
            // constructor throws and no instance is returned.
            binding.Load();
        }
    }


    #region update

    /// <summary>
    /// Each entry is an assignment expression, so one line creates the binding, stores it in its
    /// field and adds it to the list. Adding a setting therefore needs a new field, a new entry
    /// here and its accessors. Every text, date and blob entry passes null as its default and every
    /// flag entry passes false. If two ids ever produced the same key, both bindings would read and
    /// write one stored entry, and a write through one would not update the other's observable.
    /// </summary>
    private List<SettingBinding> CreateBindings() =>
        new List<SettingBinding>
        {
            (_textSetting01 = new TextSetting(_database, StringTable.GetPropertyName(-1584625908), null)),
            (_flagSetting02 = new FlagSetting(_database, StringTable.GetPropertyName(-1584625939), false)),
            (_textSetting03 = new TextSetting(_database, StringTable.GetPropertyName(-1584625975), null)),
            (_blobSetting04 = new BlobSetting(_database, StringTable.GetPropertyName(-1584625966), null)),
            (_blobSetting05 = new BlobSetting(_database, StringTable.GetPropertyName(-1584625997), null)),
            (_textSetting06 = new TextSetting(_database, StringTable.GetPropertyName(-1584626030), null)),
            (_blobSetting07 = new BlobSetting(_database, StringTable.GetPropertyName(-1584626103), null)),
            (_textSetting08 = new TextSetting(_database, StringTable.GetPropertyName(-1584626132), null)),
            (_textSetting09 = new TextSetting(_database, StringTable.GetPropertyName(-1584626175), null)),
            (_blobSetting10 = new BlobSetting(_database, StringTable.GetPropertyName(-1584596508), null)),
            (_dateSetting11 = new DateSetting(_database, StringTable.GetPropertyName(-1584596537), null)),
            (_textSetting12 = new TextSetting(_database, StringTable.GetPropertyName(-1584596545), null)),
            (_textSetting13 = new TextSetting(_database, StringTable.GetPropertyName(-1584596581), null)),
            (_textSetting14 = new TextSetting(_database, StringTable.GetPropertyName(-1584596620), null)),
            (_textSetting15 = new TextSetting(_database, StringTable.GetPropertyName(-1584596704), null)),
            (_textSetting16 = new TextSetting(_database, StringTable.GetPropertyName(-1584596719), null)),
            (_textSetting17 = new TextSetting(_database, StringTable.GetPropertyName(-1584596799), null)),
            (_dateSetting18 = new DateSetting(_database, StringTable.GetPropertyName(-1584596852), null)),
            (_textSetting19 = new TextSetting(_database, StringTable.GetPropertyName(-1584596896), null)),
            (_textSetting20 = new TextSetting(_database, StringTable.GetPropertyName(-1584596898), null)),
            (_flagSetting21 = new FlagSetting(_database, StringTable.GetPropertyName(-1584596937), false)),
            (_textSetting22 = new TextSetting(_database, StringTable.GetPropertyName(-1584596973), null)),
            (_flagSetting23 = new FlagSetting(_database, StringTable.GetPropertyName(-1584595998), false)),
            (_textSetting24 = new TextSetting(_database, StringTable.GetPropertyName(-1584596054), null)),
            (_textSetting25 = new TextSetting(_database, StringTable.GetPropertyName(-1584596081), null)),
            (_textSetting26 = new TextSetting(_database, StringTable.GetPropertyName(-1584596078), null)),
            (_textSetting27 = new TextSetting(_database, StringTable.GetPropertyName(-1584596102), null)),
            (_textSetting28 = new TextSetting(_database, StringTable.GetPropertyName(-1584596129), null)),
            (_textSetting29 = new TextSetting(_database, StringTable.GetPropertyName(-1584596192), null)),
            (_dateSetting30 = new DateSetting(_database, StringTable.GetPropertyName(-1584596220), null)),
            (_dateSetting31 = new DateSetting(_database, StringTable.GetPropertyName(-1584596245), null)),
            (_textSetting32 = new TextSetting(_database, StringTable.GetPropertyName(-1584596279), null)),
            (_textSetting33 = new TextSetting(_database, StringTable.GetPropertyName(-1584596261), null)),
            (_textSetting34 = new TextSetting(_database, StringTable.GetPropertyName(-1584596315), null)),
            (_textSetting35 = new TextSetting(_database, StringTable.GetPropertyName(-1584596304), null)),
            (_blobSetting36 = new BlobSetting(_database, StringTable.GetPropertyName(-1584596322), null)),
            (_blobSetting37 = new BlobSetting(_database, StringTable.GetPropertyName(-1584596353), null)),
            (_textSetting38 = new TextSetting(_database, StringTable.GetPropertyName(-1584596415), null)),
            (_textSetting39 = new TextSetting(_database, StringTable.GetPropertyName(-1584596433), null)),
            (_textSetting40 = new TextSetting(_database, StringTable.GetPropertyName(-1584596475), null)),
            (_textSetting41 = new TextSetting(_database, StringTable.GetPropertyName(-1584595488), null)),
            (_textSetting42 = new TextSetting(_database, StringTable.GetPropertyName(-1584595510), null)),
            (_textSetting43 = new TextSetting(_database, StringTable.GetPropertyName(-1584595549), null)),
            (_textSetting44 = new TextSetting(_database, StringTable.GetPropertyName(-1584595562), null)),
            (_textSetting45 = new TextSetting(_database, StringTable.GetPropertyName(-1584595634), null)),
            (_dateSetting46 = new DateSetting(_database, StringTable.GetPropertyName(-1584595667), null)),
            (_textSetting47 = new TextSetting(_database, StringTable.GetPropertyName(-1584595698), null)),
            (_flagSetting48 = new FlagSetting(_database, StringTable.GetPropertyName(-1584595720), false)),
            (_flagSetting49 = new FlagSetting(_database, StringTable.GetPropertyName(-1584595756), false)),
            (_flagSetting50 = new FlagSetting(_database, StringTable.GetPropertyName(-1584595788), false)),
            (_textSetting51 = new TextSetting(_database, StringTable.GetPropertyName(-1584595866), null)),
            (_textSetting52 = new TextSetting(_database, StringTable.GetPropertyName(-1584595888), null)),
            (_dateSetting53 = new DateSetting(_database, StringTable.GetPropertyName(-1584595957), null)),
            (_textSetting54 = new TextSetting(_database, StringTable.GetPropertyName(-1584594954), null)),
            (_flagSetting55 = new FlagSetting(_database, StringTable.GetPropertyName(-1584595027), false)),
            (_flagSetting56 = new FlagSetting(_database, StringTable.GetPropertyName(-1584595018), false)),
            (_textSetting57 = new TextSetting(_database, StringTable.GetPropertyName(-1584595099), null)),
            (_textSetting58 = new TextSetting(_database, StringTable.GetPropertyName(-1584595112), null)),
            (_dateSetting59 = new DateSetting(_database, StringTable.GetPropertyName(-1584595148), null)),
            (_textSetting60 = new TextSetting(_database, StringTable.GetPropertyName(-1584595228), null)),
            (_textSetting61 = new TextSetting(_database, StringTable.GetPropertyName(-1584595252), null)),
            (_textSetting62 = new TextSetting(_database, StringTable.GetPropertyName(-1584595286), null)),
            (_textSetting63 = new TextSetting(_database, StringTable.GetPropertyName(-1584595321), null))
        };

    /// <summary>
    /// Reads the current in-memory value from the observable rather than querying the database, so
    /// it returns whatever Load or the last SetTextSetting01 call left there.
    /// </summary>
    public string? GetTextSetting01() =>
        _textSetting01.Value.Value();

    /// <summary>
    /// Writes to the database and then updates the observable. A null argument is replaced by the
    /// binding's default, which is also null for this setting.
    /// </summary>
    public void SetTextSetting01(string? value) =>
        _textSetting01.SetValue(value);

    /// <summary>
    /// Exposes the same observable the getter reads from, for callers that need the StateObservable
    /// itself rather than a snapshot of its current value.
    /// </summary>
    public StateObservable<string?> TextSetting01 =>
        _textSetting01.Value;

    /// <summary>
    /// Flag bindings expose their observable through a GetValue method rather than a Value
    /// property, so flag and date accessors call GetValue() where text and blob accessors use
    /// Value.
    /// </summary>
    public bool GetFlagSetting02() =>
        _flagSetting02.GetValue().Value();

    /// <summary>
    /// A bool has no null case, so the value is stored exactly as given. The default false is used
    /// only as the fallback passed to GetBoolSetting during Load.
    /// </summary>
    public void SetFlagSetting02(bool value) =>
        _flagSetting02.SetValue(value);

    public StateObservable<bool> FlagSetting02 =>
        _flagSetting02.GetValue();

    public string? GetTextSetting03() =>
        _textSetting03.Value.Value();

    public void SetTextSetting03(string? value) =>
        _textSetting03.SetValue(value);

    public StateObservable<string?> TextSetting03 =>
        _textSetting03.Value;

    /// <summary>
    /// Returns the array currently held by the observable, which is the one last passed to
    /// SetBlobSetting04 or returned by GetBytesSetting during Load.
    /// </summary>
    public byte[]? GetBlobSetting04() =>
        _blobSetting04.Value.Value();

    /// <summary>
    /// A null array is passed as is to the database and to the observable. BlobSetting does not
    /// substitute its default, but since the default here is null the result is the same.
    /// </summary>
    public void SetBlobSetting04(byte[]? value) =>
        _blobSetting04.SetValue(value);

    public StateObservable<byte[]?> BlobSetting04 =>
        _blobSetting04.Value;

    public byte[]? GetBlobSetting05() =>
        _blobSetting05.Value.Value();

    public void SetBlobSetting05(byte[]? value) =>
        _blobSetting05.SetValue(value);

    public StateObservable<byte[]?> BlobSetting05 =>
        _blobSetting05.Value;

    public string? GetTextSetting06() =>
        _textSetting06.Value.Value();

    public void SetTextSetting06(string? value) =>
        _textSetting06.SetValue(value);

    public StateObservable<string?> TextSetting06 =>
        _textSetting06.Value;

    public byte[]? GetBlobSetting07() =>
        _blobSetting07.Value.Value();

    public void SetBlobSetting07(byte[]? value) =>
        _blobSetting07.SetValue(value);

    public StateObservable<byte[]?> BlobSetting07 =>
        _blobSetting07.Value;

    public string? GetTextSetting08() =>
        _textSetting08.Value.Value();

    public void SetTextSetting08(string? value) =>
        _textSetting08.SetValue(value);

    public StateObservable<string?> TextSetting08 =>
        _textSetting08.Value;

    public string? GetTextSetting09() =>
        _textSetting09.Value.Value();

    public void SetTextSetting09(string? value) =>
        _textSetting09.SetValue(value);

    public StateObservable<string?> TextSetting09 =>
        _textSetting09.Value;

    public byte[]? GetBlobSetting10() =>
        _blobSetting10.Value.Value();

    public void SetBlobSetting10(byte[]? value) =>
        _blobSetting10.SetValue(value);

    public StateObservable<byte[]?> BlobSetting10 =>
        _blobSetting10.Value;

    /// <summary>
    /// Returns the in-memory DateTime or null. Null means the key was missing, its text did not
    /// parse, or the setting was last set to null.
    /// </summary>
    public DateTime? GetDateSetting11() =>
        _dateSetting11.GetValue().Value();

    /// <summary>
    /// The setter formats the value as text before storing it. A null argument falls back to the
    /// null default and stores a null string, which clears the value.
    /// </summary>
    public void SetDateSetting11(DateTime? value) =>
        _dateSetting11.SetValue(value);

    /// <summary>
    /// The observable holds the DateTime that was parsed or set, not the stored text.
    /// </summary>
    public StateObservable<DateTime?> DateSetting11 =>
        _dateSetting11.GetValue();

    public string? GetTextSetting12() =>
        _textSetting12.Value.Value();

    public void SetTextSetting12(string? value) =>
        _textSetting12.SetValue(value);

    public StateObservable<string?> TextSetting12 =>
        _textSetting12.Value;

    public string? GetTextSetting13() =>
        _textSetting13.Value.Value();

    public void SetTextSetting13(string? value) =>
        _textSetting13.SetValue(value);

    public StateObservable<string?> TextSetting13 =>
        _textSetting13.Value;

    public string? GetTextSetting14() =>
        _textSetting14.Value.Value();

    public void SetTextSetting14(string? value) =>
        _textSetting14.SetValue(value);

    public StateObservable<string?> TextSetting14 =>
        _textSetting14.Value;

    public string? GetTextSetting15() =>
        _textSetting15.Value.Value();

    public void SetTextSetting15(string? value) =>
        _textSetting15.SetValue(value);

    public StateObservable<string?> TextSetting15 =>
        _textSetting15.Value;

    public string? GetTextSetting16() =>
        _textSetting16.Value.Value();

    public void SetTextSetting16(string? value) =>
        _textSetting16.SetValue(value);

    public StateObservable<string?> TextSetting16 =>
        _textSetting16.Value;

    public string? GetTextSetting17() =>
        _textSetting17.Value.Value();

    public void SetTextSetting17(string? value) =>
        _textSetting17.SetValue(value);

    public StateObservable<string?> TextSetting17 =>
        _textSetting17.Value;

    /// <summary>
    /// Follows the same round trip as DateSetting11: text is parsed on Load and formatted on set,
    /// with null for a missing key or text that does not parse.
    /// </summary>
    public DateTime? GetDateSetting18() =>
        _dateSetting18.GetValue().Value();

    public void SetDateSetting18(DateTime? value) =>
        _dateSetting18.SetValue(value);

    public StateObservable<DateTime?> DateSetting18 =>
        _dateSetting18.GetValue();

    public string? GetTextSetting19() =>
        _textSetting19.Value.Value();

    public void SetTextSetting19(string? value) =>
        _textSetting19.SetValue(value);

    public StateObservable<string?> TextSetting19 =>
        _textSetting19.Value;

    public string? GetTextSetting20() =>
        _textSetting20.Value.Value();

    public void SetTextSetting20(string? value) =>
        _textSetting20.SetValue(value);

    public StateObservable<string?> TextSetting20 =>
        _textSetting20.Value;

    /// <summary>
    /// Like every flag getter here, this returns false until Load finds a stored value, because
    /// false is the only default passed to FlagSetting.
    /// </summary>
    public bool GetFlagSetting21() =>
        _flagSetting21.GetValue().Value();

    /// <summary>
    /// The database is written before the observable is updated, so if SetBoolSetting throws,
    /// FlagSetting21's observable keeps its previous value.
    /// </summary>
    public void SetFlagSetting21(bool value) =>
        _flagSetting21.SetValue(value);

    public StateObservable<bool> FlagSetting21 =>
        _flagSetting21.GetValue();

    public string? GetTextSetting22() =>
        _textSetting22.Value.Value();

    public void SetTextSetting22(string? value) =>
        _textSetting22.SetValue(value);

    public StateObservable<string?> TextSetting22 =>
        _textSetting22.Value;

    public bool GetFlagSetting23() =>
        _flagSetting23.GetValue().Value();

    public void SetFlagSetting23(bool value) =>
        _flagSetting23.SetValue(value);

    public StateObservable<bool> FlagSetting23 =>
        _flagSetting23.GetValue();

    public string? GetTextSetting24() =>
        _textSetting24.Value.Value();

    public void SetTextSetting24(string? value) =>
        _textSetting24.SetValue(value);

    public StateObservable<string?> TextSetting24 =>
        _textSetting24.Value;

    public string? GetTextSetting25() =>
        _textSetting25.Value.Value();

    public void SetTextSetting25(string? value) =>
        _textSetting25.SetValue(value);

    public StateObservable<string?> TextSetting25 =>
        _textSetting25.Value;

    public string? GetTextSetting26() =>
        _textSetting26.Value.Value();

    public void SetTextSetting26(string? value) =>
        _textSetting26.SetValue(value);

    public StateObservable<string?> TextSetting26 =>
        _textSetting26.Value;

    public string? GetTextSetting27() =>
        _textSetting27.Value.Value();

    public void SetTextSetting27(string? value) =>
        _textSetting27.SetValue(value);

    public StateObservable<string?> TextSetting27 =>
        _textSetting27.Value;

    public string? GetTextSetting28() =>
        _textSetting28.Value.Value();

    public void SetTextSetting28(string? value) =>
        _textSetting28.SetValue(value);

    public StateObservable<string?> TextSetting28 =>
        _textSetting28.Value;

    public string? GetTextSetting29() =>
        _textSetting29.Value.Value();

    public void SetTextSetting29(string? value) =>
        _textSetting29.SetValue(value);

    public StateObservable<string?> TextSetting29 =>
        _textSetting29.Value;

    /// <summary>
    /// DateSetting30 and DateSetting31 use separate keys and separate bindings. If one fails to
    /// parse on Load, it falls back to null without affecting the other.
    /// </summary>
    public DateTime? GetDateSetting30() =>
        _dateSetting30.GetValue().Value();

    public void SetDateSetting30(DateTime? value) =>
        _dateSetting30.SetValue(value);

    public StateObservable<DateTime?> DateSetting30 =>
        _dateSetting30.GetValue();

    public DateTime? GetDateSetting31() =>
        _dateSetting31.GetValue().Value();

    public void SetDateSetting31(DateTime? value) =>
        _dateSetting31.SetValue(value);

    public StateObservable<DateTime?> DateSetting31 =>
        _dateSetting31.GetValue();

    public string? GetTextSetting32() =>
        _textSetting32.Value.Value();

    public void SetTextSetting32(string? value) =>
        _textSetting32.SetValue(value);

    public StateObservable<string?> TextSetting32 =>
        _textSetting32.Value;

    public string? GetTextSetting33() =>
        _textSetting33.Value.Value();

    public void SetTextSetting33(string? value) =>
        _textSetting33.SetValue(value);

    public StateObservable<string?> TextSetting33 =>
        _textSetting33.Value;

    public string? GetTextSetting34() =>
        _textSetting34.Value.Value();

    public void SetTextSetting34(string? value) =>
        _textSetting34.SetValue(value);

    public StateObservable<string?> TextSetting34 =>
        _textSetting34.Value;

    public string? GetTextSetting35() =>
        _textSetting35.Value.Value();

    public void SetTextSetting35(string? value) =>
        _textSetting35.SetValue(value);

    public StateObservable<string?> TextSetting35 =>
        _textSetting35.Value;

    /// <summary>
    /// The getter and the BlobSetting36 property read the same binding, so a value from the getter
    /// equals calling Value() on the property at that moment.
    /// </summary>
    public byte[]? GetBlobSetting36() =>
        _blobSetting36.Value.Value();

    public void SetBlobSetting36(byte[]? value) =>
        _blobSetting36.SetValue(value);

    public StateObservable<byte[]?> BlobSetting36 =>
        _blobSetting36.Value;

    public byte[]? GetBlobSetting37() =>
        _blobSetting37.Value.Value();

    public void SetBlobSetting37(byte[]? value) =>
        _blobSetting37.SetValue(value);

    public StateObservable<byte[]?> BlobSetting37 =>
        _blobSetting37.Value;

    public string? GetTextSetting38() =>
        _textSetting38.Value.Value();

    public void SetTextSetting38(string? value) =>
        _textSetting38.SetValue(value);

    public StateObservable<string?> TextSetting38 =>
        _textSetting38.Value;

    public string? GetTextSetting39() =>
        _textSetting39.Value.Value();

    public void SetTextSetting39(string? value) =>
        _textSetting39.SetValue(value);

    public StateObservable<string?> TextSetting39 =>
        _textSetting39.Value;

    public string? GetTextSetting40() =>
        _textSetting40.Value.Value();

    public void SetTextSetting40(string? value) =>
        _textSetting40.SetValue(value);

    public StateObservable<string?> TextSetting40 =>
        _textSetting40.Value;

    public string? GetTextSetting41() =>
        _textSetting41.Value.Value();

    public void SetTextSetting41(string? value) =>
        _textSetting41.SetValue(value);

    public StateObservable<string?> TextSetting41 =>
        _textSetting41.Value;

    public string? GetTextSetting42() =>
        _textSetting42.Value.Value();

    public void SetTextSetting42(string? value) =>
        _textSetting42.SetValue(value);

    public StateObservable<string?> TextSetting42 =>
        _textSetting42.Value;

    public string? GetTextSetting43() =>
        _textSetting43.Value.Value();

    public void SetTextSetting43(string? value) =>
        _textSetting43.SetValue(value);

    public StateObservable<string?> TextSetting43 =>
        _textSetting43.Value;

    public string? GetTextSetting44() =>
        _textSetting44.Value.Value();

    public void SetTextSetting44(string? value) =>
        _textSetting44.SetValue(value);

    public StateObservable<string?> TextSetting44 =>
        _textSetting44.Value;

    public string? GetTextSetting45() =>
        _textSetting45.Value.Value();

    public void SetTextSetting45(string? value) =>
        _textSetting45.SetValue(value);

    public StateObservable<string?> TextSetting45 =>
        _textSetting45.Value;

    public DateTime? GetDateSetting46() =>
        _dateSetting46.GetValue().Value();

    public void SetDateSetting46(DateTime? value) =>
        _dateSetting46.SetValue(value);

    public StateObservable<DateTime?> DateSetting46 =>
        _dateSetting46.GetValue();

    public string? GetTextSetting47() =>
        _textSetting47.Value.Value();

    public void SetTextSetting47(string? value) =>
        _textSetting47.SetValue(value);

    public StateObservable<string?> TextSetting47 =>
        _textSetting47.Value;

    /// <summary>
    /// FlagSetting48, 49 and 50 are separate bindings with separate keys, each loaded in list order
    /// by the constructor.
    /// </summary>
    public bool GetFlagSetting48() =>
        _flagSetting48.GetValue().Value();

    public void SetFlagSetting48(bool value) =>
        _flagSetting48.SetValue(value);

    public StateObservable<bool> FlagSetting48 =>
        _flagSetting48.GetValue();

    public bool GetFlagSetting49() =>
        _flagSetting49.GetValue().Value();

    public void SetFlagSetting49(bool value) =>
        _flagSetting49.SetValue(value);

    public StateObservable<bool> FlagSetting49 =>
        _flagSetting49.GetValue();

    public bool GetFlagSetting50() =>
        _flagSetting50.GetValue().Value();

    public void SetFlagSetting50(bool value) =>
        _flagSetting50.SetValue(value);

    public StateObservable<bool> FlagSetting50 =>
        _flagSetting50.GetValue();

    public string? GetTextSetting51() =>
        _textSetting51.Value.Value();

    public void SetTextSetting51(string? value) =>
        _textSetting51.SetValue(value);

    public StateObservable<string?> TextSetting51 =>
        _textSetting51.Value;

    public string? GetTextSetting52() =>
        _textSetting52.Value.Value();

    public void SetTextSetting52(string? value) =>
        _textSetting52.SetValue(value);

    public StateObservable<string?> TextSetting52 =>
        _textSetting52.Value;

    /// <summary>
    /// Returns whatever DateSetting53 last loaded or was set to; reading it never touches the
    /// database.
    /// </summary>
    public DateTime? GetDateSetting53() =>
        _dateSetting53.GetValue().Value();

    public void SetDateSetting53(DateTime? value) =>
        _dateSetting53.SetValue(value);

    public StateObservable<DateTime?> DateSetting53 =>
        _dateSetting53.GetValue();

    public string? GetTextSetting54() =>
        _textSetting54.Value.Value();

    public void SetTextSetting54(string? value) =>
        _textSetting54.SetValue(value);

    public StateObservable<string?> TextSetting54 =>
        _textSetting54.Value;

    public bool GetFlagSetting55() =>
        _flagSetting55.GetValue().Value();

    public void SetFlagSetting55(bool value) =>
        _flagSetting55.SetValue(value);

    public StateObservable<bool> FlagSetting55 =>
        _flagSetting55.GetValue();

    public bool GetFlagSetting56() =>
        _flagSetting56.GetValue().Value();

    public void SetFlagSetting56(bool value) =>
        _flagSetting56.SetValue(value);

    public StateObservable<bool> FlagSetting56 =>
        _flagSetting56.GetValue();

    public string? GetTextSetting57() =>
        _textSetting57.Value.Value();

    public void SetTextSetting57(string? value) =>
        _textSetting57.SetValue(value);

    public StateObservable<string?> TextSetting57 =>
        _textSetting57.Value;

    public string? GetTextSetting58() =>
        _textSetting58.Value.Value();

    public void SetTextSetting58(string? value) =>
        _textSetting58.SetValue(value);

    public StateObservable<string?> TextSetting58 =>
        _textSetting58.Value;

    /// <summary>
    /// A value set here that the stored format cannot express in full is still held in full in
    /// memory until the next Load reparses the stored text.
    /// </summary>
    public DateTime? GetDateSetting59() =>
        _dateSetting59.GetValue().Value();

    public void SetDateSetting59(DateTime? value) =>
        _dateSetting59.SetValue(value);

    public StateObservable<DateTime?> DateSetting59 =>
        _dateSetting59.GetValue();

    public string? GetTextSetting60() =>
        _textSetting60.Value.Value();

    public void SetTextSetting60(string? value) =>
        _textSetting60.SetValue(value);

    public StateObservable<string?> TextSetting60 =>
        _textSetting60.Value;

    public string? GetTextSetting61() =>
        _textSetting61.Value.Value();

    public void SetTextSetting61(string? value) =>
        _textSetting61.SetValue(value);

    public StateObservable<string?> TextSetting61 =>
        _textSetting61.Value;

    public string? GetTextSetting62() =>
        _textSetting62.Value.Value();

    public void SetTextSetting62(string? value) =>
        _textSetting62.SetValue(value);

    public StateObservable<string?> TextSetting62 =>
        _textSetting62.Value;

    /// <summary>
    /// This is the last entry in CreateBindings, so it is the last setting the constructor loads.
    /// </summary>
    public string? GetTextSetting63() =>
        _textSetting63.Value.Value();

    public void SetTextSetting63(string? value) =>
        _textSetting63.SetValue(value);

    /// <summary>
    /// Like every observable property here, it returns a view over the binding's ObservableValue
    /// rather than a stored field of this class.
    /// </summary>
    public StateObservable<string?> TextSetting63 =>
        _textSetting63.Value;

    #endregion


    #region bindings

    /// <summary>
    /// This common base lets the constructor load every setting through one list, whatever its
    /// value type. Each subclass keeps its own database reference, key, default and
    /// ObservableValue, and adds typed accessors that the base does not declare.
    /// </summary>
    private abstract class SettingBinding
    {
        /// <summary>
        /// The SettingsStore constructor calls this once per binding, after all bindings exist; it
        /// replaces the starting default with the stored value.
        /// </summary>
        public abstract void Load();

        /// <summary>
        /// Takes no state because each subclass stores its own fields; only subclasses can call it.
        /// </summary>
        protected SettingBinding()
        {
        }
    }

    /// <summary>
    /// Stores a nullable string under its key with GetStringSetting and SetStringSetting, and
    /// mirrors it in an ObservableValue.
    /// </summary>
    private sealed class TextSetting : SettingBinding
    {
        private readonly ClientStateDatabase _database;
        private readonly string _key;
        /// <summary>
        /// Used in three places: as the observable's starting value, as the fallback passed to
        /// GetStringSetting, and in place of a null argument to SetValue.
        /// </summary>
        private readonly string? _defaultValue;
        private readonly ObservableValue<string?> _value;

        public TextSetting(ClientStateDatabase database, string key, string? defaultValue = null)
        {
            _database = database;
            _key = key;
            _defaultValue = defaultValue;
            // Starts at the default so the observable holds a value before Load runs. All four
            // binding kinds pass null as the second constructor argument.
            _value = new ObservableValue<string?>(defaultValue, null);
        }

        public override void Load()
        {
            // The default goes to the database call, so what comes back for a missing key is
            // decided by GetStringSetting.
            string? stored = _database.GetStringSetting(_key, _defaultValue);
            _value.Update(stored);
        }

        public StateObservable<string?> Value =>
            _value.AsObservable();

        public void SetValue(string? value)
        {
            // A null argument becomes the default. Every text setting here has a null default, so
            // null is still what gets written.
            string? newValue = value ?? _defaultValue;
            // The database is written before the observable. If SetStringSetting throws, the
            // observable keeps its old value.
            _database.SetStringSetting(_key, newValue);
            _value.Update(newValue);
        }
    }

    /// <summary>
    /// Stores a bool under its key with GetBoolSetting and SetBoolSetting, and mirrors it in an
    /// ObservableValue.
    /// </summary>
    private sealed class FlagSetting : SettingBinding
    {
        private readonly ClientStateDatabase _database;
        private readonly string _key;
        private readonly bool _defaultValue;
        private readonly ObservableValue<bool> _value;

        public FlagSetting(ClientStateDatabase database, string key, bool defaultValue)
        {
            _database = database;
            _key = key;
            _defaultValue = defaultValue;
            _value = new ObservableValue<bool>(defaultValue, null);
        }

        public override void Load()
        {
            // As with text, the default goes to the database call, and whatever that returns
            // becomes the observable value.
            bool stored = _database.GetBoolSetting(_key, _defaultValue);
            _value.Update(stored);
        }

        public StateObservable<bool> GetValue() =>
            _value.AsObservable();

        public void SetValue(bool value)
        {
            // Needs no fallback because a bool cannot be null: the value goes to SetBoolSetting
            // unchanged and then to the observable.
            _database.SetBoolSetting(_key, value);
            _value.Update(value);
        }
    }

    /// <summary>
    /// Keeps a nullable DateTime as text under its key, using the database's string calls. Text is
    /// parsed on load and formatted on save.
    /// </summary>
    private sealed class DateSetting : SettingBinding
    {
        private readonly ClientStateDatabase _database;
        private readonly string _key;
        /// <summary>
        /// Used as the starting value, as the fallback when stored text is missing or does not
        /// parse, and in place of a null argument to SetValue.
        /// </summary>
        private readonly DateTime? _defaultValue;
        private readonly ObservableValue<DateTime?> _value;

        public DateSetting(ClientStateDatabase database, string key, DateTime? defaultValue = default)
        {
            _database = database;
            _key = key;
            _defaultValue = defaultValue;
            _value = new ObservableValue<DateTime?>(defaultValue, null);
        }

        public override void Load()
        {
            // Passes null rather than _defaultValue as the database fallback. A missing key
            // therefore returns null, and the default is applied below, on the same path as text
            // that does not parse.
            string? stored = _database.GetStringSetting(_key, null);
            // InvariantCulture makes parsing independent of the machine's culture. RoundtripKind
            // keeps the kind encoded in the text: a trailing Z gives a Utc value, and text with no
            // zone gives Unspecified.
            if (stored != null && DateTime.TryParse(stored, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime parsed))
            {
                _value.Update(parsed);
                return;
            }
            // Reached both for a missing key and for text that fails to parse. Both cases end at
            // the default, which is null for every date setting here.
            _value.Update(_defaultValue);
        }

        public StateObservable<DateTime?> GetValue() =>
            _value.AsObservable();

        public void SetValue(DateTime? value)
        {
            // Null becomes the default, so for these settings a null argument stores null text and
            // clears the value.
            DateTime? newValue = value ?? _defaultValue;
            string? text = null;
            if (newValue.HasValue)
            {
                // The format string comes from StringTable. Load can read the value back only if
                // DateTime.TryParse with InvariantCulture accepts the text this produces;
                // otherwise the next Load falls back to the default. ToString with a format and no
                // provider uses the current culture for culture-sensitive parts of the format.
                text = newValue.Value.ToString(StringTable.GetPropertyName(-1584625868));
            }
            // Written before the observable is updated. A null newValue leaves text null, and null
            // is what gets stored.
            _database.SetStringSetting(_key, text);
            // The observable receives the DateTime itself, not a reparse of the stored text. Until
            // the next Load it may therefore hold detail the stored text does not carry.
            _value.Update(newValue);
        }
    }

    /// <summary>
    /// Stores a nullable byte array under its key with GetBytesSetting and SetBytesSetting, and
    /// mirrors it in an ObservableValue.
    /// </summary>
    private sealed class BlobSetting : SettingBinding
    {
        private readonly ClientStateDatabase _database;
        private readonly string _key;
        private readonly byte[]? _defaultValue;
        private readonly ObservableValue<byte[]?> _value;

        public BlobSetting(ClientStateDatabase database, string key, byte[]? defaultValue)
        {
            _database = database;
            _key = key;
            _defaultValue = defaultValue;
            _value = new ObservableValue<byte[]?>(defaultValue, null);
        }

        public override void Load()
        {
            // The default, null for every blob setting here, is the fallback passed to the
            // database call.
            byte[]? stored = _database.GetBytesSetting(_key, _defaultValue);
            _value.Update(stored);
        }

        public StateObservable<byte[]?> Value =>
            _value.AsObservable();

        public void SetValue(byte[]? value)
        {
            // Passes the caller's value, including null, straight to SetBytesSetting, without the
            // default fallback that the text and date bindings apply.
            _database.SetBytesSetting(_key, value);
            // Updated only after the database write returns, so a throwing write leaves the
            // observable holding its earlier array.
            _value.Update(value);
        }
    }

    #endregion
}
