// A stand-in for the licensing server, which can't be had here. It always refuses: it never
// makes, accepts or validates a key and never allows an export, whatever it is asked.
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace LicenseServer
{
    public sealed class RefusingLicenseServer
    {
        public const string ActivateRefusal = "This stand-in licence server activates no key.";
        public const string ExportRefusal = "This stand-in licence server allows no export.";
        private readonly HttpListener listener = new HttpListener();

        public RefusingLicenseServer(int port) => listener.Prefixes.Add($"http://localhost:{port}/");

        public async Task RunAsync()
        {
            listener.Start();
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                (int status, string body) = context.Request.Url!.AbsolutePath switch
                {
                    "/validate" => (200, "{\"valid\": false}"),
                    "/activate" => (403, $"{{\"ok\": false, \"message\": \"{ActivateRefusal}\"}}"),
                    "/trial/status" => (200, "{\"exportsRemaining\": 0}"),
                    "/trial/export" => (403, $"{{\"allowed\": false, \"exportsRemaining\": 0, \"message\": \"{ExportRefusal}\"}}"),
                    _ => (404, "{}"),
                };
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                try
                {
                    context.Response.StatusCode = status;
                    await context.Response.OutputStream.WriteAsync(bytes);
                    context.Response.Close();
                }
                // The listener has already answered a POST without a body length (411) itself.
                catch (ObjectDisposedException) { }
            }
        }
    }
}
