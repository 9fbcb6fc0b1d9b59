/*
 * Models one tag's presence on an edited account as an Included flag plus a permission, and
 * derives from them an optional AuthTicket and an equality token. The constructor seeds both
 * inputs from an existing ticket. Presence then recomputes whenever either input changes, and
 * CurrentEqualityToken recomputes whenever Presence changes, so the token always follows the
 * latest presence.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.Generic;
using System;
using System.Reactive.Linq;
using Shell;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Console.Windows.Controls;

public class ObvilinAccountTagPresenceEditorViewModel : ReactiveObject, IActivatableViewModel, IPresenceEditorViewModel
{
    public ViewModelActivator Activator { get; }

    public Guid TagID { get; }
    public string TagName { get; }

    internal IReadOnlyList<NodeItems> AssociatedServices { get; }

    [Reactive]
    public bool Included { get; set; }
    [Reactive]
    public AuthenticationTicketUserPermission Permission { get; set; }

    [ObservableAsProperty]
    public AuthTicket? Presence { get; }

    [ObservableAsProperty]
    public EqualityToken CurrentEqualityToken { get; }

    internal ObvilinAccountTagPresenceEditorViewModel(
        Guid tagID, string tagName, AuthTicket? presence,
        IReadOnlyList<NodeItems> associatedServices)
    {
        Activator = new();
        TagID = tagID;
        TagName = tagName;
        AssociatedServices = associatedServices;

        // A null ticket means the tag is absent, so Permission falls back to None.
        Included = presence != null;
        Permission = presence == null ? AuthenticationTicketUserPermission.None :
            presence.GetCredential();

        // The initial value keeps Presence consistent with the seeded inputs before any change is
        // observed.
        this
            .WhenAnyValue(
                x => x.Included,
                x => x.Permission)
            .Select(
                t =>
                {
                    (bool included, AuthenticationTicketUserPermission permission) = t;
                    return GetPresence(included, permission);
                })
            .ToPropertyEx(this, x => x.Presence, 
                initialValue: GetPresence(Included, Permission));
        // This chain must be wired after Presence exists, because GetNewEqualityToken reads the
        // Presence property rather than the emitted value.
        this
            .WhenAnyValue(x => x.Presence)
            .Select(pres => GetNewEqualityToken())
            .ToPropertyEx(this, x => x.CurrentEqualityToken,
                initialValue: GetNewEqualityToken());
    }

    EqualityToken GetNewEqualityToken()
    {
        return EqualityToken.Of(TagID, Presence == null, Presence?.GetCredential());
    }

    /// <summary>
    /// When excluded, the chosen Permission is kept on the view model but ignored. For example,
    /// Included false with any permission yields null, and re-including restores that permission.
    /// </summary>
    AuthTicket? GetPresence(bool included, AuthenticationTicketUserPermission permission)
    {
        if (included)
            return new AuthTicket(TagID, permission);
        return null;
    }
}
