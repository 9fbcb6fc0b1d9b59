/*
 * Holds one license group for display and editing. Its ID is fixed, while name, mode, parent group
 * ID and deactivated flag raise change notifications. A reactive pipeline joins name and mode into
 * DisplayString, and GetStatus maps the mode to where licences come from.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Obvilin.Console.Windows.Controls
{
    public class LicenseGroupViewModel
        : ReactiveObject
    {
        private readonly string _displayString;

        public const string Full = "Full license group";
        public const string LicenseContainer = "License pool";
        public const string UsersAndServices = "License group with pool source";

        internal LicenseGroupViewModel(
            Guid licenseGroupID,
            string name,
            LicenseGroupStatus licenseGroupMode,
            Guid? licenseGroupLicenseGroupID,
            bool deactivated)
        {
            this.LicenseGroupID = licenseGroupID;
            this.Name = name;
            this.LicenseGroupMode = licenseGroupMode;
            this.LicenseGroupLicenseGroupID = licenseGroupLicenseGroupID;
            this.Deactivated = deactivated;

            // Runs again whenever Name or LicenseGroupMode changes, so DisplayString follows
            // edits. With deferSubscription false it is computed at once from the values just
            // assigned above.
            this.WhenAnyValue(x => x.Name, x => x.LicenseGroupMode, (name, licenseGroupMode) =>
            {
                // Labels match the Full, LicenseContainer and UsersAndServices constants, and any
                // other value shows its enum name. For example, Name "Sales" with UsersAndServices
                // gives "Sales (License group with pool source)".
                string modeText = licenseGroupMode switch
                {
                    LicenseGroupStatus.Full => "Full license group",
                    LicenseGroupStatus.UsersAndServices => "License group with pool source",
                    LicenseGroupStatus.LicenseContainer => "License pool",
                    _ => $"Unknown ({licenseGroupMode})"
                };
                return $"{name} ({modeText})";
            })
            .ToPropertyEx(this, x => x.DisplayString, deferSubscription: false);
        }

        public Guid LicenseGroupID { get; }

        [Reactive]
        public string Name { get; set; }

        [ObservableAsProperty] public string DisplayString => this._displayString;

        [Reactive]
        public LicenseGroupStatus LicenseGroupMode { get; set; }

        /// <summary>
        /// Nullable, so a group need not point at another group.
        /// </summary>
        [Reactive]
        public Guid? LicenseGroupLicenseGroupID { get; set; }

        [Reactive]
        public bool Deactivated { get; set; }

        /// <summary>
        /// Where the group's licences come from: a full group has its own, a group of users and
        /// services takes them from a container, a container is no group to edit.
        /// </summary>
        public LicenseGroupStatus GetStatus() => LicenseGroupMode switch
        {
            LicenseGroupStatus.Full => LicenseGroupStatus.ThisItself,
            LicenseGroupStatus.UsersAndServices => LicenseGroupStatus.Container,
            _ => LicenseGroupStatus.None,
        };
    }
}
