// A stand-in for SQL Server (a plain replacement so the CMS can run here), not Microsoft's product.
// SQL Server types: how values are kept in SQLite, converted, and announced to the client.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

/// <summary>
/// Maps SQL Server type declarations to one-letter families and sizes, settles the family of each
/// result column, and converts values between the form SQLite keeps and the .NET values sent to the
/// client. Conv holds the conversions used for storing and binding, and Errors turns SQLite error
/// messages into SQL Server error numbers and texts.
/// </summary>
static class Types
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // Family and byte size of a declared type (see Col), or '?' for SQLite's own names.
    public static (char f, int size) Family(string decl)
    {
        if (string.IsNullOrEmpty(decl)) return ('?', 0);
        if (decl is "INTEGER" or "REAL" or "TEXT" or "BLOB" or "NUMERIC") return ('?', 0);
        string d = decl.ToLowerInvariant(); int p = d.IndexOf('('); if (p >= 0) d = d.Substring(0, p);
        d = d.Trim();
        return d switch
        {
            "int" or "integer" => ('i', 4),
            "bigint" => ('i', 8),
            "smallint" => ('i', 2),
            "tinyint" => ('i', 1),
            "bit" => ('b', 1),
            "float" or "real" or "double" => ('f', 8),
            "money" or "smallmoney" => ('d', 4),
            "decimal" or "numeric" => ('d', -1),
            "datetime" or "smalldatetime" or "datetime2" or "date" or "datetimeoffset" => ('t', 8),
            "uniqueidentifier" => ('g', 16),
            "binary" or "varbinary" or "image" or "timestamp" or "rowversion" => ('x', 0),
            _ => ('s', 0),
        };
    }

    static readonly System.Text.RegularExpressions.Regex IsoDate = new(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d+)?$");

    // Settles each column's type from its declaration, or else from its values, and converts the values.
    public static void Finish(Result r, string[] decl)
    {
        for (int i = 0; i < r.Cols.Count; i++)
        {
            var c = r.Cols[i];
            var (f, size) = Family(decl[i]);
            if (f == '?')
            {
                var vals = r.Rows.Select(x => x[i]).Where(v => v != null).ToList();
                f = 's'; size = 4;
                if (vals.Count > 0 && vals.All(v => v is long)) { f = 'i'; if (vals.Any(v => (long)v > int.MaxValue || (long)v < int.MinValue)) size = 8; }
                else if (vals.Count > 0 && vals.All(v => v is long || v is double)) f = 'f';
                else if (vals.Count > 0 && vals.All(v => v is byte[])) f = 'x';
                else if (vals.Count > 0 && vals.All(v => v is string s && IsoDate.IsMatch(s))) f = 't';
            }
            c.F = f; c.Size = size;
            if (f == 'd')
            {
                c.Scale = size == 4 ? 4 : Math.Min(10, r.Rows.Select(x => x[i] == null ? 0 : Scale(ToDec(x[i]))).DefaultIfEmpty(0).Max());
                if (size != 4) c.Scale = Math.Max(c.Scale, 2);
            }
            for (int j = 0; j < r.Rows.Count; j++) r.Rows[j][i] = ToNet(c, r.Rows[j][i]);
            if (f == 's') c.Max = r.Rows.Any(x => x[i] is string s && s.Length > 4000);
        }
    }

    static int Scale(decimal d) => (decimal.GetBits(d)[3] >> 16) & 0xFF;
    static decimal ToDec(object v) => v is string s ? decimal.Parse(s, NumberStyles.Float, Inv) : v is double d ? (decimal)d : Convert.ToDecimal(v, Inv);

    // Column for an OUTPUT value of the given declared type.
    public static Col ColFor(string type, object v)
    {
        var (f, size) = Family(type);
        if (f == '?') { f = 's'; size = 0; }
        var c = new Col { F = f, Size = size, Max = true };
        if (f == 'd') c.Scale = size == 4 ? 4 : ScaleOf(type);
        return c;
    }

    static int ScaleOf(string type)
    {
        int p = type.IndexOf(','); if (p < 0) return 0;
        return int.TryParse(type.Substring(p + 1).TrimEnd(')', ' '), out int s) ? s : 0;
    }

    // SQLite value to the .NET value sent for a column.
    public static object ToNet(Col c, object v)
    {
        if (v == null || v is DBNull) return null;
        try
        {
            switch (c.F)
            {
                case 'i': return v is string s ? long.Parse(s.Trim(), Inv) : Convert.ToInt64(v, Inv);
                case 'b': return v is string sb ? sb == "1" || sb.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToInt64(v, Inv) != 0;
                case 'f': return Convert.ToDouble(v, Inv);
                case 'd': return ToDec(v);
                case 't': return v is string sd ? Conv.Date(sd) : v is DateTime ? v : null;
                case 'g': return v is byte[] gb && gb.Length == 16 ? new Guid(gb) : Guid.Parse(v.ToString());
                case 'x': return v is byte[] ? v : Encoding.UTF8.GetBytes(Convert.ToString(v, Inv));
                default: return v is byte[] xb ? "0x" + Convert.ToHexString(xb) : v is double dd ? dd.ToString("R", Inv) : Convert.ToString(v, Inv);
            }
        }
        catch (FormatException) { return null; }
    }
}

static class Conv
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

    public static DateTime Date(string s)
    {
        s = s.Trim();
        string[] f = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd", "yyyyMMdd", "MMM dd yyyy HH:mm:ss.FFF", "MMM d yyyy h:mmtt", "MMM dd yyyy hh:mmtt" };
        if (DateTime.TryParseExact(s, f, Inv, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
        if (DateTimeOffset.TryParse(s, Inv, DateTimeStyles.None, out var o)) return o.DateTime;
        if (DateTime.TryParse(s, Inv, DateTimeStyles.None, out d)) return d;
        throw new SqlError("Conversion failed when converting date and/or time from character string.", 241);
    }

    // A .NET or SQLite value to how SQLite keeps it for the declared type (null type: as it is).
    public static object Store(string type, object v)
    {
        if (v == null || v is DBNull) return null;
        var (f, _) = Types.Family(type);
        if (f == '?') f = v is DateTime or DateTimeOffset ? 't' : v is bool ? 'b' : v is Guid ? 'g' : v is byte[] ? 'x' : v is string ? 's' : v is double or float or decimal ? 'f' : 'i';
        try
        {
            switch (f)
            {
                case 'i':
                    if (v is string s) { s = s.Trim(); if (!long.TryParse(s, NumberStyles.Integer, Inv, out long l)) l = (long)Math.Truncate(double.Parse(s, Inv)); return l; }
                    if (v is double or float or decimal) return (long)Math.Truncate(Convert.ToDouble(v, Inv));
                    return Convert.ToInt64(v, Inv);
                case 'b':
                    // Any string other than true or a nonzero integer becomes 0 here, unlike SQL
                    // Server, which raises a conversion error for such a string.
                    if (v is string sb) return sb.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) || (long.TryParse(sb, out long lb) && lb != 0) ? 1L : 0L;
                    return Convert.ToDouble(v, Inv) != 0 ? 1L : 0L;
                // Decimal and money values are kept as double here, so digits beyond double
                // precision are lost, unlike SQL Server, where decimal is exact.
                case 'f': case 'd':
                    return v is string sf ? double.Parse(sf.Trim(), NumberStyles.Float, Inv) : Convert.ToDouble(v, Inv);
                case 't':
                    // Every date type, datetime2 and datetimeoffset included, is kept to
                    // milliseconds and a DateTimeOffset loses its offset, unlike SQL Server, where
                    // datetime2 keeps 100-nanosecond steps and datetimeoffset keeps the offset.
                    var d = v is DateTime dt ? dt : v is DateTimeOffset dto ? dto.DateTime : v is string sd ? Date(sd) : DateTime.FromOADate(Convert.ToDouble(v, Inv) + 2);
                    if (type != null && type.StartsWith("date") && !type.StartsWith("datetime")) d = d.Date;
                    return d.ToString(DateFormat, Inv);
                case 'g': return (v is byte[] gb && gb.Length == 16 ? new Guid(gb) : v is Guid g ? g : Guid.Parse(v.ToString())).ToString().ToUpperInvariant();
                case 'x': return v is byte[] ? v : v is string sx ? Encoding.UTF8.GetBytes(sx) : BitConverter.GetBytes(Convert.ToInt64(v, Inv));
                default:
                    string str = v switch
                    {
                        byte[] b => Encoding.UTF8.GetString(b),
                        double db => db.ToString("R", Inv),
                        bool bo => bo ? "1" : "0",
                        DateTime dt2 => dt2.ToString(DateFormat, Inv),
                        DateTimeOffset o => o.ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz", Inv),
                        Guid gu => gu.ToString().ToUpperInvariant(),
                        TimeSpan ts => ts.ToString(@"hh\:mm\:ss\.fffffff", Inv),
                        _ => Convert.ToString(v, Inv),
                    };
                    int n = Len(type);
                    return n > 0 && str.Length > n ? str.Substring(0, n) : str;
            }
        }
        catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException)
        {
            throw new SqlError("Conversion failed when converting the value '" + v + "' to data type " + type + ".", 245);
        }
    }

    static int Len(string type)
    {
        if (type == null) return 0;
        int p = type.IndexOf('('); if (p < 0) return 0;
        return int.TryParse(type.Substring(p + 1).TrimEnd(')'), out int n) ? n : 0;
    }

    public static object Arith(char op, object a, object b)
    {
        if (a == null || b == null) return null;
        if (a is long x && b is long y) return op switch { '+' => x + y, '-' => x - y, '*' => x * y, _ => x / y };
        double p = Convert.ToDouble(a, Inv), q = Convert.ToDouble(b, Inv);
        return op switch { '+' => p + q, '-' => p - q, '*' => p * q, _ => p / q };
    }

    // Values bound as SQLite parameters.
    public static object Bind(object v) => v switch
    {
        null => DBNull.Value,
        DateTime or DateTimeOffset or Guid or TimeSpan or bool => Store(null, v),
        decimal m => (double)m,
        float fl => (double)fl,
        _ => v,
    };
}

static class Errors
{
    public static (int, string) Map(SqliteException e)
    {
        string m = e.Message; int p = m.IndexOf("SQLite Error"); 
        if (p >= 0) { int c = m.IndexOf(": ", p); if (c > 0) m = m.Substring(c + 2).TrimEnd('.', '\'').TrimStart('\''); }
        if (m.StartsWith("no such table: ")) return (208, "Invalid object name '" + m.Substring(15) + "'.");
        if (m.StartsWith("no such column: ")) return (207, "Invalid column name '" + m.Substring(16) + "'.");
        if (m.StartsWith("no such function: ")) return (195, "'" + m.Substring(18) + "' is not a recognized built-in function name.");
        if (m.StartsWith("UNIQUE constraint failed")) return (2627, "Violation of PRIMARY KEY or UNIQUE constraint. Cannot insert duplicate key (" + m.Substring(24).Trim(':', ' ') + ").");
        if (m.StartsWith("FOREIGN KEY constraint failed")) return (547, "The statement conflicted with a FOREIGN KEY constraint.");
        if (m.StartsWith("NOT NULL constraint failed: "))
        {
            var tc = m.Substring(28).Split('.');
            return (515, "Cannot insert the value NULL into column '" + tc.Last() + "', table '" + tc[0] + "'; column does not allow nulls.");
        }
        if (m.StartsWith("table ") && m.Contains("already exists")) return (2714, "There is already an object named '" + m.Split(' ')[1].Trim('"') + "' in the database.");
        // Any other SQLite error is reported as number 102, which SQL Server uses for syntax
        // errors.
        return (102, m);
    }
}
