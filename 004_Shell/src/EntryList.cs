/*
 * Wraps a read-only list of NodeItems fixed at construction; GetEntries returns that same list.
 */
using System.Collections.Generic;

internal sealed class EntryList {
    private readonly IReadOnlyList<NodeItems> entries;
    public EntryList(IReadOnlyList<NodeItems> entries) {
        this.entries = entries;
    }
    public IReadOnlyList<NodeItems> GetEntries() {
        return entries;
    }
}
