/*
 * Talks to a GraphQL HTTP API: it gets an access token from a token endpoint using
 * client-credential Basic auth, then posts queries wrapped as JSON with that token and an optional
 * agenda header. CallAPIEx fetches a new token when the current one is missing or past its expiry,
 * sends one query, and returns the raw response body. On failure it returns an empty string and
 * sets ErrorMessage instead. CallAPI wraps it and retries once with a fresh token when the failure
 * text contains a listed error code. The DataTable methods send fixed queries and read the JSON by
 * converting it to XML. AccessToken and ErrorMessage are shared state that the calls overwrite.
 */
using System.Text;
using System.Net;
using System.Xml;
using Newtonsoft.Json;
using System.Data;

namespace MoneyS3
{
    /// <summary>
    /// Resolution of the request to the server
	/// Resolven příkazu na server
    /// </summary>
    internal class GraphQLS3APIWorker
    {
        /// <summary>
        /// Error codes that justify one token refresh and retry in CallAPI. They are matched by
        /// substring against ErrorMessage, which embeds the raw response body.
        /// </summary>
        private List<string> firstIgnoreErrorsList = new();

        public GraphQLS3APIWorker(string MoneyAPIURL, string AccessTokenURL, GraphQLS3APIGrantType GrantType, string ClientID, string ClientSecret, string Scope, string AppId)
        {
            this.MoneyAPIURL = MoneyAPIURL;
            this.AccessTokenURL = AccessTokenURL;
            this.GrantType = GrantType;
            this.ClientID = ClientID;
            this.ClientSecret = ClientSecret;
            this.Scope = Scope;
            this.AppId = AppId;

            // Debug output stays off until a caller sets DebugPath to a non-empty folder.
            DebugPath = string.Empty;
            DebugFiles = new();

            // The surrounding double quotes are part of each entry, so only the quoted JSON string
            // value matches, not the bare word appearing inside longer text.
            firstIgnoreErrorsList.Add(@"""AUTH_NOT_AUTHENTICATED""");
            firstIgnoreErrorsList.Add(@"""INVALID_LICENSE""");
        }

        /// <summary>
        /// MoneyAPIURL
        /// </summary>
        public string MoneyAPIURL { get; set; }
        /// <summary>
        /// AccessTokenURL
        /// </summary>
        public string AccessTokenURL { get; set; }
        /// <summary>
        /// Grant Type (compatibility)
        /// </summary>
        public GraphQLS3APIGrantType GrantType { get; set; }
        /// <summary>
        /// ClientID
        /// </summary>
        public string ClientID { get; set; }

        /// <summary>
        /// ClientSecret
        /// </summary>
        public string ClientSecret { get; set; }
        /// <summary>
        /// Scope
        /// </summary>
        public string Scope { get; set; }
        /// <summary>
        /// AppId
        /// </summary>
        public string AppId { get; set; }
        /// <summary>
        /// NewAccessToken
        /// </summary>
        public GraphQLS3APIAccessToken AccessToken { get; private set; }
        /// <summary>
        /// DebugPath: folder location for debug GraphQL dialogs (query/response)
        /// </summary>
        public string DebugPath { get; set; }
        /// <summary>
        /// DebugFiles
        /// </summary>
        public List<string> DebugFiles { get; set; }
        /// <summary>
        /// Disable the first response errors list (typically used when refreshing the token without repeating the last command).
        /// </summary>
        public bool DisableFirstIgnoreErrorsList { get; set; }

        /// <summary>
        /// ErrorMessage
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Get a new access token.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetNewAccessToken()
        {
            Boolean Result = false;
            // The old token is cleared first, so any failure below leaves AccessToken null and the
            // next CallAPIEx tries again.
            AccessToken = null;
            // The expiry is measured from this moment, taken before the request is sent. The
            // stored expiry is therefore never later than the server's own.
            DateTime nowDateTime = DateTime.Now;
            try
            {
                Dictionary<string, string> reqTokenValues = new();
                string gt = string.Empty;
                // Only ClientCredentials maps to a grant name; any other value sends an empty
                // grant_type.
                if (GrantType == GraphQLS3APIGrantType.ClientCredentials) gt = "client_credentials";
                reqTokenValues.Add("grant_type", gt);
                reqTokenValues.Add("scope", Scope);

                // Builds a form body such as grant_type=client_credentials&scope=a%20b, with each
                // key and value URL-encoded separately.
                IEnumerable<string> collectionTest = reqTokenValues.Select(i => WebUtility.UrlEncode(i.Key) + "=" + WebUtility.UrlEncode(i.Value));
                StringContent reqContent = new(string.Join("&", collectionTest), null, "application/x-www-form-urlencoded");

                HttpClient http = new();

                // This static setting applies process-wide and is set again on every call, just
                // before the request goes out.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // Client ID and secret travel as "id:secret" encoded in UTF-8 and Base64 in the
                // Authorization header; the form body carries only grant type and scope.
                http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                        "Basic", Convert.ToBase64String(
                            System.Text.Encoding.UTF8.GetBytes(
                               string.Format("{0}:{1}", ClientID, ClientSecret))));
                var response = await http.PostAsync(string.Format("{0}?AppId={1}", AccessTokenURL, AppId), reqContent);
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    GraphQLS3APIAccessToken responseJson = new()
                    {
                        AccessToken = GetSimpleJSonValue(responseContent, "access_token")
                    };

                    // A success status without an access_token field still counts as failure, so
                    // AccessToken stays null.
                    if (string.IsNullOrEmpty(responseJson.AccessToken))
                    {
                        ErrorMessage = "Error in GetAccessToken (Access Token is empty).";
                        return Result;
                    }

                    responseJson.TokenType = GetSimpleJSonValue(responseContent, "token_type");
                    responseJson.Scope = GetSimpleJSonValue(responseContent, "scope");
                    // If expires_in is missing or not an integer, the expiry stays at MinValue.
                    // CallAPIEx then treats the token as expired and requests a new one on every
                    // call.
                    responseJson.ExpirationDateTime = DateTime.MinValue;
                    Int32 ExpireIn = 0;
                    if (int.TryParse(GetSimpleJSonValue(responseContent, "expires_in"), out ExpireIn))
                    {
                        // Example: with expires_in = 3600 and the clock at 10:00:00 before the
                        // request, the token is treated as valid until 11:00:00.
                        responseJson.ExpirationDateTime = nowDateTime.AddSeconds(ExpireIn);
                    };

                    AccessToken = responseJson;
                }
                else
                {
                    ErrorMessage = string.Format("Error in GetAccessToken (StatusCode {0}). Response: {1}", response.StatusCode.ToString(), responseContent);
                    // For the "not found or is dead" response, a Czech hint is put in front of the
                    // message. It tells the user to check that the host computer is on and the API
                    // service is running there.
                    if (ErrorMessage.ToLower().Contains("not found or is dead")) ErrorMessage = string.Format("Zkontrolujte, zda je hlavní počítač s Money zapnutý a zda je na něm spuštěna služba S3 API. {0}", ErrorMessage);
                    return Result;
                }
            }
            catch (Exception Ex)
            {
                ErrorMessage = Ex.Message;
                return Result;
            }

            Result = true;

            return Result;
        }

        /// <summary>
        ///  Call GraphQL API: wrapper for Call checking firstIgnoreErrorsList
        /// </summary>
        /// <param name="JSonCommandString"></param>
        /// <param name="AgendaID"></param>
        /// <returns></returns>
        public async Task<string> CallAPI(string JSonCommandString, string AgendaID)
        {
            String Result = string.Empty;
            // At most two passes: the first attempt, plus one retry after a token refresh.
            for (var Attempt = 0; Attempt <= 1; Attempt++)
            {
                Result = await CallAPIEx(JSonCommandString, AgendaID);

                // Any non-empty body counts as success, even if it holds GraphQL errors.
                // DisableFirstIgnoreErrorsList makes a failed first attempt final.
                if (!string.IsNullOrEmpty(Result) || DisableFirstIgnoreErrorsList) break;

                if (Attempt == 0)
                {
                    Boolean Update = true;
                    foreach (String S in firstIgnoreErrorsList)
                    {
                        // Each matching entry triggers its own refresh. If the refresh fails,
                        // ErrorMessage is that refresh's error and an empty string is returned.
                        if (ErrorMessage.Contains(S))
                        {
                            if (!await GetNewAccessToken()) return Result;
                            Update = false;
                            // Update credentials and try again.
                        }
                    }
                    // Update stays true when no listed code matched, so unrelated failures are not
                    // retried.
                    if (Update)
                    {
                        // Exit if reason of error is not in the firstIgnoreErrorsList.
                        break;
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Call GraphQL API
        /// </summary>
        /// <param name="JSonCommandString"></param>
        /// <param name="AgendaID"></param>
        /// <returns></returns>
        public async Task<string> CallAPIEx(string JSonCommandString, string AgendaID)
        {
            String Result = string.Empty;

            // Determine new token by simple status (Null or Timed-out).
            if (AccessToken == null || DateTime.Now > AccessToken.ExpirationDateTime)
            {
                // Refresh token.
                if (!await GetNewAccessToken()) return Result;
            }

            // The query is sent as a JSON string value, e.g. {agendas{...}} becomes
            // {"query":"{agendas{...}}"}. Quotes and newlines inside the query are escaped by
            // ToLiteral.
            StringBuilder jSonCommandStringFinal = new();
            jSonCommandStringFinal.Append(@"{""query"":""");
            jSonCommandStringFinal.Append(ToLiteral(JSonCommandString));
            jSonCommandStringFinal.Append(@"""}");

            if (!string.IsNullOrEmpty(DebugPath))
            {
                // File names carry a millisecond timestamp, e.g.
                // debug_graphql_query_2020-01-31_14-05-09-123, and each name is recorded in
                // DebugFiles. The query file holds the unwrapped command.
                string debugQuery = String.Format("{0}debug_graphql_query_{1}", IncludeTrailingPathDelimiter(DebugPath), DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff"));
                DebugFiles.Add(debugQuery);
                // Write failures are swallowed so that debug output never stops the API call.
                try { File.WriteAllText(debugQuery, JSonCommandString); } catch { };
            }

            try
            {
                StringContent reqContent = new(jSonCommandStringFinal.ToString(), null, "application/json");

                HttpClient http = new();

                if (!String.IsNullOrEmpty(AgendaID))
                {
                    // The agenda selects which data set the server queries; when empty, the header
                    // is omitted.
                    http.DefaultRequestHeaders.Add("Agendaid", AgendaID);
                }

                // The header value is "<token_type> <access_token>", e.g. "Bearer abc", as read
                // from the token response.
                http.DefaultRequestHeaders.Add("Authorization", string.Format("{0} {1}", AccessToken.TokenType, AccessToken.AccessToken));

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                var response = await http.PostAsync(MoneyAPIURL, reqContent);
                Result = await response.Content.ReadAsStringAsync();
                // On an error status, the body is kept only inside ErrorMessage and the caller
                // receives an empty string. CallAPI relies on this to detect failures and match
                // error codes.
                if (!response.IsSuccessStatusCode)
                {
                    ErrorMessage = string.Format("Error in CallAPI (StatusCode {0}). Response: {1}", response.StatusCode.ToString(), Result);
                    if (ErrorMessage.ToLower().Contains("not found or is dead")) ErrorMessage = string.Format("Zkontrolujte, zda je hlavní počítač s Money zapnutý a zda je na něm spuštěna služba S3 API. {0}", ErrorMessage);
                    Result = string.Empty;
                    return Result;
                }
            }
            catch (Exception Ex)
            {
                ErrorMessage = Ex.Message;
                return Result;
            }

            // The response file is written only for successful calls; failures return before this
            // point.
            if (!string.IsNullOrEmpty(DebugPath))
            {
                string debugQuery = String.Format("{0}debug_graphql_response_{1}", IncludeTrailingPathDelimiter(DebugPath), DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff"));
                DebugFiles.Add(debugQuery);
                try { File.WriteAllText(debugQuery, Result); } catch { };
            }

            return Result;
        }

        /// <summary>
        /// GetAgendasDataTable
        /// </summary>
        /// <returns></returns>
        public async Task<DataTable> GetAgendasDataTable()
        {
            // Stays null on any failure, so a caller can tell failure (null) from an empty table.
            DataTable Result = null;

            DataTable dt = new(@"Agendas");

            dt.Columns.Add(@"guid");
            dt.Columns.Add(@"name");
            dt.Columns.Add(@"displayName");
            dt.Columns.Add(@"folder");
            dt.Columns.Add(@"code");
            dt.Columns.Add(@"identificationNumber");

            DataRow dr = null;

            // Page size. Pass p asks for take 50, skip 50*p: p = 0 gives skip 0, p = 1 gives skip
            // 50, and so on.
            Int32 maxCountInPage = 50;

            Int32 p = 0;
            while (p > -1)
            {
                var jsonCommandString = @"{agendas(take:#take#, skip:#skip#) {items {guid, name, displayName, folder, code, identificationNumber}}}".Replace("#take#", maxCountInPage.ToString()).Replace("#skip#", (maxCountInPage * p).ToString());

                string responseContent = await CallAPI(jsonCommandString, string.Empty);
                // A failure on a later page discards the rows already collected and returns null.
                if (string.IsNullOrEmpty(responseContent)) return Result;

                try
                {
                    // DeserializeXmlNode wraps the JSON in a root element. Each element of the
                    // items array becomes its own items node, so the path below yields one node
                    // per agenda.
                    XmlDocument xmlDoc = JsonConvert.DeserializeXmlNode(responseContent, @"root");
                    XmlNodeList displayItems = xmlDoc.SelectNodes("root/data/agendas/items");
                    // Paging stops at the first page that returns no items. A full table therefore
                    // takes one extra request beyond the last page with data.
                    if (displayItems == null || displayItems.Count == 0) break;
                    foreach (XmlNode xn in displayItems)
                    {
                        dr = dt.NewRow();
                        // SelectSingleNode returns null if a field is absent, which makes
                        // InnerText throw. That lands in the catch and turns the whole result into
                        // null.
                        dr["guid"] = xn.SelectSingleNode("guid").InnerText;
                        dr["name"] = xn.SelectSingleNode("name").InnerText;
                        dr["displayName"] = xn.SelectSingleNode("displayName").InnerText;
                        dr["folder"] = xn.SelectSingleNode("folder").InnerText;
                        dr["code"] = xn.SelectSingleNode("code").InnerText;
                        dr["identificationNumber"] = xn.SelectSingleNode("identificationNumber").InnerText;
                        dt.Rows.Add(dr);
                    }
                }
                catch (Exception Ex)
                {
                    ErrorMessage = Ex.Message;
                    return Result;
                }
                p++;
            }

            Result = dt;

            return Result;
        }

        /// <summary>
        /// GetYearsDataTable
        /// </summary>
        /// <param name="AgendaID"></param>
        /// <returns></returns>
        public async Task<DataTable> GetYearsDataTable(string AgendaID)
        {
            DataTable Result = null;

            DataTable dt = new(@"Years");

            dt.Columns.Add(@"id");
            dt.Columns.Add(@"year");
            dt.Columns.Add(@"dateFrom", typeof(DateTime));
            dt.Columns.Add(@"dateTo", typeof(DateTime));

            DataRow dr = null;

            // The years query has no paging, so one call returns all years for the given agenda.
            var jsonCommandString = @"{years { id, year, dateFrom, dateTo}}";

            string responseContent = await CallAPI(jsonCommandString, AgendaID);
            if (string.IsNullOrEmpty(responseContent)) return Result;

            try
            {
                XmlDocument xmlDoc = JsonConvert.DeserializeXmlNode(responseContent, @"root");
                // As with agendas, each element of the years array becomes a separate years node
                // under data.
                XmlNodeList displayItems = xmlDoc.SelectNodes("root/data/years");
                foreach (XmlNode xn in displayItems)
                {
                    dr = dt.NewRow();
                    dr["id"] = xn.SelectSingleNode("id").InnerText;
                    dr["year"] = xn.SelectSingleNode("year").InnerText;
                    // XmlConvert parses ISO 8601 text, and Local mode converts it to local time
                    // before it is stored in the typed DateTime column.
                    dr["dateFrom"] = XmlConvert.ToDateTime(xn.SelectSingleNode("dateFrom").InnerText, XmlDateTimeSerializationMode.Local);
                    dr["dateTo"] = XmlConvert.ToDateTime(xn.SelectSingleNode("dateTo").InnerText, XmlDateTimeSerializationMode.Local);
                    dt.Rows.Add(dr);
                }
            }
            catch (Exception Ex)
            {
                ErrorMessage = Ex.Message;
                return Result;
            }

            Result = dt;

            return Result;
        }

        /// <summary>
        /// Literal
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        string ToLiteral(string input)
        {
            // SerializeObject produces a quoted, escaped JSON string and Trim removes the outer
            // quotes. For example, a"b becomes "a\"b", which becomes a\"b, ready to embed between
            // quotes.
            return JsonConvert.SerializeObject(input).Trim('"');            
        }

        /// <summary>
        /// GetSimpleJSonValue
        /// </summary>
        /// <returns></returns>
        string GetSimpleJSonValue(string JSonString, string FieldName)
        {
            string Result = string.Empty;

            XmlDocument xmlDoc = null;
            try 
            { 
                // Top-level JSON properties become child elements of root. For example,
                // {"access_token":"abc"} gives root/access_token with text "abc".
                xmlDoc = JsonConvert.DeserializeXmlNode(JSonString, "root");
            }
            catch
            {
                // Text that is not valid JSON yields an empty string rather than an exception, and
                // callers treat empty as "missing".
                return Result;
            }            
            var Node = xmlDoc.SelectSingleNode(string.Format("root/{0}", FieldName));
            // A missing field also yields an empty string.
            if (Node != null) Result = Node.InnerText;

            return Result;
        }

        /// <summary>
        /// IncludeTrailingPathDelimiter
        /// </summary>
        /// <param name="Path"></param>
        /// <returns></returns>
        private string IncludeTrailingPathDelimiter(string Path)
        {
            // Example: "C:\debug" becomes "C:\debug\" on Windows, while "C:\debug\" is returned
            // unchanged.
            if (Path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                return Path;
            }

            return Path + System.IO.Path.DirectorySeparatorChar; 
        }
    }

    /// <summary>
    /// NewAccessTokenResponse
    /// </summary>
    internal class GraphQLS3APIAccessToken
    {
        /// <summary>
        /// AccessToken
        /// </summary>
        public string AccessToken { get; set; }
        /// <summary>
        /// ExpirationDateTime
        /// </summary>
        public DateTime ExpirationDateTime { get; set; }
        /// <summary>
        /// TokenType
        /// </summary>
        public string TokenType { get; set; }
        /// <summary>
        /// Scope
        /// </summary>
        public string Scope { get; set; }
    }
}
