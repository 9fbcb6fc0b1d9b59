// Stand-in for the Actipro assemblies (not the maker's code), written from the callers in this repo.
// These namespaces are imported by the repo's code, which uses nothing from them. Each holds one
// internal placeholder so that the namespace exists.
namespace ActiproSoftware.Windows.Controls.Grids.Adorners
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace ActiproSoftware.Windows.Controls.Grids.Editors
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace ActiproSoftware.Properties.Shared
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace ActiproSoftware.Controls.Shared
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace ActiproSoftware.Windows.Extensions
{
    internal static class NamespacePlaceholder
    {
    }
}
