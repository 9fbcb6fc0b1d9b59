/*
 * Exposes an IPInfoStatusRoot model to the blip-data visitor framework; the model has two keyed
 * collections and no scalar values or sub-groups. VisitProperties passes both collections to the
 * property visitor, LatestIPObservations first and then PardonInfo. VisitSpecificProperty passes
 * only the collection whose name matches. Each collection is fetched from the model's value holder
 * by property name and wrapped in an incremental-update lens, which the visitor receives with the
 * group and the values object.
 */
namespace Obvilin.BlipData.ObvilinService.Client
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Obvilin.Protocol.Model;
    using Obvilin.Service.Shared;
    using Obvilin.Service.Shared.BlipData;
    using Obvilin.BlipData.Common;

    internal class IPInfoStatusRootVisitorDispatcher : IBlipDataGroupVisitorDispatcher
    {
        /// <summary>
        /// Shared instance; the class has no fields of its own.
        /// </summary>
        public static IPInfoStatusRootVisitorDispatcher VisitorDispatcher { get; } = new IPInfoStatusRootVisitorDispatcher();

        public (IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)? FindSubGroup(IHasGroupPath currentGroup, string group)
        {
            // No nested groups exist under this root, so every lookup by name gives null.
            return null;
        }

        public IEnumerable<(IHasGroupPath group, IBlipDataGroupVisitorDispatcher dispatcher)> EnumerateSubGroups(IHasGroupPath currentGroup)
        {
            var model = (currentGroup as IPInfoStatusRoot)!;

            // Enumerating the children yields an empty sequence.
            yield break;
        }

        public void VisitProperties(IHasGroupPath currentGroup, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var model = currentGroup as IPInfoStatusRoot;
            // Any group that is not an IPInfoStatusRoot is skipped without a visit.
            if (model == null)
            {
                return;
            }

            {
                // Unlike a scalar lens, this one is given the collection object itself, looked up
                // as LatestIPObservation items keyed by string, rather than a getter and setter
                // pair.
                var lens = LensPropShapeKeyedCollectionIncrementalUpdates<IPInfoStatusRoot, LatestIPObservation, string>.Create(model, nameof(IPInfoStatusRoot.LatestIPObservations),
                    ((IHasValueHolder)model).ValueHolder.GetKeyedCollection<LatestIPObservation, string>(nameof(IPInfoStatusRoot.LatestIPObservations)));
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, model, lens, values);
            }
            {
                // Same pattern for PardonInfo entries, also keyed by string; the property and its
                // item type share the name PardonInfo.
                var lens = LensPropShapeKeyedCollectionIncrementalUpdates<IPInfoStatusRoot, PardonInfo, string>.Create(model, nameof(IPInfoStatusRoot.PardonInfo),
                    ((IHasValueHolder)model).ValueHolder.GetKeyedCollection<PardonInfo, string>(nameof(IPInfoStatusRoot.PardonInfo)));
                propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, model, lens, values);
            }

            return;
        }

        public void VisitSpecificProperty(IHasGroupPath currentGroup, string propertyName, IBlipDataGroupPropertyVisitorDispatcher propertyVisitor, IBlipDataGroupPropertyVisitorDispatcherModelValues values)
        {
            var model = currentGroup as IPInfoStatusRoot;
            if (model == null)
            {
                return;
            }

            // Labels come from nameof, so renaming a property changes the case label and the
            // value-holder lookup key together. A name that matches no case leaves the visitor
            // uncalled.
            switch (propertyName)
            {
                case nameof(model.LatestIPObservations):
                    {
                        var lens = LensPropShapeKeyedCollectionIncrementalUpdates<IPInfoStatusRoot, LatestIPObservation, string>.Create(model, nameof(IPInfoStatusRoot.LatestIPObservations),
                            ((IHasValueHolder)model).ValueHolder.GetKeyedCollection<LatestIPObservation, string>(nameof(IPInfoStatusRoot.LatestIPObservations)));
                        propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, model, lens, values);
                    }

                    break;
                case nameof(model.PardonInfo):
                    {
                        var lens = LensPropShapeKeyedCollectionIncrementalUpdates<IPInfoStatusRoot, PardonInfo, string>.Create(model, nameof(IPInfoStatusRoot.PardonInfo),
                            ((IHasValueHolder)model).ValueHolder.GetKeyedCollection<PardonInfo, string>(nameof(IPInfoStatusRoot.PardonInfo)));
                        propertyVisitor.VisitShapeKeyedCollectionProperty(currentGroup, model, lens, values);
                    }

                    break;
            }

            return;
        }
    }
}
