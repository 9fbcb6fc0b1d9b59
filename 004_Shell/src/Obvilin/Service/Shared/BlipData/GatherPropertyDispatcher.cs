/*
 * Walks a group's properties through visitor callbacks and turns each one into a BlipDataPropModel
 * whose name goes through the vocabulary conversion, collecting them in a list until Gather hands
 * them out. Scalar visits read the lens value and wrap it in the matching value model. Shape,
 * shape-collection and keyed-collection visits look up the shape type in the context and snapshot
 * each shape instance through it, skipping the property if the lookup returns null. The collected
 * list is state shared across visits, so a caller visits a group's properties and then calls
 * Gather once to take them.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData
{
    internal class GatherPropertyDispatcher : IBlipDataGroupPropertyVisitorDispatcher
    {
        private readonly BlipDataContext _context;

        /// <summary>
        /// Holds the properties remembered since the last Gather call; the capacity of 32 only
        /// presizes the list.
        /// </summary>
        private readonly List<BlipDataPropModel> _gatheredProps = new List<BlipDataPropModel>(32);

        public GatherPropertyDispatcher(BlipDataContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Copies the list to an array before clearing it, so the returned list is unaffected by
        /// later visits, and a second Gather with no visits in between returns an empty list.
        /// </summary>
        public IReadOnlyList<BlipDataPropModel> Gather()
        {
            var result = _gatheredProps.ToArray();
            _gatheredProps.Clear();
            return result;
        }

        private void Remember(BlipDataPropModel prop)
        {
            _gatheredProps.Add(prop);
        }

        private string ToVocabularized(string name)
        {
            return VocabularyConversion.ToVocabularyName(_context, name);
        }

        public void VisitBoolProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBool<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
        {
            var value = lens.GetCurrentValue();
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueBoolModel(value)));
        }

        public void VisitBytesProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBytes<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
        {
            var value = lens.GetCurrentValue();
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueBytesModel(value)));
        }

        public void VisitDateTimeUTCProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropDateTimeUTC<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
        {
            var value = lens.GetCurrentValue();
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueDateTimeUTCModel(value)));
        }

        public void VisitGuidProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropGuid<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
        {
            var value = lens.GetCurrentValue();
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueGuidModel(value)));
        }

        public void VisitShapeKeyedCollectionProperty<TGroup, TShape, TKey>(
            BlipDataGroup currentGroup, TGroup group,
            ILensPropShapeKeyedCollection<TGroup, TShape, TKey> lens,
            IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
            where TShape : IKeyedShape<TShape, TKey>
        {
            var dictionary = lens.GetCurrentValue();

            // Obtain the shape type, then visit properties of the shape type.
            BlipDataShapeType shapeType = _context.Lookup(typeof(TShape));
            // A null lookup result leaves this property out of the gathered list with no error.
            if (shapeType == null)
                return;

            // The key kind depends on TKey alone: Guid, string and long are accepted, and any
            // other type, int included, throws before any entry is converted.
            BlipDataPropKeyedCollectionKeyType keyType;
            if (typeof(TKey) == typeof(Guid))
            {
                keyType = BlipDataPropKeyedCollectionKeyType.Guid;
            }
            else if (typeof(TKey) == typeof(string))
            {
                keyType = BlipDataPropKeyedCollectionKeyType.String;
            }
            else if (typeof(TKey) == typeof(long))
            {
                keyType = BlipDataPropKeyedCollectionKeyType.Long;
            }
            else
            {
                throw new ArgumentException("Illegal key type for a keyed shape collection (only Guid, string, and integer primitives are allowed.");
            }

            var kvList = new Dictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>>();
            foreach (var kv in dictionary)
            {
                BlipDataPropValueModel blipKey;
                TKey dotNetKey = kv.Key;
                // The TKey test is repeated for each entry; because other types already threw
                // above, the final branch is reached only when TKey is long, so its unboxing cast
                // matches.
                if (typeof(TKey) == typeof(Guid))
                {
                    blipKey = new BlipDataPropValueGuidModel((Guid)(object)dotNetKey);
                }
                else if (typeof(TKey) == typeof(string))
                {
                    blipKey = new BlipDataPropValueStringModel((string)(object)dotNetKey);
                }
                else
                {
                    blipKey = new BlipDataPropValueLongModel((long)(object)dotNetKey);
                }

                // Each value is cast through object to BlipDataShapeInstance, so a TShape that is
                // not one throws InvalidCastException here; the snapshot's property list becomes
                // the entry for that key.
                var value = (BlipDataShapeInstance)(object)kv.Value;
                var snapshot = shapeType.Snapshot(value);
                kvList[blipKey] = snapshot.Properties;
            }

            // The model records the shape name and key kind alongside the entries, so keys can be
            // read back as the right type; an empty dictionary still yields a property with no
            // entries.
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName),
                new BlipDataPropValueShapeKeyedCollectionModel(shapeType.ShapeName, keyType, kvList)));
        }

        public void VisitShapeCollectionProperty<TGroup, TShape>(
            BlipDataGroup currentGroup, TGroup group,
            ILensPropShapeCollection<TGroup, TShape> lens,
            IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
        {
            var list = lens.GetCurrentValue();

            // Obtain the shape type, then visit properties of the shape type.
            BlipDataShapeType shapeType = _context.Lookup(typeof(TShape));
            if (shapeType == null)
                return;

            // Snapshots follow the order of the source list, one property list per element; an
            // empty list gives a collection property with no elements.
            var snapshotList = new List<IReadOnlyList<BlipDataPropModel>>();
            foreach (var value in list)
            {
                var unboxedValue = (BlipDataShapeInstance)(object)value;

                var snapshot = shapeType.Snapshot(unboxedValue);
                snapshotList.Add(snapshot.Properties);
            }

            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueShapeCollectionModel(shapeType.ShapeName, snapshotList)));
        }

        public void VisitShapeProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShape<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
        {
            var value = lens.GetCurrentValue();

            // Obtain the shape type, then visit properties of the shape type.
            BlipDataShapeType shapeType = _context.Lookup(typeof(TShape));
            if (shapeType == null)
                return;

            // Unlike the collection visits, the whole snapshot becomes the property value instead
            // of its Properties list.
            var snapshot = shapeType.Snapshot((BlipDataShapeInstance)(object)value);
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), snapshot));
        }

        public void VisitStringProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropString<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
        {
            var value = lens.GetCurrentValue();
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueStringModel(value)));
        }

        public void VisitLongProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropLong<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues? s)
        {
            var value = lens.GetCurrentValue();
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueLongModel(value)));
        }
    }
}
