// Stand-in for the Selnoren loyalty service (Get.Plugin.Loyalty.Briraria.Selnoren): POST pos-orders, pos-orders/{id}/customer-bindings,
// pos-orders/{id}/actions/points-recalculate, pos-orders/{id}/actions/mark-as-closed, pos-orders/{id}/refunds.
// The five headers the plug-in sends must match the "selnoren" section of servers.json, which also seeds the
// customers (phone, pass id, points, discount). {id} is the service's order id or the merchant's order id.
// Points are spent and accrued when an order is closed with a paid amount (closing with 0 cancels it) and given
// back by a refund.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public sealed class SelnorenServer : IServerModule
    {
        private const string Prefix = "/pos-orders";

        private sealed class Order
        {
            public string Id;
            public string MerchantOrderId;
            public string MerchantOrderNumber;
            public decimal Total;
            public JArray Purchases;
            public JObject Customer;
            public int PointsApplied;
            public string Status = "open";
            public decimal ClosedAmount;
            public int PointsSpent;
            public int PointsAccrued;
        }

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        private readonly List<JObject> _customers = new List<JObject>();
        private readonly List<Order> _orders = new List<Order>();
        private readonly decimal _accrualPercent;

        public SelnorenServer(JObject data)
        {
            var section = (JObject)data["selnoren"] ?? new JObject();
            foreach (var header in (JObject)section["headers"] ?? new JObject())
                _headers[header.Key] = (string)header.Value;
            _accrualPercent = (decimal?)section["accrualPercent"] ?? 0;
            foreach (var customer in section["customers"] ?? new JArray())
                _customers.Add((JObject)customer.DeepClone());
        }

        /// <summary>The points of the customer with this phone or pass id, null for an unknown one.</summary>
        public int? PointsOf(string phoneOrPassId) => (int?)FindCustomer(phoneOrPassId, phoneOrPassId)?["points"];

        /// <summary>The status (open, closed, cancelled, refunded) of the latest order with this merchant order id.</summary>
        public string StatusOf(string merchantOrderId) => FindOrder(merchantOrderId)?.Status;

        public ServerResponse Handle(ServerRequest request)
        {
            var path = "/" + request.Path.Trim('/');
            if (!path.StartsWith(Prefix) || request.Method != "POST")
                return null;
            var wrongHeader = _headers.FirstOrDefault(h => request.Headers[h.Key] != h.Value).Key;
            if (wrongHeader != null)
                return Error(401, $"Header {wrongHeader} is missing or wrong");

            var body = request.BodyJson();
            if (path == Prefix)
                return CreateOrder(body);
            var parts = path.Substring(Prefix.Length + 1).Split('/');
            var order = FindOrder(parts[0]);
            if (order == null)
                return Error(404, $"Order {parts[0]} not found");
            switch (string.Join("/", parts.Skip(1)))
            {
                case "customer-bindings": return BindCustomer(order, body);
                case "actions/points-recalculate": return RecalculatePoints(order, body);
                case "actions/mark-as-closed": return MarkAsClosed(order, body);
                case "refunds": return Refund(order, body);
                default: return Error(404, $"No such action: {path}");
            }
        }

        private ServerResponse CreateOrder(JObject body)
        {
            var merchantOrderId = (string)body["merchantOrderId"];
            var total = (decimal?)body["total"];
            if (string.IsNullOrEmpty(merchantOrderId) || total == null || !(body["purchases"] is JArray purchases))
                return Error(400, "merchantOrderId, total and purchases are required");
            var existing = FindOrder(merchantOrderId);
            if (existing != null && (existing.Status == "closed" || existing.Status == "refunded"))
                return Error(409, $"Order {merchantOrderId} is already {existing.Status}");
            // A new registration of an open order replaces it (the basket was checked again); a cancelled one is kept.
            if (existing?.Status == "open")
                _orders.Remove(existing);
            var order = new Order
            {
                Id = Guid.NewGuid().ToString(),
                MerchantOrderId = merchantOrderId,
                MerchantOrderNumber = (string)body["merchantOrderNumber"],
                Total = total.Value,
                Purchases = purchases,
            };
            _orders.Add(order);
            return ServerResponse.Json(new JObject { ["orderId"] = order.Id, ["qr"] = $"SELNOREN:{order.Id}:{order.Total:0.00}" });
        }

        private ServerResponse BindCustomer(Order order, JObject body)
        {
            if (order.Status != "open")
                return Error(409, $"Order {order.MerchantOrderId} is already {order.Status}");
            var customer = FindCustomer((string)body["phone"], (string)body["passId"]);
            if (customer == null)
                return Error(404, "Customer not found");
            order.Customer = customer;
            order.PointsApplied = 0;
            return View(order);
        }

        private ServerResponse RecalculatePoints(Order order, JObject body)
        {
            if (order.Status != "open" || order.Customer == null)
                return Error(409, $"Order {order.MerchantOrderId} is {order.Status} and has {(order.Customer == null ? "no" : "a")} customer");
            var points = (int?)body["points"] ?? 0;
            if (points < 0 || points > AvailablePoints(order))
                return Error(400, $"Cannot spend {points} points: {AvailablePoints(order)} available");
            order.PointsApplied = points;
            return View(order);
        }

        private ServerResponse MarkAsClosed(Order order, JObject body)
        {
            if (order.Status != "open")
                return Error(409, $"Order {order.MerchantOrderId} is already {order.Status}");
            var amount = (decimal?)body["amount"] ?? 0;
            if (amount < 0)
                return Error(400, "amount must not be negative");
            order.ClosedAmount = amount;
            if (amount == 0)
            {
                // Closed with nothing paid: the order is cancelled, no points move.
                order.Status = "cancelled";
                return new ServerResponse { Status = 204 };
            }
            order.Status = "closed";
            if (order.Customer != null)
            {
                order.PointsSpent = order.PointsApplied;
                order.PointsAccrued = (int)Math.Floor(amount * _accrualPercent / 100);
                order.Customer["points"] = (int)order.Customer["points"] - order.PointsSpent + order.PointsAccrued;
            }
            return new ServerResponse { Status = 204 };
        }

        private ServerResponse Refund(Order order, JObject body)
        {
            if (order.Status != "closed")
                return Error(409, $"Order {order.MerchantOrderId} is {order.Status}, only a closed order is refunded");
            var amount = (decimal?)body["amount"] ?? 0;
            if (amount <= 0 || amount > order.ClosedAmount)
                return Error(400, $"Refund amount {amount} must be above 0 and at most {order.ClosedAmount}");
            order.Status = "refunded";
            if (order.Customer != null)
                order.Customer["points"] = Math.Max(0, (int)order.Customer["points"] + order.PointsSpent - order.PointsAccrued);
            return new ServerResponse { Status = 204 };
        }

        /// <summary>The points the customer may spend on the order: their points, at most maxPointsPercent of the
        /// discounted total (in points).</summary>
        private static int AvailablePoints(Order order)
        {
            var rate = (decimal)order.Customer["pointRate"];
            var limit = (order.Total - Discount(order)) * (decimal)order.Customer["maxPointsPercent"] / 100 / rate;
            return Math.Min((int)order.Customer["points"], (int)Math.Floor(limit));
        }

        private static decimal Discount(Order order) =>
            order.Customer == null ? 0 : Math.Round(order.Total * (decimal)order.Customer["discountPercent"] / 100, 2);

        private static ServerResponse View(Order order)
        {
            var rate = (decimal)order.Customer["pointRate"];
            var discount = Discount(order);
            return ServerResponse.Json(new JObject
            {
                ["id"] = order.Id,
                ["externalId"] = order.MerchantOrderId,
                ["merchantOrderNumber"] = order.MerchantOrderNumber,
                ["purchases"] = order.Purchases,
                ["total"] = order.Total - discount - order.PointsApplied * rate,
                ["totalOriginal"] = order.Total,
                ["selnorenDiscount"] = discount,
                ["pointCalcResult"] = new JObject { ["availablePoints"] = AvailablePoints(order), ["pointRate"] = rate },
            });
        }

        private Order FindOrder(string id) =>
            _orders.LastOrDefault(o => string.Equals(o.Id, id, StringComparison.OrdinalIgnoreCase)
                                       || string.Equals(o.MerchantOrderId, id, StringComparison.OrdinalIgnoreCase));

        private JObject FindCustomer(string phone, string passId) =>
            _customers.FirstOrDefault(c => (!string.IsNullOrEmpty(phone) && (string)c["phone"] == phone)
                                           || (!string.IsNullOrEmpty(passId) && (string)c["passId"] == passId));

        private static ServerResponse Error(int status, string message) =>
            ServerResponse.Json(new JObject { ["error"] = message }, status);
    }
}
