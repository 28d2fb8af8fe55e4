// A stand-in for SQL Server (a plain replacement so the CMS can run here), not Microsoft's product.
// A connection's session: runs T-SQL batches, procedures and RPC requests against SQLite.
using Microsoft.Data.Sqlite;

class Var { public string Type; public object Val; }

class Frame
{
    public Dictionary<string, Var> V = new(StringComparer.OrdinalIgnoreCase);
    public bool InProc, Returned;
    public int Ret;
}

class Code
{
    public string Src; public List<Tok> T;
    public Code(string s) { Src = s; T = Lex.Tokens(s); }
}

partial class Session
{
    public Server S; public string Db, InitialDb; public SqliteConnection Con; public Writer W;
    long rowcount;
    public string LastError;

    public void Use(string name)
    {
        var path = S.Find(name) ?? throw new SqlError("Database '" + name + "' does not exist. Make sure that the name is entered correctly.", 911);
        var c = S.Open(path);
        Con?.Dispose();
        Con = c;
        string old = Db ?? "";
        Db = Path.GetFileNameWithoutExtension(path);
        if (W != null) Tds.EnvChange(W, 1, Db, old);
    }

    void Fail(Exception e)
    {
        int n = 50000; string m = e.Message;
        if (e is SqlError se) n = se.Number;
        else if (e is SqliteException sq) (n, m) = Errors.Map(sq);
        // Every error is sent at severity 16, while SQL Server sends each error with its own
        // severity.
        Tds.Message(W, n, m, 16);
        LastError = n + ": " + m;
    }

    public byte[] Batch(string sql)
    {
        W = new Writer();
        try
        {
            // The batch is split on GO lines here on the server; SQL Server itself treats GO as a
            // syntax error, since only client tools such as sqlcmd use it as a batch separator.
            foreach (var part in Server.SplitGo(sql)) Run(new Code(part), new Frame());
            Tds.Done(W, 0xFD, 0, 0);
        }
        catch (Exception e) { Fail(e); Tds.Done(W, 0xFD, Tds.Error, 0); }
        return W.M.ToArray();
    }

    public byte[] Rpc(string name, List<Param> ps)
    {
        W = new Writer();
        try
        {
            var f = new Frame { InProc = true };
            int ret = Call(name, ps, f);
            W.U8(0x79); W.I32(ret);
            for (int i = 0; i < ps.Count; i++)
                if (ps[i].Output)
                {
                    var col = Types.ColFor(ps[i].Type, ps[i].Value);
                    Tds.ReturnValue(W, i, ps[i].Name, col, Types.ToNet(col, ps[i].Value));
                }
            Tds.Done(W, 0xFE, 0, 0);
        }
        catch (Exception e) { Fail(e); Tds.Done(W, 0xFE, Tds.Error, 0); }
        return W.M.ToArray();
    }

    void Emit(Result r, Frame f)
    {
        Tds.Results(W, r);
        Tds.Done(W, f.InProc ? 0xFF : 0xFD, Tds.More | Tds.Count, r.Rows.Count);
    }

    // ---- running SQL through SQLite ----

    SqliteCommand Cmd(string sql, Tr tr, Frame f)
    {
        var c = Con.CreateCommand();
        c.CommandText = sql;
        foreach (var u in tr.Used)
        {
            string pn = u.Replace("@@", "@__").ToLowerInvariant();
            // Every system variable other than @@ROWCOUNT is bound as 0, so @@IDENTITY, @@ERROR or
            // @@TRANCOUNT read 0 here, unlike SQL Server, which returns the last identity value,
            // error number or transaction depth.
            if (u.StartsWith("@@")) { c.Parameters.AddWithValue(pn, u.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase) ? rowcount : 0); continue; }
            if (!f.V.TryGetValue(u, out var v)) throw new SqlError("Must declare the scalar variable \"" + u + "\".", 137);
            c.Parameters.AddWithValue(pn, v.Val ?? DBNull.Value);
        }
        return c;
    }

    Tr NewTr(Code code, Frame f) => new Tr(code.T) { VarType = n => f.V.TryGetValue(n, out var v) ? v.Type : null };

    // Runs SQL; returns the rows when it yields columns, else null (with rowcount set).
    Result Exec(string sql, Tr tr, Frame f, string[] hints = null)
    {
        if (sql.Contains("\"sys_DATABASES\"")) S.RefreshDatabases(Con);
        using var c = Cmd(sql, tr, f);
        using var r = c.ExecuteReader();
        if (r.FieldCount == 0) { r.Close(); rowcount = Math.Max(0, r.RecordsAffected); return null; }
        var res = new Result(); var decl = new string[r.FieldCount];
        for (int i = 0; i < r.FieldCount; i++) { res.Cols.Add(new Col { Name = r.GetName(i) }); decl[i] = r.GetDataTypeName(i); if (hints != null && hints.Length == decl.Length && hints[i] != null && Types.Family(decl[i]).f == '?') decl[i] = hints[i]; }
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            res.Rows.Add(row);
        }
        Types.Finish(res, decl);
        rowcount = res.Rows.Count;
        return res;
    }

    object Eval(Code code, int a, int b, Frame f)
    {
        var tr = NewTr(code, f);
        string sql = "SELECT " + tr.Run(a, b);
        using var c = Cmd(sql, tr, f);
        var v = c.ExecuteScalar();
        return v is DBNull ? null : v;
    }

    void Assign(Frame f, string name, object val)
    {
        if (!f.V.TryGetValue(name, out var v)) throw new SqlError("Must declare the scalar variable \"" + name + "\".", 137);
        v.Val = Conv.Store(v.Type, val);
    }

    // ---- statements ----

    static readonly HashSet<string> Starts = new(StringComparer.OrdinalIgnoreCase)
    { "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "BEGIN", "END", "RETURN", "EXEC", "EXECUTE",
      "CREATE", "ALTER", "DROP", "USE", "PRINT", "WHILE", "TRUNCATE", "BREAK", "CONTINUE", "RAISERROR", "COMMIT", "ROLLBACK" };

    static List<(int a, int b)> Split(List<Tok> t, int a, int b)
    {
        var r = new List<(int, int)>();
        int s = a, depth = 0, cases = 0;
        void Cut(int j) { if (j > s) r.Add((s, j)); s = j; }
        for (int j = a; j < b; j++)
        {
            var k = t[j];
            if (k.Op("(")) { depth++; continue; }
            if (k.Op(")")) { depth--; continue; }
            if (depth > 0) continue;
            if (k.Op(";")) { Cut(j); s = j + 1; continue; }
            if (k.Is("CASE")) { cases++; continue; }
            if (cases > 0 && k.Is("END")) { cases--; continue; }
            if (k.K != K.Word || !Starts.Contains(k.T) || (cases > 0 && k.Is("ELSE"))) continue;
            var first = s < j ? t[s] : null;
            var prev = j > a ? t[j - 1] : null;
            if (first != null)
            {
                if (k.Is("SELECT") && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || first.Is("WITH")
                    || (first.Is("INSERT") && !Has(t, s, j, "VALUES")))) continue;
                if (k.Is("SET") && first.Is("UPDATE") && !Has(t, s, j, "SET")) continue;
                if ((k.Is("UPDATE") || k.Is("DELETE")) && prev.Is("ON")) continue;
                Cut(j);
            }
            if ((k.Is("CREATE") || k.Is("ALTER")) && j + 1 < b && (t[j + 1].Is("PROC") || t[j + 1].Is("PROCEDURE") || t[j + 1].Is("VIEW") || t[j + 1].Is("FUNCTION") || t[j + 1].Is("TRIGGER")))
            { r.Add((j, b)); return r; }
            if (k.Is("ELSE") || k.Is("BREAK") || k.Is("CONTINUE")) Cut(j + 1);
            else if (k.Is("BEGIN") || k.Is("END"))
                Cut(j + 1 < b && (t[j + 1].Is("TRAN") || t[j + 1].Is("TRANSACTION")) ? j + 2 : j + 1);
        }
        Cut(b);
        return r;
    }

    static bool Has(List<Tok> t, int a, int b, string w)
    {
        int d = 0;
        for (int j = a; j < b; j++) { if (t[j].Op("(")) d++; else if (t[j].Op(")")) d--; else if (d == 0 && t[j].Is(w)) return true; }
        return false;
    }

    void Run(Code code, Frame f)
    {
        var st = Split(code.T, 0, code.T.Count);
        int i = 0;
        while (i < st.Count && !f.Returned) One(code, st, ref i, f);
    }

    bool breakLoop;

    void One(Code code, List<(int a, int b)> st, ref int i, Frame f)
    {
        var t = code.T; var (a, b) = st[i];
        var k = t[a];
        if (k.Is("BEGIN") && b - a == 1)
        {
            i++;
            while (i < st.Count && !(t[st[i].a].Is("END") && st[i].b - st[i].a == 1))
            {
                if (f.Returned || breakLoop) Skip(t, st, ref i); else One(code, st, ref i, f);
            }
            i++;
            return;
        }
        if (k.Is("IF"))
        {
            bool cond = Truth(code, a + 1, b, f);
            i++;
            if (cond) One(code, st, ref i, f); else Skip(t, st, ref i);
            if (i < st.Count && t[st[i].a].Is("ELSE") && st[i].b - st[i].a == 1)
            {
                i++;
                if (!cond) One(code, st, ref i, f); else Skip(t, st, ref i);
            }
            return;
        }
        if (k.Is("WHILE"))
        {
            int start = i + 1;
            while (!f.Returned && Truth(code, a + 1, b, f))
            {
                int j = start; One(code, st, ref j, f);
                if (breakLoop) { breakLoop = false; break; }
            }
            i = start; Skip(t, st, ref i);
            return;
        }
        i++;
        Simple(code, a, b, f);
    }

    void Skip(List<Tok> t, List<(int a, int b)> st, ref int i)
    {
        var k = t[st[i].a];
        if (k.Is("BEGIN") && st[i].b - st[i].a == 1)
        {
            int d = 0;
            do
            {
                var (a, b) = st[i];
                if (b - a == 1 && t[a].Is("BEGIN")) d++;
                if (b - a == 1 && t[a].Is("END")) d--;
                i++;
            } while (d > 0 && i < st.Count);
            return;
        }
        i++;
        if (k.Is("IF") || k.Is("WHILE"))
        {
            Skip(t, st, ref i);
            if (k.Is("IF") && i < st.Count && t[st[i].a].Is("ELSE") && st[i].b - st[i].a == 1) { i++; Skip(t, st, ref i); }
        }
    }

    bool Truth(Code code, int a, int b, Frame f)
    {
        var tr = NewTr(code, f);
        using var c = Cmd("SELECT CASE WHEN " + tr.Run(a, b) + " THEN 1 ELSE 0 END", tr, f);
        return Convert.ToInt64(c.ExecuteScalar()) == 1;
    }

    void Simple(Code code, int a, int b, Frame f)
    {
        var t = code.T; var k = t[a];
        string w = k.K == K.Word ? k.T.ToUpperInvariant() : "";
        switch (w)
        {
            case "DECLARE":
                foreach (var (x, y) in Lex.Commas(t, a + 1, b))
                {
                    int e = x + 1; while (e < y && !t[e].Op("=")) e++;
                    int ts = t[x + 1].Is("AS") ? x + 2 : x + 1;
                    // Table variables raise an error here, while SQL Server accepts DECLARE @name
                    // TABLE (...).
                    if (t[ts].Is("TABLE")) throw new SqlError("Table variables are not supported here.", 50000);
                    var v = new Var { Type = Tr.TypeText(t, ts, e) };
                    f.V[t[x].T] = v;
                    if (e < y) v.Val = Conv.Store(v.Type, Eval(code, e + 1, y, f));
                }
                return;
            case "SET":
                // SET NOCOUNT ON has no effect here: done tokens still carry the Count flag and
                // the row count, which SQL Server leaves out while NOCOUNT is on.
                if (t[a + 1].K != K.Var) return;   // SET NOCOUNT ON and other options
                {
                    string op = t[a + 2].T;
                    object val = Eval(code, a + 3, b, f);
                    if (op.Length == 2)
                    {
                        var cur = f.V.TryGetValue(t[a + 1].T, out var cv) ? cv.Val : null;
                        val = op[0] == '+' && (Tr.IsStrType(cv?.Type)) ? (cur == null || val == null ? null : cur.ToString() + val)
                            : Conv.Arith(op[0], cur, val);
                    }
                    Assign(f, t[a + 1].T, val);
                }
                return;
            case "SELECT":
                {
                    int p = a + 1;
                    if (t[p].Is("TOP")) p += t[p + 1].Op("(") ? Lex.Close(t, p + 1, b) - p + 1 : 2;
                    if (t[p].K == K.Var && p + 1 < b && t[p + 1].Op("=")) { SelectAssign(code, a, b, f); return; }
                    goto default;
                }
            case "RETURN":
                f.Returned = true;
                if (b > a + 1) f.Ret = Convert.ToInt32(Eval(code, a + 1, b, f) ?? 0);
                return;
            case "EXEC": case "EXECUTE": ExecStmt(code, a, b, f); return;
            case "USE": Use(t[a + 1].T); return;
            case "PRINT": Tds.Message(W, 0, Convert.ToString(Eval(code, a + 1, b, f)) ?? "", 0); return;
            case "RAISERROR":
                {
                    var args = Lex.Commas(t, a + 2, Lex.Close(t, a + 1, b));
                    // This always throws with number 50000 and uses only the message argument, so
                    // severity, state and format arguments are ignored; in SQL Server a severity
                    // of 10 or less only sends an informational message and does not stop the
                    // batch.
                    throw new SqlError(Convert.ToString(Eval(code, args[0].a, args[0].b, f)), 50000);
                }
            case "BREAK": breakLoop = true; return;
            // BEGIN TRAN, COMMIT and ROLLBACK neither open nor end a transaction, so ROLLBACK
            // undoes nothing. CONTINUE does nothing either, so the rest of the loop body still
            // runs, unlike SQL Server, where it jumps back to the WHILE condition.
            case "BEGIN": case "COMMIT": case "ROLLBACK": case "CONTINUE": case "ELSE": case "END": return;
            case "CREATE": case "ALTER": case "DROP": Ddl(code, a, b, f); return;
            case "DELETE" when t[a + 1].IsName && a + 2 < b && t[a + 2].Is("FROM"):
                {   // DELETE alias FROM table alias WHERE ... as SQLite's DELETE FROM table AS alias WHERE ...
                    int p = a + 3; ObjName(t, ref p);
                    var toks = t.GetRange(a, b - a); toks.RemoveAt(1);
                    if (p < b && t[p].IsName && !t[p].Is("WHERE")) toks.Insert(p - a - 1, new Tok { K = K.Word, T = "AS" });
                    var tr = new Tr(toks) { VarType = n => f.V.TryGetValue(n, out var v) ? v.Type : null };
                    Exec(tr.Run(0, toks.Count), tr, f);
                    Tds.Done(W, f.InProc ? 0xFF : 0xFD, Tds.More | Tds.Count, rowcount, 0xC5);
                    return;
                }
            case "TRUNCATE":
                {
                    var tr = NewTr(code, f);
                    Exec("DELETE FROM " + tr.Run(a + 2, b), tr, f);
                    return;
                }
            default:
                {
                    var tr = NewTr(code, f);
                    var r = Exec(tr.Run(a, b), tr, f, k.Is("SELECT") ? VarHints(t, a, b, f) : null);
                    if (r != null) Emit(r, f);
                    else Tds.Done(W, f.InProc ? 0xFF : 0xFD, Tds.More | Tds.Count, rowcount, 0xC5);
                    return;
                }
        }
    }

    // Declared types of select items that are bare variables (SQLite knows no type for them).
    static string[] VarHints(List<Tok> t, int a, int b, Frame f)
    {
        int end = a + 1, d = 0;
        for (; end < b; end++) { if (t[end].Op("(")) d++; else if (t[end].Op(")")) d--; else if (d == 0 && t[end].Is("FROM")) break; }
        return Lex.Commas(t, a + 1, end).Select(x => t[x.a].K == K.Var && (x.b - x.a == 1 || (x.b - x.a <= 3 && (t[x.a + 1].Is("AS") || x.b - x.a == 2)))
            && f.V.TryGetValue(t[x.a].T, out var v) ? v.Type : null).ToArray();
    }

    void SelectAssign(Code code, int a, int b, Frame f)
    {
        var t = code.T;
        int from = a + 1, d = 0;
        for (; from < b; from++)
        {
            if (t[from].Op("(")) d++; else if (t[from].Op(")")) d--;
            else if (d == 0 && (t[from].Is("FROM") || t[from].Is("WHERE") || t[from].Is("ORDER"))) break;
        }
        int p = a + 1;
        var tr = NewTr(code, f);
        string top = "";
        if (t[p].Is("TOP")) { int e = t[p + 1].Op("(") ? Lex.Close(t, p + 1, b) + 1 : p + 2; top = tr.Run(p, e); p = e; }
        var names = new List<string>(); var exprs = new List<string>();
        foreach (var (x, y) in Lex.Commas(t, p, from))
        {
            names.Add(t[x].T);
            exprs.Add(tr.Run(x + 2, y));
        }
        string sql = "SELECT " + string.Join(", ", exprs) + " " + tr.Run(from, b);
        if (top != "") sql += " LIMIT " + top.Trim().Substring(3).Trim().Trim('(', ')');
        using var c = Cmd(sql, tr, f);
        using var r = c.ExecuteReader();
        long n = 0;
        while (r.Read())
        {
            n++;
            for (int i = 0; i < names.Count; i++) Assign(f, names[i], r.IsDBNull(i) ? null : r.GetValue(i));
        }
        rowcount = n;
    }

    // ---- EXEC ----

    void ExecStmt(Code code, int a, int b, Frame f)
    {
        var t = code.T;
        int p = a + 1;
        if (t[p].Op("("))
        {
            int c = Lex.Close(t, p, b);
            string sql = Convert.ToString(Eval(code, p + 1, c, f));
            Run(new Code(sql), new Frame { InProc = f.InProc });
            return;
        }
        string retVar = null;
        if (t[p].K == K.Var && t[p + 1].Op("=")) { retVar = t[p].T; p += 2; }
        if (t[p].K == K.Var)
        {   // EXEC @sql: a procedure whose name is in the variable
            t[p] = new Tok { K = K.Ident, T = Convert.ToString(f.V[t[p].T].Val), Pos = t[p].Pos, End = t[p].End };
        }
        string name = ObjName(t, ref p);
        var ps = new List<Param>(); var targets = new List<string>();
        foreach (var (x, y) in Lex.Commas(t, p, b))
        {
            int s = x; var prm = new Param();
            if (t[s].K == K.Var && s + 1 < y && t[s + 1].Op("=")) { prm.Name = t[s].T; s += 2; }
            int e = y;
            if (t[e - 1].Is("OUTPUT") || t[e - 1].Is("OUT")) { prm.Output = true; e--; }
            if (t[s].Is("DEFAULT") && e == s + 1) continue;
            if (t[s].K == K.Var && e == s + 1 && f.V.TryGetValue(t[s].T, out var v)) { prm.Value = v.Val; prm.Type = v.Type; }
            else prm.Value = Eval(code, s, e, f);
            targets.Add(prm.Output ? t[s].T : null);
            ps.Add(prm);
        }
        int ret = Call(name, ps, new Frame { InProc = true });
        for (int i = 0; i < ps.Count; i++) if (targets[i] != null) Assign(f, targets[i], ps[i].Value);
        if (retVar != null) Assign(f, retVar, ret);
    }

    // Runs a procedure (system or stored); OUTPUT values are written back into ps.
    int Call(string name, List<Param> ps, Frame f)
    {
        name = BaseName(name);
        switch (name.ToLowerInvariant())
        {
            case "sp_executesql": ExecuteSql(ps, f); return 0;
            // Only these system procedures are answered; any other sp_ name is looked up as a
            // stored procedure in the database and gives error 2812 when it is absent, unlike SQL
            // Server, which has many more built in.
            case "sp_help": case "sp_columns": case "sp_pkeys": case "sp_sproc_columns": case "sp_tables": case "sp_stored_procedures":
                foreach (var r in Catalog.SystemProc(this, name.ToLowerInvariant(), ps)) Emit(r, f);
                return 0;
        }
        var def = Catalog.Definition(Con, name, "P") ?? throw new SqlError("Could not find stored procedure '" + name + "'.", 2812);
        var code = new Code(def);
        var (pars, body) = ProcHeader(code);
        var fr = new Frame { InProc = true };
        int pos = 0;
        var bound = new Param[pars.Count];
        foreach (var p in ps)
        {
            int idx = p.Name == null || p.Name == "" ? pos++ : pars.FindIndex(q => q.Name.Equals(p.Name, StringComparison.OrdinalIgnoreCase));
            if (idx < 0 || idx >= pars.Count)
                throw new SqlError(idx < 0 ? "@" + p.Name.TrimStart('@') + " is not a parameter for procedure " + name + "." : "Procedure or function " + name + " has too many arguments specified.", idx < 0 ? 8145 : 8144);
            bound[idx] = p;
        }
        for (int i = 0; i < pars.Count; i++)
        {
            var q = pars[i];
            object val;
            if (bound[i] != null) val = bound[i].Value;
            else if (q.Default != null) val = q.Default.Value.a == q.Default.Value.b ? null : Eval(code, q.Default.Value.a, q.Default.Value.b, fr);
            else throw new SqlError("Procedure or function '" + name + "' expects parameter '" + q.Name + "', which was not supplied.", 201);
            fr.V[q.Name] = new Var { Type = q.Type, Val = Conv.Store(q.Type, val) };
        }
        var st = Split(code.T, body, code.T.Count);
        int j = 0;
        while (j < st.Count && !fr.Returned) One(code, st, ref j, fr);
        for (int i = 0; i < pars.Count; i++)
            if (bound[i] != null && bound[i].Output && pars[i].Output) { bound[i].Value = fr.V[pars[i].Name].Val; bound[i].Type = pars[i].Type; }
        return fr.Ret;
    }

    void ExecuteSql(List<Param> ps, Frame f)
    {
        if (ps.Count == 0) throw new SqlError("Procedure expects parameter '@statement'.", 201);
        var code = new Code(Convert.ToString(ps[0].Value));
        var fr = new Frame { InProc = f.InProc };
        if (ps.Count > 1 && ps[1].Value != null)
        {
            var decl = new Code(Convert.ToString(ps[1].Value));
            var names = new List<(string n, string ty, bool o)>();
            foreach (var (x, y) in Lex.Commas(decl.T, 0, decl.T.Count))
            {
                bool o = decl.T[y - 1].Is("OUTPUT") || decl.T[y - 1].Is("OUT");
                names.Add((decl.T[x].T, Tr.TypeText(decl.T, x + 1, o ? y - 1 : y), o));
            }
            for (int i = 0; i < names.Count; i++)
            {
                var p = ps.Skip(2).FirstOrDefault(q => names[i].n.Equals(q.Name, StringComparison.OrdinalIgnoreCase)) ?? (i + 2 < ps.Count && string.IsNullOrEmpty(ps[i + 2].Name) ? ps[i + 2] : null);
                fr.V[names[i].n] = new Var { Type = names[i].ty, Val = Conv.Store(names[i].ty, p?.Value) };
            }
            Run(code, fr);
            foreach (var p in ps.Skip(2))
            {
                var nm = names.FirstOrDefault(q => q.n.Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                if (p.Output && nm.n != null) { p.Value = fr.V[nm.n].Val; p.Type ??= nm.ty; }
            }
        }
        else Run(code, fr);
    }

    public class ProcParam { public string Name, Type; public (int a, int b)? Default; public bool Output; }

    // Parameters of CREATE PROCEDURE text, and the index of the body's first token.
    public static (List<ProcParam>, int) ProcHeader(Code code)
    {
        var t = code.T;
        int p = 2;
        ObjName(t, ref p);
        int asAt = p, d = 0;
        for (; asAt < t.Count; asAt++)
        {
            if (t[asAt].Op("(")) d++; else if (t[asAt].Op(")")) d--;
            else if (d == 0 && t[asAt].Is("AS")) break;
        }
        int end = asAt;
        for (int m = p; m < asAt; m++) if (t[m].Is("WITH") && !t[m + 1].Op("(")) { end = m; break; }
        if (p < end && t[p].Op("(") && Lex.Close(t, p, end) == end - 1) { p++; end--; }
        var r = new List<ProcParam>();
        foreach (var (x, y) in Lex.Commas(t, p, end))
        {
            var q = new ProcParam { Name = t[x].T };
            int e = y;
            while (e > x + 1 && (t[e - 1].Is("OUTPUT") || t[e - 1].Is("OUT") || t[e - 1].Is("READONLY"))) { if (!t[e - 1].Is("READONLY")) q.Output = true; e--; }
            int eq = x + 1; while (eq < e && !t[eq].Op("=")) eq++;
            if (eq < e) q.Default = t[eq + 1].Is("NULL") && eq + 2 == e ? (eq + 1, eq + 1) : (eq + 1, e);
            int ts = t[x + 1].Is("AS") ? x + 2 : x + 1;
            q.Type = Tr.TypeText(t, ts, eq).Replace("varying", "");
            r.Add(q);
        }
        return (r, asAt + 1);
    }

    public static string ObjName(List<Tok> t, ref int p)
    {
        string n = t[p++].T;
        while (p + 1 < t.Count && t[p].Op(".")) { p++; if (t[p].Op(".")) continue; n = t[p++].T; }
        return n;
    }

    public static string BaseName(string n)
    {
        var t = Lex.Tokens(n); int p = 0;
        return t.Count == 0 ? n : ObjName(t, ref p);
    }
}
