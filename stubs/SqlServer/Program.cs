// A stand-in for SQL Server (a plain replacement so the CMS can run here), not Microsoft's product.
// Start: SqlServer [--port N] [--data DIR] [--user NAME] [--password PW] [NAME=SCRIPT.sql ...]
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

class Server
{
    public const string VersionText = "Microsoft SQL Server 2012 (stand-in over SQLite) - 11.0.3128.0";
    public string Dir, User = "sa", Password = "";

    public string Find(string name)
    {
        if (string.IsNullOrEmpty(name)) name = "master";
        return Directory.GetFiles(Dir, "*.db").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    public SqliteConnection Open(string path)
    {
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false, DefaultTimeout = 30 }.ToString());
        c.Open();
        Catalog.Setup(c, Path.GetFileNameWithoutExtension(path));
        return c;
    }

    public void RefreshDatabases(SqliteConnection c)
    {
        using var cmd = c.CreateCommand();
        var names = Directory.GetFiles(Dir, "*.db").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
        cmd.CommandText = "DELETE FROM \"sys_DATABASES\";" + string.Concat(names.Select((n, i) => "INSERT INTO \"sys_DATABASES\" VALUES (" + Lex.Quote(n) + ", " + (i + 1) + ");"));
        cmd.ExecuteNonQuery();
    }

    public static IEnumerable<string> SplitGo(string sql) =>
        Regex.Split(sql, @"^[ \t]*GO[ \t]*;?[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Where(p => p.Trim() != "");

    static int Main(string[] args)
    {
        var s = new Server { Dir = "data" };
        int port = 1433;
        var scripts = new List<(string, string)>();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[++i]); break;
                case "--data": s.Dir = args[++i]; break;
                case "--user": s.User = args[++i]; break;
                case "--password": s.Password = args[++i]; break;
                default:
                    int eq = args[i].IndexOf('=');
                    if (eq <= 0) { Console.Error.WriteLine("usage: SqlServer [--port N] [--data DIR] [--user NAME] [--password PW] [NAME=SCRIPT.sql ...]"); return 2; }
                    scripts.Add((args[i].Substring(0, eq), args[i].Substring(eq + 1)));
                    break;
            }
        }
        Directory.CreateDirectory(s.Dir);
        SQLitePCL.Batteries_V2.Init();
        if (s.Find("master") == null) s.Open(Path.Combine(s.Dir, "master.db")).Dispose();
        foreach (var (name, file) in scripts)
        {
            var path = Path.Combine(s.Dir, name + ".db");
            SqliteConnection.ClearAllPools();
            foreach (var f in new[] { path, path + "-wal", path + "-shm" }) File.Delete(f);
            s.Open(path).Dispose();
            var session = new Session { S = s };
            session.Use(name);
            session.Batch(File.ReadAllText(file));
            session.Con.Dispose();
            if (session.LastError != null) { Console.Error.WriteLine(file + ": " + session.LastError); return 1; }
        }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        var stop = new ManualResetEventSlim();
        using var term = System.Runtime.InteropServices.PosixSignalRegistration.Create(System.Runtime.InteropServices.PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => s.Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
        }) { IsBackground = true }.Start();
        Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        stop.Wait();
        listener.Stop();
        Console.WriteLine("stopped");
        return 0;
    }

    void Serve(TcpClient client)
    {
        using var _ = client;
        var ns = client.GetStream();
        var session = new Session { S = this };
        int packet = 4096;
        try
        {
            while (true)
            {
                int type = Tds.ReadMessage(ns, out var data, out bool reset);
                if (type < 0) break;
                // A reset request only moves the session back to its login database; SQL Server's
                // connection reset also clears SET options, temporary tables and open
                // transactions.
                if (reset && session.InitialDb != null && !session.Db.Equals(session.InitialDb, StringComparison.OrdinalIgnoreCase)) { session.W = null; session.Use(session.InitialDb); }
                byte[] reply;
                switch (type)
                {
                    case 0x12: reply = Tds.PreloginReply(); break;
                    case 0x10: reply = Login(session, data, ref packet); if (reply == null) return; break;
                    case 0x01: { var r = new Reader(data); int skip = r.I32(); reply = session.Batch(Encoding.Unicode.GetString(data, skip, data.Length - skip)); break; }
                    case 0x03:
                    {
                        var ps = new List<Param>();
                        string name;
                        try { name = Tds.ParseRpc(data, ps); }
                        catch (SqlError e) { var w = new Writer(); Tds.Message(w, e.Number, e.Message, 16); Tds.Done(w, 0xFE, Tds.Error, 0); reply = w.M.ToArray(); break; }
                        reply = session.Rpc(name, ps);
                        break;
                    }
                    // An attention gets a done token with the Attn flag at once. Each request is
                    // served to completion before the next one is read, so nothing is cancelled,
                    // unlike SQL Server, which stops the running request.
                    case 0x06: { var w = new Writer(); Tds.Done(w, 0xFD, Tds.Attn, 0); reply = w.M.ToArray(); break; }
                    case 0x0E: { var w = new Writer(); Tds.Done(w, 0xFD, 0, 0); reply = w.M.ToArray(); break; }
                    default: return;
                }
                Tds.Send(ns, 0x04, reply, packet);
            }
        }
        catch (IOException) { }
        finally { session.Con?.Dispose(); }
    }

    byte[] Login(Session session, byte[] data, ref int packet)
    {
        var l = Tds.ParseLogin(data);
        var w = new Writer();
        session.W = w;
        // Only the single user and password given at start are accepted, sa with an empty password
        // by default, while SQL Server keeps many logins.
        if (l.User != User || l.Password != Password)
        {
            Tds.Message(w, 18456, "Login failed for user '" + l.User + "'.", 16);
            Tds.Done(w, 0xFD, Tds.Error, 0);
            return w.M.ToArray();
        }
        string db = string.IsNullOrEmpty(l.Database) ? "master" : l.Database;
        try { session.Use(db); }
        catch (SqlError)
        {
            Tds.Message(w, 4060, "Cannot open database \"" + db + "\" requested by the login. The login failed.", 16);
            Tds.Message(w, 18456, "Login failed for user '" + l.User + "'.", 16);
            Tds.Done(w, 0xFD, Tds.Error, 0);
            return w.M.ToArray();
        }
        session.InitialDb = session.Db;
        packet = Math.Clamp(l.PacketSize, 512, 32767);
        Tds.LoginAck(w);
        Tds.EnvCollation(w);
        Tds.EnvChange(w, 4, packet.ToString(), "4096");
        Tds.Done(w, 0xFD, 0, 0);
        return w.M.ToArray();
    }
}
