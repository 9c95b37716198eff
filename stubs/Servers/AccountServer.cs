// Stand-in of the maker's account server (the sign-in service; not rebuilt). It answers what the
// app asks of it, as read from the app's code: the BaseURL of a login, documents, registrations,
// tariff orders, forgotten passwords and the encrypted POSTs to {BaseURL}/data, working on the
// accounts and users of its data file (AccountStore.cs).
// Licence: it signs in a user whose password matches, but grants no licence: every Lic* is false,
// no LicExpiration is sent and LicTypeName is empty.
// Overview reports are made by the customer's communication module, which is not part of it: a
// requested report stays at state 0 (waiting) till the module writes its state and parts into
// the data file.
using System.Reflection;
using System.Security.Cryptography;
using MiniFrameS3.Components.Shared;
using MiniFrameS3.Windows.WinUI3.MainFrame.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public static class AccountServer
    {
        /// <summary>The path of every BaseURL on this server.</summary>
        public const string BasePath = "/miniframe";

        /// <summary>Query quota of a newly registered account.</summary>
        private const int NewAccountQueryLimit = 5000;

        /// <summary>The action of each code, as the app's own APICoreHelper writes it.</summary>
        private static readonly Dictionary<string, ActionAPIType> actionCodes = Enum.GetValues<ActionAPIType>()
            .ToDictionary(Action => new APICoreHelper(string.Empty, string.Empty, 0, string.Empty)
                .CreateAPIPostParameters(Action, string.Empty)[SharedImplementations.HelperCompileTimeString4()]);

        public static void MapAccountServer(this WebApplication App, AccountStore Store)
        {
            // Empty reply: no such login.
            App.MapGet("/api/getbaseurl", (HttpRequest Request) => Store.Read(Data =>
                FindUser(Data, Query(Request, "loginname")) == null ? string.Empty : $"{Request.Scheme}://{Request.Host}{BasePath}"));

            App.MapGet("/api/demologin", (HttpRequest Request) => Store.Change(Data =>
            {
                Data.DemoLogins.Add(new DemoLogin { LoginName = Query(Request, "loginname"), ClientType = Query(Request, "clienttype"), Received = DateTime.Now });
                return "0";
            }));

            App.MapGet("/api/getdocument", (HttpRequest Request) =>
            {
                string Text = Store.Read(Data => Data.Documents.GetValueOrDefault(Query(Request, "doctype")));
                return Text == null ? Results.NotFound() : Results.Text(Text);
            });

            App.MapGet("/api/registernewaccount", (HttpRequest Request) => Store.Change(Data =>
                RegisterNewAccount(Data, Query(Request, "nazevfirmy"), Query(Request, "ico"), Query(Request, "loginname"), Query(Request, "username"))));

            App.MapGet("/api/sendorder", (HttpRequest Request) => Store.Change(Data => SendOrder(Data, new Order
            {
                NazevFirmy = Query(Request, "nazevfirmy"),
                ICO = Query(Request, "ico"),
                Email = Query(Request, "email"),
                NazevTarifu = Query(Request, "nazevtarifu"),
                Poznamka = Query(Request, "poznamka"),
                Received = DateTime.Now
            })));

            App.MapGet(BasePath + "/forgotpassword", (HttpRequest Request) => Store.Change(Data =>
            {
                Data.ForgotPasswordRequests.Add(new ForgotPasswordRequest { Email = Query(Request, "email"), Received = DateTime.Now });
                return "0";
            }));

            App.MapPost(BasePath + "/data", async (HttpRequest Request) =>
            {
                IFormCollection Form = await Request.ReadFormAsync();
                return Reply(Store.Change(Data => GetData(Data, Form)));
            });

            // Asked without login.
            App.MapPost(BasePath + "/overviewreports", async (HttpRequest Request) =>
            {
                IFormCollection Form = await Request.ReadFormAsync();
                return Reply(Store.Read(Data => GetReportState(Data, Form)));
            });
        }

        #region /data

        private static APIResponseMessage GetData(AccountData Data, IFormCollection Form)
        {
            ActionAPIType Action;
            if (!actionCodes.TryGetValue(Form[SharedImplementations.HelperCompileTimeString4()].ToString(), out Action))
                return Error(-1, "Neznámá akce.");

            LoginRequestPayload Payload;
            try
            {
                Payload = JsonConvert.DeserializeObject<LoginRequestPayload>(
                    TextCipher.SecurityDecode(Form[SharedImplementations.HelperCompileTimeString6()].ToString(), SharedImplementations.HelperCompileTimeString()));
            }
            catch
            {
                return Error(-1, "Požadavek se nepodařilo přečíst.");
            }

            StoredUser User = FindUser(Data, Payload.LoginName);
            if (User == null || User.Password != Payload.LoginPwd)
                return Error(-1, "Nesprávný přihlašovací e-mail nebo heslo.");

            // -5: the device drops the local databases of a blocked user.
            if (User.IsBlocked)
                return Error(-5, "Váš přístup do aplikace byl zablokován. Obraťte se na vašeho administrátora.");

            StoredAccount Account = Data.Accounts.First(a => a.AccountGUID == User.AccountGUID);

            switch (Action)
            {
                case ActionAPIType.Login:
                    return Ok(Login(Account, User));

                case ActionAPIType.SelectAgenda:
                    Agenda Agenda = JsonConvert.DeserializeObject<Agenda>(Payload.Data);
                    User.LastAgendaID = Agenda.Guid;
                    User.LastAgendaName = Agenda.DisplayName;
                    return Ok(string.Empty);

                case ActionAPIType.SendMaxS3QueryCount:
                    APIS3QueryLogRequest Log = JsonConvert.DeserializeObject<APIS3QueryLogRequest>(Payload.Data);
                    if (Log.MaxS3QueryGUID == Account.MaxS3QueryGUID)
                        Account.MaxS3QueryCurrentCount += Log.Count;
                    return Ok(string.Empty);

                case ActionAPIType.CreateOverviewReport:
                    StoredReport Report = JsonConvert.DeserializeObject<StoredReport>(Payload.Data);
                    Report.AccountGUID = Account.AccountGUID;
                    Data.Reports.RemoveAll(r => r.ReportID == Report.ReportID);
                    Data.Reports.Add(Report);
                    return Ok(string.Empty);

                case ActionAPIType.GetOverviewReport:
                    OverviewReportRequest Part = JsonConvert.DeserializeObject<OverviewReportRequest>(Payload.Data);
                    StoredReport Stored = Data.Reports.Find(r => r.ReportID == Part.ReportID && r.AccountGUID == Account.AccountGUID);
                    if (Stored == null || Part.ItemOrder < 1 || Part.ItemOrder > Stored.Items.Count)
                        return Error(-1, "Report není k dispozici.");
                    return Ok(Stored.Items[Part.ItemOrder - 1]);
            }

            // Users and company data: the administrator's.
            if (!User.IsAdmin)
                return Error(-1, "Tuto akci může provést pouze administrátor.");

            List<StoredUser> AccountUsers = Data.Users.FindAll(u => u.AccountGUID == Account.AccountGUID);
            User Sent = Action == ActionAPIType.SetFiremniUdaje ? null : JsonConvert.DeserializeObject<User>(Payload.Data ?? string.Empty);
            StoredUser Target = Sent == null ? null : AccountUsers.Find(u => u.ID == Sent.ID);

            switch (Action)
            {
                case ActionAPIType.GetSeznamUzivatelu:
                    return Ok(JsonConvert.SerializeObject(AccountUsers.Select(AsUser).ToList()));

                case ActionAPIType.GetUzivatel:
                    return Target == null ? Error(-1, "Uživatel nebyl nalezen.") : Ok(JsonConvert.SerializeObject(AsUser(Target)));

                case ActionAPIType.AddNewUzivatel:
                    if (string.IsNullOrWhiteSpace(Sent.LoginName) || !Sent.LoginName.Contains('@'))
                        return Error(-1, "Je nutné zadat platnou e-mailovou adresu uživatele.");
                    if (FindUser(Data, Sent.LoginName) != null)
                        return Error(-1, "Uživatel s tímto e-mailem je již registrován.");
                    StoredUser NewUser = JsonConvert.DeserializeObject<StoredUser>(JsonConvert.SerializeObject(Sent));
                    NewUser.ID = Data.Users.Max(u => u.ID) + 1;
                    NewUser.AccountGUID = Account.AccountGUID;
                    NewUser.Password = NewPassword();
                    Data.Users.Add(NewUser);
                    return Ok(string.Empty);

                case ActionAPIType.SetUzivatel:
                    if (Target == null)
                        return Error(-1, "Uživatel nebyl nalezen.");
                    StoredUser Other = FindUser(Data, Sent.LoginName);
                    if (Other != null && Other != Target)
                        return Error(-1, "Uživatel s tímto e-mailem je již registrován.");
                    // The account and password are not part of a User.
                    JsonConvert.PopulateObject(JsonConvert.SerializeObject(Sent), Target);
                    return Ok(string.Empty);

                case ActionAPIType.DeleteUzivatel:
                    if (Target == null)
                        return Error(-1, "Uživatel nebyl nalezen.");
                    if (Target == User)
                        return Error(-1, "Nelze smazat vlastní účet.");
                    Data.Users.Remove(Target);
                    return Ok(string.Empty);

                case ActionAPIType.SetFiremniUdaje:
                    Account Changed = JsonConvert.DeserializeObject<Account>(Payload.Data);
                    if (string.IsNullOrWhiteSpace(Changed.NazevFirmy) || string.IsNullOrWhiteSpace(Changed.ICO))
                        return Error(-1, "Je nutné vyplnit název firmy a IČO.");
                    Account.NazevFirmy = Changed.NazevFirmy;
                    Account.ICO = Changed.ICO;
                    Account.SymbolDomaciMeny = Changed.SymbolDomaciMeny;
                    Account.OtherAccountSettings = Changed.OtherAccountSettings;
                    Account.MoneyVersionID = Changed.MoneyVersionID;
                    // Empty keys: unchanged. The secret is kept as sent (encoded with the AccessID).
                    if (!string.IsNullOrEmpty(Changed.S3APIDomain))
                        Account.S3APIDomain = Changed.S3APIDomain;
                    if (!string.IsNullOrEmpty(Changed.S3APIClientID))
                        Account.S3APIClientID = Changed.S3APIClientID;
                    if (!string.IsNullOrEmpty(Changed.S3APIClientSecret))
                        Account.S3APIClientSecret = Changed.S3APIClientSecret;
                    return Ok(string.Empty);
            }

            return Error(-1, "Neznámá akce.");
        }

        /// <summary>The account and user fields of the same names; no licence.</summary>
        private static string Login(StoredAccount Account, StoredUser User)
        {
            LoginResponse Result = new LoginResponse();
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(Account), Result);
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(User), Result);
            Result.UserID = User.ID;
            Result.LicTypeName = string.Empty;
            Result.LicRestrictionText = string.Empty;

            JObject Reply = JObject.FromObject(Result);
            Reply.Remove(nameof(LoginResponse.LicExpiration));
            return Reply.ToString(Formatting.None);
        }

        #endregion

        #region GETs

        private static string RegisterNewAccount(AccountData Data, string NazevFirmy, string ICO, string LoginName, string UserName)
        {
            if (string.IsNullOrWhiteSpace(NazevFirmy))
                return "Je nutné vyplnit název firmy.";
            if (string.IsNullOrWhiteSpace(ICO))
                return "Je nutné vyplnit IČO.";
            if (string.IsNullOrWhiteSpace(LoginName) || !LoginName.Contains('@'))
                return "Je nutné zadat platnou e-mailovou adresu.";
            if (string.IsNullOrWhiteSpace(UserName))
                return "Je nutné vyplnit příjmení a jméno.";
            if (FindUser(Data, LoginName) != null)
                return "Tento e-mail je již registrován. Přihlaste se nebo použijte funkci Zapomenuté heslo.";

            StoredAccount Account = new StoredAccount
            {
                AccountGUID = Guid.NewGuid().ToString(),
                NazevFirmy = NazevFirmy.Trim(),
                ICO = ICO.Trim(),
                SymbolDomaciMeny = "Kč",
                OtherAccountSettings = string.Empty,
                S3APIDomain = string.Empty,
                S3APIClientID = string.Empty,
                S3APIClientSecret = string.Empty,
                MaxS3QueryGUID = Guid.NewGuid().ToString(),
                MaxS3QueryLimitCount = NewAccountQueryLimit
            };

            // The one who registers is the account's administrator with every right; the password
            // of the registration instructions is kept in the data file.
            StoredUser User = new StoredUser
            {
                ID = Data.Users.Count == 0 ? 1 : Data.Users.Max(u => u.ID) + 1,
                AccountGUID = Account.AccountGUID,
                LoginName = LoginName.Trim(),
                UserName = UserName.Trim(),
                IsAdmin = true,
                Password = NewPassword(),
                VisibleAgendasIDs = string.Empty,
                LastAgendaID = string.Empty,
                LastAgendaName = string.Empty,
                OtherSettings = string.Empty
            };
            foreach (PropertyInfo Right in typeof(User).GetProperties().Where(p => p.Name.StartsWith("AR_")))
                Right.SetValue(User, true);

            Data.Accounts.Add(Account);
            Data.Users.Add(User);
            return "0";
        }

        /// <summary>Keeps the order for the maker; the licence stays as it is.</summary>
        private static string SendOrder(AccountData Data, Order Order)
        {
            if (string.IsNullOrWhiteSpace(Order.NazevFirmy) || string.IsNullOrWhiteSpace(Order.ICO) || string.IsNullOrWhiteSpace(Order.Email))
                return "Objednávka není úplná.";
            if (!Data.Documents.GetValueOrDefault("pricelist_tarif_dat", string.Empty).Split(';').Contains(Order.NazevTarifu))
                return "Požadovaný tarif není v nabídce.";

            Data.Orders.Add(Order);
            return "0";
        }

        #endregion

        #region /overviewreports

        private static APIResponseMessage GetReportState(AccountData Data, IFormCollection Form)
        {
            if (Form["OperationName"] != "GetReportState")
                return Error(-1, "Neznámá operace.");

            StoredReport Report = Data.Reports.Find(r => r.ReportID == Form["ReportID"]);
            if (Report == null)
                return Error(-1, "Report nebyl nalezen.");

            return Ok(JsonConvert.SerializeObject(new OverviewReportRespone { ReportState = Report.ReportState, ErrorMessage = Report.ErrorMessage, ItemsCount = Report.Items.Count }));
        }

        #endregion

        #region Helpers

        private static string Query(HttpRequest Request, string Name)
        {
            return Request.Query[Name].ToString();
        }

        private static StoredUser FindUser(AccountData Data, string LoginName)
        {
            if (string.IsNullOrWhiteSpace(LoginName))
                return null;

            return Data.Users.Find(u => string.Equals(u.LoginName, LoginName.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The user as the app knows it: without account and password.</summary>
        private static User AsUser(StoredUser User)
        {
            return JsonConvert.DeserializeObject<User>(JsonConvert.SerializeObject(User));
        }

        private static string NewPassword()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLower();
        }

        private static APIResponseMessage Ok(string Data)
        {
            return new APIResponseMessage { ErrorStatus = 0, ErrorMessage = string.Empty, Data = Data };
        }

        private static APIResponseMessage Error(int Status, string Message)
        {
            return new APIResponseMessage { ErrorStatus = Status, ErrorMessage = Message, Data = string.Empty };
        }

        private static IResult Reply(APIResponseMessage Message)
        {
            return Results.Text(JsonConvert.SerializeObject(Message), "application/json");
        }

        #endregion
    }
}
