namespace Obvilin.Client
{
    using System;

    /// <summary>
    ///     Boolean detector extra field info.
    /// </summary>
    [Serializable]
    public class DetectorExtraBooleanFieldInfo : DetectorExtraFieldInfo
    {
        private readonly string _name;
        private readonly string _displayName;
        private readonly Func<bool?, string> _readableTextConverter;

        /// <summary>
        /// Internal so fields are created only within this assembly; no argument is checked, so a
        /// null name or converter is stored as given.
        /// </summary>
        internal DetectorExtraBooleanFieldInfo(string name, string displayName, Func<bool?, string> readableTextConverter)
        {
            _name = name;
            _displayName = displayName;
            _readableTextConverter = readableTextConverter;
        }

        /// <summary>
        ///     Gets the field type.
        /// </summary>
        /// <value>Type of the field.</value>
        public override DetectorExtraFieldType Type
        {
            // Fixed, so this class always passes the type check of the Boolean accessor in
            // DetectorExtraDataBag.
            get { return DetectorExtraFieldType.Boolean; }
        }

        /// <summary>Gets the user friendly name of the extra field.</summary>
        /// <value>User friendly name of the data field.</value>
        public override string DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        ///     Gets the converter between value and its user friendly text.
        /// </summary>
        /// <value>
        ///     The converter between value and its user friendly text.
        /// </value>
        public Func<bool?, string> ReadableTextConverter
        {
            // Takes bool? so an unset value can be turned into text as well; it may be null if
            // none was given at construction.
            get { return _readableTextConverter; }
        }

        /// <summary>Gets the name of the extra field.</summary>
        /// <value>Name of the extra field.</value>
        public override string Name
        {
            get { return _name; }
        }
    }
}
