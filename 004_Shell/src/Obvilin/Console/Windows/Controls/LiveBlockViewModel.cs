using Obvilin.Service.Shared;
using ReactiveUI;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// A row of the live blocks list. A block seen again updates its row (Current), so the list
    /// keeps the row.
    /// </summary>
    public sealed class LiveBlockViewModel : ReactiveObject
    {
        private LiveBlock current;

        public LiveBlockViewModel(LiveBlock live, Lifetime lifetime)
        {
            current = live;
        }

        public LiveBlock Current
        {
            get => current;
            private set => this.RaiseAndSetIfChanged(ref current, value);
        }

        public void Update(LiveBlock live)
        {
            Current = live;
        }
    }
}
