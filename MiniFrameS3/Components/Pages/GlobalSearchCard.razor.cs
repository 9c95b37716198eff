/*
 * Shows one downloaded search report as a paged list of document cards, and can open any listed
 * document in a detail card. OnInitializedAsync runs the module, agenda and right checks, then
 * ParseData fills globalSearchList and globalSearchInfo, either from the downloaded report blob or
 * from built-in demo records. BuildRenderTree shows ListOnCurrentPage, a slice of the list chosen
 * by currentPageIndex and pageSize, and the Previous and Next handlers move that index. A record's
 * Detail button runs DokladDetailClick, which sets moneyModuleType and documentDetail before it
 * sets ShowDetailWindow, so the DocumentCard always gets the clicked record's data. DetailClose,
 * reached through MainButtonClick, hides the card again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Storage;
using MiniFrameS3.Components.Shared;

namespace MiniFrameS3.Components.Pages
{

    /// <summary>
    /// A routable component that builds its markup by hand in BuildRenderTree, with no Razor
    /// template; its inputs come from the query-string keys reportid and itemscount.
    /// </summary>
    [Route("/globalsearchcard")]
    public class GlobalSearchCard : BaseAppPage
    {

        /// <summary>
        /// Used to leave for /mainpanel when a load check fails and when main button 2 is pressed.
        /// </summary>
        [Inject]
        NavigationManager navManager { get; set; }

        /// <summary>
        /// Calls the JavaScript function OnScrollEvent after the first load and after each page
        /// change.
        /// </summary>
        [Inject]
        IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// Sent both to DownloadDataReport and to DeleteOverviewReportFromLocalDB, so the same ID
        /// names the report on the server and the copy stored locally.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "reportid")]
        public string ReportID { get; set; } = string.Empty;

        /// <summary>
        /// Holds every record of the report; paging only slices it and never changes it. The ??
        /// fallback in ParseData keeps it non-null when the list key is missing.
        /// </summary>
        List<GlobalSearchRecord> globalSearchList = new List<GlobalSearchRecord>();
        /// <summary>
        /// Supplies the two captions and the closing note. The download path replaces the whole
        /// object, while LoadDEMOData fills in this instance.
        /// </summary>
        GlobalSearchInfo globalSearchInfo = new GlobalSearchInfo();

        /// <summary>
        /// Read once when the component is built. It must be positive, because TotalPageIndex
        /// divides by it.
        /// </summary>
        int pageSize = BaseApplication.MaxCountInPage;

        /// <summary>
        /// Zero-based, and the Previous and Next handlers keep it within 0..TotalPageIndex.
        /// </summary>
        private int currentPageIndex = 0;

        /// <summary>
        /// Only forwarded to DownloadDataReport.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "itemscount")]
        public int ItemsCount { get; set; }

        /// <summary>
        /// Set true only after a document has loaded and SetModule has switched to
        /// EditDocumentCard; DetailClose sets it back to false.
        /// </summary>
        public bool ShowDetailWindow { get; set; } = false;

        /// <summary>
        /// The first item token of the last loaded document response, or null before any detail is
        /// opened.
        /// </summary>
        Newtonsoft.Json.Linq.JToken? documentDetail = null;
        /// <summary>
        /// Assigned from the clicked record in DokladDetailClick and passed to DocumentCard,
        /// together with the derived hideNakupniCena.
        /// </summary>
        MoneyModuleTypeEnum moneyModuleType;


        /// <summary>
        /// Recomputed on every read, so it always matches the current moneyModuleType.
        /// </summary>
        private bool hideNakupniCena => HideNakupniCenaForModule(moneyModuleType);

        /// <summary>
        /// True only when ModuleType is one of the listed types and the login lacks
        /// AR_PorizovaciCeny. Example: FakturaPrijata with AR_PorizovaciCeny false gives true, and
        /// FakturaVystavena gives false whatever the right.
        /// </summary>
        private bool HideNakupniCenaForModule(MoneyModuleTypeEnum ModuleType)
        {
            if (((ModuleType == MoneyModuleTypeEnum.FakturaPrijata)
                 || (ModuleType == MoneyModuleTypeEnum.DodaciListPrijaty)
                 || (ModuleType == MoneyModuleTypeEnum.NabidkaPrijata)
                 || (ModuleType == MoneyModuleTypeEnum.ObjednavkaVystavena)
                 || (ModuleType == MoneyModuleTypeEnum.PoptavkaVystavena)
                 || (ModuleType == MoneyModuleTypeEnum.DodaciListPrijaty))
                && (!BaseApplication.LoginInfo.AR_PorizovaciCeny))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The sequence numbers are literals tied to their place in the source, which Blazor's
        /// diffing needs, so they must not be computed. They keep rising across the helper methods:
        /// record rows use 22-71, the closing note 72-78 and the navbar 80-97. The loop reuses
        /// 22-71 for each record, which is allowed because each number still marks the same source
        /// position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Always rendered, even before the page is ready, so main-button clicks reach
            // MainButtonClick at all times.
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            // While pageIsReady is false, only BaseAppRoutines renders. OnInitializedAsync sets it true
            // only after module, agenda, rights and report loading have all passed, so the body
            // never renders for a user who is sent back to /mainpanel.
            if (!pageIsReady)
            {
                return;
            }

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");

            // The detail card is placed inside the working container above the list and does not
            // replace it.
            if (ShowDetailWindow)
            {
                builder.OpenComponent<DocumentCard>(5);
                builder.AddComponentParameter(6, "Document", documentDetail);
                builder.AddComponentParameter(7, "MoneyModuleType", moneyModuleType);
                builder.AddComponentParameter(8, "HideNakupniCena", hideNakupniCena);
                builder.CloseComponent();
            }

            builder.AddMarkupContent(9, "<p></p>\r\n");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "id", "maincaption");
            builder.AddAttribute(12, "style", "color: white; font-size: 2.5em;");
            builder.AddContent(13, globalSearchInfo.ReportCaption);
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n");

            builder.OpenComponent<ModuleCaption>(15);
            builder.AddComponentParameter(16, "CaptionText", globalSearchInfo.SubReportCaption);
            builder.AddComponentParameter(17, "BackgroundColorName", "inherit");
            builder.AddComponentParameter(18, "ExplicitStyleHeader1", "background-color: inherit;font-size: 1.4em;");
            builder.CloseComponent();

            // In demo mode this warning appears above the list whatever the data contains.
            if (BaseApplication.DEMOVersion)
            {
                builder.AddMarkupContent(19, "<p style=\"color: darkorange;\"><b>Upozornění: v DEMO verzi obsahuje tato sestava náhodně vygenerovaná data, bez ohledu na vstupní filtr.</b></p>");
            }

            builder.AddMarkupContent(20, "<p></p>\r\n");

            builder.OpenElement(21, "div");

            // ListOnCurrentPage builds a new slice on every render, so a page change needs no
            // other state update.
            foreach (GlobalSearchRecord globalSearch in ListOnCurrentPage)
            {
                RenderSearchRecord(builder, globalSearch);
            }

            // Shown only on the last page. With an empty list, TotalPageIndex and currentPageIndex
            // are both 0, so the note appears on the only page.
            if ((currentPageIndex == TotalPageIndex) && !string.IsNullOrEmpty(globalSearchInfo.PoznamkaNaKonci))
            {
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "module-info-panel");
                builder.AddMarkupContent(74, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>\r\n");
                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "class", "module-info-panel-text");
                builder.AddContent(77, globalSearchInfo.PoznamkaNaKonci);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(78, "\r\n<p></p>");
            }

            builder.CloseElement();
            builder.AddMarkupContent(79, "\r\n");

            RenderBottomNavbar(builder);

            builder.AddMarkupContent(98, "\r\n<p style=\"height: 200px\"></p>");

            builder.CloseElement();
        }

        private void RenderSearchRecord(RenderTreeBuilder builder, GlobalSearchRecord globalSearch)
        {
            // Each record's own type drives its row colour, label, caption and price masking. The
            // page field moneyModuleType stays untouched here.
            MoneyModuleTypeEnum recordModuleType = (MoneyModuleTypeEnum)globalSearch.ModuleType;
            // "N2" formats with the current culture's grouping and two decimals, with the currency
            // code appended. Example: 7067.2 and "Kč" give the number as 7067.20 in that culture's
            // format, followed by " Kč". When masking applies, the text is "***,** Kč".
            string priceText = string.Format("{0} {1}", HideNakupniCenaForModule(recordModuleType) ? "***,**" : globalSearch.CenaCelkemSDPH.ToString("N2"), globalSearch.Mena);

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "objgrid1-row");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "objgrid1-row-element1");
            builder.AddMarkupContent(26, "<span class=\"mark1-image\" style=\"margin-right: 5px; margin-top: -3px;\"></span>");
            builder.OpenElement(27, "b");
            // The format "d.M.yyyy" writes day and month without leading zeros.
            builder.AddContent(28, globalSearch.DatumVystaveni.ToString("d.M.yyyy"));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(29, "\r\n<div class=\"objgrid1-row-element2\" style=\"min-height: 22px;\"></div>\r\n");

            builder.OpenElement(30, "div");
            builder.OpenElement(31, "table");
            builder.AddAttribute(32, "class", "grid-table1");
            builder.AddAttribute(33, "style", "width: 100%;");
            builder.AddMarkupContent(34, "<colgroup><col style=\"width:110px;\"></colgroup>\r\n");
            builder.OpenElement(35, "tbody");

            // Document type, number and detail button
            builder.OpenElement(36, "tr");
            builder.OpenElement(37, "td");
            // Colours the label text by document type; unlisted types get an empty colour value.
            builder.AddAttribute(38, "style", GetStyleForNazevSeznamu(recordModuleType));
            builder.AddAttribute(39, "colspan", "2");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "style", "float: left;padding-top: 5px;");
            builder.AddContent(42, GetNazevSeznamu(recordModuleType));
            builder.AddContent(43, " ");
            builder.AddContent(44, globalSearch.CisloDokladu);
            builder.CloseElement();
            builder.OpenElement(45, "span");
            builder.AddAttribute(46, "style", "float: right;");
            builder.OpenElement(47, "button");
            // The lambda captures this iteration's record, so each Detail button opens its own
            // row.
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DokladDetailClick(globalSearch)));
            builder.AddAttribute(49, "style", "height: auto; padding-top: 5px; padding-bottom: 5px; ");
            builder.AddContent(50, "Detail");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(51, "\r\n");

            // Price including VAT
            builder.OpenElement(52, "tr");
            builder.AddMarkupContent(53, "<td class=\"grid-table1-caption-column\">Cena s DPH</td>\r\n");
            builder.OpenElement(54, "td");
            builder.AddAttribute(55, "style", "text-align: right;");
            builder.AddContent(56, priceText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(57, "\r\n");

            // Customer or supplier
            builder.OpenElement(58, "tr");
            builder.OpenElement(59, "td");
            builder.AddAttribute(60, "class", "grid-table1-caption-column");
            builder.AddContent(61, GetOdbDodCaption(recordModuleType));
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n");
            builder.OpenElement(63, "td");
            builder.AddAttribute(64, "style", "text-align: right;");
            builder.AddContent(65, globalSearch.OdbDodNazev);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(66, "\r\n");

            // Description
            builder.OpenElement(67, "tr");
            builder.OpenElement(68, "td");
            builder.AddAttribute(69, "colspan", "2");
            builder.AddContent(70, globalSearch.Popis);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(71, "\r\n<p></p>");

            builder.CloseElement();
        }

        private void RenderBottomNavbar(RenderTreeBuilder builder)
        {
            // Converts to one-based numbers for display. Example: 25 records with pageSize 10 show
            // 1/3 on the first page.
            int currentPageNumber = currentPageIndex + 1;
            int totalPageNumber = TotalPageIndex + 1;

            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "bottom-navbar");

            builder.OpenElement(82, "button");
            builder.AddAttribute(83, "id", "bottom-navbar-button-previous");
            builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPageClick));
            builder.AddMarkupContent(85, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/left-arrow.png')\"></span>");
            builder.CloseElement();
            builder.AddMarkupContent(86, "\r\n");

            builder.OpenElement(87, "button");
            builder.AddAttribute(88, "style", "color:gray;");
            builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PageShiftClick));
            builder.AddContent(90, currentPageNumber);
            builder.AddContent(91, "/");
            builder.AddContent(92, totalPageNumber);
            builder.CloseElement();
            builder.AddMarkupContent(93, "\r\n");

            builder.OpenElement(94, "button");
            builder.AddAttribute(95, "id", "bottom-navbar-button-next");
            builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPageClick));
            builder.AddMarkupContent(97, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/right-arrow.png');\"></span>");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Each step's failure ends initialisation with pageIsReady still false. Only the module
        /// failure stays on the page; the agenda, right and report failures go to /mainpanel.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Reset before the first await, because Blazor may render while this method waits, and
            // the body must stay hidden until every check has passed.
            pageIsReady = false;

            await base.OnInitializedAsync();

            // If the module cannot be set, this returns without navigating. The body stays hidden
            // because pageIsReady remains false.
            if (!SetModule(AppModuleTypeEnum.GlobalSearchCard))
            {
                return;
            }

            if (!CheckSelectedAgenda())
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            //Práva na modul
            if (!BaseApplication.LoginInfo.AR_GlobalSearch)
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }


            if (!await ParseData())
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            pageIsReady = true;

            // Called only after the page has been marked ready, so it runs once the list can be
            // rendered.
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        /// <summary>
        /// Returns false only when the download comes back empty. The local report copy is deleted
        /// after a good download, or at once in demo mode. The blob is read as settings text, and
        /// section "main" holds both the record list and the info object as JSON strings.
        /// </summary>
        private async Task<bool> ParseData()
        {
            bool Result = false;

            if (BaseApplication.DEMOVersion)
            {
                await DeleteOverviewReportFromLocalDB(ReportID);
                LoadDEMOData();

            }
            else
            {
                string ReportData = await DownloadDataReport(ReportID, ItemsCount);
                if (string.IsNullOrEmpty(ReportData))
                {
                    ShowErrorMessage("Při stahování reportu došlo k chybě");
                    return Result;
                }

                await DeleteOverviewReportFromLocalDB(ReportID);

                SimpleSettings sett = new SimpleSettings(ReportData, false);
                // An empty or missing list value falls back to an empty list, which gives one
                // empty page.
                globalSearchList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GlobalSearchRecord>>(sett.ReadString("main", "GlobalSearchRecordList", string.Empty)) ?? new List<GlobalSearchRecord>();
                globalSearchInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<GlobalSearchInfo>(sett.ReadString("main", "GlobalSearchInfoObject", string.Empty));
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Example: pageSize 10 and index 2 skip 20 and take 10, giving records 21-30. The last
        /// page may hold fewer.
        /// </summary>
        private List<GlobalSearchRecord> ListOnCurrentPage
        {
            get
            {
                int skipValue = pageSize * currentPageIndex;
                return globalSearchList.Skip(skipValue).Take(pageSize).ToList();
            }
        }

        /// <summary>
        /// The decimal cast avoids integer division before the rounding up. Examples: 25/10 = 2.5,
        /// rounded up to 3, gives 2; 20 records give 1; 0 records give -1, which is clamped to 0.
        /// </summary>
        private int TotalPageIndex
        {
            get
            {
                int Result = Convert.ToInt32(Math.Ceiling((decimal)(globalSearchList.Count) / pageSize)) - 1;
                if (Result < 0)
                {
                    Result = 0;
                }
                return Result;
            }
        }

        /// <summary>
        /// Shows progress, prepares the API connection, then either loads a demo file or runs the
        /// type's GraphQL query. It checks the access right and the deleted state, and only then
        /// switches the module and opens the card. Every exit path before the card opens hides the
        /// progress indicator.
        /// </summary>
        private async Task DokladDetailClick(GlobalSearchRecord CurrentRecord)
        {
            ShowProgress();

            // When the connection cannot be prepared, the handler only hides progress and stops.
            if (!await MakeReadyForS3APIConnect(false))
            {
                HideProgress();
                return;
            }

            // The demo branch skips the access-right and deleted checks and reads a packaged file
            // instead of calling the API.
            if (BaseApplication.DEMOVersion)
            {
                await MakeDEMODokladDetailClick(CurrentRecord);
                return;
            }


            // Assigned before the right check, so later rendering of the card and the
            // price-masking rule use the clicked record's type.
            moneyModuleType = (MoneyModuleTypeEnum)CurrentRecord.ModuleType;

            if (!CheckAccessRight(moneyModuleType))
            {
                HideProgress();
                ShowErrorMessage(Common.Utils.GetAccessDeniedText());
                StateHasChanged();
                return;
            }

            string GraphQLQueryText = string.Empty;
            string GraphQLObjectName = string.Empty;
            // Builds the query text and the name of the top-level response object from the
            // record's year, ID and type. The object name is needed again to locate the item in
            // the response.
            Common.Utils.GetGraphQLQueryForDoklad(CurrentRecord.ModuleYear, CurrentRecord.ModuleID, moneyModuleType, out GraphQLQueryText, out GraphQLObjectName);


            // Runs the query against the agenda last used at login. An empty response counts as
            // failure and adds the worker's ErrorMessage to the shown text.
            string data = await BaseApplication.S3APIWorker.CallAPI(GraphQLQueryText, BaseApplication.LoginInfo.LastAgendaID);
            if (string.IsNullOrEmpty(data))
            {
                HideProgress();
                ShowErrorMessage(string.Format("Při načítání dokladu došlo k chybě. {0}", BaseApplication.S3APIWorker.ErrorMessage));
                StateHasChanged();
                return;
            }

            try
            {
                var jsonPars = Newtonsoft.Json.Linq.JObject.Parse(data);
                // Example: an object name of issuedInvoices gives the path
                // data.issuedInvoices.items[0]. When the path matches nothing, SelectToken returns
                // null rather than throwing, and the deleted check below handles that case.
                // Malformed JSON throws and is caught.
                documentDetail = jsonPars.SelectToken(string.Format("data.{0}.items[0]", GraphQLObjectName));

            }
            catch (Exception ex)
            {
                HideProgress();
                ShowErrorMessage(string.Format("Při parsování dat došlo k chybě. {0}", ex.Message));
                StateHasChanged();
                return;
            }

            // A missing first item counts as deleted for every type. Only the two invoice types
            // also check the isDeleted flag.
            bool itemDeleted = false;
            if (documentDetail == null)
            {
                itemDeleted = true;
            }
            else
            {
                if ((moneyModuleType == MoneyModuleTypeEnum.FakturaVystavena) || (moneyModuleType == MoneyModuleTypeEnum.FakturaPrijata))
                {
                    if (BaseApplication.GetJTokenBooleanValue(documentDetail, "isDeleted"))
                    {
                        itemDeleted = true;
                    }


                }
            }


            if (itemDeleted)
            {
                HideProgress();
                ShowErrorMessage("Tento doklad byl v Money již smazán.");
                return;
            }

            HideProgress();


            // The module must switch to EditDocumentCard first; if SetModule refuses, the card is
            // not shown.
            if (!SetModule(AppModuleTypeEnum.EditDocumentCard))
            {
                return;
            }

            ShowDetailWindow = true;

            HideProgress();
        }

        /// <summary>
        /// Reverses the switch made when the card opened. If SetModule refuses, the card stays
        /// visible.
        /// </summary>
        private void DetailClose()
        {
            if (!SetModule(AppModuleTypeEnum.GlobalSearchCard))
            {
                return;
            }

            ShowDetailWindow = false;

            HideProgress();

        }

        /// <summary>
        /// Does nothing on the first page, so the index never goes negative.
        /// </summary>
        private void PreviousPageClick()
        {
            if (currentPageIndex <= 0)
            {
                return;
            }

            currentPageIndex--;
            // The returned task is discarded, so the handler stays synchronous and the page change
            // does not wait for the script.
            _ = JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }


        /// <summary>
        /// Does nothing on the last page, so ListOnCurrentPage never slices past the end.
        /// </summary>
        private void NextPageClick()
        {
            if (currentPageIndex >= TotalPageIndex)
            {
                return;
            }

            currentPageIndex++;
            _ = JsRuntime.InvokeVoidAsync("OnScrollEvent");

        }
        private void PageShiftClick()
        {
        }



        /// <summary>
        /// Maps each document type to its own login right. Any type not listed returns false, so
        /// the detail is refused.
        /// </summary>
        private bool CheckAccessRight(MoneyModuleTypeEnum ModuleType)
        {
            bool Result = false;

            switch (ModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:
                    Result = BaseApplication.LoginInfo.AR_FakturyVystavene;
                    break;
                case MoneyModuleTypeEnum.Prodejka:
                    Result = BaseApplication.LoginInfo.AR_Prodejky;
                    break;
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                    Result = BaseApplication.LoginInfo.AR_DodaciListyVystavene;
                    break;
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                    Result = BaseApplication.LoginInfo.AR_ObjednavkyPrijate;
                    break;
                case MoneyModuleTypeEnum.FakturaPrijata:
                    Result = BaseApplication.LoginInfo.AR_FakturyPrijate;
                    break;
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    Result = BaseApplication.LoginInfo.AR_DodaciListyPrijate;
                    break;
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                    Result = BaseApplication.LoginInfo.AR_ObjednavkyVystavene;
                    break;
                case MoneyModuleTypeEnum.NabidkaPrijata:
                    Result = BaseApplication.LoginInfo.AR_NabidkyPrijate;
                    break;
                case MoneyModuleTypeEnum.NabidkaVystavena:
                    Result = BaseApplication.LoginInfo.AR_NabidkyVystavene;
                    break;
                case MoneyModuleTypeEnum.PoptavkaPrijata:
                    Result = BaseApplication.LoginInfo.AR_PoptavkyPrijate;
                    break;
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                    Result = BaseApplication.LoginInfo.AR_PoptavkyVystavene;
                    break;
            }

            return Result;
        }


        /// <summary>
        /// Types not listed get an empty caption cell.
        /// </summary>
        private string GetOdbDodCaption(MoneyModuleTypeEnum ModuleType)
        {
            string Result = string.Empty;

            switch (ModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                case MoneyModuleTypeEnum.NabidkaVystavena:
                case MoneyModuleTypeEnum.PoptavkaPrijata:
                case MoneyModuleTypeEnum.Prodejka:
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                    Result = "Odběratel";
                    break;
                case MoneyModuleTypeEnum.FakturaPrijata:
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                case MoneyModuleTypeEnum.NabidkaPrijata:
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    Result = "Dodavatel";
                    break;
            }

            return Result;
        }

        /// <summary>
        /// Returns a CSS declaration such as "color: skyblue;"; an unlisted type gives "color: ;".
        /// </summary>
        private string GetStyleForNazevSeznamu(MoneyModuleTypeEnum ModuleType)
        {
            string Result = string.Empty;

            switch (ModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:
                case MoneyModuleTypeEnum.Prodejka:
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                    Result = "skyblue";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                case MoneyModuleTypeEnum.NabidkaVystavena:
                case MoneyModuleTypeEnum.PoptavkaPrijata:
                    Result = "cornflowerblue";
                    break;
                case MoneyModuleTypeEnum.FakturaPrijata:
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    Result = "hotpink";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                case MoneyModuleTypeEnum.NabidkaPrijata:
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                    Result = "magenta";
                    break;
            }

            return string.Format("color: {0};", Result); 
        }


        /// <summary>
        /// Types not listed produce an empty label, so only the document number shows.
        /// </summary>
        private string GetNazevSeznamu(MoneyModuleTypeEnum ModuleType)
        {
            string Result = string.Empty;

            switch (ModuleType)
            {
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    Result = "dodací list přijatý";
                    break;
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                    Result = "dodací list vystavený";
                    break;
                case MoneyModuleTypeEnum.FakturaPrijata:
                    Result = "faktura přijatá";
                    break;
                case MoneyModuleTypeEnum.FakturaVystavena:
                    Result = "faktura vystavená";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                    Result = "objednávka přijatá";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                    Result = "objednávka vystavená";
                    break;
                case MoneyModuleTypeEnum.Prodejka:
                    Result = "prodejka";
                    break;
                case MoneyModuleTypeEnum.NabidkaPrijata:
                    Result = "nabídka přijatá";
                    break;
                case MoneyModuleTypeEnum.NabidkaVystavena:
                    Result = "nabídka vystavená";
                    break;
                case MoneyModuleTypeEnum.PoptavkaPrijata:
                    Result = "poptávka přijatá";
                    break;
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                    Result = "poptávka vystavená";
                    break;
            }

            return Result;

        }


        /// <summary>
        /// Appends three invoice records of type 0 with ModuleID 1 to 3, dated a little after the
        /// current time. Their ModuleID picks the demo detail file in MakeDEMODokladDetailClick. It
        /// also fills in the captions, and the closing note stays unset.
        /// </summary>
        private void LoadDEMOData()
        {

            GlobalSearchRecord record = null;

            record = new GlobalSearchRecord();
            record.DatumVystaveni = DateTime.Now.AddMinutes(15);
            record.Popis = "faktura vystavená 1025001";
            record.ModuleType = 0;
            record.ModuleID = 1;
            record.ModuleYear = 0;
            record.CenaCelkemSDPH = 1780;
            record.CisloDokladu = "1025001";
            record.Mena = "Kč";

            globalSearchList.Add(record);

            record = new GlobalSearchRecord();
            record.DatumVystaveni = DateTime.Now.AddMinutes(60);
            record.Popis = "faktura vystavená 1025002";
            record.ModuleType = 0;
            record.ModuleID = 2;
            record.ModuleYear = 0;
            record.CenaCelkemSDPH = Convert.ToDecimal(7067.2);
            record.CisloDokladu = "1025002";
            record.Mena = "Kč";

            globalSearchList.Add(record);

            record = new GlobalSearchRecord();
            record.DatumVystaveni = DateTime.Now.AddMinutes(120);
            record.Popis = "faktura vystavená 1025003";
            record.ModuleType = 0;
            record.ModuleID = 3;
            record.ModuleYear = 0;
            record.CenaCelkemSDPH = Convert.ToDecimal(12000);
            record.CisloDokladu = "1025003";
            record.Mena = "Kč";

            globalSearchList.Add(record);


            globalSearchInfo.ReportCaption = "Hledání podle klíčového slova \"xxx\"";
            globalSearchInfo.SubReportCaption = string.Format("Výpis od roku {0}", DateTime.Now.Year);
        }


        /// <summary>
        /// Waits one second and then reads the packaged file named after the record's ModuleID; for
        /// example, ModuleID 2 opens DEMO_GlAkceDetail2.txt. ReplaceDemoVariable rewrites the text
        /// before parsing, and the item is always taken from the issuedInvoices path. After that it
        /// follows the same module switch and card display as the live path.
        /// </summary>
        private async Task MakeDEMODokladDetailClick(GlobalSearchRecord CurrentRecord)
        {
            await Task.Delay(1000);


            using Stream stream = await FileSystem.OpenAppPackageFileAsync(string.Format("DEMO_GlAkceDetail{0}.txt", CurrentRecord.ModuleID));
            using StreamReader reader = new StreamReader(stream);
            string data = await reader.ReadToEndAsync();

            var jsonPars = Newtonsoft.Json.Linq.JObject.Parse(ReplaceDemoVariable(data));
            documentDetail = jsonPars.SelectToken("data.issuedInvoices.items[0]");

            HideProgress();


            if (!SetModule(AppModuleTypeEnum.EditDocumentCard))
            {
                return;
            }

            ShowDetailWindow = true;

            HideProgress();
        }

        /// <summary>
        /// Button numbers come from BaseAppRoutines: 2 returns to the main panel and 3 closes the
        /// detail card. Any other number is ignored.
        /// </summary>
        private async Task MainButtonClick(int ButtonNumber)
        {
            switch (ButtonNumber)
            {
                case 2:
                    navManager.NavigateTo("/mainpanel", false, false);
                    break;
                case 3:
                    DetailClose();
                    break;
            }
        }

    }
}
