// Part of the accounting system's GraphQL API stand-in (GraphQLMutations.cs): the shopping cart
// the app sends as a received order (ShoppingCartSender). Like the other imports it goes through
// the agenda's XML transfer definition. The order gets the next number of its order type's series
// (documentType + year + four digits), a new id and guid; its partner and final recipient are
// linked to the companies of the guids sent, each item to its warehouse stock (warehouse and
// article guids), which also gives the item's unit and codes; the amounts are added up by VAT
// rate from the items (unit price after discount x amount, by the price type). The order is then
// found by receivedOrders like the agenda's own orders.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public static class GraphQLCartMutations
    {
        [GraphQLMutation("createReceivedOrder")]
        public static JToken CreateReceivedOrder(GraphQLContext Context, JObject Arguments)
        {
            GraphQLMutations.CheckTransfer(Context, Arguments);
            JObject order = Arguments["receivedOrder"] as JObject ?? throw new GraphQLException("The argument `receivedOrder` is missing.");

            if (!DateTime.TryParseExact((string)order["dateOfIssue"], "M.d.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateOfIssue))
                throw new GraphQLException($"`{order["dateOfIssue"]}` is not a date.");
            JArray companies = Context.Read("companies") ?? new JArray();
            JArray stocks = Context.Read("warehouseStocks") ?? new JArray();
            JArray orders = Context.Read("receivedOrders") ?? new JArray();

            string series = (string)order["documentType"] + dateOfIssue.ToString("yy");
            int number = orders.Select(Item => (string)Item["documentNumber"] ?? string.Empty)
                .Where(Number => Number.Length == series.Length + 4 && Number.StartsWith(series) && Number[series.Length..].All(char.IsAsciiDigit))
                .Select(Number => int.Parse(Number[series.Length..])).DefaultIfEmpty(0).Max() + 1;
            DateTime now = DateTime.Now;

            JObject partner = (JObject)order["partnerAddress"] ?? new JObject();
            partner["company"] = Find(companies, partner["guid"]);
            JObject delivery = new JObject
            {
                ["guid"] = order.SelectToken("deliveryAddress.guid"),
                ["address"] = order.SelectToken("deliveryAddress.deliveryAddress"),
                ["company"] = Find(companies, order.SelectToken("deliveryAddress.guid"))
            };

            JArray items = new JArray();
            Dictionary<decimal, (decimal Base, decimal Vat)> summary = new();
            foreach (JObject item in (order["items"] as JArray ?? new JArray()).OfType<JObject>())
            {
                string warehouse = Guid(item.SelectToken("warehouse.guid")), article = Guid(item.SelectToken("article.guid"));
                JToken stock = stocks.FirstOrDefault(Stock => Guid(Stock.SelectToken("warehouse.guid")) == warehouse && Guid(Stock.SelectToken("article.guid")) == article)
                    ?? throw new GraphQLException($"The stock item of the article `{item.SelectToken("article.guid")}` in the warehouse `{item.SelectToken("warehouse.guid")}` was not found.");
                item["sequence"] = items.Count + 1;
                item["warehouse"] = stock["warehouse"];
                item["article"] = stock["article"];
                item["amountUnit"] = stock["mainMeasureUnit"];
                item["shortCut"] = stock["shortCut"];
                item["catalogue"] = stock["catalogue"];
                item["barCode"] = stock["barCode"];
                item["plu"] = stock["plu"];
                item["unitPrice"] = item["unitPriceHc"];
                items.Add(item);

                decimal rate = (decimal)item["vatRate"], total = Math.Round((decimal)item["unitPriceHc"] * (decimal)item["amount"], 2, MidpointRounding.AwayFromZero);
                string priceType = (string)item["priceType"];
                decimal lineBase = priceType switch
                {
                    "WITH_VAT" => Math.Round(total * 100 / (100 + rate), 2, MidpointRounding.AwayFromZero),
                    "ONLY_VAT" => 0m,
                    _ => total
                };
                decimal lineVat = priceType switch
                {
                    "WITH_VAT" or "ONLY_VAT" => total - lineBase,
                    "ONLY_BASE" => 0m,
                    _ => Math.Round(total * rate / 100, 2, MidpointRounding.AwayFromZero)
                };
                (decimal Base, decimal Vat) sum = summary.GetValueOrDefault(rate);
                summary[rate] = (sum.Base + lineBase, sum.Vat + lineVat);
            }

            JArray vatRateSummary = new JArray(summary.Select(Rate => new JObject { ["vatRate"] = Rate.Key, ["totalWithoutVat"] = Rate.Value.Base, ["totalVat"] = Rate.Value.Vat }));
            decimal totalWithVat = summary.Values.Sum(Rate => Rate.Base + Rate.Vat);
            order["id"] = orders.Select(Item => (int?)Item["id"] ?? 0).DefaultIfEmpty(0).Max() + 1;
            order["guid"] = System.Guid.NewGuid().ToString();
            order["year"] = dateOfIssue.Year;
            order["documentNumber"] = series + number.ToString("0000");
            order["dateOfIssue"] = dateOfIssue.ToString("yyyy-MM-dd'T'HH:mm:ss");
            order["lastChangeDate"] = now.ToString("yyyy-MM-dd'T'00:00:00");
            order["lastChangeTime"] = now.ToString("HH:mm:ss");
            order["partnerAddress"] = partner;
            order["deliveryAddress"] = delivery;
            order["items"] = items;
            order["vatRateSummaryHc"] = vatRateSummary;
            order["vatRateSummary"] = vatRateSummary.DeepClone();
            order["totalWithVatHc"] = totalWithVat;
            order["totalWithVat"] = totalWithVat;
            orders.Add(order);
            Context.Write("receivedOrders", orders);

            return new JObject { ["guid"] = order["guid"], ["isSuccess"] = true };
        }

        /// <summary>A guid as the API compares them: without braces, lower case.</summary>
        public static string Guid(JToken Value)
        {
            return ((string)Value ?? string.Empty).Trim('{', '}').ToLowerInvariant();
        }

        /// <summary>The company of the guid as the order refers to it; null for none.</summary>
        private static JToken Find(JArray Companies, JToken GuidValue)
        {
            JToken company = string.IsNullOrEmpty(Guid(GuidValue)) ? null : Companies.FirstOrDefault(Item => Guid(Item["guid"]) == Guid(GuidValue));
            return company == null ? null : new JObject { ["id"] = company["id"], ["guid"] = company["guid"], ["email"] = company["email"], ["phoneNumber"] = company["phoneNumber"] };
        }
    }
}
