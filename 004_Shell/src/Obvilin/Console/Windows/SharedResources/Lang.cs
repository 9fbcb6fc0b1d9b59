using System.Globalization;
using System.Resources;

namespace Obvilin.Console.Windows.SharedResources
{
    /// <summary>
    /// The console's shared texts, read from Lang.resx (the class a resx code generator gives, by hand).
    /// </summary>
    internal static class Lang
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager => resourceManager ??= new ResourceManager(typeof(Lang).FullName, typeof(Lang).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static string FileSelectionModeRequired => ResourceManager.GetString(nameof(FileSelectionModeRequired), Culture);

        internal static string ObjectMoveMessagePlaceholder => ResourceManager.GetString(nameof(ObjectMoveMessagePlaceholder), Culture);

        internal static string LabelPairingRememberPairingKeyError => ResourceManager.GetString(nameof(LabelPairingRememberPairingKeyError), Culture);

        internal static string LabelPairingRememberPairingKeyDisclaimer => ResourceManager.GetString(nameof(LabelPairingRememberPairingKeyDisclaimer), Culture);
    }
}
