using System.ComponentModel;

/// <summary>
/// Value shows only the size, for example "16 bytes", while the copy text uses the formatted key
/// list when it gives one.
/// </summary>
internal sealed class BinaryPayloadItem : LeafTreeItem, Obvilin.Console.Windows.Controls.IShapeComponentUpdater<byte[]>, INotifyPropertyChanged
{
	private readonly string k;
	private byte[]? v;

	public BinaryPayloadItem(string key, in byte[]? data)
	{
		k = key;
		v = data;
	}

	public override string Key => k;

	public override string? Value { get { return v != null ? $"{v.Length} bytes" : "No data"; } }

	/// <summary>
	/// Raises the change for Value because its text follows the new data.
	/// </summary>
	public void Update(byte[]? data)
	{
		v = data;
		RaisePropertyChanged("Value");
	}

	public override string? DetailedValueForCopy { get { return KeyListFormatter.FormatKeyList(k, v) ?? Value; } }

	public event PropertyChangedEventHandler? PropertyChanged;

	[RaisesChange]
	protected void RaisePropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
