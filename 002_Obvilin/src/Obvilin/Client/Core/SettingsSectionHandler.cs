/*
 * Exports and imports the public read-write properties of Settings that carry
 * ExportableSettingAttribute, limited to the groupings passed to the constructor. The constructor
 * builds a name-to-property map once. SectionToSave reads each mapped property from a new Settings
 * object and writes one setting element per property. ReadAndApply matches setting elements to the
 * map by key and assigns the parsed values back through the setters. The attribute name carries
 * the value's type: stringValue, intValue (also used for enums), boolValue or dateTimeValue.
 */
using Newtonsoft.Json;
using Obvilin.Client.Repository;
using Obvilin.ClientCommon.WPF;
using Obvilin.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Obvilin.Client.Core
{
    internal class SettingsSectionHandler : ISettingsFileSectionHandler
    {
        /// <summary>
        /// Export and import both use this format with the invariant culture, so written dates
        /// parse back. It keeps whole seconds only, so a time of 10:15:30.750 comes back as
        /// 10:15:30.
        /// </summary>
        private const string dateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Keyed by property name, which is the key attribute written on export and looked up on
        /// import. It holds only properties whose grouping was selected.
        /// </summary>
        private readonly Dictionary<string, System.Reflection.PropertyInfo> _exportableProperties;
        private HashSet<SettingsGrouping> _settingsGroupings;

        public SettingsSectionHandler(IEnumerable<SettingsGrouping> settingsGroupings)
        {
            _settingsGroupings = new HashSet<SettingsGrouping>(settingsGroupings);
            Type type = typeof(Settings);
            // A property that lacks ExportableSettingAttribute, lacks a getter or setter, or
            // belongs to an unselected grouping never enters the map, so it is neither exported
            // nor imported.
            _exportableProperties = type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Where(prop => prop.CanRead && prop.CanWrite)
                .Select(prop => new { prop, exattr = prop.GetCustomAttributes(typeof(ExportableSettingAttribute), false).OfType<ExportableSettingAttribute>().FirstOrDefault() })
                .Where(a => a.exattr != null)
                .Where(a => _settingsGroupings.Contains(a.exattr.Grouping))
                .Select(a => a.prop)
                .ToDictionary(x => x.Name);
        }

        /// <summary>
        /// Lists every grouping that has at least one exportable read-write property, paired with
        /// the DescriptionAttribute text on its enum member. A member without that attribute is
        /// shown as "??" followed by its name. Unlike the constructor, this ignores any grouping
        /// selection.
        /// </summary>
        public static Tuple<SettingsGrouping, string>[] GroupingsWithSettings
        {
            get
            {
                Type type = typeof(Settings);
                Type grtype = typeof(SettingsGrouping);
                // The grouping's enum member is looked up as a field by its name, which is how its
                // DescriptionAttribute is reached.
                return type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                    .Where(prop => prop.CanRead && prop.CanWrite)
                    .Select(prop => new { prop, exattr = prop.GetCustomAttributes(typeof(ExportableSettingAttribute), false).OfType<ExportableSettingAttribute>().FirstOrDefault() })
                    .Where(a => a.exattr != null)
                    .GroupBy(a => a.exattr.Grouping, a => a.prop)
                    .Select(gr => new { gr, grouping = gr.Key })
                    .Select(g => new { g, descriptionAttr = grtype.GetField(Enum.GetName(grtype, g.grouping)).GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault() })
                    .Select(d => new { d, description = d.descriptionAttr == null ? "??" + d.g.grouping : d.descriptionAttr.Description })
                    .Select(x => Tuple.Create(x.d.g.grouping, x.description))
                    .ToArray();
            }
        }

        public void ReadAndApply(XElement element, RepositoryFactory repositoryFactory)
        {
            // Setting elements are applied in document order. A key missing from the map,
            // including one from an unselected grouping, is skipped, so a file saved with another
            // selection applies only the overlap.
            IEnumerable<XElement> settings = element.Elements("setting");
            var settingsObject = new Settings(repositoryFactory);

            foreach (XElement elSetting in settings)
            {
                string key = elSetting.Attribute("key").Value;
                var property = _exportableProperties.ContainsKey(key) ? _exportableProperties[key] : null;
                if (property == null)
                    continue;
                // Returns null for a missing attribute. The TryParse calls below fail on null, so
                // a missing value leaves a non-nullable property at its current value.
                Func<XElement, string, string> readAttribute = (xe, attr) => { var x = xe.Attribute(attr); return x == null ? null : x.Value; };
                // A property type that matches none of the branches below is ignored on import,
                // just as export writes only its key.
                if (property.PropertyType == typeof(string))
                {
                    // A missing stringValue sets the property to null. This matches export, which
                    // omits the attribute for a null string.
                    string s = readAttribute(elSetting, "stringValue");
                    property.SetValue(settingsObject, s, null);
                }
                else if (property.PropertyType == typeof(int))
                {
                    string s = readAttribute(elSetting, "intValue");
                    int x;
                    if (!int.TryParse(s, out x))
                        continue;
                    property.SetValue(settingsObject, x, null);
                }
                else if (property.PropertyType.IsEnum)
                {
                    string s = readAttribute(elSetting, "intValue");
                    int x;
                    if (!int.TryParse(s, out x))
                        continue;
                    // The integer is turned back into text and parsed in the enum's numeric form.
                    // For example, intValue "2" gives the enum value whose underlying number is 2,
                    // even when no named member has that value.
                    object e = Enum.Parse(property.PropertyType, x.ToString(CultureInfo.InvariantCulture));
                    property.SetValue(settingsObject, e, null);
                }
                else if (property.PropertyType == typeof(int?))
                {
                    // The nullable branches differ from the plain ones: a missing or unparseable
                    // value sets null instead of keeping the current value. This mirrors export,
                    // which omits the attribute for null.
                    int? x = null;
                    XAttribute attr = elSetting.Attribute("intValue");
                    if (attr != null)
                    {
                        string s = attr.Value;
                        int y;
                        if (int.TryParse(s, out y))
                            x = y;
                    }
                    property.SetValue(settingsObject, x, null);
                }
                else if (property.PropertyType == typeof(bool))
                {
                    string s = readAttribute(elSetting, "boolValue");
                    bool x;
                    if (!bool.TryParse(s, out x))
                        continue;
                    property.SetValue(settingsObject, x, null);
                }
                else if (property.PropertyType == typeof(bool?))
                {
                    bool? x = null;
                    XAttribute attr = elSetting.Attribute("boolValue");
                    if (attr != null)
                    {
                        string s = attr.Value;
                        bool y;
                        if (bool.TryParse(s, out y))
                            x = y;
                    }
                    property.SetValue(settingsObject, x, null);
                }
                else if (property.PropertyType == typeof(DateTime))
                {
                    string s = readAttribute(elSetting, "dateTimeValue");
                    DateTime x;
                    // Only the exact format parses. Anything else, such as a value that includes
                    // milliseconds, skips this setting.
                    if (!DateTime.TryParseExact(s, dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out x))
                        continue;
                    property.SetValue(settingsObject, x, null);
                }
                else if (property.PropertyType == typeof(DateTime?))
                {
                    DateTime? x = null;
                    XAttribute attr = elSetting.Attribute("dateTimeValue");
                    if (attr != null)
                    {
                        string s = attr.Value;
                        DateTime y;
                        if (DateTime.TryParseExact(s, dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out y))
                            x = y;
                    }
                    property.SetValue(settingsObject, x, null);
                }
            }
        }

        public XElement SectionToSave(RepositoryFactory repositoryFactory)
        {
            var element = new XElement(StoreSectionName);
            var settingsObject = new Settings(repositoryFactory);
            // Sorting by name gives the saved section a stable order that does not depend on
            // reflection order.
            foreach (System.Reflection.PropertyInfo prop in _exportableProperties.Values.OrderBy(p => p.Name))
            {
                string key = prop.Name;
                // Every exportable property gets an element with its key, even when no value
                // attribute is added, as with a null string or a nullable without a value.
                XElement xe = new XElement("setting", new XAttribute("key", key));

                if (prop.PropertyType == typeof(string))
                {
                    string s = prop.GetValue(settingsObject, null) as string;
                    if (s != null)
                        xe.Add(new XAttribute("stringValue", s));
                }
                else if (prop.PropertyType == typeof(int))
                {
                    xe.Add(new XAttribute("intValue", prop.GetValue(settingsObject, null)));
                }
                else if (prop.PropertyType.IsEnum)
                {
                    // An enum is written as its integer value, which is the form ReadAndApply
                    // parses back through Enum.Parse.
                    xe.Add(new XAttribute("intValue", Convert.ChangeType(prop.GetValue(settingsObject, null), typeof(int))));
                }
                else if (prop.PropertyType == typeof(int?))
                {
                    int? x = prop.GetValue(settingsObject, null) as int?;
                    if (x.HasValue)
                        xe.Add(new XAttribute("intValue", x.Value));
                }
                else if (prop.PropertyType == typeof(bool))
                {
                    // The bool is written through XAttribute's conversion as "true" or "false",
                    // and bool.TryParse accepts both on import.
                    xe.Add(new XAttribute("boolValue", prop.GetValue(settingsObject, null)));
                }
                else if (prop.PropertyType == typeof(bool?))
                {
                    bool? x = prop.GetValue(settingsObject, null) as bool?;
                    if (x.HasValue)
                        xe.Add(new XAttribute("boolValue", x.Value));
                }
                else if (prop.PropertyType == typeof(DateTime))
                {
                    object o = prop.GetValue(settingsObject, null);
                    if (o is DateTime)
                        xe.Add(new XAttribute("dateTimeValue", ((DateTime)o).ToString(dateTimeFormat, CultureInfo.InvariantCulture)));
                }
                else if (prop.PropertyType == typeof(DateTime?))
                {
                    DateTime? x = prop.GetValue(settingsObject, null) as DateTime?;
                    if (x.HasValue)
                        xe.Add(new XAttribute("dateTimeValue", x.Value.ToString(dateTimeFormat, CultureInfo.InvariantCulture)));
                }
                element.Add(xe);
            }

            return element;
        }

        public string ReadableSectionName
        {
            get { return "Settings including reports and mail server"; }
        }

        public string StoreSectionName
        {
            get { return "settings"; }
        }
    }
}
