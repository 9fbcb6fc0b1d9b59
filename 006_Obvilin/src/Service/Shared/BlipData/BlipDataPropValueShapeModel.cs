/*
 * Carries one shape object, a type name plus its property models, for MessagePack, and dumps it as
 * "(<ShapeType> " followed by the dumped properties and a closing parenthesis.
 */
using MessagePack;
using Obvilin.Core.Common;
using System.Collections.Generic;
using System.Text;

namespace Obvilin.Service.Shared.BlipData
{
    [MessagePackObject]
    public class BlipDataPropValueShapeModel : BlipDataPropValueModel, ICustomDumpable
    {
        public BlipDataPropValueShapeModel(string shapeType, IReadOnlyList<BlipDataPropModel> properties)
        {
            ShapeType = shapeType;
            Properties = properties;
        }

        [Key(0)]
        public string ShapeType { get; }

        [Key( 1 )]
        public IReadOnlyList<BlipDataPropModel> Properties { get; }

        public void Dump( StringBuilder sb, ICustomDumpableContext context )
        {
            sb.Append( "(<" );
            sb.Append( ShapeType );
            sb.Append( "> " );
            // No key name is passed for the inner dump of the property list.
            context.DumpObject( Properties, null );
            sb.Append( ")" );
        }
    }
}
