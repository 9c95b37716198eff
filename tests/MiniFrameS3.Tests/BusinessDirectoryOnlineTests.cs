/*
 * Runs the business directory end to end against a local account server process. Each test goes
 * through OpenSynced, which logs in online, sets the directory licence on the shared LoginInfo and
 * runs the first "Aktualizovat". After that, a test either edits the server's "companies" root
 * through ChangeRoot or opens a card. The checks use two helpers: Names reads the rendered company
 * names, and Execute queries the local AdresarFirem table. Each test disposes both the app and the
 * server process through using.
 */
using Bunit;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json.Linq;

namespace MiniFrameS3.Tests
{
    /// <summary>
    /// The business directory online, against the account server and GraphQL API stand-ins
    /// (stubs/Servers: graphql/&lt;V25&gt;/companies.json). The stand-in grants no licence: each test
    /// logs in, then sets the directory's licence in LoginInfo itself.
    /// </summary>
    public class BusinessDirectoryOnlineTests
    {
        /// <summary>
        /// Upper bound for each retried assertion in this class, because syncs and card loads
        /// finish asynchronously after the click that starts them.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        /// <summary>Online login with the Přístupové ID typed as a user does, the licence set, the tile and the first "Aktualizovat".</summary>
        private static IRenderedComponent<Routes> OpenSynced(TestApp App)
        {
            var cut = App.LoginWithAccessID();

            // Set after the online login and before the tile is clicked, because the server grants
            // no licence and the directory is opened right after.
            BaseApplication.LoginInfo.LicAdresarFirem = true;
            TestApp.Click(cut, "Adresář firem");
            // The empty-state text confirms that no sync has run yet, so the next click is the
            // first full sync.
            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);
            TestApp.Click(cut, "Aktualizovat");
            // Four names means the sync has filled the list with every company in the server's
            // sample root.
            cut.WaitForAssertion(() => Assert.Equal(4, Names(cut).Count), Wait);
            return cut;
        }

        private static List<string> Names(IRenderedComponent<Routes> Cut)
        {
            // Only the company names are rendered in gold spans, so this returns them in display
            // order.
            return Cut.FindAll("span[style='color:gold;']").Select(e => e.TextContent).ToList();
        }

        private static object Execute(IRenderedComponent<Routes> Cut, string Sql)
        {
            // Runs the query on the renderer's dispatcher and blocks on Result, so the read goes
            // through the same thread as the component's work.
            return Cut.InvokeAsync(() => TestApp.Scalar(Sql)).Result;
        }

        [Fact]
        public void SyncStoresTheStandardCompaniesWithTheirPriceLevelsAndTheCardShowsTheDetail()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenSynced(app);

            Assert.Equal(new[] { "Kovárna Podkova s.r.o.", "Mlékárna Bílý hrnek a.s.", "Papírnictví Pero v.o.s.", "Truhlářství Hobl - dílna" }, Names(cut));
            // Company 104's price levels are stored as one semicolon-joined string.
            Assert.Equal("VO;MO;AKCE", Execute(cut, "SELECT Ceny FROM AdresarFirem WHERE Cislo = 104"));
            // The stored trade name differs from the displayed name of the same company, which
            // carries an extra suffix.
            Assert.Equal("Truhlářství Hobl", Execute(cut, "SELECT ObchNazev FROM AdresarFirem WHERE Cislo = 103"));

            // Rows carry one of the two classes, so both are selected; index 0 is the first
            // company by name.
            cut.InvokeAsync(() => cut.FindAll(".list-grid-record, .list-grid-record2")[0].Click());
            cut.WaitForAssertion(() => Assert.Contains("Karta adresy č. 101", cut.Markup), Wait);
            Assert.Contains("586 01", cut.Markup);
            Assert.Contains("Ing. Pavel Kladivo", cut.Markup);
            Assert.Contains("Sklad Třešť", cut.Markup);
        }

        [Fact]
        public void TheNextSyncPicksUpACompanyChangedAtTheServer()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenSynced(app);

            server.ChangeRoot("companies", Companies =>
            {
                JToken changed = Companies.First(c => (int)c["id"] == 102);
                changed["deliveryAddress"]["name"] = "Mlékárna Modrý hrnek a.s.";
                // Moving the change stamp to now makes the record newer than the last sync, so the
                // incremental sync fetches it.
                changed["lastChangeDate"] = DateTime.Now.ToString("yyyy-MM-dd'T'00:00:00");
                changed["lastChangeTime"] = DateTime.Now.ToString("HH:mm:ss");
            });
            TestApp.Click(cut, "Aktualizovat");

            cut.WaitForAssertion(() => Assert.Contains("Mlékárna Modrý hrnek a.s.", Names(cut)), Wait);
            // The count stays at four because the changed company replaced its row instead of
            // being added.
            Assert.Equal(4, Names(cut).Count);
        }

        [Fact]
        public void ACompanyDeletedAtTheServerIsRemovedWhenItsCardIsOpened()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenSynced(app);

            // The local row is now stale, and the deletion is only noticed when the card is read
            // from the server.
            server.ChangeRoot("companies", Companies => Companies.First(c => (int)c["id"] == 101).Remove());
            cut.InvokeAsync(() => cut.FindAll(".list-grid-record, .list-grid-record2")[0].Click());

            cut.WaitForAssertion(() => Assert.Contains("Tato adresa již byla v Money smazána.", cut.Markup), Wait);
            Assert.DoesNotContain("Kovárna Podkova s.r.o.", Names(cut));
            // COUNT(*) comes back as a long, hence 0L.
            Assert.Equal(0L, Execute(cut, "SELECT COUNT(*) FROM AdresarFirem WHERE Cislo = 101"));
        }
    }
}
