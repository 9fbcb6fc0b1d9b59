// Stand-in for Actipro's date and time edit boxes (not the maker's code), written from the callers in this repo.
using System;
using System.Collections.Generic;
using System.Globalization;
using ActiproSoftware.Windows.Controls.Editors.Primitives;

namespace ActiproSoftware.Windows.Controls.Editors
{
    /// <summary>Edits a TimeSpan?; Format is a .NET TimeSpan format string ("c" by default).</summary>
    public class TimeSpanEditBox : EditBoxBase<TimeSpan>
    {
        protected override string DefaultFormat => "c";

        protected override string FormatValue(TimeSpan value, string format, CultureInfo culture) => value.ToString(format, culture);

        protected override bool TryParseValue(string text, string format, CultureInfo culture, out TimeSpan value) =>
            TimeSpan.TryParseExact(text, format, culture, out value) || TimeSpan.TryParse(text, culture, out value);
    }

    /// <summary>Edits a DateTime? shown as a date ("d" by default).</summary>
    public class DateEditBox : EditBoxBase<DateTime>
    {
        protected override string DefaultFormat => "d";

        /// <summary>The runs of letters and digits in the shown text (day, month, year...), in order.</summary>
        public IEnumerable<IPart> Parts => TextPart.Split(Text);

        protected override string FormatValue(DateTime value, string format, CultureInfo culture) => value.ToString(format, culture);

        protected override bool TryParseValue(string text, string format, CultureInfo culture, out DateTime value) =>
            DateTime.TryParseExact(text, format, culture, DateTimeStyles.AllowWhiteSpaces, out value)
            || DateTime.TryParse(text, culture, DateTimeStyles.AllowWhiteSpaces, out value);
    }

    /// <summary>Edits a DateTime? shown as a time of day ("t" by default); a typed time keeps the date of the current value (else today).</summary>
    public class TimeEditBox : EditBoxBase<DateTime>
    {
        protected override string DefaultFormat => "t";

        protected override string FormatValue(DateTime value, string format, CultureInfo culture) => value.ToString(format, culture);

        protected override bool TryParseValue(string text, string format, CultureInfo culture, out DateTime value)
        {
            if (!DateTime.TryParseExact(text, format, culture, DateTimeStyles.AllowWhiteSpaces, out var parsed)
                && !DateTime.TryParse(text, culture, DateTimeStyles.AllowWhiteSpaces, out parsed))
            {
                value = default;
                return false;
            }
            value = (Value?.Date ?? DateTime.Today) + parsed.TimeOfDay;
            return true;
        }
    }
}
