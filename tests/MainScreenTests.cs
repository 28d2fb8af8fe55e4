/*
 * Drives the running site over HTTP as a user holding the Admin and Editor roles. It checks the
 * main screen's web-service calls, the generated settings script, exports, uploads and binary
 * serving against the sample database. The InstalledSite fixture starts and installs one site for
 * the whole class, taking users and roles from the database's own tables. Each test instance logs
 * in again in its constructor and sends every call through that Browser. Cms posts JSON to the CMS
 * service, and Column picks one named column out of an answer's column-wise Response. All tests
 * share the site and its database, so rows one test writes stay for the others.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

/// <summary>A site installed on the sample database with its users and roles (alice: Admin, Editor; bob: Viewer).</summary>
public class InstalledSite : Site
{
    /// <summary>
    /// The base constructor has already started the site process and made its temporary folder. If
    /// installing throws, Dispose stops the process and deletes the folder before rethrowing,
    /// because nothing else holds a reference to the half-built fixture to clean it up.
    /// </summary>
    public InstalledSite() { try { Installer.Install(this, DatabaseUsers: true); } catch { Dispose(); throw; } }

    /// <summary>
    /// The new Browser has its own cookie container, so its session is separate from every other
    /// Browser. The assertion fails the calling test, or the fixture, when the login service does
    /// not answer true.
    /// </summary>
    public Browser As(string user, string password)
    {
        var browser = new Browser(this);
        Assert.True(Installer.Login(browser, user, password));
        return browser;
    }
}

public class MainScreenTests : IClassFixture<InstalledSite>
{
    readonly InstalledSite site;
    readonly Browser alice;

    public MainScreenTests(InstalledSite site)
    {
        this.site = site;
        // Every test instance gets a new Browser and a new login, so no test reuses another test's
        // session cookie.
        alice = site.As("alice", "secret");
    }

    /// <summary>
    /// The answer is the deserialized JSON dictionary, and tests index it by keys such as Handler,
    /// TotalRows, Response or IsError.
    /// </summary>
    dynamic Cms(string method, object args) { return alice.Call("CMSServer.asmx", method, args); }

    /// <summary>
    /// Response is a list of columns, and each column is a list that holds the column name followed
    /// by the row values. For a column ["ProductName", "Chai"] this returns ["Chai"]. The first
    /// column with a matching name wins, and the method throws when no column has that name.
    /// </summary>
    static string[] Column(dynamic answer, string name)
    {
        foreach (object column in answer["Response"])
        {
            string[] values = Browser.Strings(column);
            if (values[0] == name) return values.Skip(1).ToArray();
        }
        throw new Exception("no column " + name);
    }

    [Fact]
    public void ConfigurationScriptDefinesObjectsAndPermissions()
    {
        // The settings page returns a generated script, and the asserts look in its text for a
        // constructor call for each configured table, view and procedure and for the permission
        // entries written for the logged-in user.
        string script = alice.Page("GetSettings.aspx");
        Assert.Contains("c=new TableConfig(\"dbo.Products\"", script);
        Assert.Contains("c=new TableConfig(\"dbo.ProductList\"", script);
        Assert.Contains("c=new ProcConfig(\"dbo.CountProducts\"", script);
        Assert.Contains("o.put(\"dbo.Products\",new Permission(\"dbo.Products\",1,1,1,1,1,1)", script);
        Assert.Contains("new ProcPermission(\"dbo.CountProducts\",1)", script);
        Assert.Contains("new PagePermission(\"Getting Started\",1)", script);
        Assert.Contains("Translations", alice.Page("GetSettings.aspx?translations"));
        // Browser does not follow redirects, so this checks the body of the anonymous response
        // itself, which must mention the login page instead of holding the script.
        Assert.Contains("Login.aspx", new Browser(site).Page("GetSettings.aspx"));
    }

    [Fact]
    public void TablesViewsAndKeylessTablesComeAPageAtATime()
    {
        // Filter and Sort are SQL fragments over the MT alias. Four rows match, so with a page
        // size of 2, page 2 holds the third and fourth rows in descending name order.
        var page = Cms("GetTable", new { TableName = "dbo.Products", Filter = "MT.[UnitPrice] >= 19", Sort = "MT.[ProductName] DESC", PageNumber = 2, PageSize = 2 });
        Assert.Equal("RenderTable", page["Handler"]);
        // TotalRows counts every matching row, not just the rows on the returned page.
        Assert.Equal(4, page["TotalRows"]);
        string[] names = Column(page, "ProductName");
        Assert.Equal(new[] { "Chef Anton's Cajun Seasoning", "Chang" }, names);
        // The category's display value comes back in an extra column whose name starts with A_, in
        // the same row order as ProductName.
        Assert.Equal(new[] { "Condiments", "Beverages" }, Column(page, "A_CategoryName"));

        // A date in a filter is written as SQLCMSDATE(datetime, n), where n is the numeric
        // timestamp from UnixTicks cast to long.
        var dated = Cms("GetTable", new { TableName = "dbo.Products", Filter = "MT.[Added] >= SQLCMSDATE(datetime," + (long)new DateTime(2024, 3, 1).UnixTicks() + ")", Sort = "MT.[Added] ASC", PageNumber = 1, PageSize = 10 });
        Assert.Equal(4, dated["TotalRows"]);
        // Each of the 250 conditions is 18 characters long and they are joined by 5-character
        // separators, giving 4500 + 1245 = 5745 characters. The last condition adds 31 more, for
        // 5776 in all. The server must answer with the English filtertoolong text in place of
        // rows.
        string longFilter = string.Join(" AND ", Enumerable.Repeat("MT.[UnitPrice] > 0", 250)) + " AND MT.[ProductName] = N'Chai'";
        Assert.Equal(Installer.Text("filtertoolong"), Cms("GetTable", new { TableName = "dbo.Products", Filter = longFilter, Sort = "", PageNumber = 1, PageSize = 10 })["Response"]);

        var notes = Cms("GetTable", new { TableName = "dbo.Notes", Filter = "MT.[Author] = N'bob'", Sort = "", PageNumber = 1, PageSize = 10 });
        Assert.Equal(2, notes["TotalRows"]);
        // Views use GetView with the same filter, sort and paging arguments. The prices are parsed
        // to decimal so that only their values are compared, not their formatting, and they must
        // come back in descending order as 25, 22 and 10.
        var view = Cms("GetView", new { ViewName = "dbo.ProductList", Filter = "MT.[CategoryName] = N'Condiments'", Sort = "MT.[UnitPrice] DESC", PageNumber = 1, PageSize = 10 });
        string[] prices = Column(view, "UnitPrice");
        Assert.Equal(new[] { 25m, 22m, 10m }, prices.Select(decimal.Parse));
        // GetDetailView takes a whole condition as WHERE and returns the single matching row.
        var detail = Cms("GetDetailView", new { ViewName = "dbo.ProductList", WHERE = "MT.[ProductID] = 1" });
        Assert.Equal(new[] { "Chai" }, Column(detail, "ProductName"));
    }

    [Fact]
    public void RowsAreShownEditedInsertedAndDeleted()
    {
        // For a table with a key, GetDetail takes just the key value as WHERE. Views and the notes
        // table instead take a full condition.
        Assert.Equal(new[] { "Aniseed Syrup" }, Column(Cms("GetDetail", new { TableName = "dbo.Products", WHERE = "3" }), "ProductName"));
        // Columns and Values are parallel arrays. Values are strings: booleans are sent as true or
        // false and dates as the UnixTicks number.
        string[] columns = { "ProductName", "CategoryID", "UnitPrice", "UnitsInStock", "Weight", "Discontinued", "Added", "Code", "Picture" };
        string added = ((long)new DateTime(2024, 6, 1, 9, 0, 0).UnixTicks()).ToString();
        var saved = Cms("UpdateRecord", new { TableName = "dbo.Products", WHERE = "3", Columns = columns, Values = new[] { "Aniseed", "2", "11", "7", "", "true", added, "", "" } });
        Assert.Equal("RefreshTable", saved["Handler"]);
        var row = Cms("GetDetailForEdit", new { TableName = "dbo.Products", WHERE = "3" });
        Assert.Equal(new[] { "Aniseed" }, Column(row, "ProductName"));
        // The edit form returns Added as the same number that was sent, so the stored date
        // survives the round trip exactly.
        Assert.Equal(new[] { added }, Column(row, "Added"));

        Assert.Equal("RecordAdded", Cms("InsertRecord", new { TableName = "dbo.Products", Columns = columns, Values = new[] { "Tofu", "3", "23.25", "35", "", "false", added, "", "" } })["Handler"]);
        var tofu = Cms("GetTable", new { TableName = "dbo.Products", Filter = "MT.[ProductName] = N'Tofu'", Sort = "", PageNumber = 1, PageSize = 10 });
        // The new row's identity key is found by filtering on its name, and Single fails if any
        // other row has the same name.
        string[] ids = Column(tofu, "ProductID");
        string id = ids.Single();
        // DeleteRows takes an array of key values, and the filter after it must find no row left
        // with that name.
        Assert.Equal("RefreshTable", Cms("DeleteRows", new { TableName = "dbo.Products", PKValues = new[] { id } })["Handler"]);
        Assert.Equal(0, Cms("GetTable", new { TableName = "dbo.Products", Filter = "MT.[ProductName] = N'Tofu'", Sort = "", PageNumber = 1, PageSize = 10 })["TotalRows"]);

        string[] noteColumns = { "Author", "Body", "Rating", "Written" };
        // Notes rows are addressed by a condition rather than by a key value.
        Cms("UpdateRecord", new { TableName = "dbo.Notes", WHERE = "MT.[Author] = N'alice'", Columns = noteColumns, Values = new[] { "alice", "Restock in May.", "5", added } });
        Assert.Equal(new[] { "Restock in May." }, Column(Cms("GetDetail", new { TableName = "dbo.Notes", WHERE = "MT.[Author] = N'alice'" }), "Body"));
        // The condition matches two rows, so the service refuses the delete with IsError and both
        // rows are still counted afterwards.
        var refused = Cms("DeleteRowsNoKey", new { TableName = "dbo.Notes", WHERE = "MT.[Author] = N'bob'" });
        Assert.True(refused["IsError"]);
        Assert.Equal(2, Cms("GetTable", new { TableName = "dbo.Notes", Filter = "MT.[Author] = N'bob'", Sort = "", PageNumber = 1, PageSize = 10 })["TotalRows"]);
    }

    [Fact]
    public void LookupListsAndProcedures()
    {
        // GetLookupList pages through a table's key and display columns, filtered by WHERE, and
        // only Beverages matches the LIKE pattern.
        var list = Cms("GetLookupList", new { TableName = "dbo.Categories", KeyField = "CategoryID", DisplayField = "CategoryName", PageNumber = 1, PageSize = 10, WHERE = "MT.[CategoryName] LIKE N'%ev%'" });
        Assert.Equal("RenderLookupList", list["Handler"]);
        Assert.Equal(new[] { "Beverages" }, Column(list, "CategoryName"));

        // Parameters and Values are parallel arrays. Element 1 of Response is the result HTML,
        // where each output parameter appears as a bold name followed by a colon and its value.
        var run = Cms("ExecuteProcedure", new { ProcName = "dbo.CountProducts", Parameters = new[] { "@CategoryID" }, Values = new[] { "1" } });
        Assert.Equal("ProcExecuted", run["Handler"]);
        Assert.Contains("Total</b> :2", (string)run["Response"][1]);
        Assert.Contains("Chai", (string)Cms("ExecuteProcedure", new { ProcName = "dbo.ProductsByCategory", Parameters = new[] { "@CategoryID" }, Values = new[] { "1" } })["Response"][1]);
    }

    [Fact]
    public void ExportsUploadsAndImages()
    {
        // The CSV export takes the same sort, filter and paging arguments as GetTable,
        // URL-encoded, with IsView=0. Lines end in CRLF, and the first line is the header.
        string csv = alice.Page("BinaryServer.aspx?ServeType=csv&ObjectName=dbo.Categories&Sort=MT.%5BCategoryID%5D&Filter=&PageNumber=1&PageSize=100&IsView=0");
        string[] lines = csv.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal("CategoryID,CategoryName,Description", lines[0]);
        Assert.StartsWith("1,Beverages,", lines[1]);

        string[] columns = { "ProductName", "CategoryID", "UnitPrice", "UnitsInStock", "Weight", "Discontinued", "Added", "Code", "Picture" };
        string added = ((long)new DateTime(2024, 5, 5, 12, 0, 0).UnixTicks()).ToString();
        // Uploads one file with Path=database, then sets product 6's Picture value to "database"
        // plus the file name, for example "databasebig.bin". Every update sends all nine columns,
        // including an empty CategoryID.
        void Upload(string name, byte[] content)
        {
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(content), "file", name);
            Assert.Equal("Uploaded", alice.Post("upload.aspx?Path=database", form));
            Cms("UpdateRecord", new { TableName = "dbo.Products", WHERE = "6", Columns = columns, Values = new[] { "Dried Pears", "", "30", "15", "", "false", added, "", "database" + name } });
        }
        // A fixed seed makes the 24000 bytes the same on every run, and random binary content is
        // unlikely to pass unchanged through any text handling.
        var big = new byte[24000];
        new Random(6).NextBytes(big);
        Upload("big.bin", big);
        // Served as a file, the picture must come back byte for byte equal to what was uploaded.
        Assert.Equal(big, alice.Get("BinaryServer.aspx?tbl=dbo.Products&pk=6&col=Picture&type=file&mimetype=application/octet-stream&filename=big.bin").Content.ReadAsByteArrayAsync().Result);
        Upload("photo.jpg", File.ReadAllBytes(Path.Combine(site.Dir, "img", "noimage.jpg")));
        // When a 60 by 60 thumbnail is requested, the response must still have the JPEG content
        // type, and its first two bytes are compared with a fixed pair.
        var image = alice.Get("BinaryServer.aspx?tbl=dbo.Products&pk=6&col=Picture&type=image&thumb=true&width=60&height=60");
        Assert.Equal("image/jpeg", image.Content.Headers.ContentType.MediaType);
        byte[] bytes = image.Content.ReadAsByteArrayAsync().Result;
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes.Take(2));
        Assert.Equal("image/jpeg", alice.Get("BinaryServer.aspx?path=img/noimage.jpg&type=image&thumb=false").Content.Headers.ContentType.MediaType);
        // Asking for the site configuration file by path returns an empty body.
        Assert.Empty(alice.Get("BinaryServer.aspx?path=XML/SiteConfig.config&type=file&mimetype=text/plain&filename=s.txt").Content.ReadAsByteArrayAsync().Result);

        // Posts the same random bytes into the site copy's img folder, using the session of
        // whichever Browser is passed in.
        string ToFolder(Browser browser, string name)
        {
            var form = new MultipartFormDataContent();
            form.Add(new ByteArrayContent(big), "file", name);
            return browser.Post("upload.aspx?Path=img/", form);
        }
        // The first upload writes the exact bytes to disk. A second upload with the same name is
        // not answered Uploaded, and neither is an upload from a Browser that never logged in,
        // whose file must not appear on disk.
        Assert.Equal("Uploaded", ToFolder(alice, "pears.bin"));
        Assert.Equal(big, File.ReadAllBytes(Path.Combine(site.Dir, "img", "pears.bin")));
        Assert.NotEqual("Uploaded", ToFolder(alice, "pears.bin"));
        Assert.NotEqual("Uploaded", ToFolder(new Browser(site), "stranger.bin"));
        Assert.False(File.Exists(Path.Combine(site.Dir, "img", "stranger.bin")));
    }

    [Fact]
    public void PanelSetsAreSavedAndDeleted()
    {
        // SavePanelSet takes parallel arrays with one element per panel, and the filter contains a
        // double quote to exercise escaping.
        Cms("SavePanelSet", new { PanelSetName = "Stock", TableName = new[] { "dbo.Products" }, Filter = new[] { "MT.[Code] = N'2\" pipe'" }, Sort = new[] { "" }, PageNumber = new[] { "1" },
            PageSize = new[] { "10" }, w = new[] { "700" }, h = new[] { "0" }, x = new[] { "10" }, y = new[] { "10" }, p = new[] { "t" } });
        // In the script, the quote inside the filter appears backslash-escaped within the
        // JavaScript string literal.
        Assert.Contains("new PanelSet(\"Stock\", new Array(\"dbo.Products\"), new Array(\"MT.[Code] = N'2\\\" pipe'\")", alice.Page("GetSettings.aspx"));
        Cms("DeletePanelSetItem", new { ItemName = "Stock" });
        Assert.DoesNotContain("new PanelSet(\"Stock\"", alice.Page("GetSettings.aspx"));
    }

    [Fact]
    public void CustomActionsAreDeletedFromTheLast()
    {
        // The action name contains double quotes, which must appear backslash-escaped in the
        // script's o.put key.
        Cms("SaveCustomAction", new { ActionName = "Count \"them\"", TargetName = "dbo.CountProducts", Param = "@CategoryID", ActionType = "1", TableName = "dbo.Categories", Column = "CategoryID" });
        Assert.Contains("o.put(\"Count \\\"them\\\"\", c);", alice.Page("GetSettings.aspx"));
        // Each deletion answers true in Response. The second one removes an action that came with
        // the installed configuration.
        Assert.True(Cms("DeleteCustomAction", new { ItemName = "Count \"them\"" })["Response"]);
        Assert.True(Cms("DeleteCustomAction", new { ItemName = "ProductsByCategory (CategoryID->@CategoryID)" })["Response"]);
        string script = alice.Page("GetSettings.aspx");
        Assert.DoesNotContain("Count \\\"them", script);
        Assert.DoesNotContain("ProductsByCategory (CategoryID->@CategoryID)", script);
        // An action that was not named in either deletion stays in the script, so a deletion
        // removes only the item it names.
        Assert.Contains("o.put(\"CountProducts (CategoryID->@CategoryID)\", c);", script);
    }

    [Fact]
    public void CallsWithoutLoginAreSentToTheLoginPage()
    {
        // Without a login cookie the call still succeeds at the HTTP level, since Call would throw
        // otherwise. The JSON answer carries a fixed Type code and names Login.aspx as the first
        // element of Response.
        var answer = new Browser(site).Call("CMSServer.asmx", "GetTable", new { TableName = "dbo.Products", Filter = "", Sort = "", PageNumber = 1, PageSize = 10 });
        Assert.Equal(11, answer["Type"]);
        Assert.Equal("Login.aspx", answer["Response"][0]);
    }
}
