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
            Assert.Equal(System.Net.HttpStatusCode.Found, login.StatusCode);
            Assert.EndsWith("/install.aspx", login.Headers.Location.ToString());
            Assert.Contains("<option value=\"English\"", browser.Page("install.aspx"));
        }
    }
}
