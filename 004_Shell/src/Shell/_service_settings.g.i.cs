#pragma warning disable CS1591

namespace Shell {
    public sealed partial class ServiceSettingsView : ServiceSettingsViewBase, System.Windows.Markup.IComponentConnector {
        internal System.Windows.Controls.GroupBox IntervalGroup;
        internal ValidationContainer MinimumPanel;
        internal ValidationContainer MaximumPanel;
        internal System.Windows.Controls.ComboBox ModeComboBox;
        internal ValidationContainer ModePanel;
        internal System.Windows.Controls.TextBlock ModeHeaderText;
        internal ValidationContainer DelayPanel;
        internal System.Windows.Controls.Label DelayLabel;
        internal ValidationContainer RetryPanel;
        internal System.Windows.Controls.TextBlock RetryText;
        internal System.Windows.Controls.Label RetryLabel;
        internal System.Windows.Controls.TextBlock NoteText;
        internal System.Windows.Controls.GroupBox RestartGroup;
        internal ValidationContainer ExpiryPanel;
        internal System.Windows.Controls.CheckBox ExpiryCheckBox;
        internal ValidationContainer EnablePanel;
        internal System.Windows.Controls.CheckBox AutoRestartCheckBox;
        internal ActiproSoftware.Windows.Controls.Editors.TimeSpanEditBox TimeSpanEditor;
        internal ValidationContainer TimeSpanPanel;
        internal ActiproSoftware.Windows.Controls.Editors.MaskedTextBox MaskedEditor;
        internal System.Windows.Controls.Grid RootGrid;
        internal System.Windows.Controls.Label FooterLabel;
        internal System.Windows.Controls.Border ContentBorder;
        internal System.Windows.Controls.Button SaveButton;
        private bool _contentLoaded;

        public ServiceSettingsView() {
            InitializeComponent();
            TimeSpanEditor.Minimum = CacheDurations.GetShortLifetime();
            TimeSpanEditor.Maximum = CacheDurations.GetLongLifetime();
            UpdateFormat(TimeSpanEditor);
            ReactiveUI.ViewForMixins.WhenActivated(this, new System.Action<System.Reactive.Disposables.CompositeDisposable>(OnActivated), (ReactiveUI.IViewFor)null);
        }
        
        private
        static
        readonly
        
        string DaySingular = EscapeLiteral(StringTable.Lookup(-274371695));
        
        private
        static
        readonly
        
        string DayPlural = EscapeLiteral(StringTable.Lookup(-274384932));
        
        private
        static
        readonly
        
        string HourSingular = EscapeLiteral(StringTable.Lookup(-274404913));
        
        private
        static
        readonly
        
        string HourPlural = EscapeLiteral(StringTable.Lookup(-274404925));
        
        private
        static
        readonly
        
        string MinuteSingular = EscapeLiteral(StringTable.Lookup(-274404890));
        
        private
        static
        readonly
        
        string MinutePlural = EscapeLiteral(StringTable.Lookup(-274404876));
        
        private
        static
        readonly
        
        string Separator = EscapeLiteral(StringTable.Lookup(-274345712));
        private static string EscapeLiteral(string text) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(text.Length * 2);
            for (int index = 0; index < text.Length; index++) {
                char character = text[index];
                builder.Append('\\');
                builder.Append(character);
            }
            return builder.ToString();
        }
        private void UpdateFormat(ActiproSoftware.Windows.Controls.Editors.TimeSpanEditBox editor) {
            string format;
            int days, hours, minutes;
            System.TimeSpan span;
            System.Nullable<System.TimeSpan> value = editor.Value;
            if (value.HasValue) {
                span = value.GetValueOrDefault();
                days = span.Days;
                hours = span.Hours;
                minutes = span.Minutes;
                format = StringTable.Lookup(-274391409);
                format += Separator;
                format += days == 1 ? DaySingular : DayPlural;
                format += Separator;
                format += StringTable.Lookup(-274429122);
                format += Separator;
                format += hours == 1 ? HourSingular : HourPlural;
                format += Separator;
                format += StringTable.Lookup(-274369374);
                format += Separator;
                format += minutes == 1 ? MinuteSingular : MinutePlural;
                editor.Format = format;
            }
        }

        private void OnTimeSpanValueChanged(object sender, System.EventArgs e) {
            UpdateFormat(TimeSpanEditor);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocator = new System.Uri(StringTable.Lookup(-274431306), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocator);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "7.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.IntervalGroup = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 2:
            this.MinimumPanel = ((ValidationContainer)(target));
            return;
            case 3:
            this.MaximumPanel = ((ValidationContainer)(target));
            return;
            case 4:
            this.ModeComboBox = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 5:
            this.ModePanel = ((ValidationContainer)(target));
            return;
            case 6:
            this.ModeHeaderText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 7:
            this.DelayPanel = ((ValidationContainer)(target));
            return;
            case 8:
            this.DelayLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 9:
            this.RetryPanel = ((ValidationContainer)(target));
            return;
            case 10:
            this.RetryText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 11:
            this.RetryLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 12:
            this.NoteText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 13:
            this.RestartGroup = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 14:
            this.ExpiryPanel = ((ValidationContainer)(target));
            return;
            case 15:
            this.ExpiryCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 16:
            this.EnablePanel = ((ValidationContainer)(target));
            return;
            case 17:
            this.AutoRestartCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 18:
            this.TimeSpanEditor = ((ActiproSoftware.Windows.Controls.Editors.TimeSpanEditBox)(target));
            this.TimeSpanEditor.ValueChanged += new System.EventHandler(this.OnTimeSpanValueChanged);
            return;
            case 19:
            this.TimeSpanPanel = ((ValidationContainer)(target));
            return;
            case 20:
            this.MaskedEditor = ((ActiproSoftware.Windows.Controls.Editors.MaskedTextBox)(target));
            return;
            case 21:
            this.RootGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 22:
            this.FooterLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 23:
            this.ContentBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 24:
            this.SaveButton = ((System.Windows.Controls.Button)(target));
            return;
            default:
            this._contentLoaded = true;
            return;
            }
        }
        
        [System.Serializable]
        private sealed class Converters
        {
            public
            static
            System.Func<bool, bool> NegateFirst;
            public
            static
            System.Func<bool, bool> NegateSecond;
            public
            static
            System.Func<bool, bool> NegateThird;
            public
            static
            System.Func<Obvilin.Console.Windows.Controls.ServiceSettingsViewModel.ProviderChoice, object> ToDisplayText;
            public
            static
            System.Func<bool, System.Windows.Visibility> VisibilityFirst;
            public
            static
            System.Func<bool, System.Windows.Visibility> VisibilitySecond;
            public
            static
            System.Func<bool, System.Windows.Visibility> VisibilityThird;
            public
            static
            System.Func<bool, System.Windows.Visibility> VisibilityFourth;
            public
            static
            System.Func<bool, System.Windows.Visibility> VisibilityFifth;
            public
            static
            System.Func<bool, System.Windows.Visibility> VisibilitySixth;
            public
            static
            System.Func<int, System.Nullable<System.TimeSpan>> ToTimeSpan;
            public
            static
            System.Func<System.Nullable<System.TimeSpan>, int> ToMinutes;
            public
            static
            readonly
            ServiceSettingsView.Converters Instance =
                new ServiceSettingsView.Converters();
            public Converters() { }
            internal bool InvertFirst(bool value) {
                if (!value) {
                    return true;
                }
                return false;
            }
            internal bool InvertSecond(bool value) {
                if (!value) {
                    return true;
                }
                return false;
            }
            internal bool InvertThird(bool value) {
                if (!value) {
                    return true;
                }
                return false;
            }
            internal object FormatServiceLabel(Obvilin.Console.Windows.Controls.ServiceSettingsViewModel.ProviderChoice value) {
                if ((object)value != null) {
                    Obvilin.Console.Windows.Controls.ServiceSettingsViewModel.ProviderChoice item = value;
                    if (item.Note == null) {
                        return StringTable.Lookup(-274431376) + item.GetName();
                    }
                    System.Runtime.CompilerServices.DefaultInterpolatedStringHandler handler =
                        new System.Runtime.CompilerServices.DefaultInterpolatedStringHandler(21, 2);
                    handler.AppendLiteral(StringTable.Lookup(-274431376));
                    handler.AppendFormatted(item.GetName());
                    handler.AppendLiteral(StringTable.Lookup(-274344354));
                    handler.AppendFormatted(item.Note);
                    handler.AppendLiteral(StringTable.Lookup(-274344335));
                    return handler.ToStringAndClear();
                }
                return StringTable.Lookup(-274431377);
            }
            internal System.Windows.Visibility CollapsedIfFalse(bool value) {
                if (!value) {
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
            internal System.Windows.Visibility CollapsedIfTrue(bool value) {
                if (!value) {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
            internal System.Windows.Visibility HiddenIfTrue(bool value) {
                if (!value) {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
            internal System.Windows.Visibility HiddenIfTrueAlt(bool value) {
                if (!value) {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
            internal System.Windows.Visibility HiddenIfTrueSecond(bool value) {
                if (!value) {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Collapsed;
            }
            internal System.Windows.Visibility CollapsedIfFalseAlt(bool value) {
                if (!value) {
                    return System.Windows.Visibility.Collapsed;
                }
                return System.Windows.Visibility.Visible;
            }
            internal System.Nullable<System.TimeSpan> MinutesToTimeSpan(int value) {
                if (value > CacheDurations.GetLongLifetime().TotalMinutes) {
                    return new System.Nullable<System.TimeSpan>(CacheDurations.GetLongLifetime());
                }
                if (value < CacheDurations.GetShortLifetime().TotalMinutes) {
                    return new System.Nullable<System.TimeSpan>(CacheDurations.GetShortLifetime());
                }
                return new System.Nullable<System.TimeSpan>(System.TimeSpan.FromMinutes(value));
            }
            internal int TimeSpanToMinutes(System.Nullable<System.TimeSpan> value) {
                if (value.HasValue) {
                    System.TimeSpan span = value.GetValueOrDefault();
                    return
                    ((int)(span.TotalMinutes));
                }
                return
                ((int)(CacheDurations.GetShortLifetime().TotalMinutes));
            }
        }
    }
}

#pragma warning restore CS1591
