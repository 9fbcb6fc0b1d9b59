using System;

/// <summary>
/// Names, for the log, what a parameter's value stands for.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
internal sealed class LogLabelAttribute : Attribute
{
    public LogLabelAttribute(string label)
    {
        Label = label;
    }

    public string Label { get; }
}
