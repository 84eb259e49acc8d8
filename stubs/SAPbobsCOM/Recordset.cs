// Stand-in for SAP Business One's DI API (SAPbobsCOM): Recordset, Fields and Field, running SQL on
// the company's PostgreSQL database. Written from the call sites in this repository only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace SAPbobsCOM
{
    /// <summary>
    /// Runs SQL on the company connection (inside the company's transaction when one is open) and
    /// holds the rows of the first statement that returns a result set, read at once.
    /// <para>Statements without a result set (UPDATE, DELETE, CREATE ...) and several statements
    /// separated by ';' are accepted. On error DoQuery throws an Exception carrying the database's
    /// message (e.g. "42P01: relation "X" does not exist"), which also becomes the company's last
    /// error; inside a transaction only the failed statement is undone.</para>
    /// <para>Stored procedures: the company database is PostgreSQL, so a "stored procedure" is a
    /// function returning a set (RETURNS TABLE / SETOF) and is called as
    /// <c>SELECT * FROM "sp_name"('a','b','c')</c>; a scalar function as <c>SELECT "fn"(1)</c>; a
    /// PostgreSQL PROCEDURE as <c>CALL "p"(...)</c>. No T-SQL EXEC form is mapped for calls.</para>
    /// <para>The T-SQL forms the project's own lines send are mapped first (see <see cref="TSqlMapper"/>).</para>
    /// </summary>
    public class Recordset
    {
        private readonly Company callaza_i_company;
        private readonly List<string> callaza_i_names = new List<string>();
        private readonly List<Type> callaza_i_types = new List<Type>();
        private readonly List<object[]> callaza_i_rows = new List<object[]>();
        private int callaza_i_iPos;
        private Fields callaza_i_fields = new Fields(new List<Field>());

        internal Recordset(Company company) { callaza_i_company = company; }

        public bool EoF { get { return callaza_i_iPos >= callaza_i_rows.Count; } }

        public Fields Fields { get { return callaza_i_fields; } }

        public void MoveNext() { if (callaza_i_iPos < callaza_i_rows.Count) callaza_i_iPos++; }

        public void DoQuery(string QueryStr)
        {
            callaza_i_names.Clear();
            callaza_i_types.Clear();
            callaza_i_rows.Clear();
            callaza_i_iPos = 0;
            callaza_i_fields = new Fields(new List<Field>());
            try
            {
                string sql = TSqlMapper.Map(QueryStr ?? "", callaza_i_company);
                if (!Regex.IsMatch(sql, @"^[\s;]*$"))
                    callaza_i_company.Atomic(() => Read(sql), false);
            }
            catch (NpgsqlException ex)
            {
                callaza_i_names.Clear();
                callaza_i_types.Clear();
                callaza_i_rows.Clear();
                throw callaza_i_company.Fail(Company.ErrDatabase, ex.Message, ex);
            }
            var list = new List<Field>();
            for (int i = 0; i < callaza_i_names.Count; i++)
            {
                int col = i;
                list.Add(new Field(callaza_i_names[i], () => ValueAt(col)));
            }
            callaza_i_fields = new Fields(list);
        }

        private void Read(string sql)
        {
            using (NpgsqlCommand cmd = callaza_i_company.Command(sql))
            using (NpgsqlDataReader rd = cmd.ExecuteReader())
            {
                bool got = false;
                do
                {
                    if (!got && rd.FieldCount > 0)
                    {
                        got = true;
                        for (int i = 0; i < rd.FieldCount; i++)
                        {
                            callaza_i_names.Add(rd.GetName(i));
                            callaza_i_types.Add(rd.GetFieldType(i));
                        }
                        while (rd.Read())
                        {
                            var values = new object[rd.FieldCount];
                            rd.GetValues(values);
                            callaza_i_rows.Add(values);
                        }
                    }
                } while (rd.NextResult());
            }
        }

        private object ValueAt(int col)
        {
            if (EoF)
                throw new InvalidOperationException("Recordset: no current row (EoF); check EoF before reading a value");
            object v = callaza_i_rows[callaza_i_iPos][col];
            return v is DBNull || v == null ? DefaultOf(callaza_i_types[col]) : v;
        }

        /// <summary>What a NULL reads as: "" for text, 0 for numbers, 1899-12-30 for dates, false for booleans.</summary>
        internal static object DefaultOf(Type t)
        {
            if (t == typeof(string)) return "";
            if (t == typeof(DateTime)) return new DateTime(1899, 12, 30);
            if (t == typeof(bool)) return false;
            if (t == typeof(TimeSpan)) return TimeSpan.Zero;
            if (t != null && (t.IsPrimitive || t == typeof(decimal))) return Convert.ChangeType(0, t);
            return "";
        }
    }

    /// <summary>The columns of a Recordset (values of its current row) or of a user table.</summary>
    public class Fields : IEnumerable
    {
        private readonly List<Field> callaza_i_list;

        internal Fields(List<Field> list) { callaza_i_list = list; }

        public int Count { get { return callaza_i_list.Count; } }

        /// <summary>By position (0-based) or by column name (exact, else ignoring case).</summary>
        public Field Item(object Index)
        {
            string name = Index as string;
            if (name != null)
            {
                Field f = callaza_i_list.Find(x => x.Name == name) ??
                          callaza_i_list.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (f == null) throw new ArgumentException("No field named '" + name + "'");
                return f;
            }
            int i = Convert.ToInt32(Index);
            if (i < 0 || i >= callaza_i_list.Count) throw new ArgumentOutOfRangeException(nameof(Index), "No field at position " + i);
            return callaza_i_list[i];
        }

        public IEnumerator GetEnumerator() { return callaza_i_list.GetEnumerator(); }
    }

    public class Field
    {
        private readonly Func<object> callaza_i_value;

        internal Field(string name, Func<object> value) { Name = name; callaza_i_value = value; }

        public string Name { get; private set; }

        /// <summary>The value in the current row; NULL reads as the type's default ("" or 0 ...).</summary>
        public object Value { get { return callaza_i_value(); } }
    }

    /// <summary>
    /// Maps the T-SQL forms the project's own lines send (dbgener.md §3) to PostgreSQL, outside
    /// string literals, quoted identifiers, dollar-quoted bodies and comments; nothing else changes.
    /// <list type="bullet">
    /// <item><c>EXEC ('...')</c> / <c>EXEC(N'...')</c> becomes the inner text with '' turned back to ', mapped again.</item>
    /// <item><c>[dbo].</c> is dropped (user objects live in schema public); any other <c>[name]</c> becomes
    /// <c>"name"</c>, except a subscript (<c>[</c> right after a name, ')' or ']') and <c>ARRAY[...]</c>.</item>
    /// <item><c>SET ANSI_NULLS ON</c> is accepted and does nothing.</item>
    /// <item><c>DROP INDEX table.index</c> drops that index (<c>DROP INDEX "index"</c>).</item>
    /// <item><c>DROP PROCEDURE|FUNCTION|VIEW|INDEX name</c> names the object as it really is in public
    /// (exact name, else ignoring case, as SQL Server does), and DROP PROCEDURE of a set-returning
    /// function (what counts as a procedure here) becomes DROP FUNCTION.</item>
    /// </list>
    /// <c>N'...'</c> literals and "quoted" identifiers run as they are.
    /// </summary>
    internal static class TSqlMapper
    {
        private const string Part = @"(?:\[[^\]\r\n]*\]|""(?:[^""]|"""")*""|[A-Za-z_@#][\w@#$]*)";
        private static readonly Regex ExecRx = new Regex(@"\GEXEC\s*\(\s*N?'", RegexOptions.IgnoreCase);
        private static readonly Regex AnsiRx = new Regex(@"\GSET\s+ANSI_NULLS\s+ON\b", RegexOptions.IgnoreCase);
        private static readonly Regex DropRx = new Regex(@"\GDROP\s+(PROCEDURE|FUNCTION|VIEW|INDEX)\s+(IF\s+EXISTS\s+)?(" + Part + @")(?:\s*\.\s*(" + Part + @"))?", RegexOptions.IgnoreCase);
        private static readonly Regex DollarRx = new Regex(@"\G\$([A-Za-z_][A-Za-z0-9_]*)?\$");
        private static readonly Regex ArrayTailRx = new Regex(@"(^|[^\w$@#])ARRAY\s*$", RegexOptions.IgnoreCase);

        private static bool IsIdent(char c) { return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '@' || c == '#'; }

        internal static string Map(string s, Company company)
        {
            var sb = new StringBuilder(s.Length);
            int n = s.Length, i = 0;
            while (i < n)
            {
                char ch = s[i];
                bool boundary = i == 0 || !IsIdent(s[i - 1]);
                int j;
                if (ch == '\'')
                {
                    bool backslash = i > 0 && (s[i - 1] == 'E' || s[i - 1] == 'e') && (i == 1 || !IsIdent(s[i - 2]));
                    j = EndOfQuoted(s, i, '\'', backslash);
                    sb.Append(s, i, j - i); i = j; continue;
                }
                if (ch == '"') { j = EndOfQuoted(s, i, '"', false); sb.Append(s, i, j - i); i = j; continue; }
                if (ch == '-' && i + 1 < n && s[i + 1] == '-')
                {
                    j = s.IndexOf('\n', i); j = j < 0 ? n : j;
                    sb.Append(s, i, j - i); i = j; continue;
                }
                if (ch == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    j = s.IndexOf("*/", i + 2, StringComparison.Ordinal); j = j < 0 ? n : j + 2;
                    sb.Append(s, i, j - i); i = j; continue;
                }
                if (ch == '$' && boundary)
                {
                    Match dm = DollarRx.Match(s, i);
                    if (dm.Success)
                    {
                        j = s.IndexOf(dm.Value, i + dm.Length, StringComparison.Ordinal);
                        j = j < 0 ? n : j + dm.Length;
                        sb.Append(s, i, j - i); i = j; continue;
                    }
                }
                if (ch == '[')
                {
                    j = s.IndexOf(']', i + 1);
                    char prev = sb.Length > 0 ? sb[sb.Length - 1] : ' ';
                    bool subscript = IsIdent(prev) || prev == ')' || prev == ']' || prev == '"' || ArrayTailRx.IsMatch(sb.ToString());
                    if (j > i + 1 && !subscript && s.IndexOf('\n', i, j - i) < 0)
                    {
                        string name = s.Substring(i + 1, j - i - 1);
                        if (string.Equals(name, "dbo", StringComparison.OrdinalIgnoreCase) && j + 1 < n && s[j + 1] == '.')
                            i = j + 2;
                        else
                        {
                            sb.Append(Company.QuoteIdent(name));
                            i = j + 1;
                        }
                        continue;
                    }
                }
                if (boundary && char.IsLetter(ch))
                {
                    Match m = ExecRx.Match(s, i);
                    if (m.Success)
                    {
                        int lit = m.Index + m.Length - 1;
                        int end = EndOfQuoted(s, lit, '\'', false);
                        int k = end;
                        while (k < n && char.IsWhiteSpace(s[k])) k++;
                        if (end <= n && s[end - 1] == '\'' && end - lit >= 2 && k < n && s[k] == ')')
                        {
                            string inner = s.Substring(lit + 1, end - lit - 2).Replace("''", "'");
                            sb.Append(Map(inner, company));
                            i = k + 1;
                            continue;
                        }
                    }
                    m = AnsiRx.Match(s, i);
                    if (m.Success) { i += m.Length; continue; }
                    m = DropRx.Match(s, i);
                    if (m.Success)
                    {
                        sb.Append(MapDrop(m, company));
                        i += m.Length;
                        continue;
                    }
                }
                sb.Append(ch);
                i++;
            }
            return sb.ToString();
        }

        private static string MapDrop(Match m, Company company)
        {
            string kind = m.Groups[1].Value.ToUpperInvariant();
            string a = m.Groups[3].Value, b = m.Groups[4].Success ? m.Groups[4].Value : null;
            string schema = null, name = a;
            if (b != null)
            {
                name = b;
                if (IsOwnSchema(a) || kind != "INDEX") schema = a; // for INDEX, a is the table: dropped
            }
            string text;
            if (schema == null || IsOwnSchema(schema))
            {
                string realKind = kind;
                string real = company == null ? null : company.ResolveObject(ref realKind, Unquote(name));
                if (real != null) { kind = realKind; text = Company.QuoteIdent(real); }
                else text = MapPart(name);
            }
            else
                text = MapPart(schema) + "." + MapPart(name);
            return "DROP " + kind + " " + m.Groups[2].Value + text;
        }

        private static bool IsOwnSchema(string part)
        {
            string u = Unquote(part);
            return string.Equals(u, "dbo", StringComparison.OrdinalIgnoreCase) || string.Equals(u, "public", StringComparison.OrdinalIgnoreCase);
        }

        private static string Unquote(string part)
        {
            if (part.StartsWith("[")) return part.Substring(1, part.Length - 2);
            if (part.StartsWith("\"")) return part.Substring(1, part.Length - 2).Replace("\"\"", "\"");
            return part;
        }

        private static string MapPart(string part) { return part.StartsWith("[") ? Company.QuoteIdent(Unquote(part)) : part; }

        /// <summary>Index just past the closing quote (doubled quotes stay inside), or the end of the text.</summary>
        private static int EndOfQuoted(string s, int i, char q, bool backslash)
        {
            int j = i + 1, n = s.Length;
            while (j < n)
            {
                if (backslash && s[j] == '\\') { j += 2; continue; }
                if (s[j] == q)
                {
                    if (j + 1 < n && s[j + 1] == q) { j += 2; continue; }
                    return j + 1;
                }
                j++;
            }
            return n;
        }
    }
}
