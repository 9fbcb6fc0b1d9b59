/*
 * Maps a chosen subset of the public read-write properties of Settings to and from XML by
 * reflection. The constructor keeps only the properties whose SettingsGroupAttribute grouping is
 * among the groupings passed in, and keys them by name. Populate and SaveToXml use only that map.
 * SaveToXml reads each chosen property from a new Settings built on the given RepositoryFactory
 * and writes one child element per property, and Populate walks such child elements and writes
 * parsed values back through the property setters. GetGroupDescriptions is static and looks at
 * every attributed property, not only the chosen ones.
 */
using System;
using Obvilin.ClientCommon;
using Obvilin.Client.Core;
using Obvilin.Client.Repository;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.ComponentModel;
using System.Reflection;

internal sealed class SettingsSerializer : IXmlRepositoryEntry
{
    /// <summary>
    /// Keyed by property name with the default ordinal, case-sensitive string comparison, so a
    /// setting element's name attribute must match the property name exactly.
    /// </summary>
    private readonly Dictionary<string, PropertyInfo> _exposedProperties;
    /// <summary>
    /// Duplicates in the constructor argument collapse here, and the set is only used for
    /// membership checks while the constructor filters properties.
    /// </summary>
    private HashSet<SettingsGrouping> _exposedGroupings;

    public SettingsSerializer(IEnumerable<SettingsGrouping> exposedGroupings)
    {
        _exposedGroupings = new HashSet<SettingsGrouping>(exposedGroupings);

        // A property needs both a getter and a setter, since SaveToXml reads each one and Populate
        // writes each one.
        var propertyInfos = typeof(Settings)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(prop => prop.CanRead && prop.CanWrite);
            
        // Attributes are looked up without inheritance, and only the first SettingsGroupAttribute
        // on a property decides its grouping; a property without one is never exposed.
        _exposedProperties = propertyInfos
            .Select(prop => new { prop, customAttr = prop.GetCustomAttributes(typeof(SettingsGroupAttribute), false).OfType<SettingsGroupAttribute>().FirstOrDefault() })
            .Where(a => a.customAttr != null && _exposedGroupings.Contains(a.customAttr.GetGrouping()))
            .Select(a => a.prop)
            .ToDictionary(a => a.Name);
    }
    
    /// <summary>
    /// Returns one tuple for each distinct grouping carried by at least one attributed read-write
    /// property of Settings, in the order GroupBy first meets each grouping. The description comes
    /// from the DescriptionAttribute on the matching enum field; without one, it is a resolved
    /// prefix followed by the enum member's name.
    /// </summary>
    public static Tuple<SettingsGrouping, string>[] GetGroupDescriptions()
    {
        // This code retrieves unique groupings and the associated description of them.
        var groupingType = typeof(SettingsGrouping);

        return typeof(Settings)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(prop => prop.CanRead && prop.CanWrite)
            .Select(prop => new { prop, customAttr = prop.GetCustomAttributes(typeof(SettingsGroupAttribute), false).OfType<SettingsGroupAttribute>().FirstOrDefault() })
            .Where(a => a.customAttr != null)
            .GroupBy(a => a.customAttr.GetGrouping(), a => a.prop)
            .Select(a => new { group = a, grouping = a.Key })
            .Select(a => new { groupInfo = a, descriptionAttr = groupingType.GetField(Enum.GetName(groupingType, a.grouping)).GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault() })
            .Select(a => new { withDescription = a, description = a.descriptionAttr == null ? StringResolver.GetString(2036245967) + a.groupInfo.grouping : a.descriptionAttr.Description })
            .Select(a => Tuple.Create(a.withDescription.groupInfo.grouping, a.description))
            .ToArray();
    }
    
    /// <summary>
    /// Reads each child element that has the resolved setting element name, finds the property
    /// named by its name attribute, and sets a value parsed from the attribute that SaveToXml
    /// writes for that property type. Elements that name no exposed property are skipped, and so
    /// are property types with no branch here.
    /// </summary>
    public void Populate(XElement settingsElement, RepositoryFactory repositoryFactory)
    {
        var setElements = settingsElement.Elements(StringResolver.GetString(2036246826));
        // Values are set on a new Settings built on the given RepositoryFactory, which is also how
        // SaveToXml gets the object it reads from.
        var settings = new Settings(repositoryFactory);

        foreach (var setElement in setElements)
        {
            string setName = setElement.Attribute(StringResolver.GetString(2036246840)).Value;
            var prop = _exposedProperties.ContainsKey(setName) ? _exposedProperties[setName] : null;
            if (prop == null)
                continue;

            // Returns null instead of throwing when the attribute is absent, so a missing value
            // reaches TryParse as null and fails there.
            Func<XElement, string, string> getAttribute = (z, ad) =>
            {
                var attr = z.Attribute(ad);

                if (attr == null)
                    return null;

                return attr.Value;
            };

            if (prop.PropertyType == typeof(string))
            {
                // A missing value attribute sets the property to null rather than leaving it
                // unchanged.
                string stringVal = getAttribute(setElement, StringResolver.GetString(2036246850));
                prop.SetValue(settings, stringVal, null);
            }
            else if (prop.PropertyType == typeof(int))
            {
                string intStr = getAttribute(setElement, StringResolver.GetString(2036246876));
                int intVal;
                // A missing or unparsable value skips the element, so the property keeps whatever
                // value it had before.
                if (!int.TryParse(intStr, out intVal))
                    continue;
                
                prop.SetValue(settings, intVal, null);
            }
            else if (prop.PropertyType.IsEnum)
            {
                // Enums share the integer attribute. For example, 3 is parsed, turned into the
                // invariant string "3", and Enum.Parse maps that to the member whose underlying
                // value is 3.
                string intStr = getAttribute(setElement, StringResolver.GetString(2036246876));
                int intVal;
                if (!int.TryParse(intStr, out intVal))
                    continue;

                // Turn the int back into an enum
                object enumValue = Enum.Parse(prop.PropertyType, intVal.ToString(System.Globalization.CultureInfo.InvariantCulture));
                prop.SetValue(settings, enumValue, null);
            }
            else if (prop.PropertyType == typeof(int?))
            {
                // Unlike the int branch, a missing or unparsable value sets null here, which is
                // how a null value that SaveToXml wrote as an omitted attribute reads back.
                int? intVal = null;
                var intAttr = setElement.Attribute(StringResolver.GetString(2036246876));

                if (intAttr != null)
                {
                    string intStr = intAttr.Value;
                    int val;
                    if (int.TryParse(intStr, out val))
                        intVal = val;
                }

                prop.SetValue(settings, intVal, null);
            }
            else if (prop.PropertyType == typeof(bool))
            {
                string boolStr = getAttribute(setElement, StringResolver.GetString(2036246893));
                bool boolVal;
                // bool.TryParse ignores case, so the lowercase "true" or "false" that XAttribute
                // writes in SaveToXml parses back.
                if (!bool.TryParse(boolStr, out boolVal))
                    continue;

                prop.SetValue(settings, boolVal, null);
            }
            else if (prop.PropertyType == typeof(bool?))
            {
                bool? boolVal = null;
                var boolAttr = setElement.Attribute(StringResolver.GetString(2036246893));

                if (boolAttr != null)
                {
                    string boolStr = boolAttr.Value;
                    bool val;
                    if (bool.TryParse(boolStr, out val))
                        boolVal = val;
                }

                prop.SetValue(settings, boolVal, null);
            }
            else if (prop.PropertyType == typeof(DateTime))
            {
                string dateStr = getAttribute(setElement, StringResolver.GetString(2036246909));
                DateTime dateVal;
                // Uses the same resolved format string and invariant culture as SaveToXml, so the
                // text must match that format exactly or the element is skipped.
                if (!DateTime.TryParseExact(dateStr, StringResolver.GetString(2036258816), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateVal))
                    continue;

                prop.SetValue(settings, dateVal, null);
            }
            else if (prop.PropertyType == typeof(DateTime?))
            {
                // A missing or mismatched date gives null here, which clears the property.
                DateTime? dateVal = null;
                var dateAttr = setElement.Attribute(StringResolver.GetString(2036246909));

                if (dateAttr != null)
                {
                    string dateStr = dateAttr.Value;
                    DateTime val;
                    if (DateTime.TryParseExact(dateStr, StringResolver.GetString(2036258816), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out val))
                        dateVal = val;
                }

                prop.SetValue(settings, dateVal, null);
            }
        }
    }

    /// <summary>
    /// Serialize the settings as an XElement.
    /// </summary>
    public XElement SaveToXml(RepositoryFactory repositoryFactory)
    {
        // The root element is named by GetDescription().
        var settingsElement = new XElement(GetDescription());
        var settings = new Settings(repositoryFactory);

        // Sorting by property name gives the same element order on every save, whatever order
        // reflection returned the properties in.
        foreach (var prop in _exposedProperties.Values.OrderBy(q => q.Name))
        {
            string propName = prop.Name;

            // Every exposed property gets an element carrying its name, even when no value
            // attribute is added below.
            var setElement = new XElement(StringResolver.GetString(2036246826), new XAttribute(StringResolver.GetString(2036246840), propName));

            if (prop.PropertyType == typeof(string))
            {
                string stringVal = prop.GetValue(settings, null) as string;
                
                // A null string gets no value attribute, and Populate reads that back as null.
                if (stringVal != null)
                    setElement.Add(new XAttribute(StringResolver.GetString(2036246850), stringVal));
            }
            else if (prop.PropertyType == typeof(int))
            {
                // XAttribute formats the boxed int by XML rules, so 42 becomes "42", which
                // int.TryParse in Populate reads back.
                setElement.Add(new XAttribute(StringResolver.GetString(2036246876), prop.GetValue(settings, null)));
            }
            else if (prop.PropertyType.IsEnum)
            {
                // Convert.ChangeType turns the enum into its integer value, and it is written
                // under the same attribute name as the int branch.
                setElement.Add(new XAttribute(StringResolver.GetString(2036246876), Convert.ChangeType(prop.GetValue(settings, null), typeof(int))));
            }
            else if (prop.PropertyType == typeof(int?))
            {
                var maybeIntVal = prop.GetValue(settings, null) as int?;
                
                if (maybeIntVal != null)
                    setElement.Add(new XAttribute(StringResolver.GetString(2036246876), maybeIntVal.Value));
            }
            else if (prop.PropertyType == typeof(bool))
            {
                // XAttribute writes the boxed bool as lowercase "true" or "false".
                setElement.Add(new XAttribute(StringResolver.GetString(2036246893), prop.GetValue(settings, null)));
            }
            else if (prop.PropertyType == typeof(bool?))
            {
                var maybeBoolVal = prop.GetValue(settings, null) as bool?;

                if (maybeBoolVal != null)
                    setElement.Add(new XAttribute(StringResolver.GetString(2036246893), maybeBoolVal.Value));
            }
            else if (prop.PropertyType == typeof(DateTime))
            {
                // Formatted with the shared resolved format string and invariant culture, matching
                // the exact parse in Populate.
                var dateVal = prop.GetValue(settings, null);

                if (dateVal is DateTime)
                    setElement.Add(new XAttribute(StringResolver.GetString(2036246909), ((DateTime)dateVal).ToString(StringResolver.GetString(2036258816), System.Globalization.CultureInfo.InvariantCulture)));
            }
            else if (prop.PropertyType == typeof(DateTime?))
            {
                var maybeDateVal = prop.GetValue(settings, null) as DateTime?;

                if (maybeDateVal != null)
                    setElement.Add(new XAttribute(StringResolver.GetString(2036246909), maybeDateVal.Value.ToString(StringResolver.GetString(2036258816), System.Globalization.CultureInfo.InvariantCulture)));
            }

            settingsElement.Add(setElement);
        }

        return settingsElement;
    }

    public string GetName()
    {
        // Returns a resolved string; GetDescription also returns one, which in addition names the
        // root element built by SaveToXml.
        return StringResolver.GetString(2036246921);
    }

    public string GetDescription()
    {
        return StringResolver.GetString(2036246571);
    }
}
