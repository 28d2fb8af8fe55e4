// A stand-in for SQL Server (a plain replacement so the CMS can run here), not Microsoft's product.
// T-SQL tokens and their translation into SQLite's dialect.
using System.Text;

enum K { Word, Ident, Str, Num, Var, Op, Hex }

class Tok
{
    public K K; public string T; public int Pos, End;
    public bool Is(string w) => K == K.Word && string.Equals(T, w, StringComparison.OrdinalIgnoreCase);
    public bool Op(string o) => K == global::K.Op && T == o;
    public bool IsName => K == K.Word || K == K.Ident;
    public override string ToString() => T;
}

class SqlError : Exception
{
    public int Number;
    public SqlError(string m, int n = 50000) : base(m) { Number = n; }
}

static class Lex
{
    public static List<Tok> Tokens(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            int st = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int d = 0;
                while (i < n)
                {
                    if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { d++; i += 2; }
                    else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { d--; i += 2; if (d == 0) break; }
                    else i++;
                }
                continue;
            }
            K k; string t;
            if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\''))
            {
                if (c != '\'') i++;
                t = Quoted(s, ref i, '\'', '\''); k = K.Str;
            }
            else if (c == '[') { t = Quoted(s, ref i, '[', ']'); k = K.Ident; }
            else if (c == '"') { t = Quoted(s, ref i, '"', '"'); k = K.Ident; }
            else if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                t = s.Substring(st + 2, i - st - 2); k = K.Hex;
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                t = s.Substring(st, i - st); k = K.Num;
            }
            else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                i++;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '@' || s[i] == '#' || s[i] == '$')) i++;
                t = s.Substring(st, i - st); k = c == '@' ? K.Var : K.Word;
            }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "+=" or "-=" or "*=" or "/=" or "||") { t = two; i += 2; }
                else { t = c.ToString(); i++; }
                k = K.Op;
            }
            r.Add(new Tok { K = k, T = t, Pos = st, End = i });
        }
        return r;
    }

    static string Quoted(string s, ref int i, char open, char close)
    {
        var sb = new StringBuilder();
        i++;
        while (i < s.Length)
        {
            if (s[i] == close)
            {
                if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                i++; return sb.ToString();
            }
            sb.Append(s[i++]);
        }
        throw new SqlError("Unclosed quotation mark after the character string '" + sb + "'.", 105);
    }

    // Index of the token closing the parenthesis opened at i.
    public static int Close(List<Tok> t, int i, int end = -1)
    {
        if (end < 0) end = t.Count;
        int d = 0;
        for (int j = i; j < end; j++)
        {
            if (t[j].Op("(")) d++;
            else if (t[j].Op(")") && --d == 0) return j;
        }
        throw new SqlError("Incorrect syntax near '('.", 102);
    }

    // Splits [a,b) on top-level commas.
    public static List<(int a, int b)> Commas(List<Tok> t, int a, int b)
    {
        var r = new List<(int, int)>();
        int d = 0, s = a;
        for (int j = a; j < b; j++)
        {
            if (t[j].Op("(")) d++;
            else if (t[j].Op(")")) d--;
            else if (d == 0 && t[j].Op(",")) { r.Add((s, j)); s = j + 1; }
        }
        if (b > s) r.Add((s, b));
        return r;
    }

    public static string Text(List<Tok> t, int a, int b)
    {
        var sb = new StringBuilder();
        for (int j = a; j < b; j++) sb.Append(t[j].T);
        return sb.ToString();
    }

    public static string Quote(string s) => "'" + s.Replace("'", "''") + "'";
    public static string QName(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";
}

// Translation of a token range into SQLite text.
class Tr
{
    readonly List<Tok> t;
    public Func<string, string> VarType = _ => null;   // declared type of a variable, or null
    public HashSet<string> Used = new(StringComparer.OrdinalIgnoreCase);
    public Tr(List<Tok> toks) { t = toks; }

    static readonly HashSet<string> StrFuncs = new(StringComparer.OrdinalIgnoreCase)
    { "ss_left", "ss_right", "left", "right", "upper", "lower", "ltrim", "rtrim", "replace", "substring", "rtrim", "trim", "str", "newid", "db_name", "quotename", "replicate", "reverse", "stuff", "char", "nchar" };
    static readonly HashSet<string> DateParts = new(StringComparer.OrdinalIgnoreCase) { "dateadd", "datediff", "datepart", "datename" };

    public static string TypeText(List<Tok> t, int a, int b)
    {
        var sb = new StringBuilder();
        for (int j = a; j < b; j++) sb.Append(t[j].T);
        return sb.ToString().ToLowerInvariant();
    }

    public static bool IsStrType(string ty)
    {
        if (ty == null) return false;
        ty = ty.ToLowerInvariant();
        return ty.Contains("char") || ty.Contains("text") || ty == "sysname" || ty.StartsWith("xml");
    }

    bool StrAt(int j, int b)
    {
        if (j < 0 || j >= b) return false;
        var k = t[j];
        if (k.K == K.Str) return true;
        if (k.K == K.Var) return IsStrType(VarType(k.T));
        if (k.K == K.Word && j + 1 < b && t[j + 1].Op("("))
        {
            if (k.Is("CONVERT")) return IsStrType(t[j + 2].T);
            if (k.Is("CAST"))
            {
                int c = Lex.Close(t, j + 1, b);
                for (int m = c - 1; m > j; m--) if (t[m].Is("AS")) return IsStrType(t[m + 1].T);
            }
            return StrFuncs.Contains(k.T);
        }
        return false;
    }

    // Start of the operand that ends at token j (a whole call when j closes a parenthesis).
    int OperandStart(int j, int a)
    {
        if (j >= a && t[j].Op(")"))
        {
            int d = 0;
            for (int m = j; m >= a; m--)
            {
                if (t[m].Op(")")) d++;
                else if (t[m].Op("(") && --d == 0) return m > a && t[m - 1].K == K.Word ? m - 1 : m;
            }
        }
        return j;
    }

    public string Run(int a, int b)
    {
        var o = new StringBuilder();
        string limit = null;
        for (int i = a; i < b; i++)
        {
            var k = t[i];
            bool call = i + 1 < b && t[i + 1].Op("(");
            if (k.IsName && i + 3 < b && t[i + 1].Op(".") && (t[i + 2].Is("dbo") || (t[i + 2].K == K.Ident && t[i + 2].T.Equals("dbo", StringComparison.OrdinalIgnoreCase))) && t[i + 3].Op("."))
            { i += 3; continue; }
            if ((k.Is("dbo") || (k.K == K.Ident && k.T.Equals("dbo", StringComparison.OrdinalIgnoreCase))) && i + 1 < b && t[i + 1].Op(".")) { i++; continue; }
            if ((k.Is("INFORMATION_SCHEMA") || k.Is("sys")) && i + 2 < b && t[i + 1].Op(".") && t[i + 2].IsName)
            { o.Append(Lex.QName((k.Is("sys") ? "sys_" : "is_") + t[i + 2].T.ToUpperInvariant())).Append(' '); i += 2; continue; }
            if (k.Is("master") && i + 2 < b && t[i + 1].Op(".") && t[i + 2].Is("sys")) { i++; continue; }
            switch (k.K)
            {
                case K.Str: o.Append(Lex.Quote(k.T)); break;
                case K.Ident: o.Append(Lex.QName(k.T)); break;
                case K.Hex: o.Append("X'").Append(k.T.Length % 2 == 1 ? "0" + k.T : k.T).Append('\''); break;
                case K.Num: o.Append(k.T); break;
                case K.Var:
                    // @@ERROR always reads 0 in this stub, unlike SQL Server, where it holds the
                    // error number of the previous statement. @@VERSION is likewise one fixed text
                    // rather than the server's real build details.
                    if (k.T.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase)) o.Append("last_insert_rowid()");
                    else if (k.T.Equals("@@ERROR", StringComparison.OrdinalIgnoreCase)) o.Append('0');
                    else if (k.T.Equals("@@VERSION", StringComparison.OrdinalIgnoreCase)) o.Append(Lex.Quote(Server.VersionText));
                    else { Used.Add(k.T); o.Append(k.T.Replace("@@", "@__").ToLowerInvariant()); }
                    break;
                case K.Op:
                    if (k.T == "+" && (StrAt(OperandStart(i - 1, a), b) || StrAt(i + 1, b))) o.Append("||");
                    else if (k.T == "(")
                    {
                        int c = Lex.Close(t, i, b);
                        o.Append('(').Append(Run(i + 1, c)).Append(')');
                        i = c;
                    }
                    else o.Append(k.T);
                    break;
                default:
                    if ((k.Is("SELECT") || k.Is("DISTINCT")) && i + 1 < b && t[i + 1].Is("TOP"))
                    {
                        o.Append(k.T).Append(' ');
                        int j = i + 2;
                        if (t[j].Op("(")) { int c = Lex.Close(t, j, b); limit = Run(j + 1, c); j = c; }
                        else limit = t[j].T;
                        i = j;
                        // TOP n PERCENT is treated as TOP n here: the PERCENT word is skipped and
                        // n becomes a plain row LIMIT, whereas SQL Server returns that percentage
                        // of the rows.
                        if (i + 1 < b && t[i + 1].Is("PERCENT")) i++;
                        continue;
                    }
                    if (k.Is("OFFSET"))
                    {
                        int r = i + 1, e = 0;
                        while (r < b && !t[r].Is("ROWS") && !t[r].Is("ROW")) r++;
                        for (e = r + 3; e < b && !t[e].Is("ROWS") && !t[e].Is("ROW"); e++) { }
                        o.Append("LIMIT ").Append(Run(r + 3, e)).Append(" OFFSET ").Append(Run(i + 1, r));
                        i = e + 1;
                        break;
                    }
                    if (k.Is("WITH") && call && t[i + 2].Is("NOLOCK")) { i = Lex.Close(t, i + 1, b); continue; }
                    // The collation name after COLLATE is dropped, so the comparison uses whatever
                    // SQLite would apply rather than the collation SQL Server would switch to.
                    if (k.Is("COLLATE")) { i++; continue; }
                    if (k.Is("CURRENT_TIMESTAMP")) { o.Append("getdate()"); break; }
                    if (call && Func(o, ref i, b)) break;
                    o.Append(k.T);
                    break;
            }
            o.Append(' ');
        }
        if (limit != null) o.Append(" LIMIT ").Append(limit);
        return o.ToString();
    }

    bool Func(StringBuilder o, ref int i, int b)
    {
        var k = t[i];
        int c = Lex.Close(t, i + 1, b);
        var args = Lex.Commas(t, i + 2, c);
        string name = k.T.ToLowerInvariant();
        switch (name)
        {
            case "convert":
                o.Append("ss_conv(").Append(Lex.Quote(TypeText(t, args[0].a, args[0].b))).Append(", ").Append(Run(args[1].a, args[1].b));
                if (args.Count > 2) o.Append(", ").Append(Run(args[2].a, args[2].b));
                o.Append(')');
                break;
            case "cast":
                int asAt = -1;
                for (int m = c - 1; m > i; m--) if (t[m].Is("AS")) { asAt = m; break; }
                if (asAt < 0) throw new SqlError("Incorrect syntax near 'CAST'.", 102);
                o.Append("ss_conv(").Append(Lex.Quote(TypeText(t, asAt + 1, c))).Append(", ").Append(Run(i + 2, asAt)).Append(')');
                break;
            case "isnull": o.Append("ifnull(").Append(Run(i + 2, c)).Append(')'); break;
            case "left": case "right": o.Append("ss_").Append(name).Append('(').Append(Run(i + 2, c)).Append(')'); break;
            // SCOPE_IDENTITY() becomes SQLite's last_insert_rowid(), the latest rowid inserted on
            // the connection. SQL Server's function is confined to the current scope and gives
            // NULL when that scope inserted nothing.
            case "scope_identity": o.Append("last_insert_rowid()"); break;
            // GETUTCDATE, SYSDATETIME and SYSUTCDATETIME all become the same getdate() call. This
            // loses the UTC-versus-local and precision differences that SQL Server keeps between
            // them.
            case "getutcdate": case "sysdatetime": case "sysutcdatetime": o.Append("getdate()"); break;
            case "count_big": o.Append("count(").Append(Run(i + 2, c)).Append(')'); break;
            case "object_id":
                o.Append("(SELECT object_id FROM \"sys_OBJECTS\" WHERE name = ss_objname(").Append(Run(args[0].a, args[0].b)).Append("))");
                break;
            default:
                if (!DateParts.Contains(name)) return false;
                o.Append(name).Append('(').Append(Lex.Quote(t[args[0].a].T.ToLowerInvariant()));
                for (int m = 1; m < args.Count; m++) o.Append(", ").Append(Run(args[m].a, args[m].b));
                o.Append(')');
                break;
        }
        i = c;
        return true;
    }
}
