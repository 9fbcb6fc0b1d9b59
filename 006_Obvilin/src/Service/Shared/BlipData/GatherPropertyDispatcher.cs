/*
 * Snapshots a group's current property values into BlipDataPropModel entries named in vocabulary
 * form. Each Visit method reads lens.GetCurrentValue, wraps the value in the matching value model
 * and appends it through Remember. The caller visits the properties, then calls Gather to take the
 * accumulated list; the values argument s is not read here. Shape, list and keyed properties are
 * converted through the shape type returned by BlipDataContext.Lookup and its Snapshot, and a
 * property whose shape type is not found is left out of the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.Service.Shared.BlipData
{
    /// <summary>
    /// Implements an IBlipDataGroupPropertyVisitorDispatcher that gathers property values and
    /// outputs a property model value structure based on them.
    /// </summary>
    internal class GatherPropertyDispatcher : IBlipDataGroupPropertyVisitorDispatcher
    {
        private readonly BlipDataContext _context;
        /// <summary>
        /// Entries accumulate in visit order until Gather takes and clears them.
        /// </summary>
        private readonly List<BlipDataPropModel> _gatheredProps = new List<BlipDataPropModel>(32);

        public GatherPropertyDispatcher(BlipDataContext context)
        {
            _context = context;
        }

        public IReadOnlyList<BlipDataPropModel> Gather()
        {
            // Copying and then clearing gives the caller an array that later visits do not touch,
            // and resets the dispatcher for the next batch; a second Gather with no visits in
            // between returns an empty array.
            var result = this._gatheredProps.ToArray();
            this._gatheredProps.Clear();
            return result;
        }

        private void Remember(BlipDataPropModel prop)
        {
            this._gatheredProps.Add(prop);
        }

        private string ToVocabularized(string name)
        {
            // Property names are stored in vocabulary form, which UpdatePropertyDispatcher's
            // FromVocabularized maps back.
            return VocabularyConversion.ToVocabularyName(this._context, name);
        }

        public void VisitBoolProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropBool<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();

            this.Remember(new BlipDataPropModel(this.ToVocabularized(lens.PropName), new BlipDataPropValueBoolModel(value)));
        }

        public void VisitBytesProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropBytes<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();

            this.Remember(new BlipDataPropModel(this.ToVocabularized(lens.PropName), new BlipDataPropValueBytesModel(value)));
        }

        public void VisitDateTimeUTCProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropDateTimeUTC<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();

            this.Remember(new BlipDataPropModel(this.ToVocabularized(lens.PropName), new BlipDataPropValueDateTimeUTCModel(value)));
        }

        public void VisitGuidProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropGuid<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();

            this.Remember(new BlipDataPropModel(this.ToVocabularized(lens.PropName), new BlipDataPropValueGuidModel(value)));
        }

        public void VisitShapeKeyedCollectionProperty<TGroup, TShape, TKey>(IHasGroupPath currentGroup, TGroup group, ILensPropShapeKeyedCollection<TGroup, TShape, TKey> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s) 
            where TShape : IBlipDataKeyShape<TShape, TKey>
        {
            var value = lens.GetCurrentValue();

            // Without a shape type the property is skipped entirely rather than recorded as empty.
            var shapeType = this._context.Lookup(typeof(TShape));
            if (shapeType == null)
                return;

            BlipDataPropKeyedCollectionKeyType keyType;
            // The key-type tag is stored with the model: Guid, string and long are accepted, and
            // any other TKey throws ArgumentException before any entry is built.
            if (typeof(TKey) == typeof(Guid))
                keyType = BlipDataPropKeyedCollectionKeyType.Guid;
            else if (typeof(TKey) == typeof(string))
                keyType = BlipDataPropKeyedCollectionKeyType.String;
            else if (typeof(TKey) == typeof(long))
                keyType = BlipDataPropKeyedCollectionKeyType.Long;
            else throw new ArgumentException("Key types other than string and Guid is not supported");

            var keyedCollectionModel = new Dictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>>();
            foreach (var kvp in value)
            {
                var k = kvp.Key;
                BlipDataPropValueModel keyPropModel;
                // The double cast through object converts the generic key to the concrete type
                // already matched by the checks above.
                if (typeof(TKey) == typeof(Guid))
                    keyPropModel = new BlipDataPropValueGuidModel((Guid)(object)k);
                else if (typeof(TKey) == typeof(string))
                    keyPropModel = new BlipDataPropValueStringModel((string)(object)k);
                else
                    keyPropModel = new BlipDataPropValueLongModel((long)(object)k);

                // Each value must implement IBlipDataShape, or the cast throws
                // InvalidCastException.
                var shape = (IBlipDataShape)kvp.Value;

                var shapeModel = shapeType.Snapshot(shape);
                // Only the snapshot's property list is kept for each key, while the shape name is
                // stored once on the collection model.
                keyedCollectionModel[keyPropModel] = shapeModel.Properties;
            }

            this.Remember(new BlipDataPropModel(this.ToVocabularized(lens.PropName), new BlipDataPropValueShapeKeyedCollectionModel(shapeType.ShapeName, keyType, keyedCollectionModel)));
        }

        public void VisitShapeCollectionProperty<TGroup, TShape>(IHasGroupPath currentGroup, TGroup group, ILensPropShapeCollection<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s) 
        {
            var value = lens.GetCurrentValue();

            var shapeType = this._context.Lookup(typeof(TShape));
            if (shapeType == null)
                return;

            // There is one property list per element, in the order the current list enumerates its
            // elements.
            var collectionModel = new List<IReadOnlyList<BlipDataPropModel>>();
            foreach (var avalue in value)
            {
                var avalueShape = (IBlipDataShape)avalue!;
                var avalueModel = shapeType.Snapshot(avalueShape);
                collectionModel.Add(avalueModel.Properties);
            }

            this.Remember(new BlipDataPropModel(this.ToVocabularized(lens.PropName), new BlipDataPropValueShapeCollectionModel(shapeType.ShapeName, collectionModel)));
        }

        public void VisitShapeProperty<TGroup, TShape>(IHasGroupPath currentGroup, TGroup group, ILensPropShape<TGroup, TShape> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s) 
        {
            var value = lens.GetCurrentValue();

            var shapeType = this._context.Lookup(typeof(TShape));
            if (shapeType == null)
                return;

            // The snapshot itself serves as the property value, so a single shape is stored as a
            // model rather than as a bare property list.
            var shapeModel = shapeType.Snapshot((IBlipDataShape)value!);

            this.Remember(new BlipDataPropModel(this.ToVocabularized(lens.PropName), shapeModel));
        }

        public void VisitStringProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropString<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();

            this.Remember(new BlipDataPropModel(this.ToVocabularized(lens.PropName), new BlipDataPropValueStringModel(value)));
        }

        public void VisitLongProperty<TGroup>(IHasGroupPath currentGroup, TGroup group, ILensPropLong<TGroup> lens, IBlipDataGroupPropertyVisitorDispatcherModelValues s)
        {
            var value = lens.GetCurrentValue();

            this.Remember(new BlipDataPropModel(this.ToVocabularized(lens.PropName), new BlipDataPropValueLongModel(value)));
        }
    }
}
