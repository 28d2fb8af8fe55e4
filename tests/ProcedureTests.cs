/*
 * Tests the CMS data-access and discovery code in-process against the fixture's sample database,
 * without the web site. Before each test, the constructor points the static Settings at the
 * database and reinstalls every StoredProcs script with the configured prefix in place of CMS_. It
 * also adds a small dbo.Label procedure with an output parameter and rewrites the table and
 * procedure configuration files from Discovery, then clears their cached copies. Tests call
 * SQLCMS, SQLCMSDA and Discovery, then check the results with plain queries through Query. The
 * Database fixture is shared across the class, so rows written by one test remain for the next.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// The CMS's own procedures, installed from StoredProcs/ as publish.aspx does, and the data access
/// that runs through them, on the stand-in's sample database.
/// </summary>
[Collection("database")]
public class ProcedureTests : IClassFixture<Database>
{
    readonly Database db;
    /// <summary>
    /// Used both to build the XML configuration entries and to generate each table's update and
    /// insert procedures.
    /// </summary>
    readonly SQLCMS access = new SQLCMS();

    public ProcedureTests(Database db)
    {
        this.db = db;
        // SQLConnectionString is static and shared by all tests, so every test instance sets it
        // again before doing anything else.
        Settings.SQLConnectionString = db.ConnectionString();
        Discovery.ForeignKeys = null;
        using (var con = new SqlConnection(db.ConnectionString()))
        {
            con.Open();
            foreach (string file in Directory.GetFiles(Path.Combine(db.Dir, "StoredProcs"), "*.sql"))
            {
                // The procedure name comes from the file name with CMS_ replaced by the prefix;
                // for example, CMS_Get.sql becomes the prefix followed by Get.
                string proc = Path.GetFileNameWithoutExtension(file).Replace("CMS_", Settings.ProcedurePrefix);
                // Dropping first lets the CREATE script run on a database that already has the
                // procedure. The SqlException raised when the procedure does not exist yet is
                // ignored.
                try { new SqlCommand("DROP PROCEDURE " + proc, con).ExecuteNonQuery(); } catch (SqlException) { }
                // The same replacement is applied to the script text, so names inside it match the
                // dropped name.
                new SqlCommand(File.ReadAllText(file, Encoding.UTF8).Replace("CMS_", Settings.ProcedurePrefix), con).ExecuteNonQuery();
            }
            try { new SqlCommand("DROP PROCEDURE dbo.Label", con).ExecuteNonQuery(); } catch (SqlException) { }
            // @Name defaults to N'none', and the OUTPUT parameter @Text returns the name wrapped
            // in angle brackets.
            new SqlCommand("CREATE PROCEDURE dbo.Label @Name nvarchar(20) = N'none', @Text nvarchar(40) OUTPUT AS BEGIN SET @Text = N'<' + @Name + N'>'; END", con).ExecuteNonQuery();
        }
        string warning;
        // Only these three tables get configuration entries, and warnings from XMLTABLE and
        // XMLPROC are discarded.
        var tables = new[] { "dbo.Categories", "dbo.Products", "dbo.Notes" }.Select(Discovery.GetTable).ToList();
        File.WriteAllText(Path.Combine(db.Dir, "XML", "TableConfiguration.config"),
            "<TableConfigurations>" + string.Concat(tables.Select(t => "<Table>" + access.XMLTABLE(t, out warning) + "</Table>")) + "</TableConfigurations>");
        File.WriteAllText(Path.Combine(db.Dir, "XML", "ProcedureConfiguration.config"),
            "<ProcedureConfigurations>" + string.Concat(new[] { "dbo.CountProducts", "dbo.Label" }.Select(p => "<Proc>" + access.XMLPROC(Discovery.GetProcedure(p), tables, out warning) + "</Proc>")) + "</ProcedureConfigurations>");
        // Removing the cached entries makes GetTableConfiguration read the files that were just
        // written, not copies left from an earlier test.
        CMSConfiguration.GlobalCache.Remove("TableConfigurations");
        CMSConfiguration.GlobalCache.Remove("ProcedureConfigurations");
    }

    DataTable Query(string sql)
    {
        var dt = new DataTable();
        // The adapter opens and closes its own connection to run the query.
        new SqlDataAdapter(sql, db.ConnectionString()).Fill(dt);
        return dt;
    }

    [Fact]
    public void GetTableFindsTheForeignKeyAndItsDisplayColumn()
    {
        Table t = Discovery.GetTable("dbo.Products");
        // Single requires exactly one foreign key on the table, and it must link CategoryID to
        // Categories with CategoryName as the display column.
        LinkedTable link = t.LinkedTables.Single();
        Assert.Equal("CategoryID", link.SourceColumn);
        Assert.Equal("dbo.Categories", link.TargetTable);
        Assert.Equal("CategoryName", link.DisplayColumn);
        Assert.True(t.Columns.Single(c => c.Name == "ProductID").Identity);
    }

    [Fact]
    public void GetProcedureReadsTheOutputParameter()
    {
        // The name comes back without its schema, and the OUTPUT parameter is reported as
        // InputOutput.
        Procedure p = Discovery.GetProcedure("dbo.CountProducts");
        Assert.Equal("CountProducts", p.Name);
        Assert.Equal(ParamDirection.Input, p.Parameters.Single(x => x.Name == "@CategoryID").Direction);
        Assert.Equal(ParamDirection.InputOutput, p.Parameters.Single(x => x.Name == "@Total").Direction);
    }

    [Fact]
    public void UpdateAndInsertProceduresChangeRows()
    {
        foreach (string name in new[] { "dbo.Products", "dbo.Notes" })
        {
            // SQLCMSDA writes through these generated procedures, so they are rebuilt from the
            // current configuration first.
            access.CreateUpdateProc(CMSConfiguration.GetTableConfiguration(name));
            access.CreateInsertProc(CMSConfiguration.GetTableConfiguration(name));
        }
        var written = new DateTime(2025, 1, 2, 3, 4, 5);
        string ms = ((long)written.UnixTicks()).ToString();
        string[] columns = { "ProductName", "CategoryID", "UnitPrice", "UnitsInStock", "Weight", "Discontinued", "Added", "Code", "Picture" };
        SQLCMSDA.UpdateRecord("dbo.Products", "2", columns, new[] { "Chang Tea", "1", "19", "99", "", "false", ms, "", "" });
        DataTable rows = Query("SELECT ProductID, ProductName, UnitsInStock FROM Products WHERE ProductName LIKE 'Chang%' OR UnitsInStock = 99");
        // Exactly one row may match either condition, and its key must be 2. Any other row count
        // yields -1, and the assert fails.
        Assert.Equal(2, rows.Rows.Count == 1 ? Convert.ToInt32(rows.Rows[0]["ProductID"]) : -1);
        Assert.Equal("Chang Tea", rows.Rows[0]["ProductName"]);

        // The empty UnitPrice string is stored as NULL, "true" is stored as bit 1, and the
        // timestamp string converts back to exactly the same DateTime.
        SQLCMSDA.InsertRecord("dbo.Products", columns, new[] { "Inserted", "3", "", "5", "", "true", ms, "", "" });
        DataRow row = Query("SELECT CategoryID, Discontinued, Added, UnitPrice FROM Products WHERE ProductName = 'Inserted'").Rows[0];
        Assert.Equal(3, Convert.ToInt32(row["CategoryID"]));
        Assert.Equal(true, row["Discontinued"]);
        Assert.Equal(written, (DateTime)row["Added"]);
        Assert.Equal(DBNull.Value, row["UnitPrice"]);

        // The keyless update addresses the notes row by a condition instead of a key.
        SQLCMSDA.UpdateRecordNoKey("dbo.Notes", "MT.[Author] = 'alice'", new[] { "Author", "Body", "Rating", "Written" }, new[] { "alice", "Changed", "1.5", ms });
        Assert.Equal("Changed", Query("SELECT Body FROM Notes WHERE Author = 'alice'").Rows[0][0]);
    }

    [Fact]
    public void PagerGivesASortedFilteredPageWithTheTotal()
    {
        int total;
        // Page 2 with page size 2 must hold rows at indexes 2 and 3 of the full ordered query, and
        // total must equal that query's row count.
        DataTable page = SQLCMSDA.TableGet("dbo.Products", "MT.[ProductName] DESC", "MT.[UnitPrice] >= 18", 2, 2, out total);
        Assert.True(total >= 5);
        var all = Query("SELECT ProductName FROM Products WHERE UnitPrice >= 18 ORDER BY ProductName DESC");
        Assert.Equal(total, all.Rows.Count);
        Assert.Equal(new[] { all.Rows[2][0], all.Rows[3][0] }, page.Rows.Cast<DataRow>().Select(r => r["ProductName"]));

        DataTable list = SQLCMSDA.LookupTableGet("dbo.Categories", "CategoryID", "CategoryName", 1, 10, "", out total);
        Assert.Equal(3, total);
        Assert.Equal(new object[] { "Beverages", "Condiments", "Produce" }, list.Rows.Cast<DataRow>().Select(r => r["CategoryName"]));

        // The keyless read takes a condition, here one that includes IS NULL, and must return
        // exactly one row.
        DataTable note = SQLCMSDA.TableRowGetNoKey("dbo.Notes", "MT.[Author] = 'bob' AND MT.[Body] IS NULL");
        Assert.Equal(1, note.Rows.Count);
    }

    [Fact]
    public void DeletesTakeTheNamedRowsAndRefuseAmbiguousOnes()
    {
        using (var con = new SqlConnection(db.ConnectionString()))
        {
            con.Open();
            new SqlCommand("INSERT INTO Categories (CategoryName) VALUES ('Gone 1'); INSERT INTO Categories (CategoryName) VALUES ('Gone 2'); INSERT INTO Categories (CategoryName) VALUES ('Stays')", con).ExecuteNonQuery();
        }
        // Each key is quoted and the keys are joined with commas, for example '7','8', so one call
        // deletes several rows.
        var ids = Query("SELECT CategoryID FROM Categories WHERE CategoryName LIKE 'Gone%'").Rows.Cast<DataRow>().Select(r => "'" + r[0] + "'");
        SQLCMSDA.DeleteFromTable("dbo.Categories", string.Join(",", ids));
        Assert.Equal(0, Query("SELECT * FROM Categories WHERE CategoryName LIKE 'Gone%'").Rows.Count);
        Assert.Equal(1, Query("SELECT * FROM Categories WHERE CategoryName = 'Stays'").Rows.Count);

        // The condition matches two rows, so the keyless delete throws and removes neither of
        // them.
        Assert.Throws<Exception>(() => SQLCMSDA.DeleteFromTableNoKey("dbo.Notes", "MT.[Author] = 'bob'"));
        Assert.Equal(2, Query("SELECT * FROM Notes WHERE Author = 'bob'").Rows.Count);
    }

    [Fact]
    public void BinaryProceduresAndDefinitionsAreRead()
    {
        // The binary column of product 1 is read back as exact bytes.
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, SQLCMSDA.GetBinaryFromTable("dbo.Products", "1", "Picture"));

        // ExecuteProcedure returns HTML, and for category 2 the output count shown is 3.
        string html = SQLCMSDA.ExecuteProcedure("dbo.CountProducts", new[] { "@CategoryID" }, new[] { "2" }, null);
        Assert.Contains(":3</div>", html);
        // An empty value for @Name makes the procedure use its default, so the output is the
        // HTML-escaped, angle-bracketed default text.
        Assert.Contains("Text</b> :&lt;none&gt;</div>", SQLCMSDA.ExecuteProcedure("dbo.Label", new[] { "@Name" }, new[] { "" }, null));

        // GetDefinition takes the schema and name separately, and the text it returns names both
        // in brackets.
        Assert.Contains("CREATE PROCEDURE [dbo].[CountProducts]", SQLCMSDA.GetDefinition("dbo", "CountProducts"));
    }
}
