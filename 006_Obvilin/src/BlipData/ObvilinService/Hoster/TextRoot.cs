/*
 * Defines a data group whose only content is a collection of translation strings keyed by long.
 * Its IHasGroupPath members are implemented explicitly and report one sub-item and property name,
 * no sub-groups, and TranslationString as its only related shape.
 */
using System;
using System.Collections.Immutable;
using Encoding = System.Text.Encoding;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    using Obvilin.Service.Shared;
    using Obvilin.Service.Shared.BlipData;
    using Obvilin.BlipData.Common;
    using System.Collections.Generic;

    public class TextRoot: IHasGroupPath
    {
        public BlipHostedKeyedCollection<TranslationString, long> TranslationStrings { get; }

        GroupPath IHasGroupPath.GroupPath { get; }

        IEnumerable<string> IHasGroupPath.EnumerateSubItems() { yield return "TranslationStrings"; }
        IEnumerable<string> IHasGroupPath.EnumerateProperties() { yield return "TranslationStrings"; }
        IEnumerable<IHasGroupPath> IHasGroupPath.EnumerateSubGroups() { return Array.Empty<IHasGroupPath>(); }
        IEnumerable<Type> IHasGroupPath.EnumerateRelatedShapes() { yield return typeof(TranslationString); }

        /// <summary>
        /// Returning false marks this group as not permitted during setup.
        /// </summary>
        bool IHasGroupPath.AllowedDuringSetup => false;

        /// <summary>
        /// Builds a fresh instance through the parameterless constructor instead of copying this
        /// one's contents.
        /// </summary>
        IHasGroupPath IHasGroupPath.CreateClean() { return new TextRoot(); }

        public IBlipDataGroupVisitorDispatcher VisitorDispatcher => TextRootVisitorDispatcher.VisitorDispatcher;
    }
}
