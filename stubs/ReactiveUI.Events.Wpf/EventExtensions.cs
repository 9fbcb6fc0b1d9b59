// Stand-in for ReactiveUI.Events.WPF (not served on NuGet): the Events() extensions the project calls, GotFocus and
// LostFocus of a UIElement and SelectionChanged of a Selector; each is an observable of the event's arguments,
// subscribed to the event while observed. Written from the project's callers.
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace System.Windows
{
    public static class EventExtensions
    {
        public static RxUIElementEvents Events(this UIElement item) => new RxUIElementEvents(item);

        public static RxSelectorEvents Events(this Selector item) => new RxSelectorEvents(item);
    }

    public class RxUIElementEvents
    {
        private readonly UIElement data;

        public RxUIElementEvents(UIElement data)
        {
            this.data = data;
        }

        public IObservable<RoutedEventArgs> GotFocus => Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(h => (_, e) => h(e), x => data.GotFocus += x, x => data.GotFocus -= x);

        public IObservable<RoutedEventArgs> LostFocus => Observable.FromEvent<RoutedEventHandler, RoutedEventArgs>(h => (_, e) => h(e), x => data.LostFocus += x, x => data.LostFocus -= x);
    }

    public class RxSelectorEvents
    {
        private readonly Selector data;

        public RxSelectorEvents(Selector data)
        {
            this.data = data;
        }

        public IObservable<SelectionChangedEventArgs> SelectionChanged => Observable.FromEvent<SelectionChangedEventHandler, SelectionChangedEventArgs>(h => (_, e) => h(e), x => data.SelectionChanged += x, x => data.SelectionChanged -= x);
    }
}
