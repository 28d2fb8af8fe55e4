/*
 * Checks the CMS installer end to end. Each test builds and disposes its own Site, so no state is
 * shared between the tests. One test checks the redirect to the installer and the validation of
 * its first page. Another runs a full install with the built-in admin, covering login lockout and
 * the password mail, and the last installs with database users and then calls Reinstall.
 */
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

public class InstallTests
{
    [Fact]
    public void FreshSiteSendsLoginToInstallerThatListsLanguages()
    {
        using (var site = new Site())
        {
            var browser = new Browser(site);
            var login = browser.Get("Login.aspx");
            Assert.Equal(HttpStatusCode.Found, login.StatusCode);
            Assert.EndsWith("/install.aspx", login.Headers.Location.ToString());
            Assert.Contains("<option value=\"English\"", browser.Page("install.aspx"));

            // An empty project name and the unbalanced pattern ([bad for excluded tables each give
            // their own error text.
            string[] errors = Installer.SaveSettings1(browser, site, ProjectName: "", ExcludeTables: "([bad");
            Assert.Contains(Installer.Text("enternamecms"), errors);
            Assert.Contains(Installer.Text("regextables"), errors);
            // Windows authentication needs no SQL user name or password, so leaving them empty
            // must not give completeallfields.
            errors = Installer.SaveSettings1(browser, site, AuthenticationMode: "Windows", SQLUsername: "", SQLPassword: "");
            Assert.DoesNotContain(Installer.Text("completeallfields"), errors);
        }
    }

    static string[] Procedures(Site site)
    {
        var names = new System.Data.DataTable();
        // Reads the stored routines straight from INFORMATION_SCHEMA.ROUTINES on the site's
        // database, bypassing the CMS.
        new System.Data.SqlClient.SqlDataAdapter("SELECT ROUTINE_NAME FROM INFORMATION_SCHEMA.ROUTINES", site.ConnectionString()).Fill(names);
        return names.Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]).ToArray();
    }

    [Fact]
    public void InstallWithBuiltInAdminThenLogIn()
    {
        using (var site = new Site())
        {
            Installer.Install(site);
            Assert.True(File.Exists(Path.Combine(site.Dir, "XML", "SetupLog.txt")));
            string tables = File.ReadAllText(Path.Combine(site.Dir, "XML", "TableConfiguration.config"));
            Assert.Contains("<TableName>dbo.Products</TableName>", tables);
            Assert.Contains("<TableName>dbo.Notes</TableName>", tables);
            Assert.Contains("CMS_GenericPager", Procedures(site));
            Assert.Contains("CMS_ProductsUpdate", Procedures(site));

            var browser = new Browser(site);
            Assert.True(Installer.Login(browser, "admin", "admin1"));
            Assert.Equal(HttpStatusCode.OK, browser.Get("default.aspx").StatusCode);
            // Once installed, install.aspx only says so, and a session that is not logged in is
            // denied the database list.
            Assert.Contains(Installer.Text("already_installed"), new Browser(site).Page("install.aspx"));
            Assert.Equal(Installer.Text("accessdenied"), new Browser(site).Call("SQLCMS.asmx", "GetSQLDatabases",
                new { Server = "127.0.0.1," + site.SqlPort, AuthenticationMode = "SQL", Username = "sa", Password = "Sample#2026" }));

            var stranger = new Browser(site);
            // After three wrong passwords, even the right password fails for this session.
            for (int i = 0; i < 3; i++) Assert.False(Installer.Login(stranger, "admin", "wrong"));
            Assert.False(Installer.Login(stranger, "admin", "admin1"));

            // Only the first ten characters of the reply are compared, and the mail that is sent
            // must contain the admin password.
            Assert.StartsWith(Installer.Text("email_passwordsent").Substring(0, 10), (string)new Browser(site).Call("LoginServer.asmx", "SendPassword", new { Username = "admin" }));
            Assert.Contains(site.Mails(), m => m.Contains("admin1"));
        }
    }

    [Fact]
    public void InstallWithDatabaseUsers()
    {
        using (var site = new Site())
        {
            Installer.Install(site, DatabaseUsers: true);
            var browser = new Browser(site);
            Assert.False(Installer.Login(browser, "alice", "wrong"));
            Assert.True(Installer.Login(browser, "alice", "secret"));
            Assert.Equal(HttpStatusCode.OK, browser.Get("Admin/admin.aspx").StatusCode);
            Assert.Equal("DisableUsers", browser.Call("Admin/AdminServer.asmx", "GetUsers")["Handler"]);

            // Reinstall removes the setup log and the CMS procedures it created.
            Assert.Equal("OK", browser.Call("Admin/AdminServer.asmx", "Reinstall"));
            Assert.False(File.Exists(Path.Combine(site.Dir, "XML", "SetupLog.txt")));
            Assert.DoesNotContain("CMS_GenericPager", Procedures(site));
        }
    }
}
