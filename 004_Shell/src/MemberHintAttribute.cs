/*
 * A repeatable attribute for methods and parameters with settable Note, Priority and Target
 * properties. Any property left unset keeps its default: null for the strings and 0 for Priority.
 */
using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, AllowMultiple = true)]
public sealed class MemberHintAttribute : Attribute
{
    private string note;
    private int priority;
    private string target;

    public MemberHintAttribute()
    {
    }

    [Targetable]
    public string Note
    {
        get => note;
        set => note = value;
    }

    public int Priority
    {
        get => priority;
        set => priority = value;
    }

    [Targetable]
    public string Target
    {
        get => target;
        set => target = value;
    }
}
