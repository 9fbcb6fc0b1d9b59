/*
 * Holds three components set once by the constructor and exposes them through read-only properties
 * that MessagePack serializes by integer key.
 */
using MessagePack;

/// <summary>
/// With false, members are written by their Key index, so renumbering keys 0 to 2 breaks reading
/// previously serialized data.
/// </summary>
[MessagePackObject(false)]
public sealed class SerializedRecord : MessageBase2 {
	private readonly FirstComponentType firstComponent;
	private readonly SecondComponentType secondComponent;
	private readonly ComponentIdList thirdComponent;

	public SerializedRecord(FirstComponentType first, SecondComponentType second, ComponentIdList third) {
		firstComponent = first;
		secondComponent = second;
		thirdComponent = third;
	}

	[Key(0)]
	public FirstComponentType FirstComponent { get { return firstComponent; } }

	[Key(1)]
	public SecondComponentType SecondComponent { get { return secondComponent; } }

	[Key(2)]
	public ComponentIdList ThirdComponent { get { return thirdComponent; } }
}
