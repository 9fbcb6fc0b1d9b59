/*
 * Declares the shared client-core enums (service lifecycle states, local and server license
 * outcomes, mail categories, named string-set settings) and one contract for reading and saving a
 * settings-file section.
 */
using System;
using System.Xml;
using Microsoft.SqlServer.Server;
using System.ServiceProcess;
using System.Windows.Controls;
using StringArrayToSet = System.Func<string[], System.Collections.Generic.IReadOnlyList<string>>;

namespace Obvilin.Client.Core
{
    /// <summary>
    /// Unknown is the first member, so it is the value 0, which a field of this type holds before
    /// anything is assigned.
    /// </summary>
    internal enum CurrentServiceState
    {
        Unknown,
        Starting,
        Started,
        Stopping,
        Stopped
    }

    /// <summary>
    /// One settings-file section is applied from an XElement and rebuilt into one for saving; the
    /// repository factory is passed to both directions, and the section has separate readable and
    /// storage names.
    /// </summary>
    interface ISettingsFileSectionHandler
    {
        void ReadAndApply(System.Xml.Linq.XElement element, Repository.RepositoryFactory repositoryFactory);
        System.Xml.Linq.XElement SectionToSave(Repository.RepositoryFactory repositoryFactory);
        string ReadableSectionName { get; }
        string StoreSectionName { get; }
    }

    enum LocalLicenseStatus
    {
        NoLicenseFound,
        LicenseFoundButInvalid,
        LicenseFoundAndOK
    }

    public enum MailSenderType
    {
        Test, 
        LicenseInfo,
        DailyReport,
        WeeklyReport,
        AddRule,
        RemoveRule,
        StartStop
    }

    enum ServerLicenseStatus
    {
        NoLocalLicense, NoContactWithServer, InvalidLicense, ValidLicense, LicenseExpired
    }

    public enum SettingsStringSet
    {
        BackfilledIPEventObservationTypes,
        SpecialLogSections
    }
}
