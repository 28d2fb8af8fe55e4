using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;

/// <summary>
/// The SQL Server stand-in on a free port with the sample database, and the CMS's settings pointed at
/// it, for tests that go through the CMS's own classes. The web directory is a fresh copy of src/.
/// </summary>
public class Database : IDisposable
{
    public readonly int Port;
    public readonly string Dir;
    readonly Process process;

    public Database()
    {
        string tmp = Path.Combine(Path.GetTempPath(), "sqlcms-db-" + Guid.NewGuid().ToString("N"));
        Dir = Path.Combine(tmp, "site");
        foreach (string sub in new[] { "XML", "StoredProcs", "JS" })
        {
            Directory.CreateDirectory(Path.Combine(Dir, sub));
            // .config files are left out, so the copy starts without the configuration files that
            // an install writes.
            foreach (string f in Directory.GetFiles(Path.Combine(Site.Root, "src", sub)).Where(f => !f.EndsWith(".config")))
                File.Copy(f, Path.Combine(Dir, sub, Path.GetFileName(f)));
        }
        Port = Site.FreePort();
        string dll = Directory.GetFiles(Path.Combine(Site.Root, "stubs", "SqlServer", "bin"), "SqlServer.dll", SearchOption.AllDirectories).First();
        process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" --port " + Port + " --data \"" + Path.Combine(tmp, "data") +
            "\" --user sa --password Sample#2026 sample=\"" + Path.Combine(Site.Root, "stubs", "SqlServer", "sample.sql") + "\"")
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        string line;
        // Reads standard output until a line contains listening. A null line means the process
        // ended first, and its standard error then goes into the exception.
        while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening")) { }
        if (line == null) throw new Exception("the SQL Server stand-in did not start: " + process.StandardError.ReadToEnd());

        ApplicationObject.WebDirectory = Dir;
        CMSConfiguration.GlobalCache = HttpRuntime.Cache;
        ApplicationObject.ApplicationReference = (HttpApplicationState)Activator.CreateInstance(typeof(HttpApplicationState), true);
        var doc = new XmlDocument();
        doc.Load(Path.Combine(Dir, "XML", "DefaultSiteConfig.xml"));
        Settings.DocSettings = doc;
        // Each instance gets its own random encryption key.
        Settings.EncryptionKey = Guid.NewGuid().ToString();
        Settings.SQLConnectionString = ConnectionString();
        Settings.DatabaseName = "sample";
        Discovery.ForeignKeys = null;
    }

    public string ConnectionString(string Database = "sample", string Password = "Sample#2026")
    {
        return "Data Source=127.0.0.1," + Port + ";Initial Catalog=" + Database + ";User Id=sa;Password=" + Password + ";Connection Timeout=10";
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
        // Deletes the parent of Dir, which removes both the site copy and the database data.
        Directory.Delete(Path.GetDirectoryName(Dir), true);
    }
}
