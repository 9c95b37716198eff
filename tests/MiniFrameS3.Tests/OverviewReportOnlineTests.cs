/*
 * Runs overview report requests end to end against the account server process and its GraphQL API.
 * A test logs in with an access ID, grants the report licences in LoginInfo, sends a request from
 * a report tile and breaks off the progress. It then reads what reached the server's JSON files,
 * or writes a finished report there for the app to fetch. ServeReport builds that reply by
 * wrapping lists in settings XML, compressing the text, encoding it with the access ID and
 * splitting it into two items. Each test disposes its own AccountServerProcess at the end.
 */
using System.Xml.Linq;
using Bunit;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;
using MiniFrameS3.Windows.WinUI3.MainFrame.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniFrameS3.Tests
{
    /// <summary>
    /// Overview report requests online, against the account server and GraphQL API stand-ins
    /// (stubs/Servers), behind the licence check: the tests grant the licence themselves.
    /// </summary>
    public class OverviewReportOnlineTests
    {
        /// <summary>
        /// Shared timeout for every WaitForAssertion in this class.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        /// <summary>
        /// The access ID both logs in and keys the encoding of the report data, so ServeReport, the
        /// decoding check and the login must all use this one value.
        /// </summary>
        private const string AccessID = "A1B2C3D4";

        [Fact]
        public void J43_ARequestReachesBothStandInsWithItsSettingsAndIsStillProcessing()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenReportRequest(app, "Hledání v Money podle klíčového slova");
            cut.WaitForElement("#globalsearch_searchtext", Wait);
            cut.InvokeAsync(() => cut.Find("#globalsearch_searchtext").Change("stan"));
            RequestAndBreakOff(cut);

            // The stored report's ReportType must equal the GlobalSearch enum value compared as an
            // integer.
            JToken report = StoredReport(server);
            Assert.Equal((int)OverviewReportTypeEnum.GlobalSearch, (int)report["ReportType"]);
            // The request also leaves a company record on the server; the last entry of the
            // companies file is taken as the one this request wrote.
            JToken company = JArray.Parse(File.ReadAllText(server.RootFile("companies"))).Last;
            // Its contact is decoded with the compile-time security string and must start with the
            // report ID and a semicolon, while its note holds the settings encoded with the access
            // ID.
            string contact = TextCipher.SecurityDecode((string)company["contact"], SharedImplementations.SecurityDefaultCompileTimeString());
            Assert.StartsWith((string)report["ReportID"] + ";", contact);
            Assert.Contains("<searchtext>stan</searchtext>", BaseApplication.APIHelper.DecodeOverviewReportData((string)company["note"], AccessID));

            cut.InvokeAsync(() => cut.Find(".list-grid-record2").Click());
            // The report on the server is still unfinished, so opening the request shows the
            // processing message instead of a card.
            WaitForText(cut, "Zpracování tohoto reportu ještě nebylo na Money serveru dokončeno");
        }

        [Fact]
        public void J50_TheCashBankStateCardReadsTheReportsPartsFromTheServer()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenReportRequest(app, "Stav bankovních účtů a pokladen");
            cut.WaitForElement("#cashbankstate_usepokladny", Wait);
            RequestAndBreakOff(cut);

            // The reply carries two lists, the account and cash rows and the totals by currency,
            // each serialized to JSON inside its XML element.
            ServeReport(server,
                new XElement("stavuctupokladenlist", JsonConvert.SerializeObject(new[] { new StavUctuPokladenRecord { Zkratka = "CS", Popis = "Účet u České spořitelny", Castka = 48250.50m, Mena = "Kč" } })),
                new XElement("stavfinprostredkulist", JsonConvert.SerializeObject(new[] { new StavFinProstredkuRecord { Mena = "Kč", CastkaUcet = 48250.50m, CastkaHotovost = 1200m, CastkaCelkem = 49450.50m } })));

            cut.InvokeAsync(() => cut.Find(".list-grid-record2").Click());
            cut.WaitForAssertion(() => Assert.Contains("/cashbankstatecard?reportid=", app.Navigation.Uri), Wait);
            WaitForText(cut, "Účet u České spořitelny");
            // 48250.50 on the account plus 1200 in cash gives the 49450.50 total, formatted with
            // N2 in the current culture so the check follows the machine's number format.
            Assert.Contains(49450.50m.ToString("N2"), cut.Markup);
        }

        [Fact]
        public void J54_WithoutTheRightToPurchasePricesEachRowOfTheGlobalSearchCardIsMaskedByItsOwnType()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenReportRequest(app, "Hledání v Money podle klíčového slova");
            // The purchase-price right is cleared after the login and before the request, so the
            // card reads it as false.
            BaseApplication.LoginInfo.AR_PorizovaciCeny = false;
            cut.WaitForElement("#globalsearch_searchtext", Wait);
            cut.InvokeAsync(() => cut.Find("#globalsearch_searchtext").Change("stan"));
            RequestAndBreakOff(cut);
            ServeReport(server,
                new XElement("globalsearchrecordlist", JsonConvert.SerializeObject(new[]
                {
                    new { DatumVystaveni = DateTime.Today, Popis = "Stan", ModuleType = (int)MoneyModuleTypeEnum.FakturaPrijata, CenaCelkemSDPH = 1111.11m, CisloDokladu = "FP250001", Mena = "Kč", OdbDodNazev = "Kempy a.s." },
                    new { DatumVystaveni = DateTime.Today, Popis = "Stan", ModuleType = (int)MoneyModuleTypeEnum.FakturaVystavena, CenaCelkemSDPH = 2222.22m, CisloDokladu = "FV250001", Mena = "Kč", OdbDodNazev = "Kempy a.s." },
                })),
                new XElement("globalsearchinfoobject", JsonConvert.SerializeObject(new { ReportCaption = "Hledání", SubReportCaption = "stan", PoznamkaNaKonci = "" })));

            cut.InvokeAsync(() => cut.Find(".list-grid-record2").Click());
            WaitForText(cut, "FV250001");
            // The received invoice row shows its amount masked, the issued invoice row keeps
            // 2222.22, and 1111.11 must appear nowhere in the markup.
            Assert.Contains("***,** Kč", cut.Markup);
            Assert.Contains(2222.22m.ToString("N2") + " Kč", cut.Markup);
            Assert.DoesNotContain(1111.11m.ToString("N2"), cut.Markup);
        }

        /// <summary>
        /// The communication module's report: the card's settings text with the lists, compressed,
        /// encoded with the Přístupové ID and sent in two parts.
        /// </summary>
        private static void ServeReport(AccountServerProcess Server, params XElement[] Lists)
        {
            string content = new XElement("settings", new XElement("main", Lists)).ToString();
            // StringCompressor is found by name through reflection; if the type or method is
            // renamed, GetType or GetMethod returns null and the test fails with a
            // NullReferenceException.
            string compressed = (string)typeof(BaseApplication).Assembly.GetType("MiniFrameS3.Components.Shared.StringCompressor").GetMethod("CompressString").Invoke(null, new object[] { content });
            string encoded = BaseApplication.APIHelper.EncodeOverviewReportData(compressed, AccessID);
            JObject data = JObject.Parse(File.ReadAllText(Server.DataFile));
            // State 2 and the encoded items are written into the first stored report, so the next
            // open of the request reads its parts.
            data["Reports"][0]["ReportState"] = 2;
            // The encoded text is cut after its first 20 characters into two items, so the app
            // must join them in order before decoding; a text shorter than 20 characters would
            // throw here.
            data["Reports"][0]["Items"] = new JArray(encoded[..20], encoded[20..]);
            File.WriteAllText(Server.DataFile, data.ToString());
        }

        /// <summary>
        /// Logs in with the Přístupové ID, grants the licence and opens the report's tile on the
        /// overview reports panel.
        /// </summary>
        private static IRenderedComponent<Routes> OpenReportRequest(TestApp App, string Tile)
        {
            var cut = App.LoginWithAccessID(AccessID: AccessID);
            // The licences are granted only after the login, on the LoginInfo that login produced.
            BaseApplication.LoginInfo.LicGlobalSearch = true;
            BaseApplication.LoginInfo.LicCashBankState = true;
            TestApp.Click(cut, "Přehledové sestavy");
            WaitForText(cut, Tile);
            TestApp.Click(cut, Tile);
            return cut;
        }

        /// <summary>"OK" on the settings; once the request is sent and waits for the server, "Přerušit".</summary>
        private static void RequestAndBreakOff(IRenderedComponent<Routes> Cut)
        {
            TestApp.Click(Cut, "OK");
            // A percentage in the progress text shows the request was sent and is waiting, so
            // breaking off now leaves a stored request.
            Cut.WaitForAssertion(() => Assert.Matches(@"sestavy\.\.\. \d+%", Cut.Markup), Wait);
            TestApp.Click(Cut, "Přerušit");
            WaitForText(Cut, "Dotaz na report ");
        }

        private static JToken StoredReport(AccountServerProcess Server)
        {
            // Only the first report is read, as each test creates its own server and sends a
            // single request.
            return JObject.Parse(File.ReadAllText(Server.DataFile)).SelectToken("Reports[0]");
        }

        private static void WaitForText(IRenderedComponent<Routes> Cut, string Text)
        {
            Cut.WaitForAssertion(() => Assert.Contains(Text, Cut.Markup), Wait);
        }
    }
}
