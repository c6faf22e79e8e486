// Stand-in for the work item query language of a Team Foundation Server (see README): parses
//   SELECT field, ... FROM WorkItems|[WorkItems] [WHERE condition] [ORDER BY field [ASC|DESC], ...]
// where a condition joins "field op value" comparisons (=, <>, !=, <, >, <=, >=, CONTAINS,
// NOT CONTAINS, UNDER) with AND, OR, NOT and parentheses; values are 'strings' (a doubled quote
// is a quote), numbers or @variables (@project, @me, @today or any the caller passes). Keywords,
// field names and string comparisons ignore case. Fields are named by name or reference name,
// with or without brackets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.TeamFoundation.StandIn;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    internal sealed class Wiql
    {
        private delegate bool Condition(WorkItem item, Dictionary<string, object> variables);

        private enum Kind { Word, Field, String, Number, Variable, Operator, Open, Close, Comma, End }

        private struct Token
        {
            public Kind Kind;
            public string Text;

            public bool Is(string word)
            {
                return Kind == Kind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            }
        }

        private readonly WorkItemStore m_Store;
        private readonly List<Token> m_Tokens;
        private int m_Pos;
        private Condition m_Where;

        /// <summary>The select list.</summary>
        public readonly List<FieldDefinition> Select = new List<FieldDefinition>();
        /// <summary>The ORDER BY list: reference name and direction.</summary>
        public readonly List<KeyValuePair<string, SortType>> OrderBy = new List<KeyValuePair<string, SortType>>();

        /// <summary>The query's text as given.</summary>
        public readonly string Text;

        private Wiql(string text, WorkItemStore store)
        {
            Text = text;
            m_Store = store;
            m_Tokens = Tokenize(text);
        }

        public static Wiql Parse(string text, WorkItemStore store)
        {
            if (string.IsNullOrEmpty(text)) throw new ArgumentException("The query is empty.", "text");
            Wiql q = new Wiql(text, store);
            q.ParseQuery();
            return q;
        }

        public bool Matches(WorkItem item, Dictionary<string, object> variables)
        {
            return m_Where == null || m_Where(item, variables);
        }

        /// <summary>The value of a field (name or reference name) of an item, null when it has none.</summary>
        public static object ValueOf(WorkItem item, string field)
        {
            Field f = item.Fields.Find(field);
            return f == null ? null : f.Value;
        }

        /// <summary>Orders values: null first, then by their type (strings ignoring case).</summary>
        public static int CompareValues(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a is string || b is string || a.GetType() != b.GetType())
                return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            return ((IComparable)a).CompareTo(b);
        }

        #region Parser

        private void ParseQuery()
        {
            Expect("select");
            do
            {
                Select.Add(Definition(FieldName()));
            } while (Accept(Kind.Comma));
            Expect("from");
            Token from = Next();
            // Only the WorkItems table is read here. The Team Foundation Server query language
            // also has a WorkItemLinks table for link queries, which this stub rejects with a
            // TF51004 error.
            if ((from.Kind != Kind.Word && from.Kind != Kind.Field) || !string.Equals(from.Text, "WorkItems", StringComparison.OrdinalIgnoreCase))
                throw Error("FROM names no table the server has: " + from.Text);
            if (Peek().Is("where"))
            {
                Next();
                m_Where = ParseOr();
            }
            if (Peek().Is("order"))
            {
                Next();
                Expect("by");
                do
                {
                    string name = Definition(FieldName()).ReferenceName;
                    SortType sort = SortType.Ascending;
                    if (Peek().Is("asc")) Next();
                    else if (Peek().Is("desc")) { Next(); sort = SortType.Descending; }
                    OrderBy.Add(new KeyValuePair<string, SortType>(name, sort));
                } while (Accept(Kind.Comma));
            }
            // Any text left after ORDER BY ends in an error here. An ASOF clause, which the
            // server's query language accepts for querying items as of a past date, is therefore
            // not read by this stub.
            if (Peek().Kind != Kind.End) throw Error("Unexpected text: " + Peek().Text);
        }

        private Condition ParseOr()
        {
            Condition left = ParseAnd();
            while (Peek().Is("or"))
            {
                Next();
                Condition l = left, r = ParseAnd();
                left = (i, v) => l(i, v) || r(i, v);
            }
            return left;
        }

        private Condition ParseAnd()
        {
            Condition left = ParseUnary();
            while (Peek().Is("and"))
            {
                Next();
                Condition l = left, r = ParseUnary();
                left = (i, v) => l(i, v) && r(i, v);
            }
            return left;
        }

        private Condition ParseUnary()
        {
            if (Peek().Is("not"))
            {
                Next();
                Condition c = ParseUnary();
                return (i, v) => !c(i, v);
            }
            if (Accept(Kind.Open))
            {
                Condition c = ParseOr();
                if (!Accept(Kind.Close)) throw Error("A parenthesis is not closed.");
                return c;
            }
            return ParseComparison();
        }

        private Condition ParseComparison()
        {
            FieldDefinition field = Definition(FieldName());
            string op;
            Token t = Next();
            // This stub knows only the listed comparison operators. The server's language also has
            // IN with a list of values and EVER, and these reach the "operator is missing" error
            // here.
            if (t.Kind == Kind.Operator) op = t.Text;
            else if (t.Is("contains") || t.Is("under")) op = t.Text.ToLowerInvariant();
            else if (t.Is("not") && (Peek().Is("contains") || Peek().Is("under"))) op = "not " + Next().Text.ToLowerInvariant();
            else throw Error("An operator is missing after " + field.Name);

            // A value is a single token, so date arithmetic such as @today - 7, which the server's
            // language accepts, does not parse here. "- 7" gives an unexpected-character error,
            // and "-7" becomes a number token left over after the comparison.
            Token value = Next();
            if (value.Kind != Kind.String && value.Kind != Kind.Number && value.Kind != Kind.Variable)
                throw Error("A value is missing after " + field.Name + " " + op);
            string reference = field.ReferenceName;
            FieldType type = field.FieldType;
            return (item, variables) => Compare(ValueOf(item, reference), type, op, Constant(value, variables));
        }

        private string FieldName()
        {
            Token t = Next();
            if (t.Kind != Kind.Field && t.Kind != Kind.Word) throw Error("A field name is missing near: " + t.Text);
            return t.Text;
        }

        private FieldDefinition Definition(string name)
        {
            FieldData data = m_Store.FindFieldData(name);
            if (data == null) throw Error("TF51005: The query references a field that does not exist: " + name);
            return new FieldDefinition(data, new TypeFieldData { Ref = data.ReferenceName });
        }

        private static object Constant(Token value, Dictionary<string, object> variables)
        {
            if (value.Kind != Kind.Variable) return value.Text;
            object v;
            if (!variables.TryGetValue(value.Text, out v))
                throw new ArgumentException("TF51011: The variable @" + value.Text + " is not defined.");
            return v;
        }

        private static bool Compare(object actual, FieldType type, string op, object constant)
        {
            string text = Convert.ToString(constant, CultureInfo.InvariantCulture) ?? string.Empty;
            string actualText = actual is DateTime ? ((DateTime)actual).ToString("o", CultureInfo.InvariantCulture)
                : Convert.ToString(actual, CultureInfo.InvariantCulture) ?? string.Empty;
            switch (op)
            {
                case "contains":
                    return actualText.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
                case "not contains":
                    return actualText.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0;
                case "under":
                    return IsUnder(actualText, text);
                case "not under":
                    return !IsUnder(actualText, text);
            }

            // Compare as the field's type where the value reads as one, else as text.
            object right = text;
            int number;
            DateTime date;
            if (type == FieldType.Integer && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                right = number;
            else if (type == FieldType.DateTime && constant is DateTime)
                right = constant;
            else if (type == FieldType.DateTime && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                right = date;
            object left = actual;
            if (!(right is string) && actual != null && right.GetType() != actual.GetType()) left = actualText;
            if (right is string) left = actualText;
            // A date given without a time stands for that whole day.
            if (right is DateTime && left is DateTime && ((DateTime)right).TimeOfDay == TimeSpan.Zero && (op == "=" || op == "<>" || op == "!="))
                left = ((DateTime)left).Date;

            int c = CompareValues(left, right);
            switch (op)
            {
                case "=": return c == 0;
                case "<>":
                case "!=": return c != 0;
                case "<": return left != null && c < 0;
                case ">": return c > 0;
                case "<=": return left != null && c <= 0;
                case ">=": return c >= 0;
            }
            throw new ArgumentException("Unknown operator: " + op);
        }

        private static bool IsUnder(string path, string root)
        {
            return string.Equals(path, root, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(root.TrimEnd('\\') + "\\", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Tokens

        private Token Peek()
        {
            return m_Tokens[m_Pos];
        }

        private Token Next()
        {
            Token t = m_Tokens[m_Pos];
            if (t.Kind != Kind.End) m_Pos++;
            return t;
        }

        private bool Accept(Kind kind)
        {
            if (Peek().Kind != kind) return false;
            Next();
            return true;
        }

        private void Expect(string word)
        {
            Token t = Next();
            if (!t.Is(word)) throw Error("Expected " + word.ToUpperInvariant() + " but found: " + t.Text);
        }

        private static Exception Error(string message)
        {
            return new ArgumentException("TF51004: The query is not valid. " + message);
        }

        private static List<Token> Tokenize(string text)
        {
            List<Token> tokens = new List<Token>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                Token t = new Token();
                if (c == '[')
                {
                    int end = text.IndexOf(']', i);
                    if (end < 0) throw Error("A bracket is not closed.");
                    t.Kind = Kind.Field;
                    t.Text = text.Substring(i + 1, end - i - 1).Trim();
                    i = end + 1;
                }
                else if (c == '\'' || c == '"')
                {
                    StringBuilder sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= text.Length) throw Error("A string is not closed.");
                        if (text[i] == c)
                        {
                            if (i + 1 < text.Length && text[i + 1] == c) { sb.Append(c); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(text[i++]);
                    }
                    t.Kind = Kind.String;
                    t.Text = sb.ToString();
                }
                else if (c == '@')
                {
                    int start = ++i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                    t.Kind = Kind.Variable;
                    t.Text = text.Substring(start, i - start);
                }
                else if (char.IsDigit(c) || (c == '-' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    int start = i++;
                    while (i < text.Length && char.IsDigit(text[i])) i++;
                    t.Kind = Kind.Number;
                    t.Text = text.Substring(start, i - start);
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.')) i++;
                    t.Kind = Kind.Word;
                    t.Text = text.Substring(start, i - start);
                }
                else if (c == '(' || c == ')' || c == ',')
                {
                    t.Kind = c == '(' ? Kind.Open : c == ')' ? Kind.Close : Kind.Comma;
                    t.Text = c.ToString();
                    i++;
                }
                else if (c == '=' || c == '<' || c == '>' || c == '!')
                {
                    string two = i + 1 < text.Length ? text.Substring(i, 2) : null;
                    t.Kind = Kind.Operator;
                    t.Text = (two == "<>" || two == "<=" || two == ">=" || two == "!=") ? two : c.ToString();
                    if (t.Text == "!") throw Error("Unknown operator: !");
                    i += t.Text.Length;
                }
                else
                {
                    throw Error("Unexpected character: " + c);
                }
                tokens.Add(t);
            }
            tokens.Add(new Token { Kind = Kind.End, Text = "(end)" });
            return tokens;
        }

        #endregion
    }
}
