/*
 * Declares an empty ReactiveUI user control typed to LiveObservationsViewModel.
 */
namespace Shell
{
    public class LiveObservationsView : ReactiveUI.ReactiveUserControl<global::Obvilin.Console.Windows.Controls.LiveObservationsViewModel>
    {
        public LiveObservationsView()
        {
        }
    }
}
