/*
 * Shows the recent user activity report as a paged list of cards. Each card gives the time, the
 * action, the document type and number, the price, the user and a description. OnInitializedAsync
 * checks the module, the agenda and the access right, then ParseData fills glAkceList from a
 * downloaded report or from built-in demo records. BuildRenderTree draws only the slice that
 * GlAkceOnCurrentPage cuts out by currentPageIndex and pageSize. A row's Detail button runs
 * DokladDetailClick, which loads the document, stores it in documentDetail and moneyModuleType,
 * and sets ShowDetailWindow so a DocumentCard appears above the list until MainButtonClick closes
 * it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MiniFrameS3.Components.Shared;
using static MiniFrameS3.Components.Shared.Common;

namespace MiniFrameS3.Components.Pages
{
    /// <summary>
    /// Reached at /globalactioncard, with the report identity and item count taken from the query
    /// string parameters reportid and itemscount.
    /// </summary>
    [Route("/globalactioncard")]
    public class GlobalActionCard : BaseAppPage
    {
        /// <summary>
        /// Used twice by ParseData: once to download the report and once to delete the report's
        /// local copy afterwards.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "reportid")]
        public string ReportID { get; set; } = string.Empty;

        /// <summary>
        /// Passed only to DownloadDataReport, so demo mode ignores it.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "itemscount")]
        public int ItemsCount { get; set; }

        /// <summary>
        /// Holds every record of the report, not just the visible page. In normal mode
        /// deserialization replaces it as a whole, while LoadDEMOData appends to it.
        /// </summary>
        List<GlAkceRecord> glAkceList = new List<GlAkceRecord>();

        /// <summary>
        /// Zero-based page number. PreviousPageClick and NextPageClick keep it between 0 and
        /// TotalPageIndex.
        /// </summary>
        int currentPageIndex = 0;
        /// <summary>
        /// Read once when the page object is built, so a later change to MaxCountInPage does not
        /// repage an open list.
        /// </summary>
        int pageSize = BaseApplication.MaxCountInPage;
        /// <summary>
        /// The single document JSON item shown by DocumentCard. It is null when the query returned
        /// no item.
        /// </summary>
        private JToken? documentDetail;
        public bool ShowDetailWindow { get; set; } = false;
        /// <summary>
        /// Assigned only by the normal path of DokladDetailClick. It feeds both the DocumentCard
        /// parameter and hideNakupniCena.
        /// </summary>
        private MoneyModuleTypeEnum moneyModuleType;

        /// <summary>
        /// Sequence numbers are fixed per source position so Blazor can diff the tree. Each loop
        /// pass repeats the same numbers for the same structure, so keep them constant and distinct
        /// when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Rendered before the readiness check, so the main buttons work while data is still
            // loading or after initialization gave up.
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            if (!pageIsReady) { return; }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");

            // The detail card is output inside the working container ahead of the list, so the
            // list stays rendered under it and keeps its page.
            if (ShowDetailWindow)
            {
                builder.OpenComponent<DocumentCard>(5);
                builder.AddComponentParameter(6, "Document", documentDetail);
                builder.AddComponentParameter(7, "MoneyModuleType", moneyModuleType);
                // The detail card masks by the same rule as the list rows.
                builder.AddComponentParameter(8, "HideNakupniCena", hideNakupniCena);
                builder.CloseComponent();
            }

            builder.AddMarkupContent(9, "<p></p>");
            builder.AddMarkupContent(10, "<div id=\"maincaption\" style=\"color: white; font-size: 2.5em;\">Poslední aktivity uživatelů</div>");
            // In demo mode a warning line is added, because the list then comes from LoadDEMOData
            // and not from the requested report.
            if (BaseApplication.DEMOVersion)
            {
                builder.AddMarkupContent(11, "<p style=\"color: darkorange;\"><b>Upozornění: v DEMO verzi obsahuje tato sestava náhodně vygenerovaná data, bez ohledu na vstupní filtr.</b></p>");
            }
            builder.AddMarkupContent(12, "<p></p>");

            builder.OpenElement(13, "div");
            // Iterates only the current page slice, so a list of any length costs at most pageSize
            // cards per render.
            foreach (GlAkceRecord glAkce in GlAkceOnCurrentPage)
            {
                // A DokladID of 0 means no linked document: the row then gets no Detail button and
                // no price row.
                bool hasDoklad = glAkce.DokladID != 0;
                // The row's integer list type is cast to GlAkceSeznamTypeEnum and mapped by
                // GetModuleType, and masking is decided from that module. An unmasked price uses
                // N2 with the current culture, so 7067.20 shows two decimals with culture-specific
                // grouping, followed by the home currency symbol.
                string cenaText = string.Format("{0} {1}", HideNakupniCenaForModule(GetModuleType((GlAkceSeznamTypeEnum)glAkce.TypSeznamu)) ? "***,**" : glAkce.Cena.ToString("N2"), BaseApplication.LoginInfo.SymbolDomaciMeny);

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "objgrid1-row");

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "objgrid1-row-element1");
                builder.AddMarkupContent(18, "<span class=\"mark1-image\" style=\"margin-right: 5px; margin-top: -3px;\"></span>");
                builder.OpenElement(19, "b");
                // Day, month and hour are printed without leading zeros, and minutes are always
                // two digits.
                builder.AddContent(20, glAkce.DatumCas.ToString("d.M.yyyy"));
                builder.AddContent(21, " ");
                builder.AddContent(22, glAkce.DatumCas.ToString("H:mm"));
                builder.AddContent(23, " hod.");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "objgrid1-row-element2");
                builder.AddAttribute(27, "style", "min-height: 22px;");
                builder.OpenElement(28, "span");
                // Colour and text both come from the integer TypAkce cast to GlAkceTypeEnum, so
                // the enum's declared order defines the meaning.
                builder.AddAttribute(29, "style", GetStyleForNazevAkce(glAkce.TypAkce));
                builder.AddContent(30, GetNazevAkce(glAkce.TypAkce));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(32, "div");
                builder.OpenElement(33, "table");
                builder.AddAttribute(34, "class", "grid-table1");
                builder.AddAttribute(35, "style", "width: 100%;");
                builder.AddMarkupContent(36, "<colgroup><col style=\"width:110px;\"></colgroup>");
                builder.OpenElement(37, "tbody");

                builder.OpenElement(38, "tr");
                // Rows with a document put the type and number on the left and a Detail button
                // floated right in one cell spanning both columns. Rows without a document show
                // the same text with no button.
                if (hasDoklad)
                {
                    builder.OpenElement(39, "td");
                    builder.AddAttribute(40, "style", GetStyleForNazevSeznamu(glAkce.TypSeznamu));
                    builder.AddAttribute(41, "colspan", "2");
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "style", "float: left;padding-top: 5px;");
                    builder.AddContent(44, GetNazevSeznamu(glAkce.TypSeznamu));
                    builder.AddContent(45, " ");
                    builder.AddContent(46, glAkce.DokladZkratka);
                    builder.CloseElement();
                    builder.OpenElement(47, "span");
                    builder.AddAttribute(48, "style", "float: right;");
                    builder.OpenElement(49, "button");
                    // The lambda captures the foreach variable, which C# makes fresh per
                    // iteration, so each button opens its own record.
                    builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DokladDetailClick(glAkce)));
                    builder.AddAttribute(51, "style", "height: auto; padding-top: 5px; padding-bottom: 5px; ");
                    builder.AddContent(52, "Detail");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(53, "td");
                    builder.AddAttribute(54, "style", GetStyleForNazevSeznamu(glAkce.TypSeznamu));
                    builder.AddAttribute(55, "colspan", "2");
                    builder.AddContent(56, GetNazevSeznamu(glAkce.TypSeznamu));
                    builder.AddContent(57, " ");
                    builder.AddContent(58, glAkce.DokladZkratka);
                    builder.CloseElement();
                }
                builder.CloseElement();

                // Only rows with a document show the price row.
                if (hasDoklad)
                {
                    builder.OpenElement(59, "tr");
                    builder.AddMarkupContent(60, "<td class=\"grid-table1-caption-column\">Cena</td>");
                    builder.OpenElement(61, "td");
                    builder.AddAttribute(62, "style", "text-align: right;");
                    builder.AddContent(63, cenaText);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(64, "tr");
                builder.AddMarkupContent(65, "<td class=\"grid-table1-caption-column\">Uživatel</td>");
                builder.OpenElement(66, "td");
                builder.AddAttribute(67, "style", "text-align: right;");
                builder.AddContent(68, glAkce.Uzivatel);
                builder.CloseElement();
                builder.CloseElement();

                // The free-text description spans both columns under the caption rows.
                builder.OpenElement(70, "tr");
                builder.OpenElement(71, "td");
                builder.AddAttribute(72, "colspan", "2");
                builder.AddContent(73, glAkce.Popis);
                builder.CloseElement();
                builder.CloseElement();

                // Closes tbody, then the table, then the table's wrapper div, after which a spacer
                // paragraph is added before the card div closes.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(74, "<p></p>");
                builder.CloseElement();
            }
            builder.CloseElement();

            // Bottom navigation: previous, a page counter, and next.
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "bottom-navbar");

            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "id", "bottom-navbar-button-previous");
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPageClick));
            builder.AddMarkupContent(81, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/left-arrow.png')\"></span>");
            builder.CloseElement();

            builder.OpenElement(83, "button");
            builder.AddAttribute(84, "style", "color:gray;");
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PageShiftClick));
            // The counter is one-based for display, so the first page of three reads 1/3, and an
            // empty list reads 1/1 because TotalPageIndex is clamped to 0.
            builder.AddContent(86, currentPageIndex + 1);
            builder.AddContent(87, "/");
            builder.AddContent(88, TotalPageIndex + 1);
            builder.CloseElement();

            builder.OpenElement(90, "button");
            builder.AddAttribute(91, "id", "bottom-navbar-button-next");
            builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPageClick));
            builder.AddMarkupContent(93, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/right-arrow.png');\"></span>");
            builder.CloseElement();

            builder.CloseElement();

            // Spacer so the last card can scroll clear of the bottom navigation bar.
            builder.AddMarkupContent(94, "<p style=\"height: 200px\"></p>");
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // While the awaits below are pending the page may render. With pageIsReady false, only
            // BaseAppRoutines is output until the data is ready.
            pageIsReady = false;

            await base.OnInitializedAsync();

            // When SetModule fails the method returns without navigating and pageIsReady stays false.
            if (!SetModule(AppModuleTypeEnum.GlobalActionCard)) { return; }
            // A missing agenda or a missing AR_GlobalAction right sends the user back to the main
            // panel before any report is fetched.
            if (!CheckSelectedAgenda()) { navManager.NavigateTo("/mainpanel", false); return; }
            if (!BaseApplication.LoginInfo.AR_GlobalAction) { navManager.NavigateTo("/mainpanel", false); return; }

            // ParseData returns false only when a normal-mode download comes back empty.
            if (!await ParseData())
            {
                navManager.NavigateTo("/mainpanel", false);
                return;
            }

            // Set only after glAkceList is filled, so the first full render already has data to
            // page.
            pageIsReady = true;

            // Runs the page's JavaScript scroll hook once the content is about to be shown.
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        /// <summary>
        /// Returns true in demo mode and after any non-empty download. The local copy of the report
        /// is deleted only after the download succeeded, because an empty result returns before the
        /// delete runs.
        /// </summary>
        private async Task<bool> ParseData()
        {
            bool Result = false;

            if (BaseApplication.DEMOVersion)
            {
                await DeleteOverviewReportFromLocalDB(this.ReportID);
                LoadDEMOData();
            }
            else
            {
                string ReportData = await this.DownloadDataReport(this.ReportID, this.ItemsCount);
                if (string.IsNullOrEmpty(ReportData)) { ShowErrorMessage("Při stahování reportu došlo k chybě"); return Result; }

                await DeleteOverviewReportFromLocalDB(this.ReportID);

                // The report text is read as sections and keys, and the list sits as a JSON array
                // under main/GlAkceList. A missing key yields an empty string, and a null
                // deserialization result becomes an empty list.
                SimpleSettings settings = new SimpleSettings(ReportData, false);

                this.glAkceList = JsonConvert.DeserializeObject<List<GlAkceRecord>>(settings.ReadString("main", "GlAkceList", string.Empty)) ?? new List<GlAkceRecord>();
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Example: with pageSize 20 and currentPageIndex 2 it skips 40 and takes up to 20. The
        /// last page may be short, and an index past the end gives an empty list.
        /// </summary>
        private List<GlAkceRecord> GlAkceOnCurrentPage
        {
            get
            {
                int skipCount = pageSize * currentPageIndex;
                return glAkceList.Skip(skipCount).Take(pageSize).ToList();
            }
        }

        /// <summary>
        /// Zero-based index of the last page. Decimal division avoids integer truncation before the
        /// ceiling: 45 items at 20 per page gives ceil(2.25) = 3, minus 1 = 2, while 40 items give
        /// 1. An empty list gives -1, which is clamped to 0, and pageSize must be positive because
        /// decimal division by zero throws.
        /// </summary>
        private int TotalPageIndex
        {
            get
            {
                int Result = Convert.ToInt32(Math.Ceiling((decimal)glAkceList.Count / (decimal)pageSize)) - 1;
                if (Result < 0) { Result = 0; }
                return Result;
            }
        }

        /// <summary>
        /// The progress indicator is shown first and hidden on each exit path. The API connection
        /// is prepared before either the demo or the normal path. In normal mode the record's list
        /// type decides the module, the access right is checked, and a GraphQL query for the
        /// document's year and ID is sent for the last used agenda.
        /// </summary>
        private async Task DokladDetailClick(GlAkceRecord CurrentRecord)
        {
            ShowProgress();

            if (!await MakeReadyForS3APIConnect(false)) { HideProgress(); return; }

            if (BaseApplication.DEMOVersion)
            {
                await MakeDEMODokladDetailClick(CurrentRecord);
            }
            else
            {
                this.moneyModuleType = GetModuleType((GlAkceSeznamTypeEnum)CurrentRecord.TypSeznamu);
                if (!this.CheckAccessRight(this.moneyModuleType)) { HideProgress(); ShowErrorMessage(MiniFrameS3.Components.Shared.Common.Utils.GetAccessDeniedText()); StateHasChanged(); return; }

                string query = string.Empty;
                string graphQLObjectName = string.Empty;
                Utils.GetGraphQLQueryForDoklad(CurrentRecord.DokladYear, CurrentRecord.DokladID, this.moneyModuleType, out query, out graphQLObjectName);

                // An empty result counts as failure, and the worker's ErrorMessage is appended to
                // the message shown.
                string resultString = await BaseApplication.S3APIWorker.CallAPI(query, BaseApplication.LoginInfo.LastAgendaID);
                if (string.IsNullOrEmpty(resultString)) { HideProgress(); ShowErrorMessage(string.Format("Při načítání dokladu došlo k chybě. {0}", BaseApplication.S3APIWorker.ErrorMessage)); StateHasChanged(); return; }

                try
                {
                    JObject json = JObject.Parse(resultString);
                    // The item is found under data, then the object name returned with the query,
                    // then the first element of items. SelectToken returns null when the path is
                    // absent, which the next step treats as a deleted document.
                    this.documentDetail = json.SelectToken(string.Format("data.{0}.items[0]", graphQLObjectName));
                }
                catch (Exception e)
                {
                    HideProgress(); ShowErrorMessage(string.Format("Při parsování dat došlo k chybě. {0}", e.Message)); StateHasChanged(); return;
                }

                bool DocDeleted = false;
                if (this.documentDetail == null) { DocDeleted = true; }
                else
                {
                    // Only issued and received invoices are checked for the isDeleted flag. The
                    // other types count as deleted only when no item came back.
                    if ((this.moneyModuleType == MoneyModuleTypeEnum.FakturaVystavena) || (this.moneyModuleType == MoneyModuleTypeEnum.FakturaPrijata))
                    {
                        if (BaseApplication.GetJTokenBooleanValue(this.documentDetail, "isDeleted")) { DocDeleted = true; }
                    }
                }

                if (DocDeleted)
                {
                    HideProgress(); ShowErrorMessage("Tento doklad byl v Money již smazán."); return;
                }

                HideProgress();
                // The app module is switched to document editing before the window is shown. If
                // the switch fails the card stays hidden, although documentDetail and
                // moneyModuleType are already updated.
                if (!SetModule(AppModuleTypeEnum.EditDocumentCard)) { return; }
                ShowDetailWindow = true;
                HideProgress();
            }
        }

        /// <summary>
        /// The reverse of opening the detail: it switches back to this page's module and hides the
        /// card. It is reached through main button 3.
        /// </summary>
        private void DetailClose()
        {
            if (!SetModule(AppModuleTypeEnum.GlobalActionCard)) { return; }
            ShowDetailWindow = false;
            HideProgress();
        }

        private void PreviousPageClick()
        {
            // Already on the first page, so nothing changes.
            if (currentPageIndex <= 0) { return; }

            currentPageIndex--;
            // The scroll hook is not awaited. The re-render that follows the event callback shows
            // the new page.
            JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        private void NextPageClick()
        {
            // The upper bound comes from TotalPageIndex, so an empty list never pages forward.
            if (currentPageIndex >= TotalPageIndex) { return; }

            currentPageIndex++;
            JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        private void PageShiftClick()
        {
        }

        /// <summary>
        /// Any TypAkce outside the enum leaves the colour empty, producing "color: ;" in the style.
        /// </summary>
        private string GetStyleForNazevAkce(int TypAkce)
        {
            string result = string.Empty;
            string backColor = string.Empty;

            switch ((GlAkceTypeEnum)TypAkce)
            {
                case GlAkceTypeEnum.Odstorno:
                    backColor = "red";
                    break;
                case GlAkceTypeEnum.Ostatni:
                    backColor = "#9370db";
                    break;
                case GlAkceTypeEnum.Pridani:
                    backColor = "#8fbc8f";
                    break;
                case GlAkceTypeEnum.Storno:
                    backColor = "red";
                    break;
                case GlAkceTypeEnum.Zmena:
                    backColor = "orange";
                    break;
                case GlAkceTypeEnum.Zruseni:
                    backColor = "red";
                    break;
            }

            return string.Format("color: {0}; padding: 5px; border-radius: 0 0 4px 4px;", backColor);
        }

        /// <summary>
        /// Maps each document module to its login right flag. Any module not listed is denied.
        /// </summary>
        private bool CheckAccessRight(MoneyModuleTypeEnum ModuleType)
        {
            bool result = false;

            switch (ModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:
                    result = BaseApplication.LoginInfo.AR_FakturyVystavene;
                    break;
                case MoneyModuleTypeEnum.Prodejka:
                    result = BaseApplication.LoginInfo.AR_Prodejky;
                    break;
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                    result = BaseApplication.LoginInfo.AR_DodaciListyVystavene;
                    break;
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                    result = BaseApplication.LoginInfo.AR_ObjednavkyPrijate;
                    break;
                case MoneyModuleTypeEnum.FakturaPrijata:
                    result = BaseApplication.LoginInfo.AR_FakturyPrijate;
                    break;
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    result = BaseApplication.LoginInfo.AR_DodaciListyPrijate;
                    break;
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                    result = BaseApplication.LoginInfo.AR_ObjednavkyVystavene;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Values outside the seven listed list types fall back to the issued invoice module. This
        /// fallback affects both price masking and the access check.
        /// </summary>
        private MoneyModuleTypeEnum GetModuleType(GlAkceSeznamTypeEnum TypSeznamu)
        {
            MoneyModuleTypeEnum Result = MoneyModuleTypeEnum.FakturaVystavena;

            switch (TypSeznamu)
            {
                case GlAkceSeznamTypeEnum.FakturaVydana: Result = MoneyModuleTypeEnum.FakturaVystavena; break;
                case GlAkceSeznamTypeEnum.Prodejka: Result = MoneyModuleTypeEnum.Prodejka; break;
                case GlAkceSeznamTypeEnum.DodaciListVydany: Result = MoneyModuleTypeEnum.DodaciListVystaveny; break;
                case GlAkceSeznamTypeEnum.ObjednavkaPrijata: Result = MoneyModuleTypeEnum.ObjednavkaPrijata; break;
                case GlAkceSeznamTypeEnum.FakturaPrijata: Result = MoneyModuleTypeEnum.FakturaPrijata; break;
                case GlAkceSeznamTypeEnum.DodaciListPrijaty: Result = MoneyModuleTypeEnum.DodaciListPrijaty; break;
                case GlAkceSeznamTypeEnum.ObjednavkaVydana: Result = MoneyModuleTypeEnum.ObjednavkaVystavena; break;
            }

            return Result;
        }

        /// <summary>
        /// Issued documents and sales receipts share one colour, and received invoices and received
        /// delivery notes share another. An unknown value yields an empty colour.
        /// </summary>
        private string GetStyleForNazevSeznamu(int TypSeznamu)
        {
            string result = string.Empty;
            string backColor = string.Empty;

            switch ((GlAkceSeznamTypeEnum)TypSeznamu)
            {
                case GlAkceSeznamTypeEnum.FakturaVydana:
                case GlAkceSeznamTypeEnum.DodaciListVydany:
                case GlAkceSeznamTypeEnum.Prodejka:
                    backColor = "skyblue";
                    break;
                case GlAkceSeznamTypeEnum.ObjednavkaPrijata:
                    backColor = "cornflowerblue";
                    break;
                case GlAkceSeznamTypeEnum.FakturaPrijata:
                case GlAkceSeznamTypeEnum.DodaciListPrijaty:
                    backColor = "hotpink";
                    break;
                case GlAkceSeznamTypeEnum.ObjednavkaVydana:
                    backColor = "magenta";
                    break;
            }

            return string.Format("color: {0};", backColor);
        }

        /// <summary>
        /// Human-readable document type label. Unknown values give an empty string.
        /// </summary>
        private string GetNazevSeznamu(int TypSeznamu)
        {
            string sReturn = string.Empty;

            switch ((GlAkceSeznamTypeEnum)TypSeznamu)
            {
                case GlAkceSeznamTypeEnum.DodaciListPrijaty: sReturn = "dodací list přijatý"; break;
                case GlAkceSeznamTypeEnum.DodaciListVydany: sReturn = "dodací list vystavený"; break;
                case GlAkceSeznamTypeEnum.FakturaPrijata: sReturn = "faktura přijatá"; break;
                case GlAkceSeznamTypeEnum.FakturaVydana: sReturn = "faktura vystavená"; break;
                case GlAkceSeznamTypeEnum.ObjednavkaPrijata: sReturn = "objednávka přijatá"; break;
                case GlAkceSeznamTypeEnum.ObjednavkaVydana: sReturn = "objednávka vystavená"; break;
                case GlAkceSeznamTypeEnum.Prodejka: sReturn = "prodejka"; break;
            }

            return sReturn;
        }

        /// <summary>
        /// Human-readable action label. Unknown values give an empty string.
        /// </summary>
        private string GetNazevAkce(int TypAkce)
        {
            string sReturn = string.Empty;

            switch ((GlAkceTypeEnum)TypAkce)
            {
                case GlAkceTypeEnum.Odstorno: sReturn = "odstorno"; break;
                case GlAkceTypeEnum.Ostatni: sReturn = "ostatní"; break;
                case GlAkceTypeEnum.Pridani: sReturn = "přidání"; break;
                case GlAkceTypeEnum.Storno: sReturn = "storno"; break;
                case GlAkceTypeEnum.Zmena: sReturn = "změna"; break;
                case GlAkceTypeEnum.Zruseni: sReturn = "zrušení"; break;
            }

            return sReturn;
        }

        /// <summary>
        /// Adds three fixed records dated 15, 60 and 120 minutes from now. All use list type 1
        /// (FakturaVydana by the enum's order) with actions 0 and 1. Their DokladID values 1 to 3
        /// pick the packaged files read by MakeDEMODokladDetailClick, and since issued invoices are
        /// never masked, demo prices always show.
        /// </summary>
        private void LoadDEMOData()
        {
            GlAkceRecord newrecord = null;

            newrecord = new GlAkceRecord();
            newrecord.DatumCas = DateTime.Now.AddMinutes(15);
            newrecord.Popis = "faktura vystavená 1025001";
            newrecord.Uzivatel = "Petr Vzorový";
            newrecord.TypSeznamu = 1;
            newrecord.TypAkce = 0;
            newrecord.DokladID = 1;
            newrecord.Cena = 1780;
            newrecord.DokladZkratka = "1025001";
            this.glAkceList.Add(newrecord);

            newrecord = new GlAkceRecord();
            newrecord.DatumCas = DateTime.Now.AddMinutes(60);
            newrecord.Popis = "faktura vystavená 1025002";
            newrecord.Uzivatel = "Petr Vzorový";
            newrecord.TypSeznamu = 1;
            newrecord.TypAkce = 1;
            newrecord.DokladID = 2;
            newrecord.Cena = (decimal)7067.20;
            newrecord.DokladZkratka = "1025002";
            this.glAkceList.Add(newrecord);

            newrecord = new GlAkceRecord();
            newrecord.DatumCas = DateTime.Now.AddMinutes(120);
            newrecord.Popis = "faktura vystavená 1025003";
            newrecord.Uzivatel = "Petr Vzorový";
            newrecord.TypSeznamu = 1;
            newrecord.TypAkce = 0;
            newrecord.DokladID = 3;
            newrecord.Cena = 12000;
            newrecord.DokladZkratka = "1025003";
            this.glAkceList.Add(newrecord);
        }

        private async Task MakeDEMODokladDetailClick(GlAkceRecord CurrentRecord)
        {
            // A one-second pause before the demo detail appears.
            await Task.Delay(1000);

            using Stream stream = await FileSystem.OpenAppPackageFileAsync(string.Format("DEMO_GlAkceDetail{0}.txt", CurrentRecord.DokladID));
            using var reader = new StreamReader(stream);
            string contents = await reader.ReadToEndAsync();

            // ReplaceDemoVariable rewrites the file text before it is parsed as JSON.
            JObject json = JObject.Parse(ReplaceDemoVariable(contents));

            // The demo path always reads the issued invoice path and skips the access and deletion
            // checks of the normal path.
            this.documentDetail = json.SelectToken("data.issuedInvoices.items[0]");

            HideProgress();

            if (!SetModule(AppModuleTypeEnum.EditDocumentCard)) { return; }
            ShowDetailWindow = true;
            HideProgress();
        }

        /// <summary>
        /// Button 2 returns to the main panel and button 3 closes the detail card. Other numbers
        /// are ignored.
        /// </summary>
        private async Task MainButtonClick(int ButtonNumber)
        {
            switch (ButtonNumber)
            {
                case 2: { navManager.NavigateTo("/mainpanel", false); break; }
                case 3: { DetailClose(); break; }
            }
        }

        [Inject]
        private NavigationManager navManager { get; set; }

        [Inject]
        private IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// The detail card's masking follows moneyModuleType, which DokladDetailClick assigns.
        /// </summary>
        private bool hideNakupniCena => HideNakupniCenaForModule(this.moneyModuleType);

        /// <summary>
        /// Purchase prices are masked only for received delivery notes, issued delivery notes,
        /// received invoices and both order types, and only when the user lacks AR_PorizovaciCeny.
        /// Issued invoices and Prodejka always show the price.
        /// </summary>
        private bool HideNakupniCenaForModule(MoneyModuleTypeEnum ModuleType)
        {
            switch (ModuleType)
            {
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                case MoneyModuleTypeEnum.FakturaPrijata:
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                    {
                        // A user with AR_PorizovaciCeny sees prices for every module.
                        if (!BaseApplication.LoginInfo.AR_PorizovaciCeny)
                        {
                            return true;
                        }
                        break;
                    }
            }

            return false;
        }

        /// <summary>
        /// Stored TypAkce integers are cast to this enum, so the declared order fixes the codes:
        /// Pridani is 0 and Ostatni is 5. Reordering members would change what existing data means.
        /// </summary>
        public enum GlAkceTypeEnum
        {
            Pridani,
            Zmena,
            Storno,
            Odstorno,
            Zruseni,
            Ostatni
        }

        /// <summary>
        /// TypSeznamu integers are cast to this enum by position, from FakturaPrijata as 0 to
        /// Prodejka as 6. The demo records rely on 1 meaning FakturaVydana.
        /// </summary>
        public enum GlAkceSeznamTypeEnum
        {
            FakturaPrijata,
            FakturaVydana,
            ObjednavkaPrijata,
            ObjednavkaVydana,
            DodaciListVydany,
            DodaciListPrijaty,
            Prodejka
        }
    }
}
