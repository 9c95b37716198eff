using Bunit;
using Microsoft.Data.Sqlite;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json.Linq;

namespace MiniFrameS3.Tests
{
    /// <summary>The online jobs against the account server stand-in (sample users of stubs/Servers/accounts.json).</summary>
    public class AccountServerTests
    {
        /// <summary>
        /// Online steps run through the account server process, so the waits below allow 15 seconds
        /// instead of bUnit's default timeout.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Returns only once the main panel shows the logged-in user. A login that ends anywhere
        /// else, such as the account card or an error, fails here after Wait.
        /// </summary>
        private static IRenderedComponent<Routes> LoginToMainPanel(TestApp App, string Email, string Password)
        {
            var cut = App.LoginOnline(Email, Password);
            cut.WaitForAssertion(() => Assert.Contains("Přihlášený uživatel", cut.Markup), Wait);
            return cut;
        }

        /// <summary>
        /// The card counts as open once its update interval field exists. The tests change its
        /// fields only after that.
        /// </summary>
        private static void OpenAccountCard(IRenderedComponent<Routes> Cut)
        {
            TestApp.Click(Cut, "Nastavení aplikace");
            Cut.WaitForElement("#autoupdateinterval", Wait);
        }

        /// <summary>
        /// Saving has finished when the app is back on /mainpanel. The asserts that follow read the
        /// saved values, so they must wait for this.
        /// </summary>
        private static void SaveAccountCard(TestApp App, IRenderedComponent<Routes> Cut)
        {
            TestApp.Click(Cut, "Uložit");
            Cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", App.Navigation.Uri), Wait);
        }

        /// <summary>
        /// ExecuteScalar gives the first column of the first row, or null when no row matches.
        /// SQLite integers come back as long, which is why the asserts compare with 24L and 41L.
        /// </summary>
        private static object QueryScalar(SqliteConnection Connection, string Sql)
        {
            using var cmd = Connection.CreateCommand();
            cmd.CommandText = Sql;
            return cmd.ExecuteScalar();
        }

        [Fact]
        public void J1_OnlineLoginOpensTheMainPanelWhoseTilesAnswerWithTheLicenceMessage()
        {
            using var app = new TestApp();
            // Using declarations dispose in reverse order, so the server is disposed before the
            // app.
            using var server = new AccountServerProcess();
            var cut = LoginToMainPanel(app, "jan.novak@example.com", "Heslo123");

            Assert.EndsWith("/mainpanel", app.Navigation.Uri);
            Assert.Contains("Vzorová agenda 2025", cut.Markup);
            Assert.True(File.Exists(BaseApplication.AgendaDBFileName));

            TestApp.Click(cut, "Adresář firem");
            cut.WaitForAssertion(() => Assert.Contains("nemáte zakoupenou licenci", cut.Markup), Wait);
        }

        [Fact]
        public void J1_FirstLoginOfAnAccountWithoutAPIKeysOpensTheAccountCard()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = app.LoginOnline("marie.nova@example.com", "Heslo321");

            // This account has no API keys, so its login ends on /accountcard rather than the main
            // panel. That is why LoginToMainPanel is not used here.
            cut.WaitForAssertion(() => Assert.EndsWith("/accountcard", app.Navigation.Uri), Wait);
            cut.WaitForAssertion(() => Assert.Contains("Vítejte v aplikaci", cut.Markup), Wait);
        }

        [Fact]
        public void AWrongPasswordShowsTheServersMessage()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = app.LoginOnline("jan.novak@example.com", "Heslo999");

            cut.WaitForAssertion(() => Assert.Contains("Nesprávný přihlašovací e-mail nebo heslo.", cut.Markup), Wait);
            // A refused login must leave the app logged out and on the start page.
            Assert.False(BaseApplication.IsLogin);
            Assert.EndsWith("/", app.Navigation.Uri);
        }

        [Fact]
        public void Status5WipesTheLocalDatabases()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            // The extra file exists before login. The test therefore also checks that every *.db
            // in the app folder is removed, not only the ones the login opened.
            File.WriteAllText(Path.Combine(app.AppData, "agenda_old.db"), string.Empty);
            var cut = app.LoginOnline("petr.dvorak@example.com", "Heslo789");

            cut.WaitForAssertion(() => Assert.Contains("zablokován", cut.Markup), Wait);
            // The message shows before the databases are deleted.
            cut.WaitForAssertion(() => Assert.Empty(Directory.GetFiles(app.AppData, "*.db")), Wait);
        }

        [Fact]
        public void J4_ForgotPasswordSendsTheEmailToTheServer()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = app.Open("/");
            cut.WaitForElement("input[name=loginname]");

            TestApp.Click(cut, "Zapomenuté heslo");
            cut.WaitForElement("input[name=forgotpasswordemail]");
            cut.InvokeAsync(() => cut.Find("input[name=forgotpasswordemail]").Input("eva.svobodova@example.com"));
            TestApp.Click(cut, "Odeslat");

            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("input[name=forgotpasswordemail]")), Wait);
            Assert.Equal("eva.svobodova@example.com", (string)JObject.Parse(File.ReadAllText(server.DataFile)).SelectToken("ForgotPasswordRequests[0].Email"));
        }

        [Fact]
        public void J5_TheLoginScreenShowsTheServersMessageAndTheFirstRunPanel()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = app.Open("/");

            cut.WaitForAssertion(() => Assert.Contains("Servis serveru proběhne v sobotu", cut.Markup), Wait);
            TestApp.Click(cut, "Jste zde poprvé?");
            cut.WaitForAssertion(() => Assert.Contains("Jak začít", cut.Markup));
        }

        [Fact]
        public void J7_NewRegistrationOpensTheRegistrationForm()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = app.Open("/");
            cut.WaitForElement("input[name=loginname]");

            TestApp.Click(cut, "Nová registrace");

            cut.WaitForAssertion(() => Assert.Contains("Registrace nové firmy", cut.Markup), Wait);
            Assert.EndsWith("/registernewaccount", app.Navigation.Uri);
        }

        private static IRenderedComponent<Routes> OpenRegistration(TestApp App)
        {
            var cut = App.Open("/registernewaccount");
            cut.WaitForElement("input[name=nazevfirmy]", Wait);
            return cut;
        }

        private static void Register(IRenderedComponent<Routes> cut, string Email)
        {
            cut.InvokeAsync(() => cut.Find("input[name=nazevfirmy]").Input("Pekárna U Mlýna s.r.o."));
            cut.InvokeAsync(() => cut.Find("input[name=ico]").Input("24681357"));
            cut.InvokeAsync(() => cut.Find("input[name=loginname]").Input(Email));
            cut.InvokeAsync(() => cut.Find("input[name=username]").Input("Karel Mlynář"));
            TestApp.Click(cut, "Registrovat");
        }

        [Fact]
        public void J9_RegistrationShowsTheTermsAndLeadsToTheConfirmation()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenRegistration(app);
            TestApp.Click(cut, "smluvními obchodními podmínkami");
            cut.WaitForAssertion(() => Assert.Contains("Tyto obchodní podmínky (vzor)", cut.Markup));

            Register(cut, "karel@mlyn.example");

            cut.WaitForAssertion(() => Assert.Contains("Na e-mail <b>karel@mlyn.example</b>", cut.Markup), Wait);
            // The confirmation page takes the registered e-mail from its query string.
            Assert.EndsWith("/successregister?email=karel@mlyn.example", app.Navigation.Uri);
        }

        [Fact]
        public void J9_AnEmailAlreadyRegisteredShowsTheServersError()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenRegistration(app);
            Register(cut, "jan.novak@example.com");

            cut.WaitForAssertion(() => Assert.Contains("Tento e-mail je již registrován.", cut.Markup), Wait);
            // A refused registration keeps the user on the form.
            Assert.EndsWith("/registernewaccount", app.Navigation.Uri);
        }

        [Fact]
        public void J10_TheConfirmationReturnsToTheLoginScreen()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = app.Open("/successregister?email=karel@mlyn.example");
            Assert.Contains("karel@mlyn.example", cut.Markup);

            TestApp.Click(cut, "OK");

            cut.WaitForElement("input[name=loginname]");
            // OK returns to the base address, which is the login screen.
            Assert.Equal(app.Navigation.BaseUri, app.Navigation.Uri);
        }

        [Fact]
        public void J59_CompanyDataSavedByTheAdminComeBackAtTheNextLogin()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = LoginToMainPanel(app, "jan.novak@example.com", "Heslo123");
            OpenAccountCard(cut);

            cut.InvokeAsync(() => cut.Find("#nazevfirmy").Change("Vzorová firma a.s."));
            SaveAccountCard(app, cut);
            TestApp.Click(cut, "Odhlásit");
            // LoginInfo is cleared here, so the company name checked after the second login can
            // only come from the server.
            BaseApplication.LoginInfo = null;
            TestApp.SignIn(cut, "jan.novak@example.com", "Heslo123");

            cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", app.Navigation.Uri), Wait);
            Assert.Equal("Vzorová firma a.s.", BaseApplication.LoginInfo.NazevFirmy);
        }

        [Fact]
        public void J61_TheAccessIDEnteredByAUserIsKeptForTheNextLogin()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = LoginToMainPanel(app, "eva.svobodova@example.com", "Heslo456");
            OpenAccountCard(cut);

            // Spaces and lower case are entered on purpose. The Access ID read back after the next
            // login is trimmed and upper-cased: A1B2C3D4.
            cut.InvokeAsync(() => cut.Find("#accessid").Change(" a1b2c3d4 "));
            SaveAccountCard(app, cut);
            TestApp.Click(cut, "Odhlásit");
            TestApp.SignIn(cut, "eva.svobodova@example.com", "Heslo456");

            cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", app.Navigation.Uri), Wait);
            Assert.Equal("A1B2C3D4", BaseApplication.AccessID);
        }

        [Fact]
        public void J62_InDEMOTheUpdateIntervalAndMobileDataOptionAreSavedLocally()
        {
            // There is no server process in this test. The DEMO login keeps these settings in
            // LocalAccount of the system database.
            using var app = new TestApp();
            var cut = app.LoginDemo();
            OpenAccountCard(cut);

            cut.InvokeAsync(() => cut.Find("#autoupdateinterval").Change("24"));
            cut.InvokeAsync(() => cut.Find("#ignoreautoupdateonmobiledata").Change(true));
            SaveAccountCard(app, cut);

            // The WHERE clause also checks the checkbox, so the row is found only when both values
            // were saved.
            Assert.Equal(24L, QueryScalar(BaseApplication.SystemConnection, "SELECT AutoUpdateInterval FROM LocalAccount WHERE IgnoreAutoUpdateOnMobileData = 1"));
        }

        [Fact]
        public void J63_TheVSCounterIsSavedInTheAgendasCartSettings()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = LoginToMainPanel(app, "eva.svobodova@example.com", "Heslo456");
            OpenAccountCard(cut);

            cut.InvokeAsync(() => cut.Find("#vshodnotacitace").Change("41"));
            SaveAccountCard(app, cut);

            // The VS counter is read from the agenda database, not from the system one.
            Assert.Equal(41L, QueryScalar(BaseApplication.AgendaConnection, "SELECT VSHodnotaCitace FROM KosikSettings"));
        }

        private static IRenderedComponent<Routes> OpenLicenseInfo(TestApp App)
        {
            var cut = LoginToMainPanel(App, "jan.novak@example.com", "Heslo123");
            TestApp.Click(cut, "Informace o licenci a podpoře");
            cut.WaitForAssertion(() => Assert.Contains("Licenční informace", cut.Markup), Wait);
            return cut;
        }

        [Fact]
        public void J64_TheLicenceInfoShowsTheServersPriceList()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenLicenseInfo(app);

            Assert.Contains("990 Kč/měsíc", cut.Markup);
            Assert.Contains("Chci objednat jiný tarif", cut.Markup);
        }

        [Fact]
        public void J65_AnOrderOfAnotherTariffIsSentAndTheLicenceStays()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenLicenseInfo(app);

            TestApp.Click(cut, "Chci objednat jiný tarif");
            cut.WaitForElement("#nazevtarifu");
            TestApp.Click(cut, "Odeslat objednávku");

            cut.WaitForAssertion(() => Assert.Contains("Objednávka byla úspěšně odeslána.", cut.Markup), Wait);
            // The order reaches the server with the tariff Premium. The licence of the logged-in
            // account stays an empty string.
            Assert.Equal("Premium", (string)JObject.Parse(File.ReadAllText(server.DataFile)).SelectToken("Orders[0].NazevTarifu"));
            Assert.Equal(string.Empty, BaseApplication.LoginInfo.LicTypeName);
        }

        [Fact]
        public void J65_AnOrderWithoutICOShowsTheMessage()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenLicenseInfo(app);

            TestApp.Click(cut, "Chci objednat jiný tarif");
            cut.WaitForElement("#ico");
            // With IČO emptied, sending the order must bring up the IČO message.
            cut.InvokeAsync(() => cut.Find("#ico").Change(string.Empty));
            TestApp.Click(cut, "Odeslat objednávku");

            cut.WaitForAssertion(() => Assert.Contains("Je nutné vyplnit kolonku IČO.", cut.Markup));
        }
    }
}
