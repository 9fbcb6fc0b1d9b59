namespace Obvilin.ClientCommon.WPF
{
    using System;
    using System.Windows.Media;

    /// <summary>
    /// The host surface a settings panel drives: show or hide a coloured status line, set an
    /// indicator image, strike the panel out, report exceptions, and reach its window.
    /// </summary>
    public interface ISettingsControl
    {
        void HideStatus();
        void UpdateStatus(string displayValue, string header, Brush backColor, Brush foreColor = null);
        void UpdateIndicatorImage(ImageSource image = null);
        void SetStruck(bool struck);

        void HandleException(string type, Exception ex);
        System.Windows.Window Window { get; }
    }


}
