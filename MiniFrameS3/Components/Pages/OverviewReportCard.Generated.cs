/*
 * Page component at /overviewreportcard that requests overview reports of one type, lists stored
 * requests and opens finished ones. The type, address number and base64 address name come from the
 * query string. OnInitializedAsync checks the type and the user's flags, then loads rows from the
 * local SQLite table PrehledoveSestavy. With no rows it starts CreateNewReport, which first opens
 * the settings card; the card's answer goes through SettingsAction back into CreateNewReport.
 * CreateNewOverviewReport sends the request through the S3 API, polls the server and replaces the
 * type's stored row. A click on a row runs TryShowReport, which opens the type's report page, asks
 * the user to wait, or drops the row and shows the server's error; in demo mode no server is
 * contacted.
 */
#pragma warning disable 1591

namespace MiniFrameS3.Components.Pages
{
    #line hidden
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Data;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Web;
    using global::Microsoft.Data.Sqlite;
    using global::Microsoft.JSInterop;
    using global::MiniFrameS3.Components.Shared;
    using global::MoneyS3;
    #nullable restore
    /// <summary>
    /// The query keys reporttype, cisloadresy and nazevadresy fill ReportTypeParam, CisloAdresy and
    /// NazevAdresy below before OnInitializedAsync runs.
    /// </summary>
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/overviewreportcard")]
    public class OverviewReportCard : MiniFrameS3.Components.Shared.BaseAppPage
    {
        #pragma warning disable 1998
        /// <summary>
        /// The toolbar component renders on every pass; the working area renders only after
        /// pageIsReady turns true. Sequence numbers are fixed per position so the renderer can diff
        /// passes, so any markup added here needs its own unique number.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // BaseAppRoutines gets the refresh sign from the base page and reports its button
            // presses as an int to MainButtonClick.
            __builder.OpenComponent<MiniFrameS3.Components.Shared.BaseAppRoutines>(0);
            __builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", 
#nullable restore
#line 67 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
                                       RefreshBaseAppRoutinesSign

#line default
#line hidden
#nullable disable
            );
            __builder.AddComponentParameter(2, "CallbackMainButtonClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.Int32>(this, 
#nullable restore
#line 67 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
                                                                                          MainButtonClick

#line default
#line hidden
#nullable disable
            ));
            __builder.CloseComponent();
#nullable restore
#line 68 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
 // pageIsReady stays false while OnInitializedAsync validates and loads, and after any early
 // return or redirect, so in those cases only the toolbar is shown.
 if (pageIsReady)
{

#line default
#line hidden
#nullable disable
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "working-container");
#nullable restore
#line 70 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
     // CreateNewReport raises this flag while reportSettings is empty; the card answers through
     // SettingsAction, where an empty string means the user cancelled.
     if (ShowSettingsWindow)
    {

#line default
#line hidden
#nullable disable
                __builder.OpenComponent<MiniFrameS3.Components.Shared.OverviewReportSettingsCard>(5);
                __builder.AddComponentParameter(6, "ReportType", 
#nullable restore
#line 73 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
                                    reportType

#line default
#line hidden
#nullable disable
                );
                __builder.AddComponentParameter(7, "SettingsAction", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.String>(this, 
#nullable restore
#line 74 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
                                         SettingsAction

#line default
#line hidden
#nullable disable
                ));
                // By this point NazevAdresy already holds the text decoded from base64 in
                // OnInitializedAsync, not the raw query value.
                __builder.AddComponentParameter(8, "CisloAdresy", 
#nullable restore
#line 75 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
                            CisloAdresy

#line default
#line hidden
#nullable disable
                );
                __builder.AddComponentParameter(9, "NazevAdresy", 
#nullable restore
#line 76 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
                            NazevAdresy

#line default
#line hidden
#nullable disable
                );
                __builder.CloseComponent();
#nullable restore
#line 77 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 79 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
     // The list shows only rows of the current reportType. Both insert paths in this class delete
     // older rows of that type first, so after a creation it holds one row.
     if (prehledoveSestavyList.Count > 0)
    {

#line default
#line hidden
#nullable disable
            __builder.AddMarkupContent(10, "<div style=\"height:12px\"></div>");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "grid-container");
            __builder.AddAttribute(13, "style", "display: grid; grid-gap: 1px; grid-template-columns: auto; grid-template-rows: auto;");
            __builder.AddMarkupContent(14, "<div><div class=\"control-caption-headline\">Čekající reporty</div></div>\r\n\r\n                <div style=\"height:8px;\"></div>");
            // pom is raised before use and wraps from 3 back to 1. The first record gets pom 2 and
            // class list-grid-record2, the second gets 3, reset to 1, and plain list-grid-record,
            // then it alternates again.
            int pom = 1;
            foreach (MiniFrameS3.Components.Shared.PrehledoveSestavyList record in prehledoveSestavyList)
            {
                pom++;
                if (pom > 2)
                {
                    pom = 1;
                }
                string classRecord = "list-grid-record";
                if (pom == 2)
                {
                    classRecord = "list-grid-record2";
                }

#line default
#line hidden
#nullable disable
                __builder.OpenElement(15, "div");
                __builder.AddAttribute(16, "class", 
#nullable restore
#line 94 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
                       classRecord

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(17, "style", "text-align: center;");
                // foreach gives each iteration its own record variable, so each row's lambda
                // passes its own record to PrehledovaSestavaClick.
                __builder.AddAttribute(18, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => {return PrehledovaSestavaClick(record);}));
                __builder.OpenElement(19, "div");
                __builder.AddContent(20, "Dotaz na report ");
                __builder.OpenElement(21, "b");
                __builder.AddContent(22, 
#nullable restore
#line 97 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
                    record.ReportName

#line default
#line hidden
#nullable disable
                );
                __builder.CloseElement();
                __builder.AddMarkupContent(23, " vytvořený dne ");
                __builder.OpenElement(24, "b");
                // Custom formats with no leading zeros on day, month or hour, 24-hour clock. In
                // H:mm the colon is the current culture's time separator, while the dots in
                // d.M.yyyy are literal.
                __builder.AddContent(25, 
#nullable restore
#line 97 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
                                       record.CreateDateTime.ToString("d.M.yyyy")

#line default
#line hidden
#nullable disable
                );
                __builder.AddContent(26, " v ");
                __builder.AddContent(27, 
#nullable restore
#line 97 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
                                                                                                      record.CreateDateTime.ToString("H:mm")

#line default
#line hidden
#nullable disable
                );
                __builder.AddContent(28, " hod.");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(29, "\r\n                        ");
                __builder.AddMarkupContent(30, "<div style=\"margin-top: 5px;\"><span style=\"font-size: 0.8em;\"><u>klepnutím zde ověřte stav zpracování</u></span></div>");
                __builder.CloseElement();
#nullable restore
#line 99 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
            }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
#nullable restore
#line 101 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
    }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
#nullable restore
#line 103 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
#nullable restore
#line 162 "C:\Dev\miniframe\miniframe-m-web-mobile-client-main\MiniFrameS3.Client\MiniFrameS3\Components\Pages\OverviewReportCard.razor"
       
    /// <summary>
    /// Kept as a raw int so out-of-range values can be rejected before the cast to
    /// OverviewReportTypeEnum in OnInitializedAsync.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "reporttype")]
    public int ReportTypeParam { get; set; }

    /// <summary>
    /// Zero means no address was given. SalesCompanyProducts and CompanyDocuments refuse to start
    /// with zero, and SalesReport adds the address name to the stored caption when it is non-zero.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "cisloadresy")]
    public int CisloAdresy { get; set; }

    /// <summary>
    /// Arrives as base64 of UTF-8 bytes and is overwritten with the decoded text. Input that is not
    /// valid base64 makes Convert.FromBase64String throw a FormatException during initialization.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "nazevadresy")]
    public string NazevAdresy { get; set; }

    public bool ShowSettingsWindow { get; set; } = false;
    // proměnné

    [Inject]
    private IJSRuntime JsRuntime { get; set; }

    [Inject]
    private NavigationManager navManager { get; set; }

    /// <summary>
    /// Set once from ReportTypeParam after the range check. It drives the SQL filter, the
    /// permission check, the settings card and the target page chosen in TryShowReport.
    /// </summary>
    private OverviewReportTypeEnum reportType;

    // seznam předchozích reportů
    private List<PrehledoveSestavyList> prehledoveSestavyList = new List<PrehledoveSestavyList>();
    /// <summary>
    /// Empty until the settings card returns a non-empty string. It stays set after a report is
    /// created, so a later CreateNewReport reuses it without opening the card. Cancel clears it, so
    /// the next attempt asks again.
    /// </summary>
    private string reportSettings = string.Empty;


    // implementace

    protected override async Task OnInitializedAsync()
    {
        // Reset first so BuildRenderTree hides the working area during the awaits below.
        pageIsReady = false;
        await base.OnInitializedAsync();
        // Valid values run from 0 to the number of enum names minus one. Anything else, including
        // a missing key that leaves the default 0 only if 0 is in range, is checked here;
        // out-of-range values go to the main panel.
        if (ReportTypeParam < 0 || ReportTypeParam > Enum.GetNames(typeof(OverviewReportTypeEnum)).Length - 1)
        {
            navManager.NavigateTo("/mainpanel");
            return;
        }

        reportType = (OverviewReportTypeEnum)ReportTypeParam;

        // pokud existuje název adresy, tak je třeba jej dekódovat z base64
        if (!string.IsNullOrEmpty(NazevAdresy))
        {
            // Decoding happens before the module and agenda checks, so a malformed name fails here
            // even for users who would be redirected.
            var bytes = Convert.FromBase64String(NazevAdresy);
            NazevAdresy = Encoding.UTF8.GetString(bytes);
        }

        // nastavení modulu
        if (!SetModule(AppModuleTypeEnum.OverviewReportCard))
        {
            // No redirect happens here, so a failed SetModule leaves the page showing only the
            // toolbar.
            return;
        }

        // v případě že není ověřená agenda přesměruji
        if (!CheckSelectedAgenda())
        {
            // Without a confirmed agenda the local database and API calls below have no agenda to
            // work with, so the page leaves.
            navManager.NavigateTo("/mainpanel");
            return;
        }

        // Each listed type needs both its AR_ flag and its Lic flag on LoginInfo, and missing
        // either one redirects. An enum value with no case here passes unchecked.
        switch (reportType)
        {
            case OverviewReportTypeEnum.SalesReport:
                if (!BaseApplication.LoginInfo.AR_SalesReport || !BaseApplication.LoginInfo.LicSalesReport)
                {
                    navManager.NavigateTo("/mainpanel");
                    return;
                }
                break;
            case OverviewReportTypeEnum.CompanyProfit:
                if (!BaseApplication.LoginInfo.AR_CompanyProfit || !BaseApplication.LoginInfo.LicCompanyProfit)
                {
                    navManager.NavigateTo("/mainpanel");
                    return;
                }
                break;
            case OverviewReportTypeEnum.TurnoverCustomers:
                if (!BaseApplication.LoginInfo.AR_TurnoverCustomers || !BaseApplication.LoginInfo.LicTurnoverCustomers)
                {
                    navManager.NavigateTo("/mainpanel");
                    return;
                }
                break;
            case OverviewReportTypeEnum.Debtors:
                if (!BaseApplication.LoginInfo.AR_Debtors || !BaseApplication.LoginInfo.LicDebtors)
                {
                    navManager.NavigateTo("/mainpanel");
                    return;
                }
                break;
            case OverviewReportTypeEnum.Creditors:
                if (!BaseApplication.LoginInfo.AR_Creditors || !BaseApplication.LoginInfo.LicCreditors)
                {
                    navManager.NavigateTo("/mainpanel");
                    return;
                }
                break;
            case OverviewReportTypeEnum.InvoicesDue:
                if (!BaseApplication.LoginInfo.AR_InvoicesDue || !BaseApplication.LoginInfo.LicInvoicesDue)
                {
                    navManager.NavigateTo("/mainpanel");
                    return;
                }
                break;
            case OverviewReportTypeEnum.CashBankState:
                if (!BaseApplication.LoginInfo.AR_CashBankState || !BaseApplication.LoginInfo.LicCashBankState)
                {
                    navManager.NavigateTo("/mainpanel");
                    return;
                }
                break;
            case OverviewReportTypeEnum.GlobalAction:
                if (!BaseApplication.LoginInfo.AR_GlobalAction || !BaseApplication.LoginInfo.LicGlobalAction)
                {
                    navManager.NavigateTo("/mainpanel");
                    return;
                }
                break;
            case OverviewReportTypeEnum.SalesCompanyProducts:
                if (!BaseApplication.LoginInfo.AR_SalesCompanyProducts || !BaseApplication.LoginInfo.LicSalesCompanyProducts)
                {
                    navManager.NavigateTo("/mainpanel");
                    return;
                }
                break;
            case OverviewReportTypeEnum.CompanyDocuments:
                if (!BaseApplication.LoginInfo.AR_CompanyDocuments || !BaseApplication.LoginInfo.LicCompanyDocuments)
                {
                    navManager.NavigateTo("/mainpanel");
                    return;
                }
                break;
            case OverviewReportTypeEnum.GlobalSearch:
                if (!BaseApplication.LoginInfo.AR_GlobalSearch || !BaseApplication.LoginInfo.LicGlobalSearch)
                {
                    navManager.NavigateTo("/mainpanel");
                    return;
                }
                break;
        }

        // The progress overlay covers only the local load; the server is not contacted on page
        // entry.
        ShowProgress();
        await LoadPrehledoveSestavyList();
        HideProgress();

        // On first entry reportSettings is still empty, so CreateNewReport returns before its
        // first await. It either shows the address message or sets ShowSettingsWindow, so the
        // settings card is ready before pageIsReady turns true.
        if (prehledoveSestavyList.Count == 0)
        {
            CreateNewReport();
        }

        pageIsReady = true;
        // Runs only after the page is marked ready, so the JS function named OnScrollEvent sees
        // the rendered list.
        await JsRuntime.InvokeVoidAsync("OnScrollEvent");
    }

    /// <summary>
    /// Reads every stored row for the current reportType into a new list and maps the columns by
    /// name. The reader reads rows one at a time with the synchronous Read.
    /// </summary>
    private async Task LoadPrehledoveSestavyList()
    {
        // A fresh list is built, not cleared, so callers always see a complete result of the
        // latest query.
        prehledoveSestavyList = new List<PrehledoveSestavyList>();
        using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
        {
            // Columns are read by name below, so the SELECT * column order does not matter, but
            // every named column must exist.
            cmd.CommandText = "SELECT * FROM PrehledoveSestavy WHERE ReportType = @ReportType";
            cmd.Parameters.AddWithValue("@ReportType", (int)reportType);
            SqliteDataReader reader = await cmd.ExecuteReaderAsync();
            while (reader.Read())
            {
                var PrehledoveSestavyRecord = new PrehledoveSestavyList();
                PrehledoveSestavyRecord.ID = reader.GetInt32("ID");
                PrehledoveSestavyRecord.ReportID = reader.GetString("ReportID");
                PrehledoveSestavyRecord.ReportType = reader.GetInt32("ReportType");
                PrehledoveSestavyRecord.ReportState = reader.GetInt32("ReportState");
                PrehledoveSestavyRecord.CreateDateTime = reader.GetDateTime("CreateDateTime");
                PrehledoveSestavyRecord.ReportName = reader.GetString("ReportName");
                prehledoveSestavyList.Add(PrehledoveSestavyRecord);
            }
        }
    }

    /// <summary>
    /// Creation gate: it checks the address requirement, then the settings, then sends the request
    /// and reloads the list. It is reached from the initial empty list, toolbar button 1 and
    /// SettingsAction after settings are chosen.
    /// </summary>
    private async Task CreateNewReport()
    {
        // These two report types refer to one address, so they can only be started when
        // CisloAdresy came in the query string.
        if (reportType == OverviewReportTypeEnum.SalesCompanyProducts || reportType == OverviewReportTypeEnum.CompanyDocuments)
        {
            if (CisloAdresy == 0)
            {
                ShowAnyMessage("Tento report je možné spustit pouze z karty adresy. Přepněte se do Adresáře firem a otevřete konkrétní adresu.");
                StateHasChanged();
                return;
            }
        }

        // While settings are missing the method stops and shows the card. SettingsAction stores
        // the chosen string and calls this method again, which then gets past this point.
        if (string.IsNullOrEmpty(reportSettings))
        {
            ShowSettingsWindow = true;
            StateHasChanged();
            return;
        }

        // False means the connection, definition check, send or parse step failed, or demo mode
        // was cancelled. The list is then left as it was.
        if (!await CreateNewOverviewReport(reportType))
        {
            return;
        }

        await LoadPrehledoveSestavyList();


        // předčasný nátočení na reportovou kartu v případě, že je report rovnou připravený - debugování
        if (prehledoveSestavyList.Count == 1 && prehledoveSestavyList[0].ReportState == 2)
        {
            await TryShowReport(prehledoveSestavyList[0].ReportID);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Looks up the server state of a stored report and acts on it. The ReportID text must parse as
    /// a Guid, or new Guid throws a FormatException.
    /// </summary>
    private async Task TryShowReport(string ReportID)
    {
        // ověří stav reportu, případně zobrazí chybu
        var reportState = await GetOverviewReportState(new Guid(ReportID), true);
        // Null means the state request failed; GetOverviewReportState has already shown the error.
        if (reportState == null)
        {
            return;
        }

        // State 2 opens the type's own page, passing the report id and the item count that the
        // state response returned.
        if (reportState.ReportState == 2)
        {
            // přepnu na stránku s reportem
            string adress = string.Empty;
            switch (reportType)
            {
                case OverviewReportTypeEnum.SalesReport:
                    adress = "/salesreportcard";
                    break;
                case OverviewReportTypeEnum.CompanyProfit:
                    adress = "/companyprofitcard";
                    break;
                case OverviewReportTypeEnum.TurnoverCustomers:
                    adress = "/turnovercustomerscard";
                    break;
                case OverviewReportTypeEnum.Debtors:
                    adress = "/debtorscard";
                    break;
                case OverviewReportTypeEnum.Creditors:
                    adress = "/creditorscard";
                    break;
                case OverviewReportTypeEnum.InvoicesDue:
                    adress = "/invoicesduecard";
                    break;
                case OverviewReportTypeEnum.CashBankState:
                    adress = "/cashbankstatecard";
                    break;
                case OverviewReportTypeEnum.GlobalAction:
                    adress = "/globalactioncard";
                    break;
                case OverviewReportTypeEnum.SalesCompanyProducts:
                    adress = "/salescompanyproductscard";
                    break;
                case OverviewReportTypeEnum.CompanyDocuments:
                    adress = "/companydocumentscard";
                    break;
                case OverviewReportTypeEnum.GlobalSearch:
                    adress = "/globalsearchcard";
                    break;
            }
            // Example target: /debtorscard?reportid=<guid>&itemscount=<ItemsCount from the
            // response>.
            navManager.NavigateTo($"{adress}?reportid={ReportID}&itemscount={reportState.ItemsCount}");
        }
        else if (reportState.ReportState == 0 || reportState.ReportState == 1)
        {
            // States 0 and 1 keep the stored row, so the user can tap it again later.
            ShowAnyMessage("Zpracování tohoto reportu ještě nebylo na Money serveru dokončeno, ověřte stav reportu později.");
            StateHasChanged();
        }
        else
        {
            // Any other state removes the row locally and reloads the list, then shows the
            // server's ErrorMessage; the user has to create a new report.
            await DeleteOverviewReportFromLocalDB(ReportID);
            await LoadPrehledoveSestavyList();
            ShowAnyMessage(reportState.ErrorMessage);
            StateHasChanged();
        }
    }

    private async Task PrehledovaSestavaClick(PrehledoveSestavyList CurrentRecord)
    {
        await TryShowReport(CurrentRecord.ReportID);
    }

    /// <summary>
    /// Sends one report request and waits for it. In demo mode it only writes a ready row and
    /// simulates a 30 second wait. Otherwise it checks the import definition, calls CallGetAPIData,
    /// sends a createCompany mutation carrying the encoded request, polls the state, and replaces
    /// the type's local row.
    /// </summary>
    protected async Task<bool> CreateNewOverviewReport(OverviewReportTypeEnum ReportType)
    {
        bool Result = false;
        // This one Guid ties together the request, the contact header, the state polling and the
        // local row.
        var reportID = Guid.NewGuid();

        // v demoverzi nevytvářím žádný report. Připravím jen data pro demobázi a simuluji načítání.
        if (BaseApplication.DEMOVersion)
        {
            // The MAUI display is kept awake for the long wait; every exit after this point below
            // resets it.
            Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = true;
            BaseApplication.CancelFlag = false;
            ShowProgress("Probíhá generování sestavy...");
            try
            {
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // Deleting before inserting leaves a single row per report type.
                    cmd.CommandText = "DELETE FROM PrehledoveSestavy WHERE ReportType = @ReportType";
                    cmd.Parameters.AddWithValue("@ReportType", (int)ReportType);
                    await cmd.ExecuteNonQueryAsync();
                }
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO PrehledoveSestavy (ReportID, ReportType, ReportState, CreateDateTime, ReportName) VALUES (@ReportID, @ReportType, @ReportState, @CreateDateTime, @ReportName)";
                    cmd.Parameters.AddWithValue("@ReportID", reportID.ToString());
                    cmd.Parameters.AddWithValue("@ReportType", (int)ReportType);
                    // Demo rows are stored as ready (2), matching the fixed state 2 that
                    // GetOverviewReportState returns in demo mode.
                    cmd.Parameters.AddWithValue("@ReportState", 2);
                    cmd.Parameters.AddWithValue("@CreateDateTime", DateTime.Now);
                    cmd.Parameters.AddWithValue("@ReportName", GetReportCaptionForSave(ReportType));
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage($"Při přidávání záznamu do lokální databáze došlo k chybě. {ex.Message}");
                StateHasChanged();
            }

            // Thirty one-second steps. Steps 1 to 29 show a percentage, step 30 shows the server
            // message and sets Result true. A cancel before step 30 leaves Result false even
            // though the row is already inserted.
            for (int timerCount = 1; timerCount <= 30; timerCount++)
            {
                if (BaseApplication.CancelFlag)
                {
                    break;
                }
                if (timerCount < 30)
                {
                    // The decimal casts keep the fraction: step 1 gives 1/30*100 = 3.33, shown by
                    // N0 as 3, and step 15 gives 50. Integer division would give 0 for every step
                    // below 30.
                    decimal progressvalue = (decimal)timerCount / (decimal)30 * 100;
                    ShowProgress($"Probíhá generování sestavy... {progressvalue.ToString("N0")}%");
                }
                else
                {
                    ShowProgress($"Probíhá zpracování reportu na serveru...");
                }
                await Task.Delay(1000);

                if (timerCount == 30)
                {
                    Result = true;
                }
            }
            HideProgress();
            Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = false;

            await LoadPrehledoveSestavyList();
            StateHasChanged();
            return Result;
        }

        // NEDEMO verze nudím na server MoneyS3.
        // je v tomto místě potřeba udělat připojení k API
        BaseApplication.CancelFlag = false;
        ShowProgress("Probíhá generování sestavy...");
        // If the API connection cannot be prepared the method ends with false and only hides the
        // progress.
        if (!await MakeReadyForS3APIConnect(false))
        {
            HideProgress();
            return Result;
        }

        // kontroluju, že je nainstalována definice přenosu
        Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = true;
        // GraphQL query counting IMPORT XML transfer definitions with shortcut MINIFRAME in the
        // last agenda; the mutation below names the same shortcut.
        string gQuery = "{ definitionXMLTransfers( where: { shortCut: { eq: \"MINIFRAME\" }, type: { eq: IMPORT } } ) { totalCount  } }";
        string apiResult = await BaseApplication.S3APIWorker.CallAPI(gQuery, BaseApplication.LoginInfo.LastAgendaID);
        // An empty answer counts as a failed call, and S3APIWorker.ErrorMessage is shown.
        if (string.IsNullOrEmpty(apiResult))
        {
            HideProgress();
            Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = false;
            ShowErrorMessage($"Při generování reportu došlo k chybě. {BaseApplication.S3APIWorker.ErrorMessage}");
            StateHasChanged();
            return Result;
        }
        Newtonsoft.Json.Linq.JToken jdata = null;
        try
        {
            // A malformed answer throws inside Parse and is caught; a missing path leaves jdata
            // null for the helper below.
            jdata = Newtonsoft.Json.Linq.JObject.Parse(apiResult).SelectToken("data.definitionXMLTransfers");
        }
        catch (Exception ex)
        {
            HideProgress();
            Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = false;
            ShowErrorMessage($"Při parsování dat došlo k chybě. {ex.Message}");
            StateHasChanged();
            return Result;
        }
        // A count of zero stops here with the installation and pairing instructions, before
        // anything is sent.
        if (BaseApplication.GetJTokenIntegerValue(jdata, "totalCount") == 0)
        {
            HideProgress();
            Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = false;
            ShowAnyMessage(@"<p><b style='color: darkorange;'>Tato funkce vyžaduje nainstalovaný Komunikační modul na serveru, kde provozujete Money S3.</b> Modul si můžete stáhnout ze stránek <a href=""https://modules.example"" target=""_top"">modules.example</a> (případně požádejte vašeho správce).</p><p>Pozn.: pokud již rozšiřující modul na serveru nainstalovaný máte a přesto se zobrazuje tato chyba, není pravděpodobně aktuální agenda spárovaná s rozšiřujícím modulem. Na serveru spusťte Money S3 > na ploše aktivujte levou záložku Zásuvné moduly > klepněte na ikonu MiniFrame S3 > klepněte na tlačítko Spárovat agendu.</p>");
            StateHasChanged();
            return Result;
        }

        // A cancel requested during the definition check stops the method before any request is
        // sent.
        if (BaseApplication.CancelFlag)
        {
            HideProgress();
            Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = false;
            StateHasChanged();
            return Result;
        }

        // The request is first passed through the app's own API with CallGetAPIData; a null
        // APIResponse stops the method.
        APIDataContraction data = new APIDataContraction();
        data.Action = ActionAPIType.CreateOverviewReport;
        data.SleepSeconds = 0;

        OverviewReportRequest request = new OverviewReportRequest();
        request.ReportID = reportID.ToString();
        request.ReportType = (int)ReportType;
        request.CreateDateTime = DateTime.Now;
        request.ItemOrder = 0;

        data.RequestJSONData = Newtonsoft.Json.JsonConvert.SerializeObject(request);
        data.DoNotShowDownloadDataIsProgress = true;
        await CallGetAPIData(data);
        if (APIResponse == null)
        {
            HideProgress();
            Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = false;
            StateHasChanged();
            return Result;
        }

        // předává se identifikátor s datem a časem
        int DatabaseID = 2; // Money S3

        // Header text is guid;timestamp;DatabaseID. The invariant culture makes the timestamp
        // MM/dd/yyyy HH:mm:ss whatever the device culture, and those slashes are why the value is
        // encoded next.
        string EncContact = $"{reportID.ToString()};{Convert.ToString(request.CreateDateTime, System.Globalization.CultureInfo.InvariantCulture)};{DatabaseID}";
        // přes API nemůže procházet /
        EncContact = BaseApplication.APIHelper.EncodeOverviewReportHeader(EncContact);

        // Předávám adresu URL.
        string EncMessage = BaseApplication.APIHelper.EncodeOverviewReportHeader(BaseApplication.BaseURL);

        // Obsah je v base64 kódování kvůli přenosu přes REST API, kvůli lomítkům a XML entitám.
        string EncNote = BaseApplication.APIHelper.EncodeOverviewReportData(reportSettings, BaseApplication.AccessID);

        // nainstalovaný komunikační modul
        GraphQLXmlDocumentBuilder builder = new GraphQLXmlDocumentBuilder();
        var nodeMutationXML = builder.CreateXMLNode("mutation");
        builder.XMLDoc.AppendChild(nodeMutationXML);

        // The encoded values are pasted between the quotes with plain Replace, so the encoders
        // must not produce double quotes or backslashes.
        gQuery = "mutation { createCompany( company: {  note : \"#note#\" contact: \"#contact#\" message: \"#message#\"   } definitionXMLTransfer: { shortCut: \"MINIFRAME\" } ) { guid isSuccess } }";
        gQuery = gQuery.Replace("#note#", EncNote).Replace("#contact#", EncContact).Replace("#message#", EncMessage);

        apiResult = await BaseApplication.S3APIWorker.CallAPI(gQuery, BaseApplication.LoginInfo.LastAgendaID);
        if (string.IsNullOrEmpty(apiResult))
        {
            HideProgress();
            Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = false;
            ShowErrorMessage($"Při odeslání reportu došlo k chybě. {BaseApplication.S3APIWorker.ErrorMessage}");
            StateHasChanged();
            return Result;
        }
        try
        {
            jdata = Newtonsoft.Json.Linq.JObject.Parse(apiResult).SelectToken("data.createCompany");
        }
        catch (Exception ex)
        {
            HideProgress();
            Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = false;
            ShowErrorMessage($"Při parsování dat došlo k chybě. {ex.Message}");
            StateHasChanged();
            return Result;
        }
        // A false isSuccess shows the whole raw API answer so the server-side message is visible.
        if (!BaseApplication.GetJTokenBooleanValue(jdata, "isSuccess"))
        {
            HideProgress();
            Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = false;
            ShowErrorMessage($"Při zpracování reportu došlo na straně Money S3 k chybě. {apiResult}");
            StateHasChanged();
            return Result;
        }

        OverviewReportRespone lastReportState = null;

        // čekám na odpověď, maximálně 180 sekund
        for (int timerCount = 1; timerCount <= 180; timerCount++)
        {
            if (BaseApplication.CancelFlag)
            {
                break;
            }

            if (timerCount < 30)
            {
                decimal progressvalue = (decimal)timerCount / (decimal)30 * 100;
                ShowProgress($"Probíhá generování sestavy... {progressvalue.ToString("N0")}%");
            }
            else
            {
                ShowProgress($"Probíhá zpracování reportu na serveru...");

                if (timerCount == 30 || timerCount == 60 || timerCount == 90 || timerCount == 120 || timerCount == 150 || timerCount == 180)
                {
                    // od třicáté sekundy zkouším, jak je na tom report z Money S3 serveru
                    lastReportState = await GetOverviewReportState(reportID, false);
                    // Polling stops on a failed request (null), on ready (2) or on a server error
                    // (negative); states 0 and 1 keep the loop running.
                    if (lastReportState == null || lastReportState.ReportState == 2 || lastReportState.ReportState < 0)
                    {
                        // pokud se nepodařilo dostat na server
                        // nebo pokud je v dalším stavu než 2
                        // nebo pokud je tam na straně serveru chyba
                        // končím smyčku
                        break;
                    }
                }
            }
            await Task.Delay(1000);
        }

        // pokud byl při zpracování nalezen problém, tak ukončím celý proces
        if (lastReportState != null && lastReportState.ReportState < 0)
        {
            HideProgress();
            ShowErrorMessage(lastReportState.ErrorMessage);
            StateHasChanged();
        }
        else
        {
            // report je vytvořen, ulkádám információ o něm do lokální databáze
            try
            {
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM PrehledoveSestavy WHERE ReportType = @ReportType";
                    cmd.Parameters.AddWithValue("@ReportType", (int)ReportType);
                    await cmd.ExecuteNonQueryAsync();
                }
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO PrehledoveSestavy (ReportID, ReportType, ReportState, CreateDateTime, ReportName) VALUES (@ReportID, @ReportType, @ReportState, @CreateDateTime, @ReportName)";
                    cmd.Parameters.AddWithValue("@ReportID", reportID.ToString());
                    cmd.Parameters.AddWithValue("@ReportType", (int)ReportType);
                    // With no successful poll, because of a cancel before step 30 or a failed
                    // request, the row is stored as 0, which TryShowReport treats as still
                    // processing.
                    cmd.Parameters.AddWithValue("@ReportState", lastReportState == null ? 0 : lastReportState.ReportState);
                    // The same timestamp goes into the contact header, so the local row and the
                    // server request carry identical times.
                    cmd.Parameters.AddWithValue("@CreateDateTime", request.CreateDateTime);
                    cmd.Parameters.AddWithValue("@ReportName", GetReportCaptionForSave(ReportType));
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage($"Při přidávání záznamu do lokální databáze došlo k chybě. {ex.Message}");
                StateHasChanged();
            }
            HideProgress();
        }

        // From here the method returns true for every outcome after a successful mutation, so
        // CreateNewReport reloads the list in each of them.
        Microsoft.Maui.Devices.DeviceDisplay.Current.KeepScreenOn = false;
        Result = true;
        return Result;
    }

    /// <summary>
    /// Returns the server's state for one report, or null when the request fails, after showing its
    /// error. In demo mode it returns state 2 without any request. The bool parameter only controls
    /// the progress overlay.
    /// </summary>
    protected async Task<OverviewReportRespone> GetOverviewReportState(Guid ReportID, bool ShowProgress)
    {
        OverviewReportRespone Result = null;

        // v demoverzi nic nekontroluju a navracím kladnou odpověď
        if (BaseApplication.DEMOVersion)
        {
            Result = new OverviewReportRespone();
            Result.ReportState = 2;
            return Result;
        }

        if (ShowProgress)
        {
            // The bool parameter ShowProgress hides the inherited method name, so the call needs
            // this.
            this.ShowProgress();
        }

        // údaje pro url
        var data = new Dictionary<string, string>
        {
            { "OperationName", "GetReportState" },
            { "ReportID", ReportID.ToString() },
            { "ReportState", "0" },
            { "ErrorMessage", string.Empty },
            { "ReportData", string.Empty },
            { "ItemOrder", "1" }
        };

        // Goes to the overviewreports endpoint without the login step, so only the report id
        // identifies the record.
        APIResponseMessage result = await GetAPIDataWithoutLogin("overviewreports", data); // dotaz NEvyžaduje ověření
        // Any non-zero ErrorStatus is treated as failure; the progress overlay is hidden only if
        // this call showed it.
        if (result.ErrorStatus != 0)
        {
            ShowErrorMessage(result.ErrorMessage);
            if (ShowProgress)
            {
                HideProgress();
            }
            return Result;
        }

        // našel se záznam
        Result = Newtonsoft.Json.JsonConvert.DeserializeObject<OverviewReportRespone>(result.Data);

        if (ShowProgress)
        {
            HideProgress();
        }

        return Result;
    }

    /// <summary>
    /// Callback from the settings card. An empty string is the cancel answer and clears the
    /// settings; any other string is stored and starts creation at once, with the card already
    /// closed.
    /// </summary>
    private async Task SettingsAction(string SettingsString)
    {
        // v nastavení se stiklo Storno
        if (string.IsNullOrEmpty(SettingsString))
        {
            reportSettings = string.Empty;
            ShowSettingsWindow = false;
        }
        else
        {
            reportSettings = SettingsString;
            ShowSettingsWindow = false;
            // vyvolávám vytvoření sestavy
            await CreateNewReport();
        }

        StateHasChanged();
    }

    /// <summary>
    /// Builds the caption saved with a local row from Utils.GetReportCaption. The condition reads
    /// the field reportType; every call in this class passes that same field, so the two always
    /// agree.
    /// </summary>
    private string GetReportCaptionForSave(OverviewReportTypeEnum ReportType)
    {
        string Result = MiniFrameS3.Components.Shared.Common.Utils.GetReportCaption(ReportType);

        // v případě prodeje s firmy adresáře konkrétní firmy
        if (reportType == OverviewReportTypeEnum.SalesReport && CisloAdresy != 0)
        {
            // Example: for SalesReport with CisloAdresy 15 and decoded name Alfa, the caption
            // becomes "<caption> pro firmu Alfa".
            Result = $"{Result} pro firmu {NazevAdresy}";
        }
        return Result;
    }

    /// <summary>
    /// Toolbar buttons are ignored until the page is ready. Button 1 starts a new report, which
    /// reopens settings only if none are stored, and button 3 returns to the main panel; other
    /// numbers do nothing.
    /// </summary>
    private void MainButtonClick(int ButtonNumber)
    {
        if (pageIsReady)
        {
            switch (ButtonNumber)
            {
                case 1:
                    CreateNewReport();
                    break;
                case 3:
                    navManager.NavigateTo("/mainpanel");
                    break;
            }
        }
    }
#line default
#line hidden
#nullable disable
    }
}
#pragma warning restore 1591
