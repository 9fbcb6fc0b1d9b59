using Obvilin.BlipData.Common;
using Obvilin.Service.Shared.BlipData;
using System.Collections.Generic;

namespace Obvilin.BlipData.ObvilinService.Hoster
{
    /// <summary>
    /// A dispatcher that dispateches the group tree structure of the <see cref="TextRoot"/> class
    ///  and specific properties within the class.
    /// </summary>
    class TextRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Callers can share the static VisitorDispatcher instance, since this dispatcher holds no
        /// state of its own.
        /// </summary>
        public TextRootVisitorDispatcher() { }


        /// <summary>
        /// Returns the singleton instance of this visitor dispatcher.
        /// </summary>
        public static TextRootVisitorDispatcher VisitorDispatcher { get; } = new TextRootVisitorDispatcher();


        /// <summary>
        /// Tries to find a sub group of the specified <paramref name="currentGroup"/> group, with the specified <paramref name="group"/> name.
        /// Returns <see langword="null"/> when no such group has been found.
        /// </summary>
        /// <param name="currentGroup">
        /// The group where <paramref name="group"/> may or may not be a sub group of.
        /// </param>
        /// <param name="group">
        /// The sub group to find.
        /// </param>
        public (IBlipDataGroup GroupMember, IBlipDataGroupVisitorDispatcher GroupDispatcher)?
            FindSubGroup(IBlipDataGroup currentGroup, string group)
        {
            // A text root has no sub groups, so lookup by name always yields null whatever the
            // group name or the type of currentGroup.
            return null;
        }


        /// <summary>
        /// Gets an enumerable of all sub groups that are found in the specified <paramref name="currentGroup"/> group.
        /// </summary>
        /// <param name="currentGroup">
        /// The group where to find it's sub groups of.
        /// </param>
        public IEnumerable<(IBlipDataGroup GroupMember, IBlipDataGroupVisitorDispatcher GroupDispatcher)>
            EnumerateSubGroups(IBlipDataGroup currentGroup)
        {
            // The cast result is unused; the enumeration is always empty, even for a TextRoot.
            var textRoot = currentGroup as TextRoot;
            yield break;
        }


        /// <summary>
        /// Visits all known properties of the specified <paramref name="currentGroup"/> group.
        /// </summary>
        /// <param name="currentGroup">
        /// The group where to visit all known properties of.
        /// </param>
        /// <param name="propertyVisitor">
        /// The visitor calls to call when a property has been found.
        /// </param>
        /// <param name="values">
        /// The values given with the model directly before the start.
        /// </param>
        public void
            VisitProperties(IBlipDataGroup currentGroup,
                            IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
                            IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            // Only TextRoot instances carry the translation strings, so the type test decides
            // whether anything is visited.
            var textRoot = currentGroup as TextRoot;
            // A group of any other type, or null, is ignored without error and no property is
            // visited.
            if(textRoot != null)
            {
                // The lens captures this textRoot instance: reads go through
                // TranslationStrings.Value and writes replace the whole collection through Update,
                // never single entries.
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup,
                                                                  textRoot,
                                                                  LensPropShapeKeyedCollection<TextRoot, TranslationString, long>.Create(textRoot,
                                                                                                                                         nameof(TextRoot.TranslationStrings),
                                                                                                                                         getCollection: () => textRoot.TranslationStrings.Value,
                                                                                                                                         setCollection: v => textRoot.TranslationStrings.Update(v)),
                                                                  values);
            }
        }


        /// <summary>
        /// Visits a specific property.
        /// </summary>
        /// <param name="currentGroup">
        /// The group where the specified property is located.
        /// </param>
        /// <param name="propertyName">
        /// The property to visit.
        /// </param>
        /// <param name="propertyVisitor">
        /// The visitor calls to call when the property has been found.
        /// </param>
        /// <param name="values">
        /// The values given with the model directly before the start.
        /// </param>
        public void VisitSpecificProperty(IBlipDataGroup currentGroup,
                                          string propertyName,
                                          IBlipDataGroupPropertyVisitorDispatcher propertyVisitor,
                                          IBlipDataGroupPropertyVisitorDispatcherModelValues? values)
        {
            // Both the group type and the property name must match before the visitor is called.
            var textRoot = currentGroup as TextRoot;
            if(textRoot != null && propertyName == nameof(TextRoot.TranslationStrings))
            {
                // Matching is exact and case-sensitive against the nameof string, so a renamed
                // property or a differently cased name falls through and no visitor call is made.
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup,
                                                            textRoot,
                                                            LensPropShapeKeyedCollection<TextRoot, TranslationString, long>.Create(textRoot,
                                                                                                                                    nameof(TextRoot.TranslationStrings),
                                                                                                                                    getCollection: () => textRoot.TranslationStrings.Value,
                                                                                                                                    setCollection: v => textRoot.TranslationStrings.Update(v)),
                                                            values);
                // Returns after the one known property; an unknown name or a non-TextRoot group
                // leaves the method without any visitor call.
                return;
            }
        }
    }


}
