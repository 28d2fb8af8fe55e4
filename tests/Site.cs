/*
 * Runs a private copy of the web site for tests and talks to it over HTTP. Site copies src into a
 * new temporary folder and picks free loopback ports. It then starts start.sh in a new session,
 * passing the ports and folders as environment variables, and blocks until the script prints the
 * site's URL. Dispose signals the whole process group and deletes the folder. Browser keeps
 * cookies across requests, never follows redirects, and posts JSON to script services, returning
 * their "d" member. Installer replays the install wizard's two settings calls and the publish
 * page, reads English translation text, and logs a Browser in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

/// <summary>
/// Starts the site as start.sh does, from a fresh copy of src/ in a temporary folder, on free ports.
/// </summary>
public class Site : IDisposable
{
    /// <summary>
    /// Computed once per process by walking up from the test binaries' folder to the first
    /// directory that holds start.sh.
    /// </summary>
    public static readonly string Root = FindRoot();
    public readonly string Dir, RunDir, Url;
    public readonly int SqlPort, SmtpPort;
    readonly Process process;

    public Site()
    {
        // The GUID keeps each site's files apart. Dir and RunDir are siblings under one folder,
        // which Dispose relies on when it deletes Dir's parent.
        string tmp = Path.Combine(Path.GetTempPath(), "sqlcms-" + Guid.NewGuid().ToString("N"));
        Dir = Path.Combine(tmp, "site");
        RunDir = Path.Combine(tmp, "run");
        Copy(Path.Combine(Root, "src"), Dir);
        Directory.CreateDirectory(RunDir);
        // Restricts the run folder to the current user before the site starts.
        Process.Start("chmod", "700 " + RunDir).WaitForExit();
        // Each FreePort call asks the system for a new port. Four are taken: web, SQL, SMTP and
        // the one passed as FCGI_PORT.
        int port = FreePort();
        SqlPort = FreePort();
        SmtpPort = FreePort();
        Url = "http://127.0.0.1:" + port + "/";
        // setsid puts the script and everything it launches into their own process group, so
        // Dispose can signal the group as a whole.
        var info = new ProcessStartInfo("setsid", "bash " + Path.Combine(Root, "start.sh"))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.EnvironmentVariables["PORT"] = port.ToString();
        info.EnvironmentVariables["SQL_PORT"] = SqlPort.ToString();
        info.EnvironmentVariables["SMTP_PORT"] = SmtpPort.ToString();
        info.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
        info.EnvironmentVariables["SITE_DIR"] = Dir;
        info.EnvironmentVariables["RUN_DIR"] = RunDir;
        info.EnvironmentVariables["NO_BUILD"] = "1";
        process = Process.Start(info);
        string line;
        // Output is read line by line until a line contains the URL. If the stream ends first, the
        // script has exited, and its error output goes into the exception.
        while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains(Url)) { }
        if (line == null) throw new Exception("the site did not start: " + process.StandardError.ReadToEnd());
        // The rest of both streams is drained in the background so the child process does not
        // block on a full pipe.
        process.StandardError.ReadToEndAsync();
        process.StandardOutput.ReadToEndAsync();
    }

    public string ConnectionString(string Database = "sample")
    {
        // The connection goes over TCP to the site's SQL port, using the sample database unless
        // another one is named.
        return "Data Source=127.0.0.1," + SqlPort + ";Initial Catalog=" + Database + ";User Id=sa;Password=Sample#2026;Connection Timeout=10";
    }

    /// <summary>The mails the mail server has kept, as text.</summary>
    public string[] Mails()
    {
        string dir = Path.Combine(RunDir, "mail", "new");
        // When the mail folder does not exist yet, no mails have been kept and an empty array is
        // returned.
        return Directory.Exists(dir) ? Directory.GetFiles(dir).Select(File.ReadAllText).ToArray() : new string[0];
    }

    public void Dispose()
    {
        // A negative ID makes kill signal the whole process group. The method then waits up to 20
        // seconds for the script to exit before deleting the temporary folder.
        Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit();
        process.WaitForExit(20000);
        Directory.Delete(Path.GetDirectoryName(Dir), true);
    }

    internal static int FreePort()
    {
        // Binding to port 0 lets the system choose an unused port, which is read back and
        // released.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string f in Directory.GetFiles(from))
        {
            string name = Path.GetFileName(f);
            // Skips .config files in any folder named XML, and SetupLog.txt files in every folder,
            // so the copy starts without them. && binds tighter than ||, so the SetupLog.txt test
            // applies everywhere.
            if (name.EndsWith(".config") && Path.GetFileName(from) == "XML" || name == "SetupLog.txt") continue;
            File.Copy(f, Path.Combine(to, name));
        }
        foreach (string d in Directory.GetDirectories(from))
            if (Path.GetFileName(d) != "obj") Copy(d, Path.Combine(to, Path.GetFileName(d)));
    }

    static string FindRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "start.sh"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
        return dir;
    }
}

/// <summary>
/// A browser's side of the site: cookies kept, pages fetched, web services called with JSON.
/// </summary>
public class Browser
{
    public readonly CookieContainer Cookies = new CookieContainer();
    readonly HttpClient client;
    readonly string url;
    /// <summary>
    /// The maximum length is raised so that large answers, such as long binary or table results,
    /// deserialize.
    /// </summary>
    public static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

    public Browser(Site site)
    {
        url = site.Url;
        // Redirects are not followed, so tests see the redirect response itself. All requests
        // share the cookie container.
        client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromMinutes(5) };
    }

    public HttpResponseMessage Get(string path)
    {
        return client.GetAsync(url + path).Result;
    }

    public string Page(string path)
    {
        return Get(path).Content.ReadAsStringAsync().Result;
    }

    public static string[] Strings(object list)
    {
        // Turns any enumerable into strings, keeping null elements as null.
        return ((System.Collections.IEnumerable)list).Cast<object>().Select(o => o == null ? null : o.ToString()).ToArray();
    }

    public string Post(string path, HttpContent content)
    {
        return client.PostAsync(url + path, content).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>Calls a [ScriptService] web method and returns what it answers ("d").</summary>
    public dynamic Call(string service, string method, object args = null)
    {
        // Null arguments are sent as an empty JSON object.
        var content = new StringContent(Json.Serialize(args ?? new object()), Encoding.UTF8, "application/json");
        var response = client.PostAsync(url + service + "/" + method, content).Result;
        string text = response.Content.ReadAsStringAsync().Result;
        // A non-success status throws with the method name, the status and the response body.
        if (!response.IsSuccessStatusCode) throw new Exception(method + ": " + response.StatusCode + " " + text);
        // ASP.NET script services wrap their result in a "d" member, which is unwrapped here.
        return Json.Deserialize<Dictionary<string, object>>(text)["d"];
    }
}

/// <summary>
/// The install wizard's calls, as install.aspx makes them.
/// </summary>
public static class Installer
{
    public static string[] SaveSettings1(Browser browser, Site site, string ProjectName = "Sample CMS", string ExcludeTables = "",
        string AuthenticationMode = "SQL", string SQLUsername = "sa", string SQLPassword = "Sample#2026")
    {
        // Sends the first wizard page with the site's SQL and SMTP ports filled in, and returns
        // the answer as strings whose first element is OK on success.
        return Browser.Strings(browser.Call("SQLCMS.asmx", "SaveSettings1", new
        {
            ProjectName, Language = "English", DateFormat = "MMM dd yyyy", TimeZoneOffset = "0", Currency = "$", StoredProcPrefix = "CMS_",
            SMTPServer = "127.0.0.1", SMTPPort = site.SmtpPort.ToString(), SMTPUsername = "", SMTPPassword = "", EmailAddress = "admin@example.com",
            ConnectMode = 0, ServerType = "MSSQL", SQLServer = "127.0.0.1," + site.SqlPort, AuthenticationMode, SQLUsername,
            SQLPassword, SQLDatabaseName = "sample", SQLConnectionString = "", ExcludeTables, ExcludeViews = "", ExcludeProcs = "",
        }));
    }

    /// <summary>Installs on the sample database, with a built-in admin or with the sample's users and roles, and publishes.</summary>
    public static string Install(Site site, bool DatabaseUsers = false)
    {
        var browser = new Browser(site);
        // Install.aspx is loaded first, so any cookies it sets are sent with the calls that
        // follow.
        browser.Page("install.aspx");
        string[] saved = SaveSettings1(browser, site);
        if ((string)saved[0] != "OK") throw new System.Exception(string.Join("; ", saved));
        // DatabaseUsers chooses user mode 1, which reads users, roles and the role map from the
        // sample tables, or user mode 0, which uses a single built-in login with every table and
        // column field set to -1.
        saved = Browser.Strings(DatabaseUsers
            ? browser.Call("SQLCMS.asmx", "SaveSettings2", new { UserMode = 1, UsernameLogin = "", PasswordLogin = "", UserTable = "dbo.Users", UserIDColumn = "UserID",
                UsernameColumn = "UserName", PasswordColumn = "Password", RoleTable = "dbo.Roles", RoleIDColumn = "RoleID", RoleNameColumn = "RoleName",
                SecurityMode = 1, UsergroupIDColumn = "-1", RoleMapTable = "dbo.UserRoles", RoleMapUserIDColumn = "UserID", RoleMapRoleIDColumn = "RoleID" })
            : browser.Call("SQLCMS.asmx", "SaveSettings2", new { UserMode = 0, UsernameLogin = "admin", PasswordLogin = "admin1", UserTable = "-1", UserIDColumn = "-1",
                UsernameColumn = "-1", PasswordColumn = "-1", RoleTable = "-1", RoleIDColumn = "-1", RoleNameColumn = "-1",
                SecurityMode = 0, UsergroupIDColumn = "-1", RoleMapTable = "-1", RoleMapUserIDColumn = "-1", RoleMapRoleIDColumn = "-1" }));
        if ((string)saved[0] != "OK") throw new System.Exception(string.Join("; ", saved));
        // Publishing is the last step, and its page text is returned to the caller.
        return browser.Page("publish.aspx");
    }

    /// <summary>The English text of a translation token.</summary>
    public static string Text(string token)
    {
        var doc = new System.Xml.XmlDocument();
        doc.Load(System.IO.Path.Combine(Site.Root, "src", "XML", "Translations.xml"));
        // Finds the Translation element with the given token inside the English TranslationSet of
        // the source translations file.
        return doc.SelectSingleNode("//TranslationSet[@Name='English']/Translation[@Token='" + token + "']").InnerText;
    }

    /// <summary>Logs in through the login service; true when the user is let in.</summary>
    public static bool Login(Browser browser, string Username, string Password)
    {
        // The login page is loaded first, so any cookies it sets are sent with the check.
        browser.Page("Login.aspx");
        var answer = browser.Call("LoginServer.asmx", "CheckLogin", new { Username, Password, Language = "English" });
        // Only a Response that is the boolean true counts as logged in, and any other value counts
        // as refused.
        return answer["Response"] is bool && (bool)answer["Response"];
    }
}
