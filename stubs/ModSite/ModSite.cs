// Stand-in for the mod site's package listing and the plug-in's telemetry heartbeat server: a small HTTP server on a free port of 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ModSite
{
    /// <summary>
    /// Answers a GET under the site's package address with a listing whose latest version is
    /// MODSITE_LATEST_VERSION (else the version given to Start), and prints the body of each
    /// heartbeat POST. Requests are served one at a time on a background thread.
    /// </summary>
    public static class ModSiteServer
    {
        private const string PackagePath = "/api/experimental/package/";
        private const string HeartbeatPath = "/heartbeat";

        private static string defaultVersion;

        /// <summary>Starts the server on a free local port and returns its base address, http://127.0.0.1:PORT.</summary>
        public static string Start(string version)
        {
            defaultVersion = version;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string baseUrl = "http://127.0.0.1:" + port;
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            return baseUrl;
        }

        private static void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[ModSite] ! " + e.GetType().Name + ": " + e.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "GET" && path.StartsWith(PackagePath, StringComparison.Ordinal))
            {
                string latest = Environment.GetEnvironmentVariable("MODSITE_LATEST_VERSION");
                if (string.IsNullOrEmpty(latest)) latest = defaultVersion;
                Write(response, 200, "application/json", "{\"latest\":{\"version_number\":\"" + latest + "\"}}");
            }
            else if (request.HttpMethod == "POST" && path == HeartbeatPath)
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                Console.WriteLine("[ModSite] heartbeat " + body);
                Write(response, 200, "text/plain", "");
            }
            else
            {
                Write(response, 404, "text/plain", "not found");
            }
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, string body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
