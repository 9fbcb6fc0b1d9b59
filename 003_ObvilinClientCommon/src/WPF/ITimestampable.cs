namespace Obvilin.ClientCommon.WPF
{
    using System;

    /// <summary>
    /// Provides a <see cref="TimestampUTC"/> timestamp.
    /// </summary>
    public interface ITimestampable
    {
        /// <summary>
        /// Always in UTC, so callers convert it for display.
        /// </summary>
        DateTime TimestampUTC { get; }
    }
}
