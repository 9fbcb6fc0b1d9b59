/*
 * Parameter attribute holding an optional note string; the parameterless constructor leaves Note
 * null.
 */
using System;

[AttributeUsage(AttributeTargets.Parameter)]
public sealed class ParameterNoteAttribute : Attribute
{
    private readonly string note;

    public ParameterNoteAttribute()
    {
    }

    public ParameterNoteAttribute([NameRule] [ParameterNote] string note)
    {
        this.note = note;
    }

    [Targetable]
    public string Note
    {
        get
        {
            return this.note;
        }
    }
}
