/*
 * Holds four hosted values describing a node's identity and answers IBlipDataGroup queries about
 * its property names, nested groups and defaults. It declares no nested groups or nested group
 * types. Its property visitor dispatcher is the shared instance from
 * NodeIdentityBasicRootVisitorDispatcher.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    public class NodeIdentityBasicRoot : IBlipDataGroup
    {
        public BlipHostedValue<Guid?> NodeID { get; }
        public BlipHostedValue<IdentityCertificates> IdentityCertificates { get; }
        public BlipHostedValue<Guid?> EnvironmentID { get; }
        public BlipHostedValue<string?> UpdateChannel { get; }

        /// <summary>
        /// Yields four property names, each looked up in StringTable by a numeric key. The
        /// adding-properties list below uses the same four keys in the same order.
        /// </summary>
        IEnumerable<string> IBlipDataGroup.GetModelDefinitionChanges ()
        {
            yield return StringTable.GetPropertyName(-1584585776);
            yield return StringTable.GetPropertyName(-1584584228);
            yield return StringTable.GetPropertyName(-1584585817);
            yield return StringTable.GetPropertyName(-1584585805);
        }

        IEnumerable<string> IBlipDataGroup.GetModelDefinitionChangesAddingProperties ()
        {
            yield return StringTable.GetPropertyName(-1584585776);
            yield return StringTable.GetPropertyName(-1584584228);
            yield return StringTable.GetPropertyName(-1584585817);
            yield return StringTable.GetPropertyName(-1584585805);
        }

        IEnumerable<IBlipDataGroup> IBlipDataGroup.GetNestedBlipDataGroups ()
        {
            // Returns an empty array instead of null, so callers can iterate without a null check.
            return Array.Empty<IBlipDataGroup>();
        }

        IEnumerable<Type> IBlipDataGroup.GetNestedBlipDataGroupTypes ()
        {
            return Array.Empty<Type>();
        }

        /// <summary>
        /// Each call creates a separate new instance, so defaults are never shared between callers.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.NewDefaultInstance()
        {
            return new NodeIdentityBasicRoot();
        }

        /// <summary>
        /// Answers true, so the item size section for this group carries a sequence number.
        /// </summary>
        bool IBlipDataGroup.IncludesSequenceNumberInItemSizeSection()
        {
            return true;
        }

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher { get { return NodeIdentityBasicRootVisitorDispatcher.VisitorDispatcher; } }
    }
}
