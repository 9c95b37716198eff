/*
 * Provides shared plumbing for the app's pages: signing in against a remote API or with a locally
 * built demo profile, opening and migrating two local SQLite databases, and reporting progress and
 * errors to the UI. Login resolves a base URL, posts credentials through GetAPIData and
 * GetAPIDataEx, then opens the system database and loads the settings stored for that login name.
 * Agenda data lives in a second connection opened by ConnectAgendaDatabase. Both databases follow
 * the same sequence on connect: create the schema when the file is new, VACUUM roughly every 20
 * days or on demand, then step the DbVersion row up to the current version. UI feedback works by
 * writing texts and flags into static BaseApplication state, replacing RefreshBaseAppRoutinesSign
 * and calling StateHasChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Data.Sqlite;
using Microsoft.JSInterop;
using System.Data;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;

namespace MiniFrameS3.Components.Shared
{
    public partial class BaseAppPage : ComponentBase
    {        
        private const int keySize = 64;
        private const int iterations = 350000;        
        private HashAlgorithmName hashAlgorithm = HashAlgorithmName.SHA512;
        /// <summary>
        /// Schema version written into a freshly created system database and compared with its
        /// DbVersion row on every connect. Raising it requires a matching migration branch in
        /// CheckUpdateSystemDatabase, or older files pass the check without being converted.
        /// </summary>
        private int currentSystemDatabaseVersion = 2;
        /// <summary>
        /// Schema version for agenda databases. CreateAgendaDatabase writes it into new files, and
        /// CheckUpdateAgendaDatabase migrates older files step by step until they reach it.
        /// </summary>
        private int currentAgendaDatabaseVersion = 4;
        /// <summary>
        /// Maps numeric keys to demo response bodies. FillDemoDataDict replaces it with a new
        /// dictionary on every call, so entries never carry over between loads.
        /// </summary>
        protected Dictionary<int, string> demoDataDict = new Dictionary<int, string>();

        [Inject] private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }        
        [Inject] private NavigationManager navManager { get; set; }

        /// <summary>
        /// Receives a new GUID string on every UI notification, so any component bound to it sees a
        /// changed value and re-renders. It is never compared with an earlier value.
        /// </summary>
        public string RefreshBaseAppRoutinesSign { get; set; }
        protected bool pageIsReady;

        /// <summary>
        /// Holds the last successful response from CallGetAPIData. CallGetAPIData sets it to null
        /// before each request, so null afterwards means that request failed.
        /// </summary>
        public APIResponseMessage APIResponse { get; set; }
        /// <summary>
        /// Error text of the most recent failed request made through GetAPIDataEx or
        /// GetAPIDataWithoutLogin. Successful calls leave it unchanged, so it can hold an older
        /// message.
        /// </summary>
        public string LastAPIResponseErrorMessage { get; private set; }

        /// <summary>
        /// Shows a native alert on the application's main page, separate from the in-page error and
        /// message texts set by ShowErrorMessage and ShowAnyMessage.
        /// </summary>
        protected async Task ShowMessage(string Text)
        {            
            await Application.Current.MainPage.DisplayAlert("Info", Text, "OK");
        }

        protected async Task ConsoleWriteLine(string Text)
        {
            // Writes to the web view's console through JS interop, so it needs the injected
            // runtime to be available.
            await JSRuntime.InvokeVoidAsync("console.log", Text);
        }

        /// <summary>
        /// Builds the request body for the Login action from the client type and app version.
        /// GetAPIData uses it in place of whatever JSON the caller passed for that action.
        /// </summary>
        protected string GetLoginRequestJSONData()
        {
            LoginRequest request = new LoginRequest();
            request.ClientType = BaseApplication.ClientType;
            request.ClientVersion = BaseApplication.AppVersion;

            return Newtonsoft.Json.JsonConvert.SerializeObject(request);
        }

        /// <summary>
        /// Removes every local database file and all stored preferences, reporting the first
        /// failure through ErrMessage and a false result. The pool clear at the start is required
        /// before any delete.
        /// </summary>
        protected bool MakeDeleteDbAll(out string ErrMessage)
        {
            bool Result = false;
            ErrMessage = string.Empty;

            // Closed connections stay open in the pool, and a pooled connection to a deleted file
            // would make the next login's new database read-only.
            SqliteConnection.ClearAllPools();

            DirectoryInfo di = new DirectoryInfo(FileSystem.AppDataDirectory);
            FileInfo[] files = di.GetFiles();

            foreach (FileInfo file in files)
            {
                // The name is lowered before the test, so "Agenda.DB" matches as well as
                // "agenda.db". Files with other extensions in the directory are left alone.
                if (file.FullName.ToLower().EndsWith(".db"))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        // The first file that cannot be deleted stops the method. Files already
                        // removed stay removed, and Preferences are not cleared on this path.
                        ErrMessage = ex.Message;
                        return Result;
                    }
                }
            }

            try
            {
                // Clearing Preferences also removes the LastVacuum keys, so recreated databases
                // start a fresh vacuum cycle.
                Preferences.Clear();
            } catch (Exception ex)
            {
                ErrMessage = ex.Message;
                return Result;
            }

            Result = true;
            return Result;
        }
                
        /// <summary>
        /// Runs the full sign-in: resolve the base URL (not in demo), obtain LoginInfo from the
        /// server or the demo defaults, open the system database, then load the per-login settings.
        /// It returns true only when every step succeeds, and any failing step ends the sequence
        /// there.
        /// </summary>
        protected async Task<bool> MakeLogin()
        {
            bool Result = false;

            ShowProgress();

            // The base URL must be known before any post to the server, because GetAPIDataEx
            // builds its address from BaseApplication.BaseURL.
            if (!BaseApplication.DEMOVersion)
            {
                if (!await this.GetBaseURL(BaseApplication.LoginName, true, true))
                {
                    HideProgress();
                    return Result;
                }
            }

            await Task.Delay(1000);

            // The demo branch only notifies the server and ignores the reply. Every LoginInfo
            // value is then filled in locally, with all access and licence flags switched on, so
            // no module is hidden or blocked in demo mode.
            if (BaseApplication.DEMOVersion)
            {
                await this.SendDEMOLogin(BaseApplication.LoginName);

                BaseApplication.LoginInfo.AccountGUID = "DEMO";
                BaseApplication.LoginInfo.LastAgendaID = "DEMO";
                BaseApplication.LoginInfo.NazevFirmy = "DEMO";
                BaseApplication.LoginInfo.LicTypeName = "DEMO";
                BaseApplication.LoginInfo.LicRestrictionText = string.Empty;
                // The demo licence always expires one year after the current date, so it never
                // appears expired.
                BaseApplication.LoginInfo.LicExpiration = DateTime.Now.Date.AddDays(365);
                BaseApplication.LoginInfo.UserName = "Petr Novák";
                BaseApplication.LoginInfo.UserID = 0;
                BaseApplication.LoginInfo.IsAdmin = true;
                BaseApplication.LoginInfo.ICO = "12345678";
                BaseApplication.LoginInfo.SymbolDomaciMeny = "Kč";
                BaseApplication.LoginInfo.AccountScreenMessageInfoText = string.Empty;
                // Empty S3 API values do not block the demo, because MakeReadyForS3APIConnect
                // returns true for demo mode before it checks them.
                BaseApplication.LoginInfo.S3APIDomain = string.Empty;
                BaseApplication.LoginInfo.S3APIClientID = string.Empty;
                BaseApplication.LoginInfo.S3APIClientSecret = string.Empty;
                BaseApplication.LoginInfo.LastAgendaName = "Fiktivní agenda s.r.o.";
                BaseApplication.LoginInfo.VisibleAgendasIDs = string.Empty;
                BaseApplication.LoginInfo.MaxS3QueryGUID = string.Empty;
                BaseApplication.LoginInfo.MaxS3QueryCurrentCount = 0;
                BaseApplication.LoginInfo.MaxS3QueryLimitCount = 0;
                
                BaseApplication.LoginInfo.AR_SkladoveZasoby = true;
                BaseApplication.LoginInfo.AR_AdresarFirem = true;
                BaseApplication.LoginInfo.AR_FakturyVystavene = true;
                BaseApplication.LoginInfo.AR_FakturyPrijate = true;
                BaseApplication.LoginInfo.AR_SalesReport = true;
                BaseApplication.LoginInfo.AR_Prodejky = true;
                BaseApplication.LoginInfo.AR_ObjednavkyPrijate = true;
                BaseApplication.LoginInfo.AR_ObjednavkyVystavene = true;
                BaseApplication.LoginInfo.AR_DodaciListyPrijate = true;
                BaseApplication.LoginInfo.AR_DodaciListyVystavene = true;
                BaseApplication.LoginInfo.AR_NabidkyPrijate = true;
                BaseApplication.LoginInfo.AR_NabidkyVystavene = true;
                BaseApplication.LoginInfo.AR_PoptavkyPrijate = true;
                BaseApplication.LoginInfo.AR_PoptavkyVystavene = true;
                BaseApplication.LoginInfo.AR_PorizovaciCeny = true;
                BaseApplication.LoginInfo.AR_CompanyProfit = true;
                BaseApplication.LoginInfo.AR_TurnoverCustomers = true;
                BaseApplication.LoginInfo.AR_Debtors = true;
                BaseApplication.LoginInfo.AR_Creditors = true;
                BaseApplication.LoginInfo.AR_InvoicesDue = true;
                BaseApplication.LoginInfo.AR_CashBankState = true;
                BaseApplication.LoginInfo.AR_GlobalAction = true;
                BaseApplication.LoginInfo.AR_SalesCompanyProducts = true;
                BaseApplication.LoginInfo.AR_Kosik = true;
                BaseApplication.LoginInfo.AR_MzdoveDoklady = true;
                BaseApplication.LoginInfo.AR_CompanyDocuments = true;
                BaseApplication.LoginInfo.AR_GlobalSearch = true;

                BaseApplication.LoginInfo.LicSkladoveZasoby = true;
                BaseApplication.LoginInfo.LicAdresarFirem = true;
                BaseApplication.LoginInfo.LicFakturyVystavene = true;
                BaseApplication.LoginInfo.LicFakturyPrijate = true;
                BaseApplication.LoginInfo.LicKosik = true;
                BaseApplication.LoginInfo.LicSalesReport = true;
                BaseApplication.LoginInfo.LicProdejky = true;
                BaseApplication.LoginInfo.LicObjednavkyPrijate = true;
                BaseApplication.LoginInfo.LicObjednavkyVystavene = true;
                BaseApplication.LoginInfo.LicDodaciListyPrijate = true;
                BaseApplication.LoginInfo.LicDodaciListyVystavene = true;
                BaseApplication.LoginInfo.LicNabidkyPrijate = true;
                BaseApplication.LoginInfo.LicNabidkyVystavene = true;
                BaseApplication.LoginInfo.LicPoptavkyPrijate = true;
                BaseApplication.LoginInfo.LicPoptavkyVystavene = true;
                
                BaseApplication.LoginInfo.LicCompanyProfit = true;
                BaseApplication.LoginInfo.LicTurnoverCustomers = true;
                BaseApplication.LoginInfo.LicDebtors = true;
                BaseApplication.LoginInfo.LicCreditors = true;
                BaseApplication.LoginInfo.LicInvoicesDue = true;
                BaseApplication.LoginInfo.LicCashBankState = true;
                BaseApplication.LoginInfo.LicGlobalAction = true;
                BaseApplication.LoginInfo.LicSalesCompanyProducts = true;
                BaseApplication.LoginInfo.LicCompanyDocuments = true;
                BaseApplication.LoginInfo.LicGlobalSearch = true;

                BaseApplication.LoginInfo.OtherSettings = string.Empty;
                BaseApplication.LoginInfo.MoneyVersionID = 0;
                BaseApplication.LoginInfo.OtherAccountSettings = string.Empty;
                BaseApplication.LoginInfo.SazbyDPH = "21;12";
            }
            else
            {                
                // Performs the live login. GetAPIData replaces the request body with the login
                // JSON and, on success, deserializes the response into BaseApplication.LoginInfo.
                APIResponseMessage responseMessage = await this.GetAPIData(ActionAPIType.Login, string.Empty, true);
                if (responseMessage.ErrorStatus != 0)
                {
                    // Status -5 triggers a wipe of the local databases and preferences. The wipe
                    // result is not checked, and the login still returns false.
                    if (responseMessage.ErrorStatus == -5)
                    {
                        //odstranění databází kvůli tomu, aby při přihlášení na stejném zařízení nedocházelo k chybám
                        string ErrMessage = string.Empty;
                        this.MakeDeleteDbAll(out ErrMessage);
                    }

                    // GetAPIData has already set the error text. A new sign and a re-render make
                    // the page show it before returning false.
                    this.MakeNewRefreshBaseAppRoutinesSign();
                    this.StateHasChanged();
                    return Result;
                }
            }

            // The system database is opened only after LoginInfo is filled, and it must be open
            // before LoadLocalAccountProperties reads SystemConnection.
            if (!await this.ConnectSystemDatabase())
            {
                HideProgress();
                return Result;
            }

            if (!await this.LoadLocalAccountProperties())
            {
                HideProgress();
                return Result;
            }

            HideProgress();
            Result = true;
            return Result;
        }

        /// <summary>
        /// Loads AccessID, the auto-update interval and the mobile-data flag stored for the current
        /// LoginName from the system database. It returns false after showing an error if the query
        /// throws.
        /// </summary>
        protected async Task<bool> LoadLocalAccountProperties()
        {
            bool Result = false;

            try
            {
                // Defaults are set first, so a login with no stored row ends with an empty
                // AccessID, an interval of 6 and the flag off.
                BaseApplication.AccessID = string.Empty;
                BaseApplication.AutoUpdateInterval = 6;
                BaseApplication.IgnoreAutoUpdateOnMobileData = false;

                using (SqliteCommand cmd = BaseApplication.SystemConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM LocalAccount WHERE LoginName = @LoginName";
                    cmd.Parameters.AddWithValue("@LoginName", BaseApplication.LoginName);

                    SqliteDataReader reader = await cmd.ExecuteReaderAsync();
                    // Only the first matching row is read. Any further rows for the same login
                    // name are ignored.
                    if (reader.Read())
                    {
                        BaseApplication.AccessID = reader.GetString("AccessID");
                        BaseApplication.AutoUpdateInterval = reader.GetInt32("AutoUpdateInterval");
                        BaseApplication.IgnoreAutoUpdateOnMobileData = reader.GetBoolean("IgnoreAutoUpdateOnMobileData");
                    }
                }

                Result = true;
            }
            catch (Exception ex)
            {
                // When the query throws, the defaults assigned above stay in place.
                ShowErrorMessage(string.Format("Při načítání ze systémové databáze došlo k chybě. {0}", ex.Message));
                return Result;
            }

            return Result;
        }

        /// <summary>
        /// Upserts the current AccessID and update settings for LoginName: it looks up the row ID,
        /// inserts when none is found, and updates by ID otherwise.
        /// </summary>
        protected async Task<bool> SaveLocalAccountProperties()
        {
            bool Result = false;

            try
            {
                int id = 0;
                using (SqliteCommand cmd = BaseApplication.SystemConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT ID FROM LocalAccount WHERE LoginName = @LoginName";
                    cmd.Parameters.AddWithValue("@LoginName", BaseApplication.LoginName);

                    object value = await cmd.ExecuteScalarAsync();
                    // ExecuteScalar returns null when no row matches. Id then stays 0, which
                    // SQLite never assigns to an INTEGER PRIMARY KEY on a plain insert, so 0
                    // reliably means "no row yet".
                    if (value != null)
                    {
                        id = Convert.ToInt32(value.ToString());
                    }
                }

                if (id == 0)
                {
                    using (SqliteCommand cmd = BaseApplication.SystemConnection.CreateCommand())
                    {
                        cmd.CommandText = "INSERT INTO LocalAccount (LoginName, AccessID, AutoUpdateInterval, IgnoreAutoUpdateOnMobileData) VALUES (@LoginName, @AccessID, @AutoUpdateInterval, @IgnoreAutoUpdateOnMobileData)";
                        cmd.Parameters.AddWithValue("@LoginName", BaseApplication.LoginName);
                        cmd.Parameters.AddWithValue("@AccessID", BaseApplication.AccessID);
                        cmd.Parameters.AddWithValue("@AutoUpdateInterval", BaseApplication.AutoUpdateInterval);
                        cmd.Parameters.AddWithValue("@IgnoreAutoUpdateOnMobileData", BaseApplication.IgnoreAutoUpdateOnMobileData);

                        await cmd.ExecuteNonQueryAsync();
                    }
                }
                else
                {
                    using (SqliteCommand cmd = BaseApplication.SystemConnection.CreateCommand())
                    {
                        cmd.CommandText = "UPDATE LocalAccount SET AccessID = @AccessID, AutoUpdateInterval = @AutoUpdateInterval, IgnoreAutoUpdateOnMobileData = @IgnoreAutoUpdateOnMobileData WHERE ID = @ID";
                        cmd.Parameters.AddWithValue("@AccessID", BaseApplication.AccessID);
                        cmd.Parameters.AddWithValue("@AutoUpdateInterval", BaseApplication.AutoUpdateInterval);
                        cmd.Parameters.AddWithValue("@IgnoreAutoUpdateOnMobileData", BaseApplication.IgnoreAutoUpdateOnMobileData);
                        cmd.Parameters.AddWithValue("@ID", id);

                        await cmd.ExecuteNonQueryAsync();
                    }
                }

                Result = true;
            }
            catch (Exception ex)
            {
                ShowErrorMessage(string.Format("Při zápisu do systémové databáze došlo k chybě. {0}", ex.Message));
                return Result;
            }

            return Result;
        }

        private string HashPasword(string password)
        {
            var salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");            
            var hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, iterations, hashAlgorithm, keySize);

            return Convert.ToHexString(hash);
        }

        /// <summary>
        /// Sends a GET to the demo-login endpoint with the URL-encoded login name and client type,
        /// passed through GetServiceURL. The body is discarded and every exception is swallowed, so
        /// the demo login continues even without a connection.
        /// </summary>
        protected async Task SendDEMOLogin(string CurrentLoginName)
        {
            try
            {
                HttpClient client = new HttpClient();
                string sResult = await client.GetStringAsync(BaseApplication.GetServiceURL(string.Format("https://miniframe.example/api/demologin?loginname={0}&clienttype={1}",
                    System.Web.HttpUtility.UrlEncode(CurrentLoginName),
                    BaseApplication.ClientType
                    )));
            }
            catch
            {
                //nedělat nic
            }
        }

        /// <summary>
        /// Asks the service which base URL serves this login name and stores it in
        /// BaseApplication.BaseURL. The flags decide whether a bad-name error is shown and whether
        /// this method drives the progress indicator itself.
        /// </summary>
        protected async Task<bool> GetBaseURL(string CurrentLoginName, bool ShowBadLoginNameErrorMessage, bool DoNotShowDownloadDataIsProgress)
        {
            bool Result = false;

            if (!DoNotShowDownloadDataIsProgress)
                ShowProgress();

            try
            {
                HttpClient client = new HttpClient();
                string sResult = await client.GetStringAsync(BaseApplication.GetServiceURL(string.Format("https://miniframe.example/api/getbaseurl?loginname={0}", System.Web.HttpUtility.UrlEncode(CurrentLoginName))));

                // An empty reply means the login name could not be resolved. The method waits
                // three seconds before reporting failure.
                if (string.IsNullOrEmpty(sResult))
                {
                    await Task.Delay(3000);

                    if (!DoNotShowDownloadDataIsProgress)
                        HideProgress();

                    if (ShowBadLoginNameErrorMessage)
                        ShowErrorMessage("Nebylo možné ověřit přihlašovací údaje (neexistující uživatel nebo chybné heslo).");                
                    
                    return Result;
                }
                else
                    BaseApplication.BaseURL = sResult;

                Result = true;
            }
            catch
            {
                // Any exception, including network failure or a non-success HTTP status thrown by
                // GetStringAsync, is reported as a connectivity error, whatever the
                // ShowBadLoginNameErrorMessage flag says.
                if (!DoNotShowDownloadDataIsProgress)
                    HideProgress();

                ShowErrorMessage("Při odeslání požadavku došlo k chybě. Buď není vaše zařízení připojené k internetu, nebo je server dočasně nedostupný.");                
                return Result;
            }

            return Result;
        }

        /// <summary>
        /// Runs one API request described by an APIDataContraction and publishes the result in
        /// APIResponse. Callers check APIResponse for null to detect failure, as DownloadDataReport
        /// does.
        /// </summary>
        protected async Task CallGetAPIData(APIDataContraction DataContraction)
        {
            // Cleared first so that a failed request leaves null and never the previous response.
            this.APIResponse = null;

            if (!DataContraction.DoNotShowDownloadDataIsProgress)
                this.ShowProgress();

            if (DataContraction.SleepSeconds != 0)
            {
                // SleepSeconds is whole seconds; for example, 2 waits 2000 ms before the request
                // is sent.
                await Task.Delay(DataContraction.SleepSeconds * 1000);
            }

            APIResponseMessage response = await this.GetAPIData(DataContraction.Action, DataContraction.RequestJSONData, DataContraction.DoNotShowDownloadDataIsProgress);
            // On error the message is shown again here and APIResponse stays null.
            if (response.ErrorStatus != 0)
            {
                this.ShowErrorMessage(response.ErrorMessage);
                return;
            }

            this.APIResponse = response;

            if (!DataContraction.DoNotShowDownloadDataIsProgress)
                this.HideProgress();
        }
                
        /// <summary>
        /// Returns the number of pages needed, with at least one page. For example, 25 records at
        /// 10 per page gives 25 % 10 = 5, so 25 / 10 + 1 = 3 pages; 20 records gives exactly 2; 0
        /// records gives 1. A MaxCountInPage of 0 with a non-zero count throws
        /// DivideByZeroException.
        /// </summary>
        protected int GetPageCount(int RecordCount, int MaxCountInPage)
        {
            int Result = 1;
            if (RecordCount == 0)
            {
                Result = 1;
            }
            else if (RecordCount % MaxCountInPage == 0)
            {
                Result = RecordCount / MaxCountInPage;
            }
            else
            {
                Result = (RecordCount / MaxCountInPage) + 1;
            }

            return Result;
        }

        /// <summary>
        /// Converts a one-based page index into a SQL OFFSET. For example, page 3 at 10 per page
        /// skips (3 - 1) * 10 = 20 rows, and page 1 skips none.
        /// </summary>
        protected int GetSQLOffset(int PageIndex, int MaxCountInPage)
        {
            return (PageIndex - 1) * MaxCountInPage;
        }

        /// <summary>
        /// Puts the text into shared BaseApplication state, where the page layout reads it, then
        /// forces a re-render through a new sign.
        /// </summary>
        public void ShowErrorMessage(string ErrMsgText)
        {
            BaseApplication.ErrorMessageText = ErrMsgText;
            this.MakeNewRefreshBaseAppRoutinesSign();
            this.StateHasChanged();
        }

        /// <summary>
        /// Works like ShowErrorMessage but sets the general message text instead of the error text.
        /// </summary>
        public void ShowAnyMessage(string AnyMsgText)
        {
            BaseApplication.AnyMessageText = AnyMsgText;
            this.MakeNewRefreshBaseAppRoutinesSign();
            this.StateHasChanged();
        }

        protected void ShowProgress()
        {
            this.ShowProgress(string.Empty);
        }

        /// <summary>
        /// Selects between two exclusive modes. An empty text turns on the plain indicator; a
        /// non-empty text turns the plain indicator off and shows the text variant. For example,
        /// ShowProgress("Loading") sets the flag to false and stores "Loading".
        /// </summary>
        protected void ShowProgress(string TextAndCancel)
        {
            BaseApplication.DownloadDataIsProgress = string.IsNullOrEmpty(TextAndCancel);
            BaseApplication.DownloadDataIsProgressWithTextAndCancel = TextAndCancel;
            this.MakeNewRefreshBaseAppRoutinesSign();
            this.StateHasChanged();
        }

        /// <summary>
        /// Clears both progress modes at once, so it also ends a text progress started by
        /// ShowProgress(string).
        /// </summary>
        protected void HideProgress()
        {
            BaseApplication.DownloadDataIsProgress = false;
            BaseApplication.DownloadDataIsProgressWithTextAndCancel = string.Empty;
            this.MakeNewRefreshBaseAppRoutinesSign();
            this.StateHasChanged();
        }

        /// <summary>
        /// A new GUID guarantees the value differs from the previous one on every call.
        /// </summary>
        protected void MakeNewRefreshBaseAppRoutinesSign()
        {
            this.RefreshBaseAppRoutinesSign = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Disposes the connection and sets it to null, so the next ConnectSystemDatabase call
        /// opens and checks the database again instead of reusing a half-initialised connection.
        /// </summary>
        private void ResetSystemConnection()
        {
            BaseApplication.SystemConnection?.Dispose();
            BaseApplication.SystemConnection = null;
        }

        private void ResetAgendaConnection()
        {
            BaseApplication.AgendaConnection?.Dispose();
            BaseApplication.AgendaConnection = null;
        }

        /// <summary>
        /// Opens the shared system connection once and brings the database up to date. While the
        /// connection is non-null, later calls return true without any checks. Every failure
        /// disposes the connection so a later call starts over.
        /// </summary>
        protected async Task<bool> ConnectSystemDatabase()
        {
            bool Result = false;

            if (BaseApplication.SystemConnection == null)
            {
                // File existence is read before Open, because opening a SQLite connection creates
                // a missing file and the check would then always see a file.
                bool CreateNewDatabase = !File.Exists(BaseApplication.SystemDBFileName);

                try
                {
                    
                    BaseApplication.SystemConnection = new SqliteConnection(string.Format("Data Source={0};", BaseApplication.SystemDBFileName));                    
                    BaseApplication.SystemConnection.Open();

                    // Registers the CZECH collation on this connection. It compares with cs-CZ
                    // culture rules, so SQL using COLLATE CZECH sorts Czech text correctly. It
                    // must be registered on each new connection, because SQLite does not store it
                    // in the file.
                    BaseApplication.SystemConnection.CreateCollation("CZECH", (x, y) => string.Compare(x, y, System.Globalization.CultureInfo.GetCultureInfo("cs-CZ"), System.Globalization.CompareOptions.None));
                }
                catch (Exception ex)
                {
                    this.ShowErrorMessage(string.Format("Připojení k systémové databázi selhalo. {0}", ex.Message));
                    ResetSystemConnection();
                    return Result;
                }
                
                // The order matters: the schema must exist before the VACUUM and before the
                // version check reads DbVersion.
                if (CreateNewDatabase)
                {
                    if (!await this.CreateSystemDatabase())
                    {
                        ResetSystemConnection();
                        return Result;
                    }
                }

                if (!await this.CheckOrMakeVACUUMSystemDatabase())
                {
                    ResetSystemConnection();
                    return Result;
                }

                if (!await this.CheckUpdateSystemDatabase())
                {
                    ResetSystemConnection();
                    return Result;
                }
            }
                        
            Result = true;
            return Result;
        }

        /// <summary>
        /// Switches the agenda connection to the file for the currently selected agenda. The
        /// previous connection is dropped first, so on any false return AgendaConnection is null,
        /// which CheckSelectedAgenda treats as "no agenda selected".
        /// </summary>
        protected async Task<bool> ConnectAgendaDatabase()
        {
            bool Result = false;

            if (BaseApplication.AgendaConnection != null)
            {
                // A failure while closing is ignored. The reference is still cleared when
                // CloseAsync succeeds.
                try
                {
                    await BaseApplication.AgendaConnection.CloseAsync();
                    BaseApplication.AgendaConnection = null;
                }
                catch
                { 

                }                
            }

            // No selected agenda means no connection is opened and false is returned without a
            // message.
            if (string.IsNullOrEmpty(BaseApplication.LoginInfo.LastAgendaID))
                return Result;

            // An empty VisibleAgendasIDs places no restriction. Otherwise the list is lowercased
            // and must contain the token "<ID>"; for example, LastAgendaID "b2" passes against
            // "<a1><b2>".
            if (!string.IsNullOrEmpty(BaseApplication.LoginInfo.VisibleAgendasIDs))
            {
                if (!BaseApplication.LoginInfo.VisibleAgendasIDs.ToLower().Contains(string.Format("<{0}>", BaseApplication.LoginInfo.LastAgendaID)))
                {
                    // A selected agenda that is no longer visible is deselected, so the user has
                    // to choose again.
                    BaseApplication.LoginInfo.LastAgendaID = string.Empty;
                    BaseApplication.LoginInfo.LastAgendaName = string.Empty;
                    return Result;
                }
            }

            bool CreateNewDatabase = !File.Exists(BaseApplication.AgendaDBFileName);

            try
            {
                BaseApplication.AgendaConnection = new SqliteConnection(string.Format("Data Source={0};", BaseApplication.AgendaDBFileName));
                BaseApplication.AgendaConnection.Open();

                BaseApplication.AgendaConnection.CreateCollation("CZECH", (x, y) => string.Compare(x, y, System.Globalization.CultureInfo.GetCultureInfo("cs-CZ"), System.Globalization.CompareOptions.None));
            }
            catch (Exception ex)
            {
                this.ShowErrorMessage(string.Format("Připojení k databázi agendy selhalo. {0}", ex.Message));
                ResetAgendaConnection();
                return Result;
            }

            // Same sequence as for the system database: create the schema for a new file, then
            // VACUUM, then migrate. Any failure disposes the connection and returns false.
            if (CreateNewDatabase)
            {
                if (!await this.CreateAgendaDatabase())
                {
                    ResetAgendaConnection();
                    return Result;
                }
            }

            if (!await this.CheckOrMakeVACUUMAgendaDatabase())
            {
                ResetAgendaConnection();
                return Result;
            }

            if (!await this.CheckUpdateAgendaDatabase())
            {
                ResetAgendaConnection();
                return Result;
            }

            // Runs last, because it queries Kosik and therefore needs the schema to be current.
            await this.CheckDashBoardMessage();

            Result = true;
            return Result;
        }

        /// <summary>
        /// Creates the LocalAccount and DbVersion tables and records currentSystemDatabaseVersion,
        /// so a new file needs no migration. It is called only when the file did not exist before
        /// connecting.
        /// </summary>
        private async Task<bool> CreateSystemDatabase()
        {
            bool Result = false;

            try
            {
                using (SqliteCommand cmd = BaseApplication.SystemConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS LocalAccount (ID INTEGER PRIMARY KEY, LoginName NVARCHAR(255), AccessID NVARCHAR(255), AutoUpdateInterval INTEGER, IgnoreAutoUpdateOnMobileData BOOLEAN)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.SystemConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS DbVersion (ID INTEGER PRIMARY KEY, Version INTEGER)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.SystemConnection.CreateCommand())
                {
                    // DbVersion holds one row. The version checks read it with ExecuteScalar,
                    // which takes the first row, and the migrations update every row.
                    cmd.CommandText = "INSERT INTO DbVersion (Version) VALUES (@Version)";
                    cmd.Parameters.AddWithValue("@Version", currentSystemDatabaseVersion);
                    
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(string.Format("Při vytváření systémové databáze došlo k chybě. {0}", ex.Message));
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Compares the stored system schema version with currentSystemDatabaseVersion and runs the
        /// migration when they differ, showing a text progress meanwhile. Migration errors surface
        /// as exceptions, which the catch turns into an error message and a false result.
        /// </summary>
        private async Task<bool> CheckUpdateSystemDatabase()
        {
            bool Result = false;

            try
            {
                // Stays 0 when DbVersion has no row. A value other than 1 that differs from the
                // current version takes no migration branch and still returns true.
                int intVersion = 0;

                using (SqliteCommand cmd = BaseApplication.SystemConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT Version FROM DbVersion";

                    object value = await cmd.ExecuteScalarAsync();

                    if (value != null)
                    {
                        intVersion = Convert.ToInt32(value.ToString());
                    }
                }
                
                if (intVersion != currentSystemDatabaseVersion)
                {
                    // The state of the plain progress indicator is remembered, so it can be
                    // restored once the conversion text has been shown.
                    bool isDownloadDataIsProgress = BaseApplication.DownloadDataIsProgress;
                    if (isDownloadDataIsProgress)
                        this.HideProgress();

                    this.ShowProgress("Probíhá převod dat na novou verzi, počkejte prosím na dokončení...");
                    // The short delay lets the UI render the conversion message before the
                    // migration work starts.
                    await Task.Delay(100);

                    if (intVersion == 1)
                    {
                        if (!await this.MakeUpdateSystemDatabaseFrom1To2())
                        {
                            this.HideProgress();
                            if (isDownloadDataIsProgress)
                                this.ShowProgress();

                            return Result;
                        }
                    }
                                        
                    this.HideProgress();
                    if (isDownloadDataIsProgress)
                        this.ShowProgress();
                }
            }
            catch (Exception ex)
            {
                this.ShowErrorMessage(string.Format("Při provádění update systémové databáze došlo k chybě. {0}", ex.Message));
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Builds the full current agenda schema in one pass: lookup and stock tables, the shopping
        /// cart tables, 11 document tables with their indexes and update settings, the report
        /// tables and DbVersion. A new file therefore starts at currentAgendaDatabaseVersion. Any
        /// exception aborts the pass with an error message, leaving a partly built file.
        /// </summary>
        private async Task<bool> CreateAgendaDatabase()
        {
            bool Result = false;

            try
            {
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS AdresarFirem (ID INTEGER PRIMARY KEY, Cislo INTEGER, GUID NVARCHAR(36), Nazev NVARCHAR(255), Ulice NVARCHAR(50), Misto NVARCHAR(40), Stat NVARCHAR(50), Nazev_Lower NVARCHAR(255), Ulice_Lower NVARCHAR(50), Misto_Lower NVARCHAR(40), Stat_Lower NVARCHAR(50), ObchNazev NVARCHAR(255), ObchUlice NVARCHAR(50), ObchMisto NVARCHAR(40), ObchStat NVARCHAR(50), ObchNazev_Lower NVARCHAR(255), ObchUlice_Lower NVARCHAR(50), ObchMisto_Lower NVARCHAR(40), ObchStat_Lower NVARCHAR(50), Telefon NVARCHAR(20), Email NVARCHAR(255), Email_Lower NVARCHAR(255), ICO NVARCHAR(10), ICO_Lower NVARCHAR(10), DIC NVARCHAR(20), DIC_Lower NVARCHAR(20), Ceny NVARCHAR(255), Sleva DECIMAL, FlagSleva BOOLEAN, UpdateFlag BOOLEAN)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // Plain CREATE INDEX, without IF NOT EXISTS, fails when the index already
                    // exists. This works because the method runs only for a file that did not
                    // exist before connecting.
                    cmd.CommandText = "CREATE INDEX idx_AdresarFirem_Cislo ON AdresarFirem (Cislo)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS AdresarFiremUpdateSettings (ID INTEGER PRIMARY KEY, LastDateTimeUpdate DATETIME, FirstUpdate BOOLEAN)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO AdresarFiremUpdateSettings (LastDateTimeUpdate, FirstUpdate) VALUES (@LastDateTimeUpdate, @FirstUpdate)";
                    // DateTime.MinValue together with FirstUpdate = true marks "never
                    // synchronised". GetUpdateDateTimeText renders a MinValue date as an empty
                    // string.
                    cmd.Parameters.AddWithValue("@LastDateTimeUpdate", DateTime.MinValue);
                    cmd.Parameters.AddWithValue("@FirstUpdate", true);

                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS SkladoveZasoby (ID INTEGER PRIMARY KEY, ID_SkSezZs INTEGER, Sklad INTEGER, Cislo INTEGER, Skupina INTEGER, Popis NVARCHAR(50), Popis_Lower NVARCHAR(50), Zkratka NVARCHAR(20), Zkratka_Lower NVARCHAR(20), TextMJ NVARCHAR(10), TextMJ_Lower NVARCHAR(10), PLU NVARCHAR(6), PLU_Lower NVARCHAR(6), Katalog NVARCHAR(60), Katalog_Lower NVARCHAR(60), CarovyKod NVARCHAR(20), CarovyKod_Lower NVARCHAR(20), Zasoba DECIMAL, Rezervace DECIMAL, Objednano DECIMAL, SazbaDPH DECIMAL, ZaklCenaBDPH DECIMAL, ZaklCenaSDPH DECIMAL, UpdateFlag BOOLEAN, Oblibena BOOLEAN)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE INDEX idx_SkladoveZasoby_ID_SkSezZs ON SkladoveZasoby (ID_SkSezZs)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // This is the same index name and column list that the 2-to-3 migration
                    // creates, so new and migrated databases end with identical indexes.
                    cmd.CommandText = "CREATE INDEX idx_SkladoveZasoby_Sklad_Skupina_Oblibena_Popis ON SkladoveZasoby (Sklad, Skupina, Oblibena, Popis)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS SkladoveZasobyUpdateSettings (ID INTEGER PRIMARY KEY, LastDateTimeUpdate DATETIME, FirstUpdate BOOLEAN, SkladyIDs TEXT)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "INSERT INTO SkladoveZasobyUpdateSettings (LastDateTimeUpdate, FirstUpdate, SkladyIDs) VALUES (@LastDateTimeUpdate, @FirstUpdate, @SkladyIDs)";
                    cmd.Parameters.AddWithValue("@LastDateTimeUpdate", DateTime.MinValue);
                    cmd.Parameters.AddWithValue("@FirstUpdate", true);
                    cmd.Parameters.AddWithValue("@SkladyIDs", string.Empty);

                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS Sklady (ID INTEGER PRIMARY KEY, Cislo INTEGER, Nazev NVARCHAR(50), UpdateFlag BOOLEAN)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS SkladoveSkupiny (ID INTEGER PRIMARY KEY, Cislo INTEGER, Sklad INTEGER, Nazev TEXT, UpdateFlag BOOLEAN)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS Filtry (ID INTEGER PRIMARY KEY, ObjectName NVARCHAR(50), Settings TEXT)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // Kosik is created with every column that the migrations add later
                    // (MoneyTypOP, VarSymbol, SazbyDPHText, Sleva, ZpusobPlatby,
                    // PridatMoneyKonPrij, KonPrijEmail, KonPrijTelefon), so a fresh file must not
                    // run those migrations.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS Kosik (ID INTEGER PRIMARY KEY, Stav INTEGER, MoneyDoklad NVARCHAR(10), MoneyIdentifikator NVARCHAR(20), MoneyCislo INTEGER, MoneyYear INTEGER, PridatMoneyAdresu BOOLEAN, AktualizovatMoneyAdresu BOOLEAN, AdresaCislo INTEGER, AdresaGUID NVARCHAR(36), AdresaNazev NVARCHAR(255), AdresaUlice NVARCHAR(50), AdresaPSC NVARCHAR(10), AdresaMisto NVARCHAR(40), AdresaStat NVARCHAR(50), KonPrijCislo INTEGER, KonPrijGUID NVARCHAR(36), KonPrijNazev NVARCHAR(255), KonPrijUlice NVARCHAR(50), KonPrijPSC NVARCHAR(10), KonPrijMisto NVARCHAR(40), KonPrijStat NVARCHAR(50), AdresaEmail NVARCHAR(255), AdresaTelefon NVARCHAR(20), AdresaICO NVARCHAR(10), AdresaDIC NVARCHAR(20), KonPrijICO NVARCHAR(10), KonPrijDIC NVARCHAR(20), AdresaSleva DECIMAL, AdresaCeny NVARCHAR(255), CelkemBDPH DECIMAL, CelkemSDPH DECIMAL, Poznamka TEXT, LastChangeDateTime DATETIME, Stredisko NVARCHAR(10), Zakazka NVARCHAR(10), Cinnost NVARCHAR(10), AdresaNazev_Lower NVARCHAR(255), MoneyTypOP NVARCHAR(10), VarSymbol NVARCHAR(10), SazbyDPHText NVARCHAR(30), Sleva DECIMAL, ZpusobPlatby NVARCHAR(20), PridatMoneyKonPrij BOOLEAN, KonPrijEmail NVARCHAR(255), KonPrijTelefon NVARCHAR(20))";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS KosikPolozky (ID INTEGER PRIMARY KEY, ParentID INTEGER, Popis NVARCHAR(50), Katalog NVARCHAR(60), PLU NVARCHAR(6), Zkratka NVARCHAR(20), CarovyKod NVARCHAR(20), Poznamka TEXT, CisloKmKarty INTEGER, CisloSkladu INTEGER, GUIDSkladu NVARCHAR(36), GUIDKmKarty NVARCHAR(36), PocetMJ DECIMAL, TextMJ NVARCHAR(10), CenaMJ DECIMAL, SazbaDPH DECIMAL, TypCeny INTEGER, Sleva DECIMAL, Stredisko NVARCHAR(10), Zakazka NVARCHAR(10), Cinnost NVARCHAR(10), HladinaZkratka NVARCHAR(10), ZakladSlevy DECIMAL, PocetDesMist INTEGER)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS KosikSettings (ID INTEGER PRIMARY KEY, VSHodnotaCitace INTEGER, VSRokCitace INTEGER)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // The counter starts at 0 for the current year. The 2-to-3 migration reseeds
                    // it the same way when it recreates the table.
                    cmd.CommandText = "INSERT INTO KosikSettings (VSHodnotaCitace, VSRokCitace) VALUES (@VSHodnotaCitace, @VSRokCitace)";
                    cmd.Parameters.AddWithValue("@VSHodnotaCitace", 0);
                    cmd.Parameters.AddWithValue("@VSRokCitace", DateTime.Now.Year);

                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS Strediska (ID INTEGER PRIMARY KEY, Zkratka NVARCHAR(10), Nazev NVARCHAR(50), UpdateFlag BOOLEAN)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS Zakazky (ID INTEGER PRIMARY KEY, Zkratka NVARCHAR(10), Nazev NVARCHAR(50), UpdateFlag BOOLEAN)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS Cinnosti (ID INTEGER PRIMARY KEY, Zkratka NVARCHAR(10), Nazev NVARCHAR(50), UpdateFlag BOOLEAN)";
                    await cmd.ExecuteNonQueryAsync();
                }

                string tableName = string.Empty;
                // Iterations 0 to 10 produce 11 document tables with one shared schema. They are
                // the same tables the 1-to-2 migration handles as modules 4 to 14 through its
                // default branch.
                for (int i = 0; i <= 10; i++)
                {
                    switch (i)
                    {
                        case 0:
                            tableName = "VystaveneFaktury";
                            break;
                        case 1:
                            tableName = "PrijateFaktury";
                            break;
                        case 2:
                            tableName = "VystaveneObjednavky";
                            break;
                        case 3:
                            tableName = "PrijateObjednavky";
                            break;
                        case 4:
                            tableName = "VystaveneNabidky";
                            break;
                        case 5:
                            tableName = "PrijateNabidky";
                            break;
                        case 6:
                            tableName = "VystavenePoptavky";
                            break;
                        case 7:
                            tableName = "PrijatePoptavky";
                            break;
                        case 8:
                            tableName = "VystaveneDodaciListy";
                            break;
                        case 9:
                            tableName = "PrijateDodaciListy";
                            break;
                        case 10:
                            tableName = "Prodejky";
                            break;
                    }

                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {
                        // The table name is inserted by string.Format, which is possible because
                        // names come only from the fixed switch above and never from input.
                        cmd.CommandText = string.Format("CREATE TABLE IF NOT EXISTS {0} (ID INTEGER PRIMARY KEY, Cislo INTEGER, Year INTEGER, CisloDokladu NVARCHAR(10), CisloDokladu_Lower NVARCHAR(10), CisloObjednavky NVARCHAR(50), CisloObjednavky_Lower NVARCHAR(50), CisloFaktury NVARCHAR(50), CisloFaktury_Lower NVARCHAR(50), PopisDokladu NVARCHAR(50), PopisDokladu_Lower NVARCHAR(50), OdbDod_Nazev NVARCHAR(255), OdbDod_Nazev_Lower NVARCHAR(255), OdbDod_Ulice NVARCHAR(50), OdbDod_Ulice_Lower NVARCHAR(50), OdbDod_Misto NVARCHAR(40), OdbDod_Misto_Lower NVARCHAR(40), KonPrij_Nazev_Lower NVARCHAR(50), KonPrij_Ulice_Lower NVARCHAR(50), KonPrij_Misto_Lower NVARCHAR(40), DatumVystaveni DATETIME, DatumSplatnostiVyrizeni DATETIME, Dobropis BOOLEAN, Storno BOOLEAN, CelkemSDPH DECIMAL, ZbyvaUhradit DECIMAL, Mena NVARCHAR(3), Mena_Lower NVARCHAR(3), UpdateFlag BOOLEAN)", tableName);
                        await cmd.ExecuteNonQueryAsync();
                    }

                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {
                        cmd.CommandText = string.Format("CREATE INDEX idx_{0}_CisloYear ON {0} (Cislo, Year)", tableName);
                        await cmd.ExecuteNonQueryAsync();
                    }

                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {
                        cmd.CommandText = string.Format("CREATE INDEX idx_{0}_DatumVystaveni ON {0} (DatumVystaveni)", tableName);
                        await cmd.ExecuteNonQueryAsync();
                    }

                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {
                        // Each document table gets its own "<table>UpdateSettings" table with one
                        // seeded row. For example, iteration 10 creates ProdejkyUpdateSettings.
                        cmd.CommandText = string.Format("CREATE TABLE IF NOT EXISTS {0}UpdateSettings (ID INTEGER PRIMARY KEY, LastDateTimeUpdate DATETIME, FirstUpdate BOOLEAN, NumberOfDaysBackwards INTEGER)", tableName);
                        await cmd.ExecuteNonQueryAsync();
                    }

                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {
                        cmd.CommandText = string.Format("INSERT INTO {0}UpdateSettings (LastDateTimeUpdate, FirstUpdate, NumberOfDaysBackwards) VALUES (@LastDateTimeUpdate, @FirstUpdate, @NumberOfDaysBackwards)", tableName);
                        cmd.Parameters.AddWithValue("@LastDateTimeUpdate", DateTime.MinValue);
                        cmd.Parameters.AddWithValue("@FirstUpdate", true);
                        // New document tables start with a 90-day look-back window.
                        cmd.Parameters.AddWithValue("@NumberOfDaysBackwards", 90);

                        await cmd.ExecuteNonQueryAsync();
                    }
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS PrehledoveSestavy (ID INTEGER PRIMARY KEY, ReportID NVARCHAR(36), ReportType INTEGER, ReportState INTEGER, CreateDateTime DATETIME, ReportName TEXT)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS PrehledoveSestavySettings (ID INTEGER PRIMARY KEY, ReportType INTEGER, Settings TEXT)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS DbVersion (ID INTEGER PRIMARY KEY, Version INTEGER)";
                    await cmd.ExecuteNonQueryAsync();
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // The schema created here is already at currentAgendaDatabaseVersion, so
                    // CheckUpdateAgendaDatabase finds nothing to migrate afterwards.
                    cmd.CommandText = "INSERT INTO DbVersion (Version) VALUES (@Version)";
                    cmd.Parameters.AddWithValue("@Version", currentAgendaDatabaseVersion);
                    
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(string.Format("Při vytváření databáze agendy došlo k chybě. {0}", ex.Message));
                return Result;
            }

            Result = true;
            return Result;
        }
                
        /// <summary>
        /// Runs VACUUM on the system database when the last recorded vacuum is more than 20 days
        /// old, or when ServiceCommand equals "makevacuum" in any letter case. The date is tracked
        /// in Preferences under "LastVacuum:" plus the database file name.
        /// </summary>
        private async Task<bool> CheckOrMakeVACUUMSystemDatabase()
        {
            bool Result = false;

            string prefixKeyMask = "LastVacuum";
            string keyValue = Common.Utils.ExtractFileName(BaseApplication.SystemDBFileName);
            string keyName = string.Format("{0}:{1}", prefixKeyMask, keyValue);
            // Without a stored date the last vacuum counts as today, so no VACUUM runs on the
            // first check unless it is forced. A date is stored only after a VACUUM succeeds.
            DateTime LastDateTimeUpdate = DateTime.Now.Date;
            string strLastDateTimeUpdate = Preferences.Get(keyName, string.Empty);
            if (!string.IsNullOrEmpty(strLastDateTimeUpdate))
            {
                LastDateTimeUpdate = Convert.ToDateTime(strLastDateTimeUpdate, System.Globalization.CultureInfo.InvariantCulture);
            }

            // For example, a vacuum recorded on the 1st gives the 21st, which is earlier than the
            // 22nd, so it runs on the 22nd but not on the 21st.
            if ((LastDateTimeUpdate.Date.AddDays(20) < DateTime.Now.Date) || (BaseApplication.ServiceCommand.ToLower() == "makevacuum"))
            {
                try
                {
                    using (SqliteCommand cmd = BaseApplication.SystemConnection.CreateCommand())
                    {
                        cmd.CommandText = "VACUUM";
                        await cmd.ExecuteScalarAsync();
                    }
                } catch (Exception ex)
                {
                    this.ShowErrorMessage(string.Format("Při provádění příkazu VACUUM systémové databáze došlo k chybě. {0}", ex.Message));
                    return Result;
                }

                // Written with the invariant culture, so it can be parsed back with the same
                // culture regardless of the device locale.
                Preferences.Set(keyName, Convert.ToString(DateTime.Now.Date, System.Globalization.CultureInfo.InvariantCulture));
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Works like CheckOrMakeVACUUMSystemDatabase for the agenda connection. The preference key
        /// holds the agenda file name, so each agenda file keeps its own vacuum date.
        /// </summary>
        private async Task<bool> CheckOrMakeVACUUMAgendaDatabase()
        {
            bool Result = false;

            string prefixKeyMask = "LastVacuum";
            string keyValue = Common.Utils.ExtractFileName(BaseApplication.AgendaDBFileName);
            string keyName = string.Format("{0}:{1}", prefixKeyMask, keyValue);
            DateTime LastDateTimeUpdate = DateTime.Now.Date;
            string strLastDateTimeUpdate = Preferences.Get(keyName, string.Empty);
            if (!string.IsNullOrEmpty(strLastDateTimeUpdate))
            {
                LastDateTimeUpdate = Convert.ToDateTime(strLastDateTimeUpdate, System.Globalization.CultureInfo.InvariantCulture);
            }

            if ((LastDateTimeUpdate.Date.AddDays(20) < DateTime.Now.Date) || (BaseApplication.ServiceCommand.ToLower() == "makevacuum"))
            {
                try
                {
                    using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {
                        cmd.CommandText = "VACUUM";
                        await cmd.ExecuteScalarAsync();
                    }
                }
                catch (Exception ex)
                {
                    this.ShowErrorMessage(string.Format("Při provádění příkazu VACUUM databáze agendy došlo k chybě. {0}", ex.Message));
                    return Result;
                }

                Preferences.Set(keyName, Convert.ToString(DateTime.Now.Date, System.Globalization.CultureInfo.InvariantCulture));
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Sets a dashboard warning when the shopping cart holds saved but unsent orders. It runs
        /// only while no other account message is set and only when both the access flag and the
        /// licence flag for the cart are on.
        /// </summary>
        private async Task CheckDashBoardMessage()
        {
            if (!string.IsNullOrEmpty(BaseApplication.LoginInfo.AccountScreenMessageInfoText))
                return;

            if (BaseApplication.LoginInfo.AR_Kosik && BaseApplication.LoginInfo.LicKosik)
            {
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // The enum is cast to its integer value, because Stav is stored as an INTEGER
                    // column.
                    cmd.CommandText = string.Format("SELECT COUNT(*) AS RecordCount FROM Kosik WHERE Stav = {0}", (int)ShoppingCartStavType.Ulozeno);
                    object value = await cmd.ExecuteScalarAsync();                    
                    if (value != null)
                    {                        
                        if (Convert.ToInt32(value.ToString()) > 0)
                        {
                            BaseApplication.LoginInfo.AccountScreenMessageInfoText = "<span style='color: darkorange'><b>Upozornění:</b></span> v košíku se nacházejí uložené, ale <span style='color: darkorange'><b>dosud neodeslané objednávky!</b></span> Přepněte se do modulu <span style='color: white'>Historie košíku</span> a proveďte dodatečné odeslání.";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upgrades an agenda database from its stored DbVersion to currentAgendaDatabaseVersion by
        /// chaining the step migrations. Each step raises the stored version itself; the steps
        /// report errors by throwing, and the catch turns that into an error message and a false
        /// result.
        /// </summary>
        private async Task<bool> CheckUpdateAgendaDatabase()
        {
            bool Result = false;

            try
            {
                int intVersion = 0;

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT Version FROM DbVersion";

                    object value = await cmd.ExecuteScalarAsync();

                    if (value != null)
                    {
                        intVersion = Convert.ToInt32(value.ToString());
                    }
                }

                if (intVersion != currentAgendaDatabaseVersion)
                {
                    bool isDownloadDataIsProgress = BaseApplication.DownloadDataIsProgress;
                    if (isDownloadDataIsProgress)
                        this.HideProgress();

                    this.ShowProgress("Probíhá převod dat na novou verzi, počkejte prosím na dokončení...");
                    await Task.Delay(100);

                    // Each case runs every later step in order. For example, version 1 runs 1→2,
                    // 2→3 and 3→4 and ends at 4, while version 3 runs only 3→4. Any other
                    // differing value, such as 0 when DbVersion has no row, runs no step.
                    switch(intVersion)
                    {
                        case 1:
                            if (!await this.MakeUpdateAgendaDatabaseFrom1To2())
                            {
                                this.HideProgress();
                                if (isDownloadDataIsProgress)
                                    this.ShowProgress();

                                return Result;
                            }

                            if (!await this.MakeUpdateAgendaDatabaseFrom2To3())
                            {
                                this.HideProgress();
                                if (isDownloadDataIsProgress)
                                    this.ShowProgress();

                                return Result;
                            }

                            if (!await this.MakeUpdateAgendaDatabaseFrom3To4())
                            {
                                this.HideProgress();
                                if (isDownloadDataIsProgress)
                                    this.ShowProgress();

                                return Result;
                            }
                            break;

                        case 2:
                            if (!await this.MakeUpdateAgendaDatabaseFrom2To3())
                            {
                                this.HideProgress();
                                if (isDownloadDataIsProgress)
                                    this.ShowProgress();

                                return Result;
                            }

                            if (!await this.MakeUpdateAgendaDatabaseFrom3To4())
                            {
                                this.HideProgress();
                                if (isDownloadDataIsProgress)
                                    this.ShowProgress();

                                return Result;
                            }
                            break;

                        case 3:
                            if (!await this.MakeUpdateAgendaDatabaseFrom3To4())
                            {
                                this.HideProgress();
                                if (isDownloadDataIsProgress)
                                    this.ShowProgress();

                                return Result;
                            }
                            break;

                    }

                    this.HideProgress();
                    if (isDownloadDataIsProgress)
                        this.ShowProgress();
                }
            }
            catch (Exception ex)
            {
                this.ShowErrorMessage(string.Format("Při provádění update databáze agendy došlo k chybě. {0}", ex.Message));
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Adds the IgnoreAutoUpdateOnMobileData column, sets it to false on all existing rows,
        /// then records version 2. ADD COLUMN throws if the column already exists, and that
        /// exception ends the migration.
        /// </summary>
        private async Task<bool> MakeUpdateSystemDatabaseFrom1To2()
        {
            using (SqliteCommand cmd = BaseApplication.SystemConnection.CreateCommand())
            {
                cmd.CommandText = "ALTER TABLE LocalAccount ADD COLUMN IgnoreAutoUpdateOnMobileData BOOLEAN";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.SystemConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE LocalAccount SET IgnoreAutoUpdateOnMobileData = @IgnoreAutoUpdateOnMobileData";
                cmd.Parameters.AddWithValue("@IgnoreAutoUpdateOnMobileData", false);

                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.SystemConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE DbVersion SET Version = @Version";
                cmd.Parameters.AddWithValue("@Version", 2);

                await cmd.ExecuteNonQueryAsync();
            }

            return true;
        }

        /// <summary>
        /// Recomputes the normalised *_Lower search columns in 14 tables with
        /// BaseApplication.GetNormalizeStringForFind, adds MoneyTypOP to Kosik, drops
        /// KosikSettings, then records version 2. Module 1 is AdresarFirem, 2 is SkladoveZasoby, 3
        /// is Kosik, and 4 to 14 are the document tables that share a schema.
        /// </summary>
        private async Task<bool> MakeUpdateAgendaDatabaseFrom1To2()
        {
            for (int moduleCount = 1; moduleCount <= 14; moduleCount++)
            {
                string tableName = string.Empty;
                // Module name shown in the progress text while that table is being converted.
                string humanModuleName = string.Empty;
                switch (moduleCount)
                {
                    case 1:
                        tableName = "AdresarFirem";
                        humanModuleName = "adresář firem";
                        break;
                    case 2:
                        tableName = "SkladoveZasoby";
                        humanModuleName = "skladové zásoby";
                        break;
                    case 3:
                        tableName = "Kosik";
                        humanModuleName = "košík";
                        break;
                    case 4:
                        tableName = "VystaveneFaktury";
                        humanModuleName = "vystavené faktury";
                        break;
                    case 5:
                        tableName = "PrijateFaktury";
                        humanModuleName = "přijaté faktury";
                        break;
                    case 6:
                        tableName = "VystaveneObjednavky";
                        humanModuleName = "vystavené objednávky";
                        break;
                    case 7:
                        tableName = "PrijateObjednavky";
                        humanModuleName = "přijaté objednávky";
                        break;
                    case 8:
                        tableName = "VystaveneNabidky";
                        humanModuleName = "vystavené nabídky";
                        break;
                    case 9:
                        tableName = "PrijateNabidky";
                        humanModuleName = "přijaté nabídky";
                        break;
                    case 10:
                        tableName = "VystavenePoptavky";
                        humanModuleName = "vystavené poptávky";
                        break;
                    case 11:
                        tableName = "PrijatePoptavky";
                        humanModuleName = "přijaté poptávky";
                        break;
                    case 12:
                        tableName = "VystaveneDodaciListy";
                        humanModuleName = "vystavené dodací listy";
                        break;
                    case 13:
                        tableName = "PrijateDodaciListy";
                        humanModuleName = "přijaté dodací listy";
                        break;
                    case 14:
                        tableName = "Prodejky";
                        humanModuleName = "prodejky";
                        break;
                }

                // The total is taken first only to show "converted N/total" in the progress text.
                int recordCount = 0;
                int currentCount = 0;

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SELECT COUNT(*) AS RecordCount FROM {0}", tableName);
                    object value = await cmd.ExecuteScalarAsync();
                    if (value != null)
                    {
                        recordCount = Convert.ToInt32(value.ToString());
                    }
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    switch (moduleCount)
                    {
                        case 1:
                            cmd.CommandText = "SELECT ID, Nazev_Lower, Ulice_Lower, Misto_Lower, Stat_Lower, ObchNazev_Lower, ObchUlice_Lower, ObchMisto_Lower, ObchStat_Lower, Email_Lower, ICO_Lower, DIC_Lower  FROM AdresarFirem";
                            break;
                        case 2:
                            cmd.CommandText = "SELECT ID, Popis_Lower, Zkratka_Lower, TextMJ_Lower, PLU_Lower, Katalog_Lower, CarovyKod_Lower FROM SkladoveZasoby";
                            break;
                        case 3:
                            cmd.CommandText = "SELECT ID, AdresaNazev_Lower FROM Kosik";
                            break;
                        default:
                            cmd.CommandText = string.Format("SELECT ID, CisloDokladu_Lower, CisloObjednavky_Lower, CisloFaktury_Lower, PopisDokladu_Lower, OdbDod_Nazev_Lower, OdbDod_Ulice_Lower, OdbDod_Misto_Lower, KonPrij_Nazev_Lower, KonPrij_Ulice_Lower, KonPrij_Misto_Lower, Mena_Lower FROM {0}", tableName);
                            break;
                    }

                    // Updates run on the same connection while this reader is still open, one row
                    // at a time, each with its own parameterised command.
                    SqliteDataReader reader = await cmd.ExecuteReaderAsync();
                    while (reader.Read())
                    {
                        currentCount++;
                        // The progress text is refreshed every 100 rows, with a 100 ms yield so
                        // the UI can redraw. For example, 250 rows produce updates at rows 100 and
                        // 200.
                        if (currentCount % 100 == 0)
                        {
                            this.ShowProgress(string.Format("Probíhá převod dat na novou verzi, počkejte prosím na dokončení... {0} (převedeno {1}/{2} záznamů)", humanModuleName, currentCount, recordCount));
                            await Task.Delay(100);
                        }

                        using (SqliteCommand cmdUpdate = BaseApplication.AgendaConnection.CreateCommand())
                        {
                            switch (moduleCount)
                            {
                                case 1:
                                    cmdUpdate.CommandText = "UPDATE AdresarFirem SET Nazev_Lower = @Nazev_Lower, Ulice_Lower = @Ulice_Lower, Misto_Lower = @Misto_Lower, Stat_Lower = @Stat_Lower, ObchNazev_Lower = @ObchNazev_Lower, ObchUlice_Lower = @ObchUlice_Lower, ObchMisto_Lower = @ObchMisto_Lower, ObchStat_Lower = @ObchStat_Lower, Email_Lower = @Email_Lower, ICO_Lower = @ICO_Lower, DIC_Lower = @DIC_Lower WHERE ID = @ID";
                                    // Each _Lower column is rewritten from its own stored value,
                                    // not from the display column, so the result depends on what
                                    // the earlier normalisation produced.
                                    cmdUpdate.Parameters.AddWithValue("@Nazev_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("Nazev_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@Ulice_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("Ulice_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@Misto_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("Misto_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@Stat_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("Stat_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@ObchNazev_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("ObchNazev_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@ObchUlice_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("ObchUlice_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@ObchMisto_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("ObchMisto_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@ObchStat_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("ObchStat_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@Email_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("Email_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@ICO_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("ICO_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@DIC_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("DIC_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@ID", reader.GetInt32("ID"));
                                    break;

                                case 2:
                                    cmdUpdate.CommandText = "UPDATE SkladoveZasoby SET Popis_Lower = @Popis_Lower, Zkratka_Lower = @Zkratka_Lower, TextMJ_Lower = @TextMJ_Lower, PLU_Lower = @PLU_Lower, Katalog_Lower = @Katalog_Lower, CarovyKod_Lower = @CarovyKod_Lower WHERE ID = @ID";
                                    cmdUpdate.Parameters.AddWithValue("@Popis_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("Popis_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@Zkratka_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("Zkratka_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@TextMJ_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("TextMJ_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@PLU_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("PLU_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@Katalog_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("Katalog_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@CarovyKod_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("CarovyKod_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@ID", reader.GetInt32("ID"));
                                    break;

                                case 3:
                                    cmdUpdate.CommandText = "UPDATE Kosik SET AdresaNazev_Lower = @AdresaNazev_Lower WHERE ID = @ID";
                                    cmdUpdate.Parameters.AddWithValue("@AdresaNazev_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("AdresaNazev_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@ID", reader.GetInt32("ID"));
                                    break;

                                default:
                                    cmdUpdate.CommandText = string.Format("UPDATE {0} SET CisloDokladu_Lower = @CisloDokladu_Lower, CisloObjednavky_Lower = @CisloObjednavky_Lower, CisloFaktury_Lower = @CisloFaktury_Lower, PopisDokladu_Lower = @PopisDokladu_Lower, OdbDod_Nazev_Lower = @OdbDod_Nazev_Lower, OdbDod_Ulice_Lower = @OdbDod_Ulice_Lower, OdbDod_Misto_Lower = @OdbDod_Misto_Lower, KonPrij_Nazev_Lower = @KonPrij_Nazev_Lower, KonPrij_Ulice_Lower = @KonPrij_Ulice_Lower, KonPrij_Misto_Lower = @KonPrij_Misto_Lower, Mena_Lower = @Mena_Lower WHERE ID = @ID", tableName);
                                    cmdUpdate.Parameters.AddWithValue("@CisloDokladu_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("CisloDokladu_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@CisloObjednavky_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("CisloObjednavky_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@CisloFaktury_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("CisloFaktury_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@PopisDokladu_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("PopisDokladu_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@OdbDod_Nazev_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("OdbDod_Nazev_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@OdbDod_Ulice_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("OdbDod_Ulice_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@OdbDod_Misto_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("OdbDod_Misto_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@KonPrij_Nazev_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("KonPrij_Nazev_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@KonPrij_Ulice_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("KonPrij_Ulice_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@KonPrij_Misto_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("KonPrij_Misto_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@Mena_Lower", BaseApplication.GetNormalizeStringForFind(reader.GetString("Mena_Lower")));
                                    cmdUpdate.Parameters.AddWithValue("@ID", reader.GetInt32("ID"));
                                    break;
                            }                                

                            await cmdUpdate.ExecuteNonQueryAsync();
                        }
                    }
                }
            }

            // Added only here. Fresh databases already have MoneyTypOP from CreateAgendaDatabase,
            // so this step must never run on a new file.
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "ALTER TABLE Kosik ADD COLUMN MoneyTypOP NVARCHAR(10)";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE Kosik SET MoneyTypOP = @MoneyTypOP";
                cmd.Parameters.AddWithValue("@MoneyTypOP", string.Empty);

                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                // KosikSettings is dropped here and recreated with a seeded row by the 2-to-3
                // step, which the version-1 chain always runs next.
                cmd.CommandText = "DROP TABLE IF EXISTS KosikSettings";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE DbVersion SET Version = @Version";
                cmd.Parameters.AddWithValue("@Version", 2);

                await cmd.ExecuteNonQueryAsync();
            }

            return true;
        }

        /// <summary>
        /// Adds VarSymbol, SazbyDPHText and Sleva to Kosik with empty or zero defaults, recreates
        /// KosikSettings with a fresh counter, replaces the stock index with one that includes the
        /// new Oblibena column, then records version 3.
        /// </summary>
        private async Task<bool> MakeUpdateAgendaDatabaseFrom2To3()
        {
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "ALTER TABLE Kosik ADD COLUMN VarSymbol NVARCHAR(10)";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE Kosik SET VarSymbol = @VarSymbol";
                cmd.Parameters.AddWithValue("@VarSymbol", string.Empty);

                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "ALTER TABLE Kosik ADD COLUMN SazbyDPHText NVARCHAR(30)";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE Kosik SET SazbyDPHText = @SazbyDPHText";
                cmd.Parameters.AddWithValue("@SazbyDPHText", string.Empty);

                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "ALTER TABLE Kosik ADD COLUMN Sleva DECIMAL";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE Kosik SET Sleva = @Sleva";
                cmd.Parameters.AddWithValue("@Sleva", 0);

                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                // Drop then create resets the counter to 0 for the current year, whatever value
                // the table held before.
                cmd.CommandText = "DROP TABLE IF EXISTS KosikSettings";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS KosikSettings (ID INTEGER PRIMARY KEY, VSHodnotaCitace INTEGER, VSRokCitace INTEGER)";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO KosikSettings (VSHodnotaCitace, VSRokCitace) VALUES (@VSHodnotaCitace, @VSRokCitace)";
                cmd.Parameters.AddWithValue("@VSHodnotaCitace", 0);
                cmd.Parameters.AddWithValue("@VSRokCitace", DateTime.Now.Year);

                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                // The old index is dropped before Oblibena exists, and the replacement index is
                // built only after the column has been added and filled.
                cmd.CommandText = "DROP INDEX IF EXISTS idx_SkladoveZasoby_Sklad_Skupina_Popis";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "ALTER TABLE SkladoveZasoby ADD COLUMN Oblibena BOOLEAN";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE SkladoveZasoby SET Oblibena = @Oblibena";
                cmd.Parameters.AddWithValue("@Oblibena", false);

                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "CREATE INDEX idx_SkladoveZasoby_Sklad_Skupina_Oblibena_Popis ON SkladoveZasoby (Sklad, Skupina, Oblibena, Popis)";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE DbVersion SET Version = @Version";
                cmd.Parameters.AddWithValue("@Version", 3);

                await cmd.ExecuteNonQueryAsync();
            }

            return true;
        }

        /// <summary>
        /// Adds ZpusobPlatby, PridatMoneyKonPrij, KonPrijEmail and KonPrijTelefon to Kosik, fills
        /// existing rows with empty strings or false, then records version 4.
        /// </summary>
        private async Task<bool> MakeUpdateAgendaDatabaseFrom3To4()
        {
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "ALTER TABLE Kosik ADD COLUMN ZpusobPlatby NVARCHAR(20)";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE Kosik SET ZpusobPlatby = @ZpusobPlatby";
                cmd.Parameters.AddWithValue("@ZpusobPlatby", string.Empty);

                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "ALTER TABLE Kosik ADD COLUMN PridatMoneyKonPrij BOOLEAN";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE Kosik SET PridatMoneyKonPrij = @PridatMoneyKonPrij";
                cmd.Parameters.AddWithValue("@PridatMoneyKonPrij", false);

                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "ALTER TABLE Kosik ADD COLUMN KonPrijEmail NVARCHAR(255)";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE Kosik SET KonPrijEmail = @KonPrijEmail";
                cmd.Parameters.AddWithValue("@KonPrijEmail", string.Empty);

                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "ALTER TABLE Kosik ADD COLUMN KonPrijTelefon NVARCHAR(20)";
                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE Kosik SET KonPrijTelefon = @KonPrijTelefon";
                cmd.Parameters.AddWithValue("@KonPrijTelefon", string.Empty);

                await cmd.ExecuteNonQueryAsync();
            }

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "UPDATE DbVersion SET Version = @Version";
                cmd.Parameters.AddWithValue("@Version", 4);

                await cmd.ExecuteNonQueryAsync();
            }

            return true;
        }
        
        /// <summary>
        /// Checks every precondition for talking to the S3 API and shows a specific error for the
        /// first one that fails. The order is: internet available, then demo (which passes at
        /// once), a stored AccessID, an optional fresh login, the S3 domain, and a client secret
        /// that can be decoded.
        /// </summary>
        protected async Task<bool> MakeReadyForS3APIConnect(bool MakeLogin)
        {
            bool Result = false;

            if (!BaseApplication.InternetIsAvailable)
            {
                this.ShowErrorMessage("Tato akce vyžaduje připojení k internetu, které momentálně není k dispozici. Zkontrolujte stav vašeho zařízení.");
                this.StateHasChanged();
                return Result;
            }

            if (BaseApplication.DEMOVersion)
            {
                Result = true;
                return Result;
            }

            if (string.IsNullOrEmpty(BaseApplication.AccessID))
            {
                this.ShowErrorMessage("Dosud nebylo zadáno Přístupové ID. Vraťte se do hlavní nabídky, klepněte na tlačítko [Nastavení aplikace] a zadejte Přístupové ID.");
                this.StateHasChanged();
                return Result;
            }

            // When requested, a full login runs here, so LoginInfo reflects the server's current
            // S3 settings before they are checked below.
            if (MakeLogin)
            {
                if (!await this.MakeLogin())
                {
                    return Result;
                }
            }

            if (string.IsNullOrEmpty(BaseApplication.LoginInfo.S3APIDomain))
            {
                // Administrators are told to enter the API keys themselves; other users are told
                // to ask their administrator.
                if (BaseApplication.LoginInfo.IsAdmin)
                {
                    this.ShowErrorMessage("Dosud nebyly zadány připojovací údaje k Money S3. Vraťte se do hlavní nabídky, klepněte na tlačítko [Nastavení aplikace] a zadejte API klíče z Money S3.");
                }
                else
                {
                    this.ShowErrorMessage("Dosud nebyly zadány připojovací údaje k Money S3. Požádejte vašeho administrátora této aplikace, aby v [Nastavení aplikace] nastavil komunikaci s Money S3.");
                }
                this.StateHasChanged();
                return Result;
            }

            // The stored secret is decoded with the AccessID. An empty result is taken to mean the
            // AccessID does not match, so the user is asked to enter a valid one.
            if (string.IsNullOrEmpty(BaseApplication.APIHelper.DecodeClientSecretValue(BaseApplication.LoginInfo.S3APIClientSecret, BaseApplication.AccessID)))
            {
                this.ShowErrorMessage("Přístupové ID není platné. Vraťte se do hlavní nabídky, klepněte na tlačítko [Nastavení aplikace] a zadejte validní Přístupové ID.");
                this.StateHasChanged();
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Returns false and shows an error when no agenda connection is open.
        /// ConnectAgendaDatabase leaves the connection null whenever it fails, so a null check is
        /// enough.
        /// </summary>
        protected bool CheckSelectedAgenda()
        {
            bool Result = false;

            if (BaseApplication.AgendaConnection == null)
            {
                this.ShowErrorMessage("Dosud nebyla vybrána agenda. Klepněte na [Výběr agendy Money] a vyberte požadovanou agendu.");
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Wraps GetAPIDataEx with progress handling and error display. For Login it first creates
        /// a new APICoreHelper from the stored credentials, because CreateAPIPostParameters needs
        /// it, and on success it replaces BaseApplication.LoginInfo with the response.
        /// </summary>
        protected async Task<APIResponseMessage> GetAPIData(ActionAPIType Action, string RequestJSONData, bool DoNotShowDownloadDataIsProgress)
        {
            // The default result has ErrorStatus -1 with a generic message. It is overwritten by
            // the response from GetAPIDataEx.
            APIResponseMessage Result = new APIResponseMessage();
            Result.ErrorMessage = "API error.";
            Result.Data = string.Empty;
            Result.ErrorStatus = -1;

            if (!DoNotShowDownloadDataIsProgress)
                this.ShowProgress();

            // Any earlier error text is cleared, so a message shown afterwards belongs to this
            // request.
            BaseApplication.ErrorMessageText = string.Empty;

            if (Action == ActionAPIType.Login)
            {
                BaseApplication.APIHelper = new APICoreHelper(BaseApplication.LoginName, BaseApplication.LoginPwd, BaseApplication.CompatibleID, string.Empty);
                RequestJSONData = this.GetLoginRequestJSONData();
            }

            Result = await this.GetAPIDataEx(Action, RequestJSONData);

            if (Result.ErrorStatus != 0)
            {
                if (!DoNotShowDownloadDataIsProgress)
                    this.HideProgress();

                ShowErrorMessage(Result.ErrorMessage);

                return Result;
            }

            if (Action == ActionAPIType.Login)
            {
                // Only a successful Login response is deserialized. Other actions leave the JSON
                // in Data for the caller.
                BaseApplication.LoginInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginResponse>(Result.Data);
            }

            if (!DoNotShowDownloadDataIsProgress)
                this.HideProgress();

            return Result;
        }

        /// <summary>
        /// Downloads an overview report in ItemsCount chunks with the GetOverviewReport action,
        /// joins them in order, decodes the result with the AccessID and decompresses it. Any chunk
        /// that fails ends the download with an empty string.
        /// </summary>
        protected async Task<string> DownloadDataReport(string ReportID, int ItemsCount)
        {
            string Result = string.Empty;

            StringBuilder sb = new StringBuilder();            

            for (int itemCount = 1; itemCount <= ItemsCount; itemCount++)
            {
                APIDataContraction DataContraction = new APIDataContraction();
                DataContraction.Action = ActionAPIType.GetOverviewReport;
                DataContraction.SleepSeconds = 0;

                OverviewReportRequest overviewReportRequest = new OverviewReportRequest();
                overviewReportRequest.ReportID = ReportID;
                overviewReportRequest.ReportType = 0;
                overviewReportRequest.CreateDateTime = DateTime.Now;
                // Chunks are requested by one-based position, 1 to ItemsCount, and appended in
                // that order. An ItemsCount of 0 sends no request and decodes an empty string.
                overviewReportRequest.ItemOrder = itemCount;                
                DataContraction.RequestJSONData = Newtonsoft.Json.JsonConvert.SerializeObject(overviewReportRequest);

                await this.CallGetAPIData(DataContraction);
                if (this.APIResponse != null)
                {
                    sb.Append(this.APIResponse.Data);
                }
                else
                {
                    return Result;
                }
            }

            Result = BaseApplication.APIHelper.DecodeOverviewReportData(sb.ToString(), BaseApplication.AccessID);
            if (string.IsNullOrEmpty(Result))
            {
                // An empty decode result is taken to mean the AccessID has changed since the
                // report was requested. The empty text still goes on to decompression.
                this.ShowErrorMessage("Tento report není možné stáhnout, protože od okamžiku žádosti se změnilo Přístupové ID vašeho účtu. Vygenerujte prosím nový report.");
            }

            Result = StringCompressor.DecompressString(Result);

            return Result;
        }

        /// <summary>
        /// Removes the local record of a report by its ID. Any exception, including a null agenda
        /// connection, is swallowed without a message.
        /// </summary>
        protected async Task DeleteOverviewReportFromLocalDB(string ReportID)
        {
            try
            {
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM PrehledoveSestavy WHERE ReportID = @ReportID";
                    cmd.Parameters.AddWithValue("@ReportID", ReportID);

                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Formats a sync time for display: "dnes H:mm hod" for today, "včera H:mm hod" for
        /// yesterday, and "d.M.yyyy H:mm hod" otherwise. A MinValue date, the seed value for "never
        /// updated", gives an empty string.
        /// </summary>
        protected string GetUpdateDateTimeText(DateTime UpdateDateTime)
        {
            string Result = string.Empty;

            if (UpdateDateTime.Date == DateTime.MinValue)
                return Result;

            // dnes
            if ((UpdateDateTime.Date == DateTime.Now.Date))
            {
                Result = string.Format("dnes {0} hod", UpdateDateTime.ToString("H:mm"));
            }
            // včera
            else if (UpdateDateTime.Date == DateTime.Now.Date.AddDays(-1))
            {
                Result = string.Format("včera {0} hod", UpdateDateTime.ToString("H:mm"));
            }
            else
            {
                Result = string.Format("{0} {1} hod", UpdateDateTime.ToString("d.M.yyyy"), UpdateDateTime.ToString("H:mm"));
            }

            return Result;
        }

        /// <summary>
        /// Posts the form-encoded parameters built by APIHelper to "&lt;BaseURL&gt;/data" and reads
        /// the JSON reply as an APIResponseMessage. It shows no UI; failures are recorded only in
        /// the result and in LastAPIResponseErrorMessage.
        /// </summary>
        private async Task<APIResponseMessage> GetAPIDataEx(ActionAPIType Action, string RequestJSONData)
        {
            APIResponseMessage Result = new APIResponseMessage();
            Result.ErrorMessage = "API error.";
            Result.Data = string.Empty;
            Result.ErrorStatus = -1;

            // The parameters are built outside the try block, so an exception thrown by APIHelper
            // reaches the caller instead of becoming an error result.
            Dictionary<string, string> PostParameters = BaseApplication.APIHelper.CreateAPIPostParameters(Action, RequestJSONData);

            try
            {
                FormUrlEncodedContent Content = new FormUrlEncodedContent(PostParameters);
                HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.PostAsync(string.Format("{0}/data", BaseApplication.BaseURL), Content);
                Result = await response.Content.ReadFromJsonAsync<APIResponseMessage>();

            }
            catch (Exception ex)
            {
                // A transport or JSON failure keeps ErrorStatus -1 and puts the exception text
                // after the connectivity message.
                Result.ErrorMessage = string.Format("Při pokusu o spojení došlo k chybě. Buď není vaše zařízení připojené k internetu, nebo je server dočasně nedostupný. {0}", ex.Message);
                this.LastAPIResponseErrorMessage = Result.ErrorMessage;
                return Result;
            }

            if (Result.ErrorStatus != 0)
                this.LastAPIResponseErrorMessage = Result.ErrorMessage;

            return Result;
        }

        /// <summary>
        /// Works like GetAPIDataEx but posts caller-supplied parameters to
        /// "&lt;BaseURL&gt;/&lt;URIName&gt;" without going through APIHelper, so it can run before
        /// any login has created one.
        /// </summary>
        protected async Task<APIResponseMessage> GetAPIDataWithoutLogin(string URIName, Dictionary<string, string> PostParameters)
        {
            APIResponseMessage Result = new APIResponseMessage();
            Result.ErrorMessage = "API error.";
            Result.Data = string.Empty;
            Result.ErrorStatus = -1;

            try
            {                
                FormUrlEncodedContent Content = new FormUrlEncodedContent(PostParameters);
                HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.PostAsync(string.Format("{0}/{1}", BaseApplication.BaseURL, URIName), Content);
                Result = await response.Content.ReadFromJsonAsync<APIResponseMessage>();

            }
            catch (Exception ex)
            {
                Result.ErrorMessage = string.Format("Při pokusu o spojení došlo k chybě. Buď není vaše zařízení připojené k internetu, nebo je server dočasně nedostupný. {0}", ex.Message);
                this.LastAPIResponseErrorMessage = Result.ErrorMessage;
                return Result;
            }

            if (Result.ErrorStatus != 0)
                this.LastAPIResponseErrorMessage = Result.ErrorMessage;

            return Result;
        }

        /// <summary>
        /// Creates a GraphQL worker for the account's S3 API domain. The GraphQL and token
        /// addresses are both derived from S3APIDomain and passed through GetServiceURL, and the
        /// client-credentials grant uses the stored client ID and the secret decoded with the
        /// AccessID.
        /// </summary>
        internal MoneyS3.GraphQLS3APIWorker BuildGraphQLS3APIWorker()
        {
            MoneyS3.GraphQLS3APIWorker Result = new MoneyS3.GraphQLS3APIWorker(BaseApplication.GetServiceURL(string.Format("https://{0}.api.moneys3.eu/graphql/", BaseApplication.LoginInfo.S3APIDomain)),
                BaseApplication.GetServiceURL(string.Format("https://{0}.api.moneys3.eu/connect/token", BaseApplication.LoginInfo.S3APIDomain)),
                MoneyS3.GraphQLS3APIGrantType.ClientCredentials,
                BaseApplication.LoginInfo.S3APIClientID,
                BaseApplication.APIHelper.DecodeClientSecretValue(BaseApplication.LoginInfo.S3APIClientSecret, BaseApplication.AccessID),
                "s3api", 
                "S3API_APP_KEY_PLACEHOLDER"); 
            
            return Result;
        }        

        /// <summary>
        /// Reports an S3 query count for the account's MaxS3QueryGUID. It calls GetAPIDataEx
        /// directly, so there is no progress indicator and no error popup, and the result is
        /// ignored.
        /// </summary>
        protected async Task SendMaxS3QueryCount(int Count)
        {
            APIS3QueryLogRequest apiS3QueryLogRequest = new APIS3QueryLogRequest();
            apiS3QueryLogRequest.MaxS3QueryGUID = BaseApplication.LoginInfo.MaxS3QueryGUID;
            apiS3QueryLogRequest.Count = Count;

            await this.GetAPIDataEx(ActionAPIType.SendMaxS3QueryCount, Newtonsoft.Json.JsonConvert.SerializeObject(apiS3QueryLogRequest));
        }

        /// <summary>
        /// Records the page's module in BaseApplication. When no user is logged in, every module
        /// except Login redirects to the root route and returns false, so the caller should stop
        /// initialising the page.
        /// </summary>
        protected bool SetModule(AppModuleTypeEnum CurrentPageModule)
        {
            bool Result = false;

            if (!BaseApplication.IsLogin && CurrentPageModule != AppModuleTypeEnum.Login)
            {
                this.navManager.NavigateTo("/", false);                
                return Result;
            }

            BaseApplication.AppModuleType = CurrentPageModule;
            Result = true;
            return Result;
        }

        /// <summary>
        /// Loads a packaged demo file whose records are separated by "%LINE%" and shaped
        /// "key;body". Date tokens in each body are expanded before it is stored under the integer
        /// key.
        /// </summary>
        protected async Task FillDemoDataDict(string FileName)
        {
            demoDataDict = new Dictionary<int, string>();

            using var stream = await FileSystem.OpenAppPackageFileAsync(FileName);
            using var reader = new StreamReader(stream);

            string Text = await reader.ReadToEndAsync();
            string[] lines = Text.Split("%LINE%");

            foreach(string line in lines)
            {
                // Only the first two fields are used. For example, "7;abc;def" stores "abc" under
                // key 7. A record without ';' or with a non-numeric key throws, and a duplicate
                // key makes Add throw, leaving the dictionary partly filled.
                string[] parts = line.Split(';');
                string Body = parts[1];
                Body = this.ReplaceDemoVariable(Body);                

                demoDataDict.Add(Convert.ToInt32(parts[0]), Body);
            }
        }

        /// <summary>
        /// Returns true only when KosikPolozky holds exactly one row in the whole table, whichever
        /// cart it belongs to.
        /// </summary>
        protected async Task<bool> IsFirstShoppingCartItem()
        {
            bool Result = false;

            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) AS RecordCount FROM KosikPolozky";

                object value = await cmd.ExecuteScalarAsync();
                if (value != null)
                {
                    if (Convert.ToInt32(value.ToString()) == 1)
                    {
                        Result = true;
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Expands demo date tokens relative to today in yyyy-MM-dd form: #DATE# becomes today,
        /// #DATE-n# becomes n days earlier and #DATE+n# becomes n days later, for n from 1 to 14.
        /// </summary>
        public string ReplaceDemoVariable(string CurrentValue)
        {
            string Result = CurrentValue;

            Result = Result.Replace("#DATE#", DateTime.Now.Date.ToString("yyyy-MM-dd"));

            // The closing '#' keeps the tokens distinct: replacing "#DATE-1#" does not touch
            // "#DATE-10#". Offsets outside 1 to 14, such as #DATE-15#, stay as they are.
            for(int i = 1; i <= 14; i++)
            {
                Result = Result.Replace(string.Format("#DATE-{0}#", i), DateTime.Now.Date.AddDays(i * -1).ToString("yyyy-MM-dd"));
                Result = Result.Replace(string.Format("#DATE+{0}#", i), DateTime.Now.Date.AddDays(i).ToString("yyyy-MM-dd"));
            }

            return Result;
        }
    }
}
