/*
 * Tests the business directory in DEMO mode, where the first "Aktualizovat" loads six sample
 * companies without a server. OpenSynced logs in, opens the tile, waits for the empty state and
 * syncs, then waits until the expected number of names is shown. Names reads those names from the
 * gold spans. The tests cover search, paging, the usefirmyico filter kept across reopening, a
 * repeated sync, a reset sync, and the company card with its report link. Some tests change the
 * static MaxCountInPage or the AdresarFirem table directly.
 */
using Bunit;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;

namespace MiniFrameS3.Tests
{
    public class BusinessDirectoryTests
    {
        /// <summary>
        /// Longest time any retried assertion here waits for the asynchronous UI.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        /// <summary>DEMO login, the "Adresář firem" tile and the first "Aktualizovat".</summary>
        static IRenderedComponent<Routes> OpenSynced(TestApp App, int RowsInPage = 6)
        {
            var cut = App.LoginDemo();
            TestApp.Click(cut, "Adresář firem");
            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);
            TestApp.Click(cut, "Aktualizovat");
            // The sync is treated as done only once the expected number of names has rendered.
            cut.WaitForAssertion(() => Assert.Equal(RowsInPage, Names(cut).Count), Wait);
            return cut;
        }

        static List<string> Names(IRenderedComponent<Routes> Cut)
        {
            return Cut.FindAll("span[style='color:gold;']").Select(e => e.TextContent).ToList();
        }

        [Fact]
        public void J19_SyncShowsCompaniesSortedAndSearchNarrowsAndClears()
        {
            using var app = new TestApp();
            var cut = OpenSynced(app);

            Assert.Equal(new[] { "Autoservis Brzda a syn", "Bednářství Dub", "Čistírna Šťastná v.o.s.", "Elektro Jiskra a.s.", "Pekárna U Zlatého klasu s.r.o.", "Zahradnictví Modrý květ s.r.o." }, Names(cut));
            Assert.Contains("+420 387 000 301", cut.Markup);
            Assert.Contains("obchod@jiskra.example", cut.Markup);

            // The first "Najít" opens the search field; the second one, after typing, runs the
            // search.
            TestApp.Click(cut, "Najít");
            cut.WaitForElement("input[name=searchkeyword]");
            // Upper case without diacritics is typed on purpose: exactly one company is expected
            // to match, so the match ignores case and accents.
            cut.InvokeAsync(() => cut.Find("input[name=searchkeyword]").Input("BUDEJOVICE"));
            TestApp.Click(cut, "Najít");
            cut.WaitForAssertion(() => Assert.Equal(new[] { "Čistírna Šťastná v.o.s." }, Names(cut)), Wait);

            // Tapping "Najít" while a search is active clears it and brings back all six
            // companies.
            TestApp.Click(cut, "Najít");
            cut.WaitForAssertion(() => Assert.Equal(6, Names(cut).Count), Wait);
        }

        [Fact]
        public void J19_PagingWithArrowsAndPageShift()
        {
            using var app = new TestApp();
            // MaxCountInPage is static and shared, so the finally block puts it back to 100 for
            // the other tests.
            BaseApplication.MaxCountInPage = 2;
            try
            {
                // At two per page the six companies make three pages, and the first page holds the
                // first two names by sort order.
                var cut = OpenSynced(app, 2);
                Assert.Equal(new[] { "Autoservis Brzda a syn", "Bednářství Dub" }, Names(cut));

                cut.InvokeAsync(() => cut.Find("#bottom-navbar-button-next").Click());
                cut.WaitForAssertion(() => Assert.Equal(new[] { "Čistírna Šťastná v.o.s.", "Elektro Jiskra a.s." }, Names(cut)), Wait);
                cut.InvokeAsync(() => cut.Find("#bottom-navbar-button-previous").Click());
                cut.WaitForAssertion(() => Assert.Equal("Autoservis Brzda a syn", Names(cut)[0]), Wait);

                // The page indicator reads current/total; clicking it opens the page choice
                // showing "Strana 1 z 3".
                TestApp.Click(cut, "1/3");
                cut.WaitForAssertion(() => Assert.Contains("Strana 1 z 3", cut.Markup), Wait);
                TestApp.Click(cut, "Na poslední stranu");
                cut.WaitForAssertion(() => Assert.Equal(new[] { "Pekárna U Zlatého klasu s.r.o.", "Zahradnictví Modrý květ s.r.o." }, Names(cut)), Wait);
                // After the jump to the last page, the indicator reads 3/3 and opens the same
                // choice again.
                TestApp.Click(cut, "3/3");
                TestApp.Click(cut, "Na první stranu");
                cut.WaitForAssertion(() => Assert.Equal("Autoservis Brzda a syn", Names(cut)[0]), Wait);
            }
            finally
            {
                BaseApplication.MaxCountInPage = 100;
            }
        }

        [Fact]
        public void J20_IcoFilterNarrowsAndIsStillSetAfterReopening()
        {
            using var app = new TestApp();
            var cut = OpenSynced(app);

            TestApp.Click(cut, "Filtr");
            cut.WaitForElement("#usefirmyico");
            // Ticking usefirmyico and applying it keeps four of the six demo companies, dropping
            // the one checked below.
            cut.InvokeAsync(() => cut.Find("#usefirmyico").Change(true));
            TestApp.Click(cut, "Použít");
            cut.WaitForAssertion(() => Assert.Equal(4, Names(cut).Count), Wait);
            Assert.DoesNotContain("Bednářství Dub", Names(cut));

            // Leaving through Menu and reopening the tile checks that the filter is stored, not
            // just held by the open page.
            TestApp.Click(cut, "Menu");
            cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", app.Navigation.Uri), Wait);
            TestApp.Click(cut, "Adresář firem");
            cut.WaitForAssertion(() => Assert.Equal(4, Names(cut).Count), Wait);
            TestApp.Click(cut, "Filtr");
            // The checkbox must come back checked, which shows the saved filter state is read back
            // into the dialog.
            cut.WaitForAssertion(() => Assert.True(cut.Find("#usefirmyico").HasAttribute("checked")), Wait);
        }

        [Fact]
        public void J21_SecondSyncDoublesNoRow()
        {
            using var app = new TestApp();
            var cut = OpenSynced(app);
            // The row with Cislo 4 is renamed directly in the database; the next sync must
            // overwrite it rather than add a second row.
            TestApp.Scalar("UPDATE AdresarFirem SET Nazev = 'Přepsáno' WHERE Cislo = 4");

            TestApp.Click(cut, "Aktualizovat");
            cut.WaitForAssertion(() => Assert.Contains("Bednářství Dub", Names(cut)), Wait);
            Assert.Equal(6, Names(cut).Count);
            // Six rows in the table after two syncs means each synced company replaced its local
            // row.
            Assert.Equal(6L, TestApp.Scalar("SELECT COUNT(*) FROM AdresarFirem"));
        }

        [Fact]
        public void J22_UpdateSettingsReloadsEverything()
        {
            using var app = new TestApp();
            var cut = OpenSynced(app);
            // A row deleted locally is restored only by the full reload that the useupdatereset
            // setting requests.
            TestApp.Scalar("DELETE FROM AdresarFirem WHERE Cislo = 4");

            TestApp.Click(cut, "Funkce");
            TestApp.Click(cut, "Nastavení aktualizace");
            cut.WaitForElement("#useupdatereset");
            cut.InvokeAsync(() => cut.Find("#useupdatereset").Change(true));
            TestApp.Click(cut, "Aktualizovat nyní");
            // The count is read on the dispatcher inside the retried assertion, because the reload
            // finishes asynchronously.
            cut.WaitForAssertion(() => Assert.Equal(6L, cut.InvokeAsync(() => TestApp.Scalar("SELECT COUNT(*) FROM AdresarFirem")).Result), Wait);
        }

        [Fact]
        public void J23_CompanyCardOpensAndClosesBackToTheList()
        {
            using var app = new TestApp();
            var cut = OpenSynced(app);

            // Index 3 is the fourth company by sort order, whose card is number 5 in the demo
            // data.
            cut.InvokeAsync(() => cut.FindAll(".list-grid-record, .list-grid-record2")[3].Click());
            cut.WaitForAssertion(() => Assert.Contains("Karta adresy č. 5", cut.Markup), Wait);
            Assert.Contains("CZ12345605", cut.Markup);
            Assert.Contains("3456789012 / 0800", cut.Markup);
            Assert.Contains("ODB, VIP", cut.Markup);
            Assert.Contains("Karel Novák", cut.Markup);
            Assert.Contains("Sklad Pelhřimov", cut.Markup);

            TestApp.Click(cut, "Zavřít");
            cut.WaitForAssertion(() => Assert.DoesNotContain("Karta adresy", cut.Markup), Wait);
            Assert.Equal(6, Names(cut).Count);
            Assert.Contains(">Menu<", cut.Markup);
        }

        [Fact]
        public void J24_CardReportButtonOpensTheCompanyReport()
        {
            using var app = new TestApp();
            var cut = OpenSynced(app);

            cut.InvokeAsync(() => cut.FindAll(".list-grid-record, .list-grid-record2")[3].Click());
            cut.WaitForAssertion(() => Assert.Contains("Karta adresy č. 5", cut.Markup), Wait);
            TestApp.Click(cut, "Které produkty firma odebrala?");

            // The report URL carries the company name as UTF-8 bytes in Base64 and then
            // URL-escapes it, because Base64 can contain '+', '/' and '='.
            string nazev = Uri.EscapeDataString(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Elektro Jiskra a.s.")));
            cut.WaitForAssertion(() => Assert.EndsWith("/overviewreportcard?reporttype=8&cisloadresy=5&nazevadresy=" + nazev, app.Navigation.Uri), Wait);
            // The report page shows the decoded name in a read-only input, so the value is matched
            // by its ending.
            cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("input[readonly]"), e => e.GetAttribute("value").EndsWith("Elektro Jiskra a.s.")), Wait);
        }
    }
}
