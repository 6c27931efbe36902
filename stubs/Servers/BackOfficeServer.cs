// Stand-in for the restaurant back-office server API that the SmartScanner plug-in reads (`resto/api/...`):
// login with the SHA-1 of the password gives a session key, the assembly charts of a product valid on a date are
// served for a valid key (as "preparedCharts": id, assembledProductId, dateFrom, dateTo, items with productId and
// amount, the fields the plug-in reads), logout ends the key. Logins and charts come from the "backoffice" section
// of servers.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public sealed class BackOfficeServer : IServerModule
    {
        private const string Prefix = "/resto/api/";
        private readonly Dictionary<string, string> _passwordHashes = new Dictionary<string, string>();
        private readonly List<JObject> _charts = new List<JObject>();

        /// <summary>Open session keys and their logins.</summary>
        public Dictionary<string, string> Sessions { get; } = new Dictionary<string, string>();

        public BackOfficeServer(JObject data)
        {
            var own = data["backoffice"] as JObject ?? new JObject();
            foreach (var login in own["logins"] as JArray ?? new JArray())
                _passwordHashes[(string)login["login"]] = Sha1((string)login["password"]);
            _charts.AddRange((own["assemblyCharts"] as JArray ?? new JArray()).OfType<JObject>());
        }

        public ServerResponse Handle(ServerRequest request)
        {
            if (!request.Path.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
                return null;
            if (request.Method != "GET")
                return ServerResponse.Text("Method not allowed", 405);

            var key = request.Query["key"];
            switch (request.Path.Substring(Prefix.Length).Trim('/'))
            {
                case "auth":
                    var login = request.Query["login"] ?? "";
                    if (!_passwordHashes.TryGetValue(login, out var hash) || !string.Equals(hash, request.Query["pass"], StringComparison.OrdinalIgnoreCase))
                        return ServerResponse.Text("Wrong login or password", 401);
                    key = Guid.NewGuid().ToString();
                    Sessions[key] = login;
                    return ServerResponse.Text(key);
                case "logout":
                    return key != null && Sessions.Remove(key)
                        ? ServerResponse.Text("")
                        : ServerResponse.Text("Token is expired or invalid", 401);
                case "v2/assemblyCharts/getTree":
                    if (key == null || !Sessions.ContainsKey(key))
                        return ServerResponse.Text("Token is expired or invalid", 401);
                    if (!Guid.TryParse(request.Query["productId"], out var productId)
                        || !DateTime.TryParseExact(request.Query["date"], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        return ServerResponse.Text("productId and date (yyyy-MM-dd) are required", 400);
                    var charts = new JArray(_charts.Where(c => (Guid)c["assembledProductId"] == productId
                                                              && (DateTime)c["dateFrom"] <= date
                                                              && ((DateTime?)c["dateTo"] == null || date < (DateTime)c["dateTo"])));
                    return ServerResponse.Json(new JObject { ["preparedCharts"] = charts });
                default:
                    return ServerResponse.Text("Unknown method " + request.Path, 404);
            }
        }

        private static string Sha1(string text)
        {
            using (var sha1 = SHA1.Create())
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }
}
