/*
 * Checks the online warehouse stock sync. The items of the chosen warehouse are stored with their
 * group path flattened into names joined by " > ", and with prices both without and with VAT. An
 * item removed at the server is removed locally when its card is opened. OpenSynced drives the
 * path a user takes, from login with the access ID to the first update of warehouse 1, and hands
 * the rendered router to both tests. Each test owns its TestApp and server process, and both are
 * disposed when the test ends.
 */
using Bunit;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;

namespace MiniFrameS3.Tests
{
    /// <summary>
    /// Warehouse stocks online against the GraphQL API stand-in (stubs/Servers/graphql, agenda V25:
    /// warehouses.json, warehouseStocks.json), behind the licence check.
    /// </summary>
    public class WarehouseStocksOnlineTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>Online login with the Přístupové ID, licence set by the test, tile, "Aktualizovat" with warehouse 1 chosen.</summary>
        internal static IRenderedComponent<Routes> OpenSynced(TestApp App)
        {
            var cut = App.LoginWithAccessID();
            // LoginInfo stays null until the login fills it, so the licence flag can only be set
            // once LoginWithAccessID has returned.
            BaseApplication.LoginInfo.LicSkladoveZasoby = true;

            TestApp.Click(cut, "Zásoby na skladě");
            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);
            TestApp.Click(cut, "Aktualizovat");
            // Waiting for the warehouse names makes sure #sklad1 is rendered before it is ticked.
            cut.WaitForAssertion(() => Assert.Contains("Prodejna Brno (2)", cut.Markup), Wait);
            cut.InvokeAsync(() => cut.Find("#sklad1").Change(true));
            TestApp.Click(cut, "Aktualizovat nyní");
            cut.WaitForAssertion(() => Assert.Equal(4, Rows(cut).Count), Wait);
            return cut;
        }

        private static List<AngleSharp.Dom.IElement> Rows(IRenderedComponent<Routes> Cut)
        {
            return Cut.FindAll("div.list-grid-record, div.list-grid-record2").ToList();
        }

        /// <summary>
        /// Reads the first column of every row as text in the invariant culture, so decimals
        /// compare as "1500" or "2471.0744" whatever the test thread's culture is.
        /// </summary>
        private static List<string> Column(string Sql)
        {
            var Result = new List<string>();
            using var cmd = BaseApplication.AgendaConnection.CreateCommand();
            cmd.CommandText = Sql;
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
                Result.Add(Convert.ToString(reader.GetValue(0), System.Globalization.CultureInfo.InvariantCulture));
            return Result;
        }

        [Fact]
        public void J28_ASyncOfTheChosenWarehouseStoresItsItemsWithFlattenedGroupsAndBothPrices()
        {
            using var app = new TestApp();
            // Declared after the app, so it is disposed before the app.
            using var server = new AccountServerProcess();
            var cut = OpenSynced(app);

            Assert.Equal(new[] { "201", "202", "203", "205" }, Column("SELECT ID_SkSezZs FROM SkladoveZasoby ORDER BY ID_SkSezZs"));
            Assert.Equal(new[] { "Nářadí", "Nářadí > Elektrické nářadí", "Nářadí > Elektrické nářadí > Akumulátorové", "Nářadí > Ruční nářadí", "Spojovací materiál" },
                Column("SELECT Nazev FROM SkladoveSkupiny ORDER BY Nazev"));
            Assert.Equal(new[] { "2471.0744", "2990" }, Column("SELECT ZaklCenaBDPH FROM SkladoveZasoby WHERE ID_SkSezZs = 201 UNION ALL SELECT ZaklCenaSDPH FROM SkladoveZasoby WHERE ID_SkSezZs = 201"));
            Assert.Equal(new[] { "1500", "1815" }, Column("SELECT ZaklCenaBDPH FROM SkladoveZasoby WHERE ID_SkSezZs = 202 UNION ALL SELECT ZaklCenaSDPH FROM SkladoveZasoby WHERE ID_SkSezZs = 202"));
            Assert.Contains("Nářadí > Elektrické nářadí > Akumulátorové", Rows(cut).Single(e => e.TextContent.Contains("Aku šroubovák 12 V")).TextContent);
        }

        [Fact]
        public void J29_TheCardShowsThePriceLevelsAndAnItemDeletedAtTheServerIsRemoved()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenSynced(app);

            cut.InvokeAsync(() => Rows(cut).First(e => e.TextContent.Contains("Vrtačka příklepová 750 W")).Click());
            cut.WaitForAssertion(() => Assert.Contains("Karta zásoby č. 21", cut.Markup), Wait);
            Assert.Contains("VO bez DPH", cut.Markup);
            Assert.Contains(2601.5m.ToString("N4"), cut.Markup);
            TestApp.Click(cut, "Zavřít");

            // Removes the item with id 202 from the server's warehouseStocks data while its row is
            // still listed, so tapping that row makes the card find it gone.
            server.ChangeRoot("warehouseStocks", Items => Items.Single(i => (int)i["id"] == 202).Remove());
            cut.InvokeAsync(() => Rows(cut).First(e => e.TextContent.Contains("Aku šroubovák 12 V")).Click());

            cut.WaitForAssertion(() => Assert.Contains("Tato zásoba již byla v Money smazána.", cut.Markup), Wait);
            Assert.Equal(3, Rows(cut).Count);
            Assert.Empty(Column("SELECT ID FROM SkladoveZasoby WHERE ID_SkSezZs = 202"));
        }
    }
}
