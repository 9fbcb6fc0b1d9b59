// Stand-in for ReadOnlyCollectionsInterfaces (not served on NuGet). That package backported IReadOnlyList and
// IReadOnlyCollection to .NET 4.0; on .NET 4.5 and later they are System.Collections.Generic's, so the project's
// `using ReadOnlyCollectionsInterfaces;` only needs the namespace to exist.
namespace ReadOnlyCollectionsInterfaces
{
    internal static class NamespaceMarker
    {
    }
}
