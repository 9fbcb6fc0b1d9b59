/*
 * Carries a keyed collection of shape objects for MessagePack: a shape type name, a key-type tag,
 * and a map from value-model keys to property lists.
 */
using MessagePack;
using Obvilin.Core.Common;
using System.Collections.Generic;
using System.Text;

namespace Obvilin.Service.Shared.BlipData
{
    [MessagePackObject]
    public class BlipDataPropValueShapeKeyedCollectionModel : BlipDataPropValueModel, ICustomDumpable
    {
        public BlipDataPropValueShapeKeyedCollectionModel(
            string shapeType,
            BlipDataPropKeyedCollectionKeyType keyType,
            IReadOnlyDictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>> objects)
        {
            ShapeType = shapeType;
            KeyType = keyType;
            Objects = objects;
        }

        [Key( 0 )]
        public string ShapeType { get; }

        [Key( 1 )]
        public BlipDataPropKeyedCollectionKeyType KeyType { get; }

        [Key( 2 )]
        public IReadOnlyDictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>> Objects { get; }

        public void Dump( StringBuilder sb, ICustomDumpableContext context )
        {
            sb.Append( "<Keyed<" );
            sb.Append( ShapeType );
            sb.Append( "> " );
            // Only the values are dumped; neither the keys nor KeyType appear, so the text takes
            // the form <Keyed<ShapeType> values>.
            context.DumpObject( Objects.Values, null );
            sb.Append( ">" );
        }
    }
}
