namespace Obvilin.BlipData.ObvilinService.Hoster
{
    using Obvilin.BlipData.Common;
    using Obvilin.Service.Shared;
    using Obvilin.Service.Shared.BlipData;
    using System.Collections.Generic;

    internal class TextRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// The dispatcher keeps no state, so every TextRoot group can share this one instance.
        /// </summary>
        public static TextRootVisitorDispatcher VisitorDispatcher { get; } = new TextRootVisitorDispatcher();

        /// <summary>
        /// If a sub group has the specified name, finds it and also supplies its visitor dispatcher.
        /// </summary>
        public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            // TextRoot has no sub groups here, so a lookup by any name returns null.
            return null;
        }

        /// <summary>
        /// Returns sub groups of the group along with their visitors dispatchers.
        /// </summary>
        public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            if (currentGroup is TextRoot casted)
            {
            }
            // The sequence is empty for every input, whether or not the group is a TextRoot.
            yield break;
        }

        /// <summary>
        /// Visits each property of the specified group that this visitor dispatcher knows about.
        /// </summary>
        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            // A group of any other type is ignored and nothing is visited.
            if (currentGroup is TextRoot casted)
            {
                // The getter reads TranslationStrings.Value each time it is called, and the setter
                // passes new values to Update. The collection is keyed by long.
                propertyVisitor.VisitShapeKeyedCollectionProperty<TextRoot, TranslationString, long>(
                    currentGroup,
                    casted,
                    LensPropShapeKeyedCollection<TextRoot, TranslationString, long>.Create(
                        casted,
                        "TranslationStrings",
                        () => casted.TranslationStrings.Value,
                        (v) => { casted.TranslationStrings.Update(v); }),
                    values);
            }
        }

        /// <summary>
        /// If the group has the specific property, visits it by using the property visitor.
        /// </summary>
        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            if (currentGroup is TextRoot casted)
            {
                // The == comparison is ordinal and case-sensitive. Any other name visits nothing.
                if (propertyName == "TranslationStrings")
                {
                    // This must build the same lens as VisitProperties, so a single-property visit
                    // matches a full one.
                    propertyVisitor.VisitShapeKeyedCollectionProperty<TextRoot, TranslationString, long>(
                        currentGroup,
                        casted,
                        LensPropShapeKeyedCollection<TextRoot, TranslationString, long>.Create(
                            casted,
                            "TranslationStrings",
                            () => casted.TranslationStrings.Value,
                            (v) => { casted.TranslationStrings.Update(v); }),
                        values);
                    return;
                }
            }
        }
    }
}
