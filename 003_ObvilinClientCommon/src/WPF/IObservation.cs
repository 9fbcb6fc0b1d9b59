namespace Obvilin.ClientCommon.WPF
{
	using System;
	using System.Net;

    /// <summary>
    /// One observation: source address, local time, success flag, type and user name, which it
    /// writes out through IObservationDataWriting.
    /// </summary>
    public interface IObservation
	{
		IPAddress SourceIPAddress { get; }
		DateTime LocalTimestamp { get; }
		bool IsSuccess { get; }
		string ObservationType { get; }
        string UserName { get; }
        void WriteData(IObservationDataWriting writing);
	}
}
