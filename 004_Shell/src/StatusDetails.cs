/// <summary>
/// The plain form of a lamp status: its state and its text.
/// </summary>
public readonly record struct StatusDetails(LampState State, string Text)
{
    public LampState GetLampState() => State;
}
