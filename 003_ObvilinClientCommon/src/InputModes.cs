namespace Obvilin.ClientCommon
{
    /// <summary>
    /// What a rule editor is doing: showing a rule, editing it, or making a new one.
    /// </summary>
    public enum InputModes
    {
        Read,
        Edit,
        Create,
        // no rule chosen, nothing to edit: the same state as Read, under the name 002's rule pages use
        None = Read
    }
}
