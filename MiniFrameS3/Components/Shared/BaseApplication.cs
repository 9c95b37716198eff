using System.Globalization;
using System.Text;
using System.Xml;
using Microsoft.Data.Sqlite;
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;

namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// State of the running app shared by all pages (login, connections, messages, progress) and
    /// the helpers the pages use to read GraphQL replies and to work with prices.
    /// </summary>
    public static class BaseApplication
    {
        #region Settings

        /// <summary>
        /// Where the app's service URLs point. Empty keeps every URL as written; otherwise the
        /// scheme and host of each service URL are replaced by this address.
        /// </summary>
        public static string ServiceAddress { get; set; } = string.Empty;

        public static string AppVersion { get; set; } = typeof(BaseApplication).Assembly.GetName().Version.ToString(3);
        public static int ClientType { get; set; } = 1;
        public static int CompatibleID { get; set; } = 1;
        public static int MaxCountInPage { get; set; } = 100;

        #endregion

        #region Login and account

        private static LoginResponse loginInfo = new LoginResponse();

        /// <summary>Never null: a missing reply leaves an empty LoginResponse.</summary>
        public static LoginResponse LoginInfo
        {
            get { return loginInfo; }
            set { loginInfo = value ?? new LoginResponse(); }
        }

        /// <summary>Replaced at every online login by one with the user's credentials.</summary>
        public static APICoreHelper APIHelper { get; set; } = new APICoreHelper(string.Empty, string.Empty, CompatibleID, string.Empty);
        internal static MoneyS3.GraphQLS3APIWorker S3APIWorker { get; set; }
        public static string BaseURL { get; set; } = string.Empty;
        public static string LoginName { get; set; } = string.Empty;
        public static string LoginPwd { get; set; } = string.Empty;
        public static string AccessID { get; set; } = string.Empty;
        public static string ServiceCommand { get; set; } = string.Empty;
        public static bool IsLogin { get; set; }
        public static bool DEMOVersion { get; set; }
        public static int AutoUpdateInterval { get; set; } = 6;
        public static bool IgnoreAutoUpdateOnMobileData { get; set; }
        public static bool DoNotShowAccountScreenMessageInfoText { get; set; }
        public static bool DoNotShowFirstAccountSettings { get; set; }

        #endregion

        #region Databases

        public static SqliteConnection SystemConnection { get; set; }
        public static SqliteConnection AgendaConnection { get; set; }

        public static string SystemDBFileName
        {
            get { return Path.Combine(FileSystem.AppDataDirectory, "system.db"); }
        }

        /// <summary>One database file per agenda.</summary>
        public static string AgendaDBFileName
        {
            get { return Path.Combine(FileSystem.AppDataDirectory, string.Format("agenda_{0}.db", LoginInfo.LastAgendaID)); }
        }

        #endregion

        #region Page state

        public static AppModuleTypeEnum AppModuleType { get; set; }
        public static CallBackObject CurrentCallBackObject { get; set; }
        public static string AnyMessageText { get; set; } = string.Empty;
        public static string ErrorMessageText { get; set; } = string.Empty;
        public static string NavigateURLAfterErrorMessageText { get; set; } = string.Empty;
        public static bool DownloadDataIsProgress { get; set; }
        public static string DownloadDataIsProgressWithTextAndCancel { get; set; } = string.Empty;
        public static bool CancelFlag { get; set; }

        #endregion

        #region Device

        public static bool InternetIsAvailable
        {
            get { return Connectivity.Current.NetworkAccess == NetworkAccess.Internet; }
        }

        /// <summary>True when the only connection is a mobile one.</summary>
        public static bool IsMobileData
        {
            get
            {
                var profiles = Connectivity.Current.ConnectionProfiles;
                return profiles.Contains(ConnectionProfile.Cellular) && !profiles.Contains(ConnectionProfile.WiFi) && !profiles.Contains(ConnectionProfile.Ethernet);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Points a service URL written in the code at ServiceAddress, when that is set. The
        /// scheme and host are cut off as text: the host of the GraphQL API URLs is empty-prefixed
        /// (".api...") before the account has an S3APIDomain, which Uri refuses.
        /// </summary>
        public static string GetServiceURL(string URL)
        {
            if (string.IsNullOrEmpty(ServiceAddress))
                return URL;

            int pathStart = URL.IndexOf('/', URL.IndexOf("://") + 3);
            return ServiceAddress.TrimEnd('/') + (pathStart < 0 ? "/" : URL.Substring(pathStart));
        }

        /// <summary>A boolean gives its JSON text, lowercase "true" or "false".</summary>
        public static string GetJTokenStringValue(JToken Token, string Path)
        {
            JToken value = Token?.SelectToken(Path);
            if (value == null || value.Type == JTokenType.Null)
                return string.Empty;
            return value.Type == JTokenType.Boolean ? value.ToString(Newtonsoft.Json.Formatting.None) : value.ToString();
        }

        public static int GetJTokenIntegerValue(JToken Token, string Path)
        {
            JToken value = Token?.SelectToken(Path);
            return (value == null || value.Type == JTokenType.Null) ? 0 : value.Value<int>();
        }

        public static decimal GetJTokenDecimalValue(JToken Token, string Path)
        {
            JToken value = Token?.SelectToken(Path);
            return (value == null || value.Type == JTokenType.Null) ? 0 : value.Value<decimal>();
        }

        public static bool GetJTokenBooleanValue(JToken Token, string Path)
        {
            JToken value = Token?.SelectToken(Path);
            return (value == null || value.Type == JTokenType.Null) ? false : value.Value<bool>();
        }

        public static DateTime GetJTokenDateTimeValue(JToken Token, string Path)
        {
            JToken value = Token?.SelectToken(Path);
            if (value == null || value.Type == JTokenType.Null || string.IsNullOrEmpty(value.ToString()))
                return DateTime.MinValue;

            return value.Type == JTokenType.Date ? value.Value<DateTime>() : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
        }

        /// <summary>The date of one field joined with the time of day of another.</summary>
        public static DateTime GetJTokenDateTimeValueFromSeparateDateAndTime(JToken Token, string DatePath, string TimePath)
        {
            DateTime Result = GetJTokenDateTimeValue(Token, DatePath).Date;
            string time = GetJTokenStringValue(Token, TimePath);
            if (!string.IsNullOrEmpty(time))
            {
                TimeSpan timeOfDay;
                if (TimeSpan.TryParse(time, CultureInfo.InvariantCulture, out timeOfDay))
                    Result = Result.Add(timeOfDay);
                else
                    Result = Result.Add(GetJTokenDateTimeValue(Token, TimePath).TimeOfDay);
            }

            return Result;
        }

        public static string ConvertDateToGraphQLValue(DateTime Value)
        {
            return Value.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>The JSON reply as XML under the element "root": root/data/&lt;object&gt;/items/&lt;field&gt;.</summary>
        public static XmlDocument ConvertGraphQLResponseToXML(string Value)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeXmlNode(Value, "root");
        }

        /// <summary>Lower case without diacritics, as stored in the *_Lower columns.</summary>
        public static string GetNormalizeStringForFind(string Value)
        {
            if (string.IsNullOrEmpty(Value))
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            foreach (char c in Value.ToLower(CultureInfo.InvariantCulture).Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>Money keeps an empty date as its minimum date.</summary>
        public static bool IsEmptyMoneyDate(DateTime Value)
        {
            return Value.Date <= new DateTime(1900, 1, 1);
        }

        public static decimal CalculateCenaBDPHFromCenaSDPH(decimal CenaSDPH, decimal SazbaDPH, int Decimals)
        {
            return Math.Round(CenaSDPH * 100 / (100 + SazbaDPH), Decimals, MidpointRounding.AwayFromZero);
        }

        public static decimal CalculateCenaSDPHFromCenaBDPH(decimal CenaBDPH, decimal SazbaDPH, int Decimals)
        {
            return Math.Round(CenaBDPH * (100 + SazbaDPH) / 100, Decimals, MidpointRounding.AwayFromZero);
        }

        public static decimal CalculateCenaFromSleva(decimal Zaklad, decimal Sleva, int Decimals)
        {
            return Math.Round(Zaklad * (100 - Sleva) / 100, Decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The price with or without VAT (VcetneDPH) from a price that includes VAT or not
        /// (CenaVcetneDPH), rounded to four places as the app keeps unit prices (the stock card shows them N4).
        /// </summary>
        public static decimal CalculateCena(decimal Cena, bool CenaVcetneDPH, decimal SazbaDPH, bool VcetneDPH)
        {
            if (CenaVcetneDPH == VcetneDPH)
                return Math.Round(Cena, 4, MidpointRounding.AwayFromZero);

            return VcetneDPH ? CalculateCenaSDPHFromCenaBDPH(Cena, SazbaDPH, 4) : CalculateCenaBDPHFromCenaSDPH(Cena, SazbaDPH, 4);
        }

        /// <summary>
        /// Parses a number typed by the user. ErrorMessage names the field (Caption) when the text
        /// is no number, is negative while NotNegative is set, or exceeds MaxValue while
        /// CheckMaxValue is set.
        /// </summary>
        public static bool CheckAndConvertDecimalValue(string Caption, string Value, out decimal Result, out string ErrorMessage, bool NotNegative, bool CheckMaxValue, decimal MaxValue)
        {
            ErrorMessage = string.Empty;
            string text = (Value ?? string.Empty).Replace(" ", string.Empty).Replace("\u00A0", string.Empty).Replace("\u202F", string.Empty);

            if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out Result))
            {
                ErrorMessage = string.Format("Hodnota {0} není platné číslo.", Caption);
                return false;
            }

            if (NotNegative && Result < 0)
            {
                ErrorMessage = string.Format("Hodnota {0} nesmí být záporná.", Caption);
                return false;
            }

            if (CheckMaxValue && Result > MaxValue)
            {
                ErrorMessage = string.Format("Hodnota {0} nesmí být větší než {1}.", Caption, MaxValue);
                return false;
            }

            return true;
        }

        /// <summary>Number of decimal places that carry a digit: 1.250 gives 2.</summary>
        public static int GetDecimalDecimalPartCount(decimal Value)
        {
            return (decimal.GetBits(TrimNonPlacesDecimal(Value))[3] >> 16) & 0xFF;
        }

        /// <summary>The value without trailing zeros in its decimal places: 21.00 gives 21.</summary>
        public static decimal TrimNonPlacesDecimal(decimal Value)
        {
            return Value / 1.0000000000000000000000000000m;
        }

        public static MoneyTypCeny GetPriceTypeFromGraphQLValue(string Value)
        {
            switch (Value)
            {
                case "WITH_VAT":
                    return MoneyTypCeny.SDPH;
                case "ONLY_VAT":
                    return MoneyTypCeny.JenDPH;
                case "ONLY_BASE":
                    return MoneyTypCeny.JenZaklad;
                default:
                    return MoneyTypCeny.BezDPH;
            }
        }

        public static string GetPriceTypeGraphQLValue(MoneyTypCeny Value)
        {
            switch (Value)
            {
                case MoneyTypCeny.SDPH:
                case MoneyTypCeny.SDPH_Old:
                    return "WITH_VAT";
                case MoneyTypCeny.JenDPH:
                    return "ONLY_VAT";
                case MoneyTypCeny.JenZaklad:
                    return "ONLY_BASE";
                default:
                    return "WITHOUT_VAT";
            }
        }

        public static string GetTypCenyHumanName(MoneyTypCeny Value)
        {
            return Common.Utils.GetTypCenyString(Value == MoneyTypCeny.SDPH ? (int)MoneyTypCeny.SDPH_Old : (int)Value);
        }

        #endregion
    }
}
