/*
 * Takes the shopping cart online against the account server's GraphQL API for agenda V25. Each
 * test logs in, syncs warehouse 1, sets the licences and order type again, and fills a cart with
 * one stock item. The cart is then sent, saved for later, or fails to send. The checks read the
 * local Kosik tables through TestApp.Scalar and the received orders the server wrote to its JSON
 * file. The Stav column holds the cart's state as the tests observe it: 0 in progress, 1 sent, 2
 * sent and verified, 3 saved. Mid-test, ChangeRoot or DocumentOnlineTests.DropRoot alter the
 * server's data so the app meets records that have disappeared.
 */
using Bunit;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json.Linq;

namespace MiniFrameS3.Tests
{
    /// <summary>
    /// The cart online against the GraphQL API stand-in (stubs/Servers/graphql, agenda V25), behind
    /// the licence check: the received order it sends, its check and the bulk send.
    /// </summary>
    public class ShoppingCartOnlineTests
    {
        /// <summary>
        /// Shared timeout for every wait here, as each sync and send goes through the server
        /// process.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Online login, the licence set by the test, warehouse 1 synced ("Aktualizovat", which logs
        /// in again) with "Aku šroubovák 12 V" (1500 Kč without VAT).
        /// </summary>
        private static IRenderedComponent<Routes> LoginAndSync(TestApp App)
        {
            // The licences are set only after OpenSynced, because its sync logs in again and
            // replaces LoginInfo.
            var cut = WarehouseStocksOnlineTests.OpenSynced(App);
            License();
            return cut;
        }

        /// <summary>The licence of the stock list, the directory and the cart, and the order type "OP" (again after each login).</summary>
        private static void License()
        {
            // The chained assignment sets all three licence flags to true.
            BaseApplication.LoginInfo.LicSkladoveZasoby = BaseApplication.LoginInfo.LicAdresarFirem = BaseApplication.LoginInfo.LicKosik = true;
            // The order type sits under an element named after the agenda, so the agenda number
            // must match the one the server uses.
            BaseApplication.LoginInfo.OtherSettings = $"<settings><agenda_{AccountServerProcess.AgendaV25}><moneytypyop>OP</moneytypyop></agenda_{AccountServerProcess.AgendaV25}></settings>";
        }

        /// <summary>
        /// The stock card's "Vložit do košíku", OK in the item card, the info (after the first item)
        /// closed, and the cart opened by "Funkce" → "Košík".
        /// </summary>
        private static void OpenCartWithItem(IRenderedComponent<Routes> Cut)
        {
            ShoppingCartTests.AddItem(Cut, "Aku šroubovák 12 V");
            TestApp.Click(Cut, "Funkce");
            TestApp.Click(Cut, "Košík");
            // "Položky (1)" confirms the cart holds exactly the one item just added.
            Cut.WaitForAssertion(() => Assert.Contains("Položky (1)", Cut.Markup), Wait);
        }

        /// <summary>"Uzavřít" and the send dialog's button ("Odeslat" or "Odeslat později").</summary>
        private static void Close(IRenderedComponent<Routes> Cut, string Button)
        {
            TestApp.Click(Cut, "Uzavřít");
            // The send dialog appears only after Uzavřít; its title is waited for before the
            // chosen button is tapped.
            Cut.WaitForAssertion(() => Assert.Contains("Odeslání košíku", Cut.Markup), Wait);
            TestApp.Click(Cut, Button);
        }

        private static JArray Orders(AccountServerProcess Server)
        {
            string file = Server.RootFile("receivedOrders");
            // A missing file means no order was received, so an empty array is returned instead of
            // throwing.
            return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
        }

        [Fact]
        public void J34_ControllingValuesAreUpdatedFromTheServerForThisAndLastYear()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = LoginAndSync(app);
            OpenCartWithItem(cut);
            TestApp.Tap(cut, "Hlavička");
            cut.WaitForElement("#zakazka");

            // Tapping the order field opens its picker, whose update button loads the records from
            // the server.
            cut.InvokeAsync(() => cut.Find("#zakazka").Click());
            cut.WaitForElement("button.modal-btn-update");
            cut.InvokeAsync(() => cut.Find("button.modal-btn-update").Click());
            cut.WaitForAssertion(() => Assert.Contains("Dodávka nářadí Stavby Kopec", cut.Markup), Wait);
            // This year's and last year's records are expected in the list, and the older third
            // one is not.
            Assert.Contains("Vybavení dílny Slunečná", cut.Markup);
            Assert.DoesNotContain("Oprava střechy haly", cut.Markup);
            // The record is found by text among both row styles in the modal; Last picks the final
            // match if several rows carry the name.
            cut.InvokeAsync(() => cut.FindAll(".modal .list-grid-record, .modal .list-grid-record2").Last(e => e.TextContent.Contains("Dodávka nářadí Stavby Kopec")).Click());
            // Picking it fills the field with the record's code, Z2601.
            cut.WaitForAssertion(() => Assert.Equal("Z2601", cut.Find("#zakazka").GetAttribute("value")), Wait);
        }

        [Fact]
        public void J37_J38_TheSentCartIsAReceivedOrderWithItsItemsAmountsAndAddressesWhichOveritFinds()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = LoginAndSync(app);
            OpenCartWithItem(cut);
            TestApp.Tap(cut, "Adresa");
            cut.WaitForElement("#adresanazev");
            foreach (var (id, value) in new[] { ("#adresanazev", "Dílna Pilník s.r.o."), ("#adresaulice", "Ocelová 3"), ("#adresamisto", "Kladno"), ("#adresapsc", "272 01"), ("#adresaico", "34567801") })
                cut.InvokeAsync(() => cut.Find(id).Change(value));
            // With pridatmoneyadresu ticked, the typed address goes into the order's partner and
            // delivery addresses.
            cut.InvokeAsync(() => cut.Find("#pridatmoneyadresu").Change(true));

            Close(cut, "Odeslat");
            cut.WaitForAssertion(() => Assert.Contains("Objednávka byla odeslána", cut.Markup), Wait);
            // Stav 1 marks the cart as sent.
            Assert.Equal(1L, TestApp.Scalar("SELECT Stav FROM Kosik WHERE ID = 1"));
            JToken order = Orders(server).Last;
            // The order's received number is the identifier the cart stored locally, which ties
            // the two together.
            Assert.Equal(TestApp.Scalar("SELECT MoneyIdentifikator FROM Kosik WHERE ID = 1"), (string)order["receivedDocumentNumber"]);
            // The item is compared as one joined string: description, amount 1, unit price 1500,
            // VAT rate 21, the without-VAT price type and article id 22.
            Assert.Equal("Aku šroubovák 12 V/1/1500/21/WITHOUT_VAT/22", string.Join("/", new[] { "description", "amount", "unitPriceHc", "vatRate", "priceType", "article.id" }.Select(p => order["items"][0].SelectToken(p))));
            // 1500 without VAT at 21 % gives 315 VAT and 1815 in total.
            Assert.Equal((1500m, 315m, 1815m), ((decimal)order["vatRateSummaryHc"][0]["totalWithoutVat"], (decimal)order["vatRateSummaryHc"][0]["totalVat"], (decimal)order["totalWithVatHc"]));
            Assert.Equal("Dílna Pilník s.r.o./272 01/Kladno/34567801", string.Join("/", new[] { "businessAddress.name", "businessAddress.municipalityPostalCode.postalCode", "businessAddress.municipality", "identificationNumber" }.Select(p => order["partnerAddress"].SelectToken(p))));
            Assert.Equal("Dílna Pilník s.r.o./Ocelová 3", order.SelectToken("deliveryAddress.address.name") + "/" + order.SelectToken("deliveryAddress.address.street"));
            // The partner company on the server is the one whose GUID the cart stored in
            // AdresaGUID.
            Assert.Equal(TestApp.Scalar("SELECT AdresaGUID FROM Kosik WHERE ID = 1"), (string)order.SelectToken("partnerAddress.company.guid"));

            app.OpenHistory(cut);
            cut.InvokeAsync(() => cut.Find(".working-container .list-grid-record2").Click());
            cut.WaitForAssertion(() => Assert.Contains("Ověřit", cut.Markup), Wait);
            TestApp.Click(cut, "Ověřit");
            // Ověřit finds the order on the server and moves the cart to Stav 2.
            cut.WaitForAssertion(() => Assert.Equal(2L, TestApp.Scalar("SELECT Stav FROM Kosik WHERE ID = 1")), Wait);
            // The order's document number is copied into the cart's MoneyDoklad.
            Assert.Equal((string)order["documentNumber"], TestApp.Scalar("SELECT MoneyDoklad FROM Kosik WHERE ID = 1"));
            cut.WaitForAssertion(() => Assert.Contains("odesláno, ověřeno", cut.Find(".working-container").TextContent), Wait);
            cut.InvokeAsync(() => cut.Find(".working-container .list-grid-record2").Click());
            TestApp.Tap(cut, "Souhrn");
            // The Souhrn tab then shows that document number.
            cut.WaitForAssertion(() => Assert.Equal((string)order["documentNumber"], cut.Find("#moneydoklad").GetAttribute("value")), Wait);
        }

        [Fact]
        public void J37_J39_J40_J41_SendLaterSavesCartsWhichTheHistoryPagesFindsOpensReadOnlyReopensAndDeletes()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            // The page size is a static setting shared with other tests, so it is saved here and
            // restored in finally even when an assertion fails.
            int maxCountInPage = BaseApplication.MaxCountInPage;
            try
            {
                var cut = LoginAndSync(app);
                foreach (string odberatel in new[] { "Truhlářství Hobla", "Pila Šťastný" })
                {
                    OpenCartWithItem(cut);
                    TestApp.Tap(cut, "Adresa");
                    cut.WaitForElement("#adresanazev");
                    cut.InvokeAsync(() => cut.Find("#adresanazev").Change(odberatel));
                    Close(cut, "Odeslat později");
                    cut.WaitForAssertion(() => Assert.Contains("Objednávka byla uložena do lokálního úložiště", cut.Markup), Wait);
                    TestApp.Click(cut, "Zavřít");
                }
                // Both carts were saved with Stav 3 and carry the order type OP set by License.
                Assert.Equal("3/OP,3/OP", TestApp.Scalar("SELECT GROUP_CONCAT(Stav || '/' || MoneyTypOP) FROM Kosik"));

                // J40: a cart a page, and the search without diacritics.
                BaseApplication.MaxCountInPage = 1;
                app.OpenHistory(cut);
                Assert.Contains("1/2", cut.Find("div.bottom-navbar").TextContent);
                Assert.Contains("uloženo, neodesláno", cut.Markup);
                cut.InvokeAsync(() => cut.Find("#bottom-navbar-button-next").Click());
                cut.WaitForAssertion(() => Assert.Contains("2/2", cut.Find("div.bottom-navbar").TextContent), Wait);
                TestApp.Click(cut, "Najít");
                cut.WaitForElement("input[name=searchkeyword]");
                // "stastny" has no diacritics yet finds the name written with them, and the single
                // result fits on one page.
                cut.InvokeAsync(() => cut.Find("input[name=searchkeyword]").Input("stastny"));
                TestApp.Click(cut, "Najít");
                cut.WaitForAssertion(() => Assert.Contains("1/1", cut.Find("div.bottom-navbar").TextContent), Wait);
                Assert.Contains("Pila Šťastný", cut.Find(".working-container .list-grid-record2").TextContent);

                // J41: the saved cart opens read-only, its item too.
                cut.InvokeAsync(() => cut.Find(".working-container .list-grid-record2").Click());
                cut.WaitForAssertion(() => Assert.Contains("Upravit", cut.Markup), Wait);
                TestApp.Tap(cut, "Souhrn");
                cut.WaitForAssertion(() => Assert.Equal("uloženo, neodesláno", cut.Find("#stav").GetAttribute("value")), Wait);
                TestApp.Tap(cut, "Adresa");
                cut.WaitForElement("#adresanazev");
                // A saved cart's fields are read-only.
                Assert.True(cut.Find("#adresanazev").HasAttribute("readonly"));
                TestApp.Tap(cut, "Položky (1)");
                cut.InvokeAsync(() => cut.Find(".modal .list-grid-record2").Click());
                cut.WaitForAssertion(() => Assert.Contains("Položka košíku", cut.Markup), Wait);
                // The item card shows no OK button, so the item cannot be changed.
                Assert.DoesNotContain(cut.FindAll("button"), e => e.TextContent == "OK");
                TestApp.Click(cut, "Zpět");

                // J39: "Upravit" makes it the cart in progress again; the other saved cart is deleted.
                TestApp.Click(cut, "Upravit");
                cut.WaitForAssertion(() => Assert.Contains("Úprava košíku", cut.Markup), Wait);
                TestApp.Click(cut, "OK");
                // Upravit sets the cart with ID 2 back to Stav 0, the cart in progress.
                cut.WaitForAssertion(() => Assert.Equal(0L, TestApp.Scalar("SELECT Stav FROM Kosik WHERE ID = 2")), Wait);
                // The page size is restored before the history opens again, so both remaining rows
                // fit on one page for First to search.
                BaseApplication.MaxCountInPage = maxCountInPage;
                app.OpenHistory(cut);
                cut.InvokeAsync(() => cut.FindAll(".working-container .list-grid-record2").First(e => e.TextContent.Contains("Truhlářství Hobla")).Click());
                cut.WaitForAssertion(() => Assert.Contains("Upravit", cut.Markup), Wait);
                TestApp.Click(cut, "Smazat");
                cut.WaitForAssertion(() => Assert.Contains("opravdu chcete smazat tento uložený košík", cut.Markup), Wait);
                TestApp.Click(cut, "Smazat");
                // Once the second Smazat confirms, no cart with Stav 3 remains.
                cut.WaitForAssertion(() => Assert.Equal(0L, TestApp.Scalar("SELECT COUNT(*) FROM Kosik WHERE Stav = 3")), Wait);
            }
            finally
            {
                BaseApplication.MaxCountInPage = maxCountInPage;
            }
        }

        [Fact]
        public void ACustomerFromTheDirectoryGetsItsPostalCodesFromMoneyAndIsUpdatedThere()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = LoginAndSync(app);
            OpenCartWithItem(cut);
            TestApp.Tap(cut, "Adresa");
            cut.WaitForElement("#adresanazev");
            TestApp.Click(cut, "Výběr");
            cut.WaitForAssertion(() => Assert.EndsWith("/businessdirectorylist", app.Navigation.Uri), Wait);
            // Aktualizovat syncs the directory from the server and logs in again, so License has
            // to run before the entry is tapped.
            TestApp.Click(cut, "Aktualizovat");
            cut.WaitForAssertion(() => Assert.Contains("Truhlářství Hobl", cut.Markup), Wait);
            License();
            TestApp.Tap(cut, "Truhlářství Hobl - dílna");
            cut.WaitForAssertion(() => Assert.Equal("Truhlářství Hobl", cut.Find("#adresanazev").GetAttribute("value")), Wait);
            // The directory entry has no postal code locally; the sent order gets its code from
            // the server.
            Assert.Equal("", cut.Find("#adresapsc").GetAttribute("value"));
            // With aktualizovatmoneyadresu ticked, the server's company record is updated from the
            // cart's address.
            cut.InvokeAsync(() => cut.Find("#aktualizovatmoneyadresu").Change(true));

            Close(cut, "Odeslat");
            cut.WaitForAssertion(() => Assert.Contains("Objednávka byla odeslána", cut.Markup), Wait);
            JToken order = Orders(server).Last;
            // The partner and delivery addresses both carry 393 01, and the partner company is the
            // existing one with id 103.
            Assert.Equal("393 01/393 01/103", order.SelectToken("partnerAddress.businessAddress.municipalityPostalCode.postalCode") + "/" + order.SelectToken("deliveryAddress.address.municipalityPostalCode.postalCode") + "/" + order.SelectToken("partnerAddress.company.id"));
            JToken company = JArray.Parse(File.ReadAllText(server.RootFile("companies"))).Single(c => (string)c["guid"] == "7b2d4e60-0103-4c1a-8e21-000000000103");
            // The server record, found by its GUID, keeps id 103 and type STANDARD and now holds
            // the same postal code.
            Assert.Equal("103/STANDARD/393 01", company["id"] + "/" + company["type"] + "/" + company.SelectToken("businessAddress.municipalityPostalCode.postalCode"));
        }

        [Fact]
        public void J18_AnInvoiceDeletedInMoneyIsNotCopiedOnlineAndTheCartKeepsItsItem()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            DocumentOnlineTests.DropRoot(server, "issuedInvoices");
            var cut = LoginAndSync(app);
            BaseApplication.LoginInfo.LicFakturyVystavene = true;
            // Copying from an invoice is switched on for the V25 agenda, together with the
            // issued-invoice licence.
            BaseApplication.LoginInfo.OtherAccountSettings = $"<settings><agenda_{AccountServerProcess.AgendaV25}><usecopyfrominvoice>True</usecopyfrominvoice></agenda_{AccountServerProcess.AgendaV25}></settings>";
            OpenCartWithItem(cut);
            TestApp.Tap(cut, "Souhrn");
            cut.WaitForElement("#celkembdph");
            TestApp.Click(cut, "Převzít údaje z faktury (on-line)");
            // No sync has run yet, so the list first shows the not-updated message.
            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);
            TestApp.Click(cut, "Aktualizovat");
            // After Aktualizovat, three invoice rows are listed locally.
            cut.WaitForAssertion(() => Assert.Equal(3, TestApp.Rows(cut).Length), Wait);

            // RemoveAt(1) drops the second invoice on the server after the local copy was made, so
            // the local list and the server now differ.
            DocumentOnlineTests.DropRoot(server, "issuedInvoices", Items => Items.RemoveAt(1));
            // The sync logged in again.
            License();
            TestApp.ClickRow(cut, "FV260002");
            // Picking FV260002 reports it not found online, and KosikPolozky still holds only the
            // cart's one item.
            cut.WaitForAssertion(() => Assert.Contains("nebyl nalezen", cut.Markup), Wait);
            Assert.Equal(1L, TestApp.Scalar("SELECT COUNT(*) FROM KosikPolozky"));
        }

        [Fact]
        public void J42_TheBulkSendSendsEverySavedCart()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = LoginAndSync(app);
            // Both carts are saved for later the same way, so they get IDs 1 and 2.
            for (int i = 0; i < 2; i++)
            {
                OpenCartWithItem(cut);
                Close(cut, "Odeslat později");
                cut.WaitForAssertion(() => Assert.Contains("Objednávka byla uložena do lokálního úložiště", cut.Markup), Wait);
                TestApp.Click(cut, "Zavřít");
            }
            app.OpenHistory(cut);
            TestApp.Click(cut, "Funkce");
            // The history's Funkce menu holds the bulk send, which sends every cart with Stav 3.
            TestApp.Click(cut, "Hromadně odeslat do Money");

            cut.WaitForAssertion(() => Assert.Equal(2L, TestApp.Scalar("SELECT COUNT(*) FROM Kosik WHERE Stav = 1")), Wait);
            // TakeLast(2) gives the last two received orders, whose numbers match carts 1 and 2 in
            // that order, so the carts are sent by ID.
            Assert.Equal(new[] { TestApp.Scalar("SELECT MoneyIdentifikator FROM Kosik WHERE ID = 1"), TestApp.Scalar("SELECT MoneyIdentifikator FROM Kosik WHERE ID = 2") },
                Orders(server).TakeLast(2).Select(o => (object)(string)o["receivedDocumentNumber"]));
        }

        [Fact]
        public void ASendThatFailsLeavesTheCartSaved()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = LoginAndSync(app);
            OpenCartWithItem(cut);
            // The stock item is deleted in Money meanwhile.
            server.ChangeRoot("warehouseStocks", Items => Items.Single(i => (int)i["id"] == 202).Remove());

            Close(cut, "Odeslat");
            // The three checks run inside one wait, so they must all hold together: the message
            // names the missing stock, it says the order was kept for later, and Stav is 3.
            cut.WaitForAssertion(() =>
            {
                Assert.Contains("V Money nebyla nalezena skladová zásoba Aku šroubovák 12 V", cut.Markup);
                Assert.Contains("automaticky uložena k pozdějšímu odeslání", cut.Markup);
                Assert.Equal(3L, TestApp.Scalar("SELECT Stav FROM Kosik WHERE ID = 1"));
            }, Wait);
            // The failed send left no received order, so Orders returns an empty array.
            Assert.Empty(Orders(server));
        }
    }
}
