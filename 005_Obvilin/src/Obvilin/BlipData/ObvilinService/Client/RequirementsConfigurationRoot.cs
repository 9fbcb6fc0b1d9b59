/*
 * Holds the client-side capability configuration: two keyed collections, of required and of
 * additional capabilities, each indexed by a String key. The IBlipDataGroup members are
 * implemented explicitly. They report two reload names and labels from StringTable and two
 * sub-group key types, with no sub-groups, and they create fresh empty instances on request.
 * Traversal goes through a shared dispatcher that reports no nested groups.
 */
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using System;
using System.Collections.Generic;
using Obvilin.BlipData.UserSessionState;
using Obvilin.Service.Shared.Extensions;
using Obvilin.BlipData.IPCDuplex;
using Obvilin.Service.Shared.BlipData.ExtensionServices;
using Obvilin.Service.Shared.BlipData.ExtensionServices.ClientHost;
using Obvilin.Service.Shared.Windows;
using Obvilin.BlipData.Descriptors;
using Obvilin.BlipData.Common.CorporateEnvironment;
using Obvilin.BlipData.Common.CorporateEnvironment.Messages;
using Obvilin.BlipData.Common.Cloud.Syncable;
using System.Collections.Immutable;
using System.Reactive.Subjects;
using Obvilin.BlipData.Common.Cloud;
using Obvilin.BlipData.Common.Metrics;
using System.Reactive.Linq;
using Obvilin.BlipData.Messages;
using Obvilin.Service.Shared.BlipData.ExtensionServices.ManualCloudLogin;
using Obvilin.Service.Shared.DirectoryWatching;
using Obvilin.BlipData.Common.TwinDiscovery;
using System.Runtime.CompilerServices;
using Obvilin.BlipData.Common.Cloud.Backoffice;
using Obvilin.BlipData.Descriptors.Sender;
using Newtonsoft.Json;
using Obvilin.Agent.Monitoring;
using Obvilin.Service.Shared.Helpers;
using Obvilin.BlipData.Package;

#nullable enable

namespace Obvilin.BlipData.ObvilinService.Client
{
    public class RequirementsConfigurationRoot : IBlipDataGroup, IBlipDataRoot
    {
        /// <summary>
        /// The owner and property strings come from nameof, so renaming the class or this property
        /// changes the identifiers passed to the collection.
        /// </summary>
        public BlipClientKeyedCollection<RequiredCapability, String> RequiredCapabilities
        {
            get;
        } = new BlipClientKeyedCollection<RequiredCapability, String>(nameof(RequirementsConfigurationRoot), nameof(RequiredCapabilities));

        /// <summary>
        /// Built the same way as RequiredCapabilities but holds a separate element type, so the two
        /// collections never share entries.
        /// </summary>
        public BlipClientKeyedCollection<AdditionalCapability, String> AdditionalCapabilities
        {
            get;
        } = new BlipClientKeyedCollection<AdditionalCapability, String>(nameof(RequirementsConfigurationRoot), nameof(AdditionalCapabilities));



        /// <summary>
        /// Names and labels yield the identical two StringTable entries in the same order, so
        /// position pairs a name with its label. Add or reorder entries in both methods together.
        /// </summary>
        IEnumerable<String> IBlipDataGroup.GetReloadNames()
        {
            yield return StringTable.GetPropertyName(-1584585304);
            yield return StringTable.GetPropertyName(-1584585331);
        }

        IEnumerable<String> IBlipDataGroup.GetReloadLabels()
        {
            yield return StringTable.GetPropertyName(-1584585304);
            yield return StringTable.GetPropertyName(-1584585331);
        }

        /// <summary>
        /// Array.Empty returns a shared empty array without allocating; this group has no nested
        /// groups.
        /// </summary>
        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetReloadSubGroups()
        {
            return Array.Empty<IBlipDataGroup>();
        }

        /// <summary>
        /// The two element types are listed in the same order as the collections are declared. The
        /// String key type is not listed.
        /// </summary>
        IEnumerable<Type> IBlipDataGroup.GetSubGroupKeyTypes()
        {
            yield return typeof(RequiredCapability);
            yield return typeof(AdditionalCapability);
        }

        /// <summary>
        /// The property initializers run per instance, so the result starts with two empty
        /// collections, and nothing is copied from this object.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateReloadGroup()
        {
            return new RequirementsConfigurationRoot();
        }

        bool IBlipDataGroup.IsReloadPlaceholder
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Every instance returns the same static dispatcher object.
        /// </summary>
        public IBlipDataGroupVisitorDispatcher VisitorDispatcher
        {
            get
            {
                return RequirementsConfigurationRootVisitorDispatcher.VisitorDispatcher;
            }
        }
    }
}
