/// <summary>
/// The optional context of an INodeDescriptor; no code of the part reads one, so it carries no member.
/// </summary>
public sealed class NodeContext
{
}
