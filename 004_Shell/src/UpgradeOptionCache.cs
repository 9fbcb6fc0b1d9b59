/*
 * Keeps one process-wide, growing list of upgrade releases gathered from a connected service's
 * data model. Connect2 follows the latest data-model root and keeps only upgrade options that are
 * not specifically prepared and have both a variant and a version. It switches to each new root's
 * option cache and passes every refreshed collection to UpdateDatastore. Under a lock,
 * UpdateDatastore appends entries whose release ID is not yet listed. It publishes a new immutable
 * list only when something was added. Nothing removes entries, so options that vanish from the
 * service stay listed.
 */
using DynamicData;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Client;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

public sealed class UpgradeOptionCache
{
    /// <summary>
    /// Mutable release record with value equality over all three strings; the setters change fields
    /// that GetHashCode reads, so an entry changed while held in a hashed collection will no longer
    /// be found there.
    /// </summary>
    public sealed class UpgradeEntry : IEquatable<UpgradeEntry>
    {
        private string _releaseId;
        private string _version;
        private string _variant;

        public UpgradeEntry(string releaseId, string version, string variant)
        {
            _releaseId = releaseId;
            _version = version;
            _variant = variant;
        }

        /// <summary>
        /// Do not call! Internal use only. :-)
        /// </summary>
        protected UpgradeEntry(UpgradeEntry original)
        {
            // Copies the three string references; strings are immutable, so the copy shares no
            // mutable state with the original.
            _releaseId = original._releaseId;
            _version = original._version;
            _variant = original._variant;
        }

        /// <summary>
        /// The class is sealed, so this always returns typeof(UpgradeEntry): the type check in
        /// Equals passes for any two entries and every hash starts from the same seed.
        /// </summary>
        protected Type EqualityType()
            => typeof(UpgradeEntry);

        public string GetReleaseId()
            => _releaseId;
        public void SetReleaseId(string value)
            => _releaseId = value;

        public string GetVersion()
            => _version;
        public void SetVersion(string value)
            => _version = value;

        public string GetVariant()
            => _variant;
        public void SetVariant(string value)
            => _variant = value;

        /// <summary>Format the release summary to text for display or debugging.</summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder(nameof(UpgradeEntry));
            sb.Append(" {");
            // AppendFields always returns true, so a space is always written before the closing
            // brace.
            if (AppendFields(sb))
                sb.Append(' ');
            sb.Append('}');
            return sb.ToString();
        }
        protected bool AppendFields(System.Text.StringBuilder sb)
        {
            // Throws InsufficientExecutionStackException instead of overflowing the stack if
            // formatting is reached with too little stack left.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            sb.Append("ID=\"");
            sb.Append(GetReleaseId());
            sb.Append("\", Version=\"");
            sb.Append(GetVersion());
            sb.Append("\", Variant=\"");
            sb.Append(GetVariant());
            return true;
        }

        #region IEquatable implementation

        public static bool operator !=(UpgradeEntry? left, UpgradeEntry? right)
            => !(left == right);

        /// <summary>
        /// True for the same reference, including both null; otherwise a non-null left delegates to
        /// Equals, so null compared with an entry is false.
        /// </summary>
        public static bool operator ==(UpgradeEntry? left, UpgradeEntry? right)
            => ReferenceEquals(left, right) || ((left is not null) && left.Equals(right));

        #region required overrides of/for GetHashCode

        /// <summary>
        /// Folds the type hash and the three string hashes with the multiplier -1521134295; null
        /// strings hash as 0, and overflow wraps in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
            => (((EqualityComparer<Type>.Default.GetHashCode(EqualityType()) * (-1521134295)
                    + EqualityComparer<string>.Default.GetHashCode(_releaseId)) * (-1521134295)
                    + EqualityComparer<string>.Default.GetHashCode(_version)) * (-1521134295)
                    + EqualityComparer<string>.Default.GetHashCode(_variant));

        #endregion // required overrides of/for GetHashCode

        #region required overrides of/for Equals

        /// <summary>
        /// The as-cast yields null for any object that is not an UpgradeEntry, and the typed
        /// overload treats null as unequal.
        /// </summary>
        public override bool Equals(object? that)
            => Equals(that as UpgradeEntry);

        /// <summary>
        /// Strings are compared ordinally by the default comparer, and a null field equals only a
        /// null field.
        /// </summary>
        public bool Equals(UpgradeEntry? right)
            => ReferenceEquals(this, right)
            || ((right is not null)
                && (EqualityType() == right.EqualityType())
                && EqualityComparer<string>.Default.Equals(_releaseId, right._releaseId)
                && EqualityComparer<string>.Default.Equals(_version, right._version)
                && EqualityComparer<string>.Default.Equals(_variant, right._variant));

        #endregion // required overrides of/for Equals

        /// <summary>
        /// A separate instance, so setter calls on the copy leave the original unchanged; the two
        /// stay equal until one is modified.
        /// </summary>
        public UpgradeEntry Clone()
            => new UpgradeEntry(this);

        /// <summary>Get the field values of an object, i.e., a <see cref="UpgradeEntry"/> object. This method is primarily intended for use in field/object deconstruct methods.</summary>
        public void Deconstruct(out string releaseId, out string version, out string variant)
        {
            // Reads through the getters, so deconstruction reflects any earlier setter calls.
            releaseId = GetReleaseId();
            version = GetVersion();
            variant = GetVariant();
        }

        #endregion // IEquatable implementation
    } // class UpgradeEntry


    /// <summary>
    /// Serializes UpdateDatastore, so two concurrent refreshes cannot read the same list and
    /// overwrite each other's additions.
    /// </summary>
    private readonly object @lock = new(); // object used for synchronization

    /// <summary>
    /// Starts empty and is replaced whole on each change, so a reader holding an older list never
    /// sees it change.
    /// </summary>
    private readonly MutableCurrentValue<ImmutableList<UpgradeEntry>> _releasesBacking = new(ImmutableList<UpgradeEntry>.Empty, null);

    /// <summary>Singleton instance of current-in-use <see cref="UpgradeOptionCache"/>.</summary>
    private static readonly UpgradeOptionCache Instance = new UpgradeOptionCache();

    /// <summary>Get Singleton instance of current-in-use <see cref="UpgradeOptionCache" />.</summary>
    public static UpgradeOptionCache GetInstance()
        => Instance;

    /// <summary>Not for external use! :-)</summary>
    private UpgradeOptionCache()
    {
    } // .ctor()

    /// <summary>Get an observable value for this datastore's <see cref="UpgradeEntry"/> collection.</summary>
    public ICurrentValue<ImmutableList<UpgradeEntry>> ObserveEntries()
        => _releasesBacking.CurrentValue;

    /// <summary>Follow the available upgrade options of the connected service and add them to the data store.</summary>
    public void Connect2(AvailableObvilinService connection)
    {
        // convert the incoming collection of the latest root to a datastore-ready list
        connection.DataModel.AsObservable()
               .Select(root => root.Basic.Operations.AvailableUpgradeOptions.ObservableCache.Connect(availReleaseOption => availReleaseOption.SpecificallyPrepared == false
                                && availReleaseOption.Variant is not null
                                && availReleaseOption.Version is not null)
                               .ToCollection())
               .Switch()
               .Subscribe(refreshedOptions => UpdateDatastore(refreshedOptions));
    } // Connect2()

    /// <summary>
    /// Merges by release ID only: an ID already listed keeps its old version and variant even if
    /// the service reports new ones. With A listed, a refresh of A and B gives A, B, and a later
    /// refresh of C gives A, B, C.
    /// </summary>
    private void UpdateDatastore(IReadOnlyCollection<AvailableUpgradeOption> refreshedOptions)
    {
        lock (@lock)
        {
            var currentValue = _releasesBacking.Value;
            // Built once before the loop and not extended inside it, so a new release ID that
            // appears twice in one refresh is added twice.
            var implicitDiscardedIDsSet = currentValue.Select(protectedRelease => protectedRelease.GetReleaseId())
                           .ToHashSet();
            // Starts as the same reference; each Add returns a new list, so a changed reference
            // means at least one entry was added.
            var newValue = currentValue;
            foreach (var option in refreshedOptions)
            {
                // if it's not already listed then add it
                if (!implicitDiscardedIDsSet.Contains(option.ReleaseID))
                    newValue = newValue.Add(new UpgradeEntry(option.ReleaseID, option.Version, option.Variant));
            }

            // No update is sent when nothing was added, so subscribers are not notified for
            // refreshes that bring no new releases.
            if (!ReferenceEquals(newValue, currentValue))
                _releasesBacking.Update(newValue);
        }
    }
} // class UpgradeOptionCache
