/*
 * Wraps one property of a group instance as a lens of a single value type: bool, byte array, UTC
 * DateTime, Guid or string. Each lens stores no value itself; reads call a getter delegate, writes
 * call a setter delegate with a value pulled from a modification source, and a reset writes null.
 * The group and property name are kept only so callers can tell which property a lens targets. All
 * five classes share this shape and differ only in value type.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{

    /// <summary>
    /// A modification model lens for modifying property values on shape group instances (ie: some instance of something that has lensable properties).
    /// </summary>
    public class LensPropBool<TGroup> : ILensPropBool<TGroup>
    {
        /// <summary>
        /// Every read and write goes through these caller-supplied delegates, which decide where
        /// the value actually lives.
        /// </summary>
        private Func<bool?> _getValue;
        private Action<bool?> _setValue;

        /// <summary>
        /// Private, so instances come only from Create, which returns them as the interface type.
        /// </summary>
        private LensPropBool(TGroup group, string propName, Func<bool?> getValue, Action<bool?> setValue)
        {
            this._getValue = getValue;
            this._setValue = setValue;
            this.Group = group;
            this.PropName = propName;
        }

        public static ILensPropBool<TGroup> Create(TGroup group, string propName, Func<bool?> getter, Action<bool?> setter)
        {
            return new LensPropBool<TGroup>(group, propName, getter, setter);
        }

        /// <summary>
        /// Neither delegate receives Group or PropName; these only identify the target.
        /// </summary>
        public TGroup Group { get; }
        public string PropName { get; }

        public bool? GetCurrentValue()
        {
            return this._getValue();
        }

        /// <summary>
        /// The source is asked for its value at call time, and that value, null included, goes
        /// straight to the setter.
        /// </summary>
        public void SetCurrentValue(ILensModificationBoolSource source)
        {
            this._setValue(source.GetValue());
        }

        /// <summary>
        /// A reset is just a write of null; what null means for the property is up to the setter.
        /// </summary>
        public void ResetValue()
        {
            this._setValue(null);
        }
    }

    /// <summary>
    /// A modification model lens for modifying property values on shape group instances (ie: some instance of something that has lensable properties).
    /// </summary>
    public class LensPropBytes<TGroup> : ILensPropBytes<TGroup>
    {
        /// <summary>
        /// Same delegate pair as the bool lens; the array reference is passed through without
        /// copying here.
        /// </summary>
        private Func<byte[]?> _getValue;
        private Action<byte[]?> _setValue;

        private LensPropBytes(TGroup group, string propName, Func<byte[]?> getValue, Action<byte[]?> setValue)
        {
            this._getValue = getValue;
            this._setValue = setValue;
            this.Group = group;
            this.PropName = propName;
        }

        public static ILensPropBytes<TGroup> Create(TGroup group, string propName, Func<byte[]?> getter, Action<byte[]?> setter)
        {
            return new LensPropBytes<TGroup>(group, propName, getter, setter);
        }

        public TGroup Group { get; }
        public string PropName { get; }

        public byte[]? GetCurrentValue()
        {
            return this._getValue();
        }

        public void SetCurrentValue(ILensModificationBytesSource source)
        {
            // The array the source returns reaches the setter as the same reference.
            this._setValue(source.GetValue());
        }

        public void ResetValue()
        {
            this._setValue(null);
        }
    }

    /// <summary>
    /// A modification model lens for modifying property values on shape group instances (ie: some instance of something that has lensable properties).
    /// </summary>
    public class LensPropDateTimeUTC<TGroup> : ILensPropDateTimeUTC<TGroup>
    {
        /// <summary>
        /// DateTime values pass through untouched; nothing here converts or checks the Kind, so
        /// keeping them UTC falls to the getter, setter and source.
        /// </summary>
        private Func<DateTime?> _getValue;
        private Action<DateTime?> _setValue;

        private LensPropDateTimeUTC(TGroup group, string propName, Func<DateTime?> getValue, Action<DateTime?> setValue)
        {
            this._getValue = getValue;
            this._setValue = setValue;
            this.Group = group;
            this.PropName = propName;
        }

        public static ILensPropDateTimeUTC<TGroup> Create(TGroup group, string propName, Func<DateTime?> getter, Action<DateTime?> setter)
        {
            return new LensPropDateTimeUTC<TGroup>(group, propName, getter, setter);
        }

        public TGroup Group { get; }
        public string PropName { get; }

        public DateTime? GetCurrentValue()
        {
            return this._getValue();
        }

        public void SetCurrentValue(ILensModificationDateTimeUTCSource source)
        {
            // A DateTime from the source is handed on with its Kind unchanged.
            this._setValue(source.GetValue());
        }

        public void ResetValue()
        {
            this._setValue(null);
        }
    }

    /// <summary>
    /// A modification model lens for modifying property values on shape group instances (ie: some instance of something that has lensable properties).
    /// </summary>
    public class LensPropGuid<TGroup> : ILensPropGuid<TGroup>
    {
        /// <summary>
        /// Guid lens with the same delegate pair; a null Guid? stands for no value.
        /// </summary>
        private Func<Guid?> _getValue;
        private Action<Guid?> _setValue;

        private LensPropGuid(TGroup group, string propName, Func<Guid?> getValue, Action<Guid?> setValue)
        {
            this._getValue = getValue;
            this._setValue = setValue;
            this.Group = group;
            this.PropName = propName;
        }

        public static ILensPropGuid<TGroup> Create(TGroup group, string propName, Func<Guid?> getter, Action<Guid?> setter)
        {
            return new LensPropGuid<TGroup>(group, propName, getter, setter);
        }

        public TGroup Group { get; }
        public string PropName { get; }

        public Guid? GetCurrentValue()
        {
            return this._getValue();
        }

        public void SetCurrentValue(ILensModificationGuidSource source)
        {
            this._setValue(source.GetValue());
        }

        public void ResetValue()
        {
            // Resets by writing null, as the other lenses do.
            this._setValue(null);
        }
    }

    /// <summary>
    /// A modification model lens for modifying property values on shape group instances (ie: some instance of something that has lensable properties).
    /// </summary>
    public class LensPropString<TGroup> : ILensPropString<TGroup>
    {
        /// <summary>
        /// String lens with the same delegate pair; an empty string and null both reach the setter
        /// as they are.
        /// </summary>
        private Func<string?> _getValue;
        private Action<string?> _setValue;

        private LensPropString(TGroup group, string propName, Func<string?> getValue, Action<string?> setValue)
        {
            this._getValue = getValue;
            this._setValue = setValue;
            this.Group = group;
            this.PropName = propName;
        }

        public static ILensPropString<TGroup> Create(TGroup group, string propName, Func<string?> getter, Action<string?> setter)
        {
            return new LensPropString<TGroup>(group, propName, getter, setter);
        }

        public TGroup Group { get; }
        public string PropName { get; }

        public string? GetCurrentValue()
        {
            return this._getValue();
        }

        public void SetCurrentValue(ILensModificationStringSource source)
        {
            this._setValue(source.GetValue());
        }

        public void ResetValue()
        {
            // Writes null, not an empty string.
            this._setValue(null);
        }
    }
}
