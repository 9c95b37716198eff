/*
 * Lists the agendas returned by the Money S3 API, lets the user filter them by display name and,
 * on a tap, sends a selection request before returning to the main panel. OnInitializedAsync sets
 * the module and prepares the table, then LoadAgendy fills dtAgendy and ApplySearchAgendy builds
 * agendyRows, the sorted and filtered array that BuildRenderTree walks. The search button opens
 * SearchWindow, or clears the keyword if one is already set; SearchAction stores a non-empty
 * keyword and filters again. A row click runs SaveSelectedAgenda, which navigates to /mainpanel
 * only when the API call produced a response.
 */
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MiniFrameS3.Components.Shared;
using System.Data;
using Microsoft.Maui.ApplicationModel.Communication;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace MiniFrameS3.Components.Pages
{
    [Route("/agendaselectcard")]
    public class AgendaSelectCard : BaseAppPage
    {
        [Inject] private IJSRuntime JsRuntime { get; set; }
        [Inject] private NavigationManager navManager { get; set; }

        private DataTable dtAgendy = new DataTable();
        private DataRow[] agendyRows;
        private string searchKeyword=string.Empty;
        /// <summary>
        /// Stays false until the load succeeds; while false, BuildRenderTree renders only
        /// BaseAppRoutines.
        /// </summary>
        private bool pageInitOk;
        public bool ShowSearchWindow { get; set; } = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();
            // Returning here means a page whose module setup or load failed never reaches the grid
            // or search UI.
            if (!pageInitOk)
            {
                return;
            }

            // The counter alternates between 2 and 1, so the first row gets list-grid-record2, the
            // second list-grid-record, the third list-grid-record2, and so on.
            int rowCounter = 1;
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "bottom-navbar");
            string searchButtonStyle = string.Empty;
            string searchIconStyle = "background-image: url('/images/searchbtn.png');margin-right: 12px";
            // With a keyword set, the button turns orange and shows the active icon, because
            // clicking it now clears the filter instead of opening the search window.
            if (!string.IsNullOrEmpty(searchKeyword))
            {
                searchButtonStyle = "color: darkorange;";
                searchIconStyle = "background-image: url('/images/search-activebtn.png');margin-right: 12px";
            }
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "id", "bottom-navbar-button-search");
            builder.AddAttribute(9, "style", searchButtonStyle);
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchClick));
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "bottom-navbar-button-icon");
            builder.AddAttribute(13, "style", searchIconStyle);
            builder.CloseElement();
            builder.AddMarkupContent(14, "<span id=\"list-button-search-text\">Najít</span>");
            builder.CloseElement();
            builder.CloseElement();

            if (ShowSearchWindow)
            {
                builder.OpenComponent<SearchWindow>(15);
                builder.AddComponentParameter(16, "Caption", "Zadejte hledané slovo");
                builder.AddComponentParameter(17, "SearchAction", EventCallback.Factory.Create<string>(this, SearchAction));
                builder.CloseComponent();
            }

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "grid-container");
            builder.AddAttribute(20, "style", "display: grid; grid-template-columns: auto; grid-template-rows: auto;");
            builder.AddMarkupContent(21, "<div class=\"top-navbar\"><div>\r\n                    Seznam agend Money S3\r\n                </div></div>\r\n            <div style=\"height:48px\"></div>");
            if (agendyRows != null)
            {
                foreach (DataRow drAgenda in agendyRows)
                {
                    rowCounter++;
                    if (rowCounter > 2)
                    {
                        rowCounter = 1;
                    }
                    string rowClass = rowCounter == 2 ? "list-grid-record2" : "list-grid-record";

                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", rowClass);
                    // The lambda captures the loop variable, which is a fresh variable on each
                    // pass, so each row's click passes its own DataRow.
                    builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AgendaDetailClick(drAgenda)));
                    builder.OpenElement(25, "div");
                    builder.AddMarkupContent(26, "<span class=\"home-small-image\" style=\"margin-top: -3px;\"></span>\r\n                    ");
                    builder.OpenElement(27, "span");
                    builder.AddAttribute(28, "style", "padding-left: 5px");
                    builder.AddContent(29, drAgenda["DisplayName"].ToString());
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(30, "\r\n                  ");
                    builder.OpenElement(31, "div");
                    builder.OpenElement(32, "span");
                    builder.AddAttribute(33, "style", "padding-left: 26px");
                    builder.AddContent(34, drAgenda["Folder"].ToString());
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(35, "<div style=\"height: 8px;\"></div>");
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n\r\n        <p style=\"height: 200px\"></p>");
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            pageInitOk = false;
            await base.OnInitializedAsync();
            // If SetModule fails, pageInitOk stays false and the page renders only the routines
            // component.
            if (!SetModule(AppModuleTypeEnum.EditAgendaSelectCard))
            {
                return;
            }
            searchKeyword = string.Empty;

            CreateTables();

            bool ok = await LoadAgendy();
            if (!ok)
            {
                // When loading fails, the user is sent back to the main panel instead of seeing an
                // empty list.
                navManager.NavigateTo("/mainpanel", false,false);
                return;
            }
            pageInitOk = true;
        }

        private void CreateTables()
        {
            // The rendering, filter and selection code reads the Guid, DisplayName and Folder
            // columns, so any table that replaces this one must have them.
            dtAgendy = new DataTable();
            dtAgendy.Columns.Add("Guid", typeof(string));
            dtAgendy.Columns.Add("DisplayName", typeof(string));
            dtAgendy.Columns.Add("Folder", typeof(string));
        }

        private async Task<bool> LoadAgendy()
        {
            bool Result = false;
            // Set here so an error during loading leads back to /mainpanel. SaveSelectedAgenda
            // resets it to empty.
            BaseApplication.NavigateURLAfterErrorMessageText = "/mainpanel";
            if (!await MakeReadyForS3APIConnect(true))
            {
                HideProgress();
                return Result;
            }

            ShowProgress();
            dtAgendy = await BaseApplication.S3APIWorker.GetAgendasDataTable();
            // A null table marks a failed API call. The worker's ErrorMessage is appended to the
            // message shown to the user.
            if (dtAgendy == null)
            {
                ShowErrorMessage("Při volání API Money S3 došlo k chybě. Zkontrolujte všechny přístupové údaje a také stav služby API na straně Money S3. " + BaseApplication.S3APIWorker.ErrorMessage);
                HideProgress();
                return Result;
            }
            // Each load starts unfiltered, so agendyRows holds every agenda sorted by name.
            searchKeyword = string.Empty;
            ApplySearchAgendy();

            HideProgress();
            await JsRuntime.InvokeVoidAsync("OnScrollEvent");
            StateHasChanged();
            Result = true;
            return Result;
        }

        private void ApplySearchAgendy()
        {
            // Example: the keyword 50% loses its trailing % and becomes the filter [DisplayName]
            // LIKE '%50%'. An apostrophe is doubled, so O'Neil becomes '%O''Neil%'. An empty
            // keyword selects all rows sorted by DisplayName.
            string strKeyword = searchKeyword;
            string sortOrder = "DisplayName ASC";
            if (string.IsNullOrEmpty(strKeyword))
            {
                agendyRows = dtAgendy.Select(string.Empty, sortOrder);
                return;
            }
            // At most one leading and one trailing % are stripped. A keyword the user wrapped in %
            // therefore matches the same rows as the bare word.
            if (strKeyword.StartsWith("%")) strKeyword = strKeyword.Substring(1);
            if (strKeyword.EndsWith("%")) strKeyword = strKeyword.Substring(0, strKeyword.Length - 1);
            // Escaping runs before the outer % are added, so only those two act as wildcards.
            // Example: a*b becomes %a[*]b%.
            strKeyword = "%" + EscapeLikeValue(strKeyword) + "%";
            string wrkKeyword = string.Format("[DisplayName] LIKE '{0}'", strKeyword.Replace("'", "''"));
            agendyRows = dtAgendy.Select(wrkKeyword, sortOrder);
        }

        /// <summary>
        /// Wraps *, %, [ and ] in brackets so a DataTable LIKE expression matches them as literal
        /// characters.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']') sb.Append('[').Append(c).Append(']');
                else sb.Append(c);
            }
            return sb.ToString();
        }

        private async Task AgendaDetailClick(DataRow CurrentAgendaRow)
        {
            await SaveSelectedAgenda(CurrentAgendaRow);
            StateHasChanged();
        }

        /// <summary>
        /// An empty keyword only closes the window and leaves the current filter and keyword as
        /// they were.
        /// </summary>
        private async Task SearchAction(string Keyword)
        {
            if (string.IsNullOrEmpty(Keyword))
            {
                ShowSearchWindow = false;
                StateHasChanged();
            }
            else
            {
                searchKeyword = Keyword;
                ShowSearchWindow = false;
                ApplySearchAgendy();
            }
            StateHasChanged();
        }

        private async Task SearchClick()
        {
            // Clicks are ignored while a data download is in progress.
            if (BaseApplication.DownloadDataIsProgress == true)
            {
                return;
            }
            // The button toggles: with a filter active, it clears the filter and shows the full
            // list without opening the window.
            if (!string.IsNullOrEmpty(searchKeyword))
            {
                // Již zadáno hledání - hledaný text bude vymazán
                searchKeyword = string.Empty;
                ApplySearchAgendy();
                return;
            }
            ShowSearchWindow = true;
        }

        public async Task<bool> SaveSelectedAgenda(DataRow CurrentAgendaRow)
        {
            bool Result = false;
            // Cleared so that an error during selection does not trigger a navigation.
            BaseApplication.NavigateURLAfterErrorMessageText = string.Empty;

            // The selected row is copied into an Agenda and sent as JSON in the SelectAgenda
            // request.
            Agenda agenda = new Agenda();
            agenda.Guid = CurrentAgendaRow["Guid"].ToString();
            agenda.DisplayName = CurrentAgendaRow["DisplayName"].ToString();
            agenda.Folder = CurrentAgendaRow["Folder"].ToString();

            ActionAPIType action = ActionAPIType.SelectAgenda;
            APIDataContraction APIRequest = new APIDataContraction();
            APIRequest.Action = action;
            APIRequest.SleepSeconds = 2;                // V KOMUNIKAČNÍM MODULU NA BACKENDU MONEY S3 JE NĚJAKÝ DELAY ASI 1S PRO STEJNÝ PROCES
            APIRequest.RequestJSONData = JsonConvert.SerializeObject(agenda);

            await CallGetAPIData(APIRequest);
            ShowProgress();
            // A non-null APIResponse counts as success. The agenda's name and Guid are stored as
            // the last used, its database is connected, and only then does the page navigate away.
            // On failure the page stays and the method returns false.
            if (APIResponse != null)
            {
                BaseApplication.LoginInfo.LastAgendaName = agenda.DisplayName;
                BaseApplication.LoginInfo.LastAgendaID = agenda.Guid;
                await ConnectAgendaDatabase();
                Result = true;
                navManager.NavigateTo("/mainpanel", false, false);
            }
            HideProgress();
            return Result;
        }

        /// <summary>
        /// Only button number 2 is handled, and it returns to the main panel. Every other button
        /// number does nothing here.
        /// </summary>
        private void MainButtonClick(int ButtonNumber)
        {
            if (ButtonNumber == 2)
            {
                navManager.NavigateTo("/mainpanel", false, false);
            }
        }
    }
}
