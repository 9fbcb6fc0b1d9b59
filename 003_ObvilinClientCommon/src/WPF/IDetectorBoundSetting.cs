namespace Obvilin.ClientCommon.WPF
{
	/// <summary>
	/// A setting tied to a detector, identified by a detector type string.
	/// </summary>
	public interface IDetectorBoundSetting
	{
		string DetectorType { get; }
	}
}
