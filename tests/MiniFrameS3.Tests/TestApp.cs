using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MiniFrameS3.Tests
{
    /// <summary>
    /// The app as the program joins it: the device stand-ins on a fresh app-data folder, the
    /// app's state as at start, and its router rendered at a URL.
    /// </summary>
    public sealed class TestApp : IDisposable
    {
        public BunitContext Context { get; } = new BunitContext();

        public string AppData { get; } = Path.Combine(Path.GetTempPath(), "miniframe-tests", Guid.NewGuid().ToString("N"));

        public TestApp()
        {
            MauiHost.DeviceServices.Install(this.AppData);
            ResetApplicationState();
            this.Context.JSInterop.Mode = JSRuntimeMode.Loose;
        }

        public NavigationManager Navigation => this.Context.Services.GetRequiredService<NavigationManager>();

        /// <summary>Renders the router at the URL.</summary>
        public IRenderedComponent<Routes> Open(string Url)
        {
            this.Navigation.NavigateTo(Url);
            return this.Context.Render<Routes>();
        }

        /// <summary>Logs in with the DEMO checkbox, as a user does, and waits for the main panel.</summary>
        public IRenderedComponent<Routes> LoginDemo(string Email = "demo@example.com")
        {
            var cut = this.Open("/");
            cut.WaitForElement("input[name=loginname]");
            cut.InvokeAsync(() => cut.Find("input[name=loginname]").Input(Email));
            cut.InvokeAsync(() => cut.Find("#demoversion").Change(true));
            Click(cut, "Přihlásit se");
            cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", this.Navigation.Uri), TimeSpan.FromSeconds(10));
            cut.WaitForAssertion(() => Assert.Contains("Přihlášený uživatel", cut.Markup), TimeSpan.FromSeconds(10));
            return cut;
        }

        /// <summary>Clicks the first button or link whose text is the caption.</summary>
        public static void Click(IRenderedComponent<Routes> Cut, string Caption)
        {
            Cut.InvokeAsync(() => Cut.FindAll("button, a").First(e => e.TextContent.Trim() == Caption).Click());
        }

        /// <summary>Clicks a tab or a row: the last (innermost) div or span whose text is the caption.</summary>
        public static void Tap(IRenderedComponent<Routes> Cut, string Text)
        {
            Cut.InvokeAsync(() => Cut.FindAll("div, span").Last(e => e.TextContent.Trim() == Text).Click());
        }

        /// <summary>The main panel's "Historie košíku" tile.</summary>
        public void OpenHistory(IRenderedComponent<Routes> Cut)
        {
            Cut.InvokeAsync(() => this.Navigation.NavigateTo("/mainpanel"));
            Cut.WaitForAssertion(() => Assert.Contains("Přihlášený uživatel", Cut.Markup), TimeSpan.FromSeconds(20));
            Click(Cut, "Historie košíku");
            Cut.WaitForAssertion(() => Assert.Contains("Najít", Cut.Markup), TimeSpan.FromSeconds(20));
        }

        /// <summary>The document numbers of the document list's rows.</summary>
        public static string[] Rows(IRenderedComponent<Routes> Cut)
        {
            return Cut.FindAll(".working-container > .grid-container > div[class^=list-grid-record] span[style*=border-radius]").Select(e => e.TextContent).Where(t => t.Length == 8).ToArray();
        }

        /// <summary>Taps the document list's row of the document number.</summary>
        public static void ClickRow(IRenderedComponent<Routes> Cut, string CisloDokladu)
        {
            Cut.InvokeAsync(() => Cut.FindAll(".working-container > .grid-container > div[class^=list-grid-record]").First(e => e.TextContent.Contains(CisloDokladu)).Click());
        }

        /// <summary>Runs the SQL on the agenda database, with $value as its parameter when given; returns the first column of the first row.</summary>
        public static object Scalar(string Sql, object Value = null)
        {
            using var cmd = BaseApplication.AgendaConnection.CreateCommand();
            cmd.CommandText = Sql;
            if (Value != null)
                cmd.Parameters.AddWithValue("$value", Value);
            return cmd.ExecuteScalar();
        }

        /// <summary>The static state the app starts with.</summary>
        public static void ResetApplicationState()
        {
            // The connections are let go, not closed: a page's query may still be running on them.
            BaseApplication.SystemConnection = null;
            BaseApplication.AgendaConnection = null;
            BaseApplication.LoginInfo = null;
            BaseApplication.IsLogin = false;
            BaseApplication.DEMOVersion = false;
            BaseApplication.ServiceAddress = AccountServerProcess.NoServer;
            BaseApplication.BaseURL = string.Empty;
            BaseApplication.LoginName = string.Empty;
            BaseApplication.LoginPwd = string.Empty;
            BaseApplication.AccessID = string.Empty;
            BaseApplication.ServiceCommand = string.Empty;
            BaseApplication.AppModuleType = AppModuleTypeEnum.Login;
            BaseApplication.CurrentCallBackObject = null;
            BaseApplication.AnyMessageText = string.Empty;
            BaseApplication.ErrorMessageText = string.Empty;
            BaseApplication.NavigateURLAfterErrorMessageText = string.Empty;
            BaseApplication.DownloadDataIsProgress = false;
            BaseApplication.DownloadDataIsProgressWithTextAndCancel = string.Empty;
            BaseApplication.CancelFlag = false;
            BaseApplication.DoNotShowAccountScreenMessageInfoText = false;
            BaseApplication.DoNotShowFirstAccountSettings = false;
            BaseApplication.AutoUpdateInterval = 6;
            BaseApplication.IgnoreAutoUpdateOnMobileData = false;
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        }

        public void Dispose()
        {
            this.Context.Dispose();
            ResetApplicationState();
            Directory.Delete(this.AppData, true);
        }

        /// <summary>
        /// Ends the app as a stop of the host does (renderer and state gone) and starts a new one
        /// on the same app-data folder; the caller disposes the returned context.
        /// </summary>
        public BunitContext Restart()
        {
            this.Context.Dispose();
            ResetApplicationState();
            var Result = new BunitContext();
            Result.JSInterop.Mode = JSRuntimeMode.Loose;
            return Result;
        }

        /// <summary>The app as MauiProgram builds it, in its window as the host opens it; returns the page.</summary>
        public static Microsoft.Maui.Controls.Page CreateApplication()
        {
            return MauiHost.DeviceWindow.Open(MauiProgram.CreateMauiApp().Services.GetRequiredService<Microsoft.Maui.IApplication>());
        }

        /// <summary>Logs in online with e-mail and password, as a user does; where it leads is the caller's to wait for.</summary>
        public IRenderedComponent<Routes> LoginOnline(string Email, string Password)
        {
            var cut = this.Open("/");
            SignIn(cut, Email, Password);
            return cut;
        }

        /// <summary>Logs in online and types the account's Přístupové ID on the account card, as a user does.</summary>
        public IRenderedComponent<Routes> LoginWithAccessID(string Email = "jan.novak@example.com", string Password = "Heslo123", string AccessID = "A1B2C3D4")
        {
            TimeSpan wait = TimeSpan.FromSeconds(15);
            var cut = this.LoginOnline(Email, Password);
            cut.WaitForAssertion(() => Assert.Contains("Přihlášený uživatel", cut.Markup), wait);
            Click(cut, "Nastavení aplikace");
            cut.WaitForElement("#accessid", wait);
            cut.InvokeAsync(() => cut.Find("#accessid").Change(AccessID));
            Click(cut, "Uložit");
            cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", this.Navigation.Uri), wait);
            return cut;
        }

        /// <summary>Fills in and sends the login form the router shows.</summary>
        public static void SignIn(IRenderedComponent<Routes> Cut, string Email, string Password)
        {
            Cut.WaitForElement("input[name=loginpwd]");
            Cut.InvokeAsync(() => Cut.Find("input[name=loginname]").Input(Email));
            Cut.InvokeAsync(() => Cut.Find("input[name=loginpwd]").Input(Password));
            Click(Cut, "Přihlásit se");
        }
    }
}
