/*
 * Runs the smart-scanner plug-in through a host. It covers menu export to the scanner server (on a
 * timer or from the menu chooser), cheque data sent at close, settings saving, and launching the
 * scanner app from the order and menu buttons. Start resets the plug-in's static validity flag and
 * timer field before each host, then rewrites the config to point at the app AppPath finds and to
 * switch the export timer. The export runs asynchronously, so tests wait for its printed result
 * with WaitFor, or sleep a fixed second when no result is printed, before reading what the servers
 * received.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Get.Plugin.SmartScanner.Helpers;
using Get.Plugin.SmartScanner.Services;
using Newtonsoft.Json.Linq;
using Plugins.Tests;
using Servers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Get.Plugin.SmartScanner.Tests
{
    public class SmartScannerPluginTests
    {
        private const string ConfigFile = "SmartScannerPlugin.Config.json";
        /// <summary>
        /// The message printed when an export finishes, which WaitFor looks for.
        /// </summary>
        private const string MenuExported = "Выгрузка номенклатуры успешно завершена!";
        /// <summary>
        /// The ids of the two alcohol products and the vodka portion dish, which the export and
        /// receipts are checked against.
        /// </summary>
        private const string Vodka = "5d000000-0000-4000-8000-000000002001";
        private const string Rum = "5d000000-0000-4000-8000-000000002002";
        private const string VodkaPortion = "5d000000-0000-4000-8000-000000002101";

        /// <summary>
        /// Starts the plug-in with its config pointed at the test servers and at the scanner app stand-in; the menu
        /// timer is off unless <paramref name="timer"/>. The plug-in's static state starts afresh, as in a new host
        /// process.
        /// </summary>
        private static PluginTestHost Start(bool timer = false, Func<JObject, JObject> edit = null)
        {
            // Reset to true so invalid settings saved by an earlier test do not carry into this
            // host.
            PluginSettingsHelper.IsConfigValid = true;
            // Clearing the static timer field through reflection means this host does not find a
            // timer left by an earlier host.
            typeof(MenuSyncService).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return new PluginTestHost(ConfigFile, typeof(MenuSyncService).Assembly, text =>
            {
                var config = JObject.Parse(text);
                // The app path and timeout are set first and edit runs after them, so a test's
                // edit can override either.
                config["SmartScannerAppPath"] = AppPath();
                // 60 turns the timer on, while 0 leaves the export to the menu chooser.
                config["ExportTimeout"] = timer ? 60 : 0;
                // When edit is null or returns null, the prepared config is kept.
                return (edit?.Invoke(config) ?? config).ToString();
            });
        }

        private static string AppPath()
        {
            // Walks up from the test output folder to the first ancestor that holds
            // stubs/ScannerApp/WriteOffClient, and throws if it reaches the root without finding
            // one.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "stubs", "ScannerApp", "WriteOffClient");
                if (File.Exists(path))
                    return path;
            }
            throw new FileNotFoundException("scanner app stand-in");
        }

        /// <summary>What the host printed until <paramref name="text"/> appeared (the menu export runs asynchronously).</summary>
        private static string WaitFor(PluginTestHost host, string text, string output = "")
        {
            var watch = Stopwatch.StartNew();
            // Polls every 50 ms for up to 20 s, adding each new chunk of host output. The seed
            // output lets text printed by the triggering command count, and after the time runs
            // out the assertion fails with everything gathered.
            while (!output.Contains(text) && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
                output += host.TakeOutput();
            }
            Assert.Contains(text, output);
            return output;
        }

        /// <summary>
        /// Searches items and modifiers together. Single throws when the code is missing or appears
        /// twice.
        /// </summary>
        private static JObject Product(JObject menu, string number) =>
            (JObject)menu["items"].Concat(menu["modifiers"]).Single(p => (string)p["code"] == number);

        [Fact]
        public void Start_RegistersServicesAndExportsTheMenuOnTheTimer()
        {
            using (var host = Start(timer: true))
            {
                // With ExportTimeout at 60 the export starts without any command, and the server
                // then holds the seven menu items.
                var output = WaitFor(host, MenuExported);

                Assert.Contains("Плагин SmartScannerPlugin успешно запущен", output);
                Assert.Equal(7, host.Servers.Module<SmartScannerServer>().Menu["items"].Count());
            }
        }

        [Fact]
        public void MenuExport_FromChooser_SendsProductsAlcoholPartsAndPaymentTypes()
        {
            using (var host = Start())
            {
                // Chooser option 1 starts the export, and its own output seeds the wait.
                WaitFor(host, MenuExported, host.Run("button menu SmartScannerPlugin", "1"));

                var menu = host.Servers.Module<SmartScannerServer>().Menu;
                Assert.Equal(new[] { "3001", "3002" }, menu["modifiers"].Select(m => (string)m["code"]));
                Assert.Equal(new[] { Vodka, Rum }, menu["alcoProducts"].Select(a => (string)a["guid"]));
                Assert.Contains("Cash", menu["currencies"].Select(c => (string)c["title"]));
                // Product 2101 is a portion whose alcohol part is 50.00 of vodka.
                var portion = Product(menu, "2101");
                Assert.True((bool)portion["isPortion"]);
                Assert.Equal(JArray.Parse($"[{{\"productGuid\":\"{Vodka}\",\"volume\":50.00}}]"), portion["alcoParts"], JToken.EqualityComparer);
                // The cocktail's chart also lists syrup, which is no alcohol product; an expired chart is not served.
                Assert.Equal(JArray.Parse($"[{{\"productGuid\":\"{Rum}\",\"volume\":40.00}}]"), Product(menu, "2102")["alcoParts"], JToken.EqualityComparer);
                Assert.Empty(Product(menu, "1001")["alcoParts"]);
                // No back-office session remains once the export is done.
                Assert.Empty(host.Servers.Module<BackOfficeServer>().Sessions);
            }
        }

        [Fact]
        public void Settings_SavedClientsRebuiltAndTold()
        {
            using (var host = Start(edit: c => { c["ApiKey"] = "wrong-key"; return c; }))
            {
                // Starts with a wrong key and saves the right one through option 2. The file holds
                // the new key and the next export succeeds, so the clients use it.
                var output = host.Run("button menu SmartScannerPlugin", "2", "ApdUzg=nt-8y1u11q8v4w09k34", "");

                Assert.Contains("Настройки успешно сохранены", output);
                Assert.Contains("ss-2b9f03e6c8d14a77", File.ReadAllText(Path.Combine(host.ConfigsDirectory, ConfigFile)));
                WaitFor(host, MenuExported, host.Run("button menu SmartScannerPlugin", "1"));
            }
        }

        [Fact]
        public void Cheque_ReceiptBeforeAndFiscalNumberAfter_ForSaleRefundAndCorrection()
        {
            using (var host = Start())
            {
                host.Run("order new");
                // Two vodka portions paid in cash make the 400 total checked in the sale's payment
                // lines.
                host.Run("order add 2101 2");
                host.Run("pay Cash");
                Assert.Contains("Чек успешно отправлен", host.Run("close"));
                // Storno makes the refund cheque, and the correction that follows is cheque #3.
                host.Run("storno 1");
                Assert.Contains("CORRECTION cheque #3", host.Run("correction"));

                // Receipts are told apart by mode. The sale keeps fiscal number 1, its dish lines
                // and its payment lines.
                var receipts = host.Servers.Module<SmartScannerServer>().Receipts.Values.ToList();
                var sale = receipts.Single(r => (string)r["mode"] == "sale");
                var refund = receipts.Single(r => (string)r["mode"] == "return");
                Assert.Equal(1, (int)sale["fiscalDocumentNumber"]);
                Assert.Equal(VodkaPortion, (string)sale["receiptLines"][0]["dishGuid"]);
                Assert.Equal(400m, (decimal)sale["paymentLines"][0]["amount"]);
                // The correction of the refund resends its receipt and links the correction's fiscal number.
                Assert.Equal(3, (int)refund["fiscalDocumentNumber"]);
                Assert.Null(refund["receiptLines"]);
            }
        }

        [Fact]
        public void ScannerApp_StartedFromOrderButtonAndChooser()
        {
            // The test counts the lines in the file named by SCANNER_APP_LOG and expects two: one
            // launch from the order button and one from chooser option 3.
            var log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("SCANNER_APP_LOG", log);
            try
            {
                using (var host = Start())
                {
                    host.Run("order new");
                    host.Run("button order SmartScannerPlugin");
                    host.Run("button menu SmartScannerPlugin", "3");

                    var watch = Stopwatch.StartNew();
                    // The launches are not awaited, so the file is polled for up to 10 s.
                    while (File.ReadAllLines(log).Length < 2 && watch.Elapsed < TimeSpan.FromSeconds(10))
                        Thread.Sleep(50);
                    Assert.Equal(2, File.ReadAllLines(log).Length);
                }
            }
            finally
            {
                // The variable is cleared and the file deleted even when an assert fails, so later
                // tests start without them.
                Environment.SetEnvironmentVariable("SCANNER_APP_LOG", null);
                File.Delete(log);
            }
        }

        [Fact]
        public void WrongApiKey_ExportFailureToldAndChequeRefused()
        {
            using (var host = Start(edit: c => { c["ApiKey"] = "wrong-key"; return c; }))
            {
                // The export fails on the wrong key, so no menu reaches the server. At close the
                // cheque is refused as Unauthorized and no receipt is stored.
                WaitFor(host, "Ошибка при выгрузке номенклатуры", host.Run("button menu SmartScannerPlugin", "1"));
                host.Run("order new");
                host.Run("order add 1001");
                host.Run("pay Cash");

                var output = host.Run("close");

                Assert.Contains("[cheque error] Error while execute request: Unauthorized", output);
                Assert.DoesNotContain("SALE cheque", output);
                Assert.Null(host.Servers.Module<SmartScannerServer>().Menu);
                Assert.Empty(host.Servers.Module<SmartScannerServer>().Receipts);
            }
        }

        [Fact]
        public void WrongBackOfficePassword_ToldAndMenuSentWithoutAlcoholParts()
        {
            using (var host = Start(edit: c => { c["PasswordServerApi"] = "wrong"; return c; }))
            {
                // The wrong back-office password is reported, yet the export still finishes,
                // sending 2101 with no alcohol parts.
                var output = WaitFor(host, MenuExported, host.Run("button menu SmartScannerPlugin", "1"));

                Assert.Contains("Wrong login or password", output);
                Assert.Empty(Product(host.Servers.Module<SmartScannerServer>().Menu, "2101")["alcoParts"]);
            }
        }

        [Fact]
        public void EmptyBackOfficePassword_ToldAndMenuNotExported()
        {
            using (var host = Start(edit: c => { c["PasswordServerApi"] = ""; return c; }))
            {
                var output = host.Run("button menu SmartScannerPlugin", "1");
                // No completion message is printed in this case, so the test waits a fixed second
                // before reading late output.
                Thread.Sleep(1000);
                output += host.TakeOutput();

                Assert.Contains("Некорректные значения: PasswordServerApi", output);
                Assert.Null(host.Servers.Module<SmartScannerServer>().Menu);
            }
        }

        [Fact]
        public void MissingAppFile_Told()
        {
            using (var host = Start(edit: c => { c["SmartScannerAppPath"] = "/nonexistent/WriteOffClient"; return c; }))
            {
                var output = host.Run("button menu SmartScannerPlugin", "3");

                // The message names the path with backslash separators.
                Assert.Contains("nonexistent\\WriteOffClient не найден", output);
            }
        }

        [Theory]
        [InlineData("00000000-0000-0000-0000-000000000000", "Некорректные значения: AlcoholTagId")]
        [InlineData("7a000000-0000-4000-8000-0000000000ff", null)]
        public void TagValidation_MissingOrUnknownTagStopsTheExport(string alcoholTagId, string told)
        {
            using (var host = Start())
            {
                // Option 2 tries to save the tag id, then option 1 tries an export. The second
                // case prints no message the test checks, only that nothing is saved or exported.
                var output = host.Run("button menu SmartScannerPlugin", "2", "AlcoholTagId=" + alcoholTagId, "");
                output += host.Run("button menu SmartScannerPlugin", "1");
                Thread.Sleep(1000);
                output += host.TakeOutput();

                Assert.DoesNotContain("Настройки успешно сохранены", output);
                if (told != null)
                    Assert.Contains(told, output);
                Assert.Null(host.Servers.Module<SmartScannerServer>().Menu);
            }
        }
    }
}
