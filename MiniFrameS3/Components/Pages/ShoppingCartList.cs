/*
 * Shows the saved shopping carts of the selected agenda one page at a time. Rows come from the
 * Kosik table through BaseApplication.AgendaConnection, with a keyword filter on the company name,
 * a detail card per cart and a bulk send of carts to Money. OnInitializedAsync checks the module,
 * agenda and rights, then calls GetData. The paging, search, detail-close and bulk-send handlers
 * reuse GetData to refill kosikList. Paging state lives in pageIndex, pageCount and searchKeyword;
 * setting pageCount to -1 makes the next GetData recount matching rows before fetching a page. The
 * Show* flags decide which overlay windows BuildRenderTree adds above the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using MiniFrameS3.Components.Shared;

namespace MiniFrameS3.Components.Pages
{
    /// <summary>
    /// Paged list of saved carts with search, detail and bulk send. Nothing but the shared routines
    /// renders until pageIsReady turns true at the end of OnInitializedAsync, so a user who fails the
    /// checks there is redirected before any list appears.
    /// </summary>
    [Route("/shoppingcartlist")]
    public class ShoppingCartList : Shared.BaseAppPage
    {
        /// <summary>
        /// Each integer passed to builder is a sequence number that Blazor's diff uses to match
        /// output between renders. When editing, keep them as fixed literals, unique to each source
        /// position, never computed.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            // Rendered regardless of pageIsReady, so the main buttons work during start-up. Their clicks
            // arrive in MainButtonClick.
            builder.OpenComponent<Shared.BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(this.RefreshBaseAppRoutinesSign));
            builder.AddComponentParameter(2, "CallbackMainButtonClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<int>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, MainButtonClick)));
            builder.CloseComponent();
            if (pageIsReady)
            {
                // Holds the badge color of the current row, not a caption; GetColorProperties
                // overwrites it before each record is rendered and it ends up as the status span's
                // background-color.
                var shoppingCartCaption = string.Empty;
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "working-container");
                // The overlays are independent ifs inside the same container ahead of the list, so
                // more than one can show at once if several flags are true.
                if (ShowSearchWindow)
                {
                    builder.OpenComponent<Shared.SearchWindow>(5);
                    builder.AddComponentParameter(6, "Caption", "Zadejte hledané slovo");
                    builder.AddComponentParameter(7, "SearchAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, SearchAction)));
                    builder.CloseComponent();
                }
                if (ShowPageShiftWindow)
                {
                    builder.OpenComponent<Shared.PageShift>(8);
                    // PageShift gets the current position and three callbacks: RefreshCurrentPage
                    // only closes it, while GoToStartPage and GoToEndPage also reload.
                    builder.AddComponentParameter(9, "CurrentPageIndex", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(pageIndex));
                    builder.AddComponentParameter(10, "CurrentPageCount", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(pageCount));
                    builder.AddComponentParameter(11, "RefreshCurrentPage", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<int>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, RefreshCurrentPage)));
                    builder.AddComponentParameter(12, "GoToStartPage", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<int>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, GoToStartPage)));
                    builder.AddComponentParameter(13, "GoToEndPage", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<int>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, GoToEndPage)));
                    builder.CloseComponent();
                }
                if (ShowOtherFunctionsWindow)
                {
                    builder.OpenComponent<Shared.PopUpMenu>(14);
                    builder.AddComponentParameter(15, "Caption", "Funkce");
                    builder.AddComponentParameter(16, "WindowStyle", "height: 125px;");
                    // The trailing 1 in this record string is the same code that
                    // OtherFunctionsAction tests for to start the bulk send.
                    builder.AddComponentParameter(17, "MenuRecords", "Hromadně odeslat do Money;1");
                    builder.AddComponentParameter(18, "PopUpMenuAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OtherFunctionsAction)));
                    builder.CloseComponent();
                }
                if (ShowDetailWindow)
                {
                    builder.OpenComponent<Shared.ShoppingCartCard>(19);
                    builder.AddComponentParameter(20, "ResultAction", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, DetailCloseClick)));
                    // The card receives only the cart ID stored by KosikDetailClick; the string it
                    // returns through ResultAction decides in DetailCloseClick whether the list
                    // reloads.
                    builder.AddComponentParameter(21, "ShoppingCallBackData", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(string.Empty));
                    builder.AddComponentParameter(22, "KosikID", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(currentKosikID));
                    builder.CloseComponent();
                }
                // While GetData runs, loadingData is true, so only the empty working container and
                // any open overlays render; the navbars and rows come back once the fetch
                // completes.
                if (!loadingData)
                {
                    builder.AddMarkupContent(23, "<div class=\"top-navbar\"><div>\r\n                    Historie košíku\r\n                </div></div>");
                    builder.AddMarkupContent(24, "<div style=\"height:48px\"></div>");
                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "bottom-navbar");
                    string searchButtonStyle = string.Empty, searchButtonImageStyle = string.Empty;
                    builder.OpenElement(27, "button");
                    builder.AddAttribute(28, "id", "bottom-navbar-button-previous");
                    builder.AddAttribute(29, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PreviousPage));
                    builder.AddMarkupContent(30, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url(\'/images/left-arrow.png\')\"></span>");
                    builder.CloseElement();
                    builder.AddMarkupContent(31, "\r\n                    ");
                    builder.OpenElement(32, "button");
                    builder.AddAttribute(33, "style", "color:gray;");
                    builder.AddAttribute(34, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PageShift));
                    // Shows the position as pageIndex/pageCount, for example 2/5; clicking it
                    // opens the PageShift overlay through PageShift.
                    builder.AddContent(35, pageIndex);
                    builder.AddContent(36, "/");
                    builder.AddContent(37, pageCount);
                    builder.CloseElement();
                    builder.AddMarkupContent(38, "\r\n                    ");
                    builder.OpenElement(39, "button");
                    builder.AddAttribute(40, "id", "bottom-navbar-button-next");
                    builder.AddAttribute(41, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, NextPage));
                    builder.AddMarkupContent(42, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url(\'/images/right-arrow.png\');\"></span>");
                    builder.CloseElement();
                    searchButtonStyle = string.Empty;
                    searchButtonImageStyle = "background-image: url('/images/searchbtn.png');margin-right: 12px";
                    // With an active filter the search button turns orange with the active icon,
                    // and SearchClick then clears the filter instead of opening the search window.
                    if (!string.IsNullOrEmpty(searchKeyword))
                    {
                        searchButtonStyle = "color: darkorange;";
                        searchButtonImageStyle = "background-image: url('/images/search-activebtn.png');margin-right: 12px";
                    }
                    builder.OpenElement(43, "button");
                    builder.AddAttribute(44, "id", "bottom-navbar-button-search");
                    builder.AddAttribute(45, "style", searchButtonStyle);
                    builder.AddAttribute(46, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SearchClick));
                    builder.OpenElement(47, "span");
                    builder.AddAttribute(48, "class", "bottom-navbar-button-icon");
                    builder.AddAttribute(49, "style", searchButtonImageStyle);
                    builder.CloseElement();
                    builder.AddMarkupContent(50, "<span id=\"list-button-search-text\">Najít</span>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(51, "div");
                    builder.AddAttribute(52, "class", "grid-container");
                    builder.AddAttribute(53, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                    // classIndex starts at 1 and is bumped before each row. The first row reaches
                    // 2 and gets list-grid-record2; the second reaches 3, wraps to 1 and gets
                    // list-grid-record. The two styles alternate from there.
                    int classIndex = 1;
                    if (kosikList != null)
                    {
                        foreach (var record in kosikList)
                        {
                            classIndex++;
                            if (classIndex > 2) classIndex = 1;
                            var itemStyle = "list-grid-record";
                            if (classIndex == 2) itemStyle = "list-grid-record2";
                            GetColorProperties(record, out shoppingCartCaption);
                            builder.OpenElement(54, "div");
                            builder.AddAttribute(55, "class", itemStyle);
                            // The lambda captures the foreach variable, which C# creates fresh on
                            // each iteration, so every row's click passes its own record to
                            // KosikDetailClick.
                            builder.AddAttribute(56, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new global::System.Action(() =>
                            {
                                KosikDetailClick(record);
                            })));
                            builder.OpenElement(57, "div");
                            builder.AddAttribute(58, "class", "grid-container");
                            builder.AddAttribute(59, "style", "display: grid; grid-gap: 1px; grid-template-columns: 50% 50%; grid-template-rows: auto;");
                            builder.AddMarkupContent(60, "<div class=\"list-grid-record-small-caption\">Poslední změna</div>\r\n                                ");
                            builder.AddMarkupContent(61, "<div class=\"list-grid-record-small-caption\" style=\"grid-column: 2 / span 1;\">Stav</div>\r\n\r\n                                ");
                            builder.OpenElement(62, "div");
                            // Day and month without leading zeros, then the time in 24-hour form.
                            builder.AddContent(63, record.LastChangeDateTime.ToString("d.M.yyyy HH:mm"));
                            builder.AddContent(64, " hod.");
                            builder.CloseElement();
                            builder.AddMarkupContent(65, "\r\n                                ");
                            builder.OpenElement(66, "div");
                            builder.OpenElement(67, "span");
                            builder.AddAttribute(68, "style", string.Format("grid-column: 2 / span 1;background-color: {0};color: black;padding: 1px 3px 1px 3px;border-radius: 5px;", shoppingCartCaption));
                            // The same cast of Stav to ShoppingCartStavType drives both this label
                            // and the color picked in GetColorProperties.
                            builder.AddContent(69, Shared.Common.Utils.GetShoppingCartStavHumanName((Shared.ShoppingCartStavType)record.Stav));
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(70, "\r\n\r\n                                ");
                            builder.AddMarkupContent(71, "<div class=\"list-grid-record-small-caption\" style=\"grid-column: 1 / span 2;\">Firma</div>\r\n\r\n                                ");
                            builder.OpenElement(72, "div");
                            builder.AddAttribute(73, "style", "grid-column: 1 / span 2;color: gold;");
                            builder.AddContent(74, record.AdresaNazev);
                            builder.CloseElement();
                            builder.AddMarkupContent(75, "\r\n\r\n                                ");
                            builder.AddMarkupContent(76, "<div class=\"list-grid-record-small-caption\">Var. symbol</div>\r\n                                ");
                            builder.AddMarkupContent(77, "<div class=\"list-grid-record-small-caption\" style=\"grid-column: 2 / span 1;\">Způsob platby</div>\r\n\r\n                                ");
                            builder.OpenElement(78, "div");
                            builder.AddContent(79, record.VarSymbol);
                            builder.CloseElement();
                            builder.AddMarkupContent(80, "\r\n                                ");
                            builder.OpenElement(81, "div");
                            builder.AddContent(82, record.ZpusobPlatby);
                            builder.CloseElement();
                            builder.AddMarkupContent(83, "\r\n\r\n\r\n                                ");
                            builder.AddMarkupContent(84, "<div class=\"list-grid-record-small-caption\" style=\"text-align: right;\">Celkem bez DPH</div>\r\n                                ");
                            builder.AddMarkupContent(85, "<div class=\"list-grid-record-small-caption\" style=\"grid-column: 2 / span 1;text-align: right;\">Celkem s DPH</div>\r\n\r\n                                ");
                            builder.OpenElement(86, "div");
                            builder.AddAttribute(87, "style", "text-align: right;");
                            // Totals use two decimals in the current culture, followed by the home
                            // currency symbol from the login info.
                            builder.AddContent(88, record.CelkemBDPH.ToString("N2"));
                            builder.AddContent(89, " ");
                            builder.AddContent(90, BaseApplication.LoginInfo.SymbolDomaciMeny);
                            builder.CloseElement();
                            builder.AddMarkupContent(91, "\r\n                                ");
                            builder.OpenElement(92, "div");
                            builder.AddAttribute(93, "style", "text-align: right;");
                            builder.AddContent(94, record.CelkemSDPH.ToString("N2"));
                            builder.AddContent(95, " ");
                            builder.AddContent(96, BaseApplication.LoginInfo.SymbolDomaciMeny);
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.CloseElement();
                            builder.AddMarkupContent(97, "<div style=\"height: 8px;\"></div>");
                        }
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(98, "<p style=\"height: 48px\"></p>");
                }
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Visibility flags for the overlay windows, read only in BuildRenderTree; handlers either
        /// call StateHasChanged themselves or run as event callbacks, after which the component
        /// rerenders.
        /// </summary>
        public bool ShowSearchWindow { get; set; }
        public bool ShowPageShiftWindow { get; set; }
        public bool ShowDetailWindow { get; set; }
        public bool ShowOtherFunctionsWindow { get; set; }

        [Inject]
        private IJSRuntime? JsRuntime { get; set; }

        [Inject]
        private NavigationManager? navManager { get; set; }

        /// <summary>
        /// Holds the rows of the current page only; GetData replaces it with a new list on every
        /// fetch.
        /// </summary>
        private List<Shared.KosikList> kosikList = new List<Shared.KosikList>();
        private bool showFirstUpdateInfo;
        /// <summary>
        /// pageIndex is 1-based. A pageCount of -1 means the count is unknown, and GetData must run
        /// the COUNT query before fetching.
        /// </summary>
        private int pageIndex = 1, pageCount = -1;
        /// <summary>
        /// GetData sets this while querying and clears it after the page is read; it starts true,
        /// so no list renders before the first fetch.
        /// </summary>
        private bool loadingData = true;
        /// <summary>
        /// Keyword as typed; empty means no filter. GetData wraps and normalizes a local copy,
        /// never this field.
        /// </summary>
        private string searchKeyword = string.Empty;
        /// <summary>
        /// ID of the cart shown in the detail card, set by KosikDetailClick.
        /// </summary>
        private int currentKosikID;

        protected override async Task OnInitializedAsync()
        {
            // Cleared first so that only BaseAppRoutines renders while the checks and first fetch
            // run.
            pageIsReady = false;
            await base.OnInitializedAsync();
            // When SetModule fails, the method returns without navigating and the page stays
            // unready.
            if (!SetModule(Shared.AppModuleTypeEnum.ShoppingCartList)) return;
            if (!CheckSelectedAgenda())
            {
                // NavigateTo with forceLoad and replace both false does a client-side move that
                // adds a history entry.
                navManager!.NavigateTo("/mainpanel", false, false);
                return;
            }
            // Both LoginInfo flags must be true; if either is false the user is sent to /mainpanel
            // before any query runs.
            if (!(BaseApplication.LoginInfo.AR_Kosik && BaseApplication.LoginInfo.LicKosik))
            {
                navManager!.NavigateTo("/mainpanel", false, false);
                return;
            }
            await GetData();
            pageIsReady = true;
            // GetData already ends with the same JS call; this one comes after pageIsReady has
            // turned true.
            await JsRuntime!.InvokeVoidAsync("OnScrollEvent");
        }

        private async Task GetData()
        {
            // ShowProgress and loadingData are set before the queries, and HideProgress and
            // loadingData are reset after them. If a query throws, neither reset is reached.
            ShowProgress();
            loadingData = true;
            // Works on a local copy so searchKeyword keeps the typed value that the search button
            // styling and SearchClick test.
            var srcKeyword = searchKeyword;
            var normalizedKeyword = string.Empty;
            // Rows with Stav 0 are excluded on every fetch, with or without a keyword.
            var wherePart = string.Format(" WHERE (Stav <> {0})", 0);
            if (!string.IsNullOrEmpty(srcKeyword))
            {
                // Wraps the keyword in % so LIKE matches anywhere in the name. For example, "abc"
                // becomes "%abc%", "%abc" becomes "%abc%", and "%abc%" stays as it is.
                if (!srcKeyword.StartsWith("%"))
                {
                    srcKeyword = "%" + srcKeyword;
                }
                if (!srcKeyword.EndsWith("%"))
                {
                    srcKeyword = srcKeyword + "%";
                }
                // The keyword reaches SQL only as the @keyword parameter, never in the command
                // text; a null from GetNormalizeStringForFind becomes an empty string.
                normalizedKeyword = BaseApplication.GetNormalizeStringForFind(srcKeyword) ?? string.Empty;
                wherePart += " AND ([AdresaNazev_Lower] LIKE @keyword)";
            }
            // Runs only when pageCount is -1: on first load and after a search is set or cleared.
            // Paging and the reloads after a detail close or bulk send reuse the earlier count.
            if (pageCount == -1)
            {
                int recordCount = 0;
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = $@"SELECT COUNT(*) AS RecordCount FROM Kosik{wherePart}";
                    // Each command has its own parameter collection, so @keyword is added again
                    // for the page query further down.
                    if (!string.IsNullOrEmpty(srcKeyword)) cmd.Parameters.AddWithValue("@keyword", normalizedKeyword);
                    var result = await cmd.ExecuteScalarAsync();
                    if (result != null)
                    {
                        // A null scalar leaves recordCount at 0.
                        recordCount = Convert.ToInt32(result.ToString());
                    }
                }
                // The resulting pageCount is the upper bound for NextPage and the target of
                // GoToEndPage.
                pageCount = GetPageCount(recordCount, BaseApplication.MaxCountInPage);
            }
            kosikList = new List<Shared.KosikList>();
            using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                // Orders newest change first. LIMIT is the page size and OFFSET comes from
                // GetSQLOffset for the 1-based pageIndex, with the same WHERE and @keyword as the
                // count, so both queries see the same rows.
                cmd.CommandText = $@"SELECT ID, Stav, AdresaNazev, CelkemBDPH, CelkemSDPH, LastChangeDateTime, VarSymbol, ZpusobPlatby FROM Kosik{wherePart} ORDER BY LastChangeDateTime COLLATE CZECH DESC LIMIT {BaseApplication.MaxCountInPage} OFFSET {GetSQLOffset(pageIndex, BaseApplication.MaxCountInPage)}";
                if (!string.IsNullOrEmpty(srcKeyword)) cmd.Parameters.AddWithValue("@keyword", normalizedKeyword);
                var reader = await cmd.ExecuteReaderAsync();
                while (reader.Read())
                {
                    var newRecord = new Shared.KosikList();
                    newRecord.ID = reader.GetInt32("ID");
                    newRecord.Stav = reader.GetInt32("Stav");
                    newRecord.AdresaNazev = reader.GetString("AdresaNazev");
                    newRecord.CelkemBDPH = reader.GetDecimal("CelkemBDPH");
                    newRecord.CelkemSDPH = reader.GetDecimal("CelkemSDPH");
                    newRecord.LastChangeDateTime = reader.GetDateTime("LastChangeDateTime");
                    newRecord.VarSymbol = reader.GetString("VarSymbol");
                    newRecord.ZpusobPlatby = reader.GetString("ZpusobPlatby");
                    kosikList.Add(newRecord);
                }
            }
            loadingData = false;
            HideProgress();
            // Every fetch ends with this JS call, including fetches triggered by paging, search
            // and reloads.
            await JsRuntime!.InvokeVoidAsync("OnScrollEvent");
        }
        private async Task PreviousPage()
        {
            // Does nothing while DownloadDataIsProgress is set, and stops at page 1 so pageIndex
            // never drops below it.
            if (!BaseApplication.DownloadDataIsProgress && pageIndex > 1)
            {
                pageIndex--;
                await GetData();
            }
        }

        private async Task NextPage()
        {
            // Stops at pageCount, so when pageCount is 1 or less the next button does nothing.
            if (!BaseApplication.DownloadDataIsProgress && pageIndex < pageCount)
            {
                pageIndex++;
                await GetData();
            }
        }
        private void PageShift()
        {
            if (!BaseApplication.DownloadDataIsProgress)
            {
                // Only opens the overlay; the page changes when PageShift calls back into
                // GoToStartPage or GoToEndPage.
                ShowPageShiftWindow = true;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Closes the PageShift overlay without changing pageIndex or reloading.
        /// </summary>
        private void RefreshCurrentPage()
        {
            if (!BaseApplication.DownloadDataIsProgress)
            {
                ShowPageShiftWindow = false;
            }
        }

        private async Task GoToStartPage()
        {
            if (!BaseApplication.DownloadDataIsProgress)
            {
                ShowPageShiftWindow = false;
                pageIndex = 1;
                await GetData();
            }
        }

        private async Task GoToEndPage()
        {
            if (!BaseApplication.DownloadDataIsProgress)
            {
                ShowPageShiftWindow = false;
                // Jumps to pageCount as computed by the last count query.
                pageIndex = pageCount;
                await GetData();
            }
        }

        /// <summary>
        /// Called by SearchWindow. An empty keyword only closes the window and leaves the list and
        /// paging as they were.
        /// </summary>
        private async Task SearchAction(string Keyword)
        {
            if (string.IsNullOrEmpty(Keyword))
            {
                ShowSearchWindow = false;
                StateHasChanged();
                return;
            }
            searchKeyword = Keyword;
            ShowSearchWindow = false;
            // A new filter changes the row set, so paging restarts at 1 and pageCount -1 forces a
            // recount.
            pageIndex = 1;
            pageCount = -1;
            await GetData();
        }

        /// <summary>
        /// Acts as a toggle. With a filter set, it clears the filter and reloads from page 1 with a
        /// recount; with none, it opens the search window.
        /// </summary>
        private async Task SearchClick()
        {
            if (!BaseApplication.DownloadDataIsProgress)
            {
                if (!string.IsNullOrEmpty(searchKeyword))
                {
                    searchKeyword = string.Empty;
                    pageIndex = 1;
                    pageCount = -1;
                    await GetData();
                }
                else
                {
                    ShowSearchWindow = true;
                    StateHasChanged();
                }
            }
        }

        private void OtherFunctionsAction(string MenuCode)
        {
            // Only code "1" starts an action; the menu window is closed whatever code arrives.
            if (MenuCode == "1")
            {
                SendToMoneyBulk();
            }
            ShowOtherFunctionsWindow = false;
            StateHasChanged();
        }

        /// <summary>
        /// Sends each cart with Stav 3 to Money in turn. Each cart is loaded with
        /// ShoppingCartWorker and handed to ShoppingCartSender. The loop stops at the first failure
        /// or when CancelFlag is set.
        /// </summary>
        private async Task SendToMoneyBulk()
        {
            // If preparing the S3 API connection fails, the page only rerenders and no cart is
            // touched.
            if (!await MakeReadyForS3APIConnect(false))
            {
                StateHasChanged();
                return;
            }
            // Reset before the loop so a cancel left over from an earlier run does not stop this
            // one.
            BaseApplication.CancelFlag = false;
            ShowProgress("Probíhá hromadné odeslání objednávek...");
            // Keeps the device screen on during the run; it is switched off after the loop,
            // whether the loop ended normally or by break.
            DeviceDisplay.Current.KeepScreenOn = true;
            var emptyRecords = true;
            using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = string.Format("SELECT ID FROM Kosik WHERE Stav = {0}", 3);
                var reader = await cmd.ExecuteReaderAsync();
                while (reader.Read())
                {
                    // Set before the cancel check, so a run cancelled on its first row still
                    // counts as non-empty and reloads the list.
                    emptyRecords = false;
                    ShowProgress(string.Format("Probíhá odeslání objednávky ID {0}...", reader.GetInt32("ID")));
                    if (BaseApplication.CancelFlag) break;
                    var shoppingCardWorker = new Shared.ShoppingCartWorker();
                    // On a false result, the worker's ErrorMessage is shown and the remaining rows
                    // are skipped.
                    if (!await shoppingCardWorker.Load(reader.GetInt32("ID"), true))
                    {
                        ShowErrorMessage(shoppingCardWorker.ErrorMessage);
                        break;
                    }
                    var shoppingCardSender = new Shared.ShoppingCartSender(shoppingCardWorker);
                    // A failed send also ends the loop, so rows after it stay with Stav 3 until a
                    // later run.
                    if (!await shoppingCardSender.SendToMoney())
                    {
                        ShowErrorMessage(shoppingCardSender.ErrorMessage);
                        break;
                    }
                }
            }
            HideProgress();
            DeviceDisplay.Current.KeepScreenOn = false;
            StateHasChanged();
            // With no matching rows, a message is shown and the list is not reloaded. Otherwise
            // GetData refreshes the current page, keeping pageIndex and the cached pageCount.
            if (emptyRecords)
            {
                ShowAnyMessage("Aktuálně neexistují žádné záznamy se stavem [neodesláno].");
                return;
            }
            else
            {
                await GetData();
            }
        }

        /// <summary>
        /// Stores the clicked row's ID, which BuildRenderTree passes to ShoppingCartCard as KosikID
        /// once ShowDetailWindow is true.
        /// </summary>
        private void KosikDetailClick(Shared.KosikList CurrentRecord)
        {
            currentKosikID = CurrentRecord.ID;
            ShowDetailWindow = true;
            HideProgress();
        }

        private void GetColorProperties(Shared.KosikList CurrentRecord, out string ColorName)
        {
            // Defaults to mediumseagreen, so any Stav not matched below, including values outside
            // the enum, gets that color.
            ColorName = "mediumseagreen";
            switch ((Shared.ShoppingCartStavType)CurrentRecord.Stav)
            {
                case Shared.ShoppingCartStavType.Odeslano:
                    ColorName = "lightsteelblue";
                    break;
                case Shared.ShoppingCartStavType.Ulozeno:
                    ColorName = "orangered";
                    break;
                case Shared.ShoppingCartStavType.Overeno:
                    ColorName = "mediumseagreen";
                    break;
            }
        }

        /// <summary>
        /// A non-empty Result from the card reloads the current page before the card closes; an
        /// empty one just closes it.
        /// </summary>
        private async Task DetailCloseClick(string Result)
        {
            if (!string.IsNullOrEmpty(Result))
            {
                await GetData();
            }
            ShowDetailWindow = false;
            HideProgress();
        }

        private async Task MainButtonClick(int ButtonNumber)
        {
            // Button 1 opens the functions menu, button 2 returns to /mainpanel, and any other
            // number is ignored.
            switch (ButtonNumber)
            {
                case 1:
                    ShowOtherFunctionsWindow = true;
                    StateHasChanged();
                    break;
                case 2:
                    navManager!.NavigateTo("/mainpanel", false, false);
                    break;
            }
        }
    }
}
