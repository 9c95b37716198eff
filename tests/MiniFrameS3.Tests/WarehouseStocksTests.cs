/*
 * Tests the warehouse stock page after a DEMO login: the first sync, paging and search, the group
 * filter and its saved row in Filtry, update settings that choose a warehouse and reload all, what
 * the stock card shows, favourites, putting items into the cart, and opening the cart from the
 * Funkce menu. OpenSynced brings every test to the synced list, and the other helpers find and tap
 * its rows by their record classes. Each test builds its own TestApp, which resets the app's
 * static state and is disposed at the test's end.
 */
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;

namespace MiniFrameS3.Tests
{
    public class WarehouseStocksTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>DEMO login, tile "Zásoby na skladě", first sync by "Aktualizovat".</summary>
        static IRenderedComponent<Routes> OpenSynced(TestApp App)
        {
            var cut = App.LoginDemo();
            TestApp.Click(cut, "Zásoby na skladě");
            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);
            TestApp.Click(cut, "Aktualizovat");
            // With no filter the sync is done once "Akušroubovák 18 V" heads the list; later tests
            // use this as the default first row.
            cut.WaitForAssertion(() => Assert.StartsWith("Akušroubovák 18 V", First(cut)), Wait);
            return cut;
        }

        static List<IElement> Rows(IRenderedComponent<Routes> Cut)
        {
            return Cut.FindAll("div.list-grid-record, div.list-grid-record2").ToList();
        }

        /// <summary>
        /// Index 0 throws while the list is still empty.
        /// </summary>
        static string First(IRenderedComponent<Routes> Cut)
        {
            return Rows(Cut)[0].TextContent;
        }

        /// <summary>
        /// Matches on a part of the row text and clicks the first hit, so the description must be
        /// unique within the listed rows.
        /// </summary>
        static void Tap(IRenderedComponent<Routes> Cut, string Popis)
        {
            Cut.InvokeAsync(() => Rows(Cut).First(e => e.TextContent.Contains(Popis)).Click());
        }

        static void OpenCard(IRenderedComponent<Routes> Cut, string Popis)
        {
            Tap(Cut, Popis);
            Cut.WaitForAssertion(() => Assert.Contains("Karta zásoby č.", Cut.Markup), Wait);
        }

        [Fact]
        public void J26_FirstSyncListsTheItemsAndSearchAndPagingWork()
        {
            using var app = new TestApp();
            // MaxCountInPage is static and ResetApplicationState leaves it alone, so it is saved
            // here and restored in finally for the tests that follow.
            int maxCountInPage = BaseApplication.MaxCountInPage;
            try
            {
                // Six items at four per page make two pages: "1/2" with four rows, then 6 - 4 = 2
                // rows on the second page.
                BaseApplication.MaxCountInPage = 4;
                var cut = OpenSynced(app);

                Assert.Equal(4, Rows(cut).Count);
                Assert.Contains("Cena s DPH", cut.Markup);
                Assert.Contains("Spojovací materiál", cut.Markup);
                Assert.Contains("1/2", cut.Find("div.bottom-navbar").TextContent);

                cut.InvokeAsync(() => cut.Find("#bottom-navbar-button-next").Click());
                cut.WaitForAssertion(() => Assert.StartsWith("Sada bitů 32 ks", First(cut)), Wait);
                Assert.Equal(2, Rows(cut).Count);

                cut.InvokeAsync(() => cut.Find("#bottom-navbar-button-search").Click());
                // The uppercase keyword without diacritics still finds "Akušroubovák 18 V" and
                // nothing else.
                cut.InvokeAsync(() => cut.Find("input[name=searchkeyword]").Input("SROUBOVAK"));
                TestApp.Click(cut, "Najít");
                cut.WaitForAssertion(() => Assert.Single(Rows(cut)), Wait);
                Assert.StartsWith("Akušroubovák 18 V", First(cut));
            }
            finally
            {
                BaseApplication.MaxCountInPage = maxCountInPage;
            }
        }

        [Fact]
        public void J27_FilterByGroupWithFullViewAndOrderIsKeptInFiltry()
        {
            using var app = new TestApp();
            var cut = OpenSynced(app);

            TestApp.Click(cut, "Filtr");
            cut.WaitForElement("#sklad");
            // Warehouse 1, group "1/2", full view and order by Katalog give three rows led by
            // "Hmoždinka 8 mm". The full view is what shows the Rezervace and Čárový kód columns.
            cut.InvokeAsync(() => cut.Find("#sklad").Change("1"));
            cut.InvokeAsync(() => cut.Find("#skladskladovaskupina").Change("1/2"));
            cut.InvokeAsync(() => cut.Find("#uspornezobrazeni").Change(false));
            cut.InvokeAsync(() => cut.Find("#orderfield").Change("Katalog"));
            TestApp.Click(cut, "Použít");

            cut.WaitForAssertion(() => Assert.Equal(3, Rows(cut).Count), Wait);
            Assert.StartsWith("Hmoždinka 8 mm", First(cut));
            Assert.Contains("Rezervace", cut.Markup);
            Assert.Contains("Čárový kód", cut.Markup);

            // Back on the page later: the filter comes from Filtry. Compact view without VAT.
            app.Navigation.NavigateTo("/mainpanel");
            TestApp.Click(cut, "Zásoby na skladě");
            cut.WaitForAssertion(() => Assert.Equal(3, Rows(cut).Count), Wait);
            TestApp.Click(cut, "Filtr");
            cut.WaitForElement("#uspornezobrazeni");
            Assert.Equal("1/2", cut.Find("#skladskladovaskupina").GetAttribute("value"));
            cut.InvokeAsync(() => cut.Find("#uspornezobrazeni").Change(true));
            cut.InvokeAsync(() => cut.Find("#usecenasdph").Change(false));
            TestApp.Click(cut, "Použít");
            cut.WaitForAssertion(() => Assert.Contains("Cena bez DPH", cut.Markup), Wait);
            Assert.Contains(145.9m.ToString("N2"), Rows(cut)[1].TextContent);
            // Saving the filter a second time leaves one Filtry row for SkladoveZasoby, not two.
            Assert.Equal(1L, TestApp.Scalar("SELECT COUNT(*) FROM Filtry WHERE ObjectName = 'SkladoveZasoby'"));
        }

        [Fact]
        public void J28_UpdateSettingsChooseTheWarehouseAndReloadAll()
        {
            using var app = new TestApp();
            var cut = app.LoginDemo();
            TestApp.Click(cut, "Zásoby na skladě");
            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);

            TestApp.Click(cut, "Funkce");
            TestApp.Click(cut, "Nastavení aktualizace");
            cut.WaitForAssertion(() => Assert.Contains("Hlavní sklad (1)", cut.Markup), Wait);
            cut.InvokeAsync(() => cut.Find("#sklad1").Change(true));
            // The reset makes "Aktualizovat nyní" reload everything for warehouse 1, which gives
            // six rows.
            cut.InvokeAsync(() => cut.Find("#useupdatereset").Change(true));
            TestApp.Click(cut, "Aktualizovat nyní");

            cut.WaitForAssertion(() => Assert.Equal(6, Rows(cut).Count), Wait);
            // The settings row stores the chosen warehouse as '<1>' and is no longer marked as a
            // first update.
            Assert.Equal(1L, TestApp.Scalar("SELECT COUNT(*) FROM SkladoveZasobyUpdateSettings WHERE SkladyIDs = '<1>' AND NOT FirstUpdate"));
            Assert.Equal(2L, TestApp.Scalar("SELECT COUNT(*) FROM SkladoveSkupiny"));
        }

        [Fact]
        public void J29_StockCardShowsPriceLevelsMasksPurchasePriceAndHidesSetPrices()
        {
            using var app = new TestApp();
            var cut = OpenSynced(app);
            // Taken away after login, because the login fills LoginInfo. The card must then mask
            // the purchase price.
            BaseApplication.LoginInfo.AR_PorizovaciCeny = false;

            OpenCard(cut, "Akušroubovák 18 V");
            Assert.Contains("VO bez DPH", cut.Markup);
            Assert.Contains(2286.9m.ToString("N4"), cut.Markup);
            Assert.Contains(2057.8512m.ToString("N4"), cut.Markup);
            // The mask stands where the purchase price would be, and the next check makes sure
            // 1650.5 appears nowhere.
            Assert.Contains("***,****", cut.Markup);
            Assert.DoesNotContain(1650.5m.ToString("N4"), cut.Markup);

            TestApp.Click(cut, "Zavřít");
            cut.WaitForAssertion(() => Assert.DoesNotContain("Karta zásoby č.", cut.Markup), Wait);

            OpenCard(cut, "Sada bitů 32 ks");
            // A card of the set type shows this notice instead of its prices.
            Assert.Contains("u karet typu \"sada\" není zobrazení cen podporováno", cut.Markup);
            Assert.DoesNotContain("Prod. cena s DPH", cut.Markup);
        }

        [Fact]
        public void J30_FavouriteMovesTheItemToTheTopAndBack()
        {
            using var app = new TestApp();
            var cut = OpenSynced(app);

            OpenCard(cut, "Vrut do dřeva 4x40");
            TestApp.Click(cut, "Označit jako oblíbenou položku");
            // Marking the item as a favourite moves it to the top of the list.
            cut.WaitForAssertion(() => Assert.StartsWith("Vrut do dřeva 4x40", First(cut)), Wait);

            OpenCard(cut, "Vrut do dřeva 4x40");
            TestApp.Click(cut, "Zrušit příznak oblíbené položky");
            // Unmarking it brings back the default order.
            cut.WaitForAssertion(() => Assert.StartsWith("Akušroubovák 18 V", First(cut)), Wait);
        }

        [Fact]
        public void J31_CardAndQuickInsertPutTheItemIntoTheCart()
        {
            using var app = new TestApp();
            var cut = OpenSynced(app);

            OpenCard(cut, "Sada bitů 32 ks");
            TestApp.Click(cut, "Vložit do košíku");
            // A set item is refused by the cart with this message.
            cut.WaitForAssertion(() => Assert.Contains("nelze je vložit do košíku", cut.Markup), Wait);
            TestApp.Click(cut, "Zavřít");

            OpenCard(cut, "Kladivo zámečnické 500 g");
            TestApp.Click(cut, "Vložit do košíku");
            cut.WaitForAssertion(() => Assert.Contains("Položka košíku", cut.Markup), Wait);
            TestApp.Click(cut, "OK");
            cut.WaitForAssertion(() => Assert.Contains("Položka byla vložena do košíku", cut.Markup), Wait);
            // The cart line keeps the description together with warehouse 1 and card number 12.
            Assert.Equal(1L, TestApp.Scalar("SELECT COUNT(*) FROM KosikPolozky WHERE Popis = 'Kladivo zámečnické 500 g' AND CisloSkladu = 1 AND CisloKmKarty = 12"));
            TestApp.Click(cut, "Zavřít");

            TestApp.Click(cut, "Filtr");
            cut.WaitForElement("#userychlevkladani");
            // With quick insert on, tapping a row opens the cart item dialog directly instead of
            // the stock card.
            cut.InvokeAsync(() => cut.Find("#userychlevkladani").Change(true));
            TestApp.Click(cut, "Použít");
            cut.WaitForAssertion(() => Assert.Equal(6, Rows(cut).Count), Wait);
            Tap(cut, "Vrut do dřeva 4x40");
            cut.WaitForAssertion(() => Assert.Contains("Položka košíku", cut.Markup), Wait);
            TestApp.Click(cut, "OK");
            // Both inserts go into one cart: two KosikPolozky rows under a single Kosik row.
            cut.WaitForAssertion(() => Assert.Equal(2L, TestApp.Scalar("SELECT COUNT(*) FROM KosikPolozky")), Wait);
            Assert.Equal(1L, TestApp.Scalar("SELECT COUNT(*) FROM Kosik"));
        }

        [Fact]
        public void J32_FunctionsCartOpensTheCartInProgress()
        {
            using var app = new TestApp();
            var cut = OpenSynced(app);

            TestApp.Click(cut, "Funkce");
            TestApp.Click(cut, "Košík");
            cut.WaitForAssertion(() => Assert.Contains("Souhrn", cut.Markup), Wait);
        }
    }
}
