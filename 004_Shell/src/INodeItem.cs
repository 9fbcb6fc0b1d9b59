/// <summary>
/// The base of INodeDescriptor; nothing of the part asks more of it.
/// </summary>
public interface INodeItem
{
}
