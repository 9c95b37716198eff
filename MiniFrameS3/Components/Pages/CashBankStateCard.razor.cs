using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json;

namespace MiniFrameS3.Components.Pages {
    [Route("/cashbankstatecard")]
    public class CashBankStateCard : BaseAppPage {
        #region "Inicializace"
        /// <summary>
        /// Read from the itemscount query string value and passed unchanged to DownloadDataReport;
        /// if the query omits it, it stays 0.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name="itemscount")]
        public int ItemsCount { get; set; }

        /// <summary>
        /// Read from the reportid query string value; the same ID is used both to download the
        /// report and to delete its local copy in ParseData.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name="reportid")]
        public string ReportID { get; set; } = string.Empty;

        [Inject] private NavigationManager? navManager { get; set; }    // dependency injection

        [Inject] private IJSRuntime? JsRuntime { get; set; }    // dependency injection

        /// <summary>
        /// Filled by ParseData before pageIsReady is set. Starting as empty lists means the render
        /// loops draw no rows rather than failing on null.
        /// </summary>
        private List<StavUctuPokladenRecord> stavUctuPokladenList = new List<StavUctuPokladenRecord>();
        /// <summary>
        /// Holds one total record per currency, rendered in the second section of BuildRenderTree.
        /// </summary>
        private List<StavFinProstredkuRecord> stavFinProstredkuList = new List<StavFinProstredkuRecord>();

        /// <summary>
        /// Each check runs in a fixed order: module, selected agenda, the AR_CashBankState
        /// permission, and then data loading. The page is marked ready only after every check has
        /// passed, so the report markup never renders with half-loaded data.
        /// </summary>
        protected override async Task OnInitializedAsync() {
            // This is reset before the first await, so any render that happens while base
            // initialization is still running shows only the shared routines.
            pageIsReady = false;
            await base.OnInitializedAsync();
            // If SetModule fails, this returns without navigating and pageIsReady stays false, so only the
            // shared routines render.
            if(!SetModule(AppModuleTypeEnum.CashBankStateCard)) return;
            if(!CheckSelectedAgenda()) {
                // Here forceLoad and replace are both false, so this is an in-app navigation that
                // adds a history entry.
                navManager!.NavigateTo("/mainpanel", false, false);
                return;
            }
            // This is a per-login permission flag; a user without it is sent back to the main
            // panel before any report data is downloaded.
            if(!BaseApplication.LoginInfo.AR_CashBankState) {
                navManager!.NavigateTo("/mainpanel", false, false);
                return;
            }
            //pokud jsou vstupní parametry stránky v pořádku, načtu data reportu
            if(!await ParseData()) {
                // ParseData returns false only when the remote download came back null or empty,
                // so this redirect follows the error message that ParseData shows.
                navManager!.NavigateTo("/mainpanel", false, false);
                return;
            }
            //přiřazení event listeneru na posun stránky pro pohled přehledového reportu "card"
            pageIsReady = true;
            // This runs only on the success path, after pageIsReady is set.
            await JsRuntime!.InvokeVoidAsync("OnScrollEvent");
            return;
            }
        #endregion


        #region "Vykreslení"
        /// <summary>
        /// The render tree is built by hand, and the sequence numbers are constants tied to each
        /// call site. Inside the foreach loops every row reuses the same numbers, which is how the
        /// diff matches repeated rows. Any new call needs its own number in ascending order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            //společné rutiny aplikace a obsluha hlavních tlačítek
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            // Creating the callback with this as receiver makes Blazor re-render this page after
            // MainButtonClick completes.
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            // Until pageIsReady is true, only BaseAppRoutines is rendered, so the main buttons work while
            // nothing else shows. OnInitializedAsync sets it true only after the data has loaded.
            if(!pageIsReady) return;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");
            builder.AddMarkupContent(5, "<p></p>\r\n\r\n        ");
            builder.AddMarkupContent(6, "<div style=\"color: white; font-size: 2.5em;\">Stav finančních prostředků</div>");
            // The DEMO notice is added only in the demo build, where ParseData fills the lists
            // from LoadDEMOData instead of the remote report.
            if(BaseApplication.DEMOVersion) {
                builder.AddMarkupContent(7, "<p style=\"color: darkorange;\"><b>Upozornění: v DEMO verzi obsahuje tato sestava náhodně vygenerovaná data, bez ohledu na vstupní filtr.</b></p>");
            }
            builder.AddMarkupContent(8, "<p></p>\r\n\r\n        ");

            //bankovní účty a pokladny
            builder.OpenComponent<ModuleCaption>(9);
            builder.AddComponentParameter(10, "CaptionText", "Stav bankovních účtů a pokladen v Money");
            builder.AddComponentParameter(11, "BackgroundColorName", "inherit");
            builder.AddComponentParameter(12, "ExplicitStyleHeader1", "background-color: inherit;font-size: 1.4em;");
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\r\n        ");
            builder.OpenElement(14, "div");
            // Each account record produces one objgrid1-row with three cells, holding Zkratka, the
            // amount with Mena, and Popis, followed by a separator line.
            foreach(StavUctuPokladenRecord ucet in stavUctuPokladenList) {
                // N2 formatting uses the current culture, with group separators and two decimals.
                // For example, 300860 becomes "300,860.00" under en-US, while a Czech culture uses
                // a space separator and a decimal comma.
                string castka = ucet.Castka.ToString("N2");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "objgrid1-row");

                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "objgrid1-row-element1");
                builder.AddAttribute(19, "style", "background-color: inherit; color: white;");
                builder.OpenElement(20, "b");
                builder.AddContent(21, ucet.Zkratka);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(22, "\r\n                    ");

                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "objgrid1-row-element2");
                builder.AddAttribute(25, "style", "background-color: inherit; color: white;");
                builder.OpenElement(26, "b");
                builder.AddContent(27, castka);
                builder.AddContent(28, " ");
                builder.AddContent(29, ucet.Mena);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(30, "\r\n                    ");

                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "objgrid1-row-element3");
                builder.AddAttribute(33, "style", "background-color: inherit; color: inherit;");
                builder.AddContent(34, ucet.Popis);
                builder.CloseElement();

                builder.CloseElement();
                // The separator is added after the row div is closed, so it sits between rows
                // rather than inside them.
                builder.AddMarkupContent(35, "<div style=\"border-width: 1px; border-style: none none solid none;margin: 8px 0px 8px 0px;\"></div>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n\r\n        <p></p>\r\n\r\n        ");

            //celkový stav finančních prostředků
            builder.OpenComponent<ModuleCaption>(37);
            builder.AddComponentParameter(38, "CaptionText", "Celkový stav finančních prostředků v Money");
            builder.AddComponentParameter(39, "BackgroundColorName", "inherit");
            builder.AddComponentParameter(40, "ExplicitStyleHeader1", "background-color: inherit;font-size: 1.4em;");
            builder.CloseComponent();
            builder.AddMarkupContent(41, "\r\n        ");
            builder.OpenElement(42, "div");
            // Each currency record produces a bold total line, followed by two labelled lines for
            // the cash part and the account part. Only the total shows the Mena suffix.
            foreach(StavFinProstredkuRecord stav in stavFinProstredkuList) {
                string celkem = stav.CastkaCelkem.ToString("N2");
                string hotovost = stav.CastkaHotovost.ToString("N2");
                string naUctech = stav.CastkaUcet.ToString("N2");
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "objgrid1-row");

                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "objgrid1-row-element1");
                builder.AddAttribute(47, "style", "background-color: inherit; color: white;");
                builder.OpenElement(48, "b");
                builder.AddContent(49, stav.Mena);
                builder.AddContent(50, " celkem");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(51, "\r\n                    ");

                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "objgrid1-row-element2");
                builder.AddAttribute(54, "style", "background-color: inherit; color: white;");
                builder.OpenElement(55, "b");
                builder.AddContent(56, celkem);
                builder.AddContent(57, " ");
                builder.AddContent(58, stav.Mena);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(59, "\r\n                    ");

                // These labels are static markup, so they carry no per-record data and repeat
                // unchanged for every currency.
                builder.AddMarkupContent(60, "<div class=\"objgrid1-row-element1\" style=\"background-color: inherit;\">z toho hotovost</div>\r\n                    ");
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "objgrid1-row-element2");
                builder.AddAttribute(63, "style", "background-color: inherit;");
                builder.AddContent(64, hotovost);
                builder.CloseElement();
                builder.AddMarkupContent(65, "\r\n                    ");

                builder.AddMarkupContent(66, "<div class=\"objgrid1-row-element1\" style=\"background-color: inherit;\">z toho na účtech</div>\r\n                    ");
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "objgrid1-row-element2");
                builder.AddAttribute(69, "style", "background-color: inherit;");
                builder.AddContent(70, naUctech);
                builder.CloseElement();

                builder.CloseElement();
                builder.AddMarkupContent(71, "<div style=\"border-width: 1px; border-style: none none solid none;margin: 16px 0px 16px 0px;\"></div>");
            }
            builder.CloseElement();
            // This empty 200px paragraph adds space below the last section.
            builder.AddMarkupContent(72, "\r\n\r\n\r\n\r\n\r\n\r\n        <p style=\"height: 200px\"></p>");

            // This closes the working-container div opened after the pageIsReady check.
            builder.CloseElement();
        }
        #endregion


        #region "Parsování dat"
        /// <summary>
        /// The method returns true on success; its only false path is an empty download. In DEMO
        /// mode it never fails. Both branches delete the locally stored copy of the report before
        /// the lists are filled.
        /// </summary>
        private async Task<bool> ParseData() {
            bool Result = false;

            if(BaseApplication.DEMOVersion) {
                //smazani dat reportu z lokalni DB (pokud existuji)
                await DeleteOverviewReportFromLocalDB(ReportID);
                //naparsovani dat - pro DEMO verzi jsou natvrdo
                LoadDEMOData();
            } else {
                //nactu data reportu z remote DB
                string? ReportData = await DownloadDataReport(ReportID, ItemsCount);
                // The method returns early, before the local copy is deleted, so a failed download
                // leaves any previously stored report data untouched.
                if(string.IsNullOrEmpty(ReportData)) {
                    ShowErrorMessage("Při stahování reportu došlo k chybě");
                    return Result;
                }
                //smazani dat reportu z lokalni DB (pokud existuji)
                await DeleteOverviewReportFromLocalDB(ReportID);
                //naparsovani streamu dat
                SimpleSettings Settings = new SimpleSettings(ReportData, false);
                // A missing key yields string.Empty. A null deserialization result is replaced
                // with an empty list, so the render loop always has a non-null list.
                stavUctuPokladenList = JsonConvert.DeserializeObject<List<StavUctuPokladenRecord>>(Settings.ReadString("main", "StavUctuPokladenList", string.Empty)) ?? new List<StavUctuPokladenRecord>();
                stavFinProstredkuList = JsonConvert.DeserializeObject<List<StavFinProstredkuRecord>>(Settings.ReadString("main", "StavFinProstredkuList", string.Empty)) ?? new List<StavFinProstredkuRecord>();
            }

            Result = true;

            return Result;
        }

        //generátor pro data vzorové verze
        private void LoadDEMOData() {
            // This appends fixed sample records to the lists. It relies on them being empty, which
            // holds because it runs once per page instance from ParseData.
            StavUctuPokladenRecord? oStavUctuRecord = null;
            StavFinProstredkuRecord? oStavFinProstredkuRecord = null;

            //bankovní účty a pokladny
            oStavUctuRecord = new StavUctuPokladenRecord();
            oStavUctuRecord.Zkratka = "KB";
            oStavUctuRecord.Popis = "Běžný účet vedený u Komerční banky";
            oStavUctuRecord.Castka = 1850320.60m;
            oStavUctuRecord.Mena = "Kč";
            stavUctuPokladenList.Add(oStavUctuRecord);

            oStavUctuRecord = new StavUctuPokladenRecord();
            oStavUctuRecord.Zkratka = "FIO";
            oStavUctuRecord.Popis = "Běžný účet vedený u FIO banky";
            oStavUctuRecord.Castka = 300860m;
            oStavUctuRecord.Mena = "Kč";
            stavUctuPokladenList.Add(oStavUctuRecord);

            oStavUctuRecord = new StavUctuPokladenRecord();
            oStavUctuRecord.Zkratka = "FIO-EUR";
            oStavUctuRecord.Popis = "Účet FIO v EUR";
            oStavUctuRecord.Castka = 2360m;
            oStavUctuRecord.Mena = "EUR";
            stavUctuPokladenList.Add(oStavUctuRecord);

            oStavUctuRecord = new StavUctuPokladenRecord();
            oStavUctuRecord.Zkratka = "POKL";
            oStavUctuRecord.Popis = "Pokladna vedená v Kč";
            oStavUctuRecord.Castka = 16580m;
            oStavUctuRecord.Mena = "Kč";
            stavUctuPokladenList.Add(oStavUctuRecord);

            //celkový stav finančních prostředků
            oStavFinProstredkuRecord = new StavFinProstredkuRecord();
            oStavFinProstredkuRecord.Mena = "Kč";
            // The account total is the sum of the Kč bank accounts: 1850320.60 + 300860 =
            // 2151180.60.
            oStavFinProstredkuRecord.CastkaUcet = 2151180.60m;
            oStavFinProstredkuRecord.CastkaHotovost = 16580m;
            // The overall total adds the cash desk: 2151180.60 + 16580 = 2167760.60, matching
            // CastkaUcet plus CastkaHotovost.
            oStavFinProstredkuRecord.CastkaCelkem = 2167760.60m;
            stavFinProstredkuList.Add(oStavFinProstredkuRecord);

            oStavFinProstredkuRecord = new StavFinProstredkuRecord();
            oStavFinProstredkuRecord.Mena = "EUR";
            oStavFinProstredkuRecord.CastkaUcet = 2360m;
            oStavFinProstredkuRecord.CastkaHotovost = 0m;
            oStavFinProstredkuRecord.CastkaCelkem = 2360m;
            // The EUR totals mirror the single EUR account, 2360 on account and 0 in cash, so its
            // total is also 2360.
            stavFinProstredkuList.Add(oStavFinProstredkuRecord);

            return;
        }
        #endregion
        

        #region "Eventhandlery"
        //Interactive server event!
        private async Task MainButtonClick(int ButtonNumber) {
            // Only button number 2 is handled, and it navigates to the main panel; every other
            // button number falls through and does nothing on this page.
            switch(ButtonNumber) {
                //Hlavní menu
                case 2:
                    navManager!.NavigateTo("/mainpanel", false, false);
                    break;
            }

            return;
        }
        #endregion
    }
}
