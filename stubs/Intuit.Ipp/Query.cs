// Stand-in for the QuickBooks Online company data service's query language (see README):
// "Select * from Customer WHERE DisplayName = 'O\'Brien' AND BillAddr.City = 'Leeds'
// STARTPOSITION 1 MAXRESULTS 500" and "select count(*) from Customer", keywords in any case.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Intuit.Ipp.Data;

namespace Intuit.Ipp
{
    internal sealed class StoreQuery
    {
        public bool Counting;
        public int StartPosition = 1;
        /// <summary>
        /// With no MAXRESULTS every matching entity comes back, unlike the service, which returns
        /// at most 100 by default and accepts no more than 1000.
        /// </summary>
        public int MaxResults = int.MaxValue;
        public readonly List<Filter> Filters = new List<Filter>();

        private readonly List<string> tokens = new List<string>();
        private readonly List<bool> quoted = new List<bool>();
        private int at;

        public static StoreQuery Parse(string text, Type entityType)
        {
            StoreQuery q = new StoreQuery();
            q.Tokenize(text ?? "");
            q.Expect("select");
            if (q.Accept("count")) { q.Expect("("); q.Expect("*"); q.Expect(")"); q.Counting = true; }
            else while (!q.AtEnd && !q.Is("from")) q.at++;   // "*" or a list of fields: whole entities come back
            q.Expect("from");
            string entity = q.Next("an entity name");
            if (!string.Equals(entity, entityType.Name, StringComparison.OrdinalIgnoreCase))
                throw Error("4000", string.Format("the query asks for {0}, this service call reads {1}", entity, entityType.Name));
            bool startSeen = false, maxSeen = false;
            if (q.Accept("where"))
            {
                do
                {
                    string path = q.Next("a field");
                    // Only "field = value" conditions joined by AND are read here, while the
                    // service also accepts <, >, <=, >=, IN and LIKE.
                    q.Expect("=");
                    if (q.AtEnd) throw Error("4000", "a value is missing after " + path + " =");
                    q.Filters.Add(new Filter(entityType, path, q.tokens[q.at++]));
                } while (q.Accept("and"));
            }
            // ORDERBY is accepted by the service but refused here as unexpected text, so rows come
            // back in the order they are stored.
            while (!q.AtEnd)
            {
                // A paging keyword given twice keeps its first value.
                if (q.Accept("startposition")) { int n = q.Number(); if (!startSeen) q.StartPosition = n; startSeen = true; }
                else if (q.Accept("maxresults")) { int n = q.Number(); if (!maxSeen) q.MaxResults = n; maxSeen = true; }
                else throw Error("4000", "unexpected text: " + q.tokens[q.at]);
            }
            return q;
        }

        private bool AtEnd { get { return at >= tokens.Count; } }
        private bool Is(string word) { return !AtEnd && !quoted[at] && string.Equals(tokens[at], word, StringComparison.OrdinalIgnoreCase); }
        private bool Accept(string word) { if (!Is(word)) return false; at++; return true; }
        private void Expect(string word) { if (!Accept(word)) throw Error("4000", string.Format("expected {0} at {1}", word, AtEnd ? "the end" : tokens[at])); }

        private string Next(string what)
        {
            if (AtEnd) throw Error("4000", what + " is missing");
            return tokens[at++];
        }

        private int Number()
        {
            int n;
            string t = Next("a number");
            if (!int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) throw Error("4000", "not a number: " + t);
            return n;
        }

        private void Tokenize(string text)
        {
            for (int i = 0; i < text.Length;)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '\'')
                {
                    StringBuilder sb = new StringBuilder();
                    for (i++; ; i++)
                    {
                        if (i >= text.Length) throw Error("4000", "a quoted value is not closed");
                        if (text[i] == '\\' && i + 1 < text.Length) { sb.Append(text[++i]); continue; }
                        if (text[i] == '\'') { i++; break; }
                        sb.Append(text[i]);
                    }
                    tokens.Add(sb.ToString()); quoted.Add(true);
                    continue;
                }
                if ("=(),*".IndexOf(c) >= 0) { tokens.Add(c.ToString()); quoted.Add(false); i++; continue; }
                int start = i;
                while (i < text.Length && !char.IsWhiteSpace(text[i]) && "=(),*'".IndexOf(text[i]) < 0) i++;
                tokens.Add(text.Substring(start, i - start)); quoted.Add(false);
            }
        }

        internal static Exception.ValidationException Error(string code, string detail)
        {
            return CompanyStore.Refused(code, code == "4000" ? "Invalid query" : "Unknown query field", "query", detail);
        }

        /// <summary>One "field = value" condition; a dotted path reaches into parts, a reference compares its Value.</summary>
        internal sealed class Filter
        {
            private readonly string[] path;
            private readonly string value;

            public Filter(Type entityType, string path, string value)
            {
                this.path = path.Split('.');
                this.value = value;
                Type t = entityType;
                foreach (string segment in this.path)
                {
                    if (t == null || t == typeof(object)) break;
                    if (t.IsArray) t = t.GetElementType();
                    PropertyInfo p = Property(t, segment);
                    if (p == null && !IsChoice(t, segment))
                        throw Error("4001", string.Format("property '{0}' is not queryable on {1}", path, entityType.Name));
                    t = p == null ? typeof(object) : p.PropertyType;
                }
            }

            private static PropertyInfo Property(Type t, string name)
            {
                return t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            }

            private static bool IsChoice(Type t, string name)
            {
                PropertyInfo choice = t.GetProperty("ItemElementName");
                return choice != null && Enum.GetNames(choice.PropertyType).Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            }

            public bool Matches(object entity)
            {
                IEnumerable<object> current = new[] { entity };
                foreach (string segment in path)
                    current = current.SelectMany(o => Step(o, segment)).ToList();
                return current.Any(Equal);
            }

            private static IEnumerable<object> Step(object o, string segment)
            {
                if (o == null) yield break;
                PropertyInfo p = Property(o.GetType(), segment);
                object v = null;
                PropertyInfo specified = p == null ? null : o.GetType().GetProperty(p.Name + "Specified");
                if (specified != null && !(bool)specified.GetValue(o, null)) yield break;   // a value never set
                if (p != null) v = p.GetValue(o, null);
                else if (IsChoice(o.GetType(), segment)
                    && string.Equals(o.GetType().GetProperty("ItemElementName").GetValue(o, null).ToString(), segment, StringComparison.OrdinalIgnoreCase))
                    v = o.GetType().GetProperty("AnyIntuitObject").GetValue(o, null);
                if (v is Array) { foreach (object e in (Array)v) if (e != null) yield return e; }
                else if (v != null) yield return v;
            }

            private bool Equal(object v)
            {
                if (v is ReferenceType) v = ((ReferenceType)v).Value;
                if (v is MemoRef) v = ((MemoRef)v).Value;
                if (v is decimal || v is int || v is long || v is double)
                {
                    decimal d;
                    return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out d)
                        && Convert.ToDecimal(v, CultureInfo.InvariantCulture) == d;
                }
                if (v is DateTime)
                {
                    DateTime d;
                    return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) && ((DateTime)v).Date == d.Date;
                }
                string s = v is bool ? ((bool)v ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);
                return string.Equals(s, value, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
