/// <summary>
/// The look of a badge.
/// </summary>
public enum BadgeStyle
{
    Muted,
    Highlighted,
    ItemCountGray,
    ItemCountGreen,
    ItemCountMutedNeutral,
    RedVibrant,
}
