// Stand-in for the backend hosts the service and console talk to (directory, licence, relay,
// status), listening on 127.0.0.1 only. It grants nothing:
// - GET  /directory/validate/cert/{thumbprint}: a DirectoryVerifyCertificateResponseModel with a null
//   NodeID (MessagePack [nil] = 0x91 0xC0), so no certificate is accepted;
// - every other request (licence, account, relay, status routes): 403 Forbidden, which the
//   service's MessagePack client reads as a refusal (Outcome.Failure) and the console as an error.
// Usage: BackendStandIn [prefix]   (default http://127.0.0.1:8790/)
using System;
using System.Net;

internal static class Program
{
    private static readonly byte[] NoNode = { 0x91, 0xC0 };

    public static void Main(string[] args)
    {
        string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8790/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("Backend stand-in refusing on " + prefix);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string path = context.Request.Url.AbsolutePath;
            Console.WriteLine(context.Request.HttpMethod + " " + path);
            try
            {
                if (path.StartsWith("/directory/validate/cert/", StringComparison.Ordinal))
                {
                    context.Response.StatusCode = 200;
                    context.Response.ContentType = "application/x-msgpack";
                    context.Response.OutputStream.Write(NoNode, 0, NoNode.Length);
                }
                else
                {
                    context.Response.StatusCode = 403;
                }
                context.Response.Close();
            }
            catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException)
            {
                // The listener has already answered a malformed request itself.
            }
        }
    }
}
