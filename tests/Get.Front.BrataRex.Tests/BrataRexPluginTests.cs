/*
 * Tests of the BrataRex plug-in. Each test starts a PluginTestHost over the plug-in's config file
 * and assembly, types console-like commands through Run, and checks the returned text against
 * UIResources strings and what the BrataRexServer loopback module recorded. Most tests first build
 * a 370 order and add the guest by card through OrderWithGuest; that guest has a balance of 500.
 * Tests that need the service to fail do one of two things. They drop the loopback servers around
 * a close and start new ones on the same port, or they point BaseUrl at a listener that never
 * answers.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Get.Front.BrataRex.Localization;
using Get.Front.BrataRex.Services;
using Plugins.Tests;
using Servers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Get.Front.BrataRex.Tests
{
    public class BrataRexPluginTests
    {
        private const string ConfigFile = "Get.Front.BrataRex.Config.json";
        private const string Mobile = "79161234567";
        /// <summary>
        /// A card is the guest's mobile followed by '#'. A card in that shape whose phone the
        /// server doesn't know takes the not-found path, and a malformed one like "12345#" takes
        /// the format path.
        /// </summary>
        private const string Card = Mobile + "#";
        /// <summary>
        /// The payment type used for bonus payments in the pay and unpay commands. It is also the
        /// title in the bonus report that is checked through CafeSessionReportData.
        /// </summary>
        private const string Bonus = "BrataRex Bonus";

        /// <summary>
        /// When editConfig is given, it receives the config text and returns the text to use. The
        /// silent-server test uses it to swap BaseUrl.
        /// </summary>
        private static PluginTestHost Start(Func<string, string> editConfig = null) =>
            new PluginTestHost(ConfigFile, typeof(ServiceFactory).Assembly, editConfig);

        /// <summary>
        /// Reads the balance from the loopback server rather than from the plug-in, so it shows
        /// what was actually written off or refunded.
        /// </summary>
        private static int? Balance(PluginTestHost host) => host.Servers.Module<BrataRexServer>().BalanceOf(Mobile);

        /// <summary>A new order with a burger (250) and a coffee (120) and the guest added by the card.</summary>
        private static string OrderWithGuest(PluginTestHost host)
        {
            host.Run("order new");
            host.Run("order add 1001");
            host.Run("order add 1003");
            // With no guest on the order, option 1 of the button adds one from the card, and the
            // output holds AddGuestResult. Once a guest is on the order, option 1 checks the
            // balance and option 2 removes the guest.
            return host.Run("button BrataRex", "1", Card);
        }

        /// <summary>Closes the current order (paid in cash) while the servers are down, then starts them again.</summary>
        private static LoopbackServers CloseWhileServersDown(PluginTestHost host, out string output)
        {
            host.Run("pay Cash");
            // After the servers are disposed, the close that follows can't reach BrataRex, so the
            // order is left unsent.
            host.Servers.Dispose();
            output = host.Run("close");
            // New servers on the same port keep the plug-in's BaseUrl valid. The caller disposes
            // them and finds the resent order in their Orders.
            return new LoopbackServers(host.Servers.Port);
        }

        [Fact]
        public void Start_TellsItStartedAndResendsClosedOrdersNotSent()
        {
            using (var host = Start())
            {
                Assert.Contains(string.Format(UIResources.PluginStarted, "BrataRex", typeof(ServiceFactory).Assembly.GetName().Version), host.TakeOutput());
                OrderWithGuest(host);
                using (var servers = CloseWhileServersDown(host, out _))
                {
                    // Disposing the plug-in and loading it again runs its start-up. The start-up
                    // sends the order that the failed close left unsent.
                    host.Host.Plugin.Dispose();
                    host.Host.LoadPlugin(typeof(ServiceFactory).Assembly);

                    Assert.Contains(UIResources.OrderSended, host.TakeOutput());
                    Assert.Equal(Mobile, (string)servers.Module<BrataRexServer>().Orders.Single()["mobile"]);
                }
            }
        }

        [Fact]
        public void Settings_SavedPinAndLoginAreCheckedAndTold()
        {
            using (var host = Start())
            {
                // Option 1 opens the settings input, each Name=value answer sets one setting, and
                // the empty answer ends the input.
                var output = host.Run("button BrataRex", "1", "Pin=1111", "BaseUrl=" + host.Servers.BaseUrl.TrimEnd('/'), "");

                Assert.Contains("Settings saved: Pin = 1111, BaseUrl = " + host.Servers.BaseUrl.TrimEnd('/'), output);
                // Assert.Single over the output lines fails both when the success text is missing
                // and when it appears more than once.
                Assert.Single(output.Split('\n'), line => line.Contains(UIResources.SettingsUpdatedSuccess));
            }
        }

        [Fact]
        public void AddGuest_CardPhoneIsLookedUpAndTheGuestStoredOnTheOrder()
        {
            using (var host = Start())
            {
                // 101 is the user id the server gives for Mobile. ClosedOrder_IsSentWithItsLines
                // finds the same id as user_id on the sent order.
                Assert.Contains(string.Format(UIResources.AddGuestResult, Mobile, 101), OrderWithGuest(host));
                Assert.Contains(UIResources.CheckBalance, host.Run("button BrataRex"));
            }
        }

        [Fact]
        public void CheckBalanceAndRemoveGuest()
        {
            using (var host = Start())
            {
                OrderWithGuest(host);

                Assert.Contains(string.Format(UIResources.CheckBalanceResult, 500), host.Run("button BrataRex", "1"));
                Assert.Contains(UIResources.RemoveGuestSuccess, host.Run("button BrataRex", "2"));
                Assert.Contains(UIResources.AddGuest, host.Run("button BrataRex"));
            }
        }

        [Fact]
        public void PaymentScreen_OffersTheWholeBalanceAsBonusPayment()
        {
            using (var host = Start())
            {
                OrderWithGuest(host);
                host.Run("order add 1001");

                // The extra burger makes the order 250 + 250 + 120 = 620, more than the 500
                // balance. So the whole 500 is offered, and the "y" answer pays it.
                var output = host.Run("payscreen", "y");

                Assert.Contains(string.Format(UIResources.WantAddBonusPaymentToOrder, 620, 500), output);
                Assert.Contains("paid 500.00", output);
            }
        }

        [Fact]
        public void PayWithBonuses_QuantityIsCappedWrittenOffOnPayAndRefundedOnReturn()
        {
            using (var host = Start())
            {
                OrderWithGuest(host);

                // Asking 400 against the 370 order is capped: the payment shows 369.00, below both
                // the request and the 500 balance.
                Assert.Contains("BrataRex Bonus 369.00", host.Run("pay " + Bonus, "400"));
                host.Run("unpay " + Bonus);
                host.Run("pay " + Bonus, "100");
                host.Run("pay Cash");
                Assert.Contains(UIResources.WriteOffBonusesForOrderSuccess, host.Run("close"));
                // Only the 100 paid after unpaying is written off on close, so 500 − 100 = 400.
                // The storno of order 1 then refunds it back to 500.
                Assert.Equal(400, Balance(host));

                Assert.Contains(UIResources.RefundSuccess, host.Run("storno 1"));
                Assert.Equal(500, Balance(host));
            }
        }

        [Fact]
        public void ClosedOrder_IsSentWithItsLines()
        {
            using (var host = Start())
            {
                OrderWithGuest(host);
                host.Run("order add 1001");
                host.Run("pay Cash");

                Assert.Contains(UIResources.OrderSended, host.Run("close"));
                var order = host.Servers.Module<BrataRexServer>().Orders.Single();
                Assert.Equal(101, (int)order["user_id"]);
                Assert.Equal("Main hall", (string)order["sell_addr"]);
                // item_price holds the line sum, so two burgers give "1001 2 500.0". The lines are
                // sorted before comparing, so their order in order_data doesn't matter. The 0.0#
                // format turns 500 into 500.0.
                Assert.Equal(new[] { "1001 2 500.0", "1003 1 120.0" },
                    order["order_data"].Select(i => $"{i["item_code"]} {(decimal)i["item_count"]:0} {(decimal)i["item_price"]:0.0#}").OrderBy(l => l).ToArray());
            }
        }

        [Fact]
        public void Cheque_BonusReportPrintedAfterReceiptAndReceiptLinkSent()
        {
            using (var host = Start())
            {
                OrderWithGuest(host);
                host.Run("pay " + Bonus, "70");
                host.Run("pay Cash");

                var output = host.Run("close");

                // The receipt text must come before the bonus report in the output of the close.
                Assert.True(output.IndexOf("SALE cheque") < output.IndexOf(string.Format(UIResources.CafeSessionReportData, Bonus)));
                Assert.Contains("=70", output);
                // Only the fixed start of the receipt link sent with the order is checked; the
                // rest of it is not.
                Assert.StartsWith("https://ofd.ru/rec/7701000001/0010670000000001/9999078900000001/1/",
                    (string)host.Servers.Module<BrataRexServer>().Orders.Single()["receipt_link"]);
            }
        }

        [Fact]
        public void CafeSessionClosing_PrintsTheBonusReport()
        {
            using (var host = Start())
            {
                OrderWithGuest(host);
                host.Run("pay " + Bonus, "30");
                host.Run("pay Cash");
                host.Run("close");

                var output = host.Run("session close");

                // Closing the session prints the bonus report on the report printer, and =30 is
                // the bonus paid on the closed order.
                Assert.Contains("[print Report printer]", output);
                Assert.Contains("=30", output);
            }
        }

        [Fact]
        public void SplitByCashRegisters_CopiesTheGuestToTheNewOrders()
        {
            using (var host = Start())
            {
                OrderWithGuest(host);
                // After the split, orders 2 and 3 each answer option 1 with the guest's balance.
                // That shows the guest was copied to both orders.
                host.Run("split 1 2");

                foreach (var number in new[] { 2, 3 })
                {
                    host.Run("order select " + number);
                    Assert.Contains(string.Format(UIResources.CheckBalanceResult, 500), host.Run("button BrataRex", "1"));
                }
            }
        }

        [Fact]
        public void AddGuest_MalformedCardOrUnknownPhoneIsTold()
        {
            using (var host = Start())
            {
                host.Run("order new");

                Assert.Contains(UIResources.IncorrectCardFormat, host.Run("button BrataRex", "1", "12345#"));
                // The phone in this card is unknown to the server, so the server's not-found
                // message reaches the output. The menu still offers AddGuest afterwards, so no
                // guest was stored.
                Assert.Contains("User with mobile 79990000000 not found", host.Run("button BrataRex", "1", "79990000000#"));
                Assert.Contains(UIResources.AddGuest, host.Run("button BrataRex"));
            }
        }

        [Fact]
        public void AddGuest_ServiceNotAnsweringInTimeIsToldAsNoConnection()
        {
            // Port 0 lets the system pick a free port. The listener is started but never accepts
            // or answers, so the plug-in's request waits until it times out, and that timeout
            // gives the no-connection message.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var url = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
                // The regex swaps the BaseUrl value in the config text for the silent listener's
                // address before the plug-in reads it.
                using (var host = Start(c => Regex.Replace(c, "\"BaseUrl\": \"[^\"]*\"", "\"BaseUrl\": \"" + url + "\"")))
                {
                    host.Run("order new");

                    var output = host.Run("button BrataRex", "1", Card);

                    Assert.Contains(UIResources.ErrorReceivingDataFromServiceCheckConnectionAndSettings, output);
                    Assert.Contains(UIResources.UnableFindOrAddGuest, output);
                }
            }
            finally
            {
                // The listener is stopped in finally, so its port is freed even when an assertion
                // throws.
                silent.Stop();
            }
        }

        [Fact]
        public void Pay_MoreThanTheBalanceIsRefused()
        {
            using (var host = Start())
            {
                OrderWithGuest(host);
                host.Run("pay " + Bonus, "300");
                host.Run("pay Cash");
                OrderWithGuest(host);
                host.Run("pay " + Bonus, "300");
                host.Run("pay Cash");
                host.Run("order select 1");
                host.Run("close");
                // Both 300 payments are accepted while the balance is still 500. Closing order 1
                // writes off 300 and leaves 200. Closing order 2 is then refused with 200
                // available against 300 asked, and the balance stays at 200.
                host.Run("order select 2");

                Assert.Contains(string.Format(UIResources.MaxBonusSumLessThanSpecified, 200, 300), host.Run("close"));
                Assert.Equal(200, Balance(host));
            }
        }

        [Fact]
        public void FailedSend_IsToldAndResentFromThePluginsMenu()
        {
            using (var host = Start())
            {
                OrderWithGuest(host);
                using (var servers = CloseWhileServersDown(host, out var output))
                {
                    Assert.Contains(UIResources.OrderNotSended, output);

                    // At this point option 2 of the button resends the unsent order, and the
                    // server then holds that one order. A second resend sends nothing more.
                    Assert.Contains(UIResources.OrderSended, host.Run("button BrataRex", "2"));
                    Assert.Single(servers.Module<BrataRexServer>().Orders);
                    Assert.DoesNotContain(UIResources.OrderSended, host.Run("button BrataRex", "2"));
                }
            }
        }

        [Fact]
        public void Settings_WrongPinOrLoginIsTold()
        {
            using (var host = Start())
            {
                // The pin 999 is rejected and nothing is saved. The pin 12345 gets past the pin
                // check, so the next run reaches the login check, where the wrong password fails.
                var output = host.Run("button BrataRex", "1", "Pin=999", "");
                Assert.Contains(UIResources.IncorrectPin, output);
                Assert.DoesNotContain(UIResources.SettingsUpdatedSuccess, output);

                output = host.Run("button BrataRex", "1", "Pin=12345", "Password=wrong", "");
                Assert.Contains("Incorrect username or password", output);
                Assert.Contains(UIResources.ErrorСheckingUpdatedSettings, output);
                Assert.DoesNotContain(UIResources.SettingsUpdatedSuccess, output);
            }
        }
    }
}
