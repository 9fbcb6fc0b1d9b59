/*
 * Holds a read-only list of TimeZoneItem entries given at construction and exposes it through
 * Items.
 */
using System.Collections.Generic;

internal sealed class DetectorList {
    private IReadOnlyList<TimeZoneItem> items;
    public DetectorList(IReadOnlyList<TimeZoneItem> items) {
        this.items = items;
    }
    [MarkerAttribute4]
    [NameRule]
    public IReadOnlyList<TimeZoneItem> Items => items;
}
