// A stand-in for SQL Server (a plain replacement so the CMS can run here), not Microsoft's product.
// The TDS 7.4 wire protocol: packets, login, requests and reply tokens.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;

// Column type families of replies: i int, b bit, f float, d decimal, t datetime, g guid, s string, x binary.
class Col
{
    public string Name; public char F; public int Size = 4, Scale; public bool Max;
}

class Result
{
    public List<Col> Cols = new();
    public List<object[]> Rows = new();
}

class Param
{
    public string Name; public object Value; public bool Output; public string Type;
}

class Reader
{
    readonly byte[] b; public int P;
    public Reader(byte[] d, int p = 0) { b = d; P = p; }
    public bool More => P < b.Length;
    public byte U8() => b[P++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(P)); P += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(P)); P += 4; return v; }
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(b.AsSpan(P)); P += 8; return v; }
    public byte[] Bytes(int n) { var r = b.AsSpan(P, n).ToArray(); P += n; return r; }
    public string Uni(int chars) { var s = Encoding.Unicode.GetString(b, P, chars * 2); P += chars * 2; return s; }
    public ulong ULen(int n) => n == 1 ? U8() : n == 2 ? U16() : n == 4 ? (uint)I32() : (ulong)I64();
}

class Writer
{
    public MemoryStream M = new();
    public void U8(int v) => M.WriteByte((byte)v);
    public void U16(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); M.Write(s); }
    public void I32(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); M.Write(s); }
    public void I64(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); M.Write(s); }
    public void Raw(byte[] d) => M.Write(d);
    public void BStr(string s) { U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    public void UsStr(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
}

static class Tds
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime Epoch1900 = new(1900, 1, 1);

    // Reads one whole message; returns its type, or -1 at end of stream.
    public static int ReadMessage(NetworkStream s, out byte[] data, out bool reset)
    {
        var ms = new MemoryStream(); var h = new byte[8]; int type = -1; reset = false;
        while (true)
        {
            if (!Fill(s, h, 8)) { data = null; return -1; }
            if (type < 0) { type = h[0]; reset = (h[1] & 0x08) != 0; }
            int len = (h[2] << 8) | h[3];
            var body = new byte[len - 8];
            if (!Fill(s, body, body.Length)) { data = null; return -1; }
            ms.Write(body);
            if ((h[1] & 1) != 0) break;
        }
        data = ms.ToArray();
        return type;
    }

    static bool Fill(NetworkStream s, byte[] b, int n)
    {
        int got = 0;
        while (got < n) { int r = s.Read(b, got, n - got); if (r <= 0) return false; got += r; }
        return true;
    }

    public static void Send(NetworkStream s, int type, byte[] data, int packetSize)
    {
        int chunk = packetSize - 8, off = 0; byte id = 1;
        do
        {
            int n = Math.Min(chunk, data.Length - off);
            var p = new byte[n + 8];
            p[0] = (byte)type; p[1] = (byte)(off + n >= data.Length ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
            Array.Copy(data, off, p, 8, n);
            s.Write(p);
            off += n;
        } while (off < data.Length);
    }

    public static byte[] PreloginReply()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator
        byte[][] vals = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
        var w = new Writer(); int off = vals.Length * 5 + 1;
        for (int i = 0; i < vals.Length; i++)
        {
            w.U8(i); w.U8(off >> 8); w.U8(off); w.U8(vals[i].Length >> 8); w.U8(vals[i].Length); off += vals[i].Length;
        }
        w.U8(0xFF);
        foreach (var v in vals) w.Raw(v);
        return w.M.ToArray();
    }

    public class Login { public string User, Password, Database; public int PacketSize; }

    /// <summary>
    /// Only the user, database, password and packet size are read. The client's TDS version,
    /// language, application name and other login fields are ignored, though SQL Server would
    /// honour them.
    /// </summary>
    public static Login ParseLogin(byte[] d)
    {
        var r = new Reader(d);
        string Field(int at)
        {
            r.P = at; int off = r.U16(), len = r.U16();
            r.P = off; return r.Uni(len);
        }
        r.P = 8; int packet = r.I32();
        var l = new Login { User = Field(40), Database = Field(68), PacketSize = packet };
        r.P = 44; int poff = r.U16(), plen = r.U16();
        var pw = new byte[plen * 2];
        for (int i = 0; i < pw.Length; i++) { int x = d[poff + i] ^ 0xA5; pw[i] = (byte)(((x & 0x0F) << 4) | (x >> 4)); }
        l.Password = Encoding.Unicode.GetString(pw);
        return l;
    }

    public static void LoginAck(Writer w)
    {
        var name = "Microsoft SQL Server";
        w.U8(0xAD); w.U16(1 + 4 + 1 + name.Length * 2 + 4);
        w.U8(1); w.U8(0x74); w.U8(0); w.U8(0); w.U8(4);
        w.BStr(name); w.U8(11); w.U8(0); w.U8(0x0C); w.U8(0x38);
    }

    public static void EnvChange(Writer w, int type, string nv, string old)
    {
        w.U8(0xE3); w.U16(3 + nv.Length * 2 + old.Length * 2); w.U8(type); w.BStr(nv); w.BStr(old);
    }

    public static void EnvCollation(Writer w)
    {
        w.U8(0xE3); w.U16(1 + 1 + 5 + 1); w.U8(7); w.U8(5); w.Raw(Collation); w.U8(0);
    }

    public const int More = 1, Error = 2, Count = 0x10, Attn = 0x20;
    public static void Done(Writer w, int token, int status, long rows, int cmd = 0xC1)
    {
        w.U8(token); w.U16(status); w.U16(cmd); w.I64(rows);
    }

    public static void Message(Writer w, int number, string msg, int cls, string proc = "")
    {
        // The server name in every message is this fixed address, and the state and line number
        // are always 1. SQL Server instead sends its instance name and the line that raised the
        // message.
        var server = "127.0.0.1";
        w.U8(cls > 10 ? 0xAA : 0xAB);
        w.U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + server.Length * 2 + 1 + proc.Length * 2 + 4);
        w.I32(number); w.U8(1); w.U8(cls); w.UsStr(msg); w.BStr(server); w.BStr(proc); w.I32(1);
    }

    static void TypeInfo(Writer w, Col c)
    {
        switch (c.F)
        {
            case 'i': w.U8(0x26); w.U8(c.Size); break;
            case 'b': w.U8(0x68); w.U8(1); break;
            case 'f': w.U8(0x6D); w.U8(8); break;
            // Every decimal column is declared with precision 38 and 17 value bytes, unlike SQL
            // Server, which sends each column's own precision.
            case 'd': w.U8(0x6A); w.U8(17); w.U8(38); w.U8(c.Scale); break;
            case 't': w.U8(0x6F); w.U8(8); break;
            case 'g': w.U8(0x24); w.U8(16); break;
            case 'x': w.U8(0xA5); w.U16(0xFFFF); break;
            // String columns are always nvarchar of 8000 bytes or max, with one fixed collation.
            // SQL Server reports each column's declared type, length and collation.
            default: w.U8(0xE7); w.U16(c.Max ? 0xFFFF : 8000); w.Raw(Collation); break;
        }
    }

    public static void Results(Writer w, Result r)
    {
        w.U8(0x81); w.U16(r.Cols.Count);
        foreach (var c in r.Cols) { w.I32(0); w.U16(0x09); TypeInfo(w, c); w.BStr(c.Name ?? ""); }
        foreach (var row in r.Rows)
        {
            w.U8(0xD1);
            for (int i = 0; i < r.Cols.Count; i++) Value(w, r.Cols[i], row[i]);
        }
    }

    public static void ReturnValue(Writer w, int ordinal, string name, Col c, object v)
    {
        w.U8(0xAC); w.U16(ordinal); w.BStr(name); w.U8(1); w.I32(0); w.U16(0x09); TypeInfo(w, c); Value(w, c, v);
    }

    static void Plp(Writer w, byte[] d)
    {
        w.I64(d.Length);
        if (d.Length > 0) { w.I32(d.Length); w.Raw(d); }
        w.I32(0);
    }

    public static void Value(Writer w, Col c, object v)
    {
        if (v == null || v is DBNull)
        {
            if (c.F == 'x' || (c.F == 's' && c.Max)) w.I64(-1);
            else if (c.F == 's') w.U16(0xFFFF);
            else w.U8(0);
            return;
        }
        switch (c.F)
        {
            case 'i':
                long l = Convert.ToInt64(v); w.U8(c.Size);
                if (c.Size == 1) w.U8((byte)l); else if (c.Size == 2) w.U16((short)l); else if (c.Size == 4) w.I32((int)l); else w.I64(l);
                break;
            case 'b': w.U8(1); w.U8(Convert.ToBoolean(v) ? 1 : 0); break;
            case 'f': w.U8(8); w.I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); break;
            case 'd':
                decimal m = Math.Round(Convert.ToDecimal(v), c.Scale);
                var bits = decimal.GetBits(m);
                var mag = new System.Numerics.BigInteger(Math.Abs(m) * (decimal)Math.Pow(10, c.Scale));
                var mb = new byte[16]; mag.TryWriteBytes(mb, out _, isUnsigned: true);
                w.U8(17); w.U8(m < 0 ? 0 : 1); w.Raw(mb);
                break;
            case 't':
                var dt = (DateTime)v; var span = dt - Epoch1900;
                w.U8(8); w.I32((int)Math.Floor(span.TotalDays));
                w.I32((int)Math.Round((dt.TimeOfDay.Ticks) * 300.0 / TimeSpan.TicksPerSecond));
                break;
            case 'g': w.U8(16); w.Raw(((Guid)v).ToByteArray()); break;
            case 'x': Plp(w, (byte[])v); break;
            default:
                var sb = Encoding.Unicode.GetBytes(v.ToString());
                if (c.Max) Plp(w, sb); else { w.U16(sb.Length); w.Raw(sb); }
                break;
        }
    }

    // RPC request: procedure name (or id) and parameters.
    public static string ParseRpc(byte[] d, List<Param> ps)
    {
        var r = new Reader(d); r.P = r.I32();
        int nl = r.U16(); string name;
        // Only procedure id 10 gets a name. SQL Server also maps other ids, such as those of
        // sp_prepare and sp_execute, to its system procedures; here those come back as '#'
        // followed by the id.
        if (nl == 0xFFFF) { int id = r.U16(); name = id == 10 ? "sp_executesql" : "#" + id; }
        else name = r.Uni(nl);
        r.U16();
        while (r.More)
        {
            var p = new Param { Name = r.Uni(r.U8()) };
            p.Output = (r.U8() & 1) != 0;
            p.Value = ReadValue(r, out p.Type);
            ps.Add(p);
        }
        return name;
    }

    static byte[] ReadPlp(Reader r)
    {
        long total = r.I64();
        if (total == -1) return null;
        var ms = new MemoryStream();
        for (int n; (n = r.I32()) > 0;) ms.Write(r.Bytes(n));
        return ms.ToArray();
    }

    static object ReadValue(Reader r, out string type)
    {
        int t = r.U8();
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
            {
                int max = r.U8(); int len = r.U8();
                type = t switch { 0x26 => max == 8 ? "bigint" : max == 2 ? "smallint" : max == 1 ? "tinyint" : "int", 0x68 => "bit", 0x6D => "float", 0x6E => "money", 0x6F => "datetime", _ => "uniqueidentifier" };
                if (len == 0) return null;
                switch (t)
                {
                    case 0x26: { long v = (long)r.ULen(len); return len == 1 ? v : len == 2 ? (short)v : len == 4 ? (int)v : v; }
                    case 0x68: return r.U8() != 0;
                    case 0x6D: return len == 4 ? BitConverter.Int32BitsToSingle(r.I32()) : BitConverter.Int64BitsToDouble(r.I64());
                    case 0x6E: if (len == 4) return r.I32() / 10000m; { long hi = r.I32(); long lo = (uint)r.I32(); return ((hi << 32) | lo) / 10000m; }
                    case 0x6F:
                        if (len == 4) { int dd = r.U16(), mm = r.U16(); return Epoch1900.AddDays(dd).AddMinutes(mm); }
                        { int days = r.I32(); int ticks = r.I32(); return Epoch1900.AddDays(days).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerSecond / 300.0))); }
                    default: return new Guid(r.Bytes(16));
                }
            }
            case 0x6A: case 0x6C:
            {
                r.U8(); int prec = r.U8(), scale = r.U8(); int len = r.U8();
                type = "decimal(" + prec + "," + scale + ")";
                if (len == 0) return null;
                int sign = r.U8();
                var mag = new System.Numerics.BigInteger(r.Bytes(len - 1), isUnsigned: true);
                decimal v = (decimal)mag / (decimal)Math.Pow(10, scale);
                return sign == 1 ? v : -v;
            }
            case 0x28: { type = "date"; int len = r.U8(); return len == 0 ? null : new DateTime(0).AddDays((int)r.ULen(2) | (r.U8() << 16)); }
            case 0x29: case 0x2A: case 0x2B:
            {
                int scale = r.U8(); int len = r.U8();
                type = t == 0x29 ? "time" : t == 0x2A ? "datetime2" : "datetimeoffset";
                if (len == 0) return null;
                int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                long tv = 0; for (int i = 0; i < tl; i++) tv |= (long)r.U8() << (8 * i);
                var time = TimeSpan.FromTicks(tv * (long)Math.Pow(10, 7 - scale));
                if (t == 0x29) return time;
                int days = r.U8() | (r.U8() << 8) | (r.U8() << 16);
                var dt = new DateTime(0).AddDays(days).Add(time);
                if (t == 0x2A) return dt;
                short off = (short)r.U16();
                return new DateTimeOffset(dt.AddMinutes(off).Ticks, TimeSpan.FromMinutes(off));
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
            {
                int max = r.U16(); bool text = t != 0xA5 && t != 0xAD, uni = t == 0xE7 || t == 0xEF;
                if (text) r.Bytes(5);
                type = (uni ? "nvarchar" : text ? "varchar" : "varbinary") + (max == 0xFFFF ? "(max)" : "(" + (uni ? max / 2 : max) + ")");
                byte[] data;
                if (max == 0xFFFF) data = ReadPlp(r);
                else { int len = r.U16(); data = len == 0xFFFF ? null : r.Bytes(len); }
                if (data == null) return null;
                return !text ? data : uni ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            }
            case 0x23: case 0x63: case 0x22:
            {
                r.I32(); if (t != 0x22) r.Bytes(5);
                type = t == 0x22 ? "image" : t == 0x23 ? "text" : "ntext";
                int len = r.I32();
                if (len == -1) return null;
                var data = r.Bytes(len);
                return t == 0x22 ? data : t == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
            }
            // Types missing from the switch, such as fixed-length integers and xml, are refused
            // here, though SQL Server accepts them as RPC parameters.
            default: throw new SqlError("The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Unsupported type 0x" + t.ToString("X2") + ".", 8009);
        }
    }
}
