/*
 * Tests the document lists in DEMO mode, where each list's first sync loads sample documents dated
 * relative to today. OpenAndSync logs in, opens a tile, waits for the empty state, syncs, and
 * waits until the header shows the 90-day window and rows exist. The tests cover every tile,
 * invoice states and their colours, search, the unpaid filter kept across reopening, and paging.
 * They also cover automatic sync after the interval, update settings, the document card, masked
 * purchase prices and the unsettled filter. Some tests change the static MaxCountInPage, LoginInfo
 * or tables directly.
 */
using Bunit;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;

namespace MiniFrameS3.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Longest time any retried assertion here waits for the asynchronous UI.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        /// <summary>Opens the list by its tile on the main panel and runs the DEMO sync.</summary>
        private static IRenderedComponent<Routes> OpenAndSync(TestApp App, string Tile)
        {
            var cut = App.LoginDemo();
            TestApp.Click(cut, Tile);
            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);
            TestApp.Click(cut, "Aktualizovat");
            // After a sync the header reads the tile name followed by the default window of 90
            // days back.
            cut.WaitForAssertion(() => Assert.Contains(Tile + " 90 dnů zpětně", cut.Find(".top-navbar").TextContent), Wait);
            // Rows are awaited too, so callers always receive a filled list.
            cut.WaitForAssertion(() => Assert.NotEmpty(TestApp.Rows(cut)), Wait);
            return cut;
        }

        [Fact]
        public void J11_EveryTileOpensItsListAndInvoiceRowsShowTheirState()
        {
            using var app = new TestApp();
            var cut = app.LoginDemo();
            // Before any sync, every tile must open a list whose header is exactly the tile name,
            // and Menu must lead back to /mainpanel.
            foreach (string tile in new[] { "Faktury vystavené", "Faktury přijaté", "Objednávky vystavené", "Objednávky přijaté", "Nabídky vystavené", "Nabídky přijaté", "Poptávky vystavené", "Poptávky přijaté", "Prodejky", "Dodací listy vystavené", "Dodací listy přijaté" })
            {
                TestApp.Click(cut, tile);
                cut.WaitForAssertion(() => Assert.Equal(tile, cut.Find(".top-navbar").TextContent), Wait);
                TestApp.Click(cut, "Menu");
                cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", app.Navigation.Uri), Wait);
            }

            cut = OpenAndSync(app, "Faktury vystavené");
            // The expected order is not by number, so this checks the list's own sorting of the
            // five demo invoices.
            Assert.Equal(new[] { "FV250004", "FV250002", "FV250005", "FV250001", "FV250003" }, TestApp.Rows(cut));
            Assert.Contains("Beta Stavby a.s.</span>, Polní 5, Olomouc", cut.Markup);
            Assert.Contains(2756m.ToString("N2"), cut.Markup);
            Assert.Contains("4 dny po splatnosti", cut.Markup);
            // Invoice state is shown by the background colour of the number badge; the whole
            // inline style before the number is matched.
            Assert.Contains("background-color: deeppink;color: black;padding: 1px 3px 1px 3px;border-radius: 5px;\">FV250004", cut.Markup);
            Assert.Contains("background-color: deepskyblue;color: black;padding: 1px 3px 1px 3px;border-radius: 5px;\">FV250005", cut.Markup);
            // Demo dates are relative to today, so the due date four days back matches "4 dny po
            // splatnosti".
            Assert.Contains(DateTime.Today.AddDays(-4).ToString("d.M.yyyy"), cut.Markup);
        }

        [Fact]
        public void J12_SearchFindsByPartnerWithoutDiacriticsAndTapAgainClears()
        {
            using var app = new TestApp();
            var cut = OpenAndSync(app, "Faktury vystavené");

            cut.InvokeAsync(() => cut.Find("#bottom-navbar-button-search").Click());
            // Typing the city without diacritics must still find the one invoice whose partner is
            // there.
            cut.InvokeAsync(() => cut.Find("input[name=searchkeyword]").Input("PLZEN"));
            cut.InvokeAsync(() => cut.Find(".modal-btn-ok").Click());
            cut.WaitForAssertion(() => Assert.Equal(new[] { "FV250003" }, TestApp.Rows(cut)), Wait);

            // Tapping the search button while a search is active clears it and brings back all
            // five invoices.
            cut.InvokeAsync(() => cut.Find("#bottom-navbar-button-search").Click());
            cut.WaitForAssertion(() => Assert.Equal(5, TestApp.Rows(cut).Length), Wait);
        }

        [Fact]
        public void J13_UnpaidFilterIsKeptWhenTheListOpensAgain()
        {
            using var app = new TestApp();
            var cut = OpenAndSync(app, "Faktury vystavené");

            cut.InvokeAsync(() => cut.Find("#bottom-navbar-button-filter").Click());
            cut.WaitForElement("#useneuhrazene");
            // The unpaid filter leaves two of the five invoices, kept in list order.
            cut.InvokeAsync(() => cut.Find("#useneuhrazene").Change(true));
            TestApp.Click(cut, "Použít");
            cut.WaitForAssertion(() => Assert.Equal(new[] { "FV250002", "FV250003" }, TestApp.Rows(cut)), Wait);

            TestApp.Click(cut, "Menu");
            cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", app.Navigation.Uri), Wait);
            TestApp.Click(cut, "Faktury vystavené");
            // Reopening from Menu must still apply the stored filter.
            cut.WaitForAssertion(() => Assert.Equal(new[] { "FV250002", "FV250003" }, TestApp.Rows(cut)), Wait);
            // The active filter image shows the filter is still on after reopening.
            Assert.Contains("filter-activebtn.png", cut.Markup);
        }

        [Fact]
        public void J14_PagesMoveByArrowsAndPageShift()
        {
            using var app = new TestApp();
            // At two per page the five invoices make three pages, and the last page holds one.
            BaseApplication.MaxCountInPage = 2;
            try
            {
                var cut = OpenAndSync(app, "Faktury vystavené");
                Assert.Equal(new[] { "FV250004", "FV250002" }, TestApp.Rows(cut));

                cut.InvokeAsync(() => cut.Find("#bottom-navbar-button-next").Click());
                cut.WaitForAssertion(() => Assert.Equal(new[] { "FV250005", "FV250001" }, TestApp.Rows(cut)), Wait);

                // The page indicator reads current/total; clicking it opens the page choice for
                // "Strana 2 z 3".
                TestApp.Click(cut, "2/3");
                cut.WaitForAssertion(() => Assert.Contains("Strana 2 z 3", cut.Markup), Wait);
                TestApp.Click(cut, "Na poslední stranu");
                cut.WaitForAssertion(() => Assert.Equal(new[] { "FV250003" }, TestApp.Rows(cut)), Wait);
                // Once the last page is shown, the page choice text is gone.
                Assert.DoesNotContain("Strana 2 z 3", cut.Markup);
            }
            finally
            {
                BaseApplication.MaxCountInPage = 100;
            }
        }

        [Fact]
        public void J15_ListSyncsByItselfOnlyOnceTheIntervalHasPassed()
        {
            using var app = new TestApp();
            var cut = OpenAndSync(app, "Prodejky");
            // Emptying the table makes any later automatic sync visible as rows coming back.
            TestApp.Scalar("DELETE FROM Prodejky");

            TestApp.Click(cut, "Menu");
            cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", app.Navigation.Uri), Wait);
            TestApp.Click(cut, "Prodejky");
            // Reopening right after a sync shows the header but no rows, because the interval has
            // not passed yet.
            cut.WaitForAssertion(() => Assert.Contains("Prodejky 90 dnů zpětně", cut.Markup), Wait);
            Assert.Empty(TestApp.Rows(cut));

            // Putting the last update one hour past AutoUpdateInterval hours ago triggers the sync
            // on the next opening; with an interval of 4, for example, it is set 5 hours back.
            TestApp.Scalar("UPDATE ProdejkyUpdateSettings SET LastDateTimeUpdate = $value", DateTime.Now.AddHours(-BaseApplication.AutoUpdateInterval - 1));
            TestApp.Click(cut, "Menu");
            cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", app.Navigation.Uri), Wait);
            TestApp.Click(cut, "Prodejky");
            cut.WaitForAssertion(() => Assert.Equal(new[] { "PR250003", "PR250002", "PR250001" }, TestApp.Rows(cut)), Wait);
        }

        [Fact]
        public void J16_UpdateSettingsChangeDaysBackAndReloadAll()
        {
            using var app = new TestApp();
            var cut = OpenAndSync(app, "Objednávky přijaté");

            TestApp.Click(cut, "Funkce");
            TestApp.Click(cut, "Nastavení aktualizace");
            cut.WaitForElement("#numberofdaysbackwards");
            Assert.Contains("Nastavení aktualizace objednávek přijatých", cut.Markup);
            // With 30 days back, three received orders fall inside the window.
            cut.InvokeAsync(() => cut.Find("#numberofdaysbackwards").Change("30"));
            TestApp.Click(cut, "Aktualizovat nyní");
            cut.WaitForAssertion(() => Assert.Contains("Objednávky přijaté 30 dnů zpětně", cut.Find(".top-navbar").TextContent), Wait);
            Assert.Equal(3, TestApp.Rows(cut).Length);
        }

        [Fact]
        public void J17_DocumentCardShowsTheDocumentAndItsItems()
        {
            using var app = new TestApp();
            var cut = OpenAndSync(app, "Faktury vystavené");

            TestApp.ClickRow(cut, "FV250002");
            cut.WaitForAssertion(() => Assert.Contains("Detail faktury vystavené", cut.Markup), Wait);
            foreach (string text in new[] { "Vybavení kanceláře", "Beta Stavby a.s.", "CZ23456789", "beta@beta-stavby.example", "Beta Stavby a.s. - sklad", "Kurýr", "Fakturujeme vám dodané zboží.", "Děkujeme za spolupráci.", "Jana Nováková", DateTime.Today.AddDays(11).ToString("d.M.yyyy"), "DPH tabulka v Kč", 420m.ToString("N2"), "1. Kancelářská židle", "2. Příručka účetnictví" })
            {
                Assert.Contains(text, cut.Markup);
            }

            // The card's item rows are found by a class starting with list-grid-record inside the
            // modal, and the chair's row is opened.
            cut.InvokeAsync(() => cut.FindAll(".full-card-modal-content div[class^=list-grid-record]").First(e => e.TextContent.Contains("Kancelářská židle")).Click());
            cut.WaitForAssertion(() => Assert.Contains("Zavřít detail položky", cut.Markup), Wait);
            Assert.Contains("ZID-01", cut.Markup);
            Assert.Contains("8590000000028", cut.Markup);

            TestApp.Click(cut, "Zavřít");
            // Closing removes the card's modal content entirely, not just hides it.
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".full-card-modal-content")), Wait);

            TestApp.ClickRow(cut, "FV250004");
            // FV250004 is a credit note, and its card has its own title.
            cut.WaitForAssertion(() => Assert.Contains("Detail vystaveného dobropisu", cut.Markup), Wait);
        }

        [Fact]
        public void PurchaseAmountsAreMaskedWithoutTheRightToPurchasePrices()
        {
            using var app = new TestApp();
            var cut = app.LoginDemo();
            // Cleared after login, so this session lacks the purchase price right and received
            // amounts render as ***,**.
            BaseApplication.LoginInfo.AR_PorizovaciCeny = false;
            TestApp.Click(cut, "Faktury přijaté");
            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);
            TestApp.Click(cut, "Aktualizovat");
            cut.WaitForAssertion(() => Assert.Equal(5, TestApp.Rows(cut).Length), Wait);
            Assert.Contains("***,**", cut.Markup);
            Assert.DoesNotContain(1210m.ToString("N2"), cut.Markup);

            TestApp.ClickRow(cut, "FP250001");
            cut.WaitForAssertion(() => Assert.Contains("Detail faktury přijaté", cut.Markup), Wait);
            // Without that right, the card also hides the VAT table and the item amount.
            Assert.DoesNotContain("DPH tabulka", cut.Markup);
            Assert.DoesNotContain(100m.ToString("N2"), cut.Markup);
        }

        [Fact]
        public void UnsettledFilterKeepsDocumentsWithoutSettlementAndSaleSlipsHaveNoFilter()
        {
            using var app = new TestApp();
            var cut = OpenAndSync(app, "Dodací listy vystavené");

            cut.InvokeAsync(() => cut.Find("#bottom-navbar-button-filter").Click());
            cut.WaitForElement("#usenevyrizene");
            cut.InvokeAsync(() => cut.Find("#usenevyrizene").Change(true));
            TestApp.Click(cut, "Použít");
            // The unsettled filter keeps two delivery notes, including one that has no settlement
            // at all.
            cut.WaitForAssertion(() => Assert.Equal(new[] { "DV250003", "DV250002" }, TestApp.Rows(cut)), Wait);

            TestApp.Click(cut, "Menu");
            cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", app.Navigation.Uri), Wait);
            TestApp.Click(cut, "Prodejky");
            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);
            TestApp.Click(cut, "Aktualizovat");
            cut.WaitForAssertion(() => Assert.Equal(3, TestApp.Rows(cut).Length), Wait);
            // The sale slip list offers no filter button.
            Assert.Empty(cut.FindAll("#bottom-navbar-button-filter"));
        }

        [Fact]
        public void NegativeDaysBackAreSavedAsZero()
        {
            using var app = new TestApp();
            var cut = OpenAndSync(app, "Prodejky");

            TestApp.Click(cut, "Funkce");
            TestApp.Click(cut, "Nastavení aktualizace");
            cut.WaitForElement("#numberofdaysbackwards");
            // A negative days-back value is stored as zero, which the header then shows.
            cut.InvokeAsync(() => cut.Find("#numberofdaysbackwards").Change("-5"));
            TestApp.Click(cut, "Aktualizovat nyní");
            cut.WaitForAssertion(() => Assert.Contains("Prodejky 0 dnů zpětně", cut.Find(".top-navbar").TextContent), Wait);
        }
    }
}
