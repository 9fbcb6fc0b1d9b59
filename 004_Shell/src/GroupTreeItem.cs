/*
 * Builds a tree row for a settings group by reflection. The constructor walks the property names
 * the group lists in EnumerateSubItems and adds a child row chosen by each property's type. Nested
 * groups recurse into another GroupTreeItem, ICurrentValue<T> wrappers become live rows chosen by
 * T, and BlipClientKeyedCollection<K,V> becomes a keyed collection row. CreateChild applies a
 * similar mapping to plain property values, building rows that hold a single value read once. The
 * row's key is the group's path name, and its value shows the child count.
 */
#pragma warning disable


#pragma warning disable
#nullable enable

using System;
using System.Collections.Immutable;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared.BlipData;
using Obvilin.Service.Shared;

internal sealed class GroupTreeItem : BlipElementAsTreeListViewItem
{
	private IHasGroupPath _group;

	private ObservableCollection<BlipElementAsTreeListViewItem> _kids = new ObservableCollection<BlipElementAsTreeListViewItem>();

	public GroupTreeItem(IHasGroupPath group)
	{
		_group = group;
		Type type = group.GetType();
		IsExpanded = true;
		// Rows follow the order of EnumerateSubItems. A property whose type matches none of the
		// branches below gets no row.
		foreach (string name in group.EnumerateSubItems())
		{
			// The name must match a public property on the group's runtime type, not on
			// IHasGroupPath.
			PropertyInfo property = type.GetProperty(name);
			if (typeof(IHasGroupPath).IsAssignableFrom(property.PropertyType))
			{
				// Recursion builds the whole subtree up front, one GroupTreeItem per nested group.
				IHasGroupPath childGroup = (IHasGroupPath)property.GetValue(group);
				_kids.Add(new GroupTreeItem(childGroup));
				continue;
			}
			// For ICurrentValue<T> properties, the wrapper itself is handed to the row, not its
			// current value.
			if (property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(ICurrentValue<>))
			{
				Type valueType = property.PropertyType.GetGenericArguments()[0];
				if (typeof(IBlipDataShape).IsAssignableFrom(valueType))
				{
					// The shape row gets the property name twice and a final true. CreateChild
					// builds the same node type without that flag and passes the shape value
					// instead of the wrapper.
					BlipElementAsTreeListViewItem item = (BlipElementAsTreeListViewItem)Activator.CreateInstance(typeof(ObjectPropertiesNode<>).MakeGenericType(valueType), property.Name, property.Name, property.GetValue(group), true);
					_kids.Add(item);
				}
				else if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(ImmutableList<>))
				{
					Type elementType = valueType.GetGenericArguments()[0];
					// For ImmutableList<E>, the node is typed by the element type E, not by the
					// list type.
					BlipElementAsTreeListViewItem item2 = (BlipElementAsTreeListViewItem)Activator.CreateInstance(typeof(ObservableTreeNode<>).MakeGenericType(elementType), property.Name, property.GetValue(group));
					_kids.Add(item2);
				}
				else if (valueType == typeof(bool?))
				{
					_kids.Add(new BoolStatusItem(property.Name, (ICurrentValue<bool?>)property.GetValue(group)));
				}
				else if (valueType == typeof(string))
				{
					_kids.Add(new StringItem(property.Name, (ICurrentValue<string>)property.GetValue(group)));
				}
				else if (valueType == typeof(DateTime?))
				{
					_kids.Add(new TimestampRow(property.Name, (ICurrentValue<DateTime?>)property.GetValue(group)));
				}
				else if (valueType == typeof(byte[]))
				{
					_kids.Add(new ByteArrayItem(property.Name, (ICurrentValue<byte[]>)property.GetValue(group)));
				}
				else if (valueType == typeof(Guid?))
				{
					_kids.Add(new NullableGuidProperty(property.Name, (ICurrentValue<Guid?>)property.GetValue(group)));
				}
			}
			else
			{
				if (!property.PropertyType.IsGenericType || !(property.PropertyType.GetGenericTypeDefinition() == typeof(BlipClientKeyedCollection<, >)))
				{
					continue;
				}
				Type propertyType = property.PropertyType;
				Type valueType2 = propertyType.GetGenericArguments()[1];
				Type keyType = propertyType.GetGenericArguments()[0];
				// Generic arguments are passed in the collection's own order, key then value.
				BlipElementAsTreeListViewItem item3 = (BlipElementAsTreeListViewItem)Activator.CreateInstance(typeof(BlipClientTreeItem<, >).MakeGenericType(keyType, valueType2), property.Name, property.GetValue(group));
				_kids.Add(item3);
			}
		}
	}

	/// <summary>
	/// Maps one property of owner to a row holding its value as read now, so later changes to owner
	/// are not reflected. Returns null for any unmatched type, so callers must skip nulls.
	/// </summary>
	internal static BlipElementAsTreeListViewItem? CreateChild(Type ownerType, PropertyInfo property, object owner)
	{
		Type propertyType = property.PropertyType;
		if (typeof(IBlipDataShape).IsAssignableFrom(propertyType))
		{
			Type type = typeof(ObjectPropertiesNode<>).MakeGenericType(propertyType);
			IBlipDataShape shapeInstance = (IBlipDataShape)property.GetValue(owner);
			return (BlipElementAsTreeListViewItem)Activator.CreateInstance(type, property.Name, property.Name, shapeInstance);
		}
		if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(ImmutableList<>))
		{
			Type elementType = propertyType.GetGenericArguments()[0];
			return (BlipElementAsTreeListViewItem)Activator.CreateInstance(typeof(ObservableTreeNode<>).MakeGenericType(elementType), property.Name, property.GetValue(owner));
		}
		if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(ImmutableDictionary<,>))
		{
			Type keyType = propertyType.GetGenericArguments()[0];
			Type valueType = propertyType.GetGenericArguments()[1];
			// DictionaryNode's type arguments are supplied value type first and key type second,
			// while its constructor receives the dictionary itself.
			return (BlipElementAsTreeListViewItem)Activator.CreateInstance(typeof(DictionaryNode<, >).MakeGenericType(valueType, keyType), property.Name, property.GetValue(owner));
		}
		if (propertyType == typeof(bool?))
		{
			bool? boolValue = (bool?)property.GetValue(owner);
			// Each value row takes its snapshot through an in parameter, passed by read-only
			// reference.
			return new TriStateSetting(property.Name, in boolValue);
		}
		if (propertyType == typeof(string))
		{
			string stringValue = (string)property.GetValue(owner);
			return new StringItem2(property.Name, in stringValue);
		}
		if (propertyType == typeof(DateTime?))
		{
			DateTime? dateValue = (DateTime?)property.GetValue(owner);
			return new NullableDateTimeItem(property.Name, in dateValue);
		}
		if (propertyType == typeof(long?))
		{
			long? longValue = (long?)property.GetValue(owner);
			return new NumericSettingItem(property.Name, in longValue);
		}
		if (propertyType == typeof(byte[]))
		{
			byte[] bytesValue = (byte[])property.GetValue(owner);
			return new BinaryPayloadItem(property.Name, in bytesValue);
		}
		if (propertyType == typeof(Guid?))
		{
			Guid? guidValue = (Guid?)property.GetValue(owner);
			return new GuidSetting(property.Name, in guidValue);
		}
		return null;
	}

	internal override IHasGroupPath? TryGetGroup()
	{
		return _group;
	}

	/// <summary>
	/// True when the constructor added at least one row.
	/// </summary>
	public override bool HasKids => _kids.Any();

	public override ObservableCollection<BlipElementAsTreeListViewItem> Kids => _kids;

	public override string Key => _group.GroupPath.Name;

	public override string? Value
	{
		get
		{
			// The count label is built by FormatCount from three table strings and the number of
			// rows.
			return CountExtensions.FormatCount(_kids.Count, StringTable.Lookup(-274385211), StringTable.Lookup(-274385162), StringTable.Lookup(-274385179));
		}
	}
}
