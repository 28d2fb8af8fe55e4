/*
 * Fetches pages of CMS table and view rows through a single stored procedure. The public methods
 * look up the named table's or view's configuration and hand its query tables, fields and primary
 * key to PagerGet. PagerGet calls Settings.ProcedurePrefix plus GenericPager on a new connection.
 * The first result set comes back as the page, and the second supplies TotalRows through the out
 * parameter. Single-row reads ask for page 1 with a page size of 1.
 */
using System;
using System.Data;
using System.Data.SqlClient;

public static partial class SQLCMSDA
{
    public static DataTable TableGet(string Table, string Sort, string Filter, int PageNumber, int PageSize, out int TotalRows)
    {
        TableConfigurationsTable info = CMSConfiguration.GetTableConfiguration(Table);
        return PagerGet(Table, info.QueryTables, info.QueryFields, info.PrimaryKey, Sort, Filter, PageNumber, PageSize, out TotalRows);
    }

    public static DataTable TableGetNoKey(string Table, string Sort, string Filter, int PageNumber, int PageSize, out int TotalRows)
    {
        TableConfigurationsTable info = CMSConfiguration.GetTableConfiguration(Table);
        return PagerGet(Table, info.QueryTables, info.QueryFields, "", Sort, Filter, PageNumber, PageSize, out TotalRows);
    }

    public static DataTable ViewGet(string View, string Sort, string Filter, int PageNumber, int PageSize, out int TotalRows)
    {
        ViewConfigurationsView info = CMSConfiguration.GetViewConfiguration(View);
        // A view's configured key may be null, so it is sent as an empty string.
        return PagerGet(View, info.QueryTables, info.QueryFields, info.PrimaryKey ?? "", Sort, Filter, PageNumber, PageSize, out TotalRows);
    }

    /// <summary>
    /// One row of a keyed table; WHERE holds the value of the primary key.
    /// </summary>
    public static DataTable TableRowGet(string Table, string WHERE)
    {
        TableConfigurationsTable info = CMSConfiguration.GetTableConfiguration(Table);
        int TotalRows;
        // The key value is written into the filter as a Unicode literal with each single quote
        // doubled, so a value O'Brien under key Id gives MT.[Id] = N'O''Brien'.
        string Filter = "MT.[" + info.PrimaryKey + "] = N'" + WHERE.Replace("'", "''") + "'";
        return PagerGet(Table, info.QueryTables, info.QueryFields, info.PrimaryKey, "", Filter, 1, 1, out TotalRows);
    }

    /// <summary>
    /// Here WHERE is a whole filter condition passed through unchanged, so quoting is left to the
    /// caller, unlike TableRowGet, which quotes a key value itself.
    /// </summary>
    public static DataTable TableRowGetNoKey(string Table, string WHERE)
    {
        int TotalRows;
        return TableGetNoKey(Table, "", WHERE, 1, 1, out TotalRows);
    }

    public static DataTable ViewRowGetNoKey(string View, string WHERE)
    {
        int TotalRows;
        return ViewGet(View, "", WHERE, 1, 1, out TotalRows);
    }

    static DataTable PagerGet(string MainTable, string Tables, string Fields, string PK, string Sort, string Filter, int PageNumber, int PageSize, out int TotalRows)
    {
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        SqlCommand cmd = new SqlCommand(Settings.ProcedurePrefix + "GenericPager", con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        // Square brackets are stripped from the name, so [Pages] is sent as Pages.
        cmd.Parameters.Add(new SqlParameter("@MainTable", MainTable.Replace("[", "").Replace("]", "")));
        cmd.Parameters.Add(new SqlParameter("@Tables", Tables));
        cmd.Parameters.Add(new SqlParameter("@Fields", Fields));
        // Null texts become empty strings because a parameter whose value is null is not sent to
        // the procedure at all.
        cmd.Parameters.Add(new SqlParameter("@PK", PK ?? ""));
        cmd.Parameters.Add(new SqlParameter("@Sort", Sort ?? ""));
        cmd.Parameters.Add(new SqlParameter("@Filter", Filter ?? ""));
        cmd.Parameters.Add(new SqlParameter("@PageNumber", PageNumber));
        cmd.Parameters.Add(new SqlParameter("@PageSize", PageSize));

        SqlDataAdapter da = new SqlDataAdapter(cmd);
        DataSet output = new DataSet();
        da.Fill(output);
        // The procedure has to return a second result set whose first row carries TotalRows, or
        // this indexing throws.
        TotalRows = Convert.ToInt32(output.Tables[1].Rows[0]["TotalRows"]);
        cmd.Dispose();
        con.Close();
        con.Dispose();

        return output.Tables[0];
    }
}
