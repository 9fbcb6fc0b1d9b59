using System;

namespace Obvilin.Console.Common
{
	public interface IWithStringValue
	{
		string TextValue { get; }
	}
}

namespace Obvilin.Console.Common.Connections
{
	/// <summary>
	/// Missing is 0, so an unset colour reads as missing rather than dim.
	/// </summary>
	public enum StatusColor
	{
		Missing,
		Dim,
		Red,
		Yellow,
		Green
	}

	/// <summary>
	///  "Displayable status" is the database in this interface. We want to describe "exactly what is
	///  the nature of this status" (e.g. "Associated (green): 'Jane's Account'", or
	///  "Not associated (error): E-mail already taken")
	///  
	/// </summary>
	public interface ILampStatus : IWithStringValue
	{
		/// <summary>
		/// Returns the structured status, while TextValue gives the plain string form.
		/// </summary>
		LampStatusInfo GetLampStatus();
	}
}
