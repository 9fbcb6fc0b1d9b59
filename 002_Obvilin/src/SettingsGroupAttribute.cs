/*
 * Attaches a SettingsGrouping value to a property, at most once and not inherited; GetGrouping
 * returns the value passed to the constructor.
 */
using System;
using Obvilin.Client.Core;

[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
internal sealed class SettingsGroupAttribute : Attribute
{
    private SettingsGrouping grouping;

    public SettingsGroupAttribute(SettingsGrouping grouping)
    {
        this.grouping = grouping;
    }

    public SettingsGrouping GetGrouping()
    {
        return grouping;
    }
}
