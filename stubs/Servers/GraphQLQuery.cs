// Part of the accounting system's GraphQL API stand-in (GraphQLServer.cs): reads the query text
// the app sends into operations and fields. The subset the app writes: an optional operation
// keyword ("query"/"mutation") and name, fields with arguments and nested selections;
// argument values are numbers, strings, true/false/null, enum names, lists and objects (kept as
// JSON: an enum name becomes a string). Commas and # comments are ignored, as GraphQL does.
// Variables, fragments and directives are not part of it and are refused.
using System.Globalization;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Servers
{
    /// <summary>A query or mutation with its top-level fields.</summary>
    public class GraphQLOperation
    {
        /// <summary>
        /// Parse walks the text once with one shared position that Peek and every reader advance,
        /// building the field tree by recursion, and each error reports that position.
        /// </summary>
        public string Type { get; set; } = "query";
        public List<GraphQLField> Selection { get; set; } = new();
    }

    /// <summary>A selected field: its arguments and, for objects and lists, its own selection.</summary>
    public class GraphQLField
    {
        public string Name { get; set; }
        public JObject Arguments { get; set; } = new();
        /// <summary>Null for a leaf field.</summary>
        public List<GraphQLField> Selection { get; set; }
    }

    /// <summary>A query the stand-in can not read or answer; sent back in "errors".</summary>
    public class GraphQLException : Exception
    {
        public GraphQLException(string Message) : base(Message)
        {
        }
    }

    public class GraphQLParser
    {
        private readonly string text;
        private int position;

        private GraphQLParser(string Text)
        {
            this.text = Text ?? string.Empty;
        }

        /// <summary>The one operation of the query text.</summary>
        public static GraphQLOperation Parse(string Text)
        {
            GraphQLParser Parser = new GraphQLParser(Text);
            GraphQLOperation Result = new GraphQLOperation();

            if (Parser.Peek() != '{')
            {
                Result.Type = Parser.ReadName();
                if (Result.Type != "query" && Result.Type != "mutation")
                    throw Parser.Error($"Unexpected operation type `{Result.Type}`");
                if (Parser.Peek() != '{')
                    Parser.ReadName();
            }

            Result.Selection = Parser.ReadSelection();
            if (Parser.Peek() != '\0')
                throw Parser.Error("Only one operation is supported");
            return Result;
        }

        #region Syntax

        private List<GraphQLField> ReadSelection()
        {
            List<GraphQLField> Result = new();
            this.Expect('{');
            while (this.Peek() != '}')
            {
                GraphQLField Field = new GraphQLField { Name = this.ReadName() };
                if (this.Peek() == '(')
                {
                    this.position++;
                    while (this.Peek() != ')')
                    {
                        string Name = this.ReadName();
                        this.Expect(':');
                        Field.Arguments[Name] = this.ReadValue();
                    }
                    this.position++;
                }
                if (this.Peek() == '{')
                    Field.Selection = this.ReadSelection();
                Result.Add(Field);
            }
            this.position++;
            return Result;
        }

        private JToken ReadValue()
        {
            char Next = this.Peek();
            switch (Next)
            {
                case '"':
                    return new JValue(this.ReadString());

                case '[':
                    JArray List = new JArray();
                    this.position++;
                    while (this.Peek() != ']')
                        List.Add(this.ReadValue());
                    this.position++;
                    return List;

                case '{':
                    JObject Object = new JObject();
                    this.position++;
                    while (this.Peek() != '}')
                    {
                        string Name = this.ReadName();
                        this.Expect(':');
                        Object[Name] = this.ReadValue();
                    }
                    this.position++;
                    return Object;
            }

            if (Next == '-' || char.IsAsciiDigit(Next))
                return this.ReadNumber();

            string Word = this.ReadName();
            return Word switch
            {
                "true" => new JValue(true),
                "false" => new JValue(false),
                "null" => JValue.CreateNull(),
                _ => new JValue(Word)
            };
        }

        #endregion

        #region Tokens

        /// <summary>The next significant character (white space, commas and comments skipped); '\0' at the end.</summary>
        private char Peek()
        {
            while (this.position < this.text.Length)
            {
                char c = this.text[this.position];
                if (c == '#')
                {
                    while (this.position < this.text.Length && this.text[this.position] != '\n')
                        this.position++;
                }
                else if (char.IsWhiteSpace(c) || c == ',' || c == '\uFEFF')
                    this.position++;
                else
                    return c;
            }
            return '\0';
        }

        private void Expect(char Expected)
        {
            if (this.Peek() != Expected)
                throw this.Error($"Expected `{Expected}`");
            this.position++;
        }

        private string ReadName()
        {
            this.Peek();
            int Start = this.position;
            while (this.position < this.text.Length && (char.IsAsciiLetterOrDigit(this.text[this.position]) || this.text[this.position] == '_'))
                this.position++;
            if (Start == this.position || char.IsAsciiDigit(this.text[Start]))
                throw this.Error("Expected a name");
            return this.text[Start..this.position];
        }

        private JValue ReadNumber()
        {
            int Start = this.position;
            this.position++;
            while (this.position < this.text.Length && (char.IsAsciiDigit(this.text[this.position]) || "+-.eE".Contains(this.text[this.position])))
                this.position++;
            string Number = this.text[Start..this.position];

            if (long.TryParse(Number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long Integer))
                return new JValue(Integer);
            if (decimal.TryParse(Number, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal Float))
                return new JValue(Float);
            throw this.Error($"Invalid number `{Number}`");
        }

        private string ReadString()
        {
            StringBuilder Result = new StringBuilder();
            this.position++;
            while (true)
            {
                if (this.position >= this.text.Length || this.text[this.position] == '\n')
                    throw this.Error("Unterminated string");
                char c = this.text[this.position++];
                if (c == '"')
                    return Result.ToString();
                if (c != '\\')
                {
                    Result.Append(c);
                    continue;
                }

                char Escaped = this.position < this.text.Length ? this.text[this.position++] : '\0';
                switch (Escaped)
                {
                    case '"': case '\\': Result.Append(Escaped); break;
                    case 'n': Result.Append('\n'); break;
                    case 't': Result.Append('\t'); break;
                    default: throw this.Error("Invalid escape in a string");
                }
            }
        }

        private GraphQLException Error(string Message)
        {
            return new GraphQLException($"{Message} at position {this.position} of the query.");
        }

        #endregion
    }
}
