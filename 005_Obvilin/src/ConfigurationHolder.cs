/*
 * Holds one replaceable StringValueProperty and passes the base class a configuration name read
 * from StringTable.
 */
#nullable enable

internal sealed partial class ConfigurationHolder : ConfigurationBase
{
	public ConfigurationHolder() : base(configurationName)
	{
	}

	private StringValueProperty _current;

	private static string configurationName = StringTable.GetPropertyName(-1584529996);

	public StringValueProperty GetCurrent()
	{
		return _current;
	}

	public void SetCurrent(StringValueProperty value)
	{
		_current = value;
	}
}
