namespace Obvilin.ClientCommon.WPF
{
    using System;
    using System.Net;

    /// <summary>
    /// Provides interface for using <see cref="ObservationDataBag"/> functions to Observations.
    /// </summary>
    public interface IObservationDataWriting
    {
        void WriteString(string key, string value);

        void WriteLong(string key, long value);

        /// <summary>
        /// Type and timestamp are written in one call so neither is stored without the other.
        /// </summary>
        void WriteTypeAndUTCTimestamp(string type, DateTime dateTime);

        void WriteIsSuccess(bool success);

        void WriteIPAddress(IPAddress address);

        void WriteUsername(string username);
    }
}
