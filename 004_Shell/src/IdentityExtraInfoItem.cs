/*
 * Panel descriptor with fixed text and stored lists. Label, Group and the description come from
 * string-table lookups. The names value, the phase list and the two lists of (string, long) pairs
 * are returned from readonly fields exactly as stored. The item supplies no badge of its own.
 */
#nullable enable
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using System.Runtime.CompilerServices;
using Obvilin.BlipData.Common;
using Obvilin.Console.Common.Connections;
using Obvilin.Service.Shared;

public sealed class IdentityExtraInfoItem : global::IPanelDescriptor
{
    private readonly global::System.Collections.Generic.IReadOnlyList<global::System.ValueTuple<string, long>>? primaryEntries;
    private readonly global::Obvilin.Service.Shared.ICurrentValue<string> names;
    private readonly global::System.Collections.Generic.IReadOnlyList<global::Obvilin.Console.Common.Connections.ServiceConfigurationPhase>? items;
    private readonly global::System.Collections.Generic.IReadOnlyList<global::System.ValueTuple<string, long>>? secondaryEntries;

    /// <summary>
    /// Looked up again on each access and not cached; Group and GetDescription work the same way.
    /// </summary>
    public string Label
    {
        get
        {
            return global::StringTable.Lookup(-274401154);
        }
    }

    public global::Obvilin.Service.Shared.ICurrentValue<string> GetNames()
    {
        return this.names;
    }

    public string? Group
    {
        get
        {
            return global::StringTable.Lookup(-274401171);
        }
    }

    public string GetDescription()
    {
        return global::StringTable.Lookup(-274401148);
    }

    /// <summary>
    /// Nullable, so consumers must handle a null list of configuration phases.
    /// </summary>
    public global::System.Collections.Generic.IReadOnlyList<global::Obvilin.Console.Common.Connections.ServiceConfigurationPhase>? Children
    {
        get
        {
            return this.items;
        }
    }

    /// <summary>
    /// Ignores the request and returns null for every input, so this descriptor never produces a
    /// badge.
    /// </summary>
    public global::BadgeElement? Convert(global::BadgeRequest request)
    {
        return null;
    }

    /// <summary>
    /// Both entry lists are nullable lists of (string, long) tuples, returned as stored.
    /// </summary>
    public global::System.Collections.Generic.IReadOnlyList<global::System.ValueTuple<string, long>>? SecondaryEntries
    {
        get
        {
            return this.secondaryEntries;
        }
    }

    public global::System.Collections.Generic.IReadOnlyList<global::System.ValueTuple<string, long>>? PrimaryEntries
    {
        get
        {
            return this.primaryEntries;
        }
    }
}
