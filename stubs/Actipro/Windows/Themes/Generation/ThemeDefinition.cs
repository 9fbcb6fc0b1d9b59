// Stand-in for Actipro's theme generation types (not the maker's code), written from the callers in this repo.
// A definition only carries its settings; the stand-in does not generate styles from it.
using System;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Themes.Generation
{
    public class ThemeDefinition
    {
        public ThemeDefinition(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        public ThemeIntent Intent { get; set; }

        public ArrowKind ArrowKind { get; set; }

        public Color BaseColorBlue { get; set; }

        public double ButtonCornerRadius { get; set; }

        public bool ScrollBarHasButtons { get; set; }

        public double ScrollBarThumbCornerRadius { get; set; }

        public double ScrollBarThumbMargin { get; set; }

        public WindowTitleBarBackgroundKind WindowTitleBarBackgroundKind { get; set; }
    }

    public enum ThemeIntent
    {
        Light,
        Dark,
    }

    public enum ArrowKind
    {
        Default,
        Sharp,
    }

    public enum WindowTitleBarBackgroundKind
    {
        Default,
        BaseColor,
    }
}
