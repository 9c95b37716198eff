/*
 * Renders an admin-only page that lists users fetched from an API as rows with alternating styles,
 * each of which opens that user's card when clicked. OnInitializedAsync clears pageIsReady, runs
 * the base initialization, and proceeds only if SetModule accepts the UserList module. From there
 * it sends non-admins to the main panel, or loads the list through GetAPIData and then sets
 * pageIsReady. BuildRenderTree always emits BaseAppRoutines, which reports main-button clicks to
 * MainButtonClick, and adds the user grid only once pageIsReady is true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Pages
{
    [Route("/userlist")]
    public class UserList : BaseAppPage
    {
        [Inject]
        private IJSRuntime JsRuntime {get;set;}

        [Inject]
        private NavigationManager navManager { get; set; }

        /// <summary>
        /// Starts empty and is replaced only when GetAPIData gets a non-null response.
        /// </summary>
        private List<User> userList = new List<User>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BaseAppRoutines>(0);
            builder.AddComponentParameter(1, "RefreshBaseAppRoutinesSign", RefreshBaseAppRoutinesSign);
            builder.AddComponentParameter(2, "CallbackMainButtonClick", EventCallback.Factory.Create<int>(this, MainButtonClick));
            builder.CloseComponent();

            // Until OnInitializedAsync sets pageIsReady after loading the list, only the BaseAppRoutines
            // component renders.
            if (!pageIsReady)
            {
                return;
            }

            // Starting at 1 makes the first user's row take list-grid-record2. Rows then alternate
            // with list-grid-record.
            int rowIndex = 1;
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "working-container");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "grid-container");
            builder.AddAttribute(7, "style", "display: grid; grid-template-columns: auto; grid-template-rows: auto;");
            builder.AddMarkupContent(8, "<div style=\"height: 8px;\"></div>");

            foreach (var user in userList)
            {
                rowIndex++;
                // Keeps the counter cycling through 1 and 2. For example, the second user raises
                // it to 3, which resets it to 1, so that row gets list-grid-record.
                if (rowIndex > 2)
                {
                    rowIndex = 1;
                }
                string rowClass = rowIndex == 2 ? "list-grid-record2" : "list-grid-record";

                // The same sequence numbers repeat on every iteration because they mark a position
                // in the source, not a row.
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", rowClass);
                // Since C# 5, a foreach variable is fresh on each iteration, so each row's lambda
                // captures its own user and navigates to that user's ID.
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UserDetailClick(user.ID)));

                builder.OpenElement(12, "div");
                builder.AddMarkupContent(13, "<span class=\"user-small-image\" style=\"margin-top: -3px;\"></span>\r\n                      ");
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "style", "padding-left: 5px");
                builder.AddContent(16, user.UserName);
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(17, "\r\n                    ");

                builder.OpenElement(18, "div");
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "style", "padding-left: 26px");
                builder.AddContent(21, user.LoginName);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.AddMarkupContent(22, "<div style=\"height: 8px;\"></div>");
            }

            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n\r\n        <p style=\"height: 48px\"></p>");
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // Cleared before any await, so renders during loading show only BaseAppRoutines.
            pageIsReady= false;
            await base.OnInitializedAsync();

            if (SetModule(AppModuleTypeEnum.UserList))
            {
                if (!BaseApplication.LoginInfo.IsAdmin)
                {
                    // Returning here leaves pageIsReady false, so the grid never renders for
                    // non-admins.
                    navManager.NavigateTo("/mainpanel", false, false);
                    return;
                }

                await GetAPIData();
                // Set only after the load has been awaited, so the grid draws from the fetched
                // list.
                pageIsReady = true;
            }
        }


        private async Task<bool> GetAPIData()
        {
            var ACD = new APIDataContraction();
            ACD.Action = ActionAPIType.GetSeznamUzivatelu;
            ACD.SleepSeconds = 2;
            BaseApplication.NavigateURLAfterErrorMessageText = "/mainpanel";
            await CallGetAPIData(ACD);
            // On a null response, userList keeps its previous contents. The method returns true
            // either way.
            if (APIResponse != null)
            {
                userList = JsonConvert.DeserializeObject<List<User>>(APIResponse.Data);
                await JsRuntime.InvokeVoidAsync("OnScrollEvent");
                // Requests a re-render, because the new list arrives after the first render.
                StateHasChanged();
            }
            return true;
        }

        private void UserDetailClick(int UserID)
        {
            navManager.NavigateTo($"/usercard?id={UserID}", false, false);
            StateHasChanged(); 
        }

        private void MainButtonClick(int ButtonNumber)
        {
            // Numbers other than 1 and 2 are ignored.
            switch (ButtonNumber) {
                case 1:
                    // add
                    navManager.NavigateTo("/usercard", false, false);
                    break;
                case 2:
                    navManager.NavigateTo("/mainpanel", false, false);
                    break;
            }

        }

    }
}
