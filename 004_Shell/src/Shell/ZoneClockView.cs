/*
 * Shows the current time in a selected time zone, refreshed once a second by a dispatcher timer.
 * The timer runs only while the view is activated and a zone-and-offset value is set. Each tick
 * rebuilds the label and a tooltip that compares the zone's offset with the system zone's offset.
 * The system zone is read at construction and read again whenever the app reports a time change.
 * Colons are replaced by the ratio character only if a one-time static check found a glyph for it
 * in the control's typeface.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using NodaTime;
using ReactiveUI;
using NodaTime.TimeZones;
using Obvilin.Console.Common.Connections;

namespace Shell
{
  public sealed partial class ZoneClockView : UserControl, IActivatableView
  {
    /// <summary>
    /// Defaults to false; changing it re-runs the activation subscription, which resets the timer.
    /// </summary>
    public static readonly DependencyProperty ShowSecondsProperty = DependencyProperty.Register(nameof(ShowSeconds), typeof(bool), typeof(ZoneClockView), new PropertyMetadata(false));

    public bool ShowSeconds
    {
      get => (bool)GetValue(ShowSecondsProperty);
      set => SetValue(ShowSecondsProperty, value);
    }


    /// <summary>
    /// Defaults to null, which keeps the timer disabled once the view is activated.
    /// </summary>
    public static readonly DependencyProperty TimeZoneAndOffsetProperty = DependencyProperty.Register(nameof(TimeZoneAndOffset), typeof(ParsedTZInfo), typeof(ZoneClockView), new PropertyMetadata(null));

    public ParsedTZInfo? TimeZoneAndOffset
    {
      get => (ParsedTZInfo?)GetValue(TimeZoneAndOffsetProperty);
      set => SetValue(TimeZoneAndOffsetProperty, value);
    }


    private readonly DispatcherTimer _timer;

    /// <summary>
    /// Baseline for the ahead/behind part of the tooltip.
    /// </summary>
    private DateTimeZone _systemTimeZone;

    /// <summary>
    /// Shared by every instance: null until the first view probes its typeface, then true or false.
    /// </summary>
    private static bool? IsSupportedTypefaceLoaded;

    private void UpdateSystemTimeZoneInfo()
    {
      try
      {
        _systemTimeZone = DateTimeZoneProviders.Tzdb.GetSystemDefault();
      }
      catch (DateTimeZoneNotFoundException)
      {
        // Falls back to UTC when tzdb cannot resolve the system default zone.
        _systemTimeZone = DateTimeZoneProviders.Tzdb.GetZoneOrNull("UTC")!;
      }
    }

    public ZoneClockView()
    {
      InitializeComponent();

      // Interval and enabled state are set later, in the activation subscription.
      _timer = new DispatcherTimer(DispatcherPriority.Normal);
      _timer.Tick += HandleTimer;
      // Only the first constructed view runs the probe; later views reuse its result even if their
      // font differs.
      if (IsSupportedTypefaceLoaded is null)
      {
        DetectSupportedTypefaces(this);
      }

      UpdateSystemTimeZoneInfo();

      _ = this.WhenActivated(
        disposable =>
        {
          //React to changes in the systemTimeZone.
          _ = App.Current().GetTimeChanged()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
              UpdateSystemTimeZoneInfo();
            })
            .DisposeWith(disposable);

          // Emits the current values on subscription and again on any change of either property,
          // so the timer state is set as soon as the view activates.
          _ = this
            .WhenAnyValue(TimeZoneAndOfset => TimeZoneAndOfset.ShowSeconds, TimeZoneAndOfset => TimeZoneAndOfset.TimeZoneAndOffset)
            .ObserveOnDispatcher()
            .Subscribe(
              onNext: (TupleOfValues) =>
            {
              var timeZoneAndNodaOffset = TupleOfValues.Item2;

              _timer.Interval = TimeSpan.FromSeconds(1.0);

              if (timeZoneAndNodaOffset is null)
              {
                _timer.IsEnabled = false;
              }
              else
              {
                _timer.IsEnabled = true;
              }
            })
            .DisposeWith(disposable);

          // Stops the timer on deactivation so ticks do not continue after the subscriptions are
          // gone.
          Disposable.Create(() => _timer.Stop()).DisposeWith(disposable);
        });
    }

    private void HandleTimer(object? _, EventArgs __)
    {
      var timeZoneAndOffset = TimeZoneAndOffset;

      if (timeZoneAndOffset is not null)
      {
        if (timeZoneAndOffset?.Zone is not null)
        {
          var now = SystemClock.Instance.GetCurrentInstant();
          var offset = timeZoneAndOffset.Zone.GetUtcOffset(now);

          // Example: a zone at +05:30 with the system at +01:00 gives "04∶30 ahead …, 05∶30 ahead
          // …" when the ratio glyph is available; the zone id line is left unconverted.
          var toolTip = $"{ChangeColonToRatio($"{FormatOffset((offset - _systemTimeZone.GetUtcOffset(now)), "Only because Obvilin follows the system's time zone")}, {FormatOffset((offset), "The device should be in this time zone for an accurate time")}")}{System.Environment.NewLine}Time zone: {timeZoneAndOffset.Zone.Id}{System.Environment.NewLine}Click to copy to clipboard";

          ZoneLabel.ToolTip = toolTip;

          // Always formatted with seconds and the invariant culture.
          ZoneLabel.Content = ChangeColonToRatio(now.InZone(timeZoneAndOffset.Zone).ToString("HH:mm:ss", CultureInfo.InvariantCulture));

        }
        else
        {
          ZoneLabel.Content = "--:--";
        }
      }
      else
      {
        ZoneLabel.Content = "--:--";
      }
    }

    private static void DetectSupportedTypefaces(ZoneClockView timeZoneAndOffset)
    {
      bool? isSupportedTypefaceLoaded = false;

      // Both lookups must succeed: a glyph typeface must resolve, and its character map must
      // contain the ratio character.
      if
      (
        new Typeface
        (
          fontFamily: timeZoneAndOffset.FontFamily,
          style: timeZoneAndOffset.FontStyle,
          weight: timeZoneAndOffset.FontWeight,
          stretch: timeZoneAndOffset.FontStretch
        ).TryGetGlyphTypeface(out var glyphTypeface)
        &&
        glyphTypeface.CharacterToGlyphMap.TryGetValue('∶', out var glyphType)
      )
      {
        isSupportedTypefaceLoaded = true;
      }
      else
      {
        isSupportedTypefaceLoaded = false;
      }

      IsSupportedTypefaceLoaded = isSupportedTypefaceLoaded;
    }

    private static string ChangeColonToRatio(string timespan)
    {
      if (IsSupportedTypefaceLoaded == true)
      {
        return timespan.Replace(':', '∶');
      }
      else
      {
        return timespan;
      }
    }

    /// <summary>
    /// Zero gives "±period". The "+HH:mm" pattern always writes a sign, which is then stripped:
    /// +05:30 gives "05:30 ahead period". Negative offsets are negated first, so -03:00 gives
    /// "03:00 behind period". Seconds in the offset are not shown.
    /// </summary>
    internal static string FormatOffset(Offset offset, string period)
    {
      if (offset.Ticks == default)
      {
        return $"±{period}";
      }
      else if (offset.Ticks > 0)
      {
        return offset.ToString("+HH:mm", CultureInfo.InvariantCulture).Replace("+", string.Empty) + $" ahead {period}";
      }
      else
      {
        return (-offset).ToString("+HH:mm", CultureInfo.InvariantCulture).Replace("+", string.Empty) + $" behind {period}";
      }
    }
  }
}
