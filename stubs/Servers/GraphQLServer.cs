// Stand-in of the accounting system's GraphQL API (the S3 API service of the customer's Money S3,
// reached at https://<domain>.api.moneys3.eu; not rebuilt). It answers what the app's
// GraphQLS3APIWorker sends, from its own small data set (GraphQLStore.cs):
//   POST /connect/token?AppId=..   Basic ClientID:ClientSecret, form grant_type=client_credentials,
//                                  scope=s3api -> access_token, token_type, scope, expires_in
//   POST /graphql/                 {"query":"..."}, Authorization: <token_type> <access_token>,
//                                  Agendaid: <agenda guid> (not for agendas) -> {"data":{...}}
// With the service address setting the app's URLs lose the domain, so the stand-in knows the
// customer's API server by the API keys (and then by the token). The query text is read by
// GraphQLParser and answered by GraphQLExecutor. An unknown or expired token gives 401 with
// AUTH_NOT_AUTHENTICATED; a query it can not read or answer gives 400 with the error message.
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public static class GraphQLServer
    {
        public static void MapGraphQLServer(this WebApplication App, GraphQLStore Store)
        {
            App.MapPost("/connect/token", async (HttpRequest Request) =>
            {
                IFormCollection Form = Request.HasFormContentType ? await Request.ReadFormAsync() : FormCollection.Empty;
                return Store.Run(() => Token(Store, Request, Form));
            });

            App.MapPost("/graphql", async (HttpRequest Request) =>
            {
                string Body = await new StreamReader(Request.Body).ReadToEndAsync();
                return Store.Run(() => Query(Store, Request, Body));
            });
        }

        private static IResult Token(GraphQLStore Store, HttpRequest Request, IFormCollection Form)
        {
            if (string.IsNullOrEmpty(Request.Query["AppId"]))
                return TokenError(400, "invalid_request", "AppId is missing.");
            if (Form["grant_type"] != "client_credentials")
                return TokenError(400, "unsupported_grant_type", "Only client_credentials is supported.");
            if (Form["scope"] != "s3api")
                return TokenError(400, "invalid_scope", "The scope is s3api.");

            string[] Credentials = BasicCredentials(Request.Headers.Authorization.ToString());
            GraphQLClient Client = Credentials == null ? null : Store.FindClient(Credentials[0], Credentials[1]);
            if (Client == null)
                return TokenError(401, "invalid_client", "Unknown ClientID or ClientSecret.");

            return Results.Text(new JObject
            {
                ["access_token"] = Store.IssueToken(Client),
                ["token_type"] = "Bearer",
                ["expires_in"] = Client.TokenLifetime,
                ["scope"] = "s3api"
            }.ToString(Formatting.None), "application/json");
        }

        private static IResult Query(GraphQLStore Store, HttpRequest Request, string Body)
        {
            string[] Authorization = Request.Headers.Authorization.ToString().Split(' ', 2);
            GraphQLToken Token = Authorization.Length == 2 && Authorization[0] == "Bearer" ? Store.FindToken(Authorization[1]) : null;
            if (Token == null)
                return Errors(401, "The current user is not authorized to access this resource.", "AUTH_NOT_AUTHENTICATED");

            try
            {
                string Text = (string)JObject.Parse(Body)["query"];
                GraphQLContext Context = new GraphQLContext { Store = Store, Domain = Token.Domain, AgendaID = Request.Headers["Agendaid"].ToString() };
                JObject Data = GraphQLExecutor.Execute(GraphQLParser.Parse(Text), Context);
                return Results.Text(new JObject { ["data"] = Data }.ToString(Formatting.None), "application/json");
            }
            catch (JsonException)
            {
                return Errors(400, "The request body is not {\"query\":\"...\"}.", null);
            }
            catch (GraphQLException Ex)
            {
                return Errors(400, Ex.Message, null);
            }
        }

        /// <summary>ClientID and ClientSecret of a Basic header; null for another header.</summary>
        private static string[] BasicCredentials(string Header)
        {
            if (!Header.StartsWith("Basic "))
                return null;
            try
            {
                string[] Result = Encoding.UTF8.GetString(Convert.FromBase64String(Header[6..].Trim())).Split(':', 2);
                return Result.Length == 2 ? Result : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static IResult TokenError(int Status, string Error, string Description)
        {
            return Results.Text(new JObject { ["error"] = Error, ["error_description"] = Description }.ToString(Formatting.None), "application/json", null, Status);
        }

        private static IResult Errors(int Status, string Message, string Code)
        {
            JObject Error = new JObject { ["message"] = Message };
            if (Code != null)
                Error["extensions"] = new JObject { ["code"] = Code };
            return Results.Text(new JObject { ["errors"] = new JArray(Error) }.ToString(Formatting.None), "application/json", null, Status);
        }
    }
}
