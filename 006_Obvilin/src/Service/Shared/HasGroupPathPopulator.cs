using System;
using System.Linq;
using System.Reflection;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.Service.Shared
{
    /// <summary>
    /// Fills a freshly constructed group tree: each get-only group, value and collection member
    /// that is still unset gets its instance, every group gets a value holder and its path: the
    /// root's own (or Root), then the member names below it ("Root.Basic.Environment"), which is
    /// how the dispatchers find sub-groups and how host and client name a group alike.
    /// </summary>
    public static class HasGroupPathPopulator
    {
        private static readonly MethodInfo GetMutableValueMethod = typeof(ValueHolder).GetMethod(nameof(ValueHolder.GetMutableValue))!;
        private static readonly MethodInfo GetKeyedCollectionMethod = typeof(ValueHolder).GetMethod(nameof(ValueHolder.GetKeyedCollection))!;

        public static void Populate(this IHasGroupPath root)
        {
            Populate(root, null);
        }

        private static void Populate(IHasGroupPath group, GroupPath path)
        {
            var type = group.GetType();
            if (path != null || group.GroupPath == null)
            {
                path ??= GroupPath.Root;
                SetBackingField(group, typeof(IHasGroupPath).FullName + "." + nameof(IHasGroupPath.GroupPath), path);
            }

            ValueHolder valueHolder = null;
            if (group is IHasValueHolder hasValueHolder)
            {
                valueHolder = hasValueHolder.ValueHolder as ValueHolder;
                if (hasValueHolder.ValueHolder == null)
                {
                    valueHolder = new ValueHolder();
                    if (!SetBackingField(group, typeof(IHasValueHolder).FullName + "." + nameof(IHasValueHolder.ValueHolder), valueHolder))
                    {
                        SetBackingField(group, nameof(IHasValueHolder.ValueHolder), valueHolder);
                    }
                }
            }

            foreach (var name in group.EnumerateSubItems())
            {
                var prop = type.GetProperty(name);
                if (prop == null)
                {
                    continue;
                }
                var propType = prop.PropertyType;
                var value = prop.GetValue(group);
                if (value == null)
                {
                    value = CreateMember(propType, name, valueHolder);
                    if (value != null && !SetBackingField(group, name, value))
                    {
                        value = null;
                    }
                }
                if (value is IHasGroupPath subGroup)
                {
                    Populate(subGroup, new GroupPath(group.GroupPath.Path.Append(name).ToArray()));
                }
            }
        }

        private static object CreateMember(Type propType, string name, ValueHolder valueHolder)
        {
            if (typeof(IHasGroupPath).IsAssignableFrom(propType))
            {
                return Activator.CreateInstance(propType);
            }
            if (!propType.IsConstructedGenericType)
            {
                return null;
            }
            var definition = propType.GetGenericTypeDefinition();
            var arguments = propType.GenericTypeArguments;
            if (definition == typeof(BlipHostedValue<>))
            {
                var defaultValue = arguments[0].IsValueType ? Activator.CreateInstance(arguments[0]) : null;
                return Activator.CreateInstance(propType, defaultValue);
            }
            if (definition == typeof(BlipHostedKeyedCollection<,>))
            {
                return Activator.CreateInstance(propType);
            }
            if (valueHolder != null && definition == typeof(ICurrentValue<>))
            {
                return GetMutableValueMethod.MakeGenericMethod(arguments).Invoke(valueHolder, new object[] { name });
            }
            if (valueHolder != null && definition == typeof(BlipClientKeyedCollection<,>))
            {
                return GetKeyedCollectionMethod.MakeGenericMethod(arguments).Invoke(valueHolder, new object[] { name });
            }
            return null;
        }

        /// <summary>
        /// Sets the compiler's backing field of a get-only auto-property; false when the member is
        /// not such a property.
        /// </summary>
        private static bool SetBackingField(object target, string propertyName, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField("<" + propertyName + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return true;
                }
            }
            return false;
        }
    }
}
