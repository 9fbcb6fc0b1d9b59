// Stand-in for Actipro's number edit boxes (not the maker's code), written from the callers in this repo.
using System.Globalization;

namespace ActiproSoftware.Windows.Controls.Editors
{
    /// <summary>Edits a short?.</summary>
    public class Int16EditBox : EditBoxBase<short>
    {
        protected override string DefaultFormat => "G";

        protected override string FormatValue(short value, string format, CultureInfo culture) => value.ToString(format, culture);

        protected override bool TryParseValue(string text, string format, CultureInfo culture, out short value) =>
            short.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, culture, out value);
    }

    /// <summary>Edits an int?.</summary>
    public class Int32EditBox : EditBoxBase<int>
    {
        protected override string DefaultFormat => "G";

        protected override string FormatValue(int value, string format, CultureInfo culture) => value.ToString(format, culture);

        protected override bool TryParseValue(string text, string format, CultureInfo culture, out int value) =>
            int.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, culture, out value);
    }
}
