/*
 * Calls the CMS's discovery, settings and login code in-process against the fixture's sample
 * database, and also does a plain ADO.NET round trip. Each test instance first sets the static
 * connection string that this code reads. The tests share the Database fixture and the database
 * collection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

/// <summary>
/// The CMS's discovery and login code against the SQL Server stand-in's sample database.
/// </summary>
[Collection("database")]
public class StandInTests : IClassFixture<Database>
{
    readonly Database db;

    public StandInTests(Database db)
    {
        this.db = db;
        Settings.SQLConnectionString = db.ConnectionString();
    }

    [Fact]
    public void DiscoveryReadsTheSampleDatabase()
    {
        Assert.True(Discovery.CanConnect("MSSQL", db.ConnectionString()));
        // Table names come back schema-qualified and sorted, including the user and role tables.
        Assert.Equal(new[] { "dbo.Categories", "dbo.Notes", "dbo.Products", "dbo.Roles", "dbo.UserRoles", "dbo.Users" }, Discovery.Tables(db.ConnectionString()));
        Assert.Equal(new[] { "dbo.ProductList" }, Discovery.Views(db.ConnectionString()));
        // The database list is read through a connection to master.
        Assert.Contains("sample", Discovery.GetDatabases(db.ConnectionString("master"), 10));
    }

    [Fact]
    public void GetViewReportsColumnsWithTypesAndNullability()
    {
        View v = Discovery.GetView("dbo.ProductList");
        Assert.Equal("ProductList", v.Name);
        // Columns keep the view's order, and each column reports its base type name and whether it
        // allows NULL.
        Assert.Equal(new[] { "ProductID", "ProductName", "CategoryName", "UnitPrice", "Discontinued" }, v.Columns.Select(c => c.Name));
        Assert.Equal(new[] { "int", "nvarchar", "nvarchar", "money", "bit" }, v.Columns.Select(c => c.DataType));
        Assert.False(v.Columns.First(c => c.Name == "ProductName").Nullable);
        Assert.True(v.Columns.First(c => c.Name == "CategoryName").Nullable);
    }

    [Fact]
    public void UserLoginWithTheInstallersQueryFindsRoles()
    {
        // User mode 1 names the user, role and role-map tables and their columns. The call answers
        // just OK when the settings are accepted.
        string[] result = new SQLCMS().SaveSettings2(1, "", "", "dbo.Users", "UserID", "UserName", "Password", "dbo.Roles", "RoleID", "RoleName",
            1, "-1", "dbo.UserRoles", "UserID", "RoleID");
        Assert.Equal(new[] { "OK" }, result);
        DataTable roles = SQLCMSDA.UserLogin("alice", "secret").Tables[0];
        // UserLogin returns one row per role, with the role name in CMS_ROLE. The rows are sorted
        // here so their order does not matter.
        Assert.Equal(new[] { "Admin", "Editor" }, roles.Rows.Cast<DataRow>().Select(r => r["CMS_ROLE"].ToString()).OrderBy(r => r));
        // A wrong password gives an empty table rather than an error.
        Assert.Equal(0, SQLCMSDA.UserLogin("alice", "wrong").Tables[0].Rows.Count);
    }

    [Fact]
    public void WrongLoginAndMissingDatabaseFail()
    {
        // A wrong password and an unknown database both fail at Open, and the server's error
        // number tells the two cases apart.
        var e = Assert.Throws<SqlException>(() => new SqlConnection(db.ConnectionString("sample", "wrong")).Open());
        Assert.Equal(18456, e.Number);
        e = Assert.Throws<SqlException>(() => new SqlConnection(db.ConnectionString("nosuchdb")).Open());
        Assert.Equal(4060, e.Number);
    }

    [Fact]
    public void ValuesGoInAsParametersAndComeBackEqual()
    {
        // The values cover NULL, bit, datetime and binary parameters. Reading them back checks
        // that each comes back exactly equal, including the bytes 0 and 255.
        var added = new DateTime(2025, 3, 4, 5, 6, 7);
        var picture = new byte[] { 0, 1, 2, 255, 254 };
        using (var con = new SqlConnection(db.ConnectionString()))
        {
            con.Open();
            var cmd = new SqlCommand("INSERT INTO dbo.Products (ProductName, CategoryID, Discontinued, Added, Picture) VALUES (@n, @c, @d, @a, @p)", con);
            cmd.Parameters.AddWithValue("@n", "Round trip");
            cmd.Parameters.AddWithValue("@c", DBNull.Value);
            cmd.Parameters.AddWithValue("@d", true);
            cmd.Parameters.AddWithValue("@a", added);
            cmd.Parameters.AddWithValue("@p", picture);
            // One row must be inserted.
            Assert.Equal(1, cmd.ExecuteNonQuery());
            var read = new SqlCommand("SELECT CategoryID, Discontinued, Added, Picture FROM dbo.Products WHERE ProductName = @n", con);
            read.Parameters.AddWithValue("@n", "Round trip");
            using (var r = read.ExecuteReader())
            {
                Assert.True(r.Read());
                Assert.True(r.IsDBNull(0));
                Assert.Equal(true, r[1]);
                Assert.Equal(added, r[2]);
                Assert.Equal(picture, (byte[])r[3]);
            }
        }
    }
}
