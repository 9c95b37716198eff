/*
 * Runs the document lists online against a local account server process, using the issued invoices
 * list. DropRoot rewrites one of the server's root files so that its sample dates line up with
 * today, and can apply a further edit. OpenIssuedInvoices logs in, sets the invoice licence on
 * LoginInfo and opens the list; Sync clicks "Aktualizovat" and waits for the days-back header.
 * Each test drops the root before its first sync. A second DropRoot with a change stands for an
 * edit or a deletion at the server between syncs.
 */
using Bunit;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json.Linq;

namespace MiniFrameS3.Tests
{
    /// <summary>
    /// The document lists online, against the GraphQL API stand-in's agenda V25
    /// (stubs/Servers/graphql/5c7e2f1a-...). The stand-in grants no licence, so each test sets
    /// the licence of its list itself after the online login.
    /// </summary>
    public class DocumentOnlineTests
    {
        /// <summary>
        /// Upper bound for each retried assertion, because syncs and card reads finish
        /// asynchronously.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        /// <summary>
        /// The stand-in's sample root moved in time so that its day (14.12.2026) is today,
        /// changed by Change, as the root file of the stand-in's working folder.
        /// </summary>
        internal static void DropRoot(AccountServerProcess Server, string Root, Action<JArray> Change = null)
        {
            // days is how far today lies from the sample's fixed day. If today were ten days
            // later, every date would move forward by 10 and keep its distance to today; an
            // earlier today gives a negative shift.
            int days = (DateTime.Today - new DateTime(2026, 12, 14)).Days;
            Server.ChangeRoot(Root, Items =>
            {
                // Only values that Json.NET already parsed as dates are shifted; date strings that
                // did not parse as dates stay as they are.
                foreach (JValue Date in Items.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.Date))
                    Date.Value = ((DateTime)Date).AddDays(days);
                // The caller's change runs after the shift, so dates it sets itself, such as
                // today, are not moved again.
                Change?.Invoke(Items);
            });
        }

        /// <summary>Logs in online with the account's Přístupové ID, grants the issued invoices' licence and opens their list.</summary>
        private static IRenderedComponent<Routes> OpenIssuedInvoices(TestApp App)
        {
            var cut = App.LoginWithAccessID();

            // Set after login because the server grants no licence, and before the tile is
            // clicked.
            BaseApplication.LoginInfo.LicFakturyVystavene = true;
            TestApp.Click(cut, "Faktury vystavené");
            cut.WaitForAssertion(() => Assert.Contains("Zatím nebyla provedena aktualizace", cut.Markup), Wait);
            return cut;
        }

        private static void Sync(IRenderedComponent<Routes> Cut)
        {
            TestApp.Click(Cut, "Aktualizovat");
            // The "dnů zpětně" header is awaited as the sign that the sync has finished.
            Cut.WaitForAssertion(() => Assert.Contains("dnů zpětně", Cut.Find(".top-navbar").TextContent), Wait);
        }

        [Fact]
        public void J15_AFullSyncKeepsTheLastNinetyDaysWithoutTaxDocuments()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            DropRoot(server, "issuedInvoices");
            var cut = OpenIssuedInvoices(app);

            Sync(cut);

            // Only three invoice numbers are expected from the whole root, so this checks the
            // 90-day window and the leaving out of tax documents.
            cut.WaitForAssertion(() => Assert.Equal(new[] { "FV260001", "FV260002", "FV260003" }, TestApp.Rows(cut)), Wait);
        }

        [Fact]
        public void J15_AnIncrementalSyncPicksUpAChangedDocument()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            DropRoot(server, "issuedInvoices");
            var cut = OpenIssuedInvoices(app);
            Sync(cut);
            cut.WaitForAssertion(() => Assert.Contains("Montáž regálů", cut.Markup), Wait);

            // The root is rebuilt from the sample, with the dates shifted again. Item 1 gets a new
            // description and a change stamp of now, newer than the last sync.
            DropRoot(server, "issuedInvoices", Items =>
            {
                Items[1]["description"] = "Montáž regálů a polic";
                Items[1]["lastChangeDate"] = DateTime.Today;
                Items[1]["lastChangeTime"] = DateTime.Now.ToString("HH:mm:ss");
            });
            Sync(cut);

            cut.WaitForAssertion(() => Assert.Contains("Montáž regálů a polic", cut.Markup), Wait);
        }

        [Fact]
        public void J17_TheCardIsReadOnlineByYearAndID()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            DropRoot(server, "issuedInvoices");
            var cut = OpenIssuedInvoices(app);
            Sync(cut);

            TestApp.ClickRow(cut, "FV260001");

            cut.WaitForAssertion(() => Assert.Contains("Detail faktury vystavené", cut.Markup), Wait);
            // The amount uses the current culture's N2 format, so the check does not depend on the
            // machine's locale.
            foreach (string text in new[] { "Kovo Brno s.r.o.", "obchod@kovo-brno.example", "Kovo Brno s.r.o. - provozovna", "Fakturujeme vám dodané zboží a práce.", "1. Šroub M8 x 40", "2. Vrták do kovu 6 mm", 283.5m.ToString("N2") })
            {
                Assert.Contains(text, cut.Markup);
            }
        }

        [Fact]
        public void J17_ADocumentDeletedInMoneyIsRemovedLocally()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            DropRoot(server, "issuedInvoices");
            var cut = OpenIssuedInvoices(app);
            Sync(cut);
            cut.WaitForAssertion(() => Assert.Equal(3, TestApp.Rows(cut).Length), Wait);

            // Removing item 1 deletes the second invoice at the server, but the local list keeps
            // it until its card is opened.
            DropRoot(server, "issuedInvoices", Items => Items.RemoveAt(1));
            TestApp.ClickRow(cut, "FV260002");

            cut.WaitForAssertion(() => Assert.Contains("Tento doklad byl v Money již smazán.", cut.Markup), Wait);
            // Opening the deleted document's card removes it locally, leaving the other two in
            // their order.
            Assert.Equal(new[] { "FV260001", "FV260003" }, TestApp.Rows(cut));
        }
    }
}
