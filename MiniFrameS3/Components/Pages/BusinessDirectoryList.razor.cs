/*
 * Shows a paged, searchable and filterable list of companies kept in the local SQLite table
 * AdresarFirem, and refreshes that table from a GraphQL API through BaseApplication.S3APIWorker.
 * OnInitializedAsync checks module, agenda and access, loads the filter, then runs GetData,
 * UpdateNavBarCaption and CheckAutoUpdate in that order before it sets pageIsReady.
 * BuildRenderTree draws the popups chosen by the Show* flags, the navbars and the rows of the
 * current page, and the click handlers change those flags or the shared paging state (pageIndex,
 * pageCount, searchKeyword) and call GetData again. MakeUpdate downloads companies newest change
 * first in pages of 50 and inserts or updates rows matched by Cislo. On a full update it deletes
 * rows the server no longer returned, then records the update time and reloads page one. When a
 * callback object targets this route, a row click hands the row's ID back to the calling page
 * instead of opening the detail card.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Data.Sqlite;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using MiniFrameS3.Components.Shared;
using MiniFrameS3.Components.Pages.Prehled;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;

namespace MiniFrameS3.Components.Pages;

/// <summary>
/// LoadCallBackProperty compares the callback's ShowObject with this same route text, so the two
/// strings have to change together or pick mode never turns on.
/// </summary>
[Route("/businessdirectorylist")]
public class BusinessDirectoryList : BaseAppPage
{
    /// <summary>
    /// Used only to call the page script function OnScrollEvent, once at the end of
    /// OnInitializedAsync and once after every GetData run.
    /// </summary>
    [Inject]
    private IJSRuntime JsRuntime { get; set; }
    [Inject]
    NavigationManager navManager { get; set; }

    /// <summary>
    /// Holds only the rows of the current page. GetData replaces it with a new list on each run, so
    /// the grid never mixes rows from two pages.
    /// </summary>
    List<AdresarFiremList> adresarFiremList = new List<AdresarFiremList>();
    /// <summary>
    /// One-based index of the shown page. It is reset to 1 each time pageCount is set back to -1,
    /// and PreviousPage and NextPage keep it between 1 and pageCount.
    /// </summary>
    int pageIndex = 1;
    /// <summary>
    /// -1 means the count is stale. GetData then runs COUNT(*) and sets it through GetPageCount.
    /// Any other value is reused as is, so a page change does not count again.
    /// </summary>
    int pageCount = -1;
    /// <summary>
    /// While true, BuildRenderTree draws neither navbar nor grid. GetData sets it at the start of
    /// each run and clears it at the end.
    /// </summary>
    bool loadingData = true;
    /// <summary>
    /// Set by UpdateNavBarCaption from the stored FirstUpdate flag. It swaps the bottom navbar and
    /// grid for FirstUpdateInfo and makes CheckAutoUpdate return at once.
    /// </summary>
    bool showFirstUpdateInfo;

    /// <summary>
    /// The search text as the user typed it. GetData adds the % wildcards to a local copy, so this
    /// value stays unwrapped. While it is non-empty, the search button turns orange and acts as
    /// clear.
    /// </summary>
    string searchKeyword = string.Empty;
    /// <summary>
    /// Built by UpdateNavBarCaption and shown in the top navbar.
    /// </summary>
    string topNavbarCaption = string.Empty;
    /// <summary>
    /// Copied from the stored settings by UpdateNavBarCaption. When no update is recorded it stays
    /// DateTime.MinValue, and MinValue plus any interval is still far in the past, so
    /// CheckAutoUpdate treats the update as due.
    /// </summary>
    DateTime lastDateTimeUpdate = DateTime.MinValue;
    /// <summary>
    /// Loaded in OnInitializedAsync and again after the filter dialog is confirmed. GetData reads
    /// IsDefaultFilter and UseFirmyICO from it, and BuildRenderTree colors the filter button from
    /// IsDefaultFilter.
    /// </summary>
    AdresarFiremFilterWorker filter = new AdresarFiremFilterWorker();
    /// <summary>
    /// Each Show* flag makes BuildRenderTree add one popup. Click handlers set the flags, and the
    /// matching result callbacks clear them.
    /// </summary>
    public bool ShowSearchWindow { get; set; }
    public bool ShowPageShiftWindow { get; set; }
    public bool ShowOtherFunctionsWindow { get; set; }
    public bool ShowAdresarFiremUpdateSettings { get; set; }
    public bool ShowAdresarFiremFilter { get; set; }
    /// <summary>
    /// Set only after SetModule switches to the card module, and cleared only after it switches
    /// back to the list module, so the flag and the current module stay paired.
    /// </summary>
    public bool ShowDetailWindow { get; set; }
    /// <summary>
    /// The company item taken from the API answer or the demo data with SelectToken. It is null
    /// when the answer has no item, which AdresaDetailClick handles by deleting the local row.
    /// </summary>
    JToken companyDetail;
    /// <summary>
    /// Set only by LoadCallBackProperty. In this mode a row click and the back button both return
    /// to the callback's BackObject.
    /// </summary>
    bool selectRecordMode;

    /// <summary>
    /// Sequence numbers are literals tied to each source position. Blazor diffs the tree by these
    /// numbers, so a new element needs a new unique number, and the row loop reuses the same
    /// numbers for every row.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Rendered before the pageIsReady check, so the main buttons are present even while
        // loading or after an early return in OnInitializedAsync. Its button callback arrives at
        // MainButtonClick with 1, 2 or 3.
        builder.OpenComponent<BaseAppRoutines>(0);
        builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
        builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, new Func<int, Task>(MainButtonClick)));
        builder.CloseComponent();
        // Until OnInitializedAsync finishes, only BaseAppRoutines is rendered.
        if (!pageIsReady)
        {
            return;
        }
        // Container for all page content. It is closed at the very end of the method, after the
        // list branch.
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "working-container");
        // The popups come before the list inside the container, and each one is present only while
        // its flag is set.
        if (ShowSearchWindow)
        {
            builder.OpenComponent<SearchWindow>(5);
            builder.AddComponentParameter(6, "Caption", "Zadejte hledané slovo");
            builder.AddComponentParameter(7, "SearchAction", EventCallback.Factory.Create<string>(this, new Func<string, Task>(SearchAction)));
            builder.CloseComponent();
        }
        if (ShowPageShiftWindow)
        {
            builder.OpenComponent<PageShift>(8);
            // PageShift gets the current values at render time. GoToStartPage and GoToEndPage
            // reload through GetData, and RefreshCurrentPage only closes the window.
            builder.AddComponentParameter(9, "CurrentPageIndex", pageIndex);
            builder.AddComponentParameter(10, "CurrentPageCount", pageCount);
            // The factory wraps a parameterless Action as an EventCallback<int>, so the int
            // PageShift passes is dropped. Since it is an EventCallback, the page re-renders after
            // the window closes.
            builder.AddComponentParameter(11, "RefreshCurrentPage", EventCallback.Factory.Create<int>(this, new Action(RefreshCurrentPage)));
            builder.AddComponentParameter(12, "GoToStartPage", EventCallback.Factory.Create<int>(this, new Func<Task>(GoToStartPage)));
            builder.AddComponentParameter(13, "GoToEndPage", EventCallback.Factory.Create<int>(this, new Func<Task>(GoToEndPage)));
            builder.CloseComponent();
        }
        if (ShowOtherFunctionsWindow)
        {
            builder.OpenComponent<PopUpMenu>(14);
            builder.AddComponentParameter(15, "Caption", "Funkce");
            builder.AddComponentParameter(16, "WindowStyle", "height: 125px;");
            // A single menu entry. The trailing 1 is the code OtherFunctionsAction checks to open
            // the update settings dialog.
            builder.AddComponentParameter(17, "MenuRecords", "Nastavení aktualizace;1");
            builder.AddComponentParameter(18, "PopUpMenuAction", EventCallback.Factory.Create<string>(this, new Action<string>(OtherFunctionsAction)));
            builder.CloseComponent();
        }
        if (ShowAdresarFiremUpdateSettings)
        {
            builder.OpenComponent<AdresarFiremUpdateSettings>(19);
            // The dialog returns true to ask for an update right away.
            // AdresarFiremUpdateSettingsAction then runs MakeUpdate.
            builder.AddComponentParameter(20, "ResultAction", EventCallback.Factory.Create<bool>(this, new Func<bool, Task>(AdresarFiremUpdateSettingsAction)));
            builder.CloseComponent();
        }
        if (ShowAdresarFiremFilter)
        {
            builder.OpenComponent<AdresarFiremFilter>(21);
            // The dialog returns true when the filter was changed. AdresarFiremFilterAction then
            // reloads the filter and counts again from page one.
            builder.AddComponentParameter(22, "ResultAction", EventCallback.Factory.Create<bool>(this, new Func<bool, Task>(AdresarFiremFilterAction)));
            builder.CloseComponent();
        }
        if (ShowDetailWindow)
        {
            // Receives the token AdresaDetailClick stored in companyDetail just before it set
            // ShowDetailWindow.
            builder.OpenComponent<BusinessDirectoryCard>(23);
            builder.AddComponentParameter(24, "Company", companyDetail);
            builder.CloseComponent();
        }
        // Because GetData sets loadingData to true, the navbar and list disappear for each reload
        // and come back once the new page is read.
        if (!loadingData)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "top-navbar");
            builder.OpenElement(27, "div");
            builder.AddContent(28, topNavbarCaption);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "<div style=\"height:48px\"></div>");
            // FirstUpdateInfo replaces the bottom navbar and the grid together, so paging, search
            // and filter are unreachable until an update saves FirstUpdate as false.
            if (showFirstUpdateInfo)
            {
                builder.OpenComponent<FirstUpdateInfo>(30);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "bottom-navbar");

                builder.OpenElement(33, "button");
                builder.AddAttribute(34, "id", "bottom-navbar-button-previous");
                // PreviousPage does nothing on page 1 or while a download runs.
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(PreviousPage)));
                builder.AddMarkupContent(36, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/left-arrow.png')\"></span>");
                builder.CloseElement();
                builder.AddMarkupContent(37, "\r\n                    ");

                builder.OpenElement(38, "button");
                builder.AddAttribute(39, "style", "color:gray;");
                // The button text is pageIndex, "/", pageCount, for example "3/12", and a click
                // opens the PageShift window.
                builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(PageShift)));
                builder.AddContent(41, pageIndex);
                builder.AddContent(42, "/");
                builder.AddContent(43, pageCount);
                builder.CloseElement();
                builder.AddMarkupContent(44, "\r\n                    ");

                builder.OpenElement(45, "button");
                builder.AddAttribute(46, "id", "bottom-navbar-button-next");
                // NextPage does nothing on the last page or while a download runs.
                builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(NextPage)));
                builder.AddMarkupContent(48, "<span class=\"bottom-navbar-button-icon\" style=\"background-image: url('/images/right-arrow.png');\"></span>");
                builder.CloseElement();

                // The default look is used when no search is active. An active keyword switches
                // both the text color and the icon.
                string buttonStyle = string.Empty;
                string iconStyle = "background-image: url('/images/searchbtn.png');margin-right: 12px";
                if (!string.IsNullOrEmpty(searchKeyword))
                {
                    buttonStyle = "color: darkorange;";
                    iconStyle = "background-image: url('/images/search-activebtn.png');margin-right: 12px";
                }
                builder.OpenElement(49, "button");
                builder.AddAttribute(50, "id", "bottom-navbar-button-search");
                builder.AddAttribute(51, "style", buttonStyle);
                // SearchClick either clears an active search or opens the search window. See its
                // comment.
                builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(SearchClick)));
                builder.OpenElement(53, "span");
                builder.AddAttribute(54, "class", "bottom-navbar-button-icon");
                builder.AddAttribute(55, "style", iconStyle);
                builder.CloseElement();
                builder.AddMarkupContent(56, "<span id=\"list-button-search-text\">Najít</span>");
                builder.CloseElement();

                // The two style variables are reused for the filter button. The orange look here
                // means the filter differs from its default.
                buttonStyle = string.Empty;
                iconStyle = "background-image: url('/images/filterbtn.png');margin-right: 12px";
                if (!filter.IsDefaultFilter())
                {
                    buttonStyle = "color: darkorange;";
                    iconStyle = "background-image: url('/images/filter-activebtn.png');margin-right: 12px";
                }
                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "id", "bottom-navbar-button-filter");
                builder.AddAttribute(59, "style", buttonStyle);
                // Opens the filter dialog. Its result comes back through AdresarFiremFilterAction.
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(FilterClick)));
                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "bottom-navbar-button-icon");
                builder.AddAttribute(63, "style", iconStyle);
                builder.CloseElement();
                builder.AddMarkupContent(64, "<span id=\"note-list-button-filter-text\">Filtr</span>");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "grid-container");
                builder.AddAttribute(67, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
                // The grid is one column wide, and each record is a nested two-column grid
                // followed by an 8px spacer div.
                int rowIndex = 1;
                if (adresarFiremList != null)
                {
                    foreach (AdresarFiremList record in adresarFiremList)
                    {
                        rowIndex++;
                        // rowIndex alternates 2, 1, 2, ..., so the first row gets
                        // list-grid-record2.
                        if (rowIndex > 2)
                        {
                            rowIndex = 1;
                        }
                        string rowClass = rowIndex == 2 ? "list-grid-record2" : "list-grid-record";
                        builder.OpenElement(68, "div");
                        builder.AddAttribute(69, "class", rowClass);
                        // foreach gives each iteration its own record variable, so each row's
                        // click handler gets its own record.
                        builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(() => AdresaDetailClick(record))));
                        builder.OpenElement(71, "div");
                        builder.AddAttribute(72, "class", "grid-container");
                        builder.AddAttribute(73, "style", "display: grid; grid-gap: 1px; grid-template-columns: 50% 50%; grid-template-rows: auto;");
                        builder.OpenElement(74, "div");
                        // The heading spans both columns. The two captions then fill the next row
                        // and the phone and e-mail values the row after, with the phone on the
                        // left and the e-mail on the right.
                        builder.AddAttribute(75, "style", "grid-column: 1 / span 2;");
                        builder.AddMarkupContent(76, "<span class=\"mark2-gold-image\" style=\"margin-right: 5px; margin-top: -3px;\"></span>");
                        builder.OpenElement(77, "span");
                        builder.AddAttribute(78, "style", "color:gold;");
                        // Nazev, Ulice and Misto hold the delivery address written by MakeUpdate.
                        // Empty parts keep their separators, so a record without a street shows
                        // "name, , place".
                        builder.AddContent(79, record.Nazev);
                        builder.CloseElement();
                        builder.AddContent(80, ", ");
                        builder.AddContent(81, record.Ulice);
                        builder.AddContent(82, ", ");
                        builder.AddContent(83, record.Misto);
                        builder.CloseElement();
                        builder.AddMarkupContent(84, "\r\n\r\n                                    ");
                        builder.AddMarkupContent(85, "<div class=\"list-grid-record-small-caption\">Telefon</div>\r\n                                    ");
                        builder.AddMarkupContent(86, "<div class=\"list-grid-record-small-caption\">E-mail</div>\r\n\r\n                                    ");
                        builder.OpenElement(87, "div");
                        builder.AddContent(88, record.Telefon);
                        builder.CloseElement();
                        builder.AddMarkupContent(89, "\r\n                                    ");
                        builder.OpenElement(90, "div");
                        builder.AddContent(91, record.Email);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(92, "<div style=\"height: 8px;\"></div>");
                    }
                }
                // Closes the grid container. The next element is the bottom spacer, and the
                // closing of working-container comes after the list branch.
                builder.CloseElement();
                builder.AddMarkupContent(93, "<p style=\"height: 48px\"></p>");
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Each early return leaves pageIsReady false, so after a failure only BaseAppRoutines renders,
    /// unless a redirect moves away from the page.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // While pageIsReady is false, rendering stops after BaseAppRoutines. It becomes true only after
        // data, caption and auto update are done.
        pageIsReady = false;
        await base.OnInitializedAsync();
        // A failed module switch ends start-up without a redirect or a message from this method.
        if(!SetModule(AppModuleTypeEnum.BusinessDirectoryList))
        {
            return;
        }
        // Without a selected agenda there is no AgendaConnection data to show, so the page goes to
        // the main panel.
        if (!CheckSelectedAgenda())
        {
            navManager.NavigateTo("/mainpanel", false, false);
            return;
        }
        // This must run before the permission check, because that check's redirect target depends
        // on selectRecordMode.
        LoadCallBackProperty();
        // Both the access right and the license flag have to be set. Either one missing redirects
        // the page.
        if (!BaseApplication.LoginInfo.AR_AdresarFirem || !BaseApplication.LoginInfo.LicAdresarFirem)
        {
            HideProgress();
            // In pick mode the caller gets control back with nothing selected. Otherwise the main
            // panel opens.
            navManager.NavigateTo(selectRecordMode ? BaseApplication.CurrentCallBackObject.BackObject : "/mainpanel", false, false);
            return;
        }
        // Demo data is loaded before the list, detail and update code, all of which read
        // demoDataDict.
        if (BaseApplication.DEMOVersion)
        {
            await FillDemoDataDict("DEMO_BusinessDirectoryList.txt");
        }
        // If the filter fails to load, the error is shown and no data is read. StateHasChanged
        // makes the message render at once.
        if (!(await filter.Load()))
        {
            HideProgress();
            ShowErrorMessage(filter.ErrorMessage);
            StateHasChanged();
            return;
        }
        // GetData reads the first page, and UpdateNavBarCaption sets lastDateTimeUpdate and
        // showFirstUpdateInfo, which CheckAutoUpdate reads. Swapping the last two calls would test
        // stale values.
        await GetData();
        await UpdateNavBarCaption();
        // CheckAutoUpdate may run a whole MakeUpdate before the page is marked ready, and that
        // update reloads the list itself.
        await CheckAutoUpdate();
        pageIsReady = true;
        await JsRuntime.InvokeVoidAsync("OnScrollEvent", []);
    }

    /// <summary>
    /// Builds a WHERE clause from the filter and keyword, counts rows only when pageCount is -1,
    /// then reads one page of MaxCountInPage rows sorted by name into adresarFiremList. Callers set
    /// pageIndex, and pageCount when needed, before they call it.
    /// </summary>
    async Task GetData()
    {
        ShowProgress();
        loadingData = true;
        // A local copy, so the added % signs never reach the searchKeyword field. The field stays
        // as typed for the next search and for the search button state.
        string SearchKeyword = searchKeyword;
        string wherePart = string.Empty;
        // The ICO condition applies only while the filter differs from its default.
        if (!filter.IsDefaultFilter() && filter.UseFirmyICO)
        {
            // The leading space is needed because wherePart is appended straight after the table
            // name in "FROM AdresarFirem{0}".
            wherePart = " WHERE ([ICO] <> '')";
        }
        if (!string.IsNullOrEmpty(SearchKeyword))
        {
            // The keyword is wrapped in % for a contains match, so "nov" becomes "%nov%". A % the
            // user typed at either end is not doubled.
            if (SearchKeyword.StartsWith("%") == false)
            {
                SearchKeyword = "%" + SearchKeyword;
            }
            if (SearchKeyword.EndsWith("%") == false)
            {
                SearchKeyword = SearchKeyword + "%";
            }
            // All ten columns are compared with the one @SearchKeyword parameter and joined with
            // OR, so a match in any of them keeps the row.
            string searchWherePart = "([Nazev_Lower] LIKE @SearchKeyword) OR ([Ulice_Lower] LIKE @SearchKeyword) OR ([Misto_Lower] LIKE @SearchKeyword) OR ([Stat_Lower] LIKE @SearchKeyword) OR ([ObchNazev_Lower] LIKE @SearchKeyword) OR ([ObchUlice_Lower] LIKE @SearchKeyword) OR ([ObchMisto_Lower] LIKE @SearchKeyword) OR ([ObchStat_Lower] LIKE @SearchKeyword) OR ([Email_Lower] LIKE @SearchKeyword) OR ([ICO_Lower] LIKE @SearchKeyword)";
            if (!string.IsNullOrEmpty(wherePart))
            {
                // With both parts active the clause reads " WHERE ([ICO] <> '') AND (...)". The
                // search part keeps its own parentheses, so its ORs do not escape the AND.
                wherePart = string.Format("{0} AND ({1})", wherePart, searchWherePart);
            }
            else
            {
                wherePart = string.Format(" WHERE {0}", searchWherePart);
            }
        }
        int recordCount;
        using (SqliteCommand Command1 = BaseApplication.AgendaConnection.CreateCommand())
        {
            // The parameter is added once to the shared command and serves both the count query
            // and the page query. The keyword is never written into the SQL text.
            if (!string.IsNullOrEmpty(SearchKeyword))
            {
                // The keyword is normalized the same way as the *_Lower columns, so the match is
                // made on normalized text.
                Command1.Parameters.AddWithValue("@SearchKeyword", BaseApplication.GetNormalizeStringForFind(SearchKeyword));
            }
            // A value of -1 marks the count as stale, and only then does COUNT(*) run and
            // pageCount get recomputed. Every change of search, filter or table data sets it back
            // to -1 together with pageIndex 1.
            if (pageCount == -1)
            {
                recordCount = 0;
                // Only wherePart is formatted into the SQL text. It is built from fixed strings,
                // and the keyword is still bound as @SearchKeyword.
                Command1.CommandText = string.Format("SELECT COUNT(*) AS RecordCount FROM AdresarFirem{0}", wherePart);
                object ScalarValue = await Command1.ExecuteScalarAsync();
                if (ScalarValue != null)
                {
                    // Goes through ToString before Convert.ToInt32, and ExecuteScalarAsync returns
                    // null only when no row comes back.
                    recordCount = Convert.ToInt32(ScalarValue.ToString());
                }
                // Page count for the current WHERE. It stays valid until a search, filter or
                // update sets it back to -1.
                pageCount = GetPageCount(recordCount, BaseApplication.MaxCountInPage);
            }
            // A fresh list, so rows from the previous page are dropped even if the read below
            // returns none.
            adresarFiremList = new List<AdresarFiremList>();
            // COLLATE CZECH needs a collation of that name registered on AgendaConnection, and
            // SQLite rejects the query otherwise.
            Command1.CommandText = string.Format("SELECT * FROM AdresarFirem{0} ORDER BY Nazev COLLATE CZECH ASC LIMIT {1} OFFSET {2}", wherePart, BaseApplication.MaxCountInPage, GetSQLOffset(pageIndex, BaseApplication.MaxCountInPage));
            // Columns are read by name through the System.Data reader extensions, so their
            // position in SELECT * does not matter, but each name read below must exist in the
            // table.
            SqliteDataReader dr1 = await Command1.ExecuteReaderAsync();
            while (dr1.Read())
            {
                AdresarFiremList data = new AdresarFiremList();
                data.ID = dr1.GetInt32("ID");
                data.Cislo = dr1.GetInt32("Cislo");
                data.GUID = dr1.GetString("GUID");
                data.Nazev = dr1.GetString("Nazev");
                data.Ulice = dr1.GetString("Ulice");
                data.Misto = dr1.GetString("Misto");
                data.Stat = dr1.GetString("Stat");
                data.Telefon = dr1.GetString("Telefon");
                data.Email = dr1.GetString("Email");
                data.ICO = dr1.GetString("ICO");
                data.Ceny = dr1.GetString("Ceny");
                // Sleva and FlagSleva hold the discount and isDiscount values that MakeUpdate
                // stores.
                data.Sleva = dr1.GetDecimal("Sleva");
                data.FlagSleva = dr1.GetBoolean("FlagSleva");
                adresarFiremList.Add(data);
            }
        }
        // Clearing loadingData lets the next render show the navbar and grid again. OnScrollEvent
        // is then called so the script sees the new rows.
        loadingData = false;
        HideProgress();
        await JsRuntime.InvokeVoidAsync("OnScrollEvent", []);
    }

    /// <summary>
    /// Runs at start-up and again at the end of each update, so the caption shows the time the
    /// update just saved.
    /// </summary>
    async Task UpdateNavBarCaption()
    {
        topNavbarCaption = "Adresář firem";
        showFirstUpdateInfo = false;
        // The caption gets the last update time only if one is recorded. FirstUpdate replaces the
        // navbar and list with FirstUpdateInfo.
        AdresarFiremUpdateSettingsWorker worker = new AdresarFiremUpdateSettingsWorker();
        await worker.Load();
        if (worker.LastDateTimeUpdate != DateTime.MinValue)
        {
            // For example, after a recorded update the caption reads "Adresář firem (" followed by
            // the text GetUpdateDateTimeText returns and ")".
            topNavbarCaption += string.Format(" ({0})", GetUpdateDateTimeText(worker.LastDateTimeUpdate));
        }
        // Copied even when it is DateTime.MinValue. CheckAutoUpdate then treats the update as due.
        lastDateTimeUpdate = worker.LastDateTimeUpdate;
        if(worker.FirstUpdate)
        {
            showFirstUpdateInfo = true;
        }
    }

    /// <summary>
    /// Runs MakeUpdate only when every guard passes: no first-update screen, interval not -1,
    /// internet available, and not on mobile data with the setting that skips it.
    /// </summary>
    async Task CheckAutoUpdate()
    {
        // No automatic update runs while the first-update info is shown, so the first update is
        // left to the user.
        if(showFirstUpdateInfo)
        {
            return;
        }
        // An interval of -1 turns automatic updates off.
        if (BaseApplication.AutoUpdateInterval == -1)
        {
            return;
        }
        // Without internet no update starts, and no message is shown.
        if (!BaseApplication.InternetIsAvailable)
        {
            return;
        }
        // Mobile data blocks the automatic update only when the application setting asks for that.
        // Updates the user starts are not checked here.
        if(BaseApplication.IgnoreAutoUpdateOnMobileData && BaseApplication.IsMobileData)
        {
            return;
        }
        // Example: with an interval of 24 and the last update yesterday at 08:00, an update runs
        // on the first open after 08:00 today.
        if (DateTime.Now > lastDateTimeUpdate.AddHours(BaseApplication.AutoUpdateInterval))
        {
            await MakeUpdate();
        }
    }
    #region {Navigate functions}

    /// <summary>
    /// Going back recomputes nothing. GetData reuses pageCount because it is not -1.
    /// </summary>
    async Task PreviousPage()
    {
        // Page navigation is ignored while a download runs.
        if (BaseApplication.DownloadDataIsProgress)
        {
            return;
        }
        if (pageIndex > 1)
        {
            pageIndex--;
            await GetData();
        }
    }

    async Task NextPage()
    {
        if (BaseApplication.DownloadDataIsProgress)
        {
            return;
        }
        // The upper bound is the stored pageCount, which is known before the first render.
        if (pageIndex < pageCount)
        {
            pageIndex++;
            await GetData();
        }
    }

    /// <summary>
    /// Only opens the PageShift window. Paging happens in its callbacks.
    /// </summary>
    void PageShift()
    {
        if (BaseApplication.DownloadDataIsProgress)
        {
            return;
        }
        ShowPageShiftWindow = true;
        StateHasChanged();
    }

    /// <summary>
    /// Called by the PageShift window. It leaves pageIndex unchanged and does not reload.
    /// </summary>
    void RefreshCurrentPage()
    {
        if (BaseApplication.DownloadDataIsProgress)
        {
            return;
        }
        ShowPageShiftWindow = false;
    }

    /// <summary>
    /// Jumps to page 1 and keeps the stored count.
    /// </summary>
    async Task GoToStartPage()
    {
        if (BaseApplication.DownloadDataIsProgress)
        {
            return;
        }
        ShowPageShiftWindow = false;
        pageIndex = 1;
        await GetData();
    }

    /// <summary>
    /// Uses the stored pageCount, so no count query runs. GetData then reads the last page.
    /// </summary>
    async Task GoToEndPage()
    {
        if (BaseApplication.DownloadDataIsProgress)
        {
            return;
        }
        ShowPageShiftWindow = false;
        pageIndex = pageCount;
        await GetData();
    }
    #endregion

    #region {Simple window events}
    /// <summary>
    /// An empty keyword only closes the window and keeps the current search.
    /// </summary>
    async Task SearchAction(string Keyword)
    {
        if (String.IsNullOrEmpty(Keyword))
        {
            ShowSearchWindow = false;
            StateHasChanged();
            return;
        }
        // A new keyword changes the WHERE clause, so pageCount is set to -1 to count again and the
        // list restarts at page 1.
        searchKeyword = Keyword;
        ShowSearchWindow = false;
        pageIndex = 1;
        pageCount = -1;
        await GetData();
    }

    /// <summary>
    /// Only opens the dialog. The filter is reloaded and applied in AdresarFiremFilterAction once
    /// the dialog reports a change.
    /// </summary>
    void FilterClick()
    {
        ShowAdresarFiremFilter = true;
        StateHasChanged();
    }
    
    async Task SearchClick()
    {
        if (BaseApplication.DownloadDataIsProgress)
        {
            return;
        }
        // The button toggles. With an active search it clears the search, otherwise it opens the
        // search window.
        if (!String.IsNullOrEmpty(searchKeyword))
        {
            // Clearing the keyword widens the WHERE clause again, so the count is redone from page
            // one.
            searchKeyword = String.Empty;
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

    /// <summary>
    /// Only code "1" opens a dialog. Any other code just closes the menu.
    /// </summary>
    void OtherFunctionsAction(string MenuCode)
    {
        if(MenuCode == "1")
        {
            ShowAdresarFiremUpdateSettings = true;
        }
        ShowOtherFunctionsWindow = false;
        StateHasChanged();
    }

    /// <summary>
    /// The dialog closes and renders first, then a true result starts a full MakeUpdate. A false
    /// result only closes it.
    /// </summary>
    async Task AdresarFiremUpdateSettingsAction(bool Result)
    {
        ShowAdresarFiremUpdateSettings = false;
        StateHasChanged();
        if (Result)
        {
            await MakeUpdate();
        }
    }

    async Task AdresarFiremFilterAction(bool Result)
    {
        ShowAdresarFiremFilter = false;
        StateHasChanged();
        if (Result)
        {
            // The filter is reloaded from storage, then the list is recounted from page one.
            await filter.Load();
            // Counting again is needed because the ICO condition in GetData depends on the
            // reloaded filter.
            pageIndex = 1;
            pageCount = -1;
            await GetData();
        }
    }

    #endregion

    #region {Detail events}
    /// <summary>
    /// Called from each row's click handler with that row's record. It either hands the row back to
    /// the calling page or loads the full company into companyDetail and opens
    /// BusinessDirectoryCard. A missing company deletes the local row.
    /// </summary>
    async Task AdresaDetailClick(AdresarFiremList CurrentRecord)
    {
        if(selectRecordMode)
        {
            // In pick mode the local ID, not Cislo, is written into the callback data and control
            // returns to the calling page. No server call is made.
            SimpleSettings settings = new SimpleSettings(BaseApplication.CurrentCallBackObject.Data, false);
            settings.WriteInteger("businessdirectorylist", "SelectedFirmaID", CurrentRecord.ID, false);
            settings.Save();
            // The updated settings text replaces the callback data before navigating, so the
            // calling page can read SelectedFirmaID.
            BaseApplication.CurrentCallBackObject.Data = settings.OutputString;
            navManager.NavigateTo(BaseApplication.CurrentCallBackObject.BackObject, false, false);
            return;
        }
        ShowProgress();
        // If the connection cannot be prepared, progress is hidden and the method ends without
        // opening anything.
        bool makeConnect = await MakeReadyForS3APIConnect(false);
        if (!makeConnect)
        {
            HideProgress();
            return;
        }
        if (BaseApplication.DEMOVersion)
        {
            // Demo details come from demoDataDict, keyed by Cislo and filled in
            // OnInitializedAsync.
            JObject obj2 = JObject.Parse(demoDataDict[CurrentRecord.Cislo]);
            companyDetail = obj2.SelectToken("data.companies.items[0]");
            // Waits one second before going on with the demo detail.
            await Task.Delay(1000);
        }
        else
        {
            // Cislo is an int, so it goes into the query unquoted.
            string queryText = "{ companies(where: { id: { eq: #cislo# } }) { items { businessAddress { name street municipality municipalityPostalCode { postalCode } countryName }  deliveryAddress { name street municipality municipalityPostalCode { postalCode } countryName } id email www identificationNumber vatIdentificationNumber phoneNumber mobileNumber code message bankAccounts { accountNumber bank { code } } note  contactPersons { titleBefore titleAfter name surname phoneNumber mobileNumber email position  }  addressKeys { shortCut  }  branches { address { name street municipality } phoneNumber mobileNumber email }   } } }".Replace("#cislo#", CurrentRecord.Cislo.ToString());
            // A null or empty answer counts as failure, and the error text comes from
            // S3APIWorker.ErrorMessage.
            string resultData = await BaseApplication.S3APIWorker.CallAPI(queryText, BaseApplication.LoginInfo.LastAgendaID);
            if (string.IsNullOrEmpty(resultData))
            {
                HideProgress();
                ShowErrorMessage(string.Format("Při načítání adresy došlo k chybě. {0}", BaseApplication.S3APIWorker.ErrorMessage));
                StateHasChanged();
                return;
            }
            try
            {
                JObject obj2 = JObject.Parse(resultData);
                // SelectToken returns null when the items array is empty or missing. The null
                // check below relies on that.
                companyDetail = obj2.SelectToken("data.companies.items[0]");
            }
            catch (Exception x)
            {
                HideProgress();
                ShowErrorMessage(string.Format("Při parsování dat došlo k chybě. {0}", x.Message));
                StateHasChanged();
                return;
            }
        }
        // No item for this id means the company was deleted on the server, so the local row is
        // removed and the list reloaded. A failed delete is ignored so the message is still shown.
        if (companyDetail == null)
        {
            try
            {
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // Deletes by Cislo, the server id, because the server answer says that id no
                    // longer exists.
                    cmd.CommandText = "DELETE FROM AdresarFirem WHERE Cislo = @Cislo";
                    cmd.Parameters.AddWithValue("@Cislo", CurrentRecord.Cislo);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception)
            {
            }
            // The list is reloaded with the stored pageCount, which is not set back to -1, so the
            // page count stays the one from before the delete.
            await GetData();
            HideProgress();
            ShowErrorMessage("Tato adresa již byla v Money smazána.");
            return;
        }
        HideProgress();
        // The module switches to the card before the detail window opens, and
        // AdresaDetailCloseClick switches it back.
        if (!SetModule(AppModuleTypeEnum.EditBusinessDirectoryCard))
        {
            return;
        }
        ShowDetailWindow = true;
        // The card is opened by the render that follows this handler.
        HideProgress();
    }

    /// <summary>
    /// Reached from MainButtonClick button 3 while the card is open. If the module switch back
    /// fails, the card stays shown.
    /// </summary>
    void AdresaDetailCloseClick()
    {
        if (!SetModule(AppModuleTypeEnum.BusinessDirectoryList))
        {
            return;
        }
        ShowDetailWindow = false;
        HideProgress();
    }
    #endregion

    /// <summary>
    /// Returns false only when the connection, the settings load or the clearing of UpdateFlag
    /// fails. After a download error or a cancel it still returns true and reports by message. Both
    /// callers ignore the result.
    /// </summary>
    async Task<bool> MakeUpdate()
    {
        bool Result = false;
        bool makeConnect = await MakeReadyForS3APIConnect(true);
        if (!makeConnect)
        {
            HideProgress();
            return Result;
        }
        // The demo update reads demoDataDict and makes no API calls. Its own method resets paging
        // and reloads the list.
        if (BaseApplication.DEMOVersion)
        {
            await MakeUpdateDEMOVersion();
            Result = true;
            return Result;
        }
        ShowProgress("probíhá aktualizace dat, prosím čekejte...");
        // The flag is cleared here. Setting it while the loop runs stops the update at the start
        // of the next page.
        BaseApplication.CancelFlag = false;
        // Renders the progress text before the first API call.
        StateHasChanged();

        // Read here for LastDateTimeUpdate, which chooses full or incremental update and sets the
        // date cutoff below.
        AdresarFiremUpdateSettingsWorker settings = new AdresarFiremUpdateSettingsWorker();
        if (!(await settings.Load()))
        {
            ShowErrorMessage(settings.ErrorMessage);
            HideProgress();
            return Result;
        }
        // A full update runs only while no update has completed. LastDateTimeUpdate is saved only
        // after an update without error or cancel, so an interrupted full update is done in full
        // again next time.
        bool fullUpdate = (settings.LastDateTimeUpdate == DateTime.MinValue);
        // A full update works as mark and sweep. Every row is cleared here, and each company
        // written below sets UpdateFlag back to true. Rows still false at the end are deleted,
        // because the server no longer returned them.
        if (fullUpdate)
        {
            try
            {
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "UPDATE AdresarFirem SET UpdateFlag = @UpdateFlag";
                    cmd.Parameters.AddWithValue("@UpdateFlag", false);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(string.Format("Při aktualizaci došlo k chybě. {0}", ex.Message));
                HideProgress();
                return Result;
            }
        }
        string resultData = string.Empty;
        bool isError = false;
        string errorMessage = string.Empty;
        // #take# and #skip# are replaced for each page. The newest-change-first order is what
        // makes the date cutoff inside the loop correct, so the order has to stay descending.
        string graphQLQueryTemplate = "{ companies( take: #take# skip: #skip# where: { addressGroup: { id: { neq: -1 } } } order: { lastChangeDate: DESC, lastChangeTime: DESC } ) { items { lastChangeDate lastChangeTime id guid type businessAddress { name street municipality countryName }   deliveryAddress { name street municipality countryName }  phoneNumber email identificationNumber vatIdentificationNumber priceLevels { shortCut } discount isDiscount   } }}";
        int totalCount = 0;
        if (fullUpdate)
        {
            // The total only feeds the progress text. A failure here still ends the update before
            // any page is fetched.
            resultData = await BaseApplication.S3APIWorker.CallAPI("{ companies(where: { addressGroup: { id: { neq: -1 } } }) { totalCount }}", BaseApplication.LoginInfo.LastAgendaID);
            if (string.IsNullOrEmpty(resultData))
            {
                isError = true;
                errorMessage = string.Format("Při aktualizaci došlo k chybě (Empty result data TotalCount query). {0}", BaseApplication.S3APIWorker.ErrorMessage);
            }
            else
            {
                try
                {
                    JObject obj = JObject.Parse(resultData);
                    // totalCount is read from data.companies and is used only in the progress
                    // text.
                    totalCount = BaseApplication.GetJTokenIntegerValue(obj.SelectToken("data.companies"), "totalCount");
                }
                catch (Exception ex)
                {
                    isError = true;
                    errorMessage = string.Format("Při parsování dat došlo k chybě. {0}", ex.Message);
                }
            }
        }
        // Each request asks for 50 companies.
        int currentTake = 50;
        // currentSkip is the offset of the next page. s3QueryCount counts pages received,
        // downloadCount counts items seen, and addedOrUpdatedCount counts rows written.
        // makeBreakUpdate records that the date cutoff was reached.
        int currentSkip = 0;
        int s3QueryCount = 0;
        int downloadCount = 0;
        int addedOrUpdatedCount = 0;
        bool makeBreakUpdate = false;
        if(!isError)
        {
            // The loop ends on cancel, on the daily query limit, on a page that failed three
            // times, on a parse error, on an empty page, or at the date cutoff.
            while (true)
            {
                // Cancel is checked only between pages, so a page that has started is always
                // written in full.
                if (BaseApplication.CancelFlag)
                {
                    break;
                }
                // The screen is kept on for every page and switched off only after the list
                // reloads.
                DeviceDisplay.Current.KeepScreenOn = true;
                // This is checked before each page request. Example: with a limit of 100 and 97
                // already used today, this run can fetch three pages (s3QueryCount 0, 1 and 2) and
                // stops before the fourth.
                if (BaseApplication.LoginInfo.MaxS3QueryCurrentCount + s3QueryCount >= BaseApplication.LoginInfo.MaxS3QueryLimitCount)
                {
                    isError = true;
                    errorMessage = "Byl dosažen maximální denní počet dotazů na službu S3API. Další volání služby S3API bude možné provést až zítra.";
                    break;
                }
                // For example, the third page is requested with take 50 and skip 100.
                string graphQLQuery = graphQLQueryTemplate.Replace("#take#", currentTake.ToString()).Replace("#skip#", currentSkip.ToString());
                int errorCount = 0;
                // Each page gets up to three attempts (errorCount 0, 1 and 2). Only an empty
                // result is retried, and the third empty result ends the update with an error.
                while (errorCount <= 2)
                {
                    // Only an empty answer is retried. A non-empty answer goes on to parsing,
                    // where any parse error ends the update without a retry.
                    resultData = await BaseApplication.S3APIWorker.CallAPI(graphQLQuery, BaseApplication.LoginInfo.LastAgendaID);
                    if (!string.IsNullOrEmpty(resultData))
                    {
                        break;
                    }
                    if (errorCount == 2)
                    {
                        isError = true;
                        errorMessage = string.Format("Při aktualizaci došlo k chybě (Empty result data Main query). {0}", BaseApplication.S3APIWorker.ErrorMessage);
                        break;
                    }
                    errorCount++;
                }
                if (isError)
                {
                    break;
                }
                // Skip advances by 50 for each page received (0, 50, 100, ...), and s3QueryCount
                // counts those pages.
                currentSkip += currentTake;
                // The count rises only after a non-empty answer, so pages that failed all three
                // attempts are not reported through SendMaxS3QueryCount.
                s3QueryCount++;
                IEnumerable<JToken> polozky = null;
                try
                {
                    JObject obj = JObject.Parse(resultData);
                    // If the answer has no data.companies.items, SelectTokens returns no tokens,
                    // and the check below treats that as the end of the data.
                    polozky = obj.SelectTokens("data.companies.items[*]");
                }
                catch (Exception ex)
                {
                    isError = true;
                    errorMessage = string.Format("Při parsování dat došlo k chybě. {0}", ex.Message);
                    break;
                }
                // An empty page means the server has no more companies past this skip.
                if (polozky.Count() == 0)
                {
                    break;
                }
                foreach (JToken item in polozky)
                {
                    // Counted before the cutoff and the type check, so the item that stops the run
                    // and skipped types are included in the progress count.
                    downloadCount++;
                    // Items arrive newest change first, so the first item changed more than 20
                    // minutes before the last update ends the run, because everything after it is
                    // older still. The 20-minute margin reads recent changes again. Example: with
                    // the last update at 10:00, an item changed at 09:45 gives 10:05 and is
                    // stored, while one changed at 09:30 gives 09:50 and stops the run. On a full
                    // update LastDateTimeUpdate is DateTime.MinValue, so this check never stops
                    // it.
                    if (BaseApplication.GetJTokenDateTimeValueFromSeparateDateAndTime(item, "lastChangeDate", "lastChangeTime").AddMinutes(20) < settings.LastDateTimeUpdate)
                    {
                        makeBreakUpdate = true;
                        break;
                    }
                    // Other types are not stored, but they still count in downloadCount and still
                    // take part in the date cutoff above.
                    if (BaseApplication.GetJTokenStringValue(item, "type") != "STANDARD")
                    {
                        continue;
                    }
                    // The server id is stored as Cislo, and rows are matched on it.
                    int cislo = BaseApplication.GetJTokenIntegerValue(item, "id");
                    // Rows are matched by Cislo, the server id. An id of 0 means there is no local
                    // row yet, so an INSERT follows. Otherwise the row is updated by its local ID.
                    int id = 0;
                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {
                        cmd.CommandText = "SELECT ID FROM AdresarFirem WHERE Cislo = @Cislo";
                        cmd.Parameters.AddWithValue("@Cislo", cislo);
                        // ExecuteScalarAsync returns null when no row has this Cislo, which leaves
                        // id at 0.
                        object ScalarValue = await cmd.ExecuteScalarAsync();
                        if (ScalarValue != null)
                        {
                            id = Convert.ToInt32(ScalarValue.ToString());
                        }
                    }
                    bool isNewRecord = (id == 0);
                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {
                        if (isNewRecord)
                        {
                            cmd.CommandText = "INSERT INTO AdresarFirem (Cislo, GUID, Nazev, Ulice, Misto, Stat, Nazev_Lower, Ulice_Lower, Misto_Lower, Stat_Lower, ObchNazev, ObchUlice, ObchMisto, ObchStat, ObchNazev_Lower, ObchUlice_Lower, ObchMisto_Lower, ObchStat_Lower, Telefon, Email, Email_Lower, ICO, ICO_Lower, DIC, DIC_Lower, Ceny, Sleva, FlagSleva, UpdateFlag) VALUES (@Cislo, @GUID, @Nazev, @Ulice, @Misto, @Stat, @Nazev_Lower, @Ulice_Lower, @Misto_Lower, @Stat_Lower, @ObchNazev, @ObchUlice, @ObchMisto, @ObchStat, @ObchNazev_Lower, @ObchUlice_Lower, @ObchMisto_Lower, @ObchStat_Lower, @Telefon, @Email, @Email_Lower, @ICO, @ICO_Lower, @DIC, @DIC_Lower, @Ceny, @Sleva, @FlagSleva, @UpdateFlag)";
                        }
                        else
                        {
                            cmd.CommandText = "UPDATE AdresarFirem SET Cislo = @Cislo, GUID = @GUID, Nazev = @Nazev, Ulice = @Ulice, Misto = @Misto, Stat = @Stat, Nazev_Lower = @Nazev_Lower, Ulice_Lower = @Ulice_Lower, Misto_Lower = @Misto_Lower, Stat_Lower = @Stat_Lower, ObchNazev = @ObchNazev, ObchUlice = @ObchUlice, ObchMisto = @ObchMisto, ObchStat = @ObchStat, ObchNazev_Lower = @ObchNazev_Lower, ObchUlice_Lower = @ObchUlice_Lower, ObchMisto_Lower = @ObchMisto_Lower, ObchStat_Lower = @ObchStat_Lower, Telefon = @Telefon, Email = @Email, Email_Lower = @Email_Lower, ICO = @ICO, ICO_Lower = @ICO_Lower, DIC = @DIC, DIC_Lower = @DIC_Lower, Ceny = @Ceny, Sleva = @Sleva, FlagSleva = @FlagSleva, UpdateFlag = @UpdateFlag WHERE ID = @ID";
                        }
                        // Price level shortcuts are joined with ';', so levels A and B give "A;B".
                        // With no levels the value is an empty string.
                        string priceLevels = string.Empty;
                        IEnumerable<JToken> pricePolozky = item.SelectTokens("priceLevels[*]");
                        foreach (JToken pricePolozka in pricePolozky)
                        {
                            if (!string.IsNullOrEmpty(priceLevels))
                            {
                                priceLevels += ";";
                            }
                            priceLevels += BaseApplication.GetJTokenStringValue(pricePolozka, "shortCut");
                        }
                        // Cislo is written on update as well, with the same value that was used to
                        // find the row.
                        cmd.Parameters.AddWithValue("@Cislo", cislo);
                        cmd.Parameters.AddWithValue("@GUID", BaseApplication.GetJTokenStringValue(item, "guid"));
                        // Nazev, Ulice, Misto and Stat come from the delivery address, and the
                        // Obch* columns come from the business address.
                        cmd.Parameters.AddWithValue("@Nazev", BaseApplication.GetJTokenStringValue(item, "deliveryAddress.name"));
                        cmd.Parameters.AddWithValue("@Ulice", BaseApplication.GetJTokenStringValue(item, "deliveryAddress.street"));
                        cmd.Parameters.AddWithValue("@Misto", BaseApplication.GetJTokenStringValue(item, "deliveryAddress.municipality"));
                        cmd.Parameters.AddWithValue("@Stat", BaseApplication.GetJTokenStringValue(item, "deliveryAddress.countryName"));
                        // Each *_Lower column holds GetNormalizeStringForFind of the same value.
                        // GetData runs the search keyword through the same function, so the two
                        // must stay in step or search stops matching.
                        cmd.Parameters.AddWithValue("@Nazev_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.name")));
                        cmd.Parameters.AddWithValue("@Ulice_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.street")));
                        cmd.Parameters.AddWithValue("@Misto_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.municipality")));
                        cmd.Parameters.AddWithValue("@Stat_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.countryName")));
                        cmd.Parameters.AddWithValue("@ObchNazev", BaseApplication.GetJTokenStringValue(item, "businessAddress.name"));
                        cmd.Parameters.AddWithValue("@ObchUlice", BaseApplication.GetJTokenStringValue(item, "businessAddress.street"));
                        cmd.Parameters.AddWithValue("@ObchMisto", BaseApplication.GetJTokenStringValue(item, "businessAddress.municipality"));
                        cmd.Parameters.AddWithValue("@ObchStat", BaseApplication.GetJTokenStringValue(item, "businessAddress.countryName"));
                        cmd.Parameters.AddWithValue("@ObchNazev_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "businessAddress.name")));
                        cmd.Parameters.AddWithValue("@ObchUlice_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "businessAddress.street")));
                        cmd.Parameters.AddWithValue("@ObchMisto_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "businessAddress.municipality")));
                        cmd.Parameters.AddWithValue("@ObchStat_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "businessAddress.countryName")));
                        cmd.Parameters.AddWithValue("@Telefon", BaseApplication.GetJTokenStringValue(item, "phoneNumber"));
                        cmd.Parameters.AddWithValue("@Email", BaseApplication.GetJTokenStringValue(item, "email"));
                        cmd.Parameters.AddWithValue("@Email_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "email")));
                        cmd.Parameters.AddWithValue("@ICO", BaseApplication.GetJTokenStringValue(item, "identificationNumber"));
                        cmd.Parameters.AddWithValue("@ICO_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "identificationNumber")));
                        cmd.Parameters.AddWithValue("@DIC", BaseApplication.GetJTokenStringValue(item, "vatIdentificationNumber"));
                        cmd.Parameters.AddWithValue("@DIC_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "vatIdentificationNumber")));
                        cmd.Parameters.AddWithValue("@Ceny", priceLevels);
                        // Stored into Sleva and FlagSleva, which GetData reads back as decimal and
                        // boolean.
                        cmd.Parameters.AddWithValue("@Sleva", BaseApplication.GetJTokenDecimalValue(item, "discount"));
                        cmd.Parameters.AddWithValue("@FlagSleva", BaseApplication.GetJTokenBooleanValue(item, "isDiscount"));
                        // This marks the row as seen for the full-update sweep below.
                        cmd.Parameters.AddWithValue("@UpdateFlag", true);
                        if (!isNewRecord)
                        {
                            // @ID is bound only for the UPDATE, which finds the row by it. The
                            // INSERT leaves ID out of its column list.
                            cmd.Parameters.AddWithValue("@ID", id);
                        }
                        // Each company is written as its own statement, so rows written before an
                        // error stay in the table.
                        await cmd.ExecuteNonQueryAsync();
                    }
                    addedOrUpdatedCount++;
                }
                // The cutoff ends the outer loop as well, without another progress update.
                if (makeBreakUpdate)
                {
                    break;
                }
                // Example: a full update shows "načteno 150/1234". The total appears only on a
                // full update, where it was queried.
                ShowProgress(string.Format("probíhá aktualizace dat... načteno {0}{1} záznamů", downloadCount, (fullUpdate ? ("/" + totalCount.ToString()) : string.Empty)));
            }
        }
        // Reports the pages used even after an error or a cancel, so the daily query count
        // includes them.
        if(s3QueryCount > 0)
        {
            await SendMaxS3QueryCount(s3QueryCount);
        }
        // The sweep and the new timestamp happen only after a run without error or cancel.
        // Otherwise the next run starts from the old state, which for a full update means another
        // full update.
        if (!isError && !BaseApplication.CancelFlag)
        {
            if (fullUpdate)
            {
                try
                {
                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {
                        // Only rows that no page of this full run touched still have UpdateFlag
                        // false.
                        cmd.CommandText = "DELETE FROM AdresarFirem WHERE UpdateFlag = @UpdateFlag";
                        cmd.Parameters.AddWithValue("@UpdateFlag", false);
                        await cmd.ExecuteNonQueryAsync();
                    }
                }
                catch (Exception ex)
                {
                    // A failed sweep shows a message, but the update time is still saved below.
                    ShowErrorMessage(string.Format("Při finalizaci tabulky došlo k chybě. {0}", ex.Message));
                }
            }
            // Settings are loaded again before saving, so the save writes the stored values with
            // only the last update time and the first-update mark changed.
            settings = new AdresarFiremUpdateSettingsWorker();
            await settings.Load();
            // This is local time. CheckAutoUpdate and the 20-minute cutoff both compare against
            // it.
            settings.LastDateTimeUpdate = DateTime.Now;
            // Clearing FirstUpdate makes the next UpdateNavBarCaption hide FirstUpdateInfo and
            // show the list.
            settings.FirstUpdate = false;
            if (!(await settings.Save()))
            {
                ShowErrorMessage(settings.ErrorMessage);
            }
        }
        // An error and a cancel are reported separately, so both messages can appear for one run.
        if (isError)
        {
            ShowErrorMessage(errorMessage);
        }
        if (BaseApplication.CancelFlag)
        {
            ShowAnyMessage("Operace byla přerušena.");
        }
        // Refreshes the caption and lastDateTimeUpdate with the time just saved, then resets
        // paging because rows may have been added or deleted.
        await UpdateNavBarCaption();
        // Count and page are reset so the changed table is recounted from page one.
        pageCount = -1;
        pageIndex = 1;
        await GetData();
        // Restores normal screen timeout after the list has reloaded. It runs on every path that
        // reaches the end, including errors and cancels.
        DeviceDisplay.Current.KeepScreenOn = false;
        HideProgress();
        Result = true;
        return Result;
    }

    /// <summary>
    /// Demo counterpart of MakeUpdate. It returns false only when loading the settings fails, and
    /// otherwise ends with true.
    /// </summary>
    private async Task<bool> MakeUpdateDEMOVersion()
    {
        // The demo update walks every demoDataDict entry with no date cutoff and no sweep. It
        // saves the update time even after a cancel.
        bool Result = false;
        ShowProgress("probíhá aktualizace dat, prosím čekejte...");
        BaseApplication.CancelFlag = false;
        StateHasChanged();

        AdresarFiremUpdateSettingsWorker settings = new AdresarFiremUpdateSettingsWorker();
        if (!(await settings.Load()))
        {
            ShowErrorMessage(settings.ErrorMessage);
            HideProgress();
            return Result;
        }
        // Here a full update only chooses the per-item delay.
        bool fullUpdate = (settings.LastDateTimeUpdate == DateTime.MinValue);

        foreach (KeyValuePair<int, string> dictItem in demoDataDict)
        {
            if (BaseApplication.CancelFlag)
            {
                break;
            }
            // Each item waits 300 ms on a full update and 100 ms otherwise.
            await Task.Delay(fullUpdate ? 300 : 100);
            JObject obj2 = JObject.Parse(dictItem.Value);
            // Each demo entry holds a full detail answer. Only its first item is stored, and the
            // dictionary key is used as Cislo.
            JToken item = obj2.SelectToken("data.companies.items[0]");
            int cislo = dictItem.Key;
            int id = 0;
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "SELECT ID FROM AdresarFirem WHERE Cislo = @Cislo";
                cmd.Parameters.AddWithValue("@Cislo", cislo);
                object ScalarValue = await cmd.ExecuteScalarAsync();
                if (ScalarValue != null)
                {
                    id = Convert.ToInt32(ScalarValue.ToString());
                }
            }
            bool isNewRecord = (id == 0);
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                if (isNewRecord)
                {
                    cmd.CommandText = "INSERT INTO AdresarFirem (Cislo, GUID, Nazev, Ulice, Misto, Stat, Nazev_Lower, Ulice_Lower, Misto_Lower, Stat_Lower, ObchNazev, ObchUlice, ObchMisto, ObchStat, ObchNazev_Lower, ObchUlice_Lower, ObchMisto_Lower, ObchStat_Lower, Telefon, Email, Email_Lower, ICO, ICO_Lower, DIC, DIC_Lower, Ceny, Sleva, FlagSleva, UpdateFlag) VALUES (@Cislo, @GUID, @Nazev, @Ulice, @Misto, @Stat, @Nazev_Lower, @Ulice_Lower, @Misto_Lower, @Stat_Lower, @ObchNazev, @ObchUlice, @ObchMisto, @ObchStat, @ObchNazev_Lower, @ObchUlice_Lower, @ObchMisto_Lower, @ObchStat_Lower, @Telefon, @Email, @Email_Lower, @ICO, @ICO_Lower, @DIC, @DIC_Lower, @Ceny, @Sleva, @FlagSleva, @UpdateFlag)";
                }
                else
                {
                    cmd.CommandText = "UPDATE AdresarFirem SET Cislo = @Cislo, GUID = @GUID, Nazev = @Nazev, Ulice = @Ulice, Misto = @Misto, Stat = @Stat, Nazev_Lower = @Nazev_Lower, Ulice_Lower = @Ulice_Lower, Misto_Lower = @Misto_Lower, Stat_Lower = @Stat_Lower, ObchNazev = @ObchNazev, ObchUlice = @ObchUlice, ObchMisto = @ObchMisto, ObchStat = @ObchStat, ObchNazev_Lower = @ObchNazev_Lower, ObchUlice_Lower = @ObchUlice_Lower, ObchMisto_Lower = @ObchMisto_Lower, ObchStat_Lower = @ObchStat_Lower, Telefon = @Telefon, Email = @Email, Email_Lower = @Email_Lower, ICO = @ICO, ICO_Lower = @ICO_Lower, DIC = @DIC, DIC_Lower = @DIC_Lower, Ceny = @Ceny, Sleva = @Sleva, FlagSleva = @FlagSleva, UpdateFlag = @UpdateFlag WHERE ID = @ID";
                }
                string priceLevels = string.Empty;
                IEnumerable<JToken> pricePolozky = item.SelectTokens("priceLevels[*]");
                foreach (JToken pricePolozka in pricePolozky)
                {
                    if (!string.IsNullOrEmpty(priceLevels))
                    {
                        priceLevels += ";";
                    }
                    priceLevels += BaseApplication.GetJTokenStringValue(pricePolozka, "shortCut");
                }
                cmd.Parameters.AddWithValue("@Cislo", cislo);
                cmd.Parameters.AddWithValue("@GUID", BaseApplication.GetJTokenStringValue(item, "guid"));
                cmd.Parameters.AddWithValue("@Nazev", BaseApplication.GetJTokenStringValue(item, "deliveryAddress.name"));
                cmd.Parameters.AddWithValue("@Ulice", BaseApplication.GetJTokenStringValue(item, "deliveryAddress.street"));
                cmd.Parameters.AddWithValue("@Misto", BaseApplication.GetJTokenStringValue(item, "deliveryAddress.municipality"));
                cmd.Parameters.AddWithValue("@Stat", BaseApplication.GetJTokenStringValue(item, "deliveryAddress.countryName"));
                cmd.Parameters.AddWithValue("@Nazev_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.name")));
                cmd.Parameters.AddWithValue("@Ulice_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.street")));
                cmd.Parameters.AddWithValue("@Misto_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.municipality")));
                cmd.Parameters.AddWithValue("@Stat_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "deliveryAddress.countryName")));
                cmd.Parameters.AddWithValue("@ObchNazev", BaseApplication.GetJTokenStringValue(item, "businessAddress.name"));
                cmd.Parameters.AddWithValue("@ObchUlice", BaseApplication.GetJTokenStringValue(item, "businessAddress.street"));
                cmd.Parameters.AddWithValue("@ObchMisto", BaseApplication.GetJTokenStringValue(item, "businessAddress.municipality"));
                cmd.Parameters.AddWithValue("@ObchStat", BaseApplication.GetJTokenStringValue(item, "businessAddress.countryName"));
                cmd.Parameters.AddWithValue("@ObchNazev_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "businessAddress.name")));
                cmd.Parameters.AddWithValue("@ObchUlice_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "businessAddress.street")));
                cmd.Parameters.AddWithValue("@ObchMisto_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "businessAddress.municipality")));
                cmd.Parameters.AddWithValue("@ObchStat_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "businessAddress.countryName")));
                cmd.Parameters.AddWithValue("@Telefon", BaseApplication.GetJTokenStringValue(item, "phoneNumber"));
                cmd.Parameters.AddWithValue("@Email", BaseApplication.GetJTokenStringValue(item, "email"));
                cmd.Parameters.AddWithValue("@Email_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "email")));
                cmd.Parameters.AddWithValue("@ICO", BaseApplication.GetJTokenStringValue(item, "identificationNumber"));
                cmd.Parameters.AddWithValue("@ICO_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "identificationNumber")));
                cmd.Parameters.AddWithValue("@DIC", BaseApplication.GetJTokenStringValue(item, "vatIdentificationNumber"));
                cmd.Parameters.AddWithValue("@DIC_Lower", BaseApplication.GetNormalizeStringForFind(BaseApplication.GetJTokenStringValue(item, "vatIdentificationNumber")));
                cmd.Parameters.AddWithValue("@Ceny", priceLevels);
                cmd.Parameters.AddWithValue("@Sleva", BaseApplication.GetJTokenDecimalValue(item, "discount"));
                cmd.Parameters.AddWithValue("@FlagSleva", BaseApplication.GetJTokenBooleanValue(item, "isDiscount"));
                // UpdateFlag is set to true as in MakeUpdate, but no sweep follows in the demo
                // update.
                cmd.Parameters.AddWithValue("@UpdateFlag", true);
                if (!isNewRecord)
                {
                    cmd.Parameters.AddWithValue("@ID", id);
                }
                await cmd.ExecuteNonQueryAsync();
                // Renders after each item, so the progress stays visible during the delays.
                StateHasChanged();
            }
        }
        settings = new AdresarFiremUpdateSettingsWorker();
        await settings.Load();
        // Saved even after a cancel, unlike MakeUpdate, so the next demo run is not a full update.
        settings.LastDateTimeUpdate = DateTime.Now;
        settings.FirstUpdate = false;
        if (!(await settings.Save()))
        {
            ShowErrorMessage(settings.ErrorMessage);
        }
        if (BaseApplication.CancelFlag)
        {
            ShowAnyMessage("Operace byla přerušena.");
        }
        await UpdateNavBarCaption();
        pageCount = -1;
        pageIndex = 1;
        await GetData();
        DeviceDisplay.Current.KeepScreenOn = false;
        HideProgress();
        Result = true;
        return Result;
    }

    /// <summary>
    /// Only ever sets the flag to true. A new page instance starts with it false, so leaving pick
    /// mode means creating the page again.
    /// </summary>
    void LoadCallBackProperty()
    {
        if(BaseApplication.CurrentCallBackObject != null)
        {
            // Pick mode applies only when the callback targets this page's route.
            if(BaseApplication.CurrentCallBackObject.ShowObject == "/businessdirectorylist")
            {
                selectRecordMode = true;
            }
        }
    }

    /// <summary>
    /// Button 1 opens the function menu, button 2 runs an update, and button 3 closes the detail or
    /// goes back.
    /// </summary>
    async Task MainButtonClick(int ButtonNumber)
    {
        switch (ButtonNumber)
        {
            case 1:
                ShowOtherFunctionsWindow = true;
                StateHasChanged();
                break;
            case 2:
                // Starts the update without the DownloadDataIsProgress check that the paging
                // handlers use, and the bool it returns is not used.
                await MakeUpdate();
                break;
            case 3:
                // While the card is open, back closes it and switches the module back, and the
                // list stays where it was.
                if (ShowDetailWindow)
                {
                    AdresaDetailCloseClick();
                }
                else
                {
                    if(selectRecordMode)
                    {
                        // In pick mode, going back returns to the caller without a selection.
                        navManager.NavigateTo(BaseApplication.CurrentCallBackObject.BackObject, false, false);
                    }
                    else
                    {
                        // Outside pick mode, back always goes to the main panel.
                        navManager.NavigateTo("/mainpanel", false, false);
                    }
                }
                break;
        }
    }

}
