using System;
using Obvilin.Client.LocalDatabase;

namespace Obvilin.Client.Wpf.UserControls
{
	/// <summary>
	/// The stored licence as the licence page shows it.
	/// </summary>
	public class LicenseViewModel
	{
		public LicenseViewModel(License license)
		{
			LicenseNumber = license.LicenseNumber;
			LicensedTo = license.LicensedTo;
			LastCheck = license.LastCheck;
			LastStatus = ucLicense.MakeStatusReadable(license.LastStatus);
			Expires = license.LicenseExpirationDate;
			UsedLicenses = license.UsedLicenses;
			AvailableLicenses = license.AllowedLicenses;
			DataIsMasked = license.DataIsMasked;
			OriginalLicense = license;
		}

		public License OriginalLicense { get; private set; }

		public Guid? LicenseNumber { get; private set; }
		public string LicensedTo { get; private set; }
		public DateTime? LastCheck { get; private set; }
		public string LastStatus { get; private set; }
		public DateTime? Expires { get; private set; }
		public int UsedLicenses { get; private set; }
		public int AvailableLicenses { get; private set; }
		public bool DataIsMasked { get; private set; }
	}

	/// <summary>
	/// The licence statuses a host's registration record holds (the backend's LicenseStatus_v1 names), by the
	/// colour the licence page shows them in.
	/// </summary>
	public static class HostRegistrationRecord
	{
		public const string STATUS_GREEN = nameof(Obvilin.Common.BackendTypes.LicenseStatus_v1.LicenseIsOK);
		public const string STATUS_YELLOW = nameof(Obvilin.Common.BackendTypes.LicenseStatus_v1.LicenseGracePeriod);
		public const string STATUS_RED = nameof(Obvilin.Common.BackendTypes.LicenseStatus_v1.NoValidLicense);
	}

	/// <summary>
	/// One host using the licence, a row of the licence page's host grids (one column per
	/// property).
	/// </summary>
	public class LicensedHostViewModel
	{
		public LicensedHostViewModel(LicensedHost host)
		{
			Hostname = host.Hostname;
			LastSeen = host.LastSeen;
			LastStatus = ucLicense.MakeStatusReadable(host.LastStatus);
			Version = host.Version;
			LastIPAddress = host.LastIPAddress;
			ExpirationDate = host.ExpirationDate;
			ThisHost = host.ThisHost;
		}

		public string Hostname { get; private set; }
		public DateTime LastSeen { get; private set; }
		public string LastStatus { get; private set; }
		public string Version { get; private set; }
		public string LastIPAddress { get; private set; }
		public DateTime? ExpirationDate { get; private set; }
		public bool ThisHost { get; private set; }
	}
}
