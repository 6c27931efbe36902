// Stand-in for the plug-ins' servers: one HttpListener on 127.0.0.1 that hands every request to the server
// modules (each IServerModule under its own path prefix). State lives in memory, seeded from servers.json.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public sealed class ServerRequest
    {
        public string Method { get; set; }
        /// <summary>The path without the query, starting with '/'; a run of slashes counts as one (the plug-ins
        /// join their base address and path as text, which may double the slash).</summary>
        public string Path { get; set; }
        public NameValueCollection Query { get; set; }
        public NameValueCollection Headers { get; set; }
        public string Body { get; set; }

        public JObject BodyJson() => string.IsNullOrWhiteSpace(Body) ? new JObject() : JObject.Parse(Body);

        /// <summary>The body as an application/x-www-form-urlencoded form.</summary>
        public Dictionary<string, string> BodyForm() =>
            (Body ?? "").Split('&').Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(kv => WebUtility.UrlDecode(kv[0]), kv => kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "");
    }

    public sealed class ServerResponse
    {
        public int Status { get; set; } = 200;
        public string ContentType { get; set; } = "application/json";
        public string Body { get; set; } = "";

        public static ServerResponse Json(object value, int status = 200) =>
            new ServerResponse { Status = status, Body = JsonConvert.SerializeObject(value) };

        public static ServerResponse Text(string text, int status = 200) =>
            new ServerResponse { Status = status, ContentType = "text/plain", Body = text };
    }

    /// <summary>
    /// One stand-in server. Modules are found by reflection: a public class with a constructor taking the whole
    /// seed data (servers.json as a JObject) and reading its own section.
    /// </summary>
    public interface IServerModule
    {
        /// <summary>Answers the request, or null when the path is not this module's.</summary>
        ServerResponse Handle(ServerRequest request);
    }

    public sealed class LoopbackServers : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<IServerModule> _modules;
        private readonly object _gate = new object();

        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        /// <param name="port">0 picks a free loopback port.</param>
        public LoopbackServers(int port = 0)
        {
            var dataFile = Path.Combine(Path.GetDirectoryName(typeof(LoopbackServers).Assembly.Location), "servers.json");
            var data = JObject.Parse(File.ReadAllText(dataFile));
            _modules = typeof(LoopbackServers).Assembly.GetTypes()
                .Where(t => typeof(IServerModule).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                .OrderBy(t => t.Name)
                .Select(t => (IServerModule)Activator.CreateInstance(t, data))
                .ToList();
            Port = port != 0 ? port : FreePort();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _listener.BeginGetContext(OnContext, null);
        }

        public T Module<T>() where T : IServerModule => _modules.OfType<T>().Single();

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(ar);
                _listener.BeginGetContext(OnContext, null);
            }
            catch (Exception) { return; } // listener stopped

            ServerResponse response;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var request = new ServerRequest
                {
                    Method = context.Request.HttpMethod,
                    Path = Regex.Replace(context.Request.Url.AbsolutePath, "/{2,}", "/"),
                    Query = context.Request.QueryString,
                    Headers = context.Request.Headers,
                    Body = body,
                };
                lock (_gate)
                    response = _modules.Select(m => m.Handle(request)).FirstOrDefault(r => r != null)
                               ?? ServerResponse.Json(new { error = "not found", path = request.Path }, 404);
                Console.WriteLine($"{request.Method} {request.Path} -> {response.Status}");
            }
            catch (Exception e)
            {
                response = ServerResponse.Json(new { error = e.Message }, 500);
            }

            try
            {
                var bytes = Encoding.UTF8.GetBytes(response.Body ?? "");
                context.Response.StatusCode = response.Status;
                context.Response.ContentType = response.ContentType + "; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }
    }
}
