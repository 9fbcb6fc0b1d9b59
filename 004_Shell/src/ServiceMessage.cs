using MessagePack;

/// <summary>
/// The union tags 0 to 5 go onto the wire, so an existing tag must not be renumbered or reused.
/// </summary>
[Union(0, typeof(StatusUpdate))]
[Union(1, typeof(ElapsedTime))]
[Union(2, typeof(FlagMessage))]
[Union(3, typeof(DataUpdate))]
[Union(4, typeof(ToggleInfo))]
[Union(5, typeof(ControlUpdate))]
[MessagePackObject]
public abstract class ServiceMessage {
}
