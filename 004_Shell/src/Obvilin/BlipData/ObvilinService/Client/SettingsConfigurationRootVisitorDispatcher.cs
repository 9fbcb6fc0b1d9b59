/*
 * A shared, stateless dispatcher exposes the properties of a SettingsConfigurationRoot group to a
 * property visitor. Each property is handed over as a lens: a name plus getter and setter closures
 * over the group's wrapper values. For nested settings objects, the lens also carries that type's
 * dispatcher and a factory for a blank instance. VisitProperties hands over all ten properties in
 * a fixed order, while VisitSpecificProperty hands over only the one whose name matches. The root
 * reports no subgroups, so nested settings are reached only through these complex-property lenses,
 * and a group of any other type is ignored.
 */
using System.Collections.Generic;
using Obvilin.BlipData.Common;

namespace Obvilin.BlipData.ObvilinService.Client
{
    class SettingsConfigurationRootVisitorDispatcher : Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// The class has no fields, so this one instance can serve every caller and every group.
        /// </summary>
        public static SettingsConfigurationRootVisitorDispatcher VisitorDispatcher { get; } = new SettingsConfigurationRootVisitorDispatcher();
        /// <summary>
        /// Always returns null whatever name is asked for, because this group exposes nothing as a
        /// navigable subgroup.
        /// </summary>
        public (BlipDataGroup Group, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher VisitorDispatcher)? FindSubGroup(BlipDataGroup currentGroup, string group)
        {
            return null;
        }
        /// <summary>
        /// The visitor gets the group twice, once as the base type and once as the typed g, along
        /// with one lens per property. Each setter assigns straight to the wrapper's Value rather
        /// than going through a value holder.
        /// </summary>
        public void VisitProperties(BlipDataGroup currentGroup, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            // The type pattern does not match null or any other group type, so such input falls
            // through the switch and nothing is visited, without an error.
            switch (currentGroup)
            {
                case SettingsConfigurationRoot g:
                    // The lambdas capture g, not the current value, so the getter reads
                    // ResetOnSuccess at the moment the visitor calls it rather than when the lens
                    // was built.
                    propertyVisitor.VisitBoolProperty<SettingsConfigurationRoot>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropBool<SettingsConfigurationRoot>.Create(g, "ResetOnSuccess", () => g.ResetOnSuccess.Value, (v) => g.ResetOnSuccess.Value = v), values);
                    // Complex lenses take two extra arguments. The first is MaxMindSettings' own
                    // dispatcher, so the visitor can descend into the nested object's properties.
                    // The second is a factory that calls CreateBlankSlate whenever the visitor
                    // asks for a new instance.
                    propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, MaxMindSettings>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, MaxMindSettings>.Create(g, "MaxMindSettings", () => g.MaxMindSettings.Value, (v) => g.MaxMindSettings.Value = v, MaxMindSettingsVisitorDispatcher.VisitorDispatcher, () => MaxMindSettings.CreateBlankSlate()), values);
                    propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, DetectorSettings>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, DetectorSettings>.Create(g, "DetectorSettings", () => g.DetectorSettings.Value, (v) => g.DetectorSettings.Value = v, DetectorSettingsVisitorDispatcher.VisitorDispatcher, () => DetectorSettings.CreateBlankSlate()), values);
                    // BlockingProvider is exposed through a string lens.
                    propertyVisitor.VisitStringProperty<SettingsConfigurationRoot>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropString<SettingsConfigurationRoot>.Create(g, "BlockingProvider", () => g.BlockingProvider.Value, (v) => g.BlockingProvider.Value = v), values);
                    // GlobalBlockListDays goes through a long lens, so the visitor reads and
                    // writes it as a 64-bit integer.
                    propertyVisitor.VisitLongProperty<SettingsConfigurationRoot>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropLong<SettingsConfigurationRoot>.Create(g, "GlobalBlockListDays", () => g.GlobalBlockListDays.Value, (v) => g.GlobalBlockListDays.Value = v), values);
                    propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, SMTPSettings>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, SMTPSettings>.Create(g, "SMTPSettings", () => g.SMTPSettings.Value, (v) => g.SMTPSettings.Value = v, SMTPSettingsVisitorDispatcher.VisitorDispatcher, () => SMTPSettings.CreateBlankSlate()), values);
                    // The exposed name is the singular "ReportRecipient" while the type is
                    // ReportRecipients. The same spelling must be used in VisitSpecificProperty,
                    // or the two visiting paths would disagree on the name.
                    propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, ReportRecipients>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, ReportRecipients>.Create(g, "ReportRecipient", () => g.ReportRecipient.Value, (v) => g.ReportRecipient.Value = v, ReportRecipientsVisitorDispatcher.VisitorDispatcher, () => ReportRecipients.CreateBlankSlate()), values);
                    propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, DistributedBlockSettings>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, DistributedBlockSettings>.Create(g, "DistributedBlocks", () => g.DistributedBlocks.Value, (v) => g.DistributedBlocks.Value = v, DistributedBlockSettingsVisitorDispatcher.VisitorDispatcher, () => DistributedBlockSettings.CreateBlankSlate()), values);
                    propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, SharedBlockSettings>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, SharedBlockSettings>.Create(g, "SharedBlocks", () => g.SharedBlocks.Value, (v) => g.SharedBlocks.Value = v, SharedBlockSettingsVisitorDispatcher.VisitorDispatcher, () => SharedBlockSettings.CreateBlankSlate()), values);
                    // LocalNetwork is the last of the ten, so a visitor walking all properties
                    // sees it after the shared-block settings.
                    propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, LocalNetwork>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, LocalNetwork>.Create(g, "LocalNetwork", () => g.LocalNetwork.Value, (v) => g.LocalNetwork.Value = v, LocalNetworkVisitorDispatcher.VisitorDispatcher, () => LocalNetwork.CreateBlankSlate()), values);
                    break;
            }
        }
        /// <summary>
        /// As an iterator, this yields nothing when enumerated, matching FindSubGroup returning
        /// null for every name.
        /// </summary>
        public IEnumerable<(BlipDataGroup Group, Obvilin.Service.Shared.BlipData.IBlipDataGroupVisitorDispatcher VisitorDispatcher)> EnumerateSubGroups(BlipDataGroup currentGroup)
        {
            yield break;
        }
        /// <summary>
        /// This builds the same lenses as VisitProperties but for one property only. The ==
        /// comparison is ordinal and case-sensitive: for example, "SMTPSettings" fails the first
        /// five checks and visits only the SMTP lens, while "smtpsettings", an unknown name or null
        /// matches nothing and visits nothing.
        /// </summary>
        public void VisitSpecificProperty(BlipDataGroup currentGroup, string propertyName, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, Obvilin.Service.Shared.BlipData.IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            switch (currentGroup)
            {
                case SettingsConfigurationRoot g:
                    // Each matching branch ends with break to leave the switch, so at most one
                    // property is visited per call.
                    if (propertyName == "ResetOnSuccess")
                    {
                        propertyVisitor.VisitBoolProperty<SettingsConfigurationRoot>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropBool<SettingsConfigurationRoot>.Create(g, "ResetOnSuccess", () => g.ResetOnSuccess.Value, (v) => g.ResetOnSuccess.Value = v), values);
                        break;
                    }
                    if (propertyName == "MaxMindSettings")
                    {
                        propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, MaxMindSettings>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, MaxMindSettings>.Create(g, "MaxMindSettings", () => g.MaxMindSettings.Value, (v) => g.MaxMindSettings.Value = v, MaxMindSettingsVisitorDispatcher.VisitorDispatcher, () => MaxMindSettings.CreateBlankSlate()), values);
                        break;
                    }
                    if (propertyName == "DetectorSettings")
                    {
                        propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, DetectorSettings>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, DetectorSettings>.Create(g, "DetectorSettings", () => g.DetectorSettings.Value, (v) => g.DetectorSettings.Value = v, DetectorSettingsVisitorDispatcher.VisitorDispatcher, () => DetectorSettings.CreateBlankSlate()), values);
                        break;
                    }
                    if (propertyName == "BlockingProvider")
                    {
                        propertyVisitor.VisitStringProperty<SettingsConfigurationRoot>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropString<SettingsConfigurationRoot>.Create(g, "BlockingProvider", () => g.BlockingProvider.Value, (v) => g.BlockingProvider.Value = v), values);
                        break;
                    }
                    if (propertyName == "GlobalBlockListDays")
                    {
                        propertyVisitor.VisitLongProperty<SettingsConfigurationRoot>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropLong<SettingsConfigurationRoot>.Create(g, "GlobalBlockListDays", () => g.GlobalBlockListDays.Value, (v) => g.GlobalBlockListDays.Value = v), values);
                        break;
                    }
                    if (propertyName == "SMTPSettings")
                    {
                        propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, SMTPSettings>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, SMTPSettings>.Create(g, "SMTPSettings", () => g.SMTPSettings.Value, (v) => g.SMTPSettings.Value = v, SMTPSettingsVisitorDispatcher.VisitorDispatcher, () => SMTPSettings.CreateBlankSlate()), values);
                        break;
                    }
                    if (propertyName == "ReportRecipient")
                    {
                        propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, ReportRecipients>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, ReportRecipients>.Create(g, "ReportRecipient", () => g.ReportRecipient.Value, (v) => g.ReportRecipient.Value = v, ReportRecipientsVisitorDispatcher.VisitorDispatcher, () => ReportRecipients.CreateBlankSlate()), values);
                        break;
                    }
                    if (propertyName == "DistributedBlocks")
                    {
                        propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, DistributedBlockSettings>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, DistributedBlockSettings>.Create(g, "DistributedBlocks", () => g.DistributedBlocks.Value, (v) => g.DistributedBlocks.Value = v, DistributedBlockSettingsVisitorDispatcher.VisitorDispatcher, () => DistributedBlockSettings.CreateBlankSlate()), values);
                        break;
                    }
                    if (propertyName == "SharedBlocks")
                    {
                        propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, SharedBlockSettings>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, SharedBlockSettings>.Create(g, "SharedBlocks", () => g.SharedBlocks.Value, (v) => g.SharedBlocks.Value = v, SharedBlockSettingsVisitorDispatcher.VisitorDispatcher, () => SharedBlockSettings.CreateBlankSlate()), values);
                        break;
                    }
                    if (propertyName == "LocalNetwork")
                    {
                        propertyVisitor.VisitComplexProperty<SettingsConfigurationRoot, LocalNetwork>(currentGroup, g, Obvilin.Service.Shared.BlipData.LensPropComplex<SettingsConfigurationRoot, LocalNetwork>.Create(g, "LocalNetwork", () => g.LocalNetwork.Value, (v) => g.LocalNetwork.Value = v, LocalNetworkVisitorDispatcher.VisitorDispatcher, () => LocalNetwork.CreateBlankSlate()), values);
                        break;
                    }
                    // Reached when no name matched; the call ends silently with the visitor
                    // untouched.
                    break;
            }
        }
    }
}
