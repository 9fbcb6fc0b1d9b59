using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

/// <summary>
/// A view of a connected service
/// </summary>
public class ConnectedServiceView : ReactiveUI.ReactiveUserControl<Obvilin.Console.Windows.Controls.ConnectedServiceViewModel>
{
}
