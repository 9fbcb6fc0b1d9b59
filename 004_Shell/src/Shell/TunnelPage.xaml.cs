/*
 * Code-behind that pairs seven named sections with their grids once the markup is loaded, then
 * lets one shared click handler start tracking on the section whose button raised the click.
 */
using System.Windows;
using System.Windows.Controls;

namespace Shell;

public sealed partial class SectionsView : UserControl
{
    public SectionsView()
    {
        // Must precede the Attach calls, because the named section and grid fields stay null
        // until InitializeComponent assigns them.
        this.InitializeComponent();

        // Each section is attached to the grid of the same ordinal, with the same null and false
        // arguments for all seven.
        FirstSection.Attach(FirstGrid, null, false);
        SecondSection.Attach(SecondGrid, null, false);
        ThirdSection.Attach(ThirdGrid, null, false);
        FourthSection.Attach(FourthGrid, null, false);
        FifthSection.Attach(FifthGrid, null, false);
        SixthSection.Attach(SixthGrid, null, false);
        SeventhSection.Attach(SeventhGrid, null, false);
    }

    /// <summary>
    /// Sender is matched by reference against each button, so a click from any other sender starts
    /// nothing.
    /// </summary>
    private void TunnelPage_Click(object sender, RoutedEventArgs e)
    {
        if (sender == FirstButton) FirstSection.BeginTracking();
        if (sender == SecondButton) SecondSection.BeginTracking();
        if (sender == ThirdButton) ThirdSection.BeginTracking();
        if (sender == FourthButton) FourthSection.BeginTracking();
        if (sender == FifthButton) FifthSection.BeginTracking();
        if (sender == SixthButton) SixthSection.BeginTracking();
        if (sender == SeventhButton) SeventhSection.BeginTracking();
    }
}
