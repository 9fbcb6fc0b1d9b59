namespace Obvilin.ClientCommon
{
    /// <summary>
    /// What a rule editor is doing: showing a rule, editing it, or making a new one.
    /// </summary>
    public enum InputModes
    {
        Read,
        Edit,
        Create
    }
}
