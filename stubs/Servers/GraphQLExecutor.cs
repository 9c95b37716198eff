// Part of the accounting system's GraphQL API stand-in (GraphQLServer.cs): answers a parsed
// operation from the data of one agenda (GraphQLStore.cs), as the API answers the app.
// A query root is the JSON array of its data file. Its arguments: where (field conditions eq, neq,
// gte, those the app sends; nested objects as paths, e.g. warehouse: { id: { eq: 1 } }; and with a
// list or an object), order (an object or a list of objects, field: ASC|DESC, nested paths too),
// skip and take. A selection of totalCount or items gives the paged shape { totalCount, items },
// with items: [] past the end; any other selection gives the list itself (e.g. years). Each item carries only the selected fields, nested
// selections included; a field missing in the data is null.
// A mutation root is a method marked [GraphQLMutation("name")] anywhere in this project: it gets
// the agenda's data and the arguments, changes the data and returns its result object, of which
// the selected fields are sent.
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>
    /// Marks a static method <c>JToken Name(GraphQLContext Context, JObject Arguments)</c> as the
    /// mutation root of that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class GraphQLMutationAttribute : Attribute
    {
        public GraphQLMutationAttribute(string Name)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    /// <summary>What a request runs on: the client's API server (domain) and the agenda of the Agendaid header.</summary>
    public class GraphQLContext
    {
        public GraphQLStore Store { get; set; }
        public string Domain { get; set; }
        /// <summary>Empty for a request without the Agendaid header.</summary>
        public string AgendaID { get; set; }

        /// <summary>The root's items (a copy); null when the agenda has no such root.</summary>
        public JArray Read(string Root)
        {
            return this.Store.ReadRoot(this.Domain, this.AgendaID, Root);
        }

        /// <summary>Replaces the root's items of the agenda.</summary>
        public void Write(string Root, JArray Items)
        {
            this.Store.WriteRoot(this.Domain, this.AgendaID, Root, Items);
        }
    }

    public static class GraphQLExecutor
    {
        private static readonly Dictionary<string, Func<GraphQLContext, JObject, JToken>> mutations = typeof(GraphQLExecutor).Assembly.GetTypes()
            .SelectMany(Type => Type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            .Where(Method => Method.GetCustomAttribute<GraphQLMutationAttribute>() != null)
            .ToDictionary(Method => Method.GetCustomAttribute<GraphQLMutationAttribute>().Name,
                Method => Method.CreateDelegate<Func<GraphQLContext, JObject, JToken>>());

        private static readonly string[] operators = { "eq", "neq", "gte" };

        /// <summary>The "data" of the answer.</summary>
        public static JObject Execute(GraphQLOperation Operation, GraphQLContext Context)
        {
            JObject Result = new JObject();
            foreach (GraphQLField Field in Operation.Selection)
            {
                if (Operation.Type == "mutation")
                {
                    if (!mutations.TryGetValue(Field.Name, out var Mutation))
                        throw new GraphQLException($"The field `{Field.Name}` does not exist on the type `Mutation`.");
                    Result[Field.Name] = Select(Mutation(Context, Field.Arguments), Field.Selection);
                    continue;
                }

                JArray Items = Context.Read(Field.Name);
                if (Items == null)
                    throw new GraphQLException($"The field `{Field.Name}` does not exist on the type `Query`" + (string.IsNullOrEmpty(Context.AgendaID) ? " without the Agendaid header." : "."));
                Result[Field.Name] = Query(Items, Field);
            }
            return Result;
        }

        private static JToken Query(JArray Items, GraphQLField Field)
        {
            IEnumerable<JToken> Found = Items;
            if (Field.Arguments["where"] is JObject Where)
                Found = Found.Where(Item => Matches(Item, Where)).ToList();

            List<(string[] Path, bool Descending)> Order = new();
            if (Field.Arguments["order"] != null)
                foreach (JObject Part in Parts(Field.Arguments["order"]))
                    AddOrder(Part, Array.Empty<string>(), Order);
            if (Order.Count > 0)
                Found = Found.Order(Comparer<JToken>.Create((a, b) => Order
                    .Select(o => Compare(Value(a, o.Path), Value(b, o.Path)) * (o.Descending ? -1 : 1))
                    .FirstOrDefault(c => c != 0))).ToList();

            int Skip = Field.Arguments.Value<int?>("skip") ?? 0;
            int Take = Field.Arguments.Value<int?>("take") ?? int.MaxValue;
            IEnumerable<JToken> Page = Found.Skip(Skip).Take(Take);

            if (Field.Selection == null || !Field.Selection.Any(f => f.Name == "items" || f.Name == "totalCount"))
                return Select(new JArray(Page), Field.Selection);

            JObject Result = new JObject();
            foreach (GraphQLField Part in Field.Selection)
            {
                Result[Part.Name] = Part.Name switch
                {
                    "totalCount" => Found.Count(),
                    "items" => Select(new JArray(Page), Part.Selection),
                    _ => null
                };
            }
            return Result;
        }

        /// <summary>The selected fields of an object, of each object of a list.</summary>
        private static JToken Select(JToken Value, List<GraphQLField> Selection)
        {
            if (Value == null || Value.Type == JTokenType.Null)
                return JValue.CreateNull();
            if (Value is JArray List)
                return new JArray(List.Select(Item => Select(Item, Selection)));
            if (Selection == null || Value is not JObject Object)
                return Value.DeepClone();

            JObject Result = new JObject();
            foreach (GraphQLField Field in Selection)
                Result[Field.Name] = Select(Object[Field.Name], Field.Selection);
            return Result;
        }

        #region where

        /// <summary>Whether the value meets every condition of the filter (operators on it, or on its fields).</summary>
        private static bool Matches(JToken Value, JObject Filter)
        {
            foreach (JProperty Condition in Filter.Properties())
            {
                bool Met = Condition.Name switch
                {
                    "and" => Parts(Condition.Value).All(Part => Matches(Value, Part)),
                    _ when operators.Contains(Condition.Name) => Test(Value, Condition.Name, Condition.Value),
                    _ when Condition.Value is JObject Inner => Matches(Value is JObject Object ? Object[Condition.Name] : null, Inner),
                    _ => throw new GraphQLException($"The filter of `{Condition.Name}` is not an object.")
                };
                if (!Met)
                    return false;
            }
            return true;
        }

        private static IEnumerable<JObject> Parts(JToken Value)
        {
            return Value is JArray List ? List.OfType<JObject>() : new[] { Value as JObject ?? throw new GraphQLException($"`{Value}` is not an object.") };
        }

        private static bool Test(JToken Value, string Operator, JToken Operand)
        {
            switch (Operator)
            {
                case "eq": return Compare(Value, Operand) == 0;
                case "neq": return Compare(Value, Operand) != 0;
                default: return Compare(Value, Operand) >= 0;
            }
        }

        #endregion

        #region order

        private static void AddOrder(JObject Order, string[] Path, List<(string[] Path, bool Descending)> Result)
        {
            foreach (JProperty Part in Order.Properties())
            {
                string[] FieldPath = Path.Append(Part.Name).ToArray();
                if (Part.Value is JObject Inner)
                    AddOrder(Inner, FieldPath, Result);
                else
                    Result.Add((FieldPath, Part.Value.ToString() == "DESC"));
            }
        }

        private static JToken Value(JToken Item, string[] Path)
        {
            foreach (string Name in Path)
                Item = Item is JObject Object ? Object[Name] : null;
            return Item;
        }

        #endregion

        /// <summary>
        /// Numbers as numbers, ISO dates as dates, other values as their text; null first.
        /// </summary>
        private static int Compare(JToken a, JToken b)
        {
            bool NullA = a == null || a.Type == JTokenType.Null, NullB = b == null || b.Type == JTokenType.Null;
            if (NullA || NullB)
                return NullA.CompareTo(NullB) * -1;

            if ((a.Type == JTokenType.Integer || a.Type == JTokenType.Float) && (b.Type == JTokenType.Integer || b.Type == JTokenType.Float))
                return a.Value<decimal>().CompareTo(b.Value<decimal>());

            string TextA = a.Type == JTokenType.Boolean ? a.ToString().ToLower() : a.ToString();
            string TextB = b.Type == JTokenType.Boolean ? b.ToString().ToLower() : b.ToString();
            if (TextA.Contains('-') && TextB.Contains('-')
                && DateTime.TryParse(TextA, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime DateA)
                && DateTime.TryParse(TextB, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime DateB))
                return DateA.CompareTo(DateB);
            return string.CompareOrdinal(TextA, TextB);
        }
    }
}
