// Stand-in for Actipro's ThemeManager (not the maker's code), written from the callers in this repo.
// It stores what it is given and follows the Windows light/dark app setting; it does not restyle anything.
using System;
using System.Collections.Generic;
using System.Windows;
using ActiproSoftware.Windows.Themes.Generation;
using Microsoft.Win32;

namespace ActiproSoftware.Windows.Themes
{
    public static class ThemeManager
    {
        private static readonly Dictionary<string, ThemeDefinition> definitions = new Dictionary<string, ThemeDefinition>(StringComparer.OrdinalIgnoreCase);
        private static int updateDepth;
        private static string? currentTheme;
        private static string? automaticLightTheme;
        private static string? automaticDarkTheme;
        private static string? automaticHighContrastTheme;
        private static SystemApplicationMode? lastKnownMode;
        private static EventHandler? systemApplicationModeChanged;
        private static bool listeningToSystem;

        /// <summary>Attached theme name of one element, set with <see cref="SetTheme"/>.</summary>
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(string), typeof(ThemeManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>Raised when Windows switches between light and dark apps.</summary>
        public static event EventHandler? SystemApplicationModeChanged
        {
            add
            {
                systemApplicationModeChanged += value;
                StartListening();
            }
            remove => systemApplicationModeChanged -= value;
        }

        /// <summary>Stored only; the stand-in has no native theme styles to turn on.</summary>
        public static bool AreNativeThemesEnabled { get; set; }

        /// <summary>The name of the application theme. Follows the system mode while automatic themes are registered.</summary>
        public static string? CurrentTheme
        {
            get => currentTheme;
            set => currentTheme = value;
        }

        /// <summary>Light or dark, from the Windows "apps use light theme" setting; Light when it cannot be read.</summary>
        public static SystemApplicationMode SystemApplicationMode => ReadSystemApplicationMode();

        public static void BeginUpdate()
        {
            updateDepth++;
        }

        public static void EndUpdate()
        {
            if (updateDepth > 0 && --updateDepth == 0)
                ApplyAutomaticTheme();
        }

        /// <summary>Stores a definition under its name, replacing any earlier one of the same name.</summary>
        public static void RegisterThemeDefinition(ThemeDefinition definition)
        {
            if (definition == null) throw new ArgumentNullException(nameof(definition));
            definitions[definition.Name] = definition;
        }

        /// <summary>
        /// Names the themes to use for the light, dark and high-contrast system modes, and switches
        /// <see cref="CurrentTheme"/> to the one for the current mode. All null turns this off.
        /// </summary>
        public static void RegisterAutomaticThemes(string? lightTheme, string? darkTheme, string? highContrastTheme)
        {
            automaticLightTheme = lightTheme;
            automaticDarkTheme = darkTheme;
            automaticHighContrastTheme = highContrastTheme;
            if (lightTheme != null || darkTheme != null || highContrastTheme != null)
                StartListening();
            ApplyAutomaticTheme();
        }

        public static void SetTheme(DependencyObject obj, string? value)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            obj.SetValue(ThemeProperty, value);
        }

        private static void ApplyAutomaticTheme()
        {
            if (updateDepth > 0)
                return;
            string? theme = SystemParameters.HighContrast && automaticHighContrastTheme != null
                ? automaticHighContrastTheme
                : ReadSystemApplicationMode() == SystemApplicationMode.Dark ? automaticDarkTheme : automaticLightTheme;
            if (theme != null)
                currentTheme = theme;
        }

        private static void StartListening()
        {
            if (listeningToSystem)
                return;
            listeningToSystem = true;
            lastKnownMode = ReadSystemApplicationMode();
            try
            {
                SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
            }
            catch (Exception)
            {
                // No system event window (e.g. not on Windows): the mode simply never changes.
            }
        }

        private static void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            var mode = ReadSystemApplicationMode();
            if (mode == lastKnownMode)
                return;
            lastKnownMode = mode;
            ApplyAutomaticTheme();
            systemApplicationModeChanged?.Invoke(null, EventArgs.Empty);
        }

        private static SystemApplicationMode ReadSystemApplicationMode()
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
                if (key?.GetValue("AppsUseLightTheme") is int value && value == 0)
                    return SystemApplicationMode.Dark;
            }
            catch (Exception)
            {
                // Unreadable setting: fall back to light.
            }
            return SystemApplicationMode.Light;
        }
    }
}
