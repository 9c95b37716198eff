// The accounting system's GraphQL API stand-in's data (GraphQLServer.cs). Read from the sample
// folder graphql/ beside the program; a file the stand-in changes is written to its working
// folder, whose files then take the place of the sample files of the same name (the sample files
// stay as they are). Files are read at each request.
//   api-keys.json              the API keys of each API server (its domain): Domain, ClientID,
//                              ClientSecret, TokenLifetime (seconds, the expires_in of its tokens)
//   agendas.json               the root agendas: the agendas of all API servers, each with the
//                              domain it belongs to
//   <agenda guid>/<root>.json  a query root of one agenda (Agendaid header): a JSON array of items
//   access-tokens.json         (working folder) the tokens given out, till they expire
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class GraphQLClient
    {
        public string Domain { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public int TokenLifetime { get; set; } = 3600;
    }

    public class GraphQLToken
    {
        public string Domain { get; set; }
        public DateTime Expires { get; set; }
    }

    public class GraphQLStore
    {
        private const string ClientsFile = "api-keys.json";
        private const string TokensFile = "access-tokens.json";
        private const string AgendasRoot = "agendas";

        private readonly string sampleFolder;
        private readonly string workFolder;

        public GraphQLStore(string WorkFolder, string SampleFolder)
        {
            this.workFolder = Path.GetFullPath(WorkFolder);
            this.sampleFolder = SampleFolder;
        }

        public string WorkFolder => this.workFolder;

        /// <summary>Runs the action alone on the data.</summary>
        public T Run<T>(Func<T> Action)
        {
            lock (this)
            {
                return Action();
            }
        }

        #region Keys and tokens

        /// <summary>The API keys of that ID and secret; null for none.</summary>
        public GraphQLClient FindClient(string ClientID, string ClientSecret)
        {
            return this.ReadFile(ClientsFile)?.ToObject<List<GraphQLClient>>().Find(c => c.ClientID == ClientID && c.ClientSecret == ClientSecret);
        }

        /// <summary>A new access token of the client; the expired ones are dropped.</summary>
        public string IssueToken(GraphQLClient Client)
        {
            Dictionary<string, GraphQLToken> Tokens = this.ReadTokens();
            foreach (string Expired in Tokens.Where(t => t.Value.Expires <= DateTime.UtcNow).Select(t => t.Key).ToList())
                Tokens.Remove(Expired);

            string Result = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)).ToLower();
            Tokens[Result] = new GraphQLToken { Domain = Client.Domain, Expires = DateTime.UtcNow.AddSeconds(Client.TokenLifetime) };
            this.WriteFile(TokensFile, JObject.FromObject(Tokens));
            return Result;
        }

        /// <summary>The token's grant; null for an unknown or expired token.</summary>
        public GraphQLToken FindToken(string Token)
        {
            GraphQLToken Result = this.ReadTokens().GetValueOrDefault(Token ?? string.Empty);
            return Result != null && Result.Expires > DateTime.UtcNow ? Result : null;
        }

        private Dictionary<string, GraphQLToken> ReadTokens()
        {
            return this.ReadFile(TokensFile)?.ToObject<Dictionary<string, GraphQLToken>>() ?? new();
        }

        #endregion

        #region Roots

        /// <summary>
        /// The items of a root: without an agenda those of the domain's API server, else those of
        /// the agenda, which must be one of the domain's. Null when there is no such root.
        /// </summary>
        public JArray ReadRoot(string Domain, string AgendaID, string Root)
        {
            if (string.IsNullOrEmpty(AgendaID))
            {
                JArray All = this.ReadFile(Root + ".json") as JArray;
                return All == null ? null : new JArray(All.Where(Item => (string)Item["domain"] == Domain));
            }

            this.CheckAgenda(Domain, AgendaID);
            return this.ReadFile(Path.Combine(AgendaID, Root + ".json")) as JArray;
        }

        /// <summary>Replaces the items of a root of the agenda, one of the domain's.</summary>
        public void WriteRoot(string Domain, string AgendaID, string Root, JArray Items)
        {
            if (string.IsNullOrEmpty(AgendaID))
                throw new GraphQLException("The Agendaid header is missing.");
            this.CheckAgenda(Domain, AgendaID);
            this.WriteFile(Path.Combine(AgendaID, Root + ".json"), Items);
        }

        private void CheckAgenda(string Domain, string AgendaID)
        {
            if (!this.ReadRoot(Domain, string.Empty, AgendasRoot).Any(Agenda => (string)Agenda["guid"] == AgendaID))
                throw new GraphQLException($"The agenda `{AgendaID}` was not found.");
        }

        #endregion

        #region Files

        private JToken ReadFile(string Name)
        {
            string FileName = Path.Combine(this.workFolder, Name);
            if (!File.Exists(FileName))
                FileName = Path.Combine(this.sampleFolder, Name);
            if (!File.Exists(FileName))
                return null;

            using JsonTextReader Reader = new JsonTextReader(File.OpenText(FileName))
            {
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Decimal
            };
            return JToken.ReadFrom(Reader);
        }

        private void WriteFile(string Name, JToken Value)
        {
            string FileName = Path.Combine(this.workFolder, Name);
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            File.WriteAllText(FileName, Value.ToString(Formatting.Indented));
        }

        #endregion
    }
}
