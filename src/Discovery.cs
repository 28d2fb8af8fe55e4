/*
 * Reads SQL Server metadata to describe databases, tables, views and stored procedures as plain
 * objects for the application's forms. The list methods query INFORMATION_SCHEMA and drop names
 * matched by the configured exclude patterns through Include. They return schema.name strings in
 * which EnclosedString brackets the parts that need it. GetTable, GetView and GetProcedure take
 * such a name and build Table, View or Procedure objects from system procedures such as sp_help,
 * sp_columns, sp_pkeys and sp_sproc_columns. GetTable also joins rows from the ForeignKeys
 * property, which loads once into a static field shared by all callers until its setter replaces
 * it, and picks a display column for each referenced table.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

  /// <summary>
    /// Summary description for Discovery
    /// </summary>
    public static class Discovery
    {
        /// <summary>
        /// Cache behind ForeignKeys; null means not yet loaded, and once filled it is shared by
        /// every caller in the application domain.
        /// </summary>
        static private DataTable _fkeys;

        /// <summary>
        /// Lists the SQL Servers on the network as server\instance names.
        /// </summary>
        public static string[] GetSqlDataSources()
        {
            // GetDataSources returns one row per visible SQL Server instance, with ServerName and
            // InstanceName columns.
            DataTable sources = System.Data.Sql.SqlDataSourceEnumerator.Instance.GetDataSources();
            // A default instance has an empty InstanceName, so it yields just the server name; a
            // named one yields e.g. SRV\SQLEXPRESS.
            return sources.Rows.Cast<DataRow>().Select(r => r["ServerName"] + (r["InstanceName"].ToString() == "" ? "" : "\\" + r["InstanceName"])).ToArray();
        }
        #region Support Methods

        /// <summary>
        /// Makes a path into a relative path.
        /// </summary>
        /// <param name="pcFrom">The path that the 'to' path will be made ralative to</param>
        /// <param name="pcTo">The path to make ralative</param>
        /// <returns>A relative version of pcTo</returns>
        static internal string getRelativePath(string pcFrom, string pcTo)
        {
            // When both arguments are existing directories, the same fixed file name is appended
            // to each so the splitting below treats them like file paths; the name is stripped
            // again at the end.
            if (Directory.Exists(pcFrom) && Directory.Exists(pcTo))
            {
                pcFrom = Path.Combine(pcFrom, "somefile.ext"); 
                pcTo = Path.Combine(pcTo, "somefile.ext"); 
            }
            // Starts as the target path, which is returned as given when the roots differ or
            // either side is empty after trimming.
            string relativePath = pcTo; 
            string cleanPCFrom = (pcFrom == null ? "" : pcFrom.Trim()); 
            string cleanPCTo = (pcTo == null ? "" : pcTo.Trim()); 
            // Whole paths equal ignoring case give the current-directory marker.
            if (String.Compare(cleanPCFrom, cleanPCTo, true) == 0) 
            {
                relativePath = ".\\";
            } 
            else if ((cleanPCFrom.Length > 0) && (cleanPCTo.Length > 0) && 
                     Path.GetPathRoot(cleanPCFrom.ToUpper()).Equals( 
                     Path.GetPathRoot(cleanPCTo.ToUpper()))) 
            { 
                // Only reached when both paths share a root, compared upper-cased, e.g. both on
                // C:\.
                char[] separator = new char[] { '\\' }; 
                // GetDirectoryName returns null only for a root path, in which case the
                // upper-cased root is used instead.
                string fromDir = (Path.GetDirectoryName(cleanPCFrom) == null ? 
                                   Path.GetPathRoot(cleanPCFrom.ToUpper()) : 
                                   Path.GetDirectoryName(cleanPCFrom)); 
                string toDir = (Path.GetDirectoryName(cleanPCTo) == null ? Path.GetPathRoot(cleanPCTo.ToUpper()) : 
                                    Path.GetDirectoryName(cleanPCTo)); 
                string toFile = (Path.GetFileName(cleanPCTo) == null ? "" : Path.GetFileName(cleanPCTo)); 
                // Splitting on backslash gives one entry per directory level; a root such as C:\
                // leaves a trailing empty entry, so it splits into 'C:' and ''.
                string[] fromDirs = fromDir.Split(separator); 
                string[] toDirs = toDir.Split(separator); 
                int fromLength = fromDirs.Length; 
                int toLength = toDirs.Length; 
                int length = (fromLength >= toLength) ? fromLength : toLength; 
                int minLength = (fromLength < toLength) ? fromLength : toLength; 
                // lastCommonRoot ends as the number of leading segments that are equal ignoring
                // case; index moves in step with it.
                int lastCommonRoot = 0; 
                int index = 0; 
 
                // For C:\a\b\f.txt to C:\a\c\g.txt the segments are C:, a, b and C:, a, c, so the
                // loop stops at the third with lastCommonRoot = 2.
                while (minLength > 0 && lastCommonRoot < minLength) 
                { 
                    if (index >= length || !fromDirs[index].ToUpper().Equals(toDirs[index].ToUpper()) 
) 
                    { 
                        break; 
                    } 
 
                    lastCommonRoot++; 
                    index++; 
                } 
 
                string diffPath = ""; 
                 
                // Appends each target segment after the common prefix; an empty segment, from a
                // root's trailing backslash, ends the list. In the example this gives c\.
                for (index = lastCommonRoot; index < toLength; index++) 
                { 
                    if (toDirs[index].Length <= 0) 
                    { 
                        break; 
                    } 
                    diffPath = diffPath + toDirs[index] + "\\"; 
                } 
 
                // Each source segment left after the common prefix needs one step up; in the
                // example 3 - 2 = 1.
                int numUps = Math.Abs(fromLength - lastCommonRoot); 
 
                // An empty last source segment means the source directory is a root like C:\,
                // whose empty entry is no real directory, so no .. is added; e.g. from C:\f.txt to
                // C:\a\g.txt gives a\g.txt.
                if (numUps > 0 && (fromDirs[fromLength - 1].Length > 0)) 
                { 
                    while (numUps > 0) 
                    { 
                        numUps--; 
                        diffPath = "..\\" + diffPath; 
                    } 
                } 
                // In the example the result is ..\c\g.txt.
                relativePath = diffPath + toFile; 
            } 
 
            // Removes the file name appended for directory inputs, so from directory C:\a\b to
            // directory C:\a\c yields ..\c.
            if (relativePath.EndsWith("\\somefile.ext")) 
            { 
                relativePath = relativePath.Substring(0, relativePath.Length - "\\somefile.ext".Length); 
            } 
 
            return (relativePath); 
        }

        #endregion
        #region Database Discovery

        /// <summary>
        /// Determines whether you can connect with connectionString.
        /// </summary>
        /// <param name="connectionString">The connection string to use to attempt a connection</param>
        /// <returns>Whether the connection succeeded</returns>
        static public Boolean CanConnect(string ServerType, string connectionString)
        {
            SqlConnection conn = new SqlConnection(connectionString);
            SqlDataAdapter adapter;
            // Fill opens and closes the connection itself, so a connection or query failure
            // surfaces as an exception from Fill; reaching the return means this one-row metadata
            // query ran within its 10-second command timeout.
            adapter = new SqlDataAdapter("select top 1 * from INFORMATION_SCHEMA.TABLES where TABLE_TYPE='BASE TABLE' ORDER BY TABLE_SCHEMA, TABLE_NAME", conn);
            adapter.SelectCommand.CommandTimeout = 10;
            DataTable dt = new DataTable("Tables");
            adapter.Fill(dt);
            return true;
        }

        /// <summary>
        /// Determines whether an Object (based on the name) should be included on application forms or not
        /// </summary>
        /// <param name="FilterList">| deliamited list, i.e. someting|something else</param>
        /// <param name="ObjectName">Name of the Object (table / procedure / view)</param>
        /// <returns>Whether the Object should be included</returns>
        static public Boolean Include(string FilterList, string ObjectName)
        {
            // An empty or all-blank filter excludes nothing.
            if (FilterList.Trim() == "")
            {
                return true;
            }
            // The filter is a regular expression, so the pipe separates alternatives; it may match
            // anywhere in the name and ignores case. For ^tmp|log, tmpUsers and AuditLog are
            // excluded while Users is kept.
            Regex regex = new Regex(FilterList, RegexOptions.IgnoreCase);
            Match m = regex.Match(ObjectName);
            if (m.Success)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Grabs a list of databases.
        /// </summary>
        /// <returns>array of database names</returns>
        static public string[] GetDatabases(string connectionString, int connectionTimeOut)
        {
            SqlConnection conn = null;
            string[] databases;

            try
            {
                var dbs = new StringCollection();
                // Trailing semicolons are trimmed before the timeout is appended, so 'Server=x;'
                // with a timeout of 15 becomes 'Server=x;Connection Timeout=15'.
                conn = new SqlConnection(connectionString.TrimEnd(';') + ";Connection Timeout=" + connectionTimeOut.ToString());
                conn.Open();
                // ServerVersion is a dotted string such as 10.50.1600; only the part before the
                // first dot is kept and parsed, here 10.
                string version = conn.ServerVersion;
                version = version.Split('.')[0];
                int verno = Convert.ToInt32(version);
                string sql = string.Empty;
                // From major version 9 on, the sys.databases catalog view is queried; older
                // servers list databases only in sysdatabases.
                if (verno >= 9)
                {
                    sql = "use master; select name from sys.databases order by name";
                }
                else
                {
                    sql = "use master; select name from sysdatabases order by name";
                }
                
                var cmd = new SqlCommand(sql, conn);
                // The command timeout comes from settings and is separate from the connect timeout
                // passed in.
                cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
                SqlDataReader dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    dbs.Add(dr["name"].ToString());
                }
                
                dr.Close();

                // The names are copied into a plain array in the order the query returned them,
                // sorted by name.
                databases = new string[dbs.Count];
                dbs.CopyTo(databases, 0);

                return databases;
            }
            catch 
            {
                throw;
            }
            finally
            {
                // Runs whether the query succeeded or threw, closing the connection only if it is
                // still open; on success the reader was already closed above.
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Builds a Table from three system procedures on one connection: sp_help for owner, name
        /// and column list, sp_columns for type details, and sp_pkeys for key columns, then
        /// attaches foreign keys from ForeignKeys. The name passes through EnclosedString first so
        /// parts with spaces are bracketed.
        /// </summary>
        static public Table GetTable(string ObjectName)
        {
            SqlConnection conn = new SqlConnection(Settings.SQLConnectionString);

            conn.Open();
            SqlCommand cmd = new SqlCommand("sp_help", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
            SqlParameter sparam = new SqlParameter("@objname", EnclosedString(ObjectName));
            cmd.Parameters.Add(sparam);
            SqlDataAdapter ad = new SqlDataAdapter(cmd);
            DataSet ds = new DataSet();
            ad.Fill(ds);
            // The first sp_help result set describes the object itself with its Owner and Name;
            // the second lists its columns.
            DataTable dt = ds.Tables[0];
            // Schema and name are taken from sp_help rather than from ObjectName, and these bare
            // values feed the later lookups and the foreign-key match.
            Table t = new Table(dt.Rows[0]["Owner"].ToString(), dt.Rows[0]["Name"].ToString());
            t.Database = conn.Database;
            dt = ds.Tables[1];
            foreach (DataRow dr in dt.Rows)
            {
                // Columns are created in sp_help order with sp_help's type name; Computed is true
                // for any value other than 'no'.
                Column c = new Column(dr["Column_name"].ToString(), ref t);
                c.DataType = dr["Type"].ToString();
                c.Computed = dr["Computed"].ToString() != "no";
                t.Columns.Add(c);
            }
            //Grab data type (and other attributes that arn't provided by sp_help
            cmd = new SqlCommand("sp_columns", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
            // sp_columns and sp_pkeys take the bare name and owner, so the unbracketed sp_help
            // values are passed.
            sparam = new SqlParameter("@table_name", t.Name);
            SqlParameter sparam2 = new SqlParameter("@table_owner", t.Schema);
            cmd.Parameters.Add(sparam);
            cmd.Parameters.Add(sparam2);
            ad = new SqlDataAdapter(cmd);
            DataTable dt_cols = new DataTable();
            ad.Fill(dt_cols);

            //Grab primary key
            cmd = new SqlCommand("sp_pkeys", conn);
            cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
            cmd.CommandType = CommandType.StoredProcedure;
            sparam = new SqlParameter("@table_name", t.Name);
            sparam2 = new SqlParameter("@table_owner", t.Schema);
            cmd.Parameters.Add(sparam);
            cmd.Parameters.Add(sparam2);
            ad = new SqlDataAdapter(cmd);
            DataTable dt_pk = new DataTable();
            ad.Fill(dt_pk);
            foreach (DataRow dr in dt_cols.Rows)
            {
                // Each sp_columns row is matched to the sp_help column of exactly the same name;
                // First throws if none matches.
                Column find = t.Columns.First(p => (p.Name == dr["COLUMN_NAME"].ToString()));

                // sp_columns reports identity columns with the word identity in TYPE_NAME, e.g.
                // 'int identity'; DataType keeps the sp_help value here.
                if (dr["TYPE_NAME"].ToString().ToLower().IndexOf("identity") != -1)
                {
                    find.Identity = true;
                }
                else
                {
                    find.Identity = false;
                }
                // A null COLUMN_DEF reads as an empty string, so HasDefault is true only when a
                // default expression exists.
                find.HasDefault = dr["COLUMN_DEF"].ToString() != "";
                find.Length = Convert.ToInt32(dr["LENGTH"]);
                // NULLABLE is 1 for nullable columns and 0 otherwise.
                find.Nullable = dr["NULLABLE"].ToString() == "1";
                // Precision, Scale and Radix stay null when the catalog reports no value for them.
                if (dr["PRECISION"] != DBNull.Value)
                {
                    find.Precision = Convert.ToInt32(dr["PRECISION"]);
                }
                if (dr["SCALE"] != DBNull.Value)
                {
                    find.Scale = Convert.ToInt32(dr["SCALE"]);
                }
                if (dr["RADIX"] != DBNull.Value)
                {
                    find.Radix = Convert.ToInt32(dr["RADIX"]);
                }
                // A column is a primary key when any sp_pkeys row names it, so every part of a
                // composite key is flagged.
                foreach (DataRow dr2 in dt_pk.Rows)
                {
                    if (dr2["COLUMN_NAME"].ToString() == find.Name)
                    {
                        find.PrimaryKey = true;
                    }
                }

            }
            
            // ForeignKeys holds rows for the whole database, so only rows whose schema and table
            // equal this table's are used; the first read loads and caches them.
            foreach (DataRow dr in Discovery.ForeignKeys.Rows)
            {
                if (dr["TABLE_SCHEMA"].ToString() == t.Schema && dr["TABLE_NAME"].ToString() == t.Name)
                {
                    LinkedTable lt = new LinkedTable();
                    lt.SourceColumn = dr["COLUMN_NAME"].ToString();
                    lt.TargetColumn = dr["REFERENCED_COLUMN_NAME"].ToString();
                    // The target is stored as an enclosed schema.name, e.g. dbo.[Order Details].
                    lt.TargetTable = EnclosedString(dr["REFERENCED_TABLE_SCHEMA"].ToString() + "." + dr["REFERENCED_TABLE_NAME"].ToString());
                    // Each matching row opens a further connection to choose the referenced
                    // table's display column and its type.
                    lt.DisplayColumn = GetDisplayColumn(dr["REFERENCED_TABLE_SCHEMA"].ToString(), dr["REFERENCED_TABLE_NAME"].ToString(), out lt.DisplayColumnDataType);
                    t.LinkedTables.Add(lt);
                    // The referencing column is flagged by name; a column in several foreign keys
                    // gets one LinkedTable per row.
                    t.Columns.Find(delegate(Column p) { return p.Name == lt.SourceColumn; }).IsForeignKey = true;
                }
            }

            cmd.Dispose();
            ad.Dispose();
            conn.Close();
            conn.Dispose();
            return t;
        }

        /// <summary>
        /// Chooses which column of a referenced table to show for its rows, returning the column
        /// name and passing its type name out through DataType.
        /// </summary>
        static private string GetDisplayColumn(string tableOwner, string tableName, out string DataType)
        {
            SqlConnection conn = new SqlConnection(Settings.SQLConnectionString);
            
            conn.Open();
            string displayColumnDataType = "";
            SqlCommand cmd = new SqlCommand("sp_columns", conn);
            cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
            cmd.CommandType = CommandType.StoredProcedure;
            SqlParameter sparam = new SqlParameter("@table_name", tableName);
            SqlParameter sparam2 = new SqlParameter("@table_owner", tableOwner);
            cmd.Parameters.Add(sparam);
            cmd.Parameters.Add(sparam2);
            SqlDataAdapter ad = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            ad.Fill(dt);
            string displayColumn = null;
            string s;
            foreach (DataRow dr in dt.Rows)
            {
                s = dr["TYPE_NAME"].ToString().ToLower();
                // Type names are wrapped in pipes before searching DISPLAYCOLUMNTYPES, so an entry
                // matches only when pipes surround it there; |int| cannot match inside |bigint|.
                if (SQLCMS.DISPLAYCOLUMNTYPES.IndexOf("|" + s + "|") != -1)
                {
                    // The first eligible column is kept as the fallback.
                    if (displayColumn == null)
                    {
                        displayColumn = dr["COLUMN_NAME"].ToString();
                        displayColumnDataType = dr["TYPE_NAME"].ToString();
                    }

                    // An eligible column whose name contains 'name' in any case wins at once; with
                    // Id int, Code varchar and FullName nvarchar, and both varchar and nvarchar
                    // listed, Code is kept first and FullName returned.
                    if (dr["COLUMN_NAME"].ToString().ToLower().IndexOf("name") != -1)
                    {
                        displayColumn = dr["COLUMN_NAME"].ToString();
                        displayColumnDataType = dr["TYPE_NAME"].ToString();
                        break;
                    }
                }
            }

            // With no eligible column at all, the table's first column by position is used.
            if (displayColumn == null)
            {
                displayColumn = dt.Rows[0]["COLUMN_NAME"].ToString();
                displayColumnDataType = dt.Rows[0]["TYPE_NAME"].ToString();
            }

            cmd.Dispose();
            conn.Close();
            conn.Dispose();
            DataType = displayColumnDataType;
            return displayColumn;
        }

        /// <summary>
        /// Database-wide foreign-key rows from the stored procedure named by
        /// Settings.ProcedurePrefix plus ForeignKeyFinder, loaded on the first read and then served
        /// from _fkeys. GetTable reads TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME and the REFERENCED_
        /// columns from it. Assigning null makes the next read load it again.
        /// </summary>
        static public DataTable ForeignKeys
        {
            get
            {
                if (_fkeys != null)
                {
                    return _fkeys;
                }

                SqlConnection conn = new SqlConnection(Settings.SQLConnectionString);
                conn.Open();
                SqlCommand cmd = new SqlCommand(Settings.ProcedurePrefix + "ForeignKeyFinder", conn);
                cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter ad = new SqlDataAdapter(cmd);
                DataTable fkeys = new DataTable();
                ad.Fill(fkeys);
                // The result is cached before returning, so later foreign-key changes are not seen
                // until the setter replaces the cache.
                _fkeys = fkeys;
                conn.Close();
                conn.Dispose();

                return _fkeys;
            }
            set
            {
                _fkeys = value;
            }
        }

        /// <summary>
        /// Builds a View from sp_columns. ObjectName must be schema.name, optionally bracketed;
        /// [dbo].[My View] gives owner dbo and name My View.
        /// </summary>
        static public View GetView(string ObjectName)
        {
            SqlConnection conn = new SqlConnection(Settings.SQLConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand("sp_columns", conn);
            cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
            cmd.CommandType = CommandType.StoredProcedure;
            string[] splitTemp = ObjectName.Split('.');
            // Each part has its outer brackets trimmed because sp_columns takes bare names.
            SqlParameter sparam = new SqlParameter("@table_name", splitTemp[1].Trim('[').Trim(']'));
            SqlParameter sparam2 = new SqlParameter("@table_owner", splitTemp[0].Trim('[').Trim(']'));
            cmd.Parameters.Add(sparam);
            cmd.Parameters.Add(sparam2);
            SqlDataAdapter ad = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            ad.Fill(dt);
            Boolean first = true;
            // Schema, name and database are filled from the first returned row; when sp_columns
            // returns no rows the View keeps empty names and no columns.
            View view = new View("", "");

            foreach (DataRow dr in dt.Rows)
            {
                if (first)
                {
                    view.Schema = dr["TABLE_OWNER"].ToString();
                    view.Name = dr["TABLE_NAME"].ToString();
                    // The database is the one the open connection is using.
                    view.Database = conn.Database;
                    first = false;
                }
                Column column = new Column(dr["COLUMN_NAME"].ToString(), ref view);
                column.DataType = dr["TYPE_NAME"].ToString();
                // Identity types such as 'int identity' are flagged and the word removed, leaving
                // DataType 'int'.
                if (column.DataType.ToLower().IndexOf("identity") != -1)
                {
                    column.Identity = true;
                    column.DataType = column.DataType.Replace("identity", "").Trim();
                }
                else
                {
                    column.Identity = false;
                }
                column.HasDefault = dr["COLUMN_DEF"].ToString() != "";
                column.Length = Convert.ToInt32(dr["LENGTH"]);
                column.Nullable = dr["NULLABLE"].ToString() == "1";
                
                if (dr["PRECISION"] != DBNull.Value)
                {
                    column.Precision = Convert.ToInt32(dr["PRECISION"]);
                }
                if (dr["SCALE"] != DBNull.Value)
                {
                    column.Scale = Convert.ToInt32(dr["SCALE"]);
                }
                if (dr["RADIX"] != DBNull.Value)
                {
                    column.Radix = Convert.ToInt32(dr["RADIX"]);
                }
                view.Columns.Add(column);
            }

            cmd.Dispose();
            ad.Dispose();
            conn.Close();
            conn.Dispose();
            return view;
        }

        /// <summary>
        /// Builds a Procedure with one Parameter per row of sp_sproc_columns, which lists the
        /// return value as well as the declared parameters. ObjectName takes the same schema.name
        /// form as GetView.
        /// </summary>
        static public Procedure GetProcedure(string ObjectName)
        {
            SqlConnection conn = new SqlConnection(Settings.SQLConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand("sp_sproc_columns", conn);
            cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
            cmd.CommandType = CommandType.StoredProcedure;
            string[] splitTemp = ObjectName.Split('.');
            SqlParameter sparam = new SqlParameter("@procedure_name", splitTemp[1].Trim('[').Trim(']'));
            SqlParameter sparam2 = new SqlParameter("@procedure_owner", splitTemp[0].Trim('[').Trim(']'));
            cmd.Parameters.Add(sparam);
            cmd.Parameters.Add(sparam2);
            SqlDataAdapter ad = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            ad.Fill(dt);
            Boolean first = true;
            Procedure proc = new Procedure("", "");

            foreach (DataRow dr in dt.Rows)
            {
                if (first)
                {
                    proc.Schema = dr["PROCEDURE_OWNER"].ToString();
                    proc.Name = dr["PROCEDURE_NAME"].ToString();
                    // sp_sproc_columns returns the name with a group-number suffix, so GetUsers;1
                    // is cut at the semicolon to GetUsers.
                    if (proc.Name.IndexOf(";") > 0)
                    {
                        proc.Name = proc.Name.Substring(0, proc.Name.IndexOf(";"));
                    }
                    // The database comes from settings rather than from the connection.
                    proc.Database = Settings.DatabaseName;
                    first = false;
                }
                Parameter parameter = new Parameter(dr["COLUMN_NAME"].ToString(), ref proc);
                parameter.DataType = dr["TYPE_NAME"].ToString();
                // DefaultValue holds the COLUMN_DEF text and is empty when there is none.
                parameter.DefaultValue = dr["COLUMN_DEF"].ToString();
                parameter.HasDefault = dr["COLUMN_DEF"].ToString() != "";
                parameter.Length = Convert.ToInt32(dr["LENGTH"]);
                parameter.Nullable = dr["NULLABLE"].ToString() == "1";
                if (dr["PRECISION"] != DBNull.Value)
                {
                    parameter.Precision = Convert.ToInt32(dr["PRECISION"]);
                }
                if (dr["SCALE"] != DBNull.Value)
                {
                    parameter.Scale = Convert.ToInt32(dr["SCALE"]);
                }
                if (dr["RADIX"] != DBNull.Value)
                {
                    parameter.Radix = Convert.ToInt32(dr["RADIX"]);
                }
                // COLUMN_TYPE is cast straight to ParamDirection, so that enum's numeric values
                // must follow the catalog codes: 1 input, 2 input/output, 4 output, 5 return
                // value.
                parameter.Direction = (ParamDirection)Convert.ToInt32(dr["COLUMN_TYPE"]);
                proc.Parameters.Add(parameter);
            }

            cmd.Dispose();
            ad.Dispose();
            conn.Close();
            conn.Dispose();
            return proc;
        }

        /// <summary>
        /// Brackets each dot-separated part that contains a space, comma or hyphen, so dbo.Order
        /// Details becomes dbo.[Order Details]; other parts are kept as given.
        /// </summary>
        static public string EnclosedString(string s)
        {
            string[] split = s.Split('.');
            string replaced = "";
            foreach (string _s in split)
            {
                if (_s.IndexOfAny(new char[] { ' ', ',', '-' }) != -1)
                {
                    replaced += "[" + _s + "].";
                }
                else
                {
                    replaced += _s + ".";
                }
            }
            // Parts that were already bracketed and contain such a character get doubled brackets
            // above, which these replacements collapse: [Order Details] becomes [[Order Details]]
            // and then [Order Details].
            replaced = replaced.Replace("[[", "[");
            replaced = replaced.Replace("]]", "]");
            // Removes the dot left after the last part, along with any leading or trailing dots of
            // the input.
            replaced = replaced.Trim('.');
            return replaced;
        }

        /// <summary>
        /// Gets a list of tables in the current database
        /// </summary>
        /// <returns>array of table names</returns>
        static public string[] Tables(string connectionString)
        {
            // The connect timeout is set to the same settings value as the command timeout; the
            // adapter opens and closes its own connection during Fill.
            connectionString = connectionString.TrimEnd(';') + ";Connection Timeout=" + Settings.SQLServerCommandTimeOut.ToString();
            SqlDataAdapter ad = new SqlDataAdapter("select TABLE_SCHEMA, TABLE_NAME from INFORMATION_SCHEMA.TABLES where TABLE_TYPE='BASE TABLE' ORDER BY TABLE_SCHEMA, TABLE_NAME", connectionString);
            ad.SelectCommand.CommandTimeout = Settings.SQLServerCommandTimeOut;
            DataTable dt = new DataTable("Tables");
            ad.Fill(dt);
            // Only the array's length is read here, as the row count that bounds the loop.
            string[] tables = new string[dt.Rows.Count];
            string tableNames = "";
            for (int i = 0; i < tables.Length; i++ )
            {
                // Exclusion tests only the bare table name, so a pattern cannot select a schema.
                if (Include(Settings.ExcludeTables, dt.Rows[i]["TABLE_NAME"].ToString()))
                {
                    // Kept tables are appended as enclosed schema.name entries, each followed by a
                    // pipe, e.g. dbo.[Order Details]|.
                    tableNames = tableNames + EnclosedString((string)dt.Rows[i]["TABLE_SCHEMA"]) + "." + EnclosedString((string)dt.Rows[i]["TABLE_NAME"]) + "|";
                }
            }
            
            ad.Dispose();
            tableNames = tableNames.Trim('|');
            // Empty entries are dropped, so when nothing is kept the result is an empty array
            // rather than one empty string.
            return tableNames.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Gets a list of views in the current database
        /// </summary>
        /// <returns>array of view names</returns>
        static public string[] Views(string connectionString)
        {
            // Same steps as Tables, for views, filtered by Settings.ExcludeViews on the bare view
            // name.
            connectionString = connectionString.TrimEnd(';') + ";Connection Timeout=" + Settings.SQLServerCommandTimeOut.ToString();
            SqlDataAdapter ad = new SqlDataAdapter("select TABLE_SCHEMA, TABLE_NAME from INFORMATION_SCHEMA.TABLES where TABLE_TYPE='VIEW' ORDER BY TABLE_SCHEMA, TABLE_NAME", connectionString);
            ad.SelectCommand.CommandTimeout = Settings.SQLServerCommandTimeOut;
            DataTable dt = new DataTable("Views");
            ad.Fill(dt);
            string[] views = new string[dt.Rows.Count];
            string viewNames = "";
            for (int i = 0; i < views.Length; i++)
            {
                if (Include(Settings.ExcludeViews, dt.Rows[i]["TABLE_NAME"].ToString()))
                {
                    viewNames = viewNames + EnclosedString((string)dt.Rows[i]["TABLE_SCHEMA"]) + "." + EnclosedString((string)dt.Rows[i]["TABLE_NAME"]) + "|";
                }
            }

            viewNames = viewNames.Trim('|');
            return viewNames.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Gets a list of StoredProcedures in the current database - Ignores system procedures
        /// </summary>
        /// <returns>array of SP names</returns>
        static public string[] StoredProcedures(string connectionString)
        {
            connectionString = connectionString.TrimEnd(';') + ";Connection Timeout=" + Settings.SQLServerCommandTimeOut.ToString();
            // The query leaves out names starting sp_ or dt_ before Settings.ExcludeProcs is
            // applied to ROUTINE_NAME.
            SqlDataAdapter ad = new SqlDataAdapter("select ROUTINE_SCHEMA, ROUTINE_NAME from INFORMATION_SCHEMA.ROUTINES where ROUTINE_TYPE='PROCEDURE' AND ROUTINE_NAME NOT LIKE 'sp_%' AND ROUTINE_NAME NOT LIKE 'dt_%' ORDER BY ROUTINE_SCHEMA, ROUTINE_NAME", connectionString);
            ad.SelectCommand.CommandTimeout = Settings.SQLServerCommandTimeOut;
            DataTable dt = new DataTable("Stored Procedures");
            ad.Fill(dt);
            string[] procs = new string[dt.Rows.Count];
            string procNames = "";
            for (int i = 0; i < procs.Length; i++)
            {
                if (Include(Settings.ExcludeProcs, dt.Rows[i]["ROUTINE_NAME"].ToString()))
                {
                    procNames = procNames + EnclosedString((string)dt.Rows[i]["ROUTINE_SCHEMA"]) + "." + EnclosedString((string)dt.Rows[i]["ROUTINE_NAME"]) + "|";
                }
            }

            procNames = procNames.Trim('|');
            return procNames.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion
    }

    /// <summary>
    /// Schema description of one table built by GetTable; Columns follows sp_help order and
    /// LinkedTables holds one entry per foreign-key row.
    /// </summary>
    public class Table
    {
        public string Database;
        public string Name;
        public string Schema;
        public string PrimaryKey;
        public List<Column> Columns;
        public List<LinkedTable> LinkedTables;
        public Table(string _Schema, string _Name)
        {
            Schema = _Schema;
            Name = _Name;
            Columns = new List<Column>();
            LinkedTables = new List<LinkedTable>();
        }
    }
    /// <summary>
    /// Column list of a view built by GetView, which creates it with empty names and fills Schema,
    /// Name and Database from the first catalog row.
    /// </summary>
    public class View
    {
        public string Database;
        public string Name;
        public string Schema;
        public List<Column> Columns;
        public View(string _Schema, string _Name)
        {
            Schema = _Schema;
            Name = _Name;
            Columns = new List<Column>();
        }
    }
    /// <summary>
    /// One column of a Table or View; Precision, Scale and Radix stay null unless the catalog
    /// reports them.
    /// </summary>
    public class Column
    {
        public string Name;
        public string DataType;
        public string Alias;
        public int Length;
        public int? Precision = null;
        public int? Scale = null;
        public int? Radix = null;
        public Boolean Nullable;
        public Boolean HasDefault;
        public Boolean Identity;
        public Boolean PrimaryKey;
        public Boolean IsForeignKey;
        public Boolean Computed;
        /// <summary>
        /// Holds the Table or View passed to the constructor, typed as object so either fits;
        /// callers must cast it to use it.
        /// </summary>
        public object Owner;

        public Column(string _name, ref Table _owner)
        {
            Name = _name;
            Owner = _owner;
        }

        public Column(string _name, ref View _owner)
        {
            Name = _name;
            Owner = _owner;
        }
    }
    /// <summary>
    /// One foreign key: SourceColumn on the owning table points to TargetColumn of TargetTable, an
    /// enclosed schema.name, while DisplayColumn and its type are what GetDisplayColumn chose to
    /// show for the referenced row.
    /// </summary>
    public class LinkedTable
    {
        public string SourceColumn;
        public string TargetTable;
        public string TargetColumn;
        public string DisplayColumn;
        public string DisplayColumnDataType;
    }
    /// <summary>
    /// Signature of one stored procedure built by GetProcedure; Parameters follows the order
    /// sp_sproc_columns returns.
    /// </summary>
    public class Procedure
    {
        public string Database;
        public string Name;
        public string Schema;
        public string PrimaryKey;
        public List<Parameter> Parameters;
        public List<LinkedTable> LinkedTables;
        public Procedure(string Schema, string Name)
        {
            this.Schema = Schema;
            this.Name = Name;
            Parameters = new List<Parameter>();
            LinkedTables = new List<LinkedTable>();
        }
    }
    /// <summary>
    /// One row of sp_sproc_columns, with Proc pointing back to the Procedure that lists it.
    /// </summary>
    public class Parameter
    {
        public string Name;
        public string DataType;
        public int Length;
        public int? Precision = null;
        public int? Scale = null;
        public int? Radix = null;
        public string DefaultValue = "";
        public Boolean Nullable;
        public Boolean HasDefault;
        public Boolean IsForeignKey;
        public ParamDirection Direction;
        public Procedure Proc;
        public Parameter(string _name, ref Procedure _proc)
        {
            Name = _name;
            Proc = _proc;
        }
    }
