/*
 * Panel descriptor that is also a control filter. It has a fixed label, group and description
 * looked up from the string table, and returns its stored names and lists unchanged. Its filter
 * step sends CopyIpAddressMessage items to a LookupIpActivityView, which shows them. Convert
 * supplies no badge.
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

public sealed class LookupIpActivityItem : global::IPanelDescriptor, global::IControlFilter
{
    private readonly global::Obvilin.Service.Shared.ICurrentValue<string> names;
    private readonly global::System.Collections.Generic.IReadOnlyList<global::Obvilin.Console.Common.Connections.ServiceConfigurationPhase>? items;
    private readonly global::System.Collections.Generic.IReadOnlyList<global::System.ValueTuple<string, long>>? primaryEntries;
    private readonly global::System.Collections.Generic.IReadOnlyList<global::System.ValueTuple<string, long>>? secondaryEntries;

    /// <summary>
    /// Looked up again on each access; Group and GetDescription behave the same way.
    /// </summary>
    public string Label
    {
        get
        {
            return global::StringTable.Lookup(-274412526);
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
            return global::StringTable.Lookup(-274412544);
        }
    }

    public string GetDescription()
    {
        return global::StringTable.Lookup(-274386782);
    }

    public global::System.Collections.Generic.IReadOnlyList<global::Obvilin.Console.Common.Connections.ServiceConfigurationPhase>? Children
    {
        get
        {
            return this.items;
        }
    }

    /// <summary>
    /// Returns null for every request, so this item contributes no badge.
    /// </summary>
    public global::BadgeElement? Convert(global::BadgeRequest request)
    {
        return null;
    }

    public global::System.Collections.Generic.IReadOnlyList<global::System.ValueTuple<string, long>>? PrimaryEntries
    {
        get
        {
            return this.primaryEntries;
        }
    }

    public global::System.Collections.Generic.IReadOnlyList<global::System.ValueTuple<string, long>>? SecondaryEntries
    {
        get
        {
            return this.secondaryEntries;
        }
    }

    /// <summary>
    /// Returns true only when the item is a CopyIpAddressMessage and the control is a
    /// LookupIpActivityView. In that case the message is shown before returning. Any other pairing
    /// returns false with no side effect, including a null item or control, because 'as' on null
    /// yields null.
    /// </summary>
    public bool Accepts(global::System.Windows.Controls.Control control, global::ILabeledItem item)
    {
        var message = item as global::Obvilin.Console.Windows.CopyIpAddressMessage;
        if (message != null)
        {
            var view = control as global::Shell.LookupIpActivityView;
            if (view != null)
            {
                view.ShowCopyIpAddress(message);
                return true;
            }
        }
        return false;
    }
}
