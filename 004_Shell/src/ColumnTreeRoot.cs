using System.Collections;
using System.Collections.ObjectModel;

/// <summary>
/// The root row of the live observations list: its children are the observations
/// (TreeChildrenAdapter asks it for them).
/// </summary>
public sealed class ColumnTreeRoot
{
    private readonly ObservableCollection<ObservationViewModel> observations;

    public ColumnTreeRoot(ObservableCollection<ObservationViewModel> observations)
    {
        this.observations = observations;
    }

    public IEnumerable GetTreeListBoxChildren()
    {
        return observations;
    }
}
