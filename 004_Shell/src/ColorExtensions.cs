using System.Windows.Media;

/// <summary>
/// Helpers for WPF colours.
/// </summary>
public static class ColorExtensions {
    
    /// <summary>
    /// Applies a new alpha value to this <see cref="Color"/>. Does not modify the original value.
    /// </summary>
    /// <param name="color">The source color.</param>
    /// <param name="alpha">A new alpha value.</param>
    /// <returns>A new <see cref="Color"/> with the original value but new alpha applied.</returns>
    public static Color WithAlpha(this Color color, byte alpha) => Color.FromArgb(alpha, color.R, color.G, color.B);
}
