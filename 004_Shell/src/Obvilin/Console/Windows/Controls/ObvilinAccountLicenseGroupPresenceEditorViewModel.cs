/*
 * Tracks whether one license group is granted to an account and with which permission, and derives
 * the resulting ticket reactively. The constructor seeds Included and Permission from an existing
 * ticket. Edits then flow from Included and Permission into Presence, and from Presence into
 * CurrentEqualityToken. Each derived property also gets an initial value computed synchronously
 * from the seeded state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using Shell;
using Obvilin.RelayCommunicationCommon;

namespace Obvilin.Console.Windows.Controls
{
    public class ObvilinAccountLicenseGroupPresenceEditorViewModel
        : ReactiveObject, IActivatableViewModel, IPresenceEditorViewModel
    {
        public ViewModelActivator Activator { get; }

        public Guid LicenseGroupID { get; }
        public string LicenseGroupName { get; }

        internal IReadOnlyList<NodeItems> AssociatedServices { get; }

        [Reactive]
        public Boolean Included { get; set; }

        [Reactive]
        public AuthenticationTicketUserPermission Permission { get; set; }

        #region Presence

        [ObservableAsProperty]
        public AuthTicket? Presence { get; }

        #endregion

        #region EqualityToken

        [ObservableAsProperty]
        public EqualityToken CurrentEqualityToken { get; }

        private EqualityToken MakeCurrentEqualityToken()
        {
            // The token combines the group ID, whether no ticket exists, and the ticket's
            // permission; an excluded group contributes true and null for the last two.
            return EqualityToken.Of(
                this.LicenseGroupID, this.Presence == null, this.Presence?.GetCredential());
        }

        #endregion

        #region Construction

        internal ObvilinAccountLicenseGroupPresenceEditorViewModel(
            Guid licenseGroupID, String licenseGroupName, AuthTicket? presence,
            IReadOnlyList<NodeItems> associatedServices)
        {
            this.Activator = new ViewModelActivator();

            this.LicenseGroupID = licenseGroupID;
            this.LicenseGroupName = licenseGroupName;
            this.AssociatedServices = associatedServices;

            this.Included = (presence != null);
            // An excluded group starts at None, so re-including it grants None until a permission
            // is chosen.
            this.Permission = (presence == null)
                ? AuthenticationTicketUserPermission.None
                : presence.GetCredential();

            #region Presence

            this.WhenAnyValue(x => x.Included, x => x.Permission)
                .Select(t => this.MakePresenceFor(t.Item1, t.Item2))
                .ToPropertyEx(this, x => x.Presence, this.MakePresenceFor(this.Included, this.Permission));

            #endregion

            #region CurrentEqualityToken

            // This pipeline must follow the Presence one, because MakeCurrentEqualityToken reads
            // Presence and would otherwise see no value yet.
            this.WhenAnyValue(x => x.Presence)
                .Select(pres => this.MakeCurrentEqualityToken())
                .ToPropertyEx(this, x => x.CurrentEqualityToken, this.MakeCurrentEqualityToken());

            #endregion
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Excluded yields null; included always creates a fresh ticket for this group, even with
        /// permission None.
        /// </summary>
        private AuthTicket? MakePresenceFor(Boolean included, AuthenticationTicketUserPermission permission)
        {
            if (included)
                return new AuthTicket(this.LicenseGroupID, permission);
            else
                return null;
        }

        #endregion
    }
}
