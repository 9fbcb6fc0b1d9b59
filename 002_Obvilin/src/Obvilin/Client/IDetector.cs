using System;
using System.Net;
using System.Threading;

namespace Obvilin.Client {
    /// <summary> 
    /// Interface for all detecting components
    /// </summary>
    public interface IDetector {
        /// <summary> whenever an access attempt is recognised </summary>
        event EventHandler<DetectorActivityEventArgs> Activity;

        /// <summary> the constantly running procedure for the detector, with a cancellation token to cancel work </summary>
        void Run(Universe universe, CancellationToken cancellationToken);

        /// <summary> call to check if the way this detector analyses can be used on this environment </summary>
        bool CanRunInEnvironment();

        /// <summary> instructions for banning or removing bans previously given to this detector as the param - called when a ban is to be removes or a new one is about to be added </summary>
        void ReconsiderAfterExpiredBan(BanInstruction[] banInstructions);

        /// <summary> reconsider after addresses were pardoned </summary>
        void ReconsiderAfterPardons(IPAddress[] addresses);

        /// <summary> reconsider after the parameters were changed externally - e.g. thresholds, banning netmask, ... - only called if some parameters changed, however, not sure which ones </summary>
        void ReconsiderAfterChangedParameters();

        /// <summary> returns ban instructions this detector wants to apply </summary>
        BanInstruction[] GetInstructions();

        /// <summary> The detector's block condition provider name</summary>
        string BlockConditionProviderName { get; }

        /// <summary> The Format the Blockconditions of this Detector</summary>
        string AttemptFormatBlockCondition(BlockCondition blockCondition);
    } // end interface
} // end namespace
