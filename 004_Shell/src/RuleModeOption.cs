/// <summary>
/// A choice of the rule form's mode box: what a successful logon does to the rule's count, as the
/// service's ResetMode reads the value (0 none, 1 reset).
/// </summary>
public sealed class RuleModeOption
{
    private static readonly RuleModeOption First = new RuleModeOption(0, "Keep counting after a successful logon");
    private static readonly RuleModeOption Second = new RuleModeOption(1, "Reset the count after a successful logon");
    private readonly string text;

    private RuleModeOption(int value, string text)
    {
        Value = value;
        this.text = text;
    }

    public static RuleModeOption FirstOption() => First;

    public static RuleModeOption SecondOption() => Second;

    public int Value { get; }

    public override string ToString() => text;
}
