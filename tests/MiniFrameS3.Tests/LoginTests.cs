/*
 * Drives the login page through bUnit, from start-up to logout. Each test builds a TestApp,
 * renders Routes at a path and acts on it through UI events. It then checks the markup, the
 * navigation URI, the database files, the Preferences store and BaseApplication's static state.
 * EnterServiceCommand reaches the service-command field by way of the forgotten-password and
 * welcome panels. SubmitDemoLogin finishes a DEMO login and waits for the main panel, so a command
 * typed before it takes effect on that login.
 */
using Bunit;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.Storage;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;

namespace MiniFrameS3.Tests
{
    public class LoginTests
    {
        [Fact]
        public void Start_MauiProgramGivesTheWebViewWithRoutesAtApp()
        {
            // The result of CreateApplication is cast to a ContentPage, so the cast throws if
            // start-up returns another page type; the web view must then be that page's direct
            // content.
            var page = (Microsoft.Maui.Controls.ContentPage)TestApp.CreateApplication();
            var webView = Assert.IsType<BlazorWebView>(page.Content);

            var root = Assert.Single(webView.RootComponents);
            Assert.Equal("#app", root.Selector);
            Assert.Equal(typeof(Routes), root.ComponentType);
            // HostPage is a path relative to the output folder, so the file has to be copied next
            // to the test assembly for this check to pass.
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, webView.HostPage)));
        }

        [Fact]
        public void J2_DemoLoginOpensTheMainPanelWithTheDemoAgenda()
        {
            using var app = new TestApp();
            var cut = app.LoginDemo();

            Assert.Contains("Fiktivní agenda s.r.o.", cut.Markup);
            Assert.Contains("Adresář firem", cut.Markup);
            // The DEMO login leaves the agenda database file on disk, which this assertion relies
            // on.
            Assert.True(File.Exists(BaseApplication.AgendaDBFileName));
        }

        [Fact]
        public void J3_RememberedLoginIsPrefilledAfterARestart()
        {
            using var app = new TestApp();
            var cut = app.Open("/");
            cut.WaitForElement("#rememberlogin");
            // The remember box is ticked before the login, so the name is stored by that login;
            // the change runs through InvokeAsync on the renderer's dispatcher.
            cut.InvokeAsync(() => cut.Find("#rememberlogin").Change(true));
            SubmitDemoLogin(app, cut, "anna@example.com");

            using var restarted = app.Restart();
            // The restarted instance renders Routes anew, so the prefilled name and the ticked box
            // can only come from stored data, not from the earlier component.
            var login = restarted.Render<Routes>();

            login.WaitForAssertion(() => Assert.Equal("anna@example.com", login.Find("input[name=loginname]").GetAttribute("value")));
            Assert.True(login.Find("#rememberlogin").HasAttribute("checked"));
        }

        [Fact]
        public void J6_MakevacuumVacuumsTheDatabasesOnLogin()
        {
            using var app = new TestApp();
            var cut = app.Open("/");
            EnterServiceCommand(cut, "makevacuum");
            // The command is only typed into its field; the login that follows carries it out.
            SubmitDemoLogin(app, cut, "demo@example.com");

            // A new database counts as vacuumed today: the date is written only by a VACUUM.
            Assert.NotEmpty(Preferences.Get("LastVacuum:system.db", string.Empty));
            Assert.NotEmpty(Preferences.Get("LastVacuum:agenda_DEMO.db", string.Empty));
        }

        [Fact]
        public void J6_DeletedballDeletesTheDatabasesAndSettingsBeforeTheLogin()
        {
            TestApp.CreateApplication();
            using var app = new TestApp();
            var cut = app.LoginDemo();
            TestApp.Click(cut, "Odhlásit");
            // A stray database file and its vacuum key are planted after logout, so the test sees
            // the command remove files and settings it did not create itself.
            File.WriteAllText(Path.Combine(app.AppData, "stara.db"), string.Empty);
            Preferences.Set("LastVacuum:stara.db", "1");
            EnterServiceCommand(cut, "deletedball");
            cut.InvokeAsync(() => cut.Find("input[name=loginname]").Input("demo@example.com"));
            cut.InvokeAsync(() => cut.Find("#demoversion").Change(true));

            // The device's alert tells of the deletion; the login then goes on with new databases.
            TestApp.Click(cut, "Přihlásit se");
            // Deleting and recreating the databases makes this login slower, hence the ten-second
            // wait.
            cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", app.Navigation.Uri), TimeSpan.FromSeconds(10));
            Assert.False(File.Exists(Path.Combine(app.AppData, "stara.db")));
            Assert.False(Preferences.ContainsKey("LastVacuum:stara.db"));
            Assert.True(File.Exists(BaseApplication.SystemDBFileName));
        }

        [Fact]
        public void J8_LogoutClosesTheConnectionsClearsTheFieldsAndModulesSendBack()
        {
            using var app = new TestApp();
            var cut = app.LoginDemo();

            TestApp.Click(cut, "Odhlásit");

            // Logout lands on the root with logout=1, and the login name field is then emptied.
            cut.WaitForAssertion(() => Assert.EndsWith("/?logout=1", app.Navigation.Uri));
            cut.WaitForAssertion(() => Assert.Equal(string.Empty, cut.Find("input[name=loginname]").GetAttribute("value")));
            Assert.Null(BaseApplication.SystemConnection);
            Assert.Null(BaseApplication.AgendaConnection);

            // With no one logged in, a page behind the login sends back to the root instead of
            // opening.
            cut.InvokeAsync(() => app.Navigation.NavigateTo("/helpcard"));
            cut.WaitForAssertion(() => Assert.Equal("http://localhost/", app.Navigation.Uri));
        }

        [Fact]
        public void J66_HelpTileOpensTheHelpAndMenuReturns()
        {
            using var app = new TestApp();
            var cut = app.LoginDemo();

            TestApp.Click(cut, "Nápověda");
            cut.WaitForAssertion(() => Assert.Contains("Bezpečnost dat", cut.Markup));
            Assert.EndsWith("/helpcard", app.Navigation.Uri);

            TestApp.Click(cut, "Menu");
            cut.WaitForAssertion(() => Assert.Contains("Přihlášený uživatel", cut.Markup));
        }

        [Fact]
        public void LoginNameWithoutAtShowsItsMessage()
        {
            using var app = new TestApp();
            var cut = app.Open("/");
            cut.WaitForElement("input[name=loginname]");
            // The name has no @, which the check rejects; the modal message appears and IsLogin
            // stays false.
            cut.InvokeAsync(() => cut.Find("input[name=loginname]").Input("demo.example.com"));

            TestApp.Click(cut, "Přihlásit se");

            cut.WaitForAssertion(() => Assert.Contains("Je nutné zadat platnou e-mailovou adresu.", cut.Find(".modal").TextContent));
            Assert.False(BaseApplication.IsLogin);
        }

        /// <summary>Opens "Zapomenuté heslo" and the welcome panel, taps "Vlastnosti" and types the command.</summary>
        private static void EnterServiceCommand(IRenderedComponent<Routes> Cut, string Command)
        {
            Cut.WaitForElement("input[name=loginname]");
            TestApp.Click(Cut, "Zapomenuté heslo");
            TestApp.Click(Cut, "Jste zde poprvé?");
            // The panel's paragraphs are matched by their exact text; First throws if none reads
            // "Vlastnosti".
            Cut.InvokeAsync(() => Cut.FindAll(".welcome-info-panel p").First(p => p.TextContent == "Vlastnosti").Click());
            Cut.WaitForElement("input[name=servicecommand]");
            Cut.InvokeAsync(() => Cut.Find("input[name=servicecommand]").Input(Command));
        }

        /// <summary>Types the e-mail, ticks the DEMO checkbox and logs in as LoginDemo does, on the page shown.</summary>
        private static void SubmitDemoLogin(TestApp App, IRenderedComponent<Routes> Cut, string Email)
        {
            Cut.InvokeAsync(() => Cut.Find("input[name=loginname]").Input(Email));
            Cut.InvokeAsync(() => Cut.Find("#demoversion").Change(true));
            TestApp.Click(Cut, "Přihlásit se");
            // Waiting for the main panel URI ensures the login has finished before the caller goes
            // on.
            Cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", App.Navigation.Uri), TimeSpan.FromSeconds(10));
        }
    }
}
