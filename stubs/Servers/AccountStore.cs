// The account server stand-in's data: one JSON file of accounts, users, the documents it hands
// out and what it has received (orders, forgot-password requests, DEMO logins, report requests).
// It is read at each request (the customer's communication module writes the state and parts of
// a requested report into it) and written back after every change.
using MiniFrameS3.Components.Shared;
using Newtonsoft.Json;

namespace Servers
{
    public class AccountData
    {
        /// <summary>getdocument texts by doctype.</summary>
        public Dictionary<string, string> Documents { get; set; } = new();
        public List<StoredAccount> Accounts { get; set; } = new();
        public List<StoredUser> Users { get; set; } = new();
        public List<Order> Orders { get; set; } = new();
        public List<ForgotPasswordRequest> ForgotPasswordRequests { get; set; } = new();
        public List<DemoLogin> DemoLogins { get; set; } = new();
        public List<StoredReport> Reports { get; set; } = new();
    }

    /// <summary>The company data the app edits, and what the server keeps beside it.</summary>
    public class StoredAccount : Account
    {
        public string AccountGUID { get; set; }
        public string AccountScreenMessageInfoText { get; set; } = string.Empty;
        public string SazbyDPH { get; set; } = "21;12";
        public string MaxS3QueryGUID { get; set; }
        public int MaxS3QueryCurrentCount { get; set; }
        public int MaxS3QueryLimitCount { get; set; }
    }

    /// <summary>A user as the app sees it, with its account and password.</summary>
    public class StoredUser : User
    {
        public string AccountGUID { get; set; }
        public string Password { get; set; }
    }

    public class Order
    {
        public string NazevFirmy { get; set; }
        public string ICO { get; set; }
        public string Email { get; set; }
        public string NazevTarifu { get; set; }
        public string Poznamka { get; set; }
        public DateTime Received { get; set; }
    }

    public class ForgotPasswordRequest
    {
        public string Email { get; set; }
        public DateTime Received { get; set; }
    }

    public class DemoLogin
    {
        public string LoginName { get; set; }
        public string ClientType { get; set; }
        public DateTime Received { get; set; }
    }

    /// <summary>
    /// A requested overview report. Its state and its parts (Items, encoded with the account's
    /// AccessID) come from the customer's communication module.
    /// </summary>
    public class StoredReport : OverviewReportRequest
    {
        public string AccountGUID { get; set; }
        public int ReportState { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
        public List<string> Items { get; set; } = new();
    }

    public class AccountStore
    {
        private readonly string fileName;

        /// <summary>Opens the data file; a missing one starts as a copy of the sample file.</summary>
        public AccountStore(string FileName, string SampleFileName)
        {
            this.fileName = Path.GetFullPath(FileName);
            if (!File.Exists(this.fileName))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(this.fileName));
                File.Copy(SampleFileName, this.fileName);
            }
        }

        public string FileName => this.fileName;

        /// <summary>Runs the action alone on the data.</summary>
        public T Read<T>(Func<AccountData, T> Action)
        {
            lock (this)
            {
                return Action(this.Load());
            }
        }

        /// <summary>Runs the action alone on the data and writes the file.</summary>
        public T Change<T>(Func<AccountData, T> Action)
        {
            lock (this)
            {
                AccountData Data = this.Load();
                T Result = Action(Data);
                File.WriteAllText(this.fileName, JsonConvert.SerializeObject(Data, Formatting.Indented));
                return Result;
            }
        }

        private AccountData Load()
        {
            return JsonConvert.DeserializeObject<AccountData>(File.ReadAllText(this.fileName));
        }
    }
}
