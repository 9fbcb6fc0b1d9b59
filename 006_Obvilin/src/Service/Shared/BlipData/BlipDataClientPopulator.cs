/*
 * Walks a nested group model and turns property value models into plain values. Visit recurses
 * depth-first into each subgroup the dispatcher can resolve by key and skips keys it cannot
 * resolve. After the subgroups, it checks the kind of each of the group's own properties. GetValue
 * returns primitive values directly and builds shape values through a type found in the context.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Obvilin.Service.Shared.BlipData
{
	internal static class BlipDataClientPopulator
	{
		/// <summary>
		/// Subgroups are visited before own properties, so an unsupported property kind deep in the
		/// tree throws before the parent's own properties are checked.
		/// </summary>
		public static void Visit(IHasGroupPath gr, IBlipDataGroupVisitorDispatcher dispatcher, BlipDataClient client, BlipDataGroupModel groupModel)
		{
			// Nested groups
			foreach (var subGroup in groupModel.SubGroups)
			{
				var nested = dispatcher.FindSubGroup(gr, subGroup.GroupKey);
				// A null result means the dispatcher has nothing for this key, so that subgroup
				// and everything under it are skipped without error.
				if (nested != null)
				{
					var (lens, d) = nested.Value;
					Visit(lens, d, client, subGroup);
				}
			}

			// Own properties
			foreach (var prop in groupModel.Properties)
			{
				var value = prop.Value;
				// Known property kinds are accepted without any action here; any other kind,
				// including keyed collection values, throws.
				switch (value)
				{
					case BlipDataPropValueBoolModel _:
						break;
					case BlipDataPropValueLongModel _:
						break;
					case BlipDataPropValueBytesModel _:
						break;
					case BlipDataPropValueDateTimeUTCModel _:
						break;
					case BlipDataPropValueGuidModel _:
						break;
					case BlipDataPropValueShapeCollectionModel _:
						break;
					case BlipDataPropValueShapeModel _:
						break;
					case BlipDataPropValueStringModel _:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}
	}

	public static class BlipDataValueMaterializer
	{
		public static object? GetValue(BlipDataPropValueModel value, BlipDataContext context)
		{
			switch (value)
			{
				case BlipDataPropValueBoolModel vb:
					return vb.Value;
				case BlipDataPropValueBytesModel vbs:
					return vbs.Value;
				case BlipDataPropValueDateTimeUTCModel vdu:
					return vdu.Value;
				case BlipDataPropValueGuidModel vg:
					return vg.Value;
				case BlipDataPropValueLongModel vl:
					return vl.Value;
				case BlipDataPropValueStringModel vs:
					return vs.Value;
				case BlipDataPropValueShapeKeyedCollectionModel vkc:
				{
					// Shape values need a type registered in the context. When the lookup fails,
					// the value becomes null instead of throwing, unlike an unknown model kind,
					// which reaches the default case.
					var type = context.Lookup(vkc.ShapeType);
					if (type == null)
					{
						return null;
					}

					return type.FormKeyedCollection(vkc);
				}
				case BlipDataPropValueShapeCollectionModel vc:
				{
					var type = context.Lookup(vc.ShapeType);
					if (type == null)
					{
						return null;
					}

					return type.FormCollection(vc);
				}
				case BlipDataPropValueShapeModel vh:
				{
					var type = context.Lookup(vh.ShapeType);
					if (type == null)
					{
						return null;
					}

					return type.FormShape(vh);
				}
				default:
				    throw new ArgumentOutOfRangeException();
			}
		}
	}
}
