/*
 * Stores ban instructions through a repository and tells listeners when they change. Writes pass
 * through a synchronized subject, so SetBanInstructions calls made at the same time are stored and
 * announced one after another. For each write, the repository insert runs first, then the optional
 * afterStore callback, then BanInstructionsChanged with the array that was submitted. Reads skip
 * the subject and query the repository directly.
 */
using System;
using System.ComponentModel.Composition;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon;
using System.Net;
using System.Reactive.Subjects;

namespace Obvilin.Client
{
    public class FirewallInstructions : IFirewallInstructions, IFirewallInstructionsWrite, IFirewallInstructionsRead
    {
        private readonly FirewallBanInstructionRepository _repository;
        /// <summary>
        /// Synchronize wraps the subject in a lock, so the subscription below never handles two
        /// submissions at once.
        /// </summary>
        private readonly ISubject<Tuple<BanInstruction[], Action>, Tuple<BanInstruction[], Action>> _instructionSubject = Subject.Synchronize(new Subject<Tuple<BanInstruction[], Action>>());
        public FirewallInstructions(FirewallBanInstructionRepository repository)
        {
            _repository = repository;
            // The subscription is made in the constructor, so every submission reaches the
            // repository; a plain Subject delivers OnNext on the thread that submits, so
            // SetBanInstructions returns only after the store and the notifications finish.
            _instructionSubject.Subscribe(t =>
            {
                var instructions = t.Item1;
                var afterStore = t.Item2;
                wLog2.Log("$##& Right before InsertCompactGenerationOfInstructions", 0);
                _repository.InsertCompactGenerationOfInstructions(instructions);
                wLog2.Log("$##& Right after InsertCompactGenerationOfInstructions", 0);
                if (afterStore != null)
                {
                    afterStore();
                }

                // Copying the delegate before the null check stops a listener that unsubscribes
                // between the check and the call from causing a null call.
                var handler = BanInstructionsChanged;
                if (handler != null)
                {
                    handler(instructions);
                }
            });
        }

        public void SetBanInstructions(BanInstruction[] instructions, Action afterStore = null)
        {
            _instructionSubject.OnNext(new Tuple<BanInstruction[], Action>(instructions, afterStore));
        }

        public BanInstruction[] BanInstructions
        {
            get
            {
                return _repository.GetLatestGenerationOfInstructions();
            }
        }

        public Tuple<BanInstruction, DateTime>[] BanInstructionsWithLastUpdate
        {
            get
            {
                return _repository.GetLatestGenerationOfInstructionsNewWithLastUpdate();
            }
        }

        public IPAddress[] ReportedAddresses
        {
            get
            {
                return _repository.GetReportableAddresses();
            }
        }

        public event BanInstructionHandler BanInstructionsChanged;

        /// <summary>
        /// Raises BanInstructionsChanged without a write, passing the repository's latest
        /// generation instead of a submitted array.
        /// </summary>
        public void TriggerChanged()
        {
            var handler = BanInstructionsChanged; 
            if (handler != null)
            {
                handler(BanInstructions);
            }
        }
    }
}
