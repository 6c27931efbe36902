// Stand-in for the BrataRex loyalty service (Get.Front.BrataRex): POST /login (form), GET /get_loaylity (JSON body),
// PUT /set_loaylity, POST /add_last_order_mag. Logins, customers and balances are seeded from the "bratarex"
// section of servers.json; balances go down on a write-off and up on a refund, and reported orders are kept.
// The access token is signed from the login and the seed's secret, so it stays valid across restarts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public sealed class BrataRexServer : IServerModule
    {
        private readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
        private readonly Dictionary<string, JObject> _customers = new Dictionary<string, JObject>();
        private readonly List<JObject> _orders = new List<JObject>();
        private readonly string _secret;

        public BrataRexServer(JObject data)
        {
            var section = (JObject)data["bratarex"] ?? new JObject();
            _secret = (string)section["token_secret"] ?? "";
            foreach (var login in section["logins"] ?? new JArray())
                _passwords[(string)login["username"]] = (string)login["password"];
            foreach (var customer in section["customers"] ?? new JArray())
                _customers[(string)customer["mobile"]] = (JObject)customer.DeepClone();
        }

        /// <summary>The customer's current balance, null for an unknown mobile.</summary>
        public int? BalanceOf(string mobile) => _customers.TryGetValue(mobile, out var c) ? (int)c["bonus_balance"] : (int?)null;

        /// <summary>The orders reported by add_last_order_mag, as received.</summary>
        public IReadOnlyList<JObject> Orders => _orders;

        public ServerResponse Handle(ServerRequest request)
        {
            switch (request.Path)
            {
                case "/login" when request.Method == "POST":
                    return Login(request);
                case "/get_loaylity" when request.Method == "GET":
                    return Authorized(request) ? GetLoyalty(request.BodyJson()) : NotAuthorized();
                case "/set_loaylity" when request.Method == "PUT":
                    return Authorized(request) ? SetLoyalty(request.BodyJson()) : NotAuthorized();
                case "/add_last_order_mag" when request.Method == "POST":
                    return Authorized(request) ? AddLastOrderMag(request.BodyJson()) : NotAuthorized();
                default:
                    return null;
            }
        }

        private ServerResponse Login(ServerRequest request)
        {
            var form = request.BodyForm();
            form.TryGetValue("username", out var username);
            if (username == null || !_passwords.TryGetValue(username, out var password) || !form.TryGetValue("password", out var given) || password != given)
                return Error(401, "Incorrect username or password");
            return ServerResponse.Json(new JObject
            {
                ["access_token"] = Token(username),
                ["refresh_token"] = Token("refresh:" + username),
                ["token_type"] = "bearer",
            });
        }

        private ServerResponse GetLoyalty(JObject body)
        {
            var mobile = (string)body["mobile"];
            if (string.IsNullOrEmpty(mobile) || !_customers.TryGetValue(mobile, out var customer))
                return Error(404, $"User with mobile {mobile} not found");
            return ServerResponse.Json(customer);
        }

        private ServerResponse SetLoyalty(JObject body)
        {
            var mobile = (string)body["mobile"];
            if (string.IsNullOrEmpty(mobile) || !_customers.TryGetValue(mobile, out var customer))
                return Error(404, $"User with mobile {mobile} not found");
            if (!int.TryParse((string)body["bonuses"], out var bonuses))
                return Error(422, $"Bonuses '{body["bonuses"]}' is not a whole number");
            var balance = (int)customer["bonus_balance"];
            if (balance + bonuses < 0)
                return Error(400, $"Not enough bonuses: balance {balance}, requested {-bonuses}");
            customer["bonus_balance"] = balance + bonuses;
            return ServerResponse.Json(new JObject
            {
                ["message"] = bonuses < 0 ? $"{-bonuses} bonuses written off" : $"{bonuses} bonuses returned",
            });
        }

        private ServerResponse AddLastOrderMag(JObject body)
        {
            if (!(body["orders_list"] is JArray orders))
                return Error(422, "orders_list is required");
            var errors = new JArray();
            foreach (var order in orders.OfType<JObject>())
            {
                if (_customers.ContainsKey((string)order["mobile"] ?? ""))
                    _orders.Add(order);
                else
                    errors.Add(new JObject { ["mobile"] = order["mobile"] });
            }
            return ServerResponse.Json(new JObject
            {
                ["status"] = errors.Count == 0 ? "ok" : "partial",
                ["errors"] = errors,
            });
        }

        private bool Authorized(ServerRequest request)
        {
            var parts = (request.Headers?["Authorization"] ?? "").Split(new[] { ' ' }, 2);
            return parts.Length == 2 && parts[0].Equals("bearer", StringComparison.OrdinalIgnoreCase)
                   && _passwords.Keys.Any(username => Token(username) == parts[1]);
        }

        private static ServerResponse NotAuthorized() => Error(401, "Not authenticated");

        private static ServerResponse Error(int status, string detail) =>
            ServerResponse.Json(new JObject { ["detail"] = detail }, status);

        private string Token(string subject)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_secret)))
                return string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(subject)).Select(b => b.ToString("x2")));
        }
    }
}
