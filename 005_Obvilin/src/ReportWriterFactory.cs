using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Hoster;

/// <summary>
/// Writes the texts the console shows for detectors, their fields, groups and values, and for
/// settings, into the hosted translation strings. A writer collects texts; Commit replaces the
/// whole set. After Close, commits are ignored.
/// </summary>
internal sealed class ReportWriterFactory
{
    private readonly TextRoot text;
    private bool closed;

    public ReportWriterFactory(TextRoot text)
    {
        this.text = text;
    }

    public Writer CreateWriter() => new Writer(this);

    public void Close()
    {
        closed = true;
    }

    internal sealed class Writer
    {
        private readonly ReportWriterFactory owner;
        private readonly Dictionary<long, TranslationString> strings = new Dictionary<long, TranslationString>();

        public Writer(ReportWriterFactory owner)
        {
            this.owner = owner;
        }

        private void Add(string language, string domain, string purpose, string item, string key, string value)
        {
            long id = strings.Count;
            strings[id] = new TranslationString(id, language, domain, purpose, item, key, value);
        }

        public void WriteDetector(string language, string detector, string value) => Add(language, detector, "Detector", string.Empty, detector, value);

        public void WriteField(string language, string detector, string field, string value) => Add(language, detector, "Field", string.Empty, field, value);

        public void WriteGroup(string language, string detector, string group, string value) => Add(language, detector, "Group", string.Empty, group, value);

        public void WriteGroupValue(string language, string detector, string group, string groupValue, string value) => Add(language, detector, "GroupValue", group, groupValue, value);

        public void WriteSetting(string language, string key, string value) => Add(language, string.Empty, "Setting", string.Empty, key, value);

        public void Commit()
        {
            if (!owner.closed)
            {
                owner.text.TranslationStrings.ReplaceEntireContents(strings);
            }
        }
    }
}
