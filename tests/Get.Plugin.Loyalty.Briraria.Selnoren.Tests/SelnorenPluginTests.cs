// Tests of the Selnoren loyalty plug-in, driven through the host stand-in with the commands a cashier
// types and the kiosk's external operations (`extop`), against the Selnoren server stand-in.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Plugins.Tests;
using Servers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Tests
{
    /// <summary>
    /// Each test opens its own host in a using block, so the host and its servers are released when
    /// the test ends, even after a failed assert.
    /// </summary>
    public class SelnorenPluginTests
    {
        /// <summary>
        /// CheckGuest sends this number with a leading plus. The server's points balance is read
        /// back by the number without it.
        /// </summary>
        private const string Phone = "79161110001"; // 300 points, 10% discount, points up to 50% of the order
        /// <summary>
        /// The settings button command. The inputs after it are Key=value edits, ended by an empty
        /// line.
        /// </summary>
        private const string SettingsButton = "button SelnorenLoyaltyPlugin: Настройки";

        /// <summary>
        /// editConfig rewrites the config text before the plug-in reads it. Tests use it to blank
        /// the service name, change the discount type or change the token.
        /// </summary>
        private static PluginTestHost Start(Func<string, string> editConfig = null) =>
            new PluginTestHost("SelnorenLoyaltyPlugin.Config.json", typeof(SelnorenLoyaltyPlugin).Assembly, editConfig);

        private static SelnorenServer Server(PluginTestHost host) => host.Servers.Module<SelnorenServer>();

        /// <summary>Runs a kiosk operation; returns its answer, the last line printed (the servers log requests
        /// on the same console).</summary>
        private static string Op(PluginTestHost host, string operation, string json) =>
            host.Run($"extop SelnorenLoyalty {operation} {json}").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Last();

        /// <summary>A new current order of two burgers and a coffee (620.00); returns its id.</summary>
        private static Guid NewOrder(PluginTestHost host)
        {
            // The order number comes from the host's creation message.
            var number = Regex.Match(host.Run("order new"), @"order #(\d+) created").Groups[1].Value;
            // Two of 1001 and one 1003 make the 620.00 total on which the discount and points
            // figures below are worked out.
            host.Run("order add 1001 2");
            host.Run("order add 1003");
            // The order id is read from that order's line in the orders listing, as its
            // 36-character id.
            return Guid.Parse(Regex.Match(host.Run("orders"), $@"order #{number} .* id ([0-9a-f-]{{36}})").Groups[1].Value);
        }

        /// <summary>
        /// The kiosk identifies the guest by phone with a leading plus, unless another type and
        /// identifier are given.
        /// </summary>
        private static string CheckGuest(PluginTestHost host, Guid orderId, string type = "Phone", string identifier = "+" + Phone) =>
            Op(host, "CheckGuest", $"{{\"identifierType\":\"{type}\",\"identifier\":\"{identifier}\",\"orderId\":\"{orderId}\"}}");

        /// <summary>The kiosk's guest steps before payment: check, discount, points limits.</summary>
        private static void KioskGuest(PluginTestHost host, Guid orderId)
        {
            // HoldAuth needs a checked guest. Without one it answers error 2002, as
            // Kiosk_ErrorsAnswerTheirCodes shows.
            CheckGuest(host, orderId);
            Op(host, "ApplyDiscountsAndGiftedProducts", $"{{\"orderId\":\"{orderId}\",\"isFromNoEditableBasket\":true}}");
            Op(host, "HoldAuth", $"{{\"orderId\":\"{orderId}\"}}");
        }

        [Fact]
        public void Start_RegistersPaymentSystemAndKioskOperations()
        {
            using (var host = Start())
            {
                // TakeOutput returns what startup printed: the plug-in asks to be configured and
                // reports no error.
                var output = host.TakeOutput();
                Assert.Contains("[notification] SelnorenLoyaltyPlugin: Пожалуйста, настройте параметры", output);
                Assert.DoesNotContain("[error]", output);
                // Kiosk version 0.31.0 is at least the minimal 0.30.0, so the plug-in answers
                // compatible, with its own version.
                Assert.Equal("{\"Compatible\":true,\"ExternalPluginVersion\":\"1.0.0.0\"}",
                    Op(host, "InitializeExternalPlugin", "{\"kioskPluginVersion\":\"0.31.0\",\"minimalSupportedKioskPluginVersion\":\"0.30.0\"}"));
                var orderId = NewOrder(host);
                CheckGuest(host, orderId);
                // HoldAuth after CheckGuest answers with the payment type registered for the
                // points.
                Assert.Contains("\"PaymentTypeId\":\"9c000000-0000-4000-8000-000000000005\"", Op(host, "HoldAuth", $"{{\"orderId\":\"{orderId}\"}}"));
            }
        }

        [Fact]
        public void Settings_EditorOffersDiscountTypesAndSaves()
        {
            using (var host = Start())
            {
                // The editor lists the discount types the setting can take. Choosing one by name
                // stores its id, which is checked in the saved config file.
                var output = host.Run(SettingsButton, "Скидка для бонусов Selnoren=Manager discount", "");
                Assert.Contains("SELNOREN discount (d1000000-0000-4000-8000-000000000001), Manager discount (d1000000-0000-4000-8000-000000000002)", output);
                Assert.Contains("[notification] SelnorenLoyaltyPlugin: Настройки успешно сохранены", output);
                Assert.Contains("d1000000-0000-4000-8000-000000000002", File.ReadAllText(Path.Combine(host.ConfigsDirectory, "SelnorenLoyaltyPlugin.Config.json")));
            }
        }

        [Fact]
        public void Settings_EditorHidesTheAuthorizationToken()
        {
            using (var host = Start())
            {
                // The token is shown and logged masked, and the word Bearer never reaches the
                // output.
                var output = host.Run(SettingsButton, "Authorization=Bearer selnoren-new-token", "");
                Assert.Contains("  Authorization = ******", output);
                Assert.Contains("Settings saved: Authorization = ******", output);
                Assert.DoesNotContain("Bearer", output);
            }
        }

        [Fact]
        public void Kiosk_PhoneGuestGetsDiscountAndPaysWithPoints()
        {
            using (var host = Start())
            {
                var orderId = NewOrder(host);
                // A phone guest needs no code verification.
                Assert.Equal("{\"AuthRequiresVerification\":false}", CheckGuest(host, orderId));
                // The wallet balance is 279.0: the 620 order less its 10% discount is 558, and
                // points may pay up to half of that, 279, which is below the 300 held.
                Assert.Contains("\"WalletToReturn\":{\"Balance\":279.0", Op(host, "IdentifyGuest", $"{{\"identifier\":\"+{Phone}\",\"identifierType\":\"Phone\",\"orderId\":\"{orderId}\"}}"));
                // 62.0 is 10% of 620.
                Assert.Contains("\"DiscountSum\":62.0,\"DiscountTypeName\":\"SELNOREN discount\"", Op(host, "ApplyDiscountsAndGiftedProducts", $"{{\"orderId\":\"{orderId}\",\"isFromNoEditableBasket\":true}}"));
                // HoldAuth gives sums in hundredths: 27900 is 279.00.
                Assert.Contains("\"MaxSum\":27900,\"Points\":27900", Op(host, "HoldAuth", $"{{\"orderId\":\"{orderId}\"}}"));
                // A paymentSum of 10000 is 100.00 in points, approved in full.
                Assert.Contains("\"ApprovedSum\":10000", Op(host, "HoldPayment", $"{{\"orderId\":\"{orderId}\",\"paymentSum\":10000,\"paymentSystemKey\":\"SELNOREN BRIRARIA\"}}"));
                var orders = host.Run("orders");
                // The 558.00 total is after the discount, and the points payment stays New until
                // close.
                Assert.Contains("total 558.00", orders);
                Assert.Contains("payment Selnoren Points 100.00 New", orders);
                Assert.Contains("discount SELNOREN discount 62.00", orders);
            }
        }

        [Fact]
        public void Kiosk_CardGuestChecksOutAndCancelsPayment()
        {
            using (var host = Start())
            {
                var orderId = NewOrder(host);
                // The card guest's discount is 31.00, which is 5% of 620.
                CheckGuest(host, orderId, "Card", "SEL-0002");
                Op(host, "ApplyDiscountsAndGiftedProducts", $"{{\"orderId\":\"{orderId}\",\"isFromNoEditableBasket\":true}}");
                Assert.Contains("discount SELNOREN discount 31.00", host.Run("orders"));
                // CheckoutGuest detaches the guest: the discount goes and the server order is
                // cancelled.
                Assert.Equal("{}", Op(host, "CheckoutGuest", $"{{\"orderId\":\"{orderId}\"}}"));
                Assert.DoesNotContain("discount SELNOREN", host.Run("orders"));
                Assert.Equal("cancelled", Server(host).StatusOf(orderId.ToString()));

                // The guest is checked again. CancelPayment's answer echoes the transaction id
                // sent as holdPaymentResponse, and the server order stays cancelled.
                CheckGuest(host, orderId, "Card", "SEL-0002");
                Assert.Contains("\"Status\":\"OK\",\"Messages\":[],\"TransactionId\":\"tx-7\"", Op(host, "CancelPayment", $"{{\"orderId\":\"{orderId}\",\"holdPaymentResponse\":\"tx-7\"}}"));
                Assert.Equal("cancelled", Server(host).StatusOf(orderId.ToString()));
            }
        }

        [Fact]
        public void Kiosk_OrderChangedMovesPointsPaymentToTheNewOrder()
        {
            using (var host = Start())
            {
                // The first order gets the guest, the discount and a 50.00 points hold (5000
                // hundredths).
                var tempId = NewOrder(host);
                KioskGuest(host, tempId);
                Op(host, "HoldPayment", $"{{\"orderId\":\"{tempId}\",\"paymentSum\":5000}}");
                // A second order becomes the current one. OrderChanged moves the points payment
                // and the external data from the first order to it.
                var realId = NewOrder(host);
                Assert.Contains("\"ApprovedSum\":5000", Op(host, "OrderChanged", $"{{\"orderId\":\"{tempId}\",\"newOrderId\":\"{realId}\",\"paymentSystemKey\":\"SELNOREN BRIRARIA\"}}"));
                var orders = host.Run("orders");
                // Order #2 lists its items, then the 50.00 points payment, then the external data
                // line. Exactly one order in the listing has that line, so the data was moved, not
                // copied.
                Assert.Matches(@"order #2 New .*\r?\n(  item .*\r?\n)+  payment Selnoren Points 50\.00 New\r?\n  external SelnorenLoyaltyPluginKey", orders);
                Assert.Single(Regex.Matches(orders, "external SelnorenLoyaltyPluginKey").Cast<Match>());
                // The order the payment left is cancelled on the server.
                Assert.Equal("cancelled", Server(host).StatusOf(tempId.ToString()));

                host.Run("pay Cash");
                host.Run("close");
                // Closing the new order closes it on the server.
                Assert.Equal("closed", Server(host).StatusOf(realId.ToString()));
                // 5% of 452.20 is 22.61, and only 22 is added, so accrual drops the fraction.
                Assert.Equal(300 - 50 + 22, Server(host).PointsOf(Phone)); // 5% of the 452.20 left after discount and points
            }
        }

        [Fact]
        public void Kiosk_NotImplementedOperationsAnswerSo()
        {
            using (var host = Start())
            {
                // Each of these six operations answers the same not-supported error.
                foreach (var operation in new[] { "AddCoupon", "GetImage", "RegisterGuest", "RequestCode", "SelectOffers", "VerifyCode" })
                    Assert.Equal($"error: operation {operation} is not supported", Op(host, operation, "{}"));
            }
        }

        [Fact]
        public void OrderClosed_MarksItClosedOnTheServer()
        {
            using (var host = Start())
            {
                var orderId = NewOrder(host);
                KioskGuest(host, orderId);
                host.Run("pay Cash");
                // Paid in cash, the close marks the server order closed.
                Assert.Contains("order #1 closed", host.Run("close"));
                Assert.Equal("closed", Server(host).StatusOf(orderId.ToString()));
                // 27.90 loses its fraction, just as 22.61 does in the order-change test.
                Assert.Equal(300 + 27, Server(host).PointsOf(Phone)); // 5% of the 558.00 paid
            }
        }

        [Fact]
        public void StornoRefundsAndDeletionCancelsOnTheServer()
        {
            using (var host = Start())
            {
                var closedId = NewOrder(host);
                KioskGuest(host, closedId);
                host.Run("pay Cash");
                host.Run("close");
                // Storno of the closed order marks it refunded and takes back the 27 accrued,
                // leaving 300.
                Assert.Contains("storned by refund order", host.Run("storno 1"));
                Assert.Equal("refunded", Server(host).StatusOf(closedId.ToString()));
                Assert.Equal(300, Server(host).PointsOf(Phone));

                var openId = NewOrder(host);
                KioskGuest(host, openId);
                // #1 is the closed order and #2 the storno's refund order, so the open order is
                // #3. Deleting it cancels it on the server.
                host.Run("delete 3");
                Assert.Equal("cancelled", Server(host).StatusOf(openId.ToString()));
            }
        }

        [Fact]
        public void PaymentSystem_SilentPaymentAcceptedManualRefusedReturnRefunds()
        {
            using (var host = Start())
            {
                var orderId = NewOrder(host);
                // The points type refuses a payment the cashier adds by hand. A payment held
                // through the kiosk is then accepted.
                Assert.Contains("[payment error] Selnoren Points: This payment type support only silent payment", host.Run("pay Selnoren Points 100"));
                KioskGuest(host, orderId);
                // 10000 holds 100.00 in points before cash pays the rest.
                Op(host, "HoldPayment", $"{{\"orderId\":\"{orderId}\",\"paymentSum\":10000}}");
                host.Run("pay Cash");
                host.Run("close");
                Assert.Contains("payment Selnoren Points 100.00 Processed", host.Run("orders"));
                // 222 is 300, minus the 100 spent, plus 22 accrued on 458.00 (22.90 cut to 22).
                Assert.Equal(300 - 100 + 22, Server(host).PointsOf(Phone));

                host.Run("storno 1");
                Assert.Equal("refunded", Server(host).StatusOf(orderId.ToString()));
                // Storno gives back both the 100 spent and the 22 accrued.
                Assert.Equal(300, Server(host).PointsOf(Phone));
            }
        }

        [Fact]
        public void Start_MissingServiceNameAndDiscountTypeAreTold()
        {
            // Blanks the service name and changes the configured discount type id to one the host
            // does not have.
            Func<string, string> edit = c => c.Replace("\"SelnorenLoyalty\"", "\"\"").Replace("000000000001\"", "0000000000ff\"");
            using (var host = Start(edit))
            {
                var output = host.TakeOutput();
                // Both faults are reported at start, and the kiosk operations are not registered,
                // so the host knows no CheckGuest operation.
                Assert.Contains("[error] SelnorenLoyaltyPlugin: Ошибка регистрации ЕКА", output);
                Assert.Contains("[error] SelnorenLoyaltyPlugin: Не найдена скидка типа id=d1000000-0000-4000-8000-0000000000ff", output);
                Assert.Contains("no external operation SelnorenLoyalty/CheckGuest", Op(host, "CheckGuest", "{}"));
            }
        }

        [Fact]
        public void Settings_EmptyRequiredValueIsTold()
        {
            using (var host = Start())
            {
                // Emptying a required value is refused with an error, and nothing is reported as
                // saved.
                var output = host.Run(SettingsButton, "X-Cash-ID Selnoren=", "");
                Assert.Contains("[error] SelnorenLoyaltyPlugin: Не заполнены необходимые параметры конфигурации", output);
                Assert.DoesNotContain("успешно", output);
            }
        }

        [Fact]
        public void Kiosk_ErrorsAnswerTheirCodes()
        {
            using (var host = Start())
            {
                // A fresh id that names no order in the host.
                var unknown = Guid.NewGuid();
                var orderId = NewOrder(host);
                Assert.Equal($"error 2001: Cannot get order by id: {unknown}", CheckGuest(host, unknown));
                Assert.Equal($"error 2001: Cannot get order by id: {unknown}", Op(host, "HoldPayment", $"{{\"orderId\":\"{unknown}\",\"paymentSum\":100}}"));
                // An identifier that matches no guest answers 2002, and so does HoldAuth before
                // any guest is checked. OrderChanged on an order with no external data answers
                // 2003.
                Assert.Equal("error 2002: Guest details not found", Op(host, "IdentifyGuest", $"{{\"identifier\":\"x\",\"identifierType\":\"Phone\",\"orderId\":\"{orderId}\"}}"));
                Assert.Equal("error 2002: Guest details not found", Op(host, "HoldAuth", $"{{\"orderId\":\"{orderId}\"}}"));
                Assert.Equal("error 2003: Cannot get externalData id from order data.", Op(host, "OrderChanged", $"{{\"orderId\":\"{orderId}\",\"newOrderId\":\"{orderId}\"}}"));
                // A numeric identifier type is rejected without a code.
                Assert.Equal("error: Loyalty identifier type must be phone or card only!", Op(host, "CheckGuest", $"{{\"identifierType\":5,\"identifier\":\"x\",\"orderId\":\"{orderId}\"}}"));
                // The server refuses to create the order for this phone number.
                Assert.Equal("error 2001: Error creating order in SELNOREN", CheckGuest(host, orderId, "Phone", "70000000000"));

                // After the guest steps the limit is 27900 hundredths, so the hold of 28000 below
                // is refused.
                KioskGuest(host, orderId);
                // 279 points at most may be spent on this order.
                Assert.Equal("error 2001: Error writing off bonuses", Op(host, "HoldPayment", $"{{\"orderId\":\"{orderId}\",\"paymentSum\":28000}}"));
                // Kiosk version 0.29.0 is below the minimal 0.30.0, so the plug-in answers not
                // compatible.
                Assert.Contains("\"Compatible\":false", Op(host, "InitializeExternalPlugin", "{\"kioskPluginVersion\":\"0.29.0\",\"minimalSupportedKioskPluginVersion\":\"0.30.0\"}"));
            }

            // A new host with a different bearer token fails the server call and answers the
            // order-creation error.
            using (var host = Start(c => c.Replace("Bearer selnoren-stand-in-token", "Bearer wrong")))
                Assert.Equal("error 2001: Error creating order in SELNOREN", CheckGuest(host, NewOrder(host)));
        }
    }
}
