namespace Shell;

public sealed partial class DataModelPanel
{
    /// <summary>
    /// Shows the static key when one overrides the model; otherwise the endpoint's name, system and
    /// version, and its node in the details.
    /// </summary>
    private void UpdateUIElements()
    {
        if (OverrideStaticDataModel is { } key)
        {
            NameText.Text = key.Key;
            TypeText.Text = string.Empty;
            SetValueText(string.Empty);
            Details.NodeID = null;
            return;
        }

        var endpoint = CombinedDataModel?.StaticModel;
        NameText.Text = endpoint?.MajorDetail ?? string.Empty;
        TypeText.Text = endpoint?.OSDetail ?? string.Empty;
        SetValueText(endpoint?.VersionDetail ?? string.Empty);
        Details.NodeID = endpoint?.NodeID;
    }
}
