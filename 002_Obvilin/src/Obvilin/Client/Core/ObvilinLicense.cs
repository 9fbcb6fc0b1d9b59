using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using static Obvilin.BackendTypes.Requests;
using Obvilin.Client.LocalDatabase;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.Common;
using Obvilin.Common.BackendTypes;
using Obvilin.Service;
using License = Obvilin.Client.LocalDatabase.License;

namespace Obvilin.Client.Core
{
    internal class ObvilinLicense
    {
        private readonly Universe _universe;

        private static System.Threading.Timer _licenseValidityVerifier;

        internal ObvilinLicense(Universe universe)
        {
            _universe = universe;
        }

        private Task SendMailAsync(string message)
        {
            var subject = String.Format(Constants.LIC_MAIL_SUBJECT_STR, Utilities.GetLocalhostFQDN());
            var body = message; 
            return _universe.EventMailer.MailOnEvent(subject, body, MailSenderType.LicenseInfo);
        }

        /// <summary>
        /// This is called by the UI.
        /// Licensing issues:
        /// There may be changed to the DB by the time that this method finished,
        /// so this shouldn't be stored between calls.
        /// (But if the DB is accessible, this method will give back
        ///  a correct answer at the time it is called).
        /// </summary>
        /// <returns>Tuple<bool,string>; bool is true if we're OK to run. String is the license number, if available.</returns>
        public Tuple<bool,string> OKToRun()
        {
            string lastKnownLicenseNumberString = null;

            // The database should be up; it should be updated if the repeated license check fails
            using (var db = _universe.RepositoryFactory())
            {
                var localLicenseResultTuple = CheckLocalLicense(db);
                var localStatus = localLicenseResultTuple.Item1;
                var license = localLicenseResultTuple.Item2;

                // This stays a no-op unless the local license is invalid, so only that case mails
                // and logs the "found but invalid" message. It is either sent right away or held
                // back until the server result is known.
                Action modifyMessageForFirstCheck = () => { };
                bool doFirstVerificationAgainstLicenseServerBeforeAllowingRun = false;

                #region Switch on localStatus

                switch (localStatus)
                {
                    case LocalLicenseStatus.NoLicenseFound:
                        {
                            wLog2.LogIfSection("license", String.Format("OKToRun; NoLicenseFound"), 5);
                            var mess = Constants.LIC_NO_VALID_LICENSE_FOUND_WILL_STOP;
                            SendMailAsync(mess);
                            WriteToEventLog.Write(mess, System.Diagnostics.EventLogEntryType.Error, Constants.LIC_NO_VALID_LICENSE_FOUND_WILL_STOP_EID); 
                            return Tuple.Create(false, (string)null);
                        }
                    case LocalLicenseStatus.LicenseFoundButInvalid:
                        {
                            wLog2.LogIfSection("license", String.Format("OKToRun; LicenseFoundButInvalid"), 5);
                            modifyMessageForFirstCheck = () =>
                                {
                                    var mess = Constants.LIC_FOUND_BUT_INVALID_STR;
                                    SendMailAsync(mess);
                                    WriteToEventLog.Write(mess, System.Diagnostics.EventLogEntryType.Error, Constants.LIC_FOUND_BUT_INVALID_EID); 
                                };

                            // Without a license number there is nothing to send to the server, so
                            // the run is refused straight away.
                            if (license != null && license.LicenseNumber != null)
                            {
                                doFirstVerificationAgainstLicenseServerBeforeAllowingRun = true; 
                            }
                            else
                            {
                                modifyMessageForFirstCheck();
                                return Tuple.Create(false, (string)null);
                            }
                            break;
                        }
                    case LocalLicenseStatus.LicenseFoundAndOK:
                        {
                            wLog2.LogIfSection("license", String.Format("OKToRun; LicenseFoundAndOK"), 5);
                            break;
                        }
                }

                #endregion

                // "First time" means no stored license, or a license that still carries the
                // initial status text. In that case a cached local license is not enough, and only
                // a ValidLicense answer from the server allows the run.
                var first_time = license == null || license.LastStatus == Constants.LIC_INITIAL_MESSAGE;
                wLog2.LogIfSection("license", String.Format("OKToRun; first time? {0}", first_time), 5);

                // License found works, see if anything negative should be logged
                var updateLicenseFromServer_Result = UpdateLicenseFromServer(db, license);

                // OK, so we're OK locally. Now see what the server says (thus potentially updating the local DB).
                // The regular license check doesn't allow changes to the licensed host.
                // Block the run only if the server call says something for sure (invalid/expired, can't register)
                if (doFirstVerificationAgainstLicenseServerBeforeAllowingRun && updateLicenseFromServer_Result != ServerLicenseStatus.ValidLicense && updateLicenseFromServer_Result != ServerLicenseStatus.LicenseExpired)
                {
                    modifyMessageForFirstCheck();
                    return Tuple.Create(false, (string)null);
                }

                // If this is the first ever call from the server, the result MUST be "ValidLicense" with a license for certain.
                if (first_time && updateLicenseFromServer_Result != ServerLicenseStatus.ValidLicense)
                {
                    return Tuple.Create(false, (string)null);
                }
                
                // By this point, NoContactWithServer is the only failing result that still lets
                // the run go ahead; the grace-period handling for it is in RunRepeatedCheckOnce.
                switch (updateLicenseFromServer_Result)
                {
                    case ServerLicenseStatus.InvalidLicense:
                    case ServerLicenseStatus.LicenseExpired:
                    case ServerLicenseStatus.NoLocalLicense:
                        {
                            return Tuple.Create(false, (string)null);
                        }
                }

                // The number is read only after every blocking check has passed, so callers get a
                // number only together with true.
                lastKnownLicenseNumberString = (license == null) ? null :(license.LicenseNumber == null ? null : license.LicenseNumber.ToString());
            }
            return Tuple.Create(true, lastKnownLicenseNumberString);
        }


        /// <summary>
        /// Sets up the repeated check in local variables.
        /// </summary>
        public static void SetUpRepeatedCheck(Universe universe, CancellationToken cancellationToken)
        {
            var repeatedCheckInterval = Constants.LIC_NORMAL_DURATION_BETWEEN_LICENSE_SERVER_CHECK;
            _licenseValidityVerifier = new System.Threading.Timer(OnTimer, universe, repeatedCheckInterval, repeatedCheckInterval);
            cancellationToken.Register(() =>
                {
                    _licenseValidityVerifier.Change(-1, -1);
                    _licenseValidityVerifier.Dispose();
                });
        }

        /// <summary>
        /// A plain static flag, not a lock. It stops a slow check from overlapping the next timer
        /// tick, but it does not make two threads safe against each other.
        /// </summary>
        private static bool _verifyingLicense = false;   // Timer re-entrance protection
        private static void OnTimer(Object state)
        {
            if (_verifyingLicense) return;
            _verifyingLicense = true; 
            var universe = (Universe)state;

            var sl = new ObvilinLicense(universe);
            // The callback lets the check change the timer period, for example to the faster rate
            // while the server cannot be reached.
            sl.RunRepeatedCheckOnce(newRateOfChecking => _licenseValidityVerifier.Change(newRateOfChecking, newRateOfChecking));

            _verifyingLicense = false; 
        }

        private void RunRepeatedCheckOnce(Action<TimeSpan> changeRateOfChecking)
        {
            wLog2.DeleteOldLogFiles(Constants.LOG_LOGFILES_SAVE_TIME);

            // The timer goes back to the normal rate at the start of every run. The faster rate
            // stays only while each run keeps seeing no contact.
            changeRateOfChecking(Constants.LIC_NORMAL_DURATION_BETWEEN_LICENSE_SERVER_CHECK);

            using (var db = _universe.RepositoryFactory())
            {
                var checkResultTuple = CheckLocalLicense(db);
                var license = checkResultTuple.Item2;

                var updateLicenseFromServerResult = UpdateLicenseFromServer(db, license);

                #region Should we let the service run or not?

                if (updateLicenseFromServerResult == ServerLicenseStatus.NoContactWithServer)
                {
                    wLog2.LogIfSection("license", String.Format("RunRepeatedCheckOnce; no contact with server!"), 5);
                    wLog2.LogIfSection("license", "Valid until: #" + license.LastCheck + "#", 5);
                    // No license in DB and no contact with server == no access.
                    if (license.LastCheck == null)
                    {
                        wLog2.LogIfSection("license", String.Format("RunRepeatedCheckOnce; no last check; stop immediately"), 5);
                        var mess = String.Format(Constants.LIC_NO_CONTACT_WITH_LICENSE_SERVER_STOP_STR, Utilities.GetLocalhostFQDN(), license.LicenseExpirationDate == null ? null : license.LicenseExpirationDate.Value.ToShortDateString());
                        var mailTask = SendMailAsync(mess);
                        WriteToEventLog.Write(mess, System.Diagnostics.EventLogEntryType.Warning, Constants.LIC_NO_CONTACT_WITH_LICENSE_SERVER_STOP_EID);

                        // In real blocking situation there is a reason to ensure flushing of (debug) log
                        var flushTask = wLog2.FlushAsync();
                        // The mail and the log flush must finish before the service is stopped, or
                        // the stop notice could be lost.
                        Task.WaitAll(mailTask, flushTask);

                        // This short pause comes before StopService, after the mail and log flush
                        // have already been awaited.
                        Thread.Sleep(2000);
                        ObvilinWindowsServiceInstaller.StopService();
                        return;
                    }
                    else if (license.LastFailedCheck != null)
                    {
                        // LastFailedCheck is stored in UTC (see FailedServerRead), while now is
                        // local time. The two dates can differ by one day around midnight.
                        var now = DateTime.Now;
                        wLog2.LogIfSection("license", String.Format("RunRepeatedCheckOnce; last failed check is {0}", license.LastFailedCheck), 5);
                        // Also got a license in the past; Was a check failure within the last x days (and different hours)?
                        DateTime willStopAt = (license.LastFailedCheck.Value.Add(Constants.LIC_ADD_GRACE_TIME_TO_FIRST_FAIL_UNTIL_SERVICE_STOP)).Date;   // date is just date, no hour
                        wLog2.LogIfSection("license", String.Format("Grace period is " + Constants.LIC_ADD_GRACE_TIME_TO_FIRST_FAIL_UNTIL_SERVICE_STOP), 5);
                        wLog2.LogIfSection("license", "Service will STOP at " + willStopAt.ToShortDateString(), 5);
                        wLog2.LogIfSection("license", String.Format("Will compare {0} with stop time {1}", now.Date, willStopAt.Date), 5);
                        if (now.Date > willStopAt.Date)
                        {
                            var mess = String.Format(Constants.LIC_NO_CONTACT_WITH_LICENSE_SERVER_STOP_STR, Utilities.GetLocalhostFQDN(), license.LicenseExpirationDate.Value.ToShortDateString());
                            wLog2.Log(mess, wLogKind.Information);
                            var mailTask = SendMailAsync(mess);
                            WriteToEventLog.Write(mess, System.Diagnostics.EventLogEntryType.Warning, Constants.LIC_NO_CONTACT_WITH_LICENSE_SERVER_STOP_EID);

                            // In real blocking situation there is a reason to ensure flushing of (debug) log
                            var flushTask = wLog2.FlushAsync();
                            Task.WaitAll(mailTask, flushTask);

                            Thread.Sleep(2000);
                            ObvilinWindowsServiceInstaller.StopService();
                            return;
                        }
                        else
                        {
                            // Warnings start once the first failure is older than this offset,
                            // also counted in whole dates. They are mailed on every timer run
                            // until the stop.
                            var startTime = (license.LastFailedCheck.Value.Add(Constants.LIC_START_SENDING_WARNINGS_BEFORE_STOP_DEPENDING_ON_LICENSE_SERVER_UNAVAILIBILITY)).Date;   // date is just date, no hour
                            if (now.Date > startTime.Date)
                            {
                                var mess = String.Format(Constants.LIC_NO_CONTACT_WITH_LICENSE_SERVER_WARNING_STR, willStopAt, license.LicenseExpirationDate.Value.ToShortDateString());
                                wLog2.Log(mess, wLogKind.Information);
                                SendMailAsync(mess);
                                WriteToEventLog.Write(mess, System.Diagnostics.EventLogEntryType.Warning, Constants.LIC_NO_CONTACT_WITH_LICENSE_SERVER_WARNING_EID);
                            }
                        }
                    }

                    // In case of no or missing contact:
                    changeRateOfChecking(Constants.LIC_FASTER_DURATION_BETWEEN_LICENSE_SERVER_CHECK);
                }
                else if (updateLicenseFromServerResult == ServerLicenseStatus.NoLocalLicense || updateLicenseFromServerResult == ServerLicenseStatus.InvalidLicense)
                {
                    // In case of a valid license and contact below works fine

                    var mess = String.Format(Constants.LIC_FATAL_LICENSE_FAIL_STR, updateLicenseFromServerResult.ToString());
                    var mailTask = SendMailAsync(mess);
                    WriteToEventLog.Write(mess, System.Diagnostics.EventLogEntryType.Error, Constants.LIC_FATAL_LICENSE_FAIL_EID);

                    // In case of a stop situation, there's reason to ensure flushing of (debug) log
                    var flushTask = wLog2.FlushAsync();
                    Task.WaitAll(mailTask, flushTask);

                    Thread.Sleep(500);
                    ObvilinWindowsServiceInstaller.StopService();
                    return;
                }

                // An expired license stops the service without another mail here, because
                // CheckLicenseStatus has already sent the expiry message.
                if (updateLicenseFromServerResult == ServerLicenseStatus.LicenseExpired)
                {
                    ObvilinWindowsServiceInstaller.StopService();
                    return;
                }

                #endregion
            }
            // This is reached only when the service keeps running, which covers ValidLicense and
            // no contact still inside the grace period.
            _universe.LicenseBecameAvailableOrUpdated();
        }


        /// <summary>
        /// This update is never going to happen from the service and/or activity;
        /// if this verification happens, it's based on an action from the UI.
        /// _thus_ it probably doesn't have to be asynchronous.
        /// The intention is that the UI consumes and locks the database and
        /// as soon as the client is confirmed to be licensed there are tasks that
        /// (in all likelihood) will block the database immediately.
        /// </summary>
        /// <returns>The status reported for the license by the server.</returns>
        internal ServerLicenseStatus ValidateAccountLicenseKeyAndEstablishNewLicense(ObvilinLocalDBContext db, Guid licenseKey)
        {
            // Validation Task -> we're only allowed to save the license
            // if we know server thinks that it's the first connection from this host ever.
            // (OK, that's not 100% true. If this host contacts for license ONLY (i.e. no blacklist stuff)
            // and it then has a license saved, there will be no license saved to the server.
            // But if you're cleaning your database and restarting the service, it's OK to treat it as a new host.)

            // Only leave a single license for this; there should always only be one.
            var licList = db.Licenses.ToArray();
            foreach (var lic in licList)
            {
                const int INFO = 5;
                wLog2.LogIfSection("license", String.Format("Found existing license when validating account license: {0}", LogForLicense(lic)), INFO);
                db.Licenses.Remove(lic);
            }
            db.SaveChanges();

            var license = new License
                {
                    LicenseID = Guid.NewGuid(),
                    LicenseNumber = licenseKey,
                    CurrentVersion = "",
                    AllowedLicenses = 1,
                    UsedLicenses = 1,
                    LastStatus = "Will make initial contact with license server",
                    LastCheck = null,
                    LastFailedCheck = null,
                    LicenseExpirationDate = null,
                    LicensedTo = null,
                    NextLicenseChangeDate = null
                };
            // The Check hash has to match the fields exactly as they are set here; otherwise
            // IsConsistent would report the new license as corrupted.
            license.Check = license.CalculateLatestVersionHash();
            
            wLog2.LogIfSection("license", String.Format("ValidateAccountLicenseKeyAndEstablishNewLicense; establishing new license as follows"), 5);
            LogEntireLicenseObject(license);

            var doFullCheck = true;
            var addNewHostLicense = true;
            // newLicense makes UpdateLicenseFromServer add the entity to the context, and
            // insistent chooses the longer retry pauses. The new license is saved only on
            // ValidLicense.
            var ret = UpdateLicenseFromServer(db, license, doFullCheck, addNewHostLicense);
            if (ret == ServerLicenseStatus.ValidLicense)
            {
                // Saving again here keeps the license row once the server has confirmed it.
                db.SaveChanges();
                wLog2.LogIfSection("license", String.Format("ValidateAccountLicenseKeyAndEstablishNewLicense; saved since server thought it was valid"), 5);
            }
            else
            {
                wLog2.LogIfSection("license", String.Format("ValidateAccountLicenseKeyAndEstablishNewLicense; NOT saved since server did not think it was valid"), 5);
            }
            return ret;
        }


        /* None of the messages regarding license info should
         * ever be mailed to customers.
         */

        /// <summary>
        /// Reports the given addresses to the shared blacklist.
        /// </summary>
        /// <param name="addresses"></param>
        public void ReportToBlacklist(IList<IPAddress> addresses)
        {
            // A null or empty list is ignored, so nothing touches the database or the network.
            if (addresses == null || addresses.Count == 0)
            {
                return;
            }

            string licenseKeyString = null;
            Tuple<LocalLicenseStatus, License> licenseCheckResult;
            using (var db = _universe.RepositoryFactory())
            {
                licenseCheckResult = CheckLocalLicense(db);
                if (licenseCheckResult.Item1 == LocalLicenseStatus.LicenseFoundAndOK)
                {
                    licenseKeyString = licenseCheckResult.Item2.LicenseNumber == null ? null : licenseCheckResult.Item2.LicenseNumber.Value.ToString(); 
                }
                else
                {
                    licenseKeyString = null;
                }
            }
            // Reports are sent only under a license that is locally consistent and has a number;
            // otherwise they are dropped without any message.
            if (string.IsNullOrWhiteSpace(licenseKeyString)) return;

            foreach (var ipAddress in addresses)
            {
                var ipAddressString = ipAddress.ToString();

                var block = new BlacklistReportJson_v2
                {
                    BlockIPAddress = ipAddressString,
                    LicenseKey = licenseKeyString,
                    Traceroute = "",
                    ClientComputerName = Utilities.GetLocalhostFQDN()
                };

                // Report two different times based on the same license?
                // All non-retried exceptions being logged in WithRetrial.
                var blocklistResultTask = RetryLogic.WithRetrial(
                    () => Blacklist.BlacklistReport_v2Async(_universe.ServerCommunication.ServerEndpoint, block),
                    str => wLog2.Log(str, wLogKind.Information),
                    RetryLogic.BriefRetrialPauses,
                    (AggregateException ae) => wLog2.Log(String.Format("Could not report block against {0}: {1}", ipAddressString, ae), wLogKind.Information));

                // ContinueWith(--, fail) needed since otherwise finishing this routine will
                // abort the task before it starts, returning a THREAD_ABORTED exception.
                blocklistResultTask.ContinueWith(blrt =>
                {
                    if (blrt.Exception != null)
                    {
                        blrt.Exception.Handle(x => true);
                    }
                }, TaskContinuationOptions.OnlyOnCanceled);

                blocklistResultTask.ContinueWith(blrt =>
                {
                    if (blrt.Exception != null)
                    {
                        blrt.Exception.Handle(x => true);
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
                
                blocklistResultTask.ContinueWith(blrt =>
                {
                    // This runs only on RanToCompletion, so Result is read without throwing here.
                    _universe.GlobalBlacklistUpdate.UpdateFromWebServiceResult(blrt.Result.GlobalBlacklist.ToArray());
                    _universe.GeoIPKnower.UpdateFromWebServiceResult(blrt.Result.GeographicLocation, ipAddressString);
                },
                TaskContinuationOptions.OnlyOnRanToCompletion);
            }
        }

        /// <summary>
        /// Checks the license against the license server and updates the local copy.
        /// </summary>
        public ServerLicenseStatus UpdateLicenseFromServer(ObvilinLocalDBContext db, License license, bool newLicense = false, bool insistent = false)
        {
            // A null license returns before any network call or database write.
            if (license == null)
            {
                return ServerLicenseStatus.NoLocalLicense;
            }
            else
            {
                wLog2.LogIfSection("license", "UpdateLicenseFromServer; Initial license follows", 5);
                LogEntireLicenseObject(license);

                var clientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                var lips = string.Join(";", LocalIPs.GetLocalIPs().AsEnumerable()); 
                long dbSize = Utilities.GetDbSize();
                string fqn = Utilities.GetLocalhostFQDN();
                Version osVersion = Environment.OSVersion.Version;
                var licenseModel = new LicenseCheckLicenseJson_v2
                    {
                        LicenseKey = license.LicenseNumber.ToString(),
                        ClientVersion = clientVersion,
                        ComputerName = fqn, 
                        DBSize = dbSize, 
                        IPAddress = lips, 
                        WindowsVersion = osVersion.ToString(), 
                        WindowsIsServer = WindowsVersion.IsServer, 
                        WindowsIs64Bit = Environment.Is64BitOperatingSystem, 
                    };

                CheckLicenseResult_v3 licenseCheckResult;
                try
                {
                    licenseCheckResult = RetryLogic.WithRetrial<CheckLicenseResult_v3>(
                        () => Obvilin.BackendTypes.Requests.License.CheckLicense_v3Async(_universe.ServerCommunication.ServerEndpoint, licenseModel),
                        str => wLog2.Log(str, wLogKind.Information),
                        insistent ? RetryLogic.InsistentBriefRetrialPauses : null).Result;
                }
                catch (Exception ex)
                {
                    FailedServerRead(db, license, "No contact with license server");
                    wLog2.Log("No contact with license server: " + ex, wLogKind.Information);
                    return ServerLicenseStatus.NoContactWithServer;
                }

                // From here on the server has answered. LastCheck and LastStatus are set even when
                // the answer is negative.
                _universe.LastKnownLicenseNumber = license.LicenseNumber;
                if (_universe.VersionUpdateDetector != null)
                {
                    _universe.VersionUpdateDetector.VersionAvailable(licenseCheckResult.CurrentVersion);
                }

                license.LastCheck = DateTime.Now;
                license.LastStatus = licenseCheckResult.LicenseStatus.ToString();
                license.Check = license.CalculateLatestVersionHash();
                license.ResellerName = licenseCheckResult.ResellerName;
                license.ResellerCode = licenseCheckResult.ResellerCode;
                license.ResellerLicenseLink = licenseCheckResult.ResellerLicenseLink;

                var resultStatus = licenseCheckResult.ResultStatus;
                // PlainStatus.Success means only that the request was handled. Whether the account
                // and license are usable is decided by the next test.
                if (resultStatus == PlainStatus.Success)
                {
                    if (newLicense)
                    {
                        // A new license is attached to the context only when the server answers,
                        // so a failed first contact never adds it.
                        db.Licenses.Add(license);
                    }

                    var updateSubEntities = false;

                    if ((licenseCheckResult.AccountStatus == AccountStatus_v1.AccountIsOK)        // OK even in account credit
                        && (licenseCheckResult.LicenseStatus == LicenseStatus_v1.LicenseIsOK || licenseCheckResult.LicenseStatus == LicenseStatus_v1.LicenseGracePeriod))
                    {
                        wLog2.LogIfSection("license", String.Format("Successful license reply from the server"), 5);

                        license.LicenseExpirationDate = licenseCheckResult.LicenseExpirationDate;
                        license.NextLicenseChangeDate = licenseCheckResult.NextLicenseChangeDate;
                        // A good answer clears the failure marker, so the next outage starts a new
                        // grace period.
                        license.LastFailedCheck = null;
                        license.AllowedLicenses = licenseCheckResult.MaxUsableLicenses;
                        license.UsedLicenses = licenseCheckResult.UsedLicenses;
                        license.LicensedTo = licenseCheckResult.LicensedTo;
                        license.DataIsMasked = licenseCheckResult.MaskData;
                        license.CurrentVersion = licenseCheckResult.CurrentVersion;
                        // The hash is worked out again after each batch of field changes, because
                        // a stale Check would make the next local check report corruption.
                        license.Check = license.CalculateLatestVersionHash();
                        LogEntireLicenseObject(license);

                        updateSubEntities = true;
                    }
                    else
                    {
                        wLog2.LogIfSection("license", String.Format("Successful license reply from the server; license expired or otherwise"), 5);
                        
                        // A negative answer wipes the expiry, the licensee and every licensed
                        // host, and this is saved at once. The local license then shows the
                        // refusal until the server says otherwise.
                        license.LicenseExpirationDate = null;
                        license.NextLicenseChangeDate = null;
                        license.CurrentVersion = "";
                        license.LicensedTo = "";
                        license.DataIsMasked = false;
                        license.Check = license.CalculateLatestVersionHash();
                        foreach (var lph in db.LicensedHosts.ToArray())
                        {
                            db.LicensedHosts.Remove(lph);
                        }
                        LogEntireLicenseObject(license);
                        db.SaveChanges();
                        wLog2.LogIfSection("license", String.Format("Saved license changes"), 5);
                        return ServerLicenseStatus.InvalidLicense;
                    }

                    // Licensed hosts are deleted every time, since they may have changed,
                    // including this host; then it won't be here, but if the scenario
                    // is failing anyway we unfortunately have to delete it.
                    // Actually we preserve the current host in case the licensing check DIDN'T fail
                    // in order to avoid showing error messages in the UI.
                    // There are some severe problems with this code, monetary, security and
                    //  feature-wise, but it'll have to do for now.
                    foreach (var lph in db.LicensedHosts.ToArray())
                    {
                        db.LicensedHosts.Remove(lph);
                    }

                    // The server's list of other hosts is followed by ThisHost, so the local host
                    // is always stored last and flagged with ThisHost = true; every other row gets
                    // false.
                    foreach (var thingy in licenseCheckResult.CurrentlyUsedLicenses.Select(lh => Tuple.Create(lh, false)).Concat(new Tuple<LicensedHost_v1, bool>[] { Tuple.Create(licenseCheckResult.ThisHost, true) }))
                    {
                        var lh = thingy.Item1;
                        var isThisHost = thingy.Item2;

                        var licensedHost = new LicensedHost
                        {
                            LicensedHostID = Guid.NewGuid(),
                            LicenseTokenCheckoutUntil = lh.LicenseTokenCheckoutUntil,
                            Hostname = lh.HostName,
                            LastSeen = lh.LastSeen,
                            LastStatus = lh.LastStatus,
                            Version = lh.Version,
                            LastIPAddress = lh.LastIPAddress, 
                            ThisHost = isThisHost
                        };
                        db.LicensedHosts.Add(licensedHost);
                    }

                    // Only the success branch reaches this point, so updateSubEntities is always
                    // true here.
                    if (updateSubEntities)
                    {
                        db.SaveChanges();
                        wLog2.LogIfSection("license", String.Format("Saved license changes"), 5);
                    }

                    // For a new license the global blacklist is not applied from this answer.
                    if (!newLicense)
                    {
                        _universe.GlobalBlacklistUpdate.UpdateFromWebServiceResult(licenseCheckResult.GlobalBlacklist.ToArray());
                    }
                }
                else
                {
                    wLog2.LogIfSection("license", String.Format("Unsuccessful license reply from the server; result status = " + licenseCheckResult.ResultStatus), 5);
                    FailedServerRead(db, license, "ResultStatus=" + licenseCheckResult.ResultStatus);
                    return ServerLicenseStatus.InvalidLicense;
                }

                // LicenseExpirationDate is read with .Value there, so the success path depends on
                // the server having sent an expiry date.
                if (!CheckLicenseStatus(license))
                    return ServerLicenseStatus.LicenseExpired;

                return ServerLicenseStatus.ValidLicense;
            }
        }

        /// <summary>
        /// Checks the expiration date of the license; warns when it is about to expire.
        /// </summary>
        /// <returns>false if the license is missing or expired.</returns>
        private bool CheckLicenseStatus(License license)
        {
            string mess;
            if (license == null)
            {
                mess = String.Format(Constants.LIC_FATAL_LICENSE_FAIL_STR, "Local license is invalid");
                SendMailAsync(mess);
                WriteToEventLog.Write(mess, System.Diagnostics.EventLogEntryType.Error, Constants.LIC_FATAL_LICENSE_FAIL_EID);
                return false;
            }

            var now = DateTime.Now;
            // Expiry counts from the start of the expiration day. A license that expires on the
            // 10th is refused on the 10th itself.
            if (now.Date >= license.LicenseExpirationDate.Value.Date)
            {
                mess = String.Format(Constants.LIC_EXPIRED_STR, license.LicenseExpirationDate.Value.ToShortDateString());
                SendMailAsync(mess);
                WriteToEventLog.Write(mess, System.Diagnostics.EventLogEntryType.Warning, Constants.LIC_EXPIRED_EID);
                Thread.Sleep(2000);
                return false;
            }

            // The warning fires while fewer than the configured days remain. With a 14-day
            // threshold and expiry on the 30th, it is mailed daily from the 17th.
            if (license.LicenseExpirationDate.Value.Date - now.Date < Constants.LIC_START_SENDING_WARNINGS_BEFORE_LICENSE_EXPIRATION)
            {
                mess = String.Format(Constants.LIC_WILL_EXPIRE_STR, license.LicenseExpirationDate.Value.ToShortDateString());
                wLog2.Log(mess, wLogKind.Error);
                SendMailAsync(mess);
                WriteToEventLog.Write(mess, System.Diagnostics.EventLogEntryType.Warning, Constants.LIC_WILL_EXPIRE_EID);
            }
            return true;
        }

        /// <summary>
        /// License last known check is now failed.
        /// Server can't always be up; there's a grace period after which the service will be stopped.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="license"></param>
        /// <param name="lastStatus"></param>
        private void FailedServerRead(ObvilinLocalDBContext db, License license, string lastStatus)
        {
            if (license == null)
            {
                return;
            }

            wLog2.LogIfSection("license", String.Format("FailedServerRead; license is as follows"), 5);
            LogEntireLicenseObject(license);

            // Only the first failure is stored. Later failures keep the first timestamp, so the
            // grace period counts from the start of the outage.
            if (license.LastFailedCheck == null) // no last failed check
            {
                license.LastFailedCheck = DateTime.UtcNow;
                license.LastStatus = lastStatus;
                // The expiry is moved to the end of the grace period only for a license that was
                // established before, shown by a non-null LicensedTo.
                if (license.LicensedTo != null)   // we've established a license in the past, and will now try the grace period thing. Last check is set at endreadserver.
                {
                    license.LicenseExpirationDate = license.LastFailedCheck.Value.Add(Constants.LIC_ADD_GRACE_TIME_TO_FIRST_FAIL_UNTIL_SERVICE_STOP);
                }
                license.Check = license.CalculateLatestVersionHash();
                db.SaveChanges();

                wLog2.LogIfSection("license", String.Format("FailedServerRead; saved changes to license as follows"), 5);
                LogEntireLicenseObject(license);
            }
        }

        private static string LogForLicense(License license)
        {
            return String.Join(", ", new[]
                {
                    license.LicenseID.ToString(),
                    TimeHelper.FormatDT(license.LicenseExpirationDate),
                    TimeHelper.FormatDT(license.NextLicenseChangeDate),
                    TimeHelper.FormatDT(license.LastCheck), 
                    TimeHelper.FormatDT(license.LastFailedCheck),
                    license.AllowedLicenses.ToString(),
                    license.UsedLicenses.ToString(),
                    license.LicenseNumber.ToString(),
                    license.LastStatus,
                    license.CurrentVersion
                });
        }

        private void LogEntireLicenseObject(License lic)
        {
            // When the "license" log section is off, this method does nothing at all.
            if (!wLog2.SpecialLogSectionIsEnabled("license")) return;

            if (lic == null)
            {
                const int INFO = 5;
                wLog2.LogIfSection("license", "License <null>", INFO);
            }
            else
            {
                License.HashGeneration generation;

                generation = lic.GetUsedHashGeneration();
                const int INFO = 5;
                string hash;
                // Older-generation records are printed with the general time formatter, while
                // newer ones use UTC and date-only formats, in line with how each generation
                // hashes its fields.
                if (generation == License.HashGeneration.Version0)
                {
                    wLog2.LogIfSection("license", ("License <LicenseID=" + lic.LicenseID + ", LicenseExpirationDate=" + TimeHelper.FormatDT(lic.LicenseExpirationDate) + ", LastCheck=" + TimeHelper.FormatDT(lic.LastCheck) +
                        ", Check=" + (lic.Check == null ? "<null>" : lic.Check) + ", LastFailedCheck=" + TimeHelper.FormatDT(lic.LastFailedCheck) + ", LicenseNumber=" +
                        (lic.LicenseNumber == null ? "<null>" : lic.LicenseNumber.ToString()) +
                        ", LastStatus=" + lic.LastStatus + ", UsedLicenses=" + lic.UsedLicenses + ", AllowedLicenses=" + lic.AllowedLicenses + ", LicensedTo=" + lic.LicensedTo + ", CurrentVersion=" + lic.CurrentVersion + ", NextLicenseChangeDate=" + TimeHelper.FormatDT(lic.NextLicenseChangeDate) 
                        + ", ResellerCode=" + lic.ResellerCode + ", ResellerName=" + lic.ResellerName + ", ResellerLicenseLink=" + lic.ResellerLicenseLink
                       + ">"), INFO);
                    hash = lic.CalculateHashVersion0();
                }
                else
                {
                    wLog2.LogIfSection("license", "License <LicenseID=" + lic.LicenseID + ", LicenseExpirationDate=" + LicenseTimeHelper.FormatDTAsDateOnly(lic.LicenseExpirationDate) + ", LastCheck=" + LicenseTimeHelper.FormatDTAsUTC(lic.LastCheck) +
                        ", Check=" + (lic.Check == null ? "<null>" : lic.Check) + ", LastFailedCheck=" + LicenseTimeHelper.FormatDTAsUTC(lic.LastFailedCheck) + ", LicenseNumber=" +
                        (lic.LicenseNumber == null ? "<null>" : lic.LicenseNumber.ToString()) +
                        ", LastStatus=" + lic.LastStatus + ", UsedLicenses=" + lic.UsedLicenses + ", AllowedLicenses=" + lic.AllowedLicenses + ", LicensedTo=" + lic.LicensedTo + ", CurrentVersion=" + lic.CurrentVersion + ", NextLicenseChangeDate=" + LicenseTimeHelper.FormatDTAsDateOnly(lic.NextLicenseChangeDate)
                        + ", ResellerCode=" + lic.ResellerCode + ", ResellerName=" + lic.ResellerName + ", ResellerLicenseLink=" + lic.ResellerLicenseLink
                       + ">", INFO);
                    hash = lic.CalculateHashVersion1();
                }
            }
        }


        /// <summary>
        /// This used to be called VerifyLicenseAndAddHosts from the UI exclusively. 
        /// It's been used for local verification too.
        /// </summary>
        /// <returns></returns>
        internal Tuple<LocalLicenseStatus, License> CheckLocalLicense(ObvilinLocalDBContext db)
        {
            int count = 0;
            // Tracked License entities are reloaded so that changes written by another process to
            // the same database are seen, not stale cached values.
            foreach (var entity in db.ChangeTracker.Entries<License>()) // reload local states in case database has been updated by client other than this
            {
                entity.Reload();
                count++;
            }
            const int INFO = 5;
            wLog2.LogIfSection("license", String.Format("CheckLocalLicense; reloaded the state of {0} license entities", count), INFO);

            var licArr = db.Licenses.ToArray();
            // Zero licenses and more than one are both treated as no license, and the cached
            // license number is cleared.
            if (licArr.Length != 1)
            {
                _universe.LastKnownLicenseNumber = null;
                return Tuple.Create(LocalLicenseStatus.NoLicenseFound, (License)null);
            }

            var lic = licArr.First();
            wLog2.LogIfSection("license", "CheckLocalLicense; single license is as follows", INFO);
            LogEntireLicenseObject(lic);

            // Migration has to come before IsConsistent, so that an older-generation record is
            // checked against the newer hash rules after its fields are converted.
            if (lic.IsOfOlderGeneration())
            {
                ManuallyMigrateLocalFieldsToNewerGeneration(lic);
            }

            if (lic.IsConsistent())
            {
                wLog2.LogIfSection("license", "CheckLocalLicense; license is consistent", INFO);
                _universe.LastKnownLicenseNumber = lic.LicenseNumber;
                return Tuple.Create(LocalLicenseStatus.LicenseFoundAndOK, lic);
            }
            wLog2.LogIfSection("license", "CheckLocalLicense; license is invalid/corrupted", INFO);
            // The corruption status is saved, but Check is not worked out again, so the record
            // stays inconsistent until the server rewrites it.
            lic.LastStatus = "License information invalid (corrupted?)";
            db.SaveChanges();
            _universe.LastKnownLicenseNumber = lic.LicenseNumber;
            return Tuple.Create(LocalLicenseStatus.LicenseFoundButInvalid, lic);
        }

        /// <summary>
        /// Goes to great length to detect older hash generations and migrate them as
        /// soon as possible to the newer generation, and then goes one step further:
        /// Tries to contact the server if it succeeded with a generation state the 
        /// client understands in order to ask the server to migrate itself to the same
        /// generation, so that we don't risk ending up in a "two old clients" situation
        /// where they, mistakenly, won't talk to each other correctly.
        /// </summary>
        internal void MigrateLocalLicenseToNewestHashGenerationIfNecessary(ObvilinLocalDBContext db)
        {
            int count = 0;
            foreach (var entity in db.ChangeTracker.Entries<License>()) // reload local states in case database has been updated by client other than this
            {
                entity.Reload();
                count++;
            }
            const int INFO = 5;
            wLog2.LogIfSection("license", String.Format("MigrateToNewestHashGenerationIfNecessary; reloaded the state of {0} license entities", count), INFO);

            var licArr = db.Licenses.ToArray();
            if (licArr.Length != 1)
            {
                return;
            }

            var lic = licArr.First();
            wLog2.LogIfSection("license", "MigrateToNewestHashGenerationIfNecessary; single license is as follows", INFO);
            LogEntireLicenseObject(lic);

            if (lic.IsOfOlderGeneration())
            {
                wLog2.LogIfSection("license", "MigrateToNewestHashGenerationIfNecessary; hash needs to be upgraded", INFO);
                ManuallyMigrateLocalFieldsToNewerGeneration(lic);
                wLog2.LogIfSection("license", "MigrateToNewestHashGenerationIfNecessary; migrated local fields", INFO);

                // The local fields change only in memory; the server round trip with insistent
                // retries is what recalculates Check and saves it.
                var insistent = true;
                var result = UpdateLicenseFromServer(db, lic, insistent: insistent);
                wLog2.LogIfSection("license", string.Format("MigrateToNewestHashGenerationIfNecessary; updated from server: {0}", result), INFO);
            }
        }

        private void ManuallyMigrateLocalFieldsToNewerGeneration(License license)
        {
            // Only generation-0 records store local times. Converting them to UTC once is what the
            // newer hash expects; doing it twice would shift the times again.
            if (license.GetUsedHashGeneration() == License.HashGeneration.Version0)
            {
                DateTime? orig; 
                if (license.LastCheck != null)
                {
                    orig = license.LastCheck;
                    license.LastCheck = license.LastCheck.Value.ToUniversalTime();
                    wLog2.LogIfSection("license", string.Format("ManuallyMigrateLocalFieldsToNewerGeneration; migrated LastCheck {0:yyyy-MM-dd HH:mm:ss} to UTC {1:yyyy-MM-dd HH:mm:ss}", orig.Value, license.LastCheck.Value), 5);
                }
                if (license.LastFailedCheck != null)
                {
                    orig = license.LastFailedCheck;
                    license.LastFailedCheck = license.LastFailedCheck.Value.ToUniversalTime();
                    wLog2.LogIfSection("license", string.Format("ManuallyMigrateLocalFieldsToNewerGeneration; migrated LastFailedCheck {0:yyyy-MM-dd HH:mm:ss} to UTC {1:yyyy-MM-dd HH:mm:ss}", orig.Value, license.LastFailedCheck.Value), 5);
                }
            }
        }
    }
}
