using ReactiveUI;
using Obvilin.Console.Windows.Controls;

/// <summary>
/// A view bound to a <see cref="ObvilinAccountLicenseGroupEditViewModel"/>.
/// </summary>
public abstract class ViewBase2 : ReactiveUserControl<ObvilinAccountLicenseGroupEditViewModel>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ViewBase2"/> class.
    /// </summary>
    protected ViewBase2()
    {
    }
}
