using Bunit;
using MiniFrameS3.Components;
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json.Linq;

namespace MiniFrameS3.Tests
{
    /// <summary>
    /// Agenda choice, S3 API keys and users, online against the account server and GraphQL API
    /// stand-ins (stubs/Servers: accounts.json, graphql/).
    /// </summary>
    public class AgendaUserTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        private static void OpenAgendaList(TestApp App, IRenderedComponent<Routes> Cut)
        {
            TestApp.Click(Cut, "Výběr agendy Money");
            Cut.WaitForAssertion(() => Assert.Contains("Seznam agend Money S3", Cut.Markup), Wait);
        }

        [Fact]
        public void J55_APickedAgendaOpensItsDatabaseAndComesBackAtTheNextLogin()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = app.LoginWithAccessID();
            OpenAgendaList(app, cut);
            Assert.Contains("Vzorová agenda 2024", cut.Markup);

            // Opens the search dialog, types the keyword and confirms, which filters the agenda
            // list.
            void Search(string Keyword)
            {
                cut.InvokeAsync(() => cut.Find("#bottom-navbar-button-search").Click());
                cut.WaitForElement("input[name=searchkeyword]");
                cut.InvokeAsync(() => cut.Find("input[name=searchkeyword]").Input(Keyword));
                cut.InvokeAsync(() => cut.Find(".modal-btn-ok").Click());
            }
            // A bracket or a wildcard inside the keyword is a plain character that no agenda name holds.
            Search("2024 [%");
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".list-grid-record, .list-grid-record2")), Wait);
            // A second press of the search button is expected to bring the full list back, with
            // agenda 2024, before the next search.
            cut.InvokeAsync(() => cut.Find("#bottom-navbar-button-search").Click());
            cut.WaitForAssertion(() => Assert.Contains("Vzorová agenda 2024", cut.Markup), Wait);
            Search("brno");
            cut.WaitForAssertion(() => Assert.DoesNotContain("Vzorová agenda 2024", cut.Markup));
            // After the brno search, the first .list-grid-record2 row is expected to be Pobočka
            // Brno.
            cut.InvokeAsync(() => cut.Find(".list-grid-record2").Click());

            cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", app.Navigation.Uri), Wait);
            cut.WaitForAssertion(() => Assert.Contains("Pobočka Brno", cut.Markup), Wait);
            // The opened agenda database file is named after the agenda's GUID.
            Assert.EndsWith("2f8e4d6c-7b5a-4c3d-9e1f-0a2b4c6d8e0f.db", BaseApplication.AgendaConnection.DataSource);
            TestApp.Click(cut, "Odhlásit");
            TestApp.SignIn(cut, "jan.novak@example.com", "Heslo123");
            cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", app.Navigation.Uri), Wait);
            // After logging in again, the last agenda picked comes back from the account server.
            Assert.Equal("Pobočka Brno", BaseApplication.LoginInfo.LastAgendaName);
        }

        [Fact]
        public void J60_TheAdminsAPIKeysGetANewAccessIDAndTheRebuiltWorkerReachesTheAPI()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = app.LoginOnline("marie.nova@example.com", "Heslo321");
            cut.WaitForElement("#s3apidomain", Wait);
            cut.InvokeAsync(() => cut.Find("#s3apidomain").Change("novafirma"));
            cut.InvokeAsync(() => cut.Find("#s3apiclientid").Change("nova-klient"));
            cut.InvokeAsync(() => cut.Find("#s3apiclientsecret").Change("nova-tajny-klic-S3API"));
            TestApp.Click(cut, "Uložit");

            cut.WaitForAssertion(() => Assert.Contains("bylo vám přiděleno nové Přístupové ID", cut.Markup), Wait);
            // The newly assigned Access ID is shown in the message.
            Assert.Contains(BaseApplication.AccessID, cut.Markup);
            string stored = (string)JObject.Parse(File.ReadAllText(server.DataFile)).SelectToken("Accounts[1].S3APIClientSecret");
            Assert.Equal("nova-tajny-klic-S3API", BaseApplication.APIHelper.DecodeClientSecretValue(stored, BaseApplication.AccessID));
            OpenAgendaList(app, cut);
            // The agenda of the new keys appears only if the worker uses the keys just saved.
            Assert.Contains("Nová firma 2025", cut.Markup);
        }

        [Fact]
        public void AWrongAccessIDIsReportedAsNotValid()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = app.LoginWithAccessID("eva.svobodova@example.com", "Heslo456", "FFFF0000");

            TestApp.Click(cut, "Výběr agendy Money");

            cut.WaitForAssertion(() => Assert.Contains("Přístupové ID není platné.", cut.Markup), Wait);
        }

        private static IRenderedComponent<Routes> OpenUserList(TestApp App)
        {
            var cut = App.LoginWithAccessID();
            TestApp.Click(cut, "Seznam uživatelů");
            cut.WaitForAssertion(() => Assert.Contains("eva.svobodova@example.com", cut.Markup), Wait);
            return cut;
        }

        private static void OpenUser(IRenderedComponent<Routes> Cut, string UserName)
        {
            Cut.InvokeAsync(() => Cut.FindAll(".list-grid-record, .list-grid-record2").First(e => e.TextContent.Contains(UserName)).Click());
            Cut.WaitForElement("#ar_kosik", Wait);
        }

        private static JToken StoredUser(AccountServerProcess Server, string LoginName)
        {
            // This is a JSONPath filter. SelectToken gives null when no user matches, which the
            // delete test relies on, and throws when more than one matches.
            return JObject.Parse(File.ReadAllText(Server.DataFile)).SelectToken($"Users[?(@.LoginName == '{LoginName}')]");
        }

        [Fact]
        public void J56_TheAdminSeesTheAccountsUsers()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenUserList(app);

            Assert.Contains("Petr Dvořák", cut.Markup);
            // A login of another account must not be listed.
            Assert.DoesNotContain("marie.nova@example.com", cut.Markup);
        }

        [Fact]
        public void J57_ANewUserIsSavedWithRightsAgendaFilterAndCartSettings()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenUserList(app);
            TestApp.Click(cut, "Nový uživatel");
            cut.WaitForElement("#ar_kosik", Wait);

            cut.InvokeAsync(() => cut.Find("#username").Change("Karel Nový"));
            cut.InvokeAsync(() => cut.Find("#loginname").Change("karel.novy@example.com"));
            cut.InvokeAsync(() => cut.Find("#ar_kosik").Change(false));
            // The types are entered with a space and in lower case. They are stored as OP1;OP2.
            cut.InvokeAsync(() => cut.Find("#moneytypyop").Change("op1; op2"));
            TestApp.Click(cut, "Filtr agend Money S3");
            // Unticking this agenda leaves the other two in VisibleAgendasIDs, each GUID in angle
            // brackets.
            cut.WaitForElement("#agenda9a4b6c8d-1e2f-4a3b-8c5d-7e9f0a1b2c3d", Wait).Change(false);
            TestApp.Click(cut, "OK");
            TestApp.Click(cut, "Uložit");

            cut.WaitForAssertion(() => Assert.Contains("Nový uživatel byl založen.", cut.Markup), Wait);
            JToken user = StoredUser(server, "karel.novy@example.com");
            Assert.False((bool)user["AR_Kosik"]);
            Assert.True((bool)user["AR_AdresarFirem"]);
            Assert.Equal("<5c7e2f1a-3b4d-4e6f-8a9b-0c1d2e3f4a5b><2f8e4d6c-7b5a-4c3d-9e1f-0a2b4c6d8e0f>", (string)user["VisibleAgendasIDs"]);
            Assert.Contains("OP1;OP2", (string)user["OtherSettings"]);
        }

        [Fact]
        public void J57_AnEditedUserKeepsTheChangedRights()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenUserList(app);
            OpenUser(cut, "Eva Svobodová");

            cut.InvokeAsync(() => cut.Find("#ar_debtors").Change(true));
            TestApp.Click(cut, "Uložit");

            cut.WaitForAssertion(() => Assert.EndsWith("/userlist", app.Navigation.Uri), Wait);
            Assert.True((bool)StoredUser(server, "eva.svobodova@example.com")["AR_Debtors"]);
        }

        [Fact]
        public void J58_ADeletedUserLeavesTheAccount()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = OpenUserList(app);
            OpenUser(cut, "Petr Dvořák");

            TestApp.Click(cut, "Smazat");
            cut.WaitForAssertion(() => Assert.Contains("nevratnou operaci", cut.Markup));
            // The first Smazat only asks for confirmation. The second one, in the dialog, deletes
            // the user.
            TestApp.Click(cut, "Smazat");

            cut.WaitForAssertion(() => Assert.EndsWith("/userlist", app.Navigation.Uri), Wait);
            Assert.Null(StoredUser(server, "petr.dvorak@example.com"));
        }

        #region The GraphQL worker's rules, seen from the agenda list

        private static JObject Tokens(AccountServerProcess Server)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(Server.GraphQLFolder, "access-tokens.json")));
        }

        private static void WriteGraphQLFile(AccountServerProcess Server, string Name, JToken Content)
        {
            Directory.CreateDirectory(Server.GraphQLFolder);
            File.WriteAllText(Path.Combine(Server.GraphQLFolder, Name), Content.ToString());
        }

        private static void ReopenAgendaList(TestApp App, IRenderedComponent<Routes> Cut)
        {
            TestApp.Click(Cut, "Menu");
            Cut.WaitForAssertion(() => Assert.EndsWith("/mainpanel", App.Navigation.Uri), Wait);
            OpenAgendaList(App, Cut);
        }

        [Fact]
        public void TheTokenServesEveryCallUntilItsExpiresIn()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            // A lifetime of 2 seconds lets the token expire within the test.
            WriteGraphQLFile(server, "api-keys.json", JArray.Parse("[{Domain:'vzorovafirma',ClientID:'vzor-klient',ClientSecret:'vzor-tajny-klic-S3API',TokenLifetime:2}]"));
            var cut = app.LoginWithAccessID();
            OpenAgendaList(app, cut);
            string first = Tokens(server).Properties().Single().Name;

            // Past its expires_in the token is not sent again, though this server would still take it.
            Thread.Sleep(2500);
            JObject tokens = Tokens(server);
            // The server-side expiry is pushed an hour ahead. A second token can then only come
            // from the app honouring expires_in, not from the server refusing the first one.
            tokens[first]["Expires"] = DateTime.UtcNow.AddHours(1);
            WriteGraphQLFile(server, "access-tokens.json", tokens);
            ReopenAgendaList(app, cut);

            Assert.Equal(2, Tokens(server).Count);
        }

        [Fact]
        public void ATokenTheServerNoLongerKnowsIsReplacedAndTheQueryRepeated()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            var cut = app.LoginWithAccessID();
            OpenAgendaList(app, cut);
            string first = Tokens(server).Properties().Single().Name;

            // An empty token file makes the server forget the token the app still holds.
            WriteGraphQLFile(server, "access-tokens.json", new JObject());
            ReopenAgendaList(app, cut);

            Assert.Contains("Pobočka Brno", cut.Markup);
            Assert.NotEqual(first, Tokens(server).Properties().Single().Name);
        }

        [Fact]
        public void AgendasAreReadPageByPageUntilAnEmptyPage()
        {
            using var app = new TestApp();
            using var server = new AccountServerProcess();
            // There are 120 agendas, so all of them, including Agenda 120, show only if reading
            // goes on until the server returns an empty page.
            WriteGraphQLFile(server, "agendas.json", new JArray(Enumerable.Range(1, 120).Select(i => new JObject
            {
                ["domain"] = "vzorovafirma", ["guid"] = Guid.NewGuid().ToString(), ["name"] = "Firma", ["displayName"] = $"Agenda {i:000}",
                ["folder"] = $"Agenda.{i:000}", ["code"] = $"{i:000}", ["identificationNumber"] = "12345678"
            })));
            var cut = app.LoginWithAccessID();

            OpenAgendaList(app, cut);

            Assert.Equal(120, cut.FindAll(".list-grid-record, .list-grid-record2").Count);
            Assert.Contains("Agenda 120", cut.Markup);
        }

        #endregion
    }
}
