/*
 * Declares a control filter and the labelled item it judges.
 */
using System.Windows.Controls;

public interface IControlFilter
{
    bool Accepts(Control control, ILabeledItem item);
}

public interface ILabeledItem
{
    string GetDetails();
    string GetLabel();
}
