namespace Obvilin.ClientCommon.WPF
{
    using System;
    using Obvilin.Client;

    /// <summary>
    /// Abstracts away storage details, leaving us with a pure and simple "rule + metadata" model.
    /// </summary>
    public interface IRuleModel : IRuleMatchingModel, IDetectorBoundSetting
    {
        /// <summary>
        /// Identifies the rule apart from its Name, which can change.
        /// </summary>
        Guid RuleID { get; }
        RDataBag ExtraInformation { get; }
    }
}
