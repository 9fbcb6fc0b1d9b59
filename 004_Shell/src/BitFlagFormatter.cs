/*
 * Renders operator flags as text for a given field kind. Zero gives an empty string. Otherwise the
 * output starts with a looked-up prefix. Each recognised flag is cleared from a working copy as
 * its label is appended, with a separator between entries. Any bits still set at the end are
 * appended as the enum's own text, and the result closes with '>'.
 */
#nullable enable
using System.Text;

public static class BitFlagFormatter
{
    public static string Format(this global::Obvilin.Service.Shared.ConditionComponentFieldOperatorFlags choice, global::ExtraFieldKind kind)
    {
        // A zero value returns early, so the prefix and closing '>' appear only when some bit is
        // set.
        if (choice == 0)
        {
            return string.Empty;
        }
        var builder = new global::System.Text.StringBuilder(global::StringTable.Lookup(-274370924));
        var is_first_choice = true;
        // Invert is checked for every kind, so when set its label is always the first entry.
        if (TakeFlag(global::Obvilin.Service.Shared.ConditionComponentFieldOperatorFlags.Invert))
        {
            AppendEntry(global::StringTable.Lookup(-274449923));
        }
        if (kind == 0)
        {
            if (TakeFlag(global::Obvilin.Service.Shared.ConditionComponentFieldOperatorFlags.TypeSpecific1))
            {
                AppendEntry(global::StringTable.Lookup(-274449944));
            }
            if (TakeFlag(global::Obvilin.Service.Shared.ConditionComponentFieldOperatorFlags.TypeSpecific2))
            {
                AppendEntry(global::StringTable.Lookup(-274450428));
            }
        }
        // For timestamps the order is TypeSpecific2, then 1, then 3, so labels appear in that
        // order and not in bit order.
        if (kind == global::ExtraFieldKind.TimestampUTC)
        {
            if (TakeFlag(global::Obvilin.Service.Shared.ConditionComponentFieldOperatorFlags.TypeSpecific2))
            {
                AppendEntry(global::StringTable.Lookup(-274450399));
            }
            if (TakeFlag(global::Obvilin.Service.Shared.ConditionComponentFieldOperatorFlags.TypeSpecific1))
            {
                AppendEntry(global::StringTable.Lookup(-274450342));
            }
            if (TakeFlag(global::Obvilin.Service.Shared.ConditionComponentFieldOperatorFlags.TypeSpecific3))
            {
                AppendEntry(global::StringTable.Lookup(-274450317));
            }
        }
        if (kind == global::ExtraFieldKind.Long)
        {
            if (TakeFlag(global::Obvilin.Service.Shared.ConditionComponentFieldOperatorFlags.TypeSpecific1))
            {
                AppendEntry(global::StringTable.Lookup(-274450323));
            }
            if (TakeFlag(global::Obvilin.Service.Shared.ConditionComponentFieldOperatorFlags.TypeSpecific2))
            {
                AppendEntry(global::StringTable.Lookup(-274450298));
            }
        }
        // Leftover bits reach this point. For example, kind Long with TypeSpecific3 set never
        // takes that flag, so it is printed here through ToString.
        if (choice != 0)
        {
            AppendEntry(global::StringTable.Lookup(-274450247) + choice.ToString() + global::StringTable.Lookup(-274370737));
        }
        builder.Append('>');
        return builder.ToString();

        // Writes the separator before every entry except the first, using the shared
        // is_first_choice flag.
        void AppendEntry(string text)
        {
            if (is_first_choice)
            {
                is_first_choice = false;
            }
            else
            {
                builder.Append(global::StringTable.Lookup(-274365808));
            }
            builder.Append(text);
        }

        // Succeeds only when all bits of the flag are set. It then clears them from the captured
        // parameter, so the leftover check sees only the bits no label used.
        bool TakeFlag(global::Obvilin.Service.Shared.ConditionComponentFieldOperatorFlags flag)
        {
            if ((choice & flag) == flag)
            {
                choice &= ~flag;
                return true;
            }
            return false;
        }
    }
}
