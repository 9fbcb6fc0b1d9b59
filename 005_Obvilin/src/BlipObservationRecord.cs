/*
 * Holds one observation of an owner at a UTC time, with an activity flag, a client address, a
 * label and optional typed extra fields. A resolved name and a sequence number can be filled in
 * after construction. ToObservation flattens the record into a BlipObservation, and Dump writes a
 * text form. CreateView wraps the record in a view that condition evaluation reads, and that view
 * answers field lookups from the extra fields or returns a typed null when a field is absent.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Obvilin.Service.Shared;

internal sealed class BlipObservationRecord : IDumpable
{
    private readonly NamePair owner;
    private readonly string label;
    private readonly DateTime observedAtUtc;
    private readonly bool isActive;
    private readonly IPAddress address;
    private readonly ExtraFieldCollection extraFields;
    /// <summary>
    /// Stays null until ResolveName or SetResolvedName runs. ToObservation, Dump and the view each
    /// pass along whatever value is present at the time they are called.
    /// </summary>
    private string resolvedName;
    /// <summary>
    /// Stays null until AssignSequenceNumber runs.
    /// </summary>
    private long? sequenceNumber;

    public BlipObservationRecord(NamePair owner, string label, DateTime observedAtUtc, bool isActive, IPAddress address, ExtraFieldCollection extraFields = null)
    {
        // Only UTC times are accepted, so a Local or Unspecified value throws before any field is
        // stored.
        if (observedAtUtc.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException(StringTable.GetPropertyName(-1584634170));
        }

        this.owner = owner;
        this.label = label;
        this.observedAtUtc = observedAtUtc;
        this.isActive = isActive;
        this.address = address;
        this.extraFields = extraFields;
    }

    internal BlipObservation ToObservation()
    {
        // Only the first part of the owner pair is carried into the observation.
        string ownerName = GetOwner().GetFirst();
        bool active = IsActive();
        string observationLabel = Label;
        string formattedAddress = IpAddressConverter2.FormatAddress(GetAddress());
        DateTime observedAt = GetObservedAtUtc();
        BlipExtraFieldValue[] values;
        // A record created without extra fields yields an empty array rather than null.
        if (ExtraFields != null)
        {
            values = ExtraFields.GetFields().Select(ToExtraFieldValue).ToArray();
        }
        else
        {
            values = Array.Empty<BlipExtraFieldValue>();
        }

        return new BlipObservation(ownerName, active, observationLabel, formattedAddress, observedAt, values, ResolvedName, GetSequenceNumber());
    }

    public IObservationView CreateView(ConditionConverter converter)
    {
        return new BlipObservationContext(this, converter);
    }

    public NamePair GetOwner()
    {
        return owner;
    }

    public string Label => label;

    public DateTime GetObservedAtUtc()
    {
        return observedAtUtc;
    }

    public bool IsActive()
    {
        return isActive;
    }

    public IPAddress GetAddress()
    {
        return address;
    }

    public ExtraFieldCollection ExtraFields => extraFields;

    public string ResolvedName
    {
        get => resolvedName;
        private set => resolvedName = value;
    }

    public void ResolveName(INameResolver resolver, ArvWrapper context)
    {
        // Overwrites any earlier resolved name with the resolver's answer for this address, even
        // if that answer is null.
        string name = resolver.ResolveName(GetAddress(), context);
        ResolvedName = name;
    }

    internal void SetResolvedName(string name)
    {
        ResolvedName = name;
    }

    public void Dump(StringBuilder builder)
    {
        // The format string comes from StringTable, and the activity flag selects one of two
        // StringTable entries for the active or inactive text.
        builder.Append(string.Format(
            StringTable.GetPropertyName(-1584634231),
            GetOwner().GetFirst(),
            IsActive() ? StringTable.GetPropertyName(-1584634282) : StringTable.GetPropertyName(-1584634275),
            ResolvedName,
            Label,
            GetObservedAtUtc(),
            GetAddress()));
        var fields = ExtraFields;
        if (fields != null)
        {
            foreach (ExtraField field in fields.GetFields())
            {
                // Each extra field follows the header, separated by a space, and a closing '>'
                // ends the entry.
                builder.Append(' ');
                builder.Append(field.ToDumpString());
            }
        }

        builder.Append('>');
    }

    public long? GetSequenceNumber()
    {
        return sequenceNumber;
    }

    private void SetSequenceNumber(long? value)
    {
        sequenceNumber = value;
    }

    public void AssignSequenceNumber(long value)
    {
        SetSequenceNumber(value);
    }

    internal static BlipExtraFieldValue ToExtraFieldValue(ExtraField field)
    {
        // Maps each of the four supported field kinds to its matching value type, keyed by the
        // field's name. Any other ExtraField subclass throws.
        switch (field)
        {
            case BooleanExtraField booleanField:
                return new BlipExtraFieldBooleanValue(booleanField.GetKey().GetName(), booleanField.GetValue());
            case LongExtraField longField:
                return new BlipExtraFieldLongValue(longField.GetKey().GetName(), longField.GetValue());
            case StringExtraField stringField:
                return new BlipExtraFieldStringValue(stringField.GetKey().GetName(), stringField.GetValue());
            case TimeCursor timeField:
                return new BlipExtraFieldTimestampUTCValue(timeField.GetKey().GetName(), timeField.GetValue());
            default:
                throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584634325));
        }
    }

    /// <summary>
    /// Read-only view over a record in which every getter forwards to the record. Because nothing
    /// is copied, a name resolved after the view was created still shows through.
    /// </summary>
    private sealed class BlipObservationContext : IObservationView
    {
        private readonly BlipObservationRecord record;
        private readonly ConditionConverter converter;

        public BlipObservationContext(BlipObservationRecord record, ConditionConverter converter)
        {
            this.record = record;
            this.converter = converter;
        }

        public string GetLabel()
        {
            return record.Label;
        }

        public IPAddress GetClientAddress()
        {
            return record.GetAddress();
        }

        public DateTime GetObservedAtUtc()
        {
            return record.GetObservedAtUtc();
        }

        public bool IsActive()
        {
            return record.IsActive();
        }

        public string GetSiteName()
        {
            return record.GetOwner().GetFirst();
        }

        public string ResolvedName => record.ResolvedName;

        public ExtraFilter GetExtraFilter()
        {
            // This view supplies no extra filter.
            return null;
        }

        public AccountItem ResolveValue(IFilterSource source)
        {
            // A calendar source is evaluated against this view itself.
            if (source is DefaultCalendar calendar)
            {
                return calendar.Evaluate(this);
            }

            if (source is CursorBase cursor)
            {
                var fields = record.ExtraFields;
                if (fields != null)
                {
                    // The field is looked up by the source's name, and a match becomes an
                    // AccountItem holding that field's value.
                    ExtraField field = fields.Find(source.GetName());
                    if (field != null)
                    {
                        switch (field)
                        {
                            case BooleanExtraField booleanField:
                                return new AccountItem(null, booleanField.GetValue());
                            case LongExtraField longField:
                                return new AccountItem(null, longField.GetValue());
                            case StringExtraField stringField:
                                return new AccountItem(null, stringField.GetValue());
                            case TimeCursor timeField:
                                return new AccountItem(null, timeField.GetValue());
                            default:
                                throw new ArgumentOutOfRangeException(StringTable.GetPropertyName(-1584634164));
                        }
                    }
                }

                // When the record has no extra fields, or none with that name, the result is a
                // null of the type the cursor declares. Any kind other than Boolean, Long or
                // String gets a null DateTime.
                switch (cursor.GetValueKind())
                {
                    case ValueKind.Boolean:
                        return new AccountItem(null, (bool?)null);
                    case ValueKind.Long:
                        return new AccountItem(null, (long?)null);
                    case ValueKind.String:
                        return new AccountItem(null, (string)null);
                    default:
                        return new AccountItem(null, (DateTime?)null);
                }
            }

            // A source that is neither a calendar nor a cursor yields the default AccountItem
            // value.
            return default;
        }
    }
}
