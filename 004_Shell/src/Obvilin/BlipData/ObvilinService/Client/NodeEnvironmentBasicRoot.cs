/*
 * Holds one node's environment data. It is a keyed collection of ConnectedTag items, indexed by
 * Guid, plus three nullable observable values. It lists the same four names as both its groups and
 * its properties. It declares ConnectedTag as its only child group type and has no optional
 * groups. It reports that it is not a root group. Visiting is delegated to the shared
 * NodeEnvironmentBasicRootVisitorDispatcher instance.
 */
using System;
using System.Collections.Generic;
using Obvilin.Service.Shared.BlipData;
using Obvilin.BlipData.Common;



namespace Obvilin.BlipData.ObvilinService.Client
{
    public class NodeEnvironmentBasicRoot 
        : BlipDataGroup, ICollectionProvider
    {
        /// <summary>
        /// Items are keyed by their Guid.
        /// </summary>
        public BlipClientKeyedCollection<ConnectedTag, Guid> ConnectedTags { get; }
        public ObservableValue<Guid?> LicenseGroupID { get; }


        public ObservableValue<string?> EffectiveAccountWideName { get; }

        public ObservableValue<bool?> DisableLoopbackConnectionWhenAccountAssociated { get; }


        /// <summary>
        /// Returns the same four names, in the same order, as GetAvailableProperties.
        /// </summary>
        IEnumerable<string> BlipDataGroup.GetAvailableGroups()
        {
            yield return "ConnectedTags";
            yield return "LicenseGroupID";
            yield return "EffectiveAccountWideName";
            yield return "DisableLoopbackConnectionWhenAccountAssociated";
        }


        IEnumerable<string>
        BlipDataGroup
        .GetAvailableProperties()
        {
            yield return "ConnectedTags";
            yield return "LicenseGroupID";
            yield return "EffectiveAccountWideName";
            yield return "DisableLoopbackConnectionWhenAccountAssociated";
        }


        IEnumerable<BlipDataGroup>
        BlipDataGroup
        ._GetOptionalGroups()
        {
            yield break;
        }


        IEnumerable<Type>
        BlipDataGroup
        ._GetAvailableGroupsTypes()
        {
            // ConnectedTag is the only group type declared, matching the items of ConnectedTags.
            yield return typeof(Obvilin.BlipData.Common.ConnectedTag);
        }


        BlipDataGroup
        BlipDataGroup
        ._CreateNewInstance()
        {
            // Returns a new, separate instance and copies nothing from this one.
            return new NodeEnvironmentBasicRoot();
        }

        bool
        BlipDataGroup
        ._IsRootGroup
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Every instance returns the same static dispatcher rather than creating its own.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => NodeEnvironmentBasicRootVisitorDispatcher.VisitorDispatcher;
    } // NodeEnvironmentBasicRoot
} // Obvilin.BlipData.ObvilinService.Client
