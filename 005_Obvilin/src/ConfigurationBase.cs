using System;
using System.Reflection;

/// <summary>
/// A named group of tracked values. Each private Set* method of the derived class receives a new
/// value named "group.Name", holding the default of its type until it is set.
/// </summary>
internal abstract class ConfigurationBase
{
    private readonly string name;

    protected ConfigurationBase(string name)
    {
        this.name = name;
        foreach (var setter in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            var parameters = setter.GetParameters();
            if (!setter.Name.StartsWith("Set") || parameters.Length != 1)
            {
                continue;
            }
            var value = Create(parameters[0].ParameterType, new NamedEndpoint(name + "." + setter.Name.Substring(3), RouteOptions.None));
            if (value != null)
            {
                setter.Invoke(this, new[] { value });
            }
        }
    }

    public string GetName() => name;

    private static object Create(Type type, NamedEndpoint key)
    {
        if (type == typeof(StringValueProperty))
        {
            return new StringValueProperty(key, null);
        }
        if (type == typeof(LongValueProperty))
        {
            return new LongValueProperty(key, 0L);
        }
        if (type == typeof(BoolValueProperty))
        {
            return new BoolValueProperty(key, false);
        }
        if (type == typeof(DeferredValue<long>))
        {
            return new DeferredValue<long>(key, () => 0L);
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(EnumValueProperty<>))
        {
            var initial = Enum.ToObject(type.GetGenericArguments()[0], 0);
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { key, initial }, null);
        }
        return null;
    }
}
