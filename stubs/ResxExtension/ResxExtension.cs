// Stand-in for Infralution.Localization.Wpf (not served on NuGet): the {resx Key=...} markup extension, mapped into
// the WPF presentation namespace under the name the XAML uses ({resx ...} finds resxExtension). With no .resx
// named, it yields the key itself. Written from the project's XAML.
using System;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "Infralution.Localization.Wpf")]

namespace Infralution.Localization.Wpf
{
    [MarkupExtensionReturnType(typeof(object))]
    public class resxExtension : MarkupExtension
    {
        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) => Key;
    }
}
