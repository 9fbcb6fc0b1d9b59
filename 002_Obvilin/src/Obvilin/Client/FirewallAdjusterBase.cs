/*
 * Keeps a firewall in step with the latest ban instructions by queuing each install as a
 * long-running job on a queue held in a static field, so every adjuster instance shares it. A
 * fingerprint passed with each call skips the job when it matches the last one that finished. Each
 * new call cancels the token handed to the previous job. Subclasses supply structure setup, the
 * actual rule replacement and support checks. The logger given to EstablishStructure is the one
 * later passed to every install.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;
using Obvilin.ProviderInterface.Annotations;

namespace Obvilin.Client
{
    internal abstract class FirewallAdjusterBase : IFirewallAdjuster, IEnsureSupport, IDisposable
    {
        protected FirewallAdjusterBase()
        {
        }
        /// <summary>
        /// Static, so one queue is shared by every adjuster instance rather than one per instance.
        /// </summary>
        static SerializedTaskQueue _serializedTaskQueue = new SerializedTaskQueue();

        /// <summary>
        /// Replaced on each new install call; only the newest source is kept, so DisposeInner can
        /// cancel just the latest job.
        /// </summary>
        CancellationTokenSource _currentSync = null;
        [NotNull]
        IProviderLog _verboseLogger = _noopLogger;
        /// <summary>
        /// Set only after an install finishes without throwing, so a failed install leaves the old
        /// value and a repeat call with the same fingerprint runs again.
        /// </summary>
        string _committedInstructionsFingerprint = null;

        public abstract void EstablishStructure(IEnumerable<FirewallOpening> localMachineFirewallOpenings);

        public void InstallRulesAndClearOldRules(BanInstruction[] banInstructions, string instructionsFingerprint)
        {
            // With "A" committed, a call with "A" returns here, while "B" cancels the previous
            // token and queues a new job.
            if (instructionsFingerprint == _committedInstructionsFingerprint)
            {
                wLog2.Log($"$$FW# instructions fingerprint is equal, no modification needed; {instructionsFingerprint}");
                return;
            }

            if (_currentSync != null)
                _currentSync.Cancel();
            _currentSync = new CancellationTokenSource();

            _serializedTaskQueue
                .RunLongRunning($"Installing rules into firewall {Name}", () => DoInstallRulesAndClearOldRules(banInstructions, instructionsFingerprint, _currentSync.Token))
                .ContinueWith(
                    t =>
                    {
                        // Marking every inner exception handled observes the fault, so a failed
                        // install is dropped without being rethrown.
                        var aggregated = t.Exception;
                        if (aggregated != null)
                            aggregated.Handle(e => true);
                    },
                    TaskContinuationOptions.OnlyOnFaulted);
        }
        protected virtual string Name => GetType().ToString();

        protected abstract void CoreInstallRulesAndClearOldRules(BanInstruction[] banInstructions, CancellationToken cancellationToken, IProviderLog verboseLog);



        static NoopLogger _noopLogger = new NoopLogger();



        public void EstablishStructure(IEnumerable<FirewallOpening> localMachineFirewallOpenings, IProviderLog logger)
        {
            // A null logger falls back to the no-op one, which keeps the NotNull field non-null
            // for later installs.
            _verboseLogger = logger ?? _noopLogger;
            EstablishStructure(localMachineFirewallOpenings);
        }

        void DoInstallRulesAndClearOldRules(BanInstruction[] banInstructions, string instructionsFingerprint, CancellationToken cancellationToken)
        {
            CoreInstallRulesAndClearOldRules(banInstructions, cancellationToken, _verboseLogger);
            wLog2.Log($"$##5 Ban instructions installed; UTC={DateTime.UtcNow} [{string.Join(";", banInstructions.Select(bi => bi.IPRange.ToString()))}]");
            // Set after the log line, and only when CoreInstallRulesAndClearOldRules returned
            // normally.
            _committedInstructionsFingerprint = instructionsFingerprint;
        }

        public abstract void Dispose();

        protected void DisposeInner()
        {
            if (_currentSync != null)
                _currentSync.Cancel();
        }

        public abstract SupportResult GetSupport();
        public abstract string                              SupportOrigin { get; }

        #region Helpers

        private class NoopLogger : IProviderLog
        {
            #region Implementation of IProviderLog

            public void Log(string log, bool important = false)
            {
            }

            #endregion
        }

        #endregion
    }
}
