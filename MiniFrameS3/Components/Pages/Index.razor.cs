/*
 * Runs the app's login screen: it checks and stores the user's credentials, starts a password
 * reset, and handles logout. On start it marks the app as being in the login module, logs out when
 * the query asks for it, prefills the form from saved preferences and loads an info message from a
 * service. The login and logout handlers open and close the shared agenda and system database
 * connections on BaseApplication and set its IsLogin flag. Saved credentials live in preferences
 * under keys starting with "LastLogin:", and the password goes through SavedLoginHelper on both
 * save and load.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Newtonsoft.Json.Linq;
using MiniFrameS3.Components.Shared;
using System.Globalization;
using System.Net.Http.Json;
using Microsoft.Maui.Storage;
using System.Data.Common;

namespace MiniFrameS3.Components.Pages;

[Route("/")]
public partial class Index : BaseAppPage
{

    [Inject] IJSRuntime JsRuntime { get; set; }
    [Inject] NavigationManager navManager { get; set; }

    /// <summary>
    /// Filled from the "logout" query parameter. Only the value "1" triggers a logout, and only
    /// while a user is logged in.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "logout")]
    public string LogOutValue { get; set; } = string.Empty;

    public string LoginName { get; set; } = string.Empty;
    public string LoginPwd { get; set; } = string.Empty;
    public string ForgotPasswordEmail { get; set; } = string.Empty;
    public string ServiceCommand { get; set; } = string.Empty;
    public bool RememberLoginChecked { get; set; } = false;
    public bool ShowServiceCommand { get; set; } = false;
    public bool DEMOVersionChecked { get; set; } = false;
    public bool ShowWelcomeInfoPanel { get; set; } = false;
    public bool ShowForgotPassword { get; set; } = false;
    string priceListText = string.Empty;
    string mainScreenInfoMessage = string.Empty;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        BaseApplication.AppModuleType = AppModuleTypeEnum.Login;

        // The logout runs before the saved values are loaded, so the form is refilled from
        // preferences after LogoutClick has cleared the fields.
        if (LogOutValue == "1" && BaseApplication.IsLogin)
        {
            await LogoutClick();
        }

        LoadLastLoginValues();
        // This call is not awaited, so initialization finishes before the message arrives. The
        // method re-renders the page itself once the request ends.
        GetMainScreenInfoMessage();
    }

    async Task GetMainScreenInfoMessage()
    {
        try
        {
            // If the request fails, the message keeps its previous value, which starts empty, and
            // the page still re-renders.
            mainScreenInfoMessage = await new HttpClient().GetStringAsync(BaseApplication.GetServiceURL("https://info.example/api/getdocument?doctype=mainscreeninfomessage_html"));
        }
        catch
        {
        }

        StateHasChanged();
    }

    /// <summary>
    /// Returns true when loading finishes without an exception. A stored flag that
    /// Convert.ToBoolean cannot parse throws, so RememberLoginChecked stays false, the name and
    /// password are not loaded, and the method returns false.
    /// </summary>
    bool LoadLastLoginValues()
    {
        bool rslt = false;
        try
        {

            string LoadedValue = string.Empty;

            string TAGOwner = "LastLogin";
            LoadedValue = Preferences.Get(string.Format("{0}:RememberLoginChecked", TAGOwner), string.Empty);
            if (!string.IsNullOrEmpty(LoadedValue))
            {
                RememberLoginChecked = Convert.ToBoolean(LoadedValue, System.Globalization.CultureInfo.InvariantCulture);
            }

            // The name and password are read only when the stored flag is true.
            // SaveLastLoginValues writes empty strings for them whenever the flag is false.
            if (RememberLoginChecked == true)
            {
                SavedLoginHelper savedLoginHelper = new SavedLoginHelper();
                LoginName = Preferences.Get(string.Format("{0}:LoginName", TAGOwner), string.Empty);
                LoadedValue = Preferences.Get(string.Format("{0}:LoginPwd", TAGOwner), string.Empty);
                LoginPwd = savedLoginHelper.DecryptLoginPwd(LoadedValue);
            }

            rslt = true;
        }
        catch
        {
        }
        return rslt;
    }

    async Task ChangeForgotPasswordEmailClick()
    {
        // An empty address leaves the panel open and makes no request.
        if (string.IsNullOrEmpty(ForgotPasswordEmail))
        {
            return;
        }

        ShowProgress();
        // The base URL is cleared first, so the check below only passes if GetBaseURL sets a new
        // value for this email.
        BaseApplication.BaseURL = string.Empty;
        if (await GetBaseURL(ForgotPasswordEmail, false, true) == false)
        {
            HideProgress();
            ShowForgotPassword = false;
            StateHasChanged();
            return;
        }

        if (!string.IsNullOrEmpty(BaseApplication.BaseURL))
        {

            BaseApplication.ErrorMessageText = string.Empty;

            try
            {
                var client = new HttpClient();
                // The email is escaped before it goes into the query. The response is not read,
                // and errors are ignored, so the panel closes the same way whether the request
                // worked or not.
                var responseString = await client.GetStringAsync($"{BaseApplication.BaseURL}/forgotpassword?email={Uri.EscapeDataString(ForgotPasswordEmail)}");
            }
            catch
            {
            }
        }

        HideProgress();
        ShowForgotPassword = false;
        StateHasChanged();
    }

    bool SaveLastLoginValues()
    {
        bool rslt = false;

        try
        {
            string TAGOwner = "LastLogin";
            // Convert.ToString with the invariant culture writes "True" or "False", which is the
            // form LoadLastLoginValues parses back.
            Preferences.Set(string.Format("{0}:RememberLoginChecked", TAGOwner), Convert.ToString(RememberLoginChecked, CultureInfo.InvariantCulture));

            // When remember is unchecked, empty strings replace any name and password saved
            // before, which clears them.
            string valLoginName = RememberLoginChecked ? LoginName : string.Empty;
            string valLoginPwd = string.Empty;

            if (RememberLoginChecked == true)
            {
                SavedLoginHelper savedLoginHelper = new SavedLoginHelper();
                valLoginPwd = savedLoginHelper.EncryptLoginPwd(LoginPwd);
            }

            Preferences.Set(string.Format("{0}:LoginName", TAGOwner), valLoginName);
            Preferences.Set(string.Format("{0}:LoginPwd", TAGOwner), valLoginPwd);

            rslt = true;
        }
        catch
        {
        }

        return rslt;
    }

    async Task MainButtonClick(int ButtonNumber)
    {
        // Only button number 2 is handled. Any other number does nothing.
        if (ButtonNumber == 2)
        {
            navManager.NavigateTo($"/registernewaccount");
        }
    }

    void FirstRunQuestionClick()
    {
        ShowWelcomeInfoPanel = true;
        StateHasChanged();
    }

    void ShowServiceCommandClick()
    {
        // The service command field can only be revealed while the forgot-password panel is open.
        if (!ShowForgotPassword)
        {
            return;
        }

        ShowServiceCommand = true;
        StateHasChanged();
    }

    async Task LoginClick()
    {
        if (!BaseApplication.InternetIsAvailable)
        {
            ShowErrorMessage("Tato akce vyžaduje připojení k internetu, které momentálně není k dispozici. Zkontrolujte stav vašeho zařízení.");
            StateHasChanged();
            return;
        }

        // The DEMO flag is set before the checks because the password check below is skipped in
        // DEMO mode.
        BaseApplication.DEMOVersion = DEMOVersionChecked;

        // The only check on the address is that it contains "@".
        if (string.IsNullOrEmpty(LoginName) || !LoginName.Contains("@"))
        {
            ShowAnyMessage("Je nutné zadat platnou e-mailovou adresu.");
            return;
        }

        if (!BaseApplication.DEMOVersion && string.IsNullOrEmpty(LoginPwd))
        {
            ShowAnyMessage("Je nutné zadat heslo.");
            return;
        }

        BaseApplication.LoginName = LoginName;
        BaseApplication.LoginPwd = LoginPwd;
        BaseApplication.DoNotShowAccountScreenMessageInfoText = false;
        BaseApplication.ServiceCommand = string.Empty;
        // A command typed into the service field is used only if that field is currently shown.
        // Otherwise the command is left empty.
        if (ShowServiceCommand)
        {
            BaseApplication.ServiceCommand = ServiceCommand;
        }

        #region  service commands

        // The match ignores case. The delete runs before the login attempt, and the login goes
        // ahead whatever the result.
        if (BaseApplication.ServiceCommand.ToLower() == "deletedball")
        {
            string resMsg = string.Empty;
            if (MakeDeleteDbAll(out resMsg))
            {
                await ShowMessage("Vymazání všech lokálních databází a nastavení bylo dokončeno.");
            }
            else
            {
                await ShowMessage($"Při odstraňování lokálních databází a nastavení došlo k chybě. {resMsg}");
            }
        }

        #endregion

        if (!await MakeLogin())
        {
            #region close the sql agenda database connection

            // A failed login closes and releases any agenda connection left open, so the next
            // attempt starts without one.
            if (BaseApplication.AgendaConnection != null)
            {
                await BaseApplication.AgendaConnection.CloseAsync();
                BaseApplication.AgendaConnection = null;
            }

            #endregion

            BaseApplication.IsLogin = false;

            HideProgress();
            return;
        }

        ShowProgress();

        BaseApplication.IsLogin = true;
        // The credentials are saved only after a successful login, so a failed attempt never
        // overwrites the stored values.
        SaveLastLoginValues();

        #region open the sql agenda database connection
        await ConnectAgendaDatabase();

        #endregion

        // The worker is built after the agenda database is connected and before the app moves to
        // the main panel.
        BaseApplication.S3APIWorker = BuildGraphQLS3APIWorker();

        HideProgress();

        navManager.NavigateTo($"/mainpanel");
        StateHasChanged();

    }
    #region ForgotPasswordClick
    void ForgotPasswordClick()
    {
        ShowForgotPassword = true;
        StateHasChanged();
    }
    #endregion

    async Task LogoutClick()
    {
        BaseApplication.IsLogin = false;

        BaseApplication.AppModuleType = AppModuleTypeEnum.Login;

        #region close the sql agenda database connection

        if (BaseApplication.AgendaConnection != null)
        {
            await BaseApplication.AgendaConnection.CloseAsync();
            BaseApplication.AgendaConnection = null;
        }

        #endregion

        #region close the sql system database connection

        // The system connection is closed here as well. A failed login in LoginClick only closes
        // the agenda connection.
        if (BaseApplication.SystemConnection != null)
        {
            await BaseApplication.SystemConnection.CloseAsync();
            BaseApplication.SystemConnection = null;
        }

        #endregion

        // Remembered credentials are kept on the page and in BaseApplication so the form stays
        // filled after logout.
        if (!RememberLoginChecked)
        {
            BaseApplication.LoginName = string.Empty;
            BaseApplication.LoginPwd = string.Empty;
            LoginName = BaseApplication.LoginName;
            LoginPwd = BaseApplication.LoginPwd;
        }
        ShowForgotPassword = false;
        MakeNewRefreshBaseAppRoutinesSign();
        StateHasChanged();
    }
}
