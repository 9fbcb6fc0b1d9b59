/*
 * Carries a list of shape objects, each a list of property models, for MessagePack, tagged with a
 * shape type name.
 */
using MessagePack;
using Obvilin.Core.Common;
using System.Collections.Generic;
using System.Text;

namespace Obvilin.Service.Shared.BlipData
{
    [MessagePackObject]
    public class BlipDataPropValueShapeCollectionModel : BlipDataPropValueModel, ICustomDumpable
    {
        public BlipDataPropValueShapeCollectionModel(string shapeType, IReadOnlyList<IReadOnlyList<BlipDataPropModel>> objects)
        {
            ShapeType = shapeType;
            Objects = objects;
        }

        [Key(0)]
        public string ShapeType { get; }

        [Key(1)]
        public IReadOnlyList<IReadOnlyList<BlipDataPropModel>> Objects { get; }

        public void Dump(StringBuilder sb, ICustomDumpableContext context)
        {
            sb.Append("<<");
            sb.Append(ShapeType);
            sb.Append("> ");
            // The output reads as <<ShapeType> objects>; for a type "Point" it opens with
            // "<<Point> ". No key name is passed for the inner dump.
            context.DumpObject(Objects, null);
            sb.Append(">");
        }
    }
}
