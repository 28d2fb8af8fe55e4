/*
 * Drives the CMS admin web service and pages end to end through Browser sessions against one
 * BuiltInSite, which installs the sample database with the built-in admin. The site is an xUnit
 * class fixture, so it is built once and shared by every test in AdminTests. The constructor logs
 * in a fresh admin session for each test. Admin, Settings and Role wrap calls to
 * Admin/AdminServer.asmx. State left by one test, such as a renamed project, a table display name
 * or a new role, is seen by tests that run after it, and some tests drop or reset what they add.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

/// <summary>A site installed on the sample database with the built-in admin (admin / admin1).</summary>
public class BuiltInSite : Site
{
    /// <summary>
    /// If installing fails, the site is disposed before the exception goes on, because the fixture
    /// object is never created and nothing else would dispose it.
    /// </summary>
    public BuiltInSite() { try { Installer.Install(this); } catch { Dispose(); throw; } }
}

public class AdminTests : IClassFixture<BuiltInSite>
{
    readonly BuiltInSite site;
    readonly Browser admin;

    /// <summary>
    /// xUnit creates a new AdminTests for each test, so each test gets its own logged-in admin
    /// session on the shared site.
    /// </summary>
    public AdminTests(BuiltInSite site)
    {
        this.site = site;
        admin = new Browser(site);
        Assert.True(Installer.Login(admin, "admin", "admin1"));
    }

    /// <summary>
    /// Returns dynamic because a reply is either a plain value, such as a message string, or an
    /// object that is read by key, such as ["Handler"] or ["IsError"].
    /// </summary>
    dynamic Admin(string method, object args = null) { return admin.Call("Admin/AdminServer.asmx", method, args); }

    /// <summary>
    /// Sends the whole SaveSettings form with fixed values except for the four parameters, keeping
    /// the site's own connection string and SmtpPort. The reply text is compared with
    /// Installer.Text messages.
    /// </summary>
    object Settings(string ProjectName, string CommandTimeout, string TimeZoneOffset = "0", string CSSURL = "")
    {
        return Admin("SaveSettings", new
        {
            ProjectName, ConnectionString = site.ConnectionString(), CommandTimeout, UsageStats = false, ForwardOnExceptions = false, Language = "English",
            DateFormat = "MMM dd yyyy", TimeZoneOffset, Currency = "$", StartUpScript = "", SMTPServer = "127.0.0.1", SMTPUsername = "", SMTPPassword = "",
            SMTPPort = site.SmtpPort.ToString(), AdminEmail = "admin@example.com", ExcludeTables = "", ExcludeViews = "", ExcludeProcs = "", CSSURL,
        });
    }

    object Role(string method, string RoleName, bool productsVisible)
    {
        string[] tables = { "dbo.Categories", "dbo.Notes", "dbo.Products" };
        // There is one flag per entry of tables, in the same order. With productsVisible false
        // only dbo.Products gets "false", giving true, true, false. The Example Page execute flag
        // follows the same switch.
        string[] flags = tables.Select(t => t == "dbo.Products" && !productsVisible ? "false" : "true").ToArray();
        return Admin(method, new
        {
            RoleName, IsAdmin = false, TableNames = tables, View = flags, Edit = flags, Insert = flags, Delete = flags, Detail = flags, Search = flags,
            ViewNames = new[] { "dbo.ProductList" }, ViewView = new[] { "true" }, ViewDetail = new[] { "true" }, ViewSearch = new[] { "true" },
            ProcNames = new[] { "dbo.CountProducts" }, Execute = new[] { "true" }, PageNames = new[] { "Example Page" }, PGExecute = new[] { productsVisible ? "true" : "false" },
        })["Handler"];
    }

    [Fact]
    public void SettingsAreCheckedThenSaved()
    {
        // A non-numeric CommandTimeout is refused with the numerictimeout text, and the next line
        // checks that the new project name was not saved.
        Assert.Equal(Installer.Text("numerictimeout"), Settings("Renamed CMS", "abc"));
        Assert.DoesNotContain("Renamed CMS", admin.Page("default.aspx"));
        Assert.Equal(Installer.Text("settingssaved"), Settings("Renamed CMS", "30", CSSURL: "/css/override.css"));
        string main = admin.Page("default.aspx");
        Assert.Contains("Renamed CMS", main);
        // The CSSURL setting must come out in the main page as a stylesheet link.
        Assert.Contains("<link href=\"/css/override.css\" type=\"text/css\" rel=\"stylesheet\" />", main);
        Assert.Contains("Renamed CMS", admin.Page("Admin/admin.aspx"));
    }

    [Fact]
    public void TableSettingsAndColumnsChangeTheConfigurationScript()
    {
        Assert.Equal(Installer.Text("settingssaved"), Admin("SaveTableSettings", new { TableName = "dbo.Categories", TableColor = "#336699", DisplayName = "Kinds", InMenu = true, PageSize = "5", PrimaryKey = "CategoryID" }));
        Admin("ColumnsUpdate", new
        {
            TableName = "dbo.Categories", ColumnNames = new[] { "Description" }, DisplayAs = new[] { "Notes" }, IncludeDisplay = new[] { false }, IncludeDetail = new[] { true },
            Validate = new[] { false }, DisplayMethod = new[] { "shorten(val,20)" }, EditMethod = new[] { "TextArea(obj,ind,val,'',objecttype)" }, SearchMethod = new[] { "TextBox(obj,ind,val,'',objecttype)" }, NewOrder = new[] { "" },
        });
        string script = admin.Page("GetSettings.aspx");
        // The expected TableConfig prefix carries the new display name Kinds and the page size 5
        // saved above.
        Assert.Contains("c=new TableConfig(\"dbo.Categories\",\"Kinds\",\"\",\"\",1,5,", script);
        Assert.Contains("shorten(val,20)", script);
        Assert.Contains("\"Notes\"", script);
    }

    [Fact]
    public void LinkedTablesMustMatchInType()
    {
        // The first link pairs ProductName with the numeric CategoryID and is refused as a type
        // mismatch. The second link pairs CategoryID with CategoryID and is accepted.
        Assert.Equal(Installer.Text("datatypemismatch"), Admin("SaveLinkedTable", new { LinkedTableIndex = -1, SourceTable = "dbo.Products", SourceColumn = "ProductName", TargetTable = "dbo.Categories", TargetColumn = "CategoryID", DisplayColumn = "CategoryName" }));
        Assert.Equal("OK", Admin("SaveLinkedTable", new { LinkedTableIndex = 0, SourceTable = "dbo.Products", SourceColumn = "CategoryID", TargetTable = "dbo.Categories", TargetColumn = "CategoryID", DisplayColumn = "Description" }));
        var page = admin.Call("CMSServer.asmx", "GetTable", new { TableName = "dbo.Products", Filter = "MT.[ProductID] = 3", Sort = "", PageNumber = 1, PageSize = 10 });
        object[] columns = ((System.Collections.IEnumerable)page["Response"]).Cast<object>().ToArray();
        // With the link saved, product 3's row carries the category's Description under the name
        // A_Description.
        Assert.Contains(columns, c => Browser.Strings(c).SequenceEqual(new[] { "A_Description", "Sweet and savory sauces, relishes, spreads, and seasonings" }));
    }

    [Fact]
    public void SqlToolAndRescan()
    {
        Assert.Contains("Chai", (string)Admin("ExecuteQuery", new { Query = "SELECT TOP 3 ProductID, ProductName FROM dbo.Products ORDER BY ProductID" }));
        Assert.Contains("nosuch", (string)Admin("ExecuteQuery", new { Query = "SELECT * FROM nosuch" }));
        Assert.StartsWith("ALTER PROCEDURE [dbo].[ProductsByCategory]", (string)Admin("GetAlterText", new { ObjectName = "proc|dbo.ProductsByCategory" }));
        Admin("ExecuteQuery", new { Query = "CREATE PROCEDURE dbo.Scratch AS BEGIN CREATE TABLE #t (i int); SELECT 1 AS One; END" });
        // GetAlterText turns CREATE into ALTER and keeps the rest of the body word for word, the
        // temporary table included.
        Assert.Equal("ALTER PROCEDURE dbo.Scratch AS BEGIN CREATE TABLE #t (i int); SELECT 1 AS One; END", (string)Admin("GetAlterText", new { ObjectName = "proc|dbo.Scratch" }));
        Admin("ExecuteQuery", new { Query = "DROP PROCEDURE dbo.Scratch" });

        // The new table has a foreign key to Categories and eight plain int columns. The rescan
        // must therefore show the related A_CategoryName column and keep the column order through
        // C7 and C8.
        Admin("ExecuteQuery", new { Query = "CREATE TABLE dbo.Extra (ExtraID int IDENTITY(1,1) PRIMARY KEY, Label nvarchar(50) NULL, CategoryID int NULL REFERENCES dbo.Categories(CategoryID), C1 int NULL, C2 int NULL, C3 int NULL, C4 int NULL, C5 int NULL, C6 int NULL, C7 int NULL, C8 int NULL)" });
        Assert.Contains("dbo.Extra", string.Join(" ", Browser.Strings(Admin("Rescan"))));
        string script = admin.Page("GetSettings.aspx");
        int extra = script.IndexOf("c=new TableConfig(\"dbo.Extra\"");
        Assert.True(extra >= 0);
        Assert.Contains("\"A_CategoryName\"", script.Substring(extra, script.IndexOf("o.put(\"dbo.Extra\"", extra) - extra));
        Assert.True(script.IndexOf("\"C7\"", extra) < script.IndexOf("\"C8\"", extra));
        // Columns are counted from 0 in table order: ExtraID is 0, Label 1, CategoryID 2 and C1 3,
        // so C8 is at index 10.
        Assert.Contains("id=\"txtColumnName_10\" value=\"C8\"", (string)Admin("GetConfigSection", new { ObjectType = "table", ObjectName = "dbo.Extra", SectionName = "Columns" }));
        // A link from C1 is added and then deleted. A second link from C2 must still save and
        // again give the A_CategoryName column.
        Admin("SaveLinkedTable", new { LinkedTableIndex = -1, SourceTable = "dbo.Extra", SourceColumn = "C1", TargetTable = "dbo.Categories", TargetColumn = "CategoryID", DisplayColumn = "CategoryName" });
        Admin("DeleteLinkedTable", new { ObjType = "table", Index = 0, ObjectName = "dbo.Extra" });
        Assert.Equal("OK", Admin("SaveLinkedTable", new { LinkedTableIndex = -1, SourceTable = "dbo.Extra", SourceColumn = "C2", TargetTable = "dbo.Categories", TargetColumn = "CategoryID", DisplayColumn = "CategoryName" }));
        script = admin.Page("GetSettings.aspx");
        extra = script.IndexOf("c=new TableConfig(\"dbo.Extra\"");
        Assert.Contains("\"A_CategoryName\"", script.Substring(extra, script.IndexOf("o.put(\"dbo.Extra\"", extra) - extra));
        // Dropping the table and rescanning must remove its TableConfig from the script, which
        // leaves the shared site as it was.
        Admin("ExecuteQuery", new { Query = "DROP TABLE dbo.Extra" });
        Admin("Rescan");
        Assert.DoesNotContain("c=new TableConfig(\"dbo.Extra\"", admin.Page("GetSettings.aspx"));
    }

    [Fact]
    public void ScriptsAreSavedAndDeleted()
    {
        // A saved display script is included in the GetSettings script, and deleting it by type
        // and name takes it out again.
        Admin("SaveScript", new { ObjectType = "Display", MethodName = "Shout", AppliesToTypes = "nvarchar", DefaultForTypes = "", EvalExpression = "shout(val)", Script = "function shout(val){return String(val).toUpperCase();}", Notes = "" });
        Assert.Contains("function shout", admin.Page("GetSettings.aspx"));
        Admin("DeleteScript", new { ObjectType = "Display", MethodName = "Shout" });
        Assert.DoesNotContain("function shout", admin.Page("GetSettings.aspx"));
    }

    [Fact]
    public void UsersAndRolesDecideWhoGetsIn()
    {
        // Clerks may use Categories and Notes, but not Products or the Example Page custom page.
        Assert.Equal("RoleAdded", Role("AddRole", "Clerks", productsVisible: false));
        Assert.Equal("UserAdded", Admin("AddUser", new { Username = "clerk", Password = "pw1", Roles = new[] { "Clerks" } })["Handler"]);
        var clerk = new Browser(site);
        Assert.True(Installer.Login(clerk, "clerk", "pw1"));
        Assert.True(clerk.Call("CMSServer.asmx", "GetTable", new { TableName = "dbo.Products", Filter = "", Sort = "", PageNumber = 1, PageSize = 10 })["IsError"]);
        Assert.Equal("RenderTable", clerk.Call("CMSServer.asmx", "GetTable", new { TableName = "dbo.Notes", Filter = "", Sort = "", PageNumber = 1, PageSize = 10 })["Handler"]);
        Assert.True(clerk.Call("CMSServer.asmx", "GetLookupList", new { TableName = "dbo.Products", KeyField = "ProductID", DisplayField = "ProductName", PageNumber = 1, PageSize = 10, WHERE = "" })["IsError"]);
        Assert.Equal("RenderLookupList", clerk.Call("CMSServer.asmx", "GetLookupList", new { TableName = "dbo.Categories", KeyField = "CategoryID", DisplayField = "CategoryName", PageNumber = 1, PageSize = 10, WHERE = "" })["Handler"]);
        Assert.Equal(Installer.Text("accessdenied"), clerk.Page("CustomPages/Example%20Page.aspx"));
        // The path is sent with %65 for the e of CustomPages, over a bare HTTP/1.0 request with
        // the clerk's cookie. The server therefore sees the escaped form and must still deny the
        // page.
        using (var raw = new System.Net.Sockets.TcpClient("127.0.0.1", new Uri(site.Url).Port)) // HttpClient would unescape the %65
        {
            byte[] get = System.Text.Encoding.ASCII.GetBytes("GET /CustomPag%65s/Example%20Page.aspx HTTP/1.0\r\nCookie: " + clerk.Cookies.GetCookieHeader(new Uri(site.Url)) + "\r\n\r\n");
            raw.GetStream().Write(get, 0, get.Length);
            Assert.Contains(Installer.Text("accessdenied"), new System.IO.StreamReader(raw.GetStream()).ReadToEnd());
        }
        Assert.Contains("Example page", admin.Page("CustomPages/Example%20Page.aspx"));
        // A query string on the page address must not stop the admin from reaching it.
        Assert.Contains("Example page", admin.Page("CustomPages/Example%20Page.aspx?v=1.0"));
        string picture = "BinaryServer.aspx?tbl=dbo.Products&pk=1&col=Picture&type=file&mimetype=application/octet-stream&filename=p.bin";
        // While Products are hidden the clerk gets an empty body for product 1's picture. After
        // UpdateRole the clerk gets 8 bytes.
        Assert.Empty(clerk.Get(picture).Content.ReadAsByteArrayAsync().Result);
        var sent = clerk.Get("Admin/admin.aspx");
        // A non-admin user who asks for the admin page is redirected to Login.aspx.
        Assert.Equal(HttpStatusCode.Found, sent.StatusCode);
        Assert.Contains("Login.aspx", sent.Headers.Location.ToString());

        Assert.Equal("RoleUpdated", Role("UpdateRole", "Clerks", productsVisible: true));
        Assert.Equal("RenderTable", clerk.Call("CMSServer.asmx", "GetTable", new { TableName = "dbo.Products", Filter = "", Sort = "", PageNumber = 1, PageSize = 10 })["Handler"]);
        Assert.Equal(8, clerk.Get(picture).Content.ReadAsByteArrayAsync().Result.Length);
        // The & in this user name checks that the name is HTML-escaped as &amp; in the title
        // attribute and in the header text of the main page.
        Assert.Equal("UserAdded", Admin("AddUser", new { Username = "Tom & Jerry", Password = "pw2", Roles = new[] { "Clerks" } })["Handler"]);
        var tom = new Browser(site);
        Assert.True(Installer.Login(tom, "Tom & Jerry", "pw2"));
        string main = tom.Page("default.aspx");
        Assert.Contains("title=\"Tom &amp; Jerry\">", main);
        Assert.Contains(" / Tom &amp; Jerry</span>", main);
        Admin("DeleteUser", new { Username = "Tom & Jerry" });

        Assert.Equal("UserDeleted", Admin("DeleteUser", new { Username = "clerk" })["Handler"]);
        // Once the user is deleted, the old password no longer logs in.
        Assert.False(Installer.Login(new Browser(site), "clerk", "pw1"));
    }

    [Fact]
    public void TranslationsAreSavedAndSetsChecked()
    {
        // The culture code deu is refused and de-DE is accepted.
        Assert.NotEqual("TranslationSetAdded", Admin("AddTranslationSet", new { Language = "Deutsch", CultureCode = "deu" })["Handler"]);
        Assert.Equal("TranslationSetAdded", Admin("AddTranslationSet", new { Language = "Deutsch", CultureCode = "de-DE" })["Handler"]);
        Admin("SaveTranslations", new { Language = "Deutsch", TokenValues = new[] { "JS_settings|Einstellungen", "settingssaved|Gespeichert." } });
        // Loading the admin page with ?lang= switches the language, so the translated script and
        // the SaveSettings reply below use the German texts. The last line switches back to
        // English for other tests on the shared site.
        admin.Page("Admin/admin.aspx?lang=Deutsch");
        Assert.Contains("JS_settings:\"Einstellungen\"", admin.Page("GetSettings.aspx?translations"));
        Assert.Equal("Gespeichert.", Settings("Sample CMS", "30"));
        admin.Page("Admin/admin.aspx?lang=English");
    }

    [Fact]
    public void ActivityIsReportedAndMailed()
    {
        // Every kind of activity is reported, so the record edit below appears in the export as
        // the edit label, a comma and the table name.
        Admin("SetReporting", new { Active = true, Logins = true, View = true, Edit = true, Insert = true, Delete = true, Export = true, Execute = true });
        admin.Call("CMSServer.asmx", "UpdateRecord", new { TableName = "dbo.Roles", WHERE = "3", Columns = new[] { "RoleName" }, Values = new[] { "Viewer" } });
        Assert.Contains(Installer.Text("reporting_edit") + ",dbo.Roles", admin.Page("Admin/reporting.aspx?export=1"));
        // the report is exported while another session's views are logged
        var other = new Browser(site);
        Assert.True(Installer.Login(other, "admin", "admin1"));
        // 150 GetTable calls from a second session run in the background while the admin fetches
        // the export again and again. Every export must answer 200, and the background task must
        // end without an exception.
        var views = System.Threading.Tasks.Task.Run(() => { for (int i = 0; i < 150; i++) other.Call("CMSServer.asmx", "GetTable", new { TableName = "dbo.Categories", Filter = "", Sort = "", PageNumber = 1, PageSize = 1 }); });
        while (!views.IsCompleted) Assert.Equal(HttpStatusCode.OK, admin.Get("Admin/reporting.aspx?export=1").StatusCode);
        Assert.Null(views.Exception);

        // A role named Admin with admin rights is refused, and the test then expects a mail
        // holding a CMS Error Report.
        Assert.True(Admin("AddRole", new { RoleName = "Admin", IsAdmin = true, TableNames = new string[0], View = new string[0], Edit = new string[0], Insert = new string[0], Delete = new string[0],
            Detail = new string[0], Search = new string[0], ViewNames = new string[0], ViewView = new string[0], ViewDetail = new string[0], ViewSearch = new string[0],
            ProcNames = new string[0], Execute = new string[0], PageNames = new string[0], PGExecute = new string[0] })["IsError"]);
        Assert.Contains(site.Mails(), m => m.Contains("CMS Error Report"));

        // Local time set to 23:59:45: the day's report goes out once in the day's last seconds, from 23:59:55;
        // a missed one is tried once more.
        string subject = Installer.Text("reporting_emailsubject").Replace("[CMSNAME]", "Sample CMS");
        for (int attempt = 0; attempt < 2 && !site.Mails().Any(m => m.Contains(subject)); attempt++)
        {
            DateTime utc = DateTime.UtcNow;
            // The offset is the hours from now to 23:59:45 of today's UTC date, so UTC plus the
            // offset reads 23:59:45. For example, at 10:00:00 UTC the offset is 13.9958 hours.
            double offset = (new DateTime(utc.Year, utc.Month, utc.Day, 23, 59, 45) - utc).TotalHours;
            Settings("Sample CMS", "30", offset.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Waits up to 30 × 0.5 s, which is 15 s, enough to pass 23:59:55 local time and the
            // end of the day.
            for (int i = 0; i < 30 && !site.Mails().Any(m => m.Contains(subject)); i++) Thread.Sleep(500);
        }
        Assert.Contains(site.Mails(), m => m.Contains(subject));
        // Puts the time zone offset back to 0.
        Settings("Sample CMS", "30");
    }
}
