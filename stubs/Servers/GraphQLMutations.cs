// Part of the accounting system's GraphQL API stand-in: the imports the app sends. Each goes
// through an XML transfer definition of the agenda (definitionXMLTransfers, type IMPORT), as the
// API requires.
using Newtonsoft.Json.Linq;

namespace Servers
{
    public static class GraphQLMutations
    {
        /// <summary>
        /// Imports a company into the agenda's companies: the one with the same guid gets the
        /// fields sent (the others stay), a company without guid gets a new one.
        /// </summary>
        [GraphQLMutation("createCompany")]
        public static JToken CreateCompany(GraphQLContext Context, JObject Arguments)
        {
            CheckTransfer(Context, Arguments);

            JObject company = (JObject)Arguments["company"];
            string guid = (string)company["guid"];
            if (string.IsNullOrEmpty(guid))
                company["guid"] = guid = Guid.NewGuid().ToString();

            JArray companies = Context.Read("companies") ?? new JArray();
            JObject existing = companies.OfType<JObject>().FirstOrDefault(Item => (string)Item["guid"] == guid);
            if (existing != null)
                existing.Merge(company);
            else
                companies.Add(company);
            Context.Write("companies", companies);

            return new JObject { ["guid"] = guid, ["isSuccess"] = true };
        }

        /// <summary>The import's XML transfer definition must exist in the agenda.</summary>
        public static void CheckTransfer(GraphQLContext Context, JObject Arguments)
        {
            string shortCut = (string)Arguments.SelectToken("definitionXMLTransfer.shortCut");
            JArray transfers = Context.Read("definitionXMLTransfers") ?? new JArray();
            if (!transfers.Any(Item => (string)Item["shortCut"] == shortCut && (string)Item["type"] == "IMPORT"))
                throw new GraphQLException($"The XML transfer definition `{shortCut}` was not found.");
        }
    }
}
