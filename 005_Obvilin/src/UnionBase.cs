using MessagePack;

/// <summary>
/// The union tags 0 to 2 identify the subtype on the wire, so an existing tag must never be changed
/// or reused.
/// </summary>
[MessagePackObject]
[Union(0, typeof(ListNode))]
[Union(1, typeof(TokenHolder))]
[Union(2, typeof(AcceptedResult))]
public abstract class UnionBase
{
}
