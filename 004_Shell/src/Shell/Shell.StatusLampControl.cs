/*
 * A WPF user control that draws a status lamp (a styled ellipse, an optional label and a highlight
 * line) from an observable stream of ILampStatus values. A new LampStatusSource, or CurrentStatus,
 * is handed to statusSubject. Each activation subscribes OnStatus to that subject, which marshals
 * every non-null status onto the dispatcher and redraws via SetLamp and UpdateLamp. The last drawn
 * pair is kept in currentLamp so theme changes can re-resolve styles. Deactivation pushes null
 * into the subject and marks the control as disposed until its next activation.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;
using Obvilin.Known;
using Obvilin.Core.Common;

namespace Shell;

public sealed partial class StatusLampControl : UserControl, IActivatableView
{
    /// <summary>
    /// The first segment of a GUID, eight hex characters, tags each log line so several lamps can
    /// be told apart.
    /// </summary>
    private readonly string instanceId = Guid.NewGuid().ToString().Split('-')[0];

    private static InAppLogger logger = InAppLog.MakeLogger(StringTable.Lookup(-274425448));

    #region OnlyLamp

    public static readonly DependencyProperty OnlyLampProperty =
        DependencyProperty.Register(nameof(OnlyLamp), typeof(bool), typeof(StatusLampControl),
            new PropertyMetadata(false, OnOnlyLampChanged));

    #endregion

    #region LampStatusSource

    public static readonly DependencyProperty LampStatusSourceProperty =
        DependencyProperty.Register(nameof(LampStatusSource), typeof(IObservable<ILampStatus>), typeof(StatusLampControl),
            new UIPropertyMetadata(OnLampStatusSourceChanged));

    /// <summary>
    /// Runs whenever the source property changes and again on each activation, because
    /// OnDeactivated replaced the subject's value with null.
    /// </summary>
    private void SubscribeToSource()
    {
        var source = LampStatusSource;

        logger.Log($"{instanceId}: {statusText} -- Source:{source}");

        if (source == null)
        {
            return;
        }

        // The null starting value is ignored by OnStatus, so the lamp keeps its last drawing until
        // the source yields a real status.
        statusSubject.Succeed(source.ToCurrentValue<ILampStatus?>(null));
    }

    #endregion

    #region Only Lamp

    public bool OnlyLamp
    {
        get { return (bool)GetValue(OnlyLampProperty); }
        set { SetValue(OnlyLampProperty, value); }
    }

    /// <summary>
    /// Only toggles visibility; UpdateLamp may still collapse the label afterwards when the text is
    /// blank.
    /// </summary>
    private void UpdateLabelVisibility()
    {
        statusLabel.Visibility = OnlyLamp ? Visibility.Collapsed: Visibility.Visible;
    }

    #endregion

    #region LampStatusProperty

    public IObservable<ILampStatus>? LampStatusSource
    {
        get { return (IObservable<ILampStatus>?)GetValue(LampStatusSourceProperty); }
        set { SetValue(LampStatusSourceProperty, value); }
    }

    /// <summary>
    /// The setter wraps a single value in Observable.Return and assigns it as the source, so it
    /// goes through the same source-changed path as a bound stream.
    /// </summary>
    public ILampStatus? CurrentStatus
    {
        get { return null; }
        set
        {
            LampStatusSource = Observable.Return(value);
        }
    }

    #endregion

    #region Color

    /// <summary>
    /// Stores the pair before drawing so OnThemeChanged can redraw the same state with newly
    /// resolved styles.
    /// </summary>
    private void SetLamp(StatusColor state, string text)
    {
        currentLamp = new ValueTuple<StatusColor, string>(state, text);

        UpdateLamp();
    }

    #region StatusText Property

    private string statusText = StringTable.Lookup(-274358661);

    public string StatusText
    {
        get { return statusText; }
        set
        {
            statusText = value;
            logger.Log($"{instanceId}: {statusText}");
        }
    }

    #endregion
    /// <summary>
    /// With no stored lamp this only logs. Otherwise it maps the colour to a pair of style keys,
    /// and FindResource throws if a key is missing from the resources in scope.
    /// </summary>
    private void UpdateLamp()
    {
        string? valueStyle;
        string? text;
        StatusColor state;
        if (currentLamp is {} lamp)
        {
            state = lamp.Item1;
            text = lamp.Item2;
            // The line is hidden by default and only the Green case shows it again.
            lampLine.Visibility = Visibility.Hidden;
        
            valueStyle = "mby-status-lamp-value-ok";
            var labelStyle = "mby-status-lamp-label-off";
        
            switch (state)
            {
                case StatusColor.Dim:
                    valueStyle = "mby-status-lamp-value-off";
                    labelStyle = "mby-status-lamp-label-off";
                    break;
                case StatusColor.Green:
                    valueStyle = "mby-status-lamp-value-ok";
                    labelStyle = "mby-status-lamp-label-off";
                    lampLine.Visibility = Visibility.Visible;
                    break;
                case StatusColor.Yellow:
                    valueStyle = "mby-status-lamp-value-warn";
                    labelStyle = "mby-status-lamp-label-warn";
                    break;
                case StatusColor.Red:
                    valueStyle = "mby-status-lamp-value-bad";
                    labelStyle = "mby-status-lamp-label-bad";
                    break;
                case StatusColor.Missing:
                    valueStyle = "mby-status-lamp-value-ignore";
                    labelStyle = "mby-status-lamp-label-ignore";

                    break;
                default:
                    // An undefined StatusColor value fails loudly rather than drawing a default
                    // colour.
                    throw new ArgumentOutOfRangeException();
            }
        
            lampEllipse.Style = FindResource(valueStyle) as Style;
            statusLabel.Style = FindResource(labelStyle) as Style;

            // Blank text or lamp-only mode collapses the label. For example, OnlyLamp true with
            // text "Connected" shows no label but a "Connected" tooltip on the canvas.
            if (string.IsNullOrWhiteSpace(text) || OnlyLamp)
            {
                statusLabel.Content = string.Empty;
                statusLabel.Visibility = Visibility.Collapsed;
                
                if (!string.IsNullOrWhiteSpace(text))
                {
                    statusCanvas.ToolTip = text;
                }
                else
                {
                    statusCanvas.ToolTip = null;
                }
                
            }
            else
            {
                statusLabel.Content = text;
                statusLabel.Visibility = Visibility.Visible;
                statusCanvas.ToolTip = null;
            }

            logger.Log($"{instanceId}: {statusText} -- Color:{state} Message:{text}");
        }
        else
        {
            logger.Log($"{instanceId}: {statusText} -- Color:NotSet");

        }
    }


    private static void OnOnlyLampChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        if (sender is not StatusLampControl control)
        {
            return;
        }

        control.UpdateLabelVisibility();
    }

    private static void OnLampStatusSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        if (sender is not StatusLampControl control)
        {
            return;
        }

        control.SubscribeToSource();
    }
    #endregion

    private readonly SerialCurrentValue<ILampStatus?> statusSubject;
    private DateTime? disposedAt;
    private bool isDisposed;
    private (StatusColor, string)? currentLamp;

    /// <summary>
    /// statusSubject is created before InitializeComponent in case XAML sets LampStatusSource,
    /// whose callback reaches SubscribeToSource and uses the subject.
    /// </summary>
    public StatusLampControl()
    {
        logger.Hush();
        logger.Log($"{instanceId}: Created");

        statusSubject = new SerialCurrentValue<ILampStatus?>(null, (Lifetime?)null);
        InitializeComponent();
        
        // ReactiveUI calls OnActivated on every activation and disposes the passed collection on
        // deactivation.
        this.WhenActivated(OnActivated);
    }

    private void OnActivated(CompositeDisposable disposables)
    {
        isDisposed = false;
        var themeMonitor = App.Current();


        if (themeMonitor != null)
        {
            // Theme notifications are observed on the dispatcher because UpdateLamp touches UI
            // elements and looks up resources.
            themeMonitor.GetThemeChanged().ObserveOnDispatcher().Subscribe(OnThemeChanged).DisposeWith(disposables);
        }

        statusSubject.Subscribe(OnStatus).DisposeWith(disposables);
        
        if (LampStatusSource != null)
        {
            SubscribeToSource();
        }
        
        // Draws the subject's current value at once, without waiting for OnStatus's queued
        // dispatcher callback.
        var status = statusSubject.Value;

        if (status != null)
        {
            var (state, text) = status!.GetLampStatus();
            SetLamp(state,text);
        }
        else
        {
            UpdateLamp();
        }
        
        // Added last so OnDeactivated runs along with the other subscriptions when the activation
        // ends.
        disposables.Add(Disposable.Create(OnDeactivated));
    }

    private void OnThemeChanged(Unit unit)
    {
        UpdateLamp();
    }

    private void OnStatus(ILampStatus? status)
    {
        logger.Log($"{instanceId}: {statusText} -- MbyLampControl APP STARTED {status.DumpObjectToString()} {statusSubject.DumpObjectToString()}");

        if (status == null)
        {
            return;
        }

        // BeginInvoke queues the redraw onto the UI thread, since statuses may arrive on any
        // thread; the drawing happens after this method returns.
        Dispatcher.BeginInvoke(() =>
        {
            var (state, text) = status!.GetLampStatus();
            SetLamp(state,text);
        });
    }

    private void OnDeactivated()
    {
        // Clearing the subject means a reactivation starts from null until SubscribeToSource
        // supplies the source again.
        statusSubject.Succeed((ILampStatus?)null);
        disposedAt = DateTime.UtcNow;
        isDisposed = true;

        logger.Log($"{instanceId}: {statusText} -- Disposed");
    }

}
