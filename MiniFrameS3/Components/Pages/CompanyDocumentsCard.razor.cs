/*
 * Shows a paged list of company documents for one report and opens a detail card for a chosen
 * document. OnInitializedAsync checks the module, agenda and access rights, then ParseData fills
 * companyDocumentsList and companyDocumentsInfo from either a downloaded report or built-in DEMO
 * records. BuildRenderTree renders only the slice chosen by currentPageIndex and pageSize, and the
 * previous and next buttons move that index between 0 and TotalPageIndex. A Detail button runs
 * DokladDetailClick, which fetches the document through a GraphQL query, sets documentDetail and
 * moneyModuleType, and turns on ShowDetailWindow. Main button 3 then calls DetailClose to turn it
 * off again.
 */
namespace MiniFrameS3.Components.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using Microsoft.Maui.Storage;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using MiniFrameS3.Components.Shared;
    using static MiniFrameS3.Components.Shared.Common;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    [Route("/companydocumentscard")]
    public class CompanyDocumentsCard : BaseAppPage
    {
        [Inject]
        NavigationManager navManager { get; set; }

        [Inject]
        IJSRuntime JsRuntime { get; set; }

        /// <summary>
        /// Identifies the report that ParseData downloads and then deletes from the local database;
        /// it is taken from the "reportid" query string and is empty when that is absent.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "reportid")]
        public string ReportID { get; set; } = string.Empty;

        /// <summary>
        /// Passed unchanged to DownloadDataReport together with ReportID; this page does not
        /// otherwise use it.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "itemscount")]
        public int ItemsCount { get; set; }

        private List<CompanyDocumentsRecord> companyDocumentsList = new();
        private CompanyDocumentsInfo companyDocumentsInfo = new();

        /// <summary>
        /// Zero-based index of the shown page. Only PreviousPageClick and NextPageClick change it,
        /// and they keep it within 0..TotalPageIndex.
        /// </summary>
        int currentPageIndex = 0;

        /// <summary>
        /// Records per page, used both for slicing in ListOnCurrentPage and for the page count in
        /// TotalPageIndex, so the two always agree.
        /// </summary>
        int pageSize = BaseApplication.MaxCountInPage;

        /// <summary>
        /// When true, BuildRenderTree puts a DocumentCard for documentDetail above the list.
        /// DokladDetailClick and MakeDEMODokladDetailClick set it, and DetailClose clears it.
        /// </summary>
        public bool ShowDetailWindow { get; set; }
        /// <summary>
        /// The JSON token of the document selected in DokladDetailClick, namely the first element
        /// of the query result's items array; it is null when that array is empty.
        /// </summary>
        JToken? documentDetail;
        MoneyModuleTypeEnum moneyModuleType;

        /// <summary>
        /// The detail card's masking. moneyModuleType is assigned only in DokladDetailClick and
        /// holds the enum's default value until then.
        /// </summary>
        private bool hideNakupniCena => HideNakupniCenaForModule(moneyModuleType);

        /// <summary>
        /// Masks prices only for Prodejka, DodaciListVystaveny, DodaciListPrijaty and
        /// ObjednavkaPrijata, and only when the user lacks AR_PorizovaciCeny. Every other type
        /// shows prices.
        /// </summary>
        private bool HideNakupniCenaForModule(MoneyModuleTypeEnum ModuleType)
        {
            if ((ModuleType == MoneyModuleTypeEnum.Prodejka) || (ModuleType == MoneyModuleTypeEnum.DodaciListVystaveny) || (ModuleType == MoneyModuleTypeEnum.DodaciListPrijaty) || (ModuleType == MoneyModuleTypeEnum.ObjednavkaPrijata))
                return !BaseApplication.LoginInfo.AR_PorizovaciCeny;
            else
                return false;
        }

        /// <summary>
        /// Builds the page by hand. Sequence numbers are fixed per call site, so the loop body
        /// reuses 21–59 for every record and the renderer matches rows by position, as no keys are
        /// set.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            // BaseAppRoutines is rendered before this check so its main-button callbacks work
            // while pageIsReady is still false.
            if (!pageIsReady) return;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");

            // DocumentCard receives the module type and the masking flag that were computed for
            // the clicked record, not for the records now on the page.
            if (ShowDetailWindow)
            {
                builder.OpenComponent<DocumentCard>(5);
                builder.AddComponentParameter(6, "Document", documentDetail);
                builder.AddComponentParameter(7, "MoneyModuleType", moneyModuleType);
                builder.AddComponentParameter(8, "HideNakupniCena", hideNakupniCena);
                builder.CloseComponent();
            }

            builder.AddMarkupContent(9, "<p></p>");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "id", "maincaption");
            builder.AddAttribute(12, "style", "color: white; font-size: 2.5em;");
            builder.AddContent(13, companyDocumentsInfo.ReportCaption);
            builder.CloseElement();

            builder.OpenComponent<ModuleCaption>(14);
            builder.AddComponentParameter(15, "CaptionText", companyDocumentsInfo.SubReportCaption);
            builder.AddComponentParameter(16, "BackgroundColorName", "inherit");
            builder.AddComponentParameter(17, "ExplicitStyleHeader1", "background-color: inherit;font-size: 1.4em;");
            builder.CloseComponent();

            // In DEMO mode the data comes from LoadDEMOData instead of a download, so a notice is
            // added above the list.
            if (BaseApplication.DEMOVersion)
            {
                builder.AddMarkupContent(18, "<p style=\"color: darkorange;\"><b>Upozornění: v DEMO verzi obsahuje tato sestava náhodně vygenerovaná data, bez ohledu na vstupní filtr.</b></p>");
            }

            builder.AddMarkupContent(19, "<p></p>");

            builder.OpenElement(20, "div");
            foreach (CompanyDocumentsRecord companyDocument in ListOnCurrentPage)
            {
                // Masking is decided per record from its own ModuleType, independent of
                // hideNakupniCena. For example, a Prodejka record of a user without
                // AR_PorizovaciCeny shows "***,**" followed by Mena, while a value of 7067.2 on an
                // issued invoice is shown with two decimals in the current culture's format.
                string priceText = $"{(HideNakupniCenaForModule((MoneyModuleTypeEnum)companyDocument.ModuleType) ? "***,**" : companyDocument.CenaCelkemSDPH.ToString("N2"))} {companyDocument.Mena}";

                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "objgrid1-row");

                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "objgrid1-row-element1");
                builder.AddMarkupContent(25, "<span class=\"mark1-image\" style=\"margin-right: 5px; margin-top: -3px;\"></span>");
                builder.OpenElement(26, "b");
                builder.AddContent(27, companyDocument.DatumVystaveni.ToString("d.M.yyyy"));
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(28, "<div class=\"objgrid1-row-element2\" style=\"min-height: 22px;\"></div>");

                builder.OpenElement(29, "div");
                builder.OpenElement(30, "table");
                builder.AddAttribute(31, "class", "grid-table1");
                builder.AddAttribute(32, "style", "width: 100%;");
                builder.AddMarkupContent(33, "<colgroup><col style=\"width:110px;\"></colgroup>");
                builder.OpenElement(34, "tbody");

                builder.OpenElement(35, "tr");
                builder.OpenElement(36, "td");
                // The colour and the label both come from the record's integer ModuleType cast to
                // the enum; a value outside the handled cases yields an uncoloured style and an
                // empty label.
                builder.AddAttribute(37, "style", GetStyleForNazevSeznamu((MoneyModuleTypeEnum)companyDocument.ModuleType));
                builder.AddAttribute(38, "colspan", "2");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "style", "float: left;padding-top: 5px;");
                builder.AddContent(41, GetNazevSeznamu((MoneyModuleTypeEnum)companyDocument.ModuleType));
                builder.AddContent(42, " ");
                builder.AddContent(43, companyDocument.CisloDokladu);
                builder.CloseElement();
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "style", "float: right;");
                builder.OpenElement(46, "button");
                // The foreach variable is captured per iteration, so each Detail button passes its
                // own record to DokladDetailClick.
                builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DokladDetailClick(companyDocument)));
                builder.AddAttribute(48, "style", "height: auto; padding-top: 5px; padding-bottom: 5px; ");
                builder.AddContent(49, "Detail");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(50, "tr");
                builder.AddMarkupContent(51, "<td class=\"grid-table1-caption-column\">Cena s DPH</td>");
                builder.OpenElement(52, "td");
                builder.AddAttribute(53, "style", "text-align: right;");
                builder.AddContent(54, priceText);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(55, "tr");
                builder.OpenElement(56, "td");
                builder.AddAttribute(57, "colspan", "2");
                builder.AddContent(58, companyDocument.Popis);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(59, "<p></p>");
                builder.CloseElement();
            }

            // The closing note appears only on the last page. With no records TotalPageIndex is 0,
            // so it also appears on the single empty page.
            if (currentPageIndex == TotalPageIndex && !string.IsNullOrEmpty(companyDocumentsInfo.PoznamkaNaKonci))
            {
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "module-info-panel");
                builder.AddMarkupContent(62, "<div class=\"module-info-panel-image\"><img src=\"images/module-info.png\"></div>");
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "module-info-panel-text");
                builder.AddContent(65, companyDocumentsInfo.PoznamkaNaKonci);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(66, "<p></p>");
            }
            builder.CloseElement();

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "bottom-navbar");

            // The label shows 1-based numbers, so index 1 of 3 pages is shown as 2/3.
            int currentPageNumber = currentPageIndex + 1;
            int totalPageNumber = TotalPageIndex + 1;

            builder.OpenElement(69, "button");
            builder.AddAttribute(70, "id", "bottom-navbar-button-previous");
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPageClick));
            builder.AddMarkupContent(72, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/left-arrow.png')\"></span>");
            builder.CloseElement();

            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "style", "color:gray;");
            builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PageShiftClick));
            builder.AddContent(76, currentPageNumber);
            builder.AddContent(77, "/");
            builder.AddContent(78, totalPageNumber);
            builder.CloseElement();

            builder.OpenElement(79, "button");
            builder.AddAttribute(80, "id", "bottom-navbar-button-next");
            builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPageClick));
            builder.AddMarkupContent(82, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/right-arrow.png');\"></span>");
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(83, "<p style=\"height: 200px\"></p>");
            builder.CloseElement();
        }

        /// <summary>
        /// Checks run in order, and the order matters: module registration, then the selected
        /// agenda, then the AR_CompanyDocuments right, and only then the data load. Any failure
        /// after SetModule goes back to /mainpanel, so no data is fetched for a user without the
        /// right.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            pageIsReady = false;
            await base.OnInitializedAsync();

            // A failed SetModule returns without navigating, which leaves pageIsReady false and the body
            // empty.
            if (!SetModule(AppModuleTypeEnum.CompanyDocumentsCard)) return;
            if (!CheckSelectedAgenda())
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }
            if (!BaseApplication.LoginInfo.AR_CompanyDocuments)
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }

            // A failed download has already shown its error in ParseData; the page then leaves for
            // the main panel.
            if (!await ParseData()) { navManager.NavigateTo("/mainpanel", false, false); return; }

            pageIsReady = true;
            // Invoked only after pageIsReady is set, so the page body is already being rendered.
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        /// <summary>
        /// Returns false only when the non-DEMO download yields an empty string. In that case the
        /// local report copy is left alone, because DeleteOverviewReportFromLocalDB runs only after
        /// data has arrived.
        /// </summary>
        async Task<bool> ParseData()
        {
            bool Result = false;

            if (BaseApplication.DEMOVersion)
            {
                // DEMO mode still removes the local copy of the report, then fills the list with
                // fixed records instead of downloading.
                await DeleteOverviewReportFromLocalDB(ReportID);
                LoadDEMOData();
            }
            else
            {
                string? reportData = await DownloadDataReport(ReportID, ItemsCount);
                if (string.IsNullOrEmpty(reportData)) { ShowErrorMessage("Při stahování reportu došlo k chybě"); return Result; }

                await DeleteOverviewReportFromLocalDB(ReportID);

                // The downloaded text is read as settings whose "main" section holds two JSON
                // strings, one for the record list and one for the info object.
                SimpleSettings ss = new SimpleSettings(reportData, false);
                // A null deserialization result is replaced by an empty list, so the paging code
                // never sees a null list.
                companyDocumentsList = JsonConvert.DeserializeObject<List<CompanyDocumentsRecord>>(ss.ReadString("main", "CompanyDocumentsRecordList", string.Empty)) ?? new List<CompanyDocumentsRecord>();
                companyDocumentsInfo = JsonConvert.DeserializeObject<CompanyDocumentsInfo>(ss.ReadString("main", "CompanyDocumentsInfoObject", string.Empty));
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Returns a copy of the current page's records. For example, with pageSize 10 and
        /// currentPageIndex 2 it skips 20 and takes up to 10; an index past the end gives an empty
        /// list.
        /// </summary>
        List<CompanyDocumentsRecord> ListOnCurrentPage
        {
            get
            {
                int skipCount = pageSize * currentPageIndex;
                return companyDocumentsList.Skip(skipCount).Take(pageSize).ToList();
            }
        }

        /// <summary>
        /// Last valid zero-based page index, assuming pageSize is positive. With pageSize 10, 25
        /// records give ceiling(2.5) = 3 pages and index 2; 20 records give index 1; 0 records give
        /// -1, which is raised to 0 so that one empty page exists.
        /// </summary>
        int TotalPageIndex
        {
            get
            {
                int result = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(companyDocumentsList.Count) / pageSize)) - 1;
                if (result < 0) result = 0;

                return result;
            }
        }

        /// <summary>
        /// Loads one document's detail and opens the card. Every failure hides the progress
        /// indicator and shows a message. The returns before the detail is shown leave
        /// ShowDetailWindow unchanged.
        /// </summary>
        async Task DokladDetailClick(CompanyDocumentsRecord CurrentRecord)
        {
            ShowProgress();
            // The connection is prepared before the DEMO check, so DEMO mode also goes through
            // MakeReadyForS3APIConnect.
            if (!await MakeReadyForS3APIConnect(false)) { HideProgress(); return; }

            if (BaseApplication.DEMOVersion)
            {
                await MakeDEMODokladDetailClick(CurrentRecord);
                return;
            }

            // Assigned before the access check, so it keeps the new value even when access is
            // denied. It only takes effect once ShowDetailWindow is true.
            moneyModuleType = (MoneyModuleTypeEnum)CurrentRecord.ModuleType;
            if (!CheckAccessRight(moneyModuleType))
            {
                HideProgress();
                ShowErrorMessage(Utils.GetAccessDeniedText());
                StateHasChanged();
                return;
            }

            string sQueryText = string.Empty;
            string graphQLObjectName = string.Empty;
            // Utils builds the query text from year, ID and type and also returns the name of the
            // result object, which the SelectToken path below needs.
            Utils.GetGraphQLQueryForDoklad(CurrentRecord.ModuleYear, CurrentRecord.ModuleID, moneyModuleType, out sQueryText, out graphQLObjectName);
            // The query runs against the agenda in LoginInfo.LastAgendaID, and an empty reply is
            // treated as failure, with the worker's ErrorMessage added to the text.
            string s = await BaseApplication.S3APIWorker.CallAPI(sQueryText, BaseApplication.LoginInfo.LastAgendaID);
            if (string.IsNullOrEmpty(s))
            {
                HideProgress();
                ShowErrorMessage($"Při načítání dokladu došlo k chybě. {BaseApplication.S3APIWorker.ErrorMessage}");
                StateHasChanged();
                return;
            }

            try
            {
                JObject? jsonData = JObject.Parse(s);
                // Takes the first item under data.<object>.items. A missing path or an empty array
                // leaves documentDetail null, which the next step treats as a deleted document.
                documentDetail = jsonData?.SelectToken($"data.{graphQLObjectName}.items[0]");
            }
            catch (Exception E)
            {
                HideProgress();
                ShowErrorMessage($"Při parsování dat došlo k chybě. {E.Message}");
                StateHasChanged();
                return;
            }

            bool ItemIsDeleted = false;
            if (documentDetail == null) ItemIsDeleted = true;
            else
            {
                // Only the two invoice types are also checked for an isDeleted flag; other types
                // count as deleted only when no item came back.
                if (moneyModuleType == MoneyModuleTypeEnum.FakturaVystavena || moneyModuleType == MoneyModuleTypeEnum.FakturaPrijata)
                {
                    if (BaseApplication.GetJTokenBooleanValue(documentDetail, "isDeleted")) ItemIsDeleted = true;
                }
            }
            if (ItemIsDeleted)
            {
                HideProgress();
                ShowErrorMessage("Tento doklad byl v Money již smazán.");
                return;
            }

            HideProgress();
            // The module switches to EditDocumentCard before the card is shown, so main button 3
            // can later close it through DetailClose. If SetModule fails, the card stays hidden.
            if (!SetModule(AppModuleTypeEnum.EditDocumentCard)) return;
            ShowDetailWindow = true;
            HideProgress();
        }

        /// <summary>
        /// Reverses the switch made when the detail opened: it restores the CompanyDocumentsCard
        /// module and hides the card.
        /// </summary>
        void DetailClose()
        {
            if (!SetModule(AppModuleTypeEnum.CompanyDocumentsCard)) return;
            ShowDetailWindow = false;
            HideProgress();
        }

        /// <summary>
        /// The index is clamped at 0. The JS call is not awaited and its task is discarded, so
        /// paging does not wait for the scroll handler.
        /// </summary>
        void PreviousPageClick()
        {
            if (currentPageIndex <= 0) return;
            currentPageIndex--;
            _ = JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        /// <summary>
        /// The upper bound is TotalPageIndex, which is 0 for an empty list, so next does nothing
        /// there.
        /// </summary>
        void NextPageClick()
        {
            if (currentPageIndex >= TotalPageIndex) return;
            currentPageIndex++;
            _ = JsRuntime.InvokeVoidAsync("OnScrollEvent");
        }

        void PageShiftClick()
        { }

        /// <summary>
        /// Maps each document type to the LoginInfo right that allows opening its detail. Any type
        /// not listed falls through with false, which DokladDetailClick reports as access denied.
        /// </summary>
        bool CheckAccessRight(MoneyModuleTypeEnum ModuleType)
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
        /// Colours the type label by group and always returns a "color: …;" declaration. For
        /// example FakturaPrijata gives "color: hotpink;", while an unlisted type gives "color: ;",
        /// which leaves the inherited colour.
        /// </summary>
        string GetStyleForNazevSeznamu(MoneyModuleTypeEnum ModuleType)
        {
            string sResult = string.Empty;
            string sColor = string.Empty;
            switch (ModuleType)
            {
                case MoneyModuleTypeEnum.FakturaVystavena:
                case MoneyModuleTypeEnum.Prodejka:
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                    sColor = "skyblue";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                case MoneyModuleTypeEnum.NabidkaVystavena:
                case MoneyModuleTypeEnum.PoptavkaPrijata:
                    sColor = "cornflowerblue";
                    break;
                case MoneyModuleTypeEnum.FakturaPrijata:
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    sColor = "hotpink";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                case MoneyModuleTypeEnum.NabidkaPrijata:
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                    sColor = "magenta";
                    break;
            }
            sResult = $"color: {sColor};";
            return sResult;
        }

        /// <summary>
        /// Returns the lowercase label shown before the document number; a type not listed returns
        /// an empty string.
        /// </summary>
        string GetNazevSeznamu(MoneyModuleTypeEnum ModuleType)
        {
            string sResult = string.Empty;
            switch (ModuleType)
            {
                case MoneyModuleTypeEnum.DodaciListPrijaty:
                    sResult = "dodací list přijatý";
                    break;
                case MoneyModuleTypeEnum.DodaciListVystaveny:
                    sResult = "dodací list vystavený";
                    break;
                case MoneyModuleTypeEnum.FakturaPrijata:
                    sResult = "faktura přijatá";
                    break;
                case MoneyModuleTypeEnum.FakturaVystavena:
                    sResult = "faktura vystavená";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaPrijata:
                    sResult = "objednávka přijatá";
                    break;
                case MoneyModuleTypeEnum.ObjednavkaVystavena:
                    sResult = "objednávka vystavená";
                    break;
                case MoneyModuleTypeEnum.Prodejka:
                    sResult = "prodejka";
                    break;

                case MoneyModuleTypeEnum.NabidkaPrijata:
                    sResult = "nabídka přijatá";
                    break;
                case MoneyModuleTypeEnum.NabidkaVystavena:
                    sResult = "nabídka vystavená";
                    break;
                case MoneyModuleTypeEnum.PoptavkaPrijata:
                    sResult = "poptávka přijatá";
                    break;
                case MoneyModuleTypeEnum.PoptavkaVystavena:
                    sResult = "poptávka vystavená";
                    break;
            }
            return sResult;
        }

        /// <summary>
        /// Appends three fixed issued-invoice records dated 15, 60 and 120 minutes from now and
        /// sets both captions. ModuleID 1–3 matter, because MakeDEMODokladDetailClick uses them to
        /// pick the package file for each detail.
        /// </summary>
        void LoadDEMOData()
        {
            CompanyDocumentsRecord RecordItem = null;

            RecordItem = new CompanyDocumentsRecord();
            RecordItem.DatumVystaveni = DateTime.Now.AddMinutes(15);
            RecordItem.Popis = "faktura vystavená 1025001";
            RecordItem.ModuleType = (int)MoneyModuleTypeEnum.FakturaVystavena;
            RecordItem.ModuleID = 1;
            RecordItem.ModuleYear = 0;
            RecordItem.CenaCelkemSDPH = 1780;
            RecordItem.CisloDokladu = "1025001";
            RecordItem.Mena = "Kč";
            companyDocumentsList.Add(RecordItem);

            RecordItem = new CompanyDocumentsRecord();
            RecordItem.DatumVystaveni = DateTime.Now.AddMinutes(60);
            RecordItem.Popis = "faktura vystavená 1025002";
            RecordItem.ModuleType = (int)MoneyModuleTypeEnum.FakturaVystavena;
            RecordItem.ModuleID = 2;
            RecordItem.ModuleYear = 0;
            RecordItem.CenaCelkemSDPH = Convert.ToDecimal(7067.2);
            RecordItem.CisloDokladu = "1025002";
            RecordItem.Mena = "Kč";
            companyDocumentsList.Add(RecordItem);

            RecordItem = new CompanyDocumentsRecord();
            RecordItem.DatumVystaveni = DateTime.Now.AddMinutes(120);
            RecordItem.Popis = "faktura vystavená 1025003";
            RecordItem.ModuleType = (int)MoneyModuleTypeEnum.FakturaVystavena;
            RecordItem.ModuleID = 3;
            RecordItem.ModuleYear = 0;
            RecordItem.CenaCelkemSDPH = 12000;
            RecordItem.CisloDokladu = "1025003";
            RecordItem.Mena = "Kč";
            companyDocumentsList.Add(RecordItem);

            companyDocumentsInfo.ReportCaption = $"Doklady firmy XY s.r.o.";
            companyDocumentsInfo.SubReportCaption = $"Výpis od roku {DateTime.Now.Year}";
        }

        /// <summary>
        /// Imitates a network wait, then loads DEMO_GlAkceDetail{ModuleID}.txt from the app
        /// package, for example DEMO_GlAkceDetail2.txt for the second record. The text passes
        /// through ReplaceDemoVariable before parsing.
        /// </summary>
        async Task MakeDEMODokladDetailClick(CompanyDocumentsRecord CurrentRecord)
        {
            await Task.Delay(1000);

            using (Stream stream = await FileSystem.OpenAppPackageFileAsync($"DEMO_GlAkceDetail{CurrentRecord.ModuleID}.txt"))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string contents = await reader.ReadToEndAsync();
                    JObject? jsonData = JObject.Parse(ReplaceDemoVariable(contents));
                    // The path is always issuedInvoices, which matches the type of every record
                    // that LoadDEMOData creates.
                    documentDetail = jsonData?.SelectToken("data.issuedInvoices.items[0]");

                    HideProgress();
                    if (!SetModule(AppModuleTypeEnum.EditDocumentCard)) return;
                    ShowDetailWindow = true;
                    HideProgress();
                }
            }
        }

        /// <summary>
        /// Button 2 leaves for the main panel and button 3 closes the detail card; any other number
        /// is ignored.
        /// </summary>
        async Task MainButtonClick(int ButtonNumber)
        {
            if (ButtonNumber == 2)
            {
                navManager.NavigateTo("/mainpanel", false, false);
                return;
            }
            if (ButtonNumber == 3)
            {
                DetailClose();
                return;
            }
        }
    }
}
