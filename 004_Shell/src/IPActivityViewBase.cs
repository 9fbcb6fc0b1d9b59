/*
 * Abstract ReactiveUI user control base typed to IPActivityViewModel, with an empty protected
 * constructor.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;

public abstract class IPActivityViewBase : ReactiveUserControl<IPActivityViewModel>
{
    protected IPActivityViewBase()
    {
    }
}
