public sealed partial record ValidationReport<TField, TError>
{
    /// <summary>
    /// True while no field has a failure.
    /// </summary>
    public bool Success => Errors.Count == 0;
}
