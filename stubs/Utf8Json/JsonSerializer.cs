// Stand-in for Utf8Json (not served on NuGet): JsonSerializer.Deserialize<T>(string), the one call the project makes,
// handed on to System.Text.Json. Written from the project's caller.
namespace Utf8Json
{
    public static class JsonSerializer
    {
        public static T Deserialize<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json);
    }
}
