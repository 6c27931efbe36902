// Stand-in for the SmartScanner write-off service (`writeoffmillis/...`): checks the X-Authorization key, checks
// the menu, receipts and fiscal document numbers the plug-in posts for what the service needs, keeps them in
// memory and answers in the plug-in's BaseResponse shape ({"ok", "error", "message"}). Keys come from the
// "smartscanner" section of servers.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public sealed class SmartScannerServer : IServerModule
    {
        private const string Prefix = "/writeoffmillis/";
        private static readonly string[] CurrencyKinds = { "fruNoReceipt", "fruPrintDiscount", "fruSummary", "fruFiscalDiscount", "fruFiscal" };
        private readonly HashSet<string> _apiKeys;

        /// <summary>The last menu accepted.</summary>
        public JObject Menu { get; private set; }
        /// <summary>Accepted receipts by "guid/mode"; an accepted fiscal number is added as "fiscalDocumentNumber".</summary>
        public Dictionary<string, JObject> Receipts { get; } = new Dictionary<string, JObject>();

        public SmartScannerServer(JObject data)
        {
            var own = data["smartscanner"] as JObject ?? new JObject();
            _apiKeys = new HashSet<string>((own["apiKeys"] as JArray ?? new JArray()).Values<string>());
        }

        public ServerResponse Handle(ServerRequest request)
        {
            if (!request.Path.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
                return null;
            if (request.Method != "POST")
                return Answer(null, "method not allowed", 405);
            var key = request.Headers["X-Authorization"];
            if (key == null || !_apiKeys.Contains(key))
                return Answer(null, "wrong X-Authorization key", 401);

            JObject body;
            try { body = request.BodyJson(); }
            catch (JsonException e) { return Answer(null, "body is not JSON: " + e.Message, 400); }

            switch (request.Path.Substring(Prefix.Length).Trim('/').ToLowerInvariant())
            {
                case "iikomenuimport": return ImportMenu(body);
                case "iikoreceiptimport": return ImportReceipt(body);
                case "iikofdnimport": return ImportFdn(body);
                default: return Answer(null, "unknown method " + request.Path, 404);
            }
        }

        private ServerResponse ImportMenu(JObject menu)
        {
            var items = menu["items"] as JArray;
            var modifiers = menu["modifiers"] as JArray;
            var currencies = menu["currencies"] as JArray;
            var alcoProducts = menu["alcoProducts"] as JArray;
            if (items == null || modifiers == null || currencies == null || alcoProducts == null)
                return Answer(null, "items, modifiers, currencies and alcoProducts are required");

            var alcoGuids = new HashSet<Guid>();
            foreach (var alco in alcoProducts)
            {
                if (!IsGuid(alco["guid"]) || string.IsNullOrEmpty((string)alco["title"]))
                    return Answer(null, "alcohol product without guid or title");
                alcoGuids.Add((Guid)alco["guid"]);
            }

            var codes = new HashSet<long>();
            foreach (var product in items.Concat(modifiers))
            {
                var title = (string)product["title"];
                if (product["code"]?.Type != JTokenType.Integer || !IsGuid(product["guid"]) || string.IsNullOrEmpty(title))
                    return Answer(null, "product without code, guid or title: " + product.ToString(Formatting.None));
                if (!codes.Add((long)product["code"]))
                    return Answer(null, $"duplicate product code {product["code"]} ({title})");
                foreach (var part in product["alcoParts"] as JArray ?? new JArray())
                {
                    if (!IsGuid(part["productGuid"]) || !alcoGuids.Contains((Guid)part["productGuid"]))
                        return Answer(null, $"alcohol part of '{title}' is not an alcohol product: {part["productGuid"]}");
                    if (!((decimal?)part["volume"] > 0))
                        return Answer(null, $"alcohol part of '{title}' has no volume");
                }
            }

            foreach (var currency in currencies)
            {
                if (!IsGuid(currency["guid"]) || string.IsNullOrEmpty((string)currency["title"]) || !CurrencyKinds.Contains((string)currency["kind"]))
                    return Answer(null, "payment type without guid, title or a known kind: " + currency.ToString(Formatting.None));
            }

            Menu = menu;
            return Answer($"menu imported: {items.Count} items, {modifiers.Count} modifiers, {alcoProducts.Count} alcohol products, {currencies.Count} payment types");
        }

        private ServerResponse ImportReceipt(JObject receipt)
        {
            var mode = (string)receipt["mode"];
            if (!IsGuid(receipt["guid"]) || (mode != "sale" && mode != "return"))
                return Answer(null, "receipt without guid or with an unknown mode");
            if (receipt["number"]?.Type != JTokenType.Integer || !DateTime.TryParse((string)receipt["receiptDate"], out _))
                return Answer(null, "receipt without number or date");
            if (mode == "sale")
            {
                if (receipt["station"]?["id"] == null)
                    return Answer(null, "sale receipt without station");
                var lines = receipt["receiptLines"] as JArray;
                var payments = receipt["paymentLines"] as JArray;
                if (lines == null || payments == null)
                    return Answer(null, "sale receipt without receipt or payment lines");
                if (lines.Any(l => !IsGuid(l["dishGuid"]) || (decimal?)l["amount"] == null))
                    return Answer(null, "receipt line without dish or amount");
                if (payments.Any(p => !IsGuid(p["currencyGuid"]) || (decimal?)p["amount"] == null))
                    return Answer(null, "payment line without payment type or amount");
            }

            Receipts[ReceiptKey((string)receipt["guid"], mode)] = receipt;
            return Answer($"receipt {receipt["number"]} ({mode}) accepted");
        }

        private ServerResponse ImportFdn(JObject fdn)
        {
            var mode = (string)fdn["mode"];
            var number = (int?)fdn["fiscalDocumentNumber"] ?? 0;
            if (!IsGuid(fdn["guid"]) || number <= 0)
                return Answer(null, "fiscal document number without receipt guid or number");
            if (!Receipts.TryGetValue(ReceiptKey((string)fdn["guid"], mode), out var receipt))
                return Answer(null, $"no {mode} receipt {fdn["guid"]} for fiscal document {number}");

            receipt["fiscalDocumentNumber"] = number;
            return Answer($"fiscal document {number} linked to receipt {receipt["number"]} ({mode})");
        }

        private static string ReceiptKey(string guid, string mode) => Guid.Parse(guid) + "/" + mode;

        private static bool IsGuid(JToken token) =>
            token != null && Guid.TryParse((string)token, out var guid) && guid != Guid.Empty;

        private static ServerResponse Answer(string message, string error = null, int status = 200) =>
            ServerResponse.Json(new JObject { ["ok"] = error == null, ["error"] = error, ["message"] = message ?? error }, status);
    }
}
