// A stand-in for SQL Server (a plain replacement so the CMS can run here), not Microsoft's product.
// Catalog views, system procedures, built-in functions and DDL.
using System.Globalization;
using Microsoft.Data.Sqlite;

static class Catalog
{
    const string Objs = "FROM main.sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite%' AND name <> '__procs'";
    const string Tables = "FROM main.sqlite_master m WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%' AND m.name <> '__procs'";

    static readonly string[] Views =
    {
        "\"is_TABLES\" AS SELECT db_name() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, CASE type WHEN 'table' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE " + Objs,
        "\"is_COLUMNS\" AS SELECT db_name() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, CASE WHEN p.\"notnull\" OR p.pk THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, ss_tinfo(p.type, 'name') AS DATA_TYPE, ss_tinfo(p.type, 'charlen') AS CHARACTER_MAXIMUM_LENGTH, ss_tinfo(p.type, 'numprec') AS NUMERIC_PRECISION, ss_tinfo(p.type, 'numscale') AS NUMERIC_SCALE FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table','view') AND m.name NOT LIKE 'sqlite%' AND m.name <> '__procs'",
        "\"is_ROUTINES\" AS SELECT db_name() AS ROUTINE_CATALOG, 'dbo' AS ROUTINE_SCHEMA, name COLLATE NOCASE AS ROUTINE_NAME, 'PROCEDURE' AS ROUTINE_TYPE, name COLLATE NOCASE AS SPECIFIC_NAME, definition AS ROUTINE_DEFINITION FROM main.__procs WHERE type = 'P'",
        "\"is_VIEWS\" AS SELECT db_name() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, definition AS VIEW_DEFINITION FROM main.__procs WHERE type = 'V'",
        "\"is_TABLE_CONSTRAINTS\" AS SELECT db_name() AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, 'PK_' || m.name AS CONSTRAINT_NAME, db_name() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, 'PRIMARY KEY' AS CONSTRAINT_TYPE " + Tables + " AND EXISTS (SELECT 1 FROM pragma_table_info(m.name) WHERE pk > 0) "
            + "UNION ALL SELECT DISTINCT db_name(), 'dbo', 'FK_' || m.name || '_' || f.\"table\" || '_' || f.id, db_name(), 'dbo', m.name, 'FOREIGN KEY' FROM main.sqlite_master m JOIN pragma_foreign_key_list(m.name) f WHERE m.type = 'table'",
        "\"is_KEY_COLUMN_USAGE\" AS SELECT db_name() AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, 'PK_' || m.name AS CONSTRAINT_NAME, db_name() AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, p.pk AS ORDINAL_POSITION FROM main.sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND p.pk > 0 AND m.name NOT LIKE 'sqlite%' AND m.name <> '__procs' "
            + "UNION ALL SELECT db_name(), 'dbo', 'FK_' || m.name || '_' || f.\"table\" || '_' || f.id, db_name(), 'dbo', m.name, f.\"from\", f.seq + 1 FROM main.sqlite_master m JOIN pragma_foreign_key_list(m.name) f WHERE m.type = 'table'",
        "\"is_REFERENTIAL_CONSTRAINTS\" AS SELECT DISTINCT db_name() AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, 'FK_' || m.name || '_' || f.\"table\" || '_' || f.id AS CONSTRAINT_NAME, db_name() AS UNIQUE_CONSTRAINT_CATALOG, 'dbo' AS UNIQUE_CONSTRAINT_SCHEMA, 'PK_' || (SELECT name FROM main.sqlite_master WHERE name = f.\"table\" COLLATE NOCASE) AS UNIQUE_CONSTRAINT_NAME, 'SIMPLE' AS MATCH_OPTION, f.on_update AS UPDATE_RULE, f.on_delete AS DELETE_RULE FROM main.sqlite_master m JOIN pragma_foreign_key_list(m.name) f WHERE m.type = 'table'",
        "\"sys_OBJECTS\" AS SELECT ss_objid(name) AS object_id, name COLLATE NOCASE AS name, 1 AS schema_id, CASE type WHEN 'table' THEN 'U' ELSE 'V' END AS type, CASE type WHEN 'table' THEN 'USER_TABLE' ELSE 'VIEW' END AS type_desc " + Objs
            + " UNION ALL SELECT ss_objid(name), name, 1, 'P', 'SQL_STORED_PROCEDURE' FROM main.__procs WHERE type = 'P'",
        "\"sys_TABLES\" AS SELECT * FROM \"sys_OBJECTS\" WHERE type = 'U'",
        "\"sys_VIEWS\" AS SELECT * FROM \"sys_OBJECTS\" WHERE type = 'V'",
        "\"sys_PROCEDURES\" AS SELECT * FROM \"sys_OBJECTS\" WHERE type = 'P'",
        "\"sys_SQL_MODULES\" AS SELECT ss_objid(name) AS object_id, definition FROM main.__procs",
        "\"sys_SCHEMAS\" AS SELECT 1 AS schema_id, 'dbo' AS name",
    };

    // Dates kept as text compare as dates, whatever their text's form.
    static string DateKey(string s)
    {
        try { return Conv.Date(s).ToString("yyyy-MM-dd HH:mm:ss.fffffff", Inv); } catch (SqlError) { return s; }
    }

    public static void Setup(SqliteConnection c, string db)
    {
        Functions(c, db);
        using var cmd = c.CreateCommand();
        cmd.CommandText = "PRAGMA foreign_keys = ON; PRAGMA journal_mode = WAL; CREATE TABLE IF NOT EXISTS __procs(name TEXT PRIMARY KEY COLLATE NOCASE, type TEXT, definition TEXT);"
            + "CREATE TEMP TABLE \"sys_DATABASES\"(name TEXT COLLATE NOCASE, database_id INT);"
            + string.Concat(Views.Select(v => "CREATE TEMP VIEW " + v + ";"));
        cmd.ExecuteNonQuery();
    }

    static object N(object v) => v is DBNull ? null : v;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // T-SQL's LIKE: % and _ as SQLite has them, and [abc], [a-c], [^a] character sets.
    static bool Like(string pattern, string value)
    {
        var re = new System.Text.StringBuilder("^");
        for (int i = 0; i < pattern.Length; i++)
        {
            char ch = pattern[i];
            int close = ch == '[' ? pattern.IndexOf(']', i + 2) : -1;
            if (ch == '%') re.Append(".*");
            else if (ch == '_') re.Append('.');
            else if (close > 0)
            {
                string set = pattern.Substring(i + 1, close - i - 1);
                re.Append('[').Append(set.StartsWith("^") ? "^" + System.Text.RegularExpressions.Regex.Escape(set.Substring(1)) : System.Text.RegularExpressions.Regex.Escape(set)).Append(']');
                i = close;
            }
            else re.Append(System.Text.RegularExpressions.Regex.Escape(ch.ToString()));
        }
        return System.Text.RegularExpressions.Regex.IsMatch(value, re.Append('$').ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
    }

    static void Functions(SqliteConnection c, string db)
    {
        c.CreateCollation("SSDATE", (x, y) => DateKey(x).CompareTo(DateKey(y)));
        // Matching ignores case for every value here, where SQL Server follows the collation in
        // effect.
        c.CreateFunction("like", (string pattern, object value) => pattern == null || N(value) == null ? (object)null : Like(pattern, Convert.ToString(value, Inv)), true);
        // GETDATE yields text in Conv.DateFormat here, where SQL Server returns a datetime value.
        c.CreateFunction("getdate", () => DateTime.Now.ToString(Conv.DateFormat, Inv), false);
        // NEWID gives an uppercase text string here, where SQL Server returns a uniqueidentifier
        // value.
        c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
        c.CreateFunction("db_name", () => db, true);
        c.CreateFunction("len", (object s) => N(s) == null ? (object)null : (long)Convert.ToString(s, Inv).TrimEnd(' ').Length, true);
        // Every string counts two bytes per character here, even data that SQL Server holds as
        // varchar at one byte each. Any other non-null value, such as an int, gives 8 rather than
        // its type's own size (4 for int in SQL Server).
        c.CreateFunction("datalength", (object s) => N(s) switch { null => null, byte[] b => (object)(long)b.Length, string t => (long)t.Length * 2, _ => 8L }, true);
        c.CreateFunction("ss_conv", (object[] a) => N(a[1]) == null ? null : Conv.Store(Convert.ToString(a[0]), a[1]), true);
        c.CreateFunction("ss_left", (string s, long n) => s == null ? null : s.Substring(0, (int)Math.Min(n, s.Length)), true);
        c.CreateFunction("ss_right", (string s, long n) => s == null ? null : s.Substring(s.Length - (int)Math.Min(n, s.Length)), true);
        // Only the one-argument form exists here, so no other quote character can be chosen. Input
        // longer than 128 characters is still quoted, where SQL Server returns NULL.
        c.CreateFunction("quotename", (string s) => s == null ? null : "[" + s.Replace("]", "]]") + "]", true);
        c.CreateFunction("charindex", (object[] a) =>
        {
            if (N(a[0]) == null || N(a[1]) == null) return (object)null;
            int start = a.Length > 2 ? Math.Max(0, Convert.ToInt32(a[2]) - 1) : 0;
            string s = Convert.ToString(a[1], Inv);
            // The search ignores case for every value, where SQL Server follows the collation in
            // effect.
            return start > s.Length ? 0L : (long)s.IndexOf(Convert.ToString(a[0], Inv), start, StringComparison.OrdinalIgnoreCase) + 1;
        }, true);
        // Only dbo, or no argument, has an id here; any other name, even sys, gives NULL, while
        // SQL Server returns that schema's id.
        c.CreateFunction("schema_id", (object[] a) => a.Length == 0 || N(a[0]) == null || "dbo".Equals(Convert.ToString(a[0]), StringComparison.OrdinalIgnoreCase) ? (object)1L : null, true);
        c.CreateFunction("ss_objname", (string s) => s == null ? null : Session.BaseName(s), true);
        // Object ids come from a hash of the lowercased name, kept to 30 bits and raised by 1000,
        // rather than being assigned at creation as in SQL Server. So a name keeps its id across a
        // drop and re-create, and two names may share one id.
        c.CreateFunction("ss_objid", (string s) => (long)(Hash(s.ToLowerInvariant()) & 0x3FFFFFFF) + 1000, true);
        c.CreateFunction("ss_tinfo", (string decl, string what) =>
        {
            var i = TypeInfo(decl);
            return what switch
            {
                "name" => i.name,
                "charlen" => i.fam == 's' || i.fam == 'x' ? (object)(long)(i.max ? -1 : i.prec) : null,
                "numprec" => i.fam is 'i' or 'd' or 'f' ? (object)(long)i.prec : null,
                _ => i.fam is 'i' or 'd' ? (object)(long)(i.scale ?? 0) : null,
            };
        }, true);
        // A fractional count moves by the fraction for weeks, days, hours, minutes, seconds and
        // milliseconds here, while SQL Server truncates the number to an integer first.
        c.CreateFunction("dateadd", (string part, object n, object d) => N(d) == null || N(n) == null ? null : Conv.Store("datetime", Add(part, Convert.ToDouble(n, Inv), Conv.Date(Convert.ToString(d, Inv)))), true);
        c.CreateFunction("datediff", (string part, object a, object b) => N(a) == null || N(b) == null ? (object)null : Diff(part, Conv.Date(Convert.ToString(a, Inv)), Conv.Date(Convert.ToString(b, Inv))), true);
        c.CreateFunction("datepart", (string part, object d) => N(d) == null ? (object)null : Part(part, Conv.Date(Convert.ToString(d, Inv))), true);
        foreach (var p in new[] { "year", "month", "day" })
            c.CreateFunction(p, (object d) => N(d) == null ? (object)null : Part(p, Conv.Date(Convert.ToString(d, Inv))), true);
    }

    static uint Hash(string s) { uint h = 2166136261; foreach (char ch in s) h = (h ^ ch) * 16777619; return h; }

    /// <summary>
    /// Quarter and any unknown part name fall to the last arm and add days here; SQL Server adds
    /// three months per quarter and rejects unknown names.
    /// </summary>
    static DateTime Add(string p, double n, DateTime d) => p switch
    {
        "year" or "yy" or "yyyy" => d.AddYears((int)n),
        "month" or "mm" or "m" => d.AddMonths((int)n),
        "week" or "wk" or "ww" => d.AddDays(7 * n),
        "hour" or "hh" => d.AddHours(n),
        "minute" or "mi" or "n" => d.AddMinutes(n),
        "second" or "ss" or "s" => d.AddSeconds(n),
        "millisecond" or "ms" => d.AddMilliseconds(n),
        _ => d.AddDays(n),
    };

    /// <summary>
    /// Week, quarter and millisecond are not listed, so here they count day boundaries; SQL Server
    /// counts boundaries of the unit that was named.
    /// </summary>
    static long Diff(string p, DateTime a, DateTime b) => p switch
    {
        "year" or "yy" or "yyyy" => b.Year - a.Year,
        "month" or "mm" or "m" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "hour" or "hh" => (long)(b.Date.AddHours(b.Hour) - a.Date.AddHours(a.Hour)).TotalHours,
        "minute" or "mi" or "n" => (long)(new DateTime(b.Ticks - b.Ticks % TimeSpan.TicksPerMinute) - new DateTime(a.Ticks - a.Ticks % TimeSpan.TicksPerMinute)).TotalMinutes,
        "second" or "ss" or "s" => (long)(new DateTime(b.Ticks - b.Ticks % TimeSpan.TicksPerSecond) - new DateTime(a.Ticks - a.Ticks % TimeSpan.TicksPerSecond)).TotalSeconds,
        _ => (long)(b.Date - a.Date).TotalDays,
    };

    /// <summary>
    /// Weekday here is always Sunday = 1, while SQL Server follows SET DATEFIRST. Week, quarter,
    /// millisecond and other unlisted names return the day of the month.
    /// </summary>
    static long Part(string p, DateTime d) => p switch
    {
        "year" or "yy" or "yyyy" => d.Year,
        "month" or "mm" or "m" => d.Month,
        "hour" or "hh" => d.Hour,
        "minute" or "mi" or "n" => d.Minute,
        "second" or "ss" or "s" => d.Second,
        "weekday" or "dw" => (int)d.DayOfWeek + 1,
        "dayofyear" or "dy" or "y" => d.DayOfYear,
        _ => d.Day,
    };

    // SQL Server's description of a declared type, as the ODBC catalog procedures report it.
    public record TInfo(string name, char fam, int odbc, int prec, int len, int? scale, int? radix, bool max);

    /// <summary>
    /// A declaration with no type is described as nvarchar, and an unknown type name keeps its name
    /// with a 4000-character nvarchar-like entry, since SQL Server itself has no untyped columns.
    /// </summary>
    public static TInfo TypeInfo(string decl)
    {
        string d = (decl ?? "").ToLowerInvariant().Trim();
        if (d == "integer") d = "int";
        string args = ""; int p = d.IndexOf('(');
        if (p >= 0) { args = d.Substring(p + 1).TrimEnd(')'); d = d.Substring(0, p).Trim(); }
        var a = args.Split(',');
        bool max = args == "max";
        int n = max ? -1 : int.TryParse(a[0], out int x) ? x : 0;
        int sc = a.Length > 1 && int.TryParse(a[1], out int y) ? y : 0;
        if (d == "") d = "nvarchar";
        char f = Types.Family(d).f;
        return d switch
        {
            "int" => new(d, f, 4, 10, 4, 0, 10, false),
            "bigint" => new(d, f, -5, 19, 8, 0, 10, false),
            "smallint" => new(d, f, 5, 5, 2, 0, 10, false),
            "tinyint" => new(d, f, -6, 3, 1, 0, 10, false),
            "bit" => new(d, f, -7, 1, 1, null, null, false),
            "float" => new(d, f, 6, 15, 8, null, 10, false),
            "real" => new(d, f, 7, 7, 4, null, 10, false),
            "money" => new(d, f, 3, 19, 21, 4, 10, false),
            "smallmoney" => new(d, f, 3, 10, 12, 4, 10, false),
            "decimal" or "numeric" => new(d, f, d == "decimal" ? 3 : 2, n == 0 ? 18 : n, (n == 0 ? 18 : n) + 2, sc, 10, false),
            "datetime" => new(d, f, 11, 23, 16, 3, null, false),
            "smalldatetime" => new(d, f, 11, 16, 16, 0, null, false),
            "date" => new(d, f, -9, 10, 20, null, null, false),
            "datetime2" => new(d, f, -9, 27, 54, 7, null, false),
            "datetimeoffset" => new(d, f, -9, 34, 68, 7, null, false),
            "time" => new(d, f, -9, 16, 32, 7, null, false),
            "uniqueidentifier" => new(d, f, -11, 36, 16, null, null, false),
            "nvarchar" or "nchar" or "sysname" => max ? new(d, f, -9, 1073741823, 2147483646, null, null, true)
                : new(d, f, d == "nchar" ? -8 : -9, n == 0 ? (d == "sysname" ? 128 : 1) : n, 2 * (n == 0 ? (d == "sysname" ? 128 : 1) : n), null, null, false),
            "varchar" or "char" => max ? new(d, f, 12, 2147483647, 2147483647, null, null, true) : new(d, f, d == "char" ? 1 : 12, n == 0 ? 1 : n, n == 0 ? 1 : n, null, null, false),
            "varbinary" or "binary" => max ? new(d, f, -3, 2147483647, 2147483647, null, null, true) : new(d, f, d == "binary" ? -2 : -3, n == 0 ? 1 : n, n == 0 ? 1 : n, null, null, false),
            "ntext" or "xml" => new(d, f, -10, 1073741823, 2147483646, null, null, true),
            "text" => new(d, f, -1, 2147483647, 2147483647, null, null, true),
            "image" => new(d, f, -4, 2147483647, 2147483647, null, null, true),
            "timestamp" or "rowversion" => new("timestamp", f, -2, 8, 8, null, null, false),
            _ => new(d, f, -9, 4000, 8000, null, null, false),
        };
    }

    public static string Definition(SqliteConnection c, string name, string type)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT definition FROM __procs WHERE name = @n AND type = @t";
        cmd.Parameters.AddWithValue("@n", name); cmd.Parameters.AddWithValue("@t", type);
        return cmd.ExecuteScalar() as string;
    }

    static List<object[]> Rows(SqliteConnection c, string sql, params object[] args)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
        using var r = cmd.ExecuteReader();
        var res = new List<object[]>();
        while (r.Read()) { var row = new object[r.FieldCount]; for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i); res.Add(row); }
        return res;
    }

    static Result Res(string cols, List<object[]> rows)
    {
        var r = new Result { Rows = rows };
        var parts = cols.Split(',');
        var decl = new string[parts.Length];
        for (int i = 0; i < parts.Length; i++) { var nt = parts[i].Trim().Split(' '); r.Cols.Add(new Col { Name = nt[0] }); decl[i] = nt[1]; }
        Types.Finish(r, decl);
        return r;
    }

    static object Arg(List<Param> ps, int pos, string name)
    {
        var p = ps.FirstOrDefault(q => name.Equals(q.Name, StringComparison.OrdinalIgnoreCase));
        if (p == null && pos < ps.Count && string.IsNullOrEmpty(ps[pos].Name)) p = ps[pos];
        return p?.Value;
    }

    // (name, type, notnull, default, pk, identity) of a table's or view's columns.
    static List<object[]> Columns(SqliteConnection c, string table)
    {
        var cols = Rows(c, "SELECT name, type, \"notnull\" OR pk, dflt_value, pk, type = 'INTEGER' AND pk = 1 FROM pragma_table_info(@p0)", table);
        var def = Definition(c, table, "V");
        if (def == null) return cols;
        // A view's column is NOT NULL where its base column is, unless it comes from the outer side of a join.
        var t = Lex.Tokens(def); var outer = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 1; i + 1 < t.Count; i++)
            if (t[i].Is("JOIN") && (t[i - 1].Is("LEFT") || t[i - 1].Is("FULL") || (t[i - 1].Is("OUTER") && !t[i - 2].Is("RIGHT")))) { int p = i + 1; outer.Add(Session.ObjName(t, ref p)); }
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT * FROM " + Lex.QName(table) + " WHERE 0";
        using var r = cmd.ExecuteReader();
        var schema = r.GetSchemaTable();
        for (int i = 0; i < cols.Count && i < schema.Rows.Count; i++)
        {
            var row = schema.Rows[i];
            bool notNull = (row["AllowDBNull"] is bool b && !b) || (row["IsKey"] is bool k && k);
            if (notNull && !outer.Contains(Convert.ToString(row["BaseTableName"]))) cols[i][2] = 1L;
        }
        return cols;
    }

    static string Proper(SqliteConnection c, string name, out string type)
    {
        var r = Rows(c, "SELECT name, type FROM sqlite_master WHERE name = @p0 COLLATE NOCASE AND type IN ('table','view') UNION ALL SELECT name, CASE type WHEN 'P' THEN 'procedure' ELSE 'x' END FROM __procs WHERE name = @p0 AND type = 'P'", name);
        type = r.Count > 0 ? (string)r[0][1] : null;
        return r.Count > 0 ? (string)r[0][0] : null;
    }

    public static IEnumerable<Result> SystemProc(Session s, string name, List<Param> ps)
    {
        var c = s.Con; string db = s.Db;
        switch (name)
        {
            case "sp_help":
            {
                string obj = Session.BaseName(Convert.ToString(Arg(ps, 0, "@objname")) ?? "");
                string t = Proper(c, obj, out string type) ?? throw new SqlError("The object '" + obj + "' does not exist in database '" + db + "' or is invalid for this operation.", 15009);
                // Created_datetime is the current time here, not the object's creation time that
                // SQL Server reports.
                var res = new List<Result> { Res("Name nvarchar, Owner nvarchar, Type nvarchar, Created_datetime datetime",
                    new() { new object[] { t, "dbo", type == "table" ? "user table" : type == "view" ? "view" : "stored procedure", DateTime.Now } }) };
                if (type == "procedure") return res;
                var cols = Columns(c, t);
                // Every string column reports the one fixed collation
                // SQL_Latin1_General_CP1_CI_AS, while SQL Server reports each column's own
                // collation.
                res.Add(Res("Column_name nvarchar, Type nvarchar, Computed nvarchar, Length int, Prec nchar, Scale nchar, Nullable nvarchar, TrimTrailingBlanks nvarchar, FixedLenNullInSource nvarchar, Collation nvarchar",
                    cols.Select(x => { var i = TypeInfo((string)x[1]); return new object[] { x[0], i.name, "no", i.fam == 's' && !i.max && i.name.StartsWith("n") ? i.len : i.max ? -1 : i.len,
                        i.fam is 'i' or 'd' or 'f' ? i.prec.ToString().PadLeft(5) : "     ", i.scale.HasValue && i.fam is 'i' or 'd' ? i.scale.ToString().PadLeft(5) : "     ",
                        (long)x[2] == 0 ? "yes" : "no", i.fam == 's' ? "no" : "(n/a)", i.fam == 's' ? "no" : "(n/a)", i.fam == 's' ? "SQL_Latin1_General_CP1_CI_AS" : null }; }).ToList()));
                var id = cols.FirstOrDefault(x => (long)x[5] == 1);
                // Seed and increment are reported as 1 for every identity column here, since
                // CreateTable drops the IDENTITY arguments.
                res.Add(Res("Identity nvarchar, Seed int, Increment int, Not_For_Replication int",
                    new() { id != null ? new object[] { id[0], 1L, 1L, 0L } : new object[] { "No identity column defined.", null, null, null } }));
                // A table or view gets only these three result sets here; SQL Server's sp_help
                // also returns filegroup, index and constraint sets for a table.
                return res;
            }
            case "sp_columns":
            {
                string t = Proper(c, Convert.ToString(Arg(ps, 0, "@table_name")) ?? "", out string type);
                var rows = new List<object[]>();
                if (t != null && type != "procedure")
                {
                    int ord = 0;
                    foreach (var x in Columns(c, t))
                    {
                        var i = TypeInfo((string)x[1]); bool ident = (long)x[5] == 1; bool nul = (long)x[2] == 0;
                        rows.Add(new object[] { db, "dbo", t, x[0], i.odbc, i.name + (ident ? " identity" : ""), i.prec, i.len, i.scale, i.radix, nul ? 1 : 0, null, x[3] == null ? null : "(" + x[3] + ")", i.odbc is 11 ? 9 : i.odbc, i.odbc is 11 ? 3 : null,
                            i.fam is 's' or 'x' ? i.len : null, ++ord, nul ? "YES" : "NO", i.odbc is 4 ? 56 : 39 });
                    }
                }
                return new[] { Res("TABLE_QUALIFIER sysname, TABLE_OWNER sysname, TABLE_NAME sysname, COLUMN_NAME sysname, DATA_TYPE smallint, TYPE_NAME sysname, PRECISION int, LENGTH int, SCALE smallint, RADIX smallint, NULLABLE smallint, REMARKS varchar, COLUMN_DEF nvarchar, SQL_DATA_TYPE smallint, SQL_DATETIME_SUB smallint, CHAR_OCTET_LENGTH int, ORDINAL_POSITION int, IS_NULLABLE varchar, SS_DATA_TYPE tinyint", rows) };
            }
            case "sp_pkeys":
            {
                string t = Proper(c, Convert.ToString(Arg(ps, 0, "@table_name")) ?? "", out _);
                var rows = t == null ? new List<object[]>() : Rows(c, "SELECT db_name(), 'dbo', @p0, name, pk, 'PK_' || @p0 FROM pragma_table_info(@p0) WHERE pk > 0 ORDER BY pk", t);
                return new[] { Res("TABLE_QUALIFIER sysname, TABLE_OWNER sysname, TABLE_NAME sysname, COLUMN_NAME sysname, KEY_SEQ smallint, PK_NAME sysname", rows) };
            }
            case "sp_sproc_columns":
            {
                string n = Session.BaseName(Convert.ToString(Arg(ps, 0, "@procedure_name")) ?? "");
                var def = Definition(c, n, "P");
                var rows = new List<object[]>();
                if (def != null)
                {
                    var code = new Code(def);
                    int np = 2; string proper = Session.ObjName(code.T, ref np);
                    var (pars, _) = Session.ProcHeader(code);
                    rows.Add(ProcRow(db, proper, "@RETURN_VALUE", 5, "int", null, 0));
                    int ord = 0;
                    foreach (var q in pars)
                        rows.Add(ProcRow(db, proper, q.Name, q.Output ? 2 : 1, q.Type, q.Default == null ? null : q.Default.Value.a == q.Default.Value.b ? "NULL" : Lex.Text(code.T, q.Default.Value.a, q.Default.Value.b), ++ord));
                }
                return new[] { Res("PROCEDURE_QUALIFIER sysname, PROCEDURE_OWNER sysname, PROCEDURE_NAME nvarchar, COLUMN_NAME sysname, COLUMN_TYPE smallint, DATA_TYPE smallint, TYPE_NAME sysname, PRECISION int, LENGTH int, SCALE smallint, RADIX smallint, NULLABLE smallint, REMARKS varchar, COLUMN_DEF nvarchar, SQL_DATA_TYPE smallint, SQL_DATETIME_SUB smallint, CHAR_OCTET_LENGTH int, ORDINAL_POSITION int, IS_NULLABLE varchar, SS_DATA_TYPE tinyint", rows) };
            }
            case "sp_tables":
                return new[] { Res("TABLE_QUALIFIER sysname, TABLE_OWNER sysname, TABLE_NAME sysname, TABLE_TYPE varchar, REMARKS varchar",
                    Rows(c, "SELECT db_name(), 'dbo', name, CASE type WHEN 'table' THEN 'TABLE' ELSE 'VIEW' END, NULL " + Objs + " ORDER BY 4, 3")) };
            // Any procedure name not matched above gets this procedure list here, where SQL Server
            // would run the named procedure or report that it cannot be found.
            default:
                return new[] { Res("PROCEDURE_QUALIFIER sysname, PROCEDURE_OWNER sysname, PROCEDURE_NAME nvarchar, NUM_INPUT_PARAMS int, NUM_OUTPUT_PARAMS int, NUM_RESULT_SETS int, REMARKS varchar, PROCEDURE_TYPE smallint",
                    Rows(c, "SELECT db_name(), 'dbo', name || ';1', -1, -1, -1, NULL, 2 FROM __procs WHERE type = 'P' ORDER BY name")) };
        }
    }

    static object[] ProcRow(string db, string proc, string col, int kind, string type, string def, int ord)
    {
        var i = TypeInfo(type);
        return new object[] { db, "dbo", proc + ";1", col, kind, i.odbc, i.name, i.prec, i.len, i.scale, i.radix, 1, null, def, i.odbc, null, i.fam is 's' or 'x' ? i.len : null, ord, "YES", 39 };
    }
}

partial class Session
{
    /// <summary>
    /// These storage words are accepted and then dropped, so CLUSTERED and NONCLUSTERED choose no
    /// index layout here as they do in SQL Server.
    /// </summary>
    static readonly HashSet<string> DropWords = new(StringComparer.OrdinalIgnoreCase) { "CLUSTERED", "NONCLUSTERED", "ROWGUIDCOL" };

    void Ddl(Code code, int a, int b, Frame f)
    {
        var t = code.T;
        string verb = t[a].T.ToUpperInvariant(), what = t[a + 1].T.ToUpperInvariant();
        if (what == "PROC") what = "PROCEDURE";
        int p = a + 2;
        bool ifExists = false;
        if (verb == "DROP" && t[p].Is("IF") && t[p + 1].Is("EXISTS")) { ifExists = true; p += 2; }
        if (verb == "CREATE" && what == "UNIQUE") { what = t[p].T.ToUpperInvariant(); p++; }
        while (DropWords.Contains(what)) what = t[p++].T.ToUpperInvariant();
        using var tx = Con.BeginTransaction();
        if (verb == "DROP")
        {
            foreach (var (x, y) in Lex.Commas(t, p, b))
            {
                int q = x; string name = ObjName(t, ref q);
                bool exists = Catalog.Definition(Con, name, "P") != null || Exists(name, what == "PROCEDURE" ? "x" : what.ToLowerInvariant());
                if (what == "PROCEDURE" || what == "VIEW") exists = Catalog.Definition(Con, name, what[0].ToString()) != null;
                if (!exists)
                {
                    // A missing index is skipped without error here even without IF EXISTS, where
                    // SQL Server raises error 3701.
                    if (ifExists || what == "INDEX") continue;
                    throw new SqlError("Cannot drop the " + what.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission.", 3701);
                }
                if (what != "PROCEDURE") Sql("DROP " + what + " " + Lex.QName(name));
                if (what == "PROCEDURE" || what == "VIEW") Sql("DELETE FROM __procs WHERE name = @p0", name);
            }
        }
        else if (what == "PROCEDURE" || what == "VIEW")
        {
            string name = ObjName(t, ref p);
            bool exists = Catalog.Definition(Con, name, what[0].ToString()) != null;
            if (verb == "CREATE" && (exists || Exists(name, "x")))
                throw new SqlError("There is already an object named '" + name + "' in the database.", 2714);
            if (verb == "ALTER" && !exists) throw new SqlError("Cannot alter the " + what.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission.", 208);
            string text = code.Src.Substring(t[a].Pos, t[b - 1].End - t[a].Pos);
            if (what == "PROCEDURE") ProcHeader(new Code(text));
            else
            {
                int asAt = p; while (!t[asAt].Is("AS")) asAt++;
                var tr = NewTr(code, f);
                string cols = asAt > p ? tr.Run(p, asAt) : "";
                if (exists) Sql("DROP VIEW " + Lex.QName(name));
                Sql("CREATE VIEW " + Lex.QName(name) + cols + " AS " + tr.Run(asAt + 1, b));
            }
            Sql("INSERT OR REPLACE INTO __procs(name, type, definition) VALUES (@p0, @p1, @p2)", name, what[0].ToString(), text);
        }
        else if (verb == "CREATE" && what == "TABLE") CreateTable(t, p, b, f);
        else
        {
            var keep = new List<Tok>();
            for (int j = a; j < b; j++) if (!DropWords.Contains(t[j].T) || t[j].K != K.Word) keep.Add(t[j]);
            var tr = new Tr(keep);
            string sql = tr.Run(0, keep.Count);
            if (verb == "ALTER" && what == "TABLE")
                sql = System.Text.RegularExpressions.Regex.Replace(sql, @"\bADD\b(?!\s+COLUMN)", "ADD COLUMN", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            Sql(sql);
        }
        tx.Commit();
        Tds.Done(W, f.InProc ? 0xFF : 0xFD, Tds.More, 0);
    }

    bool Exists(string name, string type)
    {
        using var c = Con.CreateCommand();
        c.CommandText = "SELECT count(*) FROM sqlite_master WHERE name = @n COLLATE NOCASE AND (type = @t OR @t = 'x')";
        c.Parameters.AddWithValue("@n", name); c.Parameters.AddWithValue("@t", type);
        return (long)c.ExecuteScalar() > 0;
    }

    void Sql(string sql, params object[] args)
    {
        using var c = Con.CreateCommand();
        c.CommandText = sql;
        for (int i = 0; i < args.Length; i++) c.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
        c.ExecuteNonQuery();
    }

    void CreateTable(List<Tok> t, int p, int b, Frame f)
    {
        string name = ObjName(t, ref p);
        int close = Lex.Close(t, p, b);
        var items = Lex.Commas(t, p + 1, close);
        var idents = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (x, y) in items)
            for (int j = x; j < y; j++) if (t[j].Is("IDENTITY")) idents.Add(t[x].T);
        var parts = new List<string>();
        foreach (var (x, y) in items)
        {
            var k = t[x];
            if (k.Is("CONSTRAINT") || k.Is("PRIMARY") || k.Is("FOREIGN") || k.Is("UNIQUE") || k.Is("CHECK"))
            {
                int pk = -1; for (int j = x; j < y; j++) if (t[j].Is("PRIMARY")) { pk = j; break; }
                if (pk >= 0)
                {
                    int o = pk + 2; while (!t[o].Op("(")) o++;
                    var pcols = Lex.Commas(t, o + 1, Lex.Close(t, o, y));
                    if (pcols.Count == 1 && idents.Contains(t[pcols[0].a].T)) continue;
                }
                parts.Add(Constraints(t, x, y));
                continue;
            }
            int ts = x + 1, te = ts + 1;
            if (te < y && t[te].Op("(")) te = Lex.Close(t, te, y) + 1;
            string type = Tr.TypeText(t, ts, te);
            string col = Lex.QName(k.T) + " ";
            var rest = new List<Tok>();
            for (int j = te; j < y; j++)
            {
                // IDENTITY's seed and increment are skipped, so every identity column starts at 1
                // and steps by 1 here. SQL Server would honour values such as IDENTITY(100, 5).
                if (t[j].Is("IDENTITY")) { if (j + 1 < y && t[j + 1].Op("(")) j = Lex.Close(t, j + 1, y); continue; }
                if (idents.Contains(k.T) && t[j].Is("PRIMARY")) { j++; continue; }
                rest.Add(t[j]);
            }
            // An identity column always becomes the table's integer primary key here, while SQL
            // Server lets an identity column stand apart from the key.
            col += idents.Contains(k.T) ? "INTEGER PRIMARY KEY AUTOINCREMENT " : Lex.QName(type) + " ";
            col += Constraints(rest, 0, rest.Count);
            // SQLite's NOCASE folds only ASCII letters, so É and é still differ here, unlike under
            // SQL Server's case-insensitive collations.
            if (Types.Family(type).f is 's' or 'g') col += " COLLATE NOCASE";
            if (Types.Family(type).f == 't') col += " COLLATE SSDATE";
            parts.Add(col);
        }
        Sql("CREATE TABLE " + Lex.QName(name) + " (" + string.Join(", ", parts) + ")");
    }

    // Column and table constraints: SQLite's syntax for DEFAULT, without SQL Server's storage options.
    static string Constraints(List<Tok> t, int a, int b)
    {
        var keep = new List<Tok>();
        for (int j = a; j < b; j++)
        {
            var k = t[j];
            if (k.K == K.Word && DropWords.Contains(k.T)) continue;
            // WITH (...) index options, ON PRIMARY filegroups and NOT FOR REPLICATION are dropped
            // here and take no effect as they would in SQL Server.
            if (k.Is("WITH") && j + 1 < b && t[j + 1].Op("(")) { j = Lex.Close(t, j + 1, b); continue; }
            if (k.Is("ON") && j + 1 < b && t[j + 1].T.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase)) { j++; continue; }
            if (k.Is("NOT") && j + 2 < b && t[j + 1].Is("FOR") && t[j + 2].Is("REPLICATION")) { j += 2; continue; }
            keep.Add(k);
        }
        var tr = new Tr(keep);
        var o = new System.Text.StringBuilder();
        for (int j = 0; j < keep.Count; j++)
        {
            if (keep[j].Is("DEFAULT") && j + 1 < keep.Count && !keep[j + 1].Op("("))
            {
                int e = j + 2;
                if (e < keep.Count && keep[e].Op("(")) e = Lex.Close(keep, e) + 1;
                o.Append("DEFAULT (").Append(tr.Run(j + 1, e)).Append(") ");
                j = e - 1;
                continue;
            }
            int s = j;
            while (j + 1 < keep.Count && !keep[j + 1].Is("DEFAULT")) j++;
            o.Append(tr.Run(s, j + 1));
        }
        return o.ToString();
    }
}
