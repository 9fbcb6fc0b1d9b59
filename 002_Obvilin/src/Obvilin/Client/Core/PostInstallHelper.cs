/*
 * Runs the post-install steps in order: it starts file logging, initializes the service, hooks
 * process-wide exception logging, then bootstraps or migrates the local database and waits for
 * that to finish. It then builds the Universe object graph and stores it in a static field that
 * the exception handlers and the local license check read. If the bootstrap found a license key,
 * the key is validated with the license server; otherwise the stored local license is checked. The
 * service is started only when one of these paths succeeds, and the log is flushed at the end in
 * every case that returns normally.
 */
using Obvilin.Client.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.ClientCommon.Core;

namespace Obvilin.Client.Core
{
  internal static class PostInstallHelper
  {
    #region Exception handling

    /// <summary>
    /// Null until RunActions builds the object graph; the handlers check it because they can fire
    /// before then.
    /// </summary>
    private static Universe _universe;

    /// <summary>
    /// Installed as the SerializedTaskQueue handler; it writes the same text to wLog2, to the
    /// service log when a universe exists, and to DeepLog.
    /// </summary>
    private static bool LogExceptionsHandler(string context, Exception exception)
    {
      Exception exceptionToLog = PickExceptionToLog(exception);

      ClientCommon.wLog2.Log($"Context: {context}; Exception: {exceptionToLog}", ClientCommon.LogLevel.Critical);

      if (_universe != null)
      {
        _universe.LogFromService($"Context: {context}; Exception: {exceptionToLog}");
      }

      Program.DeepLog($"Context: {context}; Exception: {exceptionToLog}");

      // Determines whether to restart the serialized task queue
      return false;
    }

    /// <summary>
    /// Unwraps aggregates recursively by taking the first inner exception, so an aggregate holding
    /// an aggregate around an IOException yields that IOException. An aggregate with no inner
    /// exceptions yields null.
    /// </summary>
    private static Exception PickExceptionToLog(Exception exc)
    {
      if (exc is AggregateException)
      {
        var innerExceptions = (exc as AggregateException).InnerExceptions;

        var exceptionToLog = innerExceptions.Select(innerException => PickExceptionToLog(innerException))
                                            .FirstOrDefault();

        return exceptionToLog;
      }

      return exc;
    }

    private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
    {
      // Marking the exception observed stops the task runtime from escalating it itself; this
      // handler logs it and rethrows below.
      unobservedTaskExceptionEventArgs.SetObserved();

      ClientCommon.wLog2.Log($"Task Exception: {unobservedTaskExceptionEventArgs.Exception}", ClientCommon.LogLevel.Critical);

      var exceptions = new List<Exception>();

      var aggregateException = unobservedTaskExceptionEventArgs.Exception;

      // Skips the per-exception loop when there is no aggregate or it has no inner exceptions.
      if (aggregateException != null && aggregateException.InnerExceptions != null &&
          aggregateException.InnerExceptions.Any())
      {
        exceptions.AddRange(aggregateException.InnerExceptions);
      }

      foreach (var exception in exceptions)
      {
        ClientCommon.wLog2.Log($"Exception: {exception}", ClientCommon.LogLevel.Critical);

        if (_universe != null)
        {
          _universe.LogFromService($"Exception: {exception}");
        }

        Program.DeepLog($"Exceptions: {exception}");
      }

      var fatalException = PickExceptionToLog(aggregateException);
      ClientCommon.wLog2.Log($"throwing {fatalException}", ClientCommon.LogLevel.Critical);
      Thread.Sleep(TimeSpan.FromSeconds(9)); // Give our servlogger hack a chance to send a test message before throwing
      throw fatalException;
    }

    /// <summary>
    /// Only logs and waits; an AppDomain UnhandledException handler cannot stop the process from
    /// terminating.
    /// </summary>
    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
    {
      Program.DeepLog($"Exceptions: {unhandledExceptionEventArgs.ExceptionObject}");

      ClientCommon.wLog2.Log($"Exceptions: {unhandledExceptionEventArgs.ExceptionObject}", ClientCommon.LogLevel.Critical);

      Thread.Sleep(TimeSpan.FromSeconds(9)); // Give our service breaker a chance to kick in
    }

    #endregion

    #region Postinstall

    public static void RunActions()
    {
      // ======== wLog2 startup ========
      var logPath = Utilities.GetFullPathToFileNextToProgram("log");
      const string logPrefix = "postinstall";
      ClientCommon.wLog2.StartwLog(CancellationToken.None, logPath, logPrefix);
      ClientCommon.wLog2.Threshold = 0;

      // ===============================


      ClientCommon.wLog2.Log("Run postinstall actions", 0);

      ClientCommon.wLog2.Log("Ensure Obvilin service is installed", 0);

      CurrentService.Init();

      ClientCommon.wLog2.Log("About to bootstrap/migrate database", 0);

      // Hooked before the database work, so failures during bootstrap tasks are logged too.
      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
      ClientCommon.Core.SerializedTaskQueue.LogExceptionsHandler = LogExceptionsHandler;
      TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

      // Each call to the factory creates a new database context, and the callers here dispose the
      // ones they open.
      var repositoryFactory = new RepositoryFactory(() => new LocalDatabase.ObvilinLocalDBContext());

      var bootstrapLocalDatabaseTask = LocalDatabase.Bootstrap.BootstrapLocalDatabase(repositoryFactory, str => { ClientCommon.wLog2.Log("Database migrate: " + str, 0); });

      // Blocks until migration finishes; if the task faulted, Wait throws an AggregateException
      // and the rest of RunActions does not run.
      bootstrapLocalDatabaseTask.Wait();

      ClientCommon.wLog2.Log("Bootstrap/migrate database done", 0);

      var bootstrappingResult = bootstrapLocalDatabaseTask.Result;

      var whitelistRepository = new WhitelistRepository(repositoryFactory);
      var pardonHandler = new PardonHandler();
      var firewallInstructions = new FirewallInstructions(new FirewallBanInstructionRepository(repositoryFactory));
      var mailer = new EventMailer();
      var serverCommunication = new ServerCommunication(Constants.SERVICE_URL);
      ArchiveDataRepository archiveDataRepository = new ArchiveDataRepository(repositoryFactory);
      // The same client event hub is passed for two separate constructor parameters.
      var universe = new Universe(whitelistRepository.Whitelist, pardonHandler, firewallInstructions, repositoryFactory, CurrentService.CurrentClientEventHub, CurrentService.CurrentClientEventHub, mailer, serverCommunication, archiveDataRepository);
      // The whitelist repository and pardon handler are inputs to Universe, so they get the
      // finished universe through setters after it is built.
      whitelistRepository.SetUniverse(universe);
      pardonHandler.SetUniverse(universe, CancellationToken.None);
      // From here on, the exception handlers and LocalLicenseFoundAndIsOK use this universe.
      _universe = universe;

      var settings = new Settings(universe.RepositoryFactory);
      settings.EnableLicenseLoggingIfEnabled();

      bool isLicenseReadyToGo = false;

      // A key found during bootstrap is activated with the server; with no key, only the license
      // already stored locally is checked.
      if (bootstrappingResult.FoundLicenseKey.HasValue)
      {
        ClientCommon.wLog2.Log($"License key found needing to be activated: {bootstrappingResult.FoundLicenseKey.Value}", 0);

        ServerLicenseStatus serverLicenseStatus;

        using (var db = _universe.RepositoryFactory())
        {
          var license = new ObvilinLicense(_universe);

          serverLicenseStatus = license.ValidateAccountLicenseKeyAndEstablishNewLicense(db, bootstrappingResult.FoundLicenseKey.Value);
        }

        // Only ValidLicense allows the service to start; the other known statuses log and leave it
        // stopped, and any other value throws.
        switch (serverLicenseStatus)
        {
          case ServerLicenseStatus.ValidLicense:
            {
              isLicenseReadyToGo = true;

              break;
            }

          case ServerLicenseStatus.NoContactWithServer:
            {
              ClientCommon.wLog2.Log("The Obvilin license server cannot be contacted.", ClientCommon.LogLevel.Error);
              break;
            }

          case ServerLicenseStatus.InvalidLicense:
            {
              ClientCommon.wLog2.Log("The account's license is currently invalid. This computer's trial/grace period under this account has expired.", ClientCommon.LogLevel.Error);
              break;
            }

          case ServerLicenseStatus.LicenseExpired:
            {
              ClientCommon.wLog2.Log("The account's license is currently expired. This computer's trial/grace period under this account has expired.", ClientCommon.LogLevel.Error);
              break;
            }

          default:
            throw new ArgumentOutOfRangeException();
        }
      }
      else
      {
        if (LocalLicenseFoundAndIsOK())
        {
          ClientCommon.wLog2.Log("License key found and is OK.", ClientCommon.LogLevel.Error);
          isLicenseReadyToGo = true;
        }
        else
        {
          ClientCommon.wLog2.Log("No license key found needing to be activated and no valid local license found; you will need to supply a .obvilinSettings file to complete setting Obvilin up.", ClientCommon.LogLevel.Error);
        }
      }

      if (isLicenseReadyToGo)
      {
        ClientCommon.wLog2.Log("Starting service...", 0);


        // Subscribes before StartService so that a running signal emitted during start-up is not
        // missed; the task completes at the first true value.
        var serviceStartedSuccessfullyTask = CurrentService.IsRunning
                                                           .FirstAsync(r => r)
                                                           .ToTask();

        // Start the service only after the node info has been routed. Otherwise, the service's ClientEventHub.Instance might not be set
        CurrentService.StartService();

        // Wait returns false after 45 seconds instead of throwing, so a slow start is only logged.
        var isServiceStartingOrRunning = serviceStartedSuccessfullyTask.Wait(TimeSpan.FromSeconds(45));

        if (isServiceStartingOrRunning)
        {
          ClientCommon.wLog2.Log("Service started successfully", 0);
        }
        else
        {
          ClientCommon.wLog2.Log("Service did not start/is still starting", 0);
        }
      }

      // Flushes buffered log lines before RunActions returns.
      ClientCommon.wLog2.FlushAsync().Wait();
    }

    /// <summary>
    /// Relies on _universe having been set by RunActions. It returns true only when the local
    /// status is LicenseFoundAndOK and the stored last status text differs from the name of
    /// NoValidLicense.
    /// </summary>
    private static bool LocalLicenseFoundAndIsOK()
    {
      var license = new ObvilinLicense(_universe);

      var licStatus = license.CheckLocalLicense(_universe.RepositoryFactory.Invoke());

      return licStatus.Item1 == LocalLicenseStatus.LicenseFoundAndOK && licStatus.Item2.LastStatus != Obvilin.Common.BackendTypes.LicenseStatus_v1.NoValidLicense.ToString();
    }

    #endregion
  }
}
