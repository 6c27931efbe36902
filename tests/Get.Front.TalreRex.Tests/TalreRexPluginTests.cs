/*
 * Runs the TalreRex loyalty plug-in end to end. Each test starts a host from the plug-in's config
 * file, types cashier commands and answers into it, and checks the printed text and the balances
 * the loyalty server keeps for the member. Start stores the host in _host so Dispose can release
 * it after the test. NewOrderWithGuest and PayPointsThenFailClose build the starting states that
 * several tests share. Points and wallet payments are taken from the member at close, and storno,
 * deletion, removing a processed payment or a split give them back. Tests in the assembly run one
 * at a time.
 */
using System;
using Plugins.Tests;
using Servers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Get.Front.TalreRex.Tests
{
    /// <summary>
    /// Drives the TalreRex plug-in through the host stand-in with typed commands against the TalreRex server
    /// stand-in. Member TR1001 starts with 400 points at 0.5 (200 AED of rewards) and 300 AED in the wallet;
    /// TR1002 has nothing. Product 1001 costs 250, 1003 costs 120.
    /// </summary>
    public sealed class TalreRexPluginTests : IDisposable
    {
        /// <summary>
        /// The member NewOrderWithGuest searches for by default and whose account the balance
        /// asserts read.
        /// </summary>
        private const string Member = "TR1001";
        /// <summary>
        /// Set by Start. A test that starts a second host must dispose the first one itself,
        /// because Dispose only sees the last host.
        /// </summary>
        private PluginTestHost _host;

        /// <summary>
        /// Builds a host on the plug-in's config file. When editConfig is given, it rewrites the
        /// config text before the plug-in reads it; the wrong-password test uses this to swap the
        /// stored password.
        /// </summary>
        private PluginTestHost Start(Func<string, string> editConfig = null) =>
            _host = new PluginTestHost("Get.Front.TalreRex.Config.json", typeof(TalreRexPlugin).Assembly, editConfig);

        /// <summary>
        /// The loyalty server module among the host's servers, read for reward and wallet amounts
        /// after close, storno or delete.
        /// </summary>
        private TalreRexServer Server => _host.Servers.Module<TalreRexServer>();

        /// <summary>A new order; the add-guest question answered yes, the search text, the first member found.</summary>
        private string NewOrderWithGuest(string search = Member) => _host.Run("order new", "y", search, "1");

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards. The null check
        /// covers a test that failed before Start.
        /// </summary>
        public void Dispose() => _host?.Dispose();

        // ---- jobs ----

        [Fact]
        public void Start_RegistersPaymentSystemsButtonsAndSubscriptions()
        {
            // The startup output is drained first, so the version notification is checked before
            // any command adds text.
            Assert.Contains("[notification] Get.Front.TalreRex: Плагин TalreRex версии", Start().TakeOutput());
            Assert.Contains("Настройки плагина лояльности", _host.Run("button menu TalreRex"));
            // A new order triggers the add-guest confirmation, shown here with no answer given.
            Assert.Contains("[confirm] TalreRex: Добавление гостя", _host.Run("order new"));
            _host.Run("order add 1001");
            // With no guest on the order, the order button's first choice is adding one. Once a
            // guest is attached, that choice becomes the balance check (see the split tests).
            Assert.Contains("[1] Добавление гостя", _host.Run("button order TalreRex"));
            // Both loyalty payment types refuse an order that has no guest.
            Assert.Contains("Гость не найден в обрабатываемом заказе", _host.Run("pay LanlaRa Loyalty"));
            Assert.Contains("Гость не найден в обрабатываемом заказе", _host.Run("pay LanlaRa Wallet"));
        }

        [Fact]
        public void Settings_SavedChangeReauthorizes()
        {
            Start();
            // Choice 1 opens the settings editor. Each later input is a Key=value edit, and the
            // empty one ends editing. The base URL is set to the servers' own address without its
            // trailing slash.
            var output = _host.Run("button menu TalreRex", "1", "BaseUrl=" + _host.Servers.BaseUrl.TrimEnd('/'), "");
            Assert.Contains("Settings saved: BaseUrl", output);
            Assert.Contains("Настройки успешно обновлены", output);
        }

        [Fact]
        public void AddGuest_OnNewOrderAndFromPaymentScreen()
        {
            Start();
            // 400 points at 0.5 each give the 200.0 AED shown beside the 300.0 AED wallet.
            Assert.Contains("Баланс гостя: 200.0 AED бонусами (400.0 баллов), на кошельке 300.0 AED.", NewOrderWithGuest());
            Assert.Contains("customer Ahmed Karimov", _host.Run("orders"));

            // The second order gets its guest from the payment-screen button instead: choice 1,
            // the search text, then the first match, member TR1002.
            _host.Run("order new");
            _host.Run("order add 1001");
            _host.Run("payscreen");
            var output = _host.Run("button payment TalreRex", "1", "karimova", "1");
            Assert.Contains("[1] Layla Karimova, карта TR1002", output);
            Assert.Contains("customer Layla Karimova", _host.Run("orders"));
        }

        [Fact]
        public void CheckBalanceAndRemoveGuest_FromOrderButton()
        {
            Start();
            _host.Run("order new");
            // Adding the guest from the order button takes the same three answers: choice 1, the
            // search text and the first match.
            _host.Run("button order TalreRex", "1", "ahmed@example.com", "1");
            // With a guest attached, choice 1 shows the balance and choice 2 removes the guest.
            // After removal the order lists no customer and the button offers adding one again.
            Assert.Contains("[popup] TalreRex: Баланс гостя: 200.0 AED", _host.Run("button order TalreRex", "1"));
            Assert.Contains("Гость успешно удален", _host.Run("button order TalreRex", "2"));
            Assert.DoesNotContain("customer", _host.Run("orders"));
            Assert.Contains("[1] Добавление гостя", _host.Run("button order TalreRex"));
        }

        [Fact]
        public void PayWithPoints_DeductedAtCloseAndRefundedByStorno()
        {
            Start();
            NewOrderWithGuest();
            _host.Run("order add 1001");
            // The prompt caps the amount at the 200.0 AED the points are worth. 100 is entered,
            // and cash covers the other 150 of the 250 order.
            Assert.Contains("Введите сумму (не более 200.0 AED)", _host.Run("pay LanlaRa Loyalty", "100"));
            _host.Run("pay Cash");
            // The points are deducted here at close, not when the payment was added.
            Assert.Contains("Операция списания бонусов успешно завершена", _host.Run("close"));
            Assert.Equal(200m - 100m + 150m, Server.RewardAmount(Member)); // 150 accrued on the part not paid by points

            // Storno gives back the 100 points paid. The asserted 350 is 250 plus that 100, so the
            // 150 accrued at close is not taken back by storno.
            Assert.Contains("Возврат бонусов гостю успешно выполнен", _host.Run("storno 1"));
            Assert.Equal(350m, Server.RewardAmount(Member));
        }

        [Fact]
        public void PayFromWallet_DeductedAtCloseAndRefundedByStorno()
        {
            Start();
            NewOrderWithGuest();
            _host.Run("order add 1001");
            // The wallet payment stays New in the order until close.
            Assert.Contains("LanlaRa Wallet 100.00 New", _host.Run("pay LanlaRa Wallet", "100"));
            _host.Run("pay Cash");
            Assert.Contains("Оплата с кошелька по заказу №1 успешно проведена", _host.Run("close"));
            // The wallet falls from 300 to 200 at close, and storno restores the 300.
            Assert.Equal(200m, Server.TopupBalance(Member));

            Assert.Contains("Возврат средств на кошелек гостя успешно выполнен", _host.Run("storno 1"));
            Assert.Equal(300m, Server.TopupBalance(Member));
        }

        [Fact]
        public void Accrual_OnClose_WrittenOffWhenOrderDeleted()
        {
            Start();
            NewOrderWithGuest();
            // Product 1003 costs 120 and is paid wholly in cash, so all 120 is accrued: 200
            // becomes 320.
            _host.Run("order add 1003");
            _host.Run("pay Cash");
            Assert.Contains("Бонусы по заказу №1 успешно начислены", _host.Run("close"));
            Assert.Equal(320m, Server.RewardAmount(Member));

            // Deleting the closed order writes off the 120 accrued, bringing the balance back to
            // 200.
            Assert.Contains("Начисленные по заказу №1 бонусы успешно списаны", _host.Run("delete 1"));
            Assert.Equal(200m, Server.RewardAmount(Member));
        }

        [Fact]
        public void PaymentScreen_TooSmallOrderTold()
        {
            Start();
            NewOrderWithGuest();
            // The empty order's payment screen is refused with a popup about the minimum sum. Once
            // 1003 (120) is added the screen opens without a popup, so the minimum lies above 0
            // and at most 120.
            Assert.Contains("[popup] TalreRex: Сумма заказа меньше минимальной", _host.Run("payscreen"));
            _host.Run("order add 1003");
            var output = _host.Run("payscreen");
            Assert.DoesNotContain("[popup]", output);
            Assert.Contains("payment screen: order #1 total 120.00", output);
        }

        [Fact]
        public void SplitByCashRegisters_RefundsSourceAndCopiesGuest()
        {
            Start();
            // 200 plus 200 accrued on order 2, minus the 20 deducted from order 1, gives 380.
            PayPointsThenFailClose();
            Assert.Equal(380m, Server.RewardAmount(Member));

            // Order #2 already exists, so the split parts become #3 and #4. The split gives back
            // the 20 deducted from the source, raising the balance from 380 to 400.
            Assert.Contains("order #1 split by cash registers into #3, #4", _host.Run("split 1 2"));
            Assert.Equal(400m, Server.RewardAmount(Member));
            _host.Run("order select 3");
            // The first button choice on #3 is the balance check, so the guest was copied to the
            // split part.
            Assert.Contains("[1] Получение баланса гостя", _host.Run("button order TalreRex"));
        }

        /// <summary>
        /// Order 1 gets 20 in points and 230 from the wallet; order 2 of the same member then spends the whole wallet
        /// (and accrues 200), so closing order 1 deducts the points but stops at the wallet payment.
        /// </summary>
        private void PayPointsThenFailClose()
        {
            // Order 1 costs 250: 20 from points and 230 from the wallet. It is left unclosed.
            NewOrderWithGuest();
            _host.Run("order add 1001");
            _host.Run("pay LanlaRa Loyalty", "20");
            _host.Run("pay LanlaRa Wallet", "230");
            // Order 2 holds two of 1001 (500). Its 300 empties the wallet, and cash pays the other
            // 200, on which 200 is accrued at close.
            NewOrderWithGuest();
            _host.Run("order add 1001 2");
            _host.Run("pay LanlaRa Wallet", "300");
            _host.Run("pay Cash");
            _host.Run("close");
            // Closing order 1 deducts its 20 points, then stops at the wallet payment because the
            // wallet is now empty.
            _host.Run("order select 1");
            Assert.Contains("[payment error] LanlaRa Wallet: Баланс кошелька гостя равен 0.", _host.Run("close"));
        }

        // ---- error paths ----

        [Fact]
        public void Settings_WrongPasswordReported()
        {
            Start();
            // A wrong password in the editor reports the service's sign-in error, and the success
            // message never appears.
            var output = _host.Run("button menu TalreRex", "1", "Password=wrong", "");
            Assert.Contains("Ошибка при обновлении настроек плагина: The user name or password is incorrect.", output);
            Assert.DoesNotContain("Настройки успешно обновлены", output);
        }

        [Fact]
        public void AddGuest_WrongLoginInConfigOrUnknownMember_NoGuest()
        {
            // The stored password is replaced before the plug-in reads the config, so the first
            // service call fails sign-in.
            Start(config => config.Replace("talre-pass", "wrong"));
            _host.Run("order new");
            Assert.Contains("[error popup] The user name or password is incorrect.", _host.Run("button order TalreRex", "1", Member));
            // Start overwrites _host, so the first host is disposed here before the second one
            // starts.
            _host.Dispose();

            Start();
            // Searching for text that no member matches leaves the order without a customer.
            Assert.Contains("Гостя не удалось найти или добавить автоматически", _host.Run("order new", "y", "nobody"));
            Assert.DoesNotContain("customer", _host.Run("orders"));
        }

        [Fact]
        public void PointsAmount_CappedByOrderSumAndBalance()
        {
            Start();
            NewOrderWithGuest();
            _host.Run("order add 1003");
            // On an order of 120, 150 is asked and 120 is taken, capped by the order sum.
            Assert.Contains("payments: LanlaRa Loyalty 120.00 New", _host.Run("pay LanlaRa Loyalty", "150"));
            _host.Run("unpay LanlaRa Loyalty");
            _host.Run("order add 1001");
            // The order is now 370. 1000 is asked and 200 is taken, capped by what the points are
            // worth.
            Assert.Contains("payments: LanlaRa Loyalty 200.00 New", _host.Run("pay LanlaRa Loyalty", "1000"));
        }

        [Fact]
        public void WalletPayment_EmptyWalletRemoved()
        {
            Start();
            // TR1002 has an empty wallet, so a wallet payment added with no amount is announced as
            // removed and the order keeps no payment.
            NewOrderWithGuest("TR1002");
            _host.Run("order add 1003");
            var output = _host.Run("pay LanlaRa Wallet");
            Assert.Contains("Оплата будет удалена", output);
            Assert.Contains("payments: none", output);
        }

        [Fact]
        public void DeletingProcessedPointsPayment_RefundsIt()
        {
            Start();
            PayPointsThenFailClose();
            // Removing the processed 20-point payment from the stuck order refunds it, from 380
            // back to 400.
            Assert.Contains("Возврат бонусов гостю успешно выполнен", _host.Run("unpay LanlaRa Loyalty"));
            Assert.Equal(400m, Server.RewardAmount(Member));
        }

        [Fact]
        public void Settings_ServiceDown_ToldAsConnectionError()
        {
            Start();
            // Disposing the servers stops the service. Saving settings then fails on the
            // connection and is reported with the connection message, not the settings-update
            // error.
            _host.Servers.Dispose();
            var output = _host.Run("button menu TalreRex", "1", "Password=new-pass", "");
            Assert.Contains("Ошибка при получении ответа от сервиса TalreRex", output);
            Assert.DoesNotContain("Ошибка при обновлении настроек плагина", output);
            Assert.DoesNotContain("Настройки успешно обновлены", output);
        }

        [Fact]
        public void Settings_BaseUrlWithWrongPath_StatusOfTheAnswerTold()
        {
            Start();
            // An extra path segment after the servers' base URL makes the service answer 404, and
            // the message carries that status.
            var output = _host.Run("button menu TalreRex", "1", "BaseUrl=" + _host.Servers.BaseUrl + "loyalty", "");
            Assert.Contains("Ошибка при обновлении настроек плагина: Response message for", output);
            Assert.Contains("status code = NotFound", output);
        }

        /// <summary>A base URL on the API path gets the sign-in itself an authorization denial.</summary>
        [Fact]
        public void AddGuest_SignInDenied_ToldWithoutEndlessRetries()
        {
            Start();
            // Saved through the editor, so this host's later calls go to that path.
            _host.Run("button menu TalreRex", "1", "BaseUrl=" + _host.Servers.BaseUrl + "api/Sentinel", "");
            _host.Run("order new");
            // The command returns with the denial popup, showing that the failed sign-in ends the
            // attempt.
            Assert.Contains("[error popup] {\"Message\":\"Authorization has been denied for this request.\"}",
                _host.Run("button order TalreRex", "1", Member));
        }

        [Fact]
        public void AddGuest_SearchTextWithQuotes_ReachesTheService()
        {
            Start();
            // The search text keeps its own double quotes and still finds member TR1002.
            Assert.Contains("[1] Layla Karimova, карта TR1002", _host.Run("order new", "y", "\"+971 55 765 4321\"", "1"));
            Assert.Contains("customer Layla Karimova", _host.Run("orders"));
        }

        [Fact]
        public void BalanceAndSearch_ServiceDown_FailureTold()
        {
            Start();
            NewOrderWithGuest();
            // With the service stopped, the balance check is reported as a failed-operation
            // notification, not a popup.
            _host.Servers.Dispose();
            var output = _host.Run("button order TalreRex", "1");
            Assert.Contains("[error] Get.Front.TalreRex: Не удалось выполнить операцию", output);
            Assert.DoesNotContain("[error popup]", output);

            // Choice 2 removes the guest, so the next choice 1 is adding a guest, whose search
            // then fails with a popup.
            _host.Run("button order TalreRex", "2");
            Assert.Contains("[error popup] Гостя не удалось найти или добавить автоматически", _host.Run("button order TalreRex", "1", Member));
        }

        [Fact]
        public void SplitByCashRegisters_ServiceDown_RefundFailureToldAndGuestCopied()
        {
            Start();
            PayPointsThenFailClose();
            // Splitting with the service stopped makes the refund of the 20 points fail and say
            // so, yet #3 still carries the guest.
            _host.Servers.Dispose();
            Assert.Contains("При возврате бонусов произошла ошибка", _host.Run("split 1 2"));
            _host.Run("order select 3");
            Assert.Contains("[1] Получение баланса гостя", _host.Run("button order TalreRex"));
        }

        [Fact]
        public void SplitByCashRegisters_ServiceDownWithWalletCharged_RefundFailureToldAndGuestCopied()
        {
            Start();
            NewOrderWithGuest();
            _host.Run("order add 1001");
            // Order 1 (250) gets 100 from the wallet and 150 from points. Order 2 then spends 180
            // of the 200 AED in points and closes.
            _host.Run("pay LanlaRa Wallet", "100");
            _host.Run("pay LanlaRa Loyalty", "150");
            NewOrderWithGuest();
            _host.Run("order add 1002");
            _host.Run("pay LanlaRa Loyalty", "180");
            _host.Run("close");
            _host.Run("order select 1");
            // Closing order 1 takes the wallet's 100 (300 down to 200), then refuses the points:
            // only 20 is left after order 2's 180, below the 150 entered.
            Assert.Contains("[payment error] LanlaRa Loyalty: Максимальная сумма бонусов для оплаты (20.0) меньше введенной", _host.Run("close"));
            Assert.Equal(200m, Server.TopupBalance(Member));

            _host.Servers.Dispose();
            // With the service stopped, the split's refund fails and is reported, and the guest is
            // still copied to #3.
            Assert.Contains("При возврате бонусов произошла ошибка", _host.Run("split 1 2"));
            _host.Run("order select 3");
            Assert.Contains("[1] Получение баланса гостя", _host.Run("button order TalreRex"));
        }
    }
}
