/*
 * Turns the current values of a group's properties into a flat list of property models. Each Visit
 * method reads one value through its lens and renames the lens property to its vocabulary form via
 * _context. Unless a shape type cannot be found, it wraps the value in the matching value model
 * and appends it to _gatheredProps. For shape-valued properties, _context.Lookup first resolves a
 * type descriptor, and that descriptor's Snapshot converts each shape. Gather then returns
 * everything collected since the previous Gather and empties the list, so one instance can serve
 * successive gathers.
 */
namespace Obvilin.Service.Shared.BlipData
{
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System;

    internal class GatherPropertyDispatcher : IBlipDataGroupPropertyVisitorDispatcher
    {
        readonly BlipDataContext _context;

        /// <summary>
        /// Accumulates between Gather calls; the preset capacity is kept after each Clear.
        /// </summary>
        private readonly List<BlipDataPropModel> _gatheredProps = new List<BlipDataPropModel>(32);

        public GatherPropertyDispatcher(BlipDataContext context)
        {
            _context = context;
        }

        public IReadOnlyList<BlipDataPropModel> Gather()
        {
            // Copying before clearing keeps the returned array intact; with nothing gathered it is
            // empty.
            var ret = _gatheredProps.ToArray();
            _gatheredProps.Clear();
            return ret;
        }

        private void Remember(BlipDataPropModel prop)
        {
            _gatheredProps.Add(prop);
        }

        // Vocabularizing at this time (gathering at this time) is required, since it is a new emergent vocabulary... versus vocab that
        // was established once upon connection, which is somewhat static.
        private string ToVocabularized(string name)
        {
            return VocabularyConversion.ToVocabularyName(_context, name); 
        }

        public void VisitBoolProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBool<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();
            // Scalar values, including null, go into the model unchanged; no lookup is needed, so
            // scalars are always recorded.
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueBoolModel(value)));
        }

        public void VisitBytesProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropBytes<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueBytesModel(value)));
        }
        
        public void VisitDateTimeUTCProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropDateTimeUTC<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueDateTimeUTCModel(value)));
        }

        public void VisitGuidProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropGuid<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueGuidModel(value)));
        }

        public void VisitShapeKeyedCollectionProperty<TGroup, TShape, TKey>(BlipDataGroup currentGroup, TGroup group, ILensPropShapeKeyedCollection<TGroup, TShape, TKey> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s) where TShape : IShapeKeyed2<TShape, TKey>
        {
            var values = lens.GetCurrentValue();
            var type = _context.Lookup(typeof(TShape));

            // With no descriptor for TShape the whole property is silently left out of the
            // gathered list.
            if (type == null)
                return;

            BlipDataPropKeyedCollectionKeyType keyType;
            // Only Guid, string and long keys are supported; any other key type throws, even for
            // an empty collection, but only after a descriptor was found.
            if (typeof(TKey) == typeof(Guid))
                keyType = BlipDataPropKeyedCollectionKeyType.Guid;
            else if (typeof(TKey) == typeof(string))
                keyType = BlipDataPropKeyedCollectionKeyType.String;
            else if (typeof(TKey) == typeof(long))
                keyType = BlipDataPropKeyedCollectionKeyType.Long;
            else
                throw new ArgumentException("Unknown key type for keyed collection");

            var newDict = new Dictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>>();

            foreach (var kvp in values)
            {
                var key = kvp.Key;
                BlipDataPropValueModel keyValue;
                // The double cast through object is how a generic TKey is turned into the concrete
                // key type chosen above.
                if (typeof(TKey) == typeof(Guid))
                    keyValue = new BlipDataPropValueGuidModel((Guid)(object)key);
                else if (typeof(TKey) == typeof(string))
                    keyValue = new BlipDataPropValueStringModel((string)(object)key);
                else
                    keyValue = new BlipDataPropValueLongModel((long)(object)key);
                // Every value must derive from ShapeBase, or this cast throws
                // InvalidCastException.
                var shape = (ShapeBase)(object)kvp.Value;
                var snapshot = type.Snapshot(shape);
                // Each key maps to the shape's snapshot property list rather than to the snapshot
                // itself.
                newDict[keyValue] = snapshot.Properties;
            }

            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueShapeKeyedCollectionModel(type.ShapeName, keyType, newDict)));
        }

        public void VisitShapeCollectionProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShapeCollection<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var values = lens.GetCurrentValue();
            var type = _context.Lookup(typeof(TShape));

            if (type == null)
                return;

            // Item order follows the source list, and each item becomes its snapshot's property
            // list.
            var newList = new List<IReadOnlyList<BlipDataPropModel>>();

            foreach (var shape in values)
            {
                var castShape = (ShapeBase)(object)shape;
                var snapshot = type.Snapshot(castShape);
                newList.Add(snapshot.Properties);
            }

            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueShapeCollectionModel(type.ShapeName, newList)));
        }

        public void VisitShapeProperty<TGroup, TShape>(BlipDataGroup currentGroup, TGroup group, ILensPropShape<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();
            var type = _context.Lookup(typeof(TShape));

            if (type == null)
                return;

            // We only use this helper (the ctx) with cast shapes.
            var snapshot = type.Snapshot((ShapeBase)(object)value);
            // Unlike the collection visitors, the snapshot itself is used as the property's value.
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), snapshot));
        }

        public void VisitStringProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropString<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueStringModel(value)));
        }

        public void VisitLongProperty<TGroup>(BlipDataGroup currentGroup, TGroup group, ILensPropLong<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();
            Remember(new BlipDataPropModel(ToVocabularized(lens.PropName), new BlipDataPropValueLongModel(value)));
        }
    }
}
