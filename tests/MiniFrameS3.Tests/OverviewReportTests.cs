/*
 * Runs each overview report of the DEMO agenda offline through the UI. A test logs in, opens a
 * report's settings card by tile or URL, sends the request and breaks off the simulated progress.
 * It then opens the stored request and checks the card's markup before returning to the menu.
 * OpenReport holds that common path, and company reports get a company number and a Base64 name in
 * the query. RequestAndBreakOff, NewReport, OpenDetail and Menu are the smaller steps, and all
 * waits share a ten-second timeout.
 */
using System.Globalization;
using System.Text;
using Bunit;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;

namespace MiniFrameS3.Tests
{
    public class OverviewReportTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public void J43_RequestFromThePanelAndOpenTheReadyRequest()
        {
            using var app = new TestApp();
            var cut = app.LoginDemo();
            TestApp.Click(cut, "Přehledové sestavy");
            // The DEMO login shows 11 report buttons on the panel.
            cut.WaitForAssertion(() => Assert.Equal(11, cut.FindAll(".settings-panel-button").Count), Wait);

            // A company report needs a company card.
            TestApp.Click(cut, "Doklady konkrétní firmy");
            // Started without a company, the company report stops with this message, which Zavřít
            // closes.
            WaitForText(cut, "Tento report je možné spustit pouze z karty adresy.");
            TestApp.Click(cut, "Zavřít");

            TestApp.Click(cut, "Menu");
            WaitForText(cut, "Přehledové sestavy");
            TestApp.Click(cut, "Přehledové sestavy");
            WaitForText(cut, "Hledání v Money podle klíčového slova");
            TestApp.Click(cut, "Hledání v Money podle klíčového slova");
            cut.WaitForElement("#globalsearch_searchtext", Wait);
            cut.InvokeAsync(() => cut.Find("#globalsearch_searchtext").Change("ab"));
            TestApp.Click(cut, "OK");
            // "ab" has two letters, fewer than the three the search needs, so the request is
            // refused; "stan" then passes.
            WaitForText(cut, "musí obsahovat alespoň 3 písmena.");

            cut.InvokeAsync(() => cut.Find("#globalsearch_searchtext").Change("stan"));
            TestApp.Click(cut, "OK");
            WaitForText(cut, "Probíhá generování sestavy...");
            // The DEMO run takes 30 simulated seconds, then opens the ready report.
            cut.WaitForAssertion(() => Assert.Contains("/globalsearchcard?reportid=", app.Navigation.Uri), TimeSpan.FromSeconds(45));
            WaitForText(cut, "Hledání podle klíčového slova");
        }

        [Fact]
        public void J43_SettingsWithTheProfitDetailRowsAreSavedAndShownAgain()
        {
            using var app = new TestApp();
            var cut = app.LoginDemo();
            // The card for report type 1 shows the company profit settings, whose fields carry the
            // companyprofit_ prefix.
            app.Navigation.NavigateTo("/overviewreportcard?reporttype=1");
            cut.WaitForElement("#companyprofit_useziskminulyrok", Wait);
            cut.InvokeAsync(() => cut.Find("#companyprofit_useziskminulyrok").Change(false));
            TestApp.Click(cut, "zde");
            WaitForText(cut, "Nastavení detailního rozpisu výsledovky");
            TestApp.Click(cut, "Nový řádek");
            cut.WaitForElement("#nazev", Wait);
            cut.InvokeAsync(() => cut.Find("#nazev").Change("odpisy"));
            cut.InvokeAsync(() => cut.Find("#vyraz").Change("551*"));
            TestApp.Click(cut, "OK");
            // The new row is listed as number 5 with its name and expression.
            WaitForText(cut, "5 odpisy = 551*");
            // Saving stores the settings and the detail row, which the card reads back when it
            // opens again.
            TestApp.Click(cut, "Uložit");
            RequestAndBreakOff(cut);

            // NewReport goes through the menu, so the settings card is built anew and can only
            // show stored values.
            NewReport(app, cut, "/overviewreportcard?reporttype=1");
            cut.WaitForElement("#companyprofit_useziskminulyrok", Wait);
            // The last-year profit box stays unticked, as it was saved.
            Assert.False(cut.Find("#companyprofit_useziskminulyrok").HasAttribute("checked"));
            TestApp.Click(cut, "zde");
            WaitForText(cut, "5 odpisy = 551*");
        }

        [Fact]
        public void J44_SalesReportCard()
        {
            using var app = new TestApp();
            var cut = OpenReport(app, OverviewReportTypeEnum.SalesReport);
            WaitForText(cut, "Meziroční srovnání za 4. čtvrtletí");
            Assert.Contains("Prodeje za minulý týden", cut.Markup);
            Assert.Contains($"Prodeje za rok {DateTime.Now.Year - 1}", cut.Markup);
            // The month that holds today sums its days up to today, this month's week rows among them.
            var rows = cut.FindAll(".objgrid1-row").Where(r => r.QuerySelectorAll("b").Length == 2).Select(r => (Name: r.QuerySelectorAll("b")[0].TextContent,
                Amount: decimal.Parse(r.QuerySelectorAll("b")[1].TextContent.Split(' ')[0], NumberStyles.Number))).ToList();
            // The rows ending in a space and the current year are taken as the months in order, so
            // in March ElementAt(2) picks March's row.
            decimal month = rows.Where(r => r.Name.EndsWith($" {DateTime.Now.Year}")).ElementAt(DateTime.Now.Month - 1).Amount;
            // This month's week rows end in ".M.yyyy" (".3.yyyy" in March); their sum may not
            // exceed the month's amount, which must be positive, and the message shows that amount
            // on failure.
            Assert.True(month > 0 && month >= rows.Where(r => r.Name.EndsWith($".{DateTime.Now:M.yyyy}")).Sum(r => r.Amount), $"{month}");
            Menu(app, cut);
        }

        [Fact]
        public void J45_CompanyProfitCard()
        {
            using var app = new TestApp();
            var cut = OpenReport(app, OverviewReportTypeEnum.CompanyProfit);
            WaitForText(cut, "Zisk firmy dle měsíců");
            TestApp.Click(cut, "Zobrazit detailní rozpis");
            // This row appears only in the detailed breakdown, so finding it shows the button
            // opened the breakdown.
            WaitForText(cut, "z toho Mzdové náklady");
            Menu(app, cut);
        }

        [Fact]
        public void J46_TurnoverCustomersCard()
        {
            using var app = new TestApp();
            var cut = OpenReport(app, OverviewReportTypeEnum.TurnoverCustomers);
            WaitForText(cut, "Obrat odběratelů");
            Assert.Contains("Hodnota obratu", cut.Markup);
            Menu(app, cut);
        }

        [Fact]
        public void J47_DebtorsCard()
        {
            using var app = new TestApp();
            var cut = OpenReport(app, OverviewReportTypeEnum.Debtors);
            WaitForText(cut, "Celkem po splatnosti:");
            TestApp.Click(cut, "Zobrazit rozpis podle intervalů po splatnosti");
            // The interval breakdown lists the band from the 91st day past due.
            WaitForText(cut, "Doklady od 91. dne po splatnosti");
            Menu(app, cut);
        }

        [Fact]
        public void J48_CreditorsCard()
        {
            using var app = new TestApp();
            var cut = OpenReport(app, OverviewReportTypeEnum.Creditors);
            WaitForText(cut, "Residents s.r.o.");
            TestApp.Click(cut, "Zobrazit rozpis podle intervalů po splatnosti");
            WaitForText(cut, "Souhrn věřitelů podle intervalů po splatnosti");
            Menu(app, cut);
        }

        [Fact]
        public void J49_InvoicesDueCard()
        {
            using var app = new TestApp();
            var cut = OpenReport(app, OverviewReportTypeEnum.InvoicesDue);
            WaitForText(cut, "již po splatnosti 4 dny");
            Assert.Contains("splatné dnes", cut.Markup);
            Menu(app, cut);
        }

        [Fact]
        public void J50_CashBankStateCard()
        {
            using var app = new TestApp();
            var cut = OpenReport(app, OverviewReportTypeEnum.CashBankState);
            WaitForText(cut, "Celkový stav finančních prostředků v Money");
            Assert.Contains("Pokladna vedená v Kč", cut.Markup);
            Menu(app, cut);
        }

        [Fact]
        public void J51_GlobalActionCardOpensTheDocument()
        {
            using var app = new TestApp();
            var cut = OpenReport(app, OverviewReportTypeEnum.GlobalAction);
            WaitForText(cut, "Petr Vzorový");
            // The first Detail button opens an issued invoice whose partner must be in the markup.
            OpenDetail(cut, 0, "Sportovní potřeby s.r.o.");
            TestApp.Click(cut, "Zavřít");
            // After the detail closes, the card is back and shows its one page as 1/1.
            WaitForText(cut, "1/1");
            Menu(app, cut);
        }

        [Fact]
        public void J52_SalesCompanyProductsCard()
        {
            using var app = new TestApp();
            var cut = OpenReport(app, OverviewReportTypeEnum.SalesCompanyProducts);
            WaitForText(cut, "Bota Goretex");
            Assert.Contains("Poslední 3 prodeje", cut.Markup);
            Assert.Contains("1/1", cut.Markup);
            Menu(app, cut);
        }

        [Fact]
        public void J53_CompanyDocumentsCardOpensTheDocument()
        {
            using var app = new TestApp();
            var cut = OpenReport(app, OverviewReportTypeEnum.CompanyDocuments);
            WaitForText(cut, "faktura vystavená 1025002");
            // The second Detail button is used here, and the third one in the global search test.
            OpenDetail(cut, 1, "Rucksack Sport");
            TestApp.Click(cut, "Zavřít");
            Menu(app, cut);
        }

        [Fact]
        public void J54_GlobalSearchCardOpensTheDocument()
        {
            using var app = new TestApp();
            var cut = OpenReport(app, OverviewReportTypeEnum.GlobalSearch);
            WaitForText(cut, "faktura vystavená 1025003");
            OpenDetail(cut, 2, "LÁTKY s.r.o");
            TestApp.Click(cut, "Zavřít");
            Menu(app, cut);
        }

        /// <summary>
        /// Requests a report of the type (the company reports from a company's link), breaks off
        /// the simulated progress and taps the stored request.
        /// </summary>
        private static IRenderedComponent<Routes> OpenReport(TestApp App, OverviewReportTypeEnum Type)
        {
            var cut = App.LoginDemo();
            // The company name goes into the query as Base64 of its UTF-8 bytes.
            string adresa = Convert.ToBase64String(Encoding.UTF8.GetBytes("Sportovní potřeby s.r.o."));
            // Only these two report types need a company; every other type is opened without the
            // address parameters.
            bool firma = Type == OverviewReportTypeEnum.SalesCompanyProducts || Type == OverviewReportTypeEnum.CompanyDocuments;
            App.Navigation.NavigateTo($"/overviewreportcard?reporttype={(int)Type}" + (firma ? $"&cisloadresy=1&nazevadresy={adresa}" : ""));
            // The OK button shows that the settings card has rendered.
            cut.WaitForElement(".modal-btn-ok", Wait);
            // Of these report types, only the global search needs a search text, and it must have
            // at least three letters.
            if (Type == OverviewReportTypeEnum.GlobalSearch)
            {
                cut.InvokeAsync(() => cut.Find("#globalsearch_searchtext").Change("stan"));
            }
            RequestAndBreakOff(cut);
            // The stored request is the single list row; tapping it opens the card, whose URI then
            // carries the report ID.
            cut.InvokeAsync(() => cut.Find(".list-grid-record2").Click());
            // "card?reportid=" matches every report's card path, since each path ends in card.
            cut.WaitForAssertion(() => Assert.Contains("card?reportid=", App.Navigation.Uri), Wait);
            return cut;
        }

        /// <summary>"OK" on the settings, then "Přerušit" on the progress: the request stays in the list.</summary>
        private static void RequestAndBreakOff(IRenderedComponent<Routes> Cut)
        {
            TestApp.Click(Cut, "OK");
            // Waiting for Přerušit ensures the simulated progress is showing before it is tapped.
            WaitForText(Cut, "Přerušit");
            TestApp.Click(Cut, "Přerušit");
            WaitForText(Cut, "Dotaz na report ");
        }

        /// <summary>Opens the report's page again, where the request waits, and asks for a new one.</summary>
        private static void NewReport(TestApp App, IRenderedComponent<Routes> Cut, string Url)
        {
            Menu(App, Cut);
            App.Navigation.NavigateTo(Url);
            WaitForText(Cut, "Dotaz na report ");
            TestApp.Click(Cut, "Nový report");
        }

        private static void OpenDetail(IRenderedComponent<Routes> Cut, int Index, string Partner)
        {
            // Detail buttons are matched by exact text and taken by position; ElementAt throws
            // when fewer exist.
            Cut.InvokeAsync(() => Cut.FindAll("button").Where(e => e.TextContent == "Detail").ElementAt(Index).Click());
            // Each document opened by these tests is an issued invoice detail.
            WaitForText(Cut, "Detail faktury vystavené");
            Assert.Contains(Partner, Cut.Markup);
        }

        private static void Menu(TestApp App, IRenderedComponent<Routes> Cut)
        {
            TestApp.Click(Cut, "Menu");
            // Menu ends on the main panel, which the next step or test relies on.
            Cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", App.Navigation.Uri), Wait);
        }

        private static void WaitForText(IRenderedComponent<Routes> Cut, string Text)
        {
            Cut.WaitForAssertion(() => Assert.Contains(Text, Cut.Markup), Wait);
        }
    }
}
