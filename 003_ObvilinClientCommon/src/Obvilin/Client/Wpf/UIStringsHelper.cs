/*
 * Looks up localized strings through WPFLocalizeExtension with keys made of assembly name,
 * separator, resource name, separator and key. When nothing resolves it falls back to the key
 * itself or to a given fallback.
 */
using System.Reflection;
using System.Windows;

namespace Obvilin.Client.Wpf
{
    public class UIStringsHelper
    {
        const string FallbackAssembly = "Obvilin.Client";
        string _dictPrefix;

        public UIStringsHelper(string resourceName, string assemblyName = FallbackAssembly)
        {
            _dictPrefix = assemblyName + bs.ow(-1381083970) + resourceName + bs.ow(-1381083970);
        }

        public UIStringsHelper(string resourceName, Assembly assembly) : this(resourceName, ExtractAssemblyName(assembly)) { }

        /// <summary>
        /// Any exception from reading the assembly name is swallowed, and a fixed name is used
        /// instead.
        /// </summary>
        static string ExtractAssemblyName(Assembly assembly) { try { return assembly.GetName().Name; } catch { } return bs.ow(-1381084026); }

        public string LocalizedString(string key)
        {
            string result = null;
            WPFLocalizeExtension.Extensions.LocExtension loc = new WPFLocalizeExtension.Extensions.LocExtension(_dictPrefix + key);
            loc.ResolveLocalizedValue(out result);
            // With no resolved value the key itself is returned, so a missing entry shows its key
            // rather than nothing.
            return result ?? key;
        }

        /// <summary>
        /// As LocalizedString(key), with fallback in place of the key when nothing resolves.
        /// </summary>
        public string LocalizedString(string key, string fallback)
        {
            string result = null;
            new WPFLocalizeExtension.Extensions.LocExtension(_dictPrefix + key).ResolveLocalizedValue(out result);
            return result ?? fallback;
        }
    }
}
