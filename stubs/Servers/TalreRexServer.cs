// Stand-in for the TalreRex loyalty server (Get.Front.TalreRex): `POST /token` (form password grant) and the
// bearer-protected `/api/Sentinel/...` member search, balance, reward and wallet calls. Members, balances and
// the login come from the "talrerex" section of servers.json; balances change with every call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public sealed class TalreRexServer : IServerModule
    {
        private sealed class Member
        {
            public int CustomerId;
            public string MembershipNumber, FirstName, LastName, Gender, MobileNo, Email, PlanDescription;
            public decimal LoyaltyPoints, ValueOfOneLoyaltyPoint, TopupBalance;
            public decimal RewardAmount => Math.Round(LoyaltyPoints * ValueOfOneLoyaltyPoint, 2);
        }

        private readonly string _username;
        private readonly string _password;
        private readonly Dictionary<string, Member> _members;
        private readonly HashSet<string> _tokens = new HashSet<string>();

        public TalreRexServer(JObject data)
        {
            var section = (JObject)data["talrerex"] ?? new JObject();
            _username = (string)section["login"]?["username"];
            _password = (string)section["login"]?["password"];
            _members = (section["members"] as JArray ?? new JArray())
                .Select(m => m.ToObject<Member>())
                .ToDictionary(m => m.MembershipNumber, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The member's reward amount (points times the value of one point), for checks.</summary>
        public decimal RewardAmount(string membershipNo) => _members[membershipNo].RewardAmount;

        public decimal TopupBalance(string membershipNo) => _members[membershipNo].TopupBalance;

        public ServerResponse Handle(ServerRequest request)
        {
            if (request.Path.Equals("/token", StringComparison.OrdinalIgnoreCase))
                return request.Method == "POST" ? Token(request) : null;
            if (!request.Path.StartsWith("/api/Sentinel/", StringComparison.OrdinalIgnoreCase))
                return null;

            var auth = request.Headers?["Authorization"] ?? "";
            if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || !_tokens.Contains(auth.Substring(7).Trim()))
                return ServerResponse.Json(new { Message = "Authorization has been denied for this request." }, 401);

            var body = request.BodyJson();
            switch (request.Path.Substring("/api/Sentinel/".Length).ToLowerInvariant())
            {
                case "getcustomersearchonefield": return Search((string)body["SearchText"]);
                case "getcustomerrewardandtopupbalancebymembershipno": return Balance((string)body["MembershipNo"]);
                case "consumerewards": return ConsumeRewards((string)body["MembershipNo"], (decimal?)body["RewardValue"] ?? 0m);
                case "consumetopup": return ConsumeTopup((string)body["MembershipNo"], (decimal?)body["TopupAmount"] ?? 0m);
                default: return ServerResponse.Json(new { Message = "No HTTP resource was found that matches the request URI." }, 404);
            }
        }

        private ServerResponse Token(ServerRequest request)
        {
            var form = request.BodyForm();
            form.TryGetValue("grant_type", out var grantType);
            form.TryGetValue("username", out var username);
            form.TryGetValue("password", out var password);
            if (grantType != "password")
                return ServerResponse.Json(new { error = "unsupported_grant_type", error_description = "The grant type must be password." }, 400);
            if (string.IsNullOrEmpty(_username) || username != _username || password != _password)
                return ServerResponse.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, 400);

            var token = Guid.NewGuid().ToString("N");
            _tokens.Add(token);
            return ServerResponse.Json(new { access_token = token });
        }

        private ServerResponse Search(string text)
        {
            text = (text ?? "").Trim();
            var digits = Regex.Replace(text, "[^0-9]", "");
            var found = text.Length == 0 ? new List<Member>() : _members.Values.Where(m =>
                    m.MembershipNumber.Equals(text, StringComparison.OrdinalIgnoreCase)
                    || (m.FirstName + " " + m.LastName).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                    || (m.Email ?? "").Equals(text, StringComparison.OrdinalIgnoreCase)
                    || digits.Length >= 5 && Regex.Replace(m.MobileNo ?? "", "[^0-9]", "").EndsWith(digits))
                .ToList();
            return Ok(found.Select(m => new
            {
                m.FirstName, m.LastName, m.CustomerId, m.MembershipNumber, m.Gender, m.MobileNo, m.Email, m.PlanDescription
            }).ToList(), found.Count == 0 ? "No customer found." : "");
        }

        private ServerResponse Balance(string membershipNo)
        {
            if (!TryMember(membershipNo, out var m, out var notFound)) return notFound;
            return Ok(new
            {
                LoyaltyPointRemaining = m.LoyaltyPoints,
                m.ValueOfOneLoyaltyPoint,
                LoyaltyRewardAmount = m.RewardAmount,
                m.TopupBalance
            });
        }

        /// <summary>A negative reward value (in money) deducts points, a positive one adds them.</summary>
        private ServerResponse ConsumeRewards(string membershipNo, decimal rewardValue)
        {
            if (!TryMember(membershipNo, out var m, out var notFound)) return notFound;
            if (rewardValue < 0 && -rewardValue > m.RewardAmount)
                return Failed($"Insufficient reward balance: {m.RewardAmount.ToString(CultureInfo.InvariantCulture)} available.");

            m.LoyaltyPoints += Math.Round(rewardValue / m.ValueOfOneLoyaltyPoint, 2);
            return Ok();
        }

        /// <summary>A positive amount pays from the wallet, a negative one returns money to it.</summary>
        private ServerResponse ConsumeTopup(string membershipNo, decimal amount)
        {
            if (!TryMember(membershipNo, out var m, out var notFound)) return notFound;
            if (amount > m.TopupBalance)
                return Failed($"Insufficient topup balance: {m.TopupBalance.ToString(CultureInfo.InvariantCulture)} available.");

            m.TopupBalance -= amount;
            return Ok();
        }

        private bool TryMember(string membershipNo, out Member member, out ServerResponse notFound)
        {
            notFound = null;
            member = null;
            if (membershipNo != null && _members.TryGetValue(membershipNo, out member)) return true;
            notFound = Failed($"Membership number '{membershipNo}' not found.");
            return false;
        }

        /// <summary>Success; the plug-in reads no Result of a consume call, so none is sent then.</summary>
        private static ServerResponse Ok(object result = null, string message = "") =>
            ServerResponse.Json(result == null ? (object)new { Success = true, Message = message } : new { Success = true, Message = message, Result = result });

        private static ServerResponse Failed(string message) =>
            ServerResponse.Json(new { Success = false, Message = message });
    }
}
