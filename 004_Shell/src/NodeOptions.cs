/// <summary>
/// The options of an INodeDescriptor; no code of the part reads them, so they carry no member.
/// </summary>
public sealed class NodeOptions
{
}
