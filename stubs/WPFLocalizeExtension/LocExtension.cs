// Stand-in for WPFLocalizeExtension (not served on NuGet): LocExtension resolving a key of the form
// "Assembly:Dictionary:Key" from the .resources named Dictionary in that loaded assembly. Written from the project's callers.
using System;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace WPFLocalizeExtension.Extensions
{
    public class LocExtension
    {
        readonly string _key;

        public LocExtension(string key)
        {
            _key = key;
        }

        public bool ResolveLocalizedValue<TValue>(out TValue resolvedValue)
        {
            resolvedValue = default(TValue);
            var parts = _key.Split(':');
            if (parts.Length != 3)
            {
                return false;
            }
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0]);
            var resource = assembly?.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + parts[1] + ".resources"));
            if (resource == null)
            {
                return false;
            }
            var value = new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly)
                .GetObject(parts[2], CultureInfo.CurrentUICulture);
            if (!(value is TValue))
            {
                return false;
            }
            resolvedValue = (TValue)value;
            return true;
        }
    }
}
