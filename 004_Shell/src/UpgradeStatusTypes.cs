using System;
using System.Collections.Generic;
using System.Windows;
using MessagePack;
using Obvilin.Service.Shared;
using Obvilin.UpdateCommon;
using static Obvilin.UpdateCommon.UpdateSharedConstants;

/// <summary>
/// One step of the updater's command log, as the service reports it.
/// </summary>
[MessagePackObject]
public sealed class PerCommandUpdateStep
{
}

/// <summary>
/// The scope a metric batch was taken in, as the service reports it.
/// </summary>
[MessagePackObject]
public sealed class PresenceRealtimeMessage
{
}

/// <summary>
/// The latest upgrade response as the updater left it: its values by name, each MessagePack-encoded.
/// </summary>
public sealed class ArtificalLatestUpgradeResponse
{
    public ArtificalLatestUpgradeResponse(IReadOnlyDictionary<string, byte[]> attachedValues)
    {
        AttachedValues = attachedValues;
    }

    public IReadOnlyDictionary<string, byte[]> AttachedValues { get; }
}

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// Where one node's upgrade stands: running (with or without a known progress) or over, with
    /// its verdict. A failure code, a refusal of the target, or an emergency phase ends it in
    /// failure; the updater reaching Finished ends it in success.
    /// </summary>
    public sealed class ActualUpgradeStatusViewModel
    {
        private readonly UpgradeBaseStatus baseStatus;

        internal ActualUpgradeStatusViewModel(UpgradeBaseStatus baseStatus, FailureCode? failure, UpdateTargetStatus? refusal, UpdatePhase? emergencyPhase)
        {
            this.baseStatus = baseStatus;
            if (failure is { } code)
            {
                FinalVerdict = new Verdict(FinalVerdictValue.Failure, code.ToString());
            }
            else if (refusal is { } status)
            {
                FinalVerdict = new Verdict(FinalVerdictValue.Failure, status.ToString());
            }
            else if (emergencyPhase is { } phase)
            {
                FinalVerdict = new Verdict(FinalVerdictValue.Failure, phase.ToString());
            }

            ProgressIsIndeterminate = true;
        }

        public ActualUpgradeStatusViewModel(ConnectionConfig reconstructed, UpgradeBaseStatus baseStatus)
        {
            this.baseStatus = baseStatus;
            if (Enum.TryParse<UpdatePhase>(reconstructed.GetDescription(), out var phase) && phase == UpdatePhase.Finished)
            {
                FinalVerdict = new Verdict(FinalVerdictValue.Success, phase.ToString());
            }

            ProgressIsIndeterminate = true;
        }

        public ActualUpgradeStatusViewModel(BlipUpgradeDownloadProgressResponseMessageFromService progress, UpgradeBaseStatus baseStatus)
        {
            this.baseStatus = baseStatus;
            ProgressIsIndeterminate = progress.UnitProgress is null;
            ProgressValue = progress.UnitProgress ?? 0;
        }

        public Guid NodeID => baseStatus.NodeID;

        public Verdict? FinalVerdict { get; }

        public bool ProgressIsIndeterminate { get; }

        public double ProgressValue { get; }

        public Visibility ProgressVisibility => FinalVerdict is null ? Visibility.Visible : Visibility.Collapsed;

        public Outcome OutcomeMode => FinalVerdict?.FinalVerdict() == FinalVerdictValue.Success ? Outcome.Success
            : FinalVerdict is null ? Outcome.Running : Outcome.Failure;

        public string OutcomeText => FinalVerdict?.Message ?? string.Empty;

        public Visibility OutcomeVisibility => FinalVerdict is null ? Visibility.Collapsed : Visibility.Visible;

        public string OutcomeIcon => OutcomeMode == Outcome.Success ? "\u2714" : "\u2716";

        public Visibility OutcomeIconVisibility => OutcomeVisibility;

        public enum Outcome
        {
            Running,
            Success,
            Failure,
        }

        public enum FinalVerdictValue
        {
            Success,
            Failure,
        }

        public readonly struct Verdict
        {
            private readonly FinalVerdictValue value;

            public Verdict(FinalVerdictValue value, string message)
            {
                this.value = value;
                Message = message;
            }

            public string Message { get; }

            public FinalVerdictValue FinalVerdict() => value;
        }
    }
}
