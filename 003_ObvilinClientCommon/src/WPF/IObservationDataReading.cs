namespace Obvilin.ClientCommon.WPF
{
	using System;
    using System.Net;

	/// <summary>
	/// Reading side of observation data: keyed string values and nullable long values, plus fixed
	/// fields for type, UTC timestamp, success, address and username.
	/// </summary>
	internal interface IObservationDataReading
	{
		string ReadString(string key);
		long? ReadLong(string key);
        string ReadType();
        DateTime ReadUTCTimestamp();
        bool ReadIsSuccess();
        IPAddress ReadIPAddress();
        string ReadUsername();
	}
}
