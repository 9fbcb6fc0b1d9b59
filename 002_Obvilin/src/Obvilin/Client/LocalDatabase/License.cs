/*
 * Holds one license record and derives a checksum over its fields, so that a stored Check value
 * can be tested against the current data. There are two hash generations. CalculateHashVersion0
 * and CalculateHashVersion1 each join the same ten fields in a fixed order, format them
 * differently, add a generation-specific suffix and hash the result; Version1 also appends a '+'.
 * GetUsedHashGeneration reads the shape of Check to choose the generation, and IsConsistent
 * recomputes the checksum with that generation and compares. CalculateLatestVersionHash returns
 * the Version1 form, and IsOfOlderGeneration reports whether Check is in any other form.
 */
using System;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using System.Globalization;

namespace Obvilin.Client.LocalDatabase
{
	/// <summary>
	/// Systemverwaltungsdaten mit Lizenzinformationen
	/// </summary>
	public class License
	{
		#region private variables
        /// <summary>
        /// Backing fields for the properties below. Every property is a plain get/set with no
        /// validation, so null strings and null dates are stored exactly as given.
        /// </summary>
        private Guid _LicenseID;
        private DateTime? _LicenseExpirationDate;
        private DateTime? _LastCheck;
        private string _Check;
        private DateTime? _LastFailedCheck;
        private Guid? _LicenseNumber;
        private string _LastStatus;
        private int _UsedLicenses;
        private int _AllowedLicenses;
        private string _LicensedTo;
        private string _CurrentVersion;
        private DateTime? _NextLicenseChangeDate;
        private string _ResellerCode;
        private string _ResellerName;
        private string _ResellerLicenseLink;
        private bool _DataIsMasked;

        #endregion
		public License()
		{
		}
        #region Public properties
		/// <summary>
		/// Lizenz-ID
		/// </summary>
        public Guid LicenseID
        {
            get { return _LicenseID; }
            set { _LicenseID = value; }
        }
		/// <summary>
		/// Ablaufzeitpunkt der Lizenz
		/// </summary>
        public DateTime? LicenseExpirationDate
        {
            get { return _LicenseExpirationDate; }
            set { _LicenseExpirationDate = value; }
        }
		/// <summary>
		/// Zeitpunkt der letzten Prüfung
		/// </summary>
        public DateTime? LastCheck
        {
            get { return _LastCheck; }
            set { _LastCheck = value; }
        }
		/// <summary>
		/// Prüfsumme
		/// </summary>
        public string Check
        {
            get { return _Check; }
            set { _Check = value; }
        }
		/// <summary>
		/// Zeitpunkt der letzten nicht erfolgreichen Prüfung
		/// </summary>
        public DateTime? LastFailedCheck
        {
            get { return _LastFailedCheck; }
            set { _LastFailedCheck = value; }
        }
		/// <summary>
		/// Lizenz-Nr.
		/// </summary>
        public Guid? LicenseNumber
        {
            get { return _LicenseNumber; }
            set { _LicenseNumber = value; }
        }
		/// <summary>
		/// Letzter Lizenzstatus
		/// </summary>
        public string LastStatus
        {
            get { return _LastStatus; }
            set { _LastStatus = value; }
        }
		/// <summary>
		/// Anzahl benutzter Lizenzen
		/// </summary>
        public int UsedLicenses
        {
            get { return _UsedLicenses; }
            set { _UsedLicenses = value; }
        }
		/// <summary>
		/// Anzahl gültiger Lizenzen
		/// </summary>
        public int AllowedLicenses
        {
            get { return _AllowedLicenses; }
            set { _AllowedLicenses = value; }
        }
		/// <summary>
		/// Lizenznehmer
		/// </summary>
        public string LicensedTo
        {
            get { return _LicensedTo; }
            set { _LicensedTo = value; }
        }
		/// <summary>
		/// Letzte geprüfte Programmversion
		/// </summary>
        public string CurrentVersion
        {
            get { return _CurrentVersion; }
            set { _CurrentVersion = value; }
        }
		/// <summary>
		/// Zeitpunkt, an dem eine neue Lizenz beim Lizenzserver abgerufen werden darf
		/// </summary>
        public DateTime? NextLicenseChangeDate
        {
            get { return _NextLicenseChangeDate; }
            set { _NextLicenseChangeDate = value; }
        }
		/// <summary>
		/// Reseller-Code
		/// </summary>
        public string ResellerCode
        {
            get { return _ResellerCode; }
            set { _ResellerCode = value; }
        }
		/// <summary>
		/// Reseller-Name
		/// </summary>
        public string ResellerName
        {
            get { return _ResellerName; }
            set { _ResellerName = value; }
        }
		/// <summary>
		/// Link für Verlängerung von Ressellerlizenzen
		/// </summary>
        public string ResellerLicenseLink
        {
            get { return _ResellerLicenseLink; }
            set { _ResellerLicenseLink = value; }
        }
		/// <summary>
		/// Kennzeichen, ob Maskierungsinformationen vom Managementcenter nach Programmstart an aktuell verbundene Clienten versendet wurden, die auf evtl. vorhandene maskierte Serverinformationen in der Ziel-DB reagieren müssen.
		/// </summary>
		public bool DataIsMasked
        {
            get { return _DataIsMasked; }
            set { _DataIsMasked = value; }
        }

        #endregion
		/// <summary>
		/// Lets the counts in the Version1 checksum produce the same text whatever the machine's
		/// current culture is.
		/// </summary>
		private static readonly CultureInfo _invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Returns value unchanged, so it can wrap each checksum part inline in the concatenation
        /// while passing the part and its description to wLog2.LogIfSection.
        /// </summary>
        private static string LogHashConstituentPart(string value, string description)
        {
            wLog2.LogIfSection("license", string.Format("Prüfsummenkomponente: {0} [{1}]", value, description));
            return value;
        }

        /// <summary>
        /// The parts are joined with no separators in exactly this order, followed by the fixed
        /// suffix, and the whole string is hashed. All four dates go through FormatDTAssumeLocal,
        /// so an Unspecified date is read as local time and its text depends on the machine's time
        /// zone. The counts use the current culture. Null dates, a null LicenseNumber and null
        /// strings each contribute an empty string. Changing any part, its order, its format or the
        /// suffix makes every stored Version0 Check fail IsConsistent.
        /// </summary>
        internal string CalculateHashVersion0()
        {
            string checkString = LogHashConstituentPart(LicenseID.ToString(), "Lizenz-ID") +
                LogHashConstituentPart(LicenseTimeHelper.FormatDTAssumeLocal(LicenseExpirationDate), "Ablaufzeitpunkt der Lizenz (Ticks)") +
                LogHashConstituentPart(LicenseTimeHelper.FormatDTAssumeLocal(NextLicenseChangeDate), "Zeitpunkt, an dem eine neue Lizenz beim Lizenzserver abgerufen werden darf (Ticks)") +
                LogHashConstituentPart(LicenseTimeHelper.FormatDTAssumeLocal(LastCheck), "Zeitpunkt der letzten Prüfung (Ticks)") +
                LogHashConstituentPart(LicenseTimeHelper.FormatDTAssumeLocal(LastFailedCheck), "Zeitpunkt der letzten nicht erfolgreichen Prüfung (Ticks)") +
                LogHashConstituentPart(AllowedLicenses.ToString(), "Anzahl gültiger Lizenzen") +
                LogHashConstituentPart(UsedLicenses.ToString(), "Anzahl benutzter Lizenzen") +
                LogHashConstituentPart(LicenseNumber.ToString(), "Lizenz-Nr.") +
                LogHashConstituentPart(LastStatus, "Letzter Lizenzstatus") +
                LogHashConstituentPart(CurrentVersion, "Letzte geprüfte Programmversion") +
                "<LICENSE_HASH_SALT_V0>";
            string result = MD.GetMD5Hash(checkString);
            wLog2.LogIfSection("license", string.Format("Finale Prüfsumme: {0}", result));

            return result;
        }

        /// <summary>
        /// Uses the same ten parts in the same order as Version0, with three differences: the
        /// expiration and next-change dates contribute only yyyyMMdd, the check times go through
        /// FormatDTAsUTC, and the counts use the invariant culture. For example, an expiration of
        /// 2021-03-15 08:00 contributes "20210315", so changing only its time of day leaves the
        /// checksum unchanged.
        /// </summary>
        internal string CalculateHashVersion1()
        {
            string checkString = LogHashConstituentPart(LicenseID.ToString(), "Lizenz-ID") +
                LogHashConstituentPart(LicenseTimeHelper.FormatDTAsDateOnly(LicenseExpirationDate), "Ablaufzeitpunkt der Lizenz (Ticks)") +
                LogHashConstituentPart(LicenseTimeHelper.FormatDTAsDateOnly(NextLicenseChangeDate), "Zeitpunkt, an dem eine neue Lizenz beim Lizenzserver abgerufen werden darf (Ticks)") +
                LogHashConstituentPart(LicenseTimeHelper.FormatDTAsUTC(LastCheck), "Zeitpunkt der letzten Prüfung (Ticks)") +
                LogHashConstituentPart(LicenseTimeHelper.FormatDTAsUTC(LastFailedCheck), "Zeitpunkt der letzten nicht erfolgreichen Prüfung (Ticks)") +
                LogHashConstituentPart(AllowedLicenses.ToString(_invariant), "Anzahl gültiger Lizenzen") +
                LogHashConstituentPart(UsedLicenses.ToString(_invariant), "Anzahl benutzter Lizenzen") +
                LogHashConstituentPart(LicenseNumber.ToString(), "Lizenz-Nr.") +
                LogHashConstituentPart(LastStatus, "Letzter Lizenzstatus") +
                LogHashConstituentPart(CurrentVersion, "Letzte geprüfte Programmversion") +
                "<LICENSE_HASH_SALT_V1>";
            string result = MD.GetMD5Hash(checkString);
            // GetUsedHashGeneration recognises Version1 only when Check is 33 characters long and
            // ends in this '+'.
            string resulthash = result + "+";
            wLog2.LogIfSection("license", string.Format("Finale Prüfsumme: {0}", resulthash));

            return resulthash;
        }

        /// <summary>
        /// The generation to use when writing a new Check.
        /// </summary>
        internal string CalculateLatestVersionHash()
        {
            return CalculateHashVersion1();
        }

        internal enum HashGeneration
        {
            Version0 = 0,
            Version1 = 1,
        }

        /// <summary>
        /// Decides the generation from the shape of Check alone. 32 characters means Version0, and
        /// 33 characters ending in '+' means Version1. Any other length, or a 33rd character other
        /// than '+', falls back to Version0. Check must not be null here, because its Length is
        /// read directly.
        /// </summary>
        internal HashGeneration GetUsedHashGeneration()
        {
            string usedHash = Check;
            HashGeneration usedGeneration = usedHash.Length == 32 ? HashGeneration.Version0 : usedHash.Length == 33 && usedHash.Substring(32, 1) == "+" ? HashGeneration.Version1 : HashGeneration.Version0;
            return usedGeneration;
        }

        /// <summary>
        /// True for every Check that is not in Version1 form, including the fallback cases above,
        /// so malformed values also count as older.
        /// </summary>
        internal bool IsOfOlderGeneration()
        {
            return GetUsedHashGeneration() != HashGeneration.Version1;
        }

        /// <summary>
        /// Recomputes the checksum with the generation detected from Check and compares the two
        /// with exact, case-sensitive string equality. Both values are logged before the result is
        /// returned.
        /// </summary>
        internal bool IsConsistent()
        {
            string usedHash = Check;
            HashGeneration usedGeneration = GetUsedHashGeneration();
            string checkString = null;
            string generatedHash = null;

            switch (usedGeneration)
            {
                case HashGeneration.Version1:
                    generatedHash = CalculateHashVersion1();
                    break;
                case HashGeneration.Version0:
                default:
                    generatedHash = CalculateHashVersion0();
                    break;
            }

            bool result = usedHash == generatedHash;

            wLog2.LogIfSection("license", string.Format("VERGLEICH: UsedHash=[{0}], GeneratedHash=[{1}]", usedHash, generatedHash));

            if (result == false)
            {
                wLog2.LogIfSection("license", "NICHT KONSISTENT!");

            }
            return result;
        }
    }
}
