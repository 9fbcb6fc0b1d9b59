using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

/// <summary>
/// Writes the greeting page to the response.
/// </summary>
internal static class GreetingEndpoints
{
    /// <summary>
    /// Writes the greeting page as HTML.
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    internal static async Task WriteGreetingAsync(HttpContext context)
    {
        // Content type, the address and the page text all come from the string table, so the page
        // changes only by editing that table.
        context.Response.ContentType = StringTable.GetPropertyName(-1584455702);
        string address = StringTable.GetPropertyName(-1584455686);
        // The body is the string table's prefix, then the address, then its suffix, joined in that
        // order.
        await context.Response.WriteAsync(
            StringTable.GetPropertyName(-1584458491) + address + StringTable.GetPropertyName(-1584458595));
    }
}
