/*
 * Defines a single-instance group that holds one collection of TranslationString items keyed by
 * long. That collection is reported as both its property and its collection item, and as its only
 * history type. It has no nested groups, and visitors are handed to the shared TextRoot
 * dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
#pragma warning disable 649
#pragma warning disable 660,661
    public class TextRoot : IBlipDataGroup
    {
        public BlipHostedKeyedCollection<TranslationString, long> TranslationStrings { get; }

        IEnumerable<string> IBlipDataGroup.PropertyNames { get { yield return nameof(TranslationStrings); } }
        IEnumerable<string> IBlipDataGroup.CollectionItemNames { get { yield return nameof(TranslationStrings); } }
        IEnumerable<IBlipDataGroup> IBlipDataGroup.ContainedGroups { get { return Array.Empty<IBlipDataGroup>(); } }
        IEnumerable<Type> IBlipDataGroup.ContainedHistoryTypes { get { yield return typeof(TranslationString); } }
        /// <summary>
        /// Returns a new TextRoot rather than this instance, so the returned host is a separate
        /// object.
        /// </summary>
        IBlipDataGroup IBlipDataGroup.CreateHost() { return new TextRoot(); }
        bool IBlipDataGroup.IsMultiInstance { get { return false; } }

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher { get { return TextRootVisitorDispatcher.VisitorDispatcher; } }
    }
#pragma warning restore 649
#pragma warning restore 660,661
}
