using System.Collections.Generic;

/// <summary>
/// A panel of the endpoint view that shows badges.
/// </summary>
public interface PanelBase
{
    void SetBadges(IReadOnlyList<Badge> newBadges);
}
