using System.Windows;
using System.Windows.Controls;

namespace Shell;

public sealed partial class SectionsView : UserControl
{
    public SectionsView()
    {
        // Must precede the StartUI calls, because the named section and grid fields stay null
        // until InitializeComponent assigns them.
        this.InitializeComponent();

        FirstSection.StartUI(FirstGrid, null, false);
        SecondSection.StartUI(SecondGrid, null, false);
        ThirdSection.StartUI(ThirdGrid, null, false);
        FourthSection.StartUI(FourthGrid, null, false);
        FifthSection.StartUI(FifthGrid, null, false);
        SixthSection.StartUI(SixthGrid, null, false);
        SeventhSection.StartUI(SeventhGrid, null, false);
    }

    /// <summary>
    /// All seven buttons share this handler; the sender picks which section starts tracking, and
    /// any other sender starts none.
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
