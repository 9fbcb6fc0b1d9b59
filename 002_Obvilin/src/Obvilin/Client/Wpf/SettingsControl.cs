/*
 * Holds what a view shows for one settings entry: a name, selection and expansion flags, the
 * attached control, a status blob and a strikethrough. Each notifying setter raises
 * PropertyChanged only when the new value differs from the stored one. StatusBlobToolTip and
 * StrikethroughPen are built anew on every read from other properties and raise no notification of
 * their own.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obvilin.ClientCommon;
using Obvilin.ProviderInterface;
using Obvilin.ProviderInterface.Annotations;
using Obvilin.Shared.Wpf;

namespace Obvilin.Client.Wpf
{
    public class SettingsControl : INotifyPropertyChanged
    {
        private string _statusBlobText;
        private Brush _statusBlobBackground;
        private Brush _statusBlobForeground; // may be null
        private Visibility _statusBlobVisibility;
        private Pen _strikethroughPen;
        private bool _isStruck;
        private string _statusBlobTooltipText;
        private ImageSource _indicatorImageSource;

        public SettingsControl()
        {
            // By default the blob is hidden, with a transparent background and empty text. Its
            // foreground is null, so the getter yields white.
            StatusBlobVisibility = Visibility.Collapsed;
            StatusBlobBackground = Brushes.Transparent;
            StatusBlobText = string.Empty;
            StatusBlobForeground = null;
        }

        public ImageSource IndicatorImageSource
        {
            get { return _indicatorImageSource; }
            set
            {
                // Static object.Equals accepts null on either side, and an equal value returns
                // early without notifying.
                if (Equals(value, _indicatorImageSource)) return;
                _indicatorImageSource = value;
                OnPropertyChanged("IndicatorImageSource");
            }
        }

        /// <summary>
        /// Name, IsSelected, IsExpanded and UserControl are plain auto-properties, so bound views
        /// are not told when they change later.
        /// </summary>
        public string Name { get; set; }

        public bool IsSelected { get; set; }

        public bool IsExpanded { get; set; }

        public SettingsControlWithUniverse UserControl { get; set; }

        public Visibility StatusBlobVisibility
        {
            get { return _statusBlobVisibility; }
            set
            {
                if (value == _statusBlobVisibility) return;
                _statusBlobVisibility = value;
                OnPropertyChanged("StatusBlobVisibility");
            }
        }

        public Brush StatusBlobBackground
        {
            get { return _statusBlobBackground; }
            set
            {
                if (Equals(value, _statusBlobBackground)) return;
                _statusBlobBackground = value;
                OnPropertyChanged("StatusBlobBackground");
            }
        }

        /// <summary>
        /// This white brush is returned whenever no foreground is stored.
        /// </summary>
        private static readonly Brush _fallbackStatusBlobForeground = Brushes.White;

        public Brush StatusBlobForeground
        {
            // Reads never return null because a stored null falls back to white. Setting null
            // after an explicit brush still raises a change, and readers then see white.
            get { return _statusBlobForeground ?? _fallbackStatusBlobForeground; }
            set
            {
                if (Equals(value, _statusBlobForeground)) return;
                _statusBlobForeground = value;
                OnPropertyChanged("StatusBlobForeground");
            }
        }

        public string StatusBlobTooltipText
        {
            get { return _statusBlobTooltipText; }
            set 
            {
                if (value == _statusBlobTooltipText) return;
                _statusBlobTooltipText = value;
                OnPropertyChanged("StatusBlobTooltipText");         
            }
        }

        public ToolTip StatusBlobToolTip
        {
            get
            {
                // A new ToolTip is created on each read, or null when there is no tooltip text. A
                // change to StatusBlobTooltipText notifies only under that name, so a binding to
                // this property is not refreshed.
                return StatusBlobTooltipText != null
                    ? new ToolTip {Content = _statusBlobTooltipText}
                    : null;
            }
        }

        public string StatusBlobText
        {
            get { return _statusBlobText; }
            set
            {
                if (value == _statusBlobText) return;
                _statusBlobText = value;
                OnPropertyChanged("StatusBlobText");
            }
        }

        public bool IsStruck
        {
            get { return _isStruck; }
            set
            {
                if (_isStruck == value) return;
                _isStruck = value;
                OnPropertyChanged("IsStruck");
            }
        }

        public Pen StrikethroughPen
        {
            // When struck, this returns a black pen one unit wide. Otherwise it returns a
            // zero-width transparent pen, so no line is seen. Changing IsStruck notifies only
            // under its own name.
            get { return _isStruck ? new Pen(Brushes.Black, 1) : new Pen(Brushes.Transparent, 0); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // Copying the event to a local keeps the null check and the call on the same delegate,
            // even if a handler is removed in between.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
