/*
 * Component tests that drive the DEMO application's shopping cart through its rendered UI and
 * check the results both in the markup and in the Kosik and KosikPolozky tables read with
 * TestApp.Scalar. Most UI tests start from OpenCartWithItem, which logs in, syncs the stock list,
 * adds one hammer and opens the cart; AddItem, Pick and EnterText are the shared steps for cards,
 * picker modals and the text window. Agenda options reach the app as XML built by AgendaSettings
 * and stored in BaseApplication.LoginInfo before the screens read them. The last two tests drive
 * ShoppingCartWorker directly to check totals rounding, cart-wide discount and VAT changes, and
 * the variable symbol counter.
 */
using Bunit;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;

namespace MiniFrameS3.Tests
{
    public class ShoppingCartTests
    {
        /// <summary>
        /// Timeout for every WaitForAssertion and WaitForElement here; bUnit retries the check on
        /// each render until it passes or this time runs out, which absorbs the asynchronous sync
        /// and navigation steps.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>
        /// DEMO login, the stock list synced, "Kladivo zámečnické 500 g" (289 Kč without VAT, VO 245)
        /// put in the cart from its stock card, and the cart opened by "Funkce" → "Košík".
        /// </summary>
        static IRenderedComponent<Routes> OpenCartWithItem(TestApp App, string OtherSettings = "", string OtherAccountSettings = "")
        {
            var cut = App.LoginDemo();
            // Both settings are assigned after LoginDemo and before any screen opens, so every
            // screen opened later reads the values passed in.
            BaseApplication.LoginInfo.OtherSettings = OtherSettings;
            BaseApplication.LoginInfo.OtherAccountSettings = OtherAccountSettings;
            TestApp.Click(cut, "Zásoby na skladě");
            // A fresh DEMO stock list is empty until synced, so the test waits for the
            // not-yet-updated message and then presses "Aktualizovat".
            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);
            TestApp.Click(cut, "Aktualizovat");
            cut.WaitForAssertion(() => Assert.Contains("Kladivo zámečnické 500 g", cut.Markup), Wait);
            AddItem(cut, "Kladivo zámečnické 500 g");
            TestApp.Click(cut, "Funkce");
            TestApp.Click(cut, "Košík");
            cut.WaitForAssertion(() => Assert.Contains("Položky (", cut.Markup), Wait);
            return cut;
        }

        /// <summary>The stock card's "Vložit do košíku", OK in the item card, and the info closed.</summary>
        internal static void AddItem(IRenderedComponent<Routes> Cut, string Popis)
        {
            // Rows use either of two record classes, so both are searched; First throws if no row
            // contains Popis.
            Cut.InvokeAsync(() => Cut.FindAll("div.list-grid-record, div.list-grid-record2").First(e => e.TextContent.Contains(Popis)).Click());
            Cut.WaitForAssertion(() => Assert.Contains("Karta zásoby č.", Cut.Markup), Wait);
            TestApp.Click(Cut, "Vložit do košíku");
            Cut.WaitForAssertion(() => Assert.Contains("Položka košíku", Cut.Markup), Wait);
            TestApp.Click(Cut, "OK");
            // Waiting for the item card to close confirms OK was accepted before the optional info
            // message is handled.
            Cut.WaitForAssertion(() => Assert.DoesNotContain("Položka košíku", Cut.Markup), Wait);
            // The confirmation message is closed only when it appears, so the helper works whether
            // or not the app shows it.
            if (Cut.Markup.Contains("Položka byla vložena do košíku"))
            {
                TestApp.Click(Cut, "Zavřít");
            }
            // Returning only after the stock card is gone keeps the caller's next click from
            // landing on it.
            Cut.WaitForAssertion(() => Assert.DoesNotContain("Karta zásoby č.", Cut.Markup), Wait);
        }

        /// <summary>Settings XML with one agenda_DEMO section, as the account server sends them.</summary>
        static string AgendaSettings(params (string Ident, string Value)[] Values)
        {
            // Each Ident is lowercased for its tag name; for example ("KosikVSPocetMist", "4")
            // yields
            // <settings><agenda_demo><kosikvspocetmist>4</kosikvspocetmist></agenda_demo></settings>.
            return "<settings><agenda_demo>" + string.Concat(Values.Select(v => $"<{v.Ident.ToLower()}>{v.Value}</{v.Ident.ToLower()}>")) + "</agenda_demo></settings>";
        }

        /// <summary>Types into the InputTextWindow and confirms with Enter.</summary>
        static void EnterText(IRenderedComponent<Routes> Cut, string Text)
        {
            Cut.WaitForElement("input[name=searchkeyword]");
            Cut.InvokeAsync(() => Cut.Find("input[name=searchkeyword]").Input(Text));
            // Enter is sent as a key-down with Code "Enter" after the value is set, and the window
            // is taken as closed once its input is gone from the markup.
            Cut.InvokeAsync(() => Cut.Find("input[name=searchkeyword]").KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Code = "Enter" }));
            Cut.WaitForAssertion(() => Assert.Empty(Cut.FindAll("input[name=searchkeyword]")), Wait);
        }

        /// <summary>Opens a picker by its field and taps the row with the text (after "Aktualizovat" if asked).</summary>
        static void Pick(IRenderedComponent<Routes> Cut, string FieldID, string Text, string Value, bool Update = false)
        {
            // FieldID is a CSS selector, and clicking the field opens its picker modal.
            Cut.InvokeAsync(() => Cut.Find(FieldID).Click());
            if (Update)
            {
                // With Update set, the picker's list is synced first, because the rows exist only
                // after that.
                Cut.WaitForElement("button.modal-btn-update");
                Cut.InvokeAsync(() => Cut.Find("button.modal-btn-update").Click());
            }
            Cut.WaitForAssertion(() => Assert.Contains(Cut.FindAll(".modal .list-grid-record, .modal .list-grid-record2"), e => e.TextContent.Contains(Text)), Wait);
            // Last is used when several rows contain Text, so the bottom-most match is picked.
            Cut.InvokeAsync(() => Cut.FindAll(".modal .list-grid-record, .modal .list-grid-record2").Last(e => e.TextContent.Contains(Text)).Click());
            // The pick counts as done only when the field's value attribute equals Value, which
            // may differ from the row text, e.g. "Pobočka Brno" gives "BRNO".
            Cut.WaitForAssertion(() => Assert.Equal(Value, Cut.Find(FieldID).GetAttribute("value")), Wait);
        }

        [Fact]
        public void J25_J33_CustomerTypedInOrPickedFromTheDirectoryWithPriceRecalculationAndUnlinked()
        {
            using var app = new TestApp();
            var cut = OpenCartWithItem(app);
            TestApp.Tap(cut, "Adresa");
            cut.WaitForElement("#adresanazev");
            // The typed name must already be stored in Kosik when the directory opens; the
            // assertion after the navigation checks this.
            cut.InvokeAsync(() => cut.Find("#adresanazev").Change("Truhlářství Hobla"));
            TestApp.Click(cut, "Výběr");
            cut.WaitForAssertion(() => Assert.EndsWith("/businessdirectorylist", app.Navigation.Uri), Wait);
            Assert.Equal("Truhlářství Hobla", TestApp.Scalar("SELECT AdresaNazev FROM Kosik"));

            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);
            TestApp.Click(cut, "Aktualizovat");
            cut.WaitForAssertion(() => Assert.Contains("Zahradnictví Modrý květ s.r.o.", cut.Markup), Wait);
            TestApp.Tap(cut, "Zahradnictví Modrý květ s.r.o.");
            // Picking a company leaves the directory, fills both the customer and the final
            // recipient, and shows a message offering to recalculate prices instead of repricing
            // at once.
            cut.WaitForAssertion(() =>
            {
                Assert.Contains("Došlo ke změně adresy", cut.Markup);
                Assert.EndsWith("/warehousestockslist", app.Navigation.Uri);
                Assert.Equal("Zahradnictví Modrý květ s.r.o.", cut.Find("#adresanazev").GetAttribute("value"));
                Assert.Equal("Zahradnictví Modrý květ s.r.o.", cut.Find("#konprijnazev").GetAttribute("value"));
            }, Wait);

            // The customer buys at level VO with 5 % off: 245 → 232.75.
            TestApp.Tap(cut, "Došlo ke změně adresy. Pokud chcete přepočítat prodejní ceny všech položek, klepněte na tuto zprávu.");
            cut.WaitForAssertion(() =>
            {
                // The price check runs only after the message has been tapped, so the
                // recalculation is done on demand.
                Assert.DoesNotContain("Došlo ke změně adresy", cut.Markup);
                Assert.Equal(232.75m, Convert.ToDecimal(TestApp.Scalar("SELECT CenaMJ FROM KosikPolozky")));
                Assert.Equal("VO", TestApp.Scalar("SELECT HladinaZkratka FROM KosikPolozky"));
            }, Wait);

            // The final recipient followed the customer; unlinked, another company is picked for it.
            cut.InvokeAsync(() => cut.Find("#selectkonprij").Click());
            // The first click unlinks the final recipient, turning the button into "Výběr"; only
            // the second click opens the directory.
            cut.WaitForAssertion(() => Assert.Equal("Výběr", cut.Find("#selectkonprij").TextContent), Wait);
            cut.InvokeAsync(() => cut.Find("#selectkonprij").Click());
            cut.WaitForAssertion(() => Assert.Contains("Autoservis Brzda a syn", cut.Markup), Wait);
            TestApp.Tap(cut, "Autoservis Brzda a syn");
            cut.WaitForAssertion(() => Assert.Equal("Autoservis Brzda a syn", cut.Find("#konprijnazev").GetAttribute("value")), Wait);

            // Unlinking the customer keeps its name in the field, while the asserted sum of both
            // numbers falling to 0 means neither party stays linked to a directory entry.
            cut.InvokeAsync(() => cut.Find("#selectadresa").Click());
            cut.WaitForAssertion(() =>
            {
                Assert.Equal(0L, TestApp.Scalar("SELECT AdresaCislo + KonPrijCislo FROM Kosik"));
                Assert.Equal("Výběr", cut.Find("#selectadresa").TextContent);
                Assert.Equal("Zahradnictví Modrý květ s.r.o.", cut.Find("#adresanazev").GetAttribute("value"));
            }, Wait);
        }
    
        [Fact]
        public void J34_HeaderControllingValuesFromTheDemoFilesNoteAndVariableSymbolFromTheTemplate()
        {
            using var app = new TestApp();
            // Template "%RR%%C%" with four counter places gives the two-digit year followed by
            // counter 1 padded to four digits, which is what the header shows before any change.
            var cut = OpenCartWithItem(app, AgendaSettings(("KosikVSTemplate", "%RR%%C%"), ("KosikVSPocetMist", "4")));
            TestApp.Tap(cut, "Hlavička");
            cut.WaitForElement("#stredisko");
            // The expected value is built at run time, so the test does not depend on the year it
            // runs in.
            Assert.Equal(DateTime.Now.ToString("yy") + "0001", cut.Find("#varsymbol").GetAttribute("value"));

            Pick(cut, "#stredisko", "Pobočka Brno", "BRNO", true);
            Pick(cut, "#zakazka", "Vybavení skladu", "Z2402", true);
            Pick(cut, "#cinnost", "Doprava", "DOPRAVA", true);
            cut.InvokeAsync(() => cut.Find("#poznamka").Change("Doručit do 10 hodin."));
            TestApp.Click(cut, "Uložit");
            cut.WaitForAssertion(() => Assert.DoesNotContain("Hlavička", cut.Markup), Wait);

            // Values are read back joined with '/', so one comparison covers all four header
            // fields saved by "Uložit".
            Assert.Equal("BRNO/Z2402/DOPRAVA/Doručit do 10 hodin.", TestApp.Scalar("SELECT Stredisko || '/' || Zakazka || '/' || Cinnost || '/' || Poznamka FROM Kosik"));
        }

        [Fact]
        public void J35_ItemPriceLevelDiscountQuantityVatControllingValueAndNoteThenDelete()
        {
            using var app = new TestApp();
            var cut = OpenCartWithItem(app);
            cut.InvokeAsync(() => cut.Find(".modal .list-grid-record2").Click());
            cut.WaitForAssertion(() => Assert.Contains("Položka košíku", cut.Markup), Wait);

            Pick(cut, "#cenovahladina", "VO", "VO");
            // Level VO sets the unit price to 245; 10 % off then gives 245 × 0.9 = 220.50,
            // compared as N2 text in the current culture.
            Assert.Equal(245m.ToString("N2"), cut.Find("#cenamj").GetAttribute("value"));
            cut.InvokeAsync(() => cut.Find("#sleva").Click());
            EnterText(cut, "10");
            Assert.Equal(220.5m.ToString("N2"), cut.Find("#cenamj").GetAttribute("value"));
            // Non-numeric input is not accepted, and the price stays 220.50.
            cut.InvokeAsync(() => cut.Find("#cenamj").Change("abc"));
            Assert.Equal(220.5m.ToString("N2"), cut.Find("#cenamj").GetAttribute("value"));
            cut.InvokeAsync(() => cut.Find("#sazbadph").Change("12"));

            // The stock card allows whole numbers only.
            cut.InvokeAsync(() => cut.Find("#pocetmj").Change(1.5m.ToString()));
            TestApp.Click(cut, "OK");
            cut.WaitForAssertion(() => Assert.Contains("není v Money povoleno zadávat počet s des. místem", cut.Markup), Wait);
            // Quantity 3 clears the error, and the item totals become 3 × 220.50 = 661.50 without
            // VAT and 661.50 × 1.12 = 740.88 with 12 % VAT.
            cut.InvokeAsync(() => cut.Find("#pocetmj").Change("3"));

            TestApp.Tap(cut, "Podrobnosti");
            Pick(cut, "#cinnost", "Montážní práce", "MONTAZ", true);
            cut.InvokeAsync(() => cut.Find("#poznamka").Change("Balit po kusech."));
            TestApp.Click(cut, "OK");
            cut.WaitForAssertion(() => Assert.DoesNotContain("Položka košíku", cut.Markup), Wait);

            // Joining the columns with '/' checks level, discount, quantity, rate, activity and
            // note in one comparison.
            Assert.Equal("VO/10/3/12/MONTAZ/Balit po kusech.", TestApp.Scalar("SELECT HladinaZkratka || '/' || Sleva || '/' || PocetMJ || '/' || SazbaDPH || '/' || Cinnost || '/' || Poznamka FROM KosikPolozky"));
            Assert.Equal(661.5m, Convert.ToDecimal(TestApp.Scalar("SELECT CelkemBDPH FROM Kosik")));
            Assert.Equal(740.88m, Convert.ToDecimal(TestApp.Scalar("SELECT CelkemSDPH FROM Kosik")));
            Assert.Contains(3m.ToString("N2"), cut.Find(".modal .list-grid-record2").TextContent);

            cut.InvokeAsync(() => cut.Find(".modal .list-grid-record2").Click());
            cut.WaitForAssertion(() => Assert.Contains("Položka košíku", cut.Markup), Wait);
            TestApp.Click(cut, "Smazat");
            // Deleting the only item drops the count to zero and, as the checks below show, brings
            // the cart totals to 0 as well.
            cut.WaitForAssertion(() => Assert.Contains("Položky (0)", cut.Markup), Wait);
            Assert.Equal(0L, TestApp.Scalar("SELECT COUNT(*) FROM KosikPolozky"));
            Assert.Equal(0m, Convert.ToDecimal(TestApp.Scalar("SELECT CelkemSDPH FROM Kosik")));
        }
    
        [Fact]
        public void J18_J36_CartDiscountMassVatChangeQrPaymentAndCopyFromAnInvoice()
        {
            using var app = new TestApp();
            // These options go to OtherAccountSettings: an IBAN for the QR payment and the
            // off-line copy-from-invoice action with the item description it uses.
            var cut = OpenCartWithItem(app, "", AgendaSettings(("KosikIBAN", "CZ6508000000192000145399"), ("UseCopyFromInvoice", "True"), ("CopyFromInvoiceOffLineItemPopis", "Dle faktury")));
            TestApp.Tap(cut, "Souhrn");
            cut.WaitForElement("#celkembdph");
            cut.InvokeAsync(() => cut.Find("#sleva").Click());
            EnterText(cut, "10");
            cut.WaitForAssertion(() => Assert.Equal(10m.ToString("N2") + "%", cut.Find("#sleva").GetAttribute("value")), Wait);
            // A 10 % cart discount on the 289 item gives 289 × 0.9 = 260.10 without VAT.
            Assert.Equal(260.1m.ToString("N2") + " Kč", cut.Find("#celkembdph").GetAttribute("value"));

            Pick(cut, "#sazbydphtext", "Nastavit 12% bez DPH", "12%");
            // Setting every item to 12 % without VAT gives 260.10 × 1.12 = 291.312, shown rounded
            // as 291.31.
            Assert.Equal(291.31m.ToString("N2") + " Kč", cut.Find("#celkemsdph").GetAttribute("value"));

            TestApp.Click(cut, "QR Platba");
            cut.WaitForElement("img.qr-payment-image");
            Assert.StartsWith("data:image/png;base64,", cut.Find("img.qr-payment-image").GetAttribute("src"));
            Assert.Contains(291.31m.ToString("N2") + " CZK", cut.Markup);
            // Showing the QR payment also sets the payment method to "převodem".
            Assert.Equal("převodem", cut.Find("#zpusobplatby").GetAttribute("value"));
            TestApp.Click(cut, "Zavřít");
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("img.qr-payment-image")), Wait);

            TestApp.Click(cut, "Převzít údaje z faktury (off-line)");
            cut.WaitForAssertion(() => Assert.EndsWith("/documentlist?moneymodule=0", app.Navigation.Uri), Wait);
            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);
            TestApp.Click(cut, "Aktualizovat");
            cut.WaitForAssertion(() => Assert.Contains("FV250002", cut.Markup), Wait);
            // Rows are matched by any class starting with list-grid-record; the last row
            // containing the invoice number is tapped.
            cut.InvokeAsync(() => cut.FindAll("div[class^=list-grid-record]").Last(e => e.TextContent.Contains("FV250002")).Click());
            cut.WaitForAssertion(() => Assert.Contains("Zkopírováno z faktury FV250002", TestApp.Scalar("SELECT Poznamka FROM Kosik").ToString()), Wait);
            Assert.EndsWith("/warehousestockslist", app.Navigation.Uri);
            // Copying from the invoice replaces the customer with the invoice's company and
            // describes the single off-line item with the configured text.
            Assert.Equal("Beta Stavby a.s./Dle faktury", TestApp.Scalar("SELECT AdresaNazev || '/' || Popis FROM Kosik JOIN KosikPolozky ON ParentID = Kosik.ID"));
            cut.WaitForAssertion(() => Assert.Contains("Položky (1)", cut.Markup), Wait);
        }
    
        [Fact]
        public void J37_SendIsRefusedInDemo()
        {
            using var app = new TestApp();
            var cut = OpenCartWithItem(app);
            TestApp.Click(cut, "Uzavřít");
            cut.WaitForAssertion(() => Assert.Contains("Odeslání košíku", cut.Markup), Wait);
            TestApp.Click(cut, "Odeslat");
            cut.WaitForAssertion(() => Assert.Contains("Tato funkce není v DEMO verzi dispozici.", cut.Markup), Wait);
            TestApp.Click(cut, "Zpět");
            cut.WaitForAssertion(() => Assert.DoesNotContain("Odeslání košíku", cut.Markup), Wait);
            // A refused send leaves the cart's Stav at 0.
            Assert.Equal(0L, TestApp.Scalar("SELECT Stav FROM Kosik"));
        }

        [Fact]
        public void J39_ClearTwiceEmptiesTheCartAndAnEmptyCartIsOnlySaved()
        {
            using var app = new TestApp();
            var cut = OpenCartWithItem(app);
            // The first "Vyčistit" only asks for confirmation; the second, in the dialog, empties
            // the cart.
            TestApp.Click(cut, "Vyčistit");
            cut.WaitForAssertion(() => Assert.Contains("Opravdu chcete vyčistit celý košík", cut.Markup), Wait);
            TestApp.Click(cut, "Vyčistit");
            cut.WaitForAssertion(() => Assert.Contains("Položky (0)", cut.Markup), Wait);
            TestApp.Click(cut, "Uzavřít");
            // Closing an empty cart does not offer sending; the only way out here is "Uložit",
            // which closes the cart view.
            cut.WaitForAssertion(() => Assert.Contains("Košík je prázdný", cut.Markup), Wait);
            TestApp.Click(cut, "Uložit");
            cut.WaitForAssertion(() => Assert.DoesNotContain("Položky (", cut.Markup), Wait);
        }

        [Fact]
        public void J42_BulkSendInDemoFindsNoSavedCarts()
        {
            using var app = new TestApp();
            var cut = app.LoginDemo();
            // Bulk sending is reached from the history screen; in DEMO it finds no records with
            // the unsent state.
            app.OpenHistory(cut);
            TestApp.Click(cut, "Funkce");
            TestApp.Click(cut, "Hromadně odeslat do Money");
            cut.WaitForAssertion(() => Assert.Contains("Aktuálně neexistují žádné záznamy se stavem [neodesláno].", cut.Markup), Wait);
        }
    
        static ShoppingCartItem Item(decimal ZakladSlevy, MoneyTypCeny TypCeny, decimal SazbaDPH, decimal PocetMJ, decimal Sleva)
        {
            // CenaMJ is derived from ZakladSlevy and Sleva with CalculateCenaFromSleva, passing 4
            // as its last argument; for example 111.1 with 10 % gives the 99.99 unit price that
            // the totals test below relies on. The text fields are set to empty strings and
            // PocetDesMist to 2.
            return new ShoppingCartItem { Popis = "X", Katalog = "", PLU = "", Zkratka = "", CarovyKod = "", Poznamka = "", GUIDSkladu = "", GUIDKmKarty = "", TextMJ = "ks", Stredisko = "", Zakazka = "", Cinnost = "", HladinaZkratka = "", ZakladSlevy = ZakladSlevy, CenaMJ = BaseApplication.CalculateCenaFromSleva(ZakladSlevy, Sleva, 4), TypCeny = (int)TypCeny, SazbaDPH = SazbaDPH, PocetMJ = PocetMJ, Sleva = Sleva, PocetDesMist = 2 };
        }

        [Fact]
        public async Task TotalsRoundEachLineAddVatByPriceTypeAndTheCartDiscountRepricesFromTheDiscountBase()
        {
            using var app = new TestApp();
            app.LoginDemo();
            var worker = new ShoppingCartWorker();
            // Load(0, false) must succeed before items are added, because the items go into
            // CurrentShoppingCart.
            Assert.True(await worker.Load(0, false));
            await worker.AddNewOrUpdateItem(Item(100m, MoneyTypCeny.BezDPH, 21m, 3m, 0m), true);
            await worker.AddNewOrUpdateItem(Item(111.1m, MoneyTypCeny.SDPH, 12m, 2m, 10m), true);
            await worker.AddNewOrUpdateItem(Item(50m, MoneyTypCeny.JenZaklad, 21m, 1m, 0m), true);
            // 300 + 178.55 (199.98 with 12 %) + 50; 363 + 199.98 + 50; the discount is the items' average.
            Assert.Equal((528.55m, 612.98m, 10m / 3, "21% 12%"), (worker.CurrentShoppingCart.CelkemBDPH, worker.CurrentShoppingCart.CelkemSDPH, worker.CurrentShoppingCart.Sleva, worker.CurrentShoppingCart.SazbyDPHText));

            // 20 % off every base: 240 / 290.40, 158.71 / 177.76, 40 / 40.
            Assert.True(await worker.SetNewSleva(20m));
            Assert.Equal((438.71m, 508.16m, 20m), (worker.CurrentShoppingCart.CelkemBDPH, worker.CurrentShoppingCart.CelkemSDPH, worker.CurrentShoppingCart.Sleva));

            Assert.True(await worker.SetNewSazbaDPH(21m, MoneyTypCeny.JenZaklad));
            // With every line switched to JenZaklad, the line priced with VAT keeps 88.88 × 2 =
            // 177.76 as its base, so both totals become 240 + 177.76 + 40 = 457.76.
            Assert.Equal((457.76m, 457.76m, "21% PDP"), (worker.CurrentShoppingCart.CelkemBDPH, worker.CurrentShoppingCart.CelkemSDPH, worker.CurrentShoppingCart.SazbyDPHText));
            // The new totals are also written to the Kosik row, not only held in memory.
            Assert.Equal(457.76m, Convert.ToDecimal(TestApp.Scalar("SELECT CelkemSDPH FROM Kosik")));
        }

        [Theory]
        [InlineData(true, "001")]
        [InlineData(false, "042")]
        public async Task VariableSymbolCounterGoesOnAndRestartsInANewYearOnlyWhenSetSo(bool NulovatRokCitac, string Citac)
        {
            using var app = new TestApp();
            app.LoginDemo();
            // Template "%RRRR%%C%" uses the four-digit year and a three-place counter; the reset
            // flag comes from the test case.
            BaseApplication.LoginInfo.OtherSettings = AgendaSettings(("KosikVSTemplate", "%RRRR%%C%"), ("KosikVSPocetMist", "3"), ("KosikVSNulovatRokCitac", NulovatRokCitac.ToString()));
            // The counter is set to 41 in last year, so the first load falls into a new year: with
            // reset on it restarts at 001, otherwise it goes on to 042.
            TestApp.Scalar("UPDATE KosikSettings SET VSHodnotaCitace = 41, VSRokCitace = $value", DateTime.Now.Year - 1);

            var worker = new ShoppingCartWorker();
            Assert.True(await worker.Load(0, false));
            Assert.Equal(DateTime.Now.Year + Citac, worker.CurrentShoppingCart.VarSymbol);
            // A second Load is expected to give the same symbol, so loading again does not advance
            // the counter a second time.
            Assert.True(await worker.Load(0, false));
            Assert.Equal(DateTime.Now.Year + Citac, worker.CurrentShoppingCart.VarSymbol);
        }
    }
}
