/*
 * Write operations for a ban instruction: pardon it, or add it to the whitelist with a
 * description.
 */
namespace Obvilin.ClientCommon.Core
{
    using Obvilin.ProviderInterface;
    using Obvilin.ClientCommon.WPF.RadarModels;

    interface ILiveRulesDataMutation
    {
        void AddPardon(RBanInstruction banInstruction);
        void AddToWhitelist(RBanInstruction banInstruction, string description);
    }
}
