using System;

/// <summary>
/// What the console shows for a node besides its ID: its name, the owner's label and nickname,
/// and a colour. Updates work on a clone, so a published profile never changes.
/// </summary>
internal sealed partial class DemoProfile
{
    private string? label;
    private string? nickname;
    private HexColor? color;

    public DemoProfile(Guid nodeID, string name, string? label, string? nickname, HexColor? color)
    {
        NodeID = nodeID;
        Name = name;
        this.label = label;
        this.nickname = nickname;
        this.color = color;
    }

    public Guid NodeID { get; }

    public string? Name { get; set; }

    public string? GetLabel() => label;

    public void SetLabel(string? value) => label = value;

    public string? GetNickname() => nickname;

    public void SetNickname(string? value) => nickname = value;

    public void SetColor(HexColor? value) => color = value;

    public DemoProfile Clone() => new DemoProfile(NodeID, Name!, label, nickname, color);
}

/// <summary>
/// A colour as its hex text ("#RRGGBB").
/// </summary>
internal readonly record struct HexColor(string Value);

/// <summary>
/// A change to one node's profile.
/// </summary>
internal abstract class NodeProfileUpdate
{
    protected NodeProfileUpdate(Guid nodeID)
    {
        NodeID = nodeID;
    }

    public Guid NodeID { get; }
}

internal sealed class NodeColorUpdate : NodeProfileUpdate
{
    private readonly string? color;

    public NodeColorUpdate(Guid nodeID, string? color) : base(nodeID)
    {
        this.color = color;
    }

    public string? GetColor() => color;
}

/// <summary>
/// A new name; with onlyIfUnnamed set it applies only to a node that has none.
/// </summary>
internal sealed class NodeEvent : NodeProfileUpdate
{
    private readonly string? name;
    private readonly bool onlyIfUnnamed;

    public NodeEvent(Guid nodeID, string? name, bool onlyIfUnnamed) : base(nodeID)
    {
        this.name = name;
        this.onlyIfUnnamed = onlyIfUnnamed;
    }

    public string? GetName() => name;

    public bool OnlyIfUnnamed() => onlyIfUnnamed;
}

internal sealed class NodeNicknameUpdate : NodeProfileUpdate
{
    private readonly string? nickname;

    public NodeNicknameUpdate(Guid nodeID, string? nickname) : base(nodeID)
    {
        this.nickname = nickname;
    }

    public string? GetNickname() => nickname;
}

/// <summary>
/// A new label; with onlyIfUnlabeled set it applies only to a node that has none.
/// </summary>
internal sealed class NodeLabelUpdate : NodeProfileUpdate
{
    private readonly string? label;
    private readonly bool onlyIfUnlabeled;

    public NodeLabelUpdate(Guid nodeID, string? label, bool onlyIfUnlabeled) : base(nodeID)
    {
        this.label = label;
        this.onlyIfUnlabeled = onlyIfUnlabeled;
    }

    public string? GetLabel() => label;

    public bool OnlyIfUnlabeled() => onlyIfUnlabeled;
}
