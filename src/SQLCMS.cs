/*
 * Web service behind the CMS installer. Its web methods list servers, databases, tables and
 * columns, and they check and save the connection, mail and login settings. The other members turn
 * discovered tables, views and stored procedures into XML configuration entries, database Insert
 * and Update procedures, and JavaScript configuration text. Shared state lives in three places:
 * the static Settings object, the XML configuration files under the web directory, and
 * CMSConfiguration's cache, whose entries LoadObject and RemoveObject remove after each file
 * change. Call order matters: SaveSettings1 stores the connection string and procedure prefix that
 * the table, procedure and role code reads later, and SaveSettings2 stores the role query that
 * WriteRolesFile runs.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Web.Services;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
/// <summary>
/// Methods for installation and setup
/// </summary>
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBindingAttribute(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class SQLCMS : System.Web.Services.WebService
{
    /// <summary>
    /// Line break placed between elements of the generated XML fragments and between lines of
    /// generated SQL text. Its length is also subtracted when trailing text is cut off, as in the
    /// where clause of CreateUpdateProc.
    /// </summary>
    private string NL = Environment.NewLine;

    public SQLCMS()
    {
    }

    /// <summary>
    /// Permits access to setup methods
    /// </summary>
    #region Setup methods

    public bool CanAccess
    {
        // Access holds only while SetupLog.txt is absent from the XML folder under the web
        // directory. Once that file exists, every web method that checks this property answers
        // with the translated accessdenied text instead of doing its work.
        get
        {
            //checks if the setup is still running
            return !File.Exists(ApplicationObject.WebDirectory + "\\XML\\SetupLog.txt");
        }
    }

    /// <summary>
    /// Gets a list of tables available in the selected datasource
    /// </summary>
    /// <returns>An array with the list of table names </returns>
    [WebMethod]
    public string[] GetTables()
    {
        // On denial the result keeps its array shape, with the translated message as its only
        // element.
        if (!CanAccess)
            return new string[] { Trans.T("accessdenied") };


        // Uses the connection string held in Settings, which SaveSettings1 sets. Array.Sort then
        // orders the names with the default string comparer.
        string[] tables = Discovery.Tables(Settings.SQLConnectionString);
        Array.Sort(tables);
        return (tables);
    }

    /// <summary>
    /// Gets a list of columns for the selected table
    /// </summary>
    /// <param name="TableName">Name of the selected table</param>
    /// <returns>An array of column names with the selected table</returns>
    [WebMethod]
    public string[] GetColumns(string TableName)
    {
        if (!CanAccess)
            return new string[] { Trans.T("accessdenied") };


        // The table name is looked up through Discovery.GetView, and only the Columns of the
        // returned object are read.
        View T = Discovery.GetView(TableName);
        string ret = "";

        // Names are joined with '|' and split again below. For example, columns Id and Name give
        // "Id|Name|", which is trimmed to "Id|Name" and split into {"Id","Name"}.
        foreach (Column c in T.Columns)
            ret += c.Name + "|";

        ret = ret.Trim(new char[] { '|' }); ;

        // With no columns the joined string is empty, and Split yields one empty string, so the
        // result has a single "" element rather than none.
        string[] temp = ret.Split(new char[] { '|' });

        Array.Sort(temp);

        return (temp);
    }

    /// <summary>
    /// Gets all available datasources
    /// </summary>
    /// <returns>An HTML list of datasources available</returns>
    [WebMethod]
    public string GetSQLDataSources()
    {
        string[] ServerList;
        try
        {
            // Any exception while enumerating data sources is reported as the translated
            // localserversfailed text in place of the HTML list.
            ServerList = Discovery.GetSqlDataSources();
        }
        catch (Exception)
        {
            return ( Trans.T("localserversfailed"));
        }

        // Builds an unordered list where each server name becomes an anchor. Its onclick script
        // writes the anchor text into txtServer and hides INSTALLER.dialog.
        string SourceList = "<ul>";

        foreach (string s in ServerList)
            SourceList += "<li><a onclick=\"GEID('txtServer').value=this.innerText;INSTALLER.dialog.hide();\" style=\"cursor:pointer\">" + s + "</a></li>";

        SourceList += "</ul>";
        return (SourceList);
    }

    /// <summary>
    /// Gets the valid databases for a selected datasource
    /// </summary>
    /// <param name="Server">The selected datasource</param>
    /// <param name="AuthenticationMode">Authentication mode for the connection (Windows/SQL)</param>
    /// <param name="Username">SQL username</param>
    /// <param name="Password">SQL Password</param>
    /// <returns>An HTML list with the database names available in the datasource</returns>
    [WebMethod]
    public string GetSQLDatabases(string Server, string AuthenticationMode, string Username, string Password)
    {
        if (!CanAccess)
            return Trans.T("accessdenied");

        // Starts from a SQL-authentication builder that carries the supplied user and password.
        // Any AuthenticationMode other than exactly "SQL" (case-sensitive) replaces it with a
        // trusted-connection builder that keeps only the server.
        SqlConnectionStringBuilder Builder = new SqlConnectionStringBuilder { DataSource = Server, UserID = Username, Password = Password };

        if (AuthenticationMode != "SQL")
            Builder = new SqlConnectionStringBuilder("persist security info=False;packet size=4096;Trusted_Connection=Yes") { DataSource = Server };

        string[] DatabaseList;
        try
        {
            // The connection string has no initial catalog, and 10 is passed through as
            // Discovery.GetDatabases' second argument. A login or network exception becomes the
            // translated localdatabasesfailed text.
            DatabaseList = Discovery.GetDatabases(Builder.ConnectionString, 10);

        }
        catch (Exception)
        {
            return( Trans.T("localdatabasesfailed"));
        }

        // Same list format as GetSQLDataSources, except that the onclick script fills
        // txtDatabaseName.
        string SourceList = "<ul>";

        foreach (string s in DatabaseList)
            SourceList += "<li><a onclick=\"GEID('txtDatabaseName').value=this.innerText;INSTALLER.dialog.hide();\" style=\"cursor:pointer\">" + s + "</a></li>";

        SourceList += "</ul>";
        return (SourceList);
    }

    /// <summary>
    /// Saves the initial settings for the CMS
    /// </summary>
    /// <param name="ProjectName">Name of the CMS</param>
    /// <param name="Language">Language for the CMS</param>
    /// <param name="DateFormat">Date format</param>
    /// <param name="TimeZoneOffset">Lgal Time Zone</param>
    /// <param name="Currency">Currency abbreviation</param>
    /// <param name="StoredProcPrefix">String to preceed procedures created by the CMS</param>
    /// <param name="SMTPServer">Outgoing SMTP Server name</param>
    /// <param name="SMTPPort">SMTP Port</param>
    /// <param name="SMTPUsername">SMTP Username (If applicable)</param>
    /// <param name="SMTPPassword">SMTP Password (If applicable)</param>
    /// <param name="EmailAddress">Email reports are to be sent to</param>
    /// <param name="ConnectMode">Form (0) or Connection String (1) connection mode</param>
    /// <param name="ServerType">Such as MSSQL, MYSQL,POSTGREESQL</param>
    /// <param name="SQLServer">Name of the datasource</param>
    /// <param name="AuthenticationMode">Authentication mode for the connection (Windows/SQL)</param>
    /// <param name="SQLUsername">SQL Username</param>
    /// <param name="SQLPassword">SQL Password</param>
    /// <param name="SQLDatabaseName">Name of the database</param>
    /// <param name="SQLConnectionString">Connection string for the datasource</param>
    /// <param name="ExcludeTables">Regular Expression for excluding tables</param>
    /// <param name="ExcludeViews">Regular Expression for excluding views</param>
    /// <param name="ExcludeProcs">Regular Expression for excluding stored procedures</param>
    /// <returns>An array of errors, or OK if successful</returns>
    [WebMethod]
    public string[] SaveSettings1(string ProjectName, string Language, string DateFormat, string TimeZoneOffset, string Currency,
    string StoredProcPrefix, string SMTPServer, string SMTPPort, string SMTPUsername,
    string SMTPPassword, string EmailAddress,int ConnectMode, string ServerType, string SQLServer, string AuthenticationMode,
    string SQLUsername, string SQLPassword, string SQLDatabaseName, string SQLConnectionString,
    string ExcludeTables, string ExcludeViews, string ExcludeProcs)
    {
        if (!CanAccess)
            return new string[] { Trans.T("accessdenied") };

        // Only these fields are trimmed. The SMTP values, language, date format, exclusion
        // patterns and time zone text are used as received. Trimming SQLPassword means spaces
        // around a password are dropped before any connection string is built.
        ProjectName = ProjectName.Trim();
        Currency = Currency.Trim();
        StoredProcPrefix = StoredProcPrefix.Trim();
        ServerType = ServerType.Trim();
        SQLServer = SQLServer.Trim();
        SQLUsername = SQLUsername.Trim();
        SQLPassword = SQLPassword.Trim();
        SQLDatabaseName = SQLDatabaseName.Trim();
        SQLConnectionString = SQLConnectionString.Trim();
        // Validation messages collect in one '|'-delimited string, which is split into the
        // returned array only if any were added. The caller therefore sees every problem at once,
        // not just the first.
        string Errors = "";

        try
        {
            // Constructing a Regex only checks that the pattern parses. The object is discarded,
            // and the raw pattern text is what gets saved. An empty pattern parses and passes.
            Regex re = new Regex(ExcludeTables);
        }
        catch (Exception)
        {
            Errors += Trans.T("regextables") + "|";
        }

        try
        {
            Regex re = new Regex(ExcludeViews);
        }
        catch (Exception)
        {
            Errors += Trans.T("regexviews") + "|";
        }

        try
        {
            Regex re = new Regex(ExcludeProcs);
        }
        catch (Exception)
        {
            Errors += Trans.T("regexprocs") + "|";
        }

        // Starting values for the out parameters. TryParse overwrites them even on failure, but a
        // failed parse adds an error, so saved values only ever come from successful parses.
        int SMTPPortNum = 25;
        double TZO = 0;

        if (ProjectName == "")
            Errors += Trans.T("enternamecms") + "|";

        if (Currency == "")
            Errors += Trans.T("defaultcurrency") + "|";

        if (StoredProcPrefix == "")
            Errors += Trans.T("enterprocedureprefix") + "|";

        // The port text must parse as an Int32. Because the parsed number is saved as text later,
        // " 587 " is stored as "587".
        if (!Int32.TryParse(SMTPPort, out SMTPPortNum))
            Errors += Trans.T("numericport") + "|";

        // The offset is a double, so fractional zones such as "5.5" parse. Parsing follows the
        // server's current culture, which decides the accepted decimal separator.
        if (!double.TryParse(TimeZoneOffset, out TZO))
            Errors += Trans.T("invalidtimezoneoffset") + "|";

        // ConnectMode 0 builds the connection string from the separate form fields. Any other
        // value expects a ready-made string in SQLConnectionString.
        if (ConnectMode == 0)
        {
            // && binds tighter than ||, so the test reads: server empty, or database empty, or
            // (SQL authentication or a non-MSSQL server) together with an empty username or
            // password. For example, MSSQL with Windows authentication and blank credentials
            // passes, while MYSQL with a blank password fails.
            if (SQLServer == "" || SQLDatabaseName == "" || (AuthenticationMode == "SQL" || ServerType != "MSSQL") && (SQLUsername == "" || SQLPassword == ""))
                Errors += Trans.T("completeallfields")+"|";
            else
            {
                // Only MSSQL and MYSQL rebuild the string. For any other ServerType, the trimmed
                // SQLConnectionString passed in is kept as it is.
                switch (ServerType)
                {
                    case "MSSQL":

                        // For SQL authentication the builder holds the credentials. Otherwise it
                        // is replaced by a trusted-connection builder. Server, catalog and a
                        // 10-second ConnectTimeout are then set on whichever builder remains.
                        SqlConnectionStringBuilder Builder = new SqlConnectionStringBuilder { UserID = SQLUsername, Password = SQLPassword };
                        if (AuthenticationMode != "SQL")
                            Builder = new SqlConnectionStringBuilder("persist security info=False;packet size=4096;Trusted_Connection=Yes");

                        Builder.DataSource = SQLServer;
                        Builder.InitialCatalog = SQLDatabaseName;
                        Builder.ConnectTimeout = 10;
                        SQLConnectionString = Builder.ConnectionString;


                        break;
                    case "MYSQL":

                        // A generic DbConnectionStringBuilder formats the Server, Database, Uid
                        // and Pwd pairs, quoting values where connection string syntax requires
                        // it.
                        SQLConnectionString = new System.Data.Common.DbConnectionStringBuilder { { "Server", SQLServer }, { "Database", SQLDatabaseName },
                        { "Uid", SQLUsername }, { "Pwd", SQLPassword } }.ConnectionString;

                        break;
                }
            }
        }

        else
            if (SQLConnectionString == "")
                Errors += Trans.T("enterconnectionstring")+"|";

        // Trimming '|' removes the delimiter left after the last message. For example, "A|B|"
        // becomes {"A","B"}.
        if (Errors != "")
        {
            Errors = Errors.Trim(new char[] { '|' });
            return Errors.Split(new char[] { '|' });
        }


        bool CanConnect = false;

        try
        {
           
                // A connection failure that throws is returned with the exception message
                // appended. A false result without an exception falls through to the
                // couldnotconnect reply at the end.
                CanConnect = Discovery.CanConnect(ServerType, SQLConnectionString);
        }
        catch(Exception ex)
        {
            return new string[] { Trans.T("sql_connect_error")+": " + ex.Message };
        }
        if (CanConnect)
        {
            // Generated Insert and Update procedures are named with this prefix (see
            // CreateUpdateProc), so the prefix must not begin any existing procedure name.
            string[] currentProcedures = Discovery.StoredProcedures(SQLConnectionString);

            //ensure the prcedure prefix is not already in use
            foreach (string p in currentProcedures)
            {
                string tempP = p;

                // Everything up to the first '.' is removed as the schema. For example,
                // "dbo.cms_GetUser" becomes "cms_GetUser", which prefix "cms_" rejects. StartsWith
                // here is case-sensitive.
                if (tempP.IndexOf(".") != -1)
                    tempP = tempP.Substring(tempP.IndexOf(".") + 1);

                if (tempP.StartsWith(StoredProcPrefix))
                {
                    return new string[] { Trans.T("prefix_exist_error") };
                }
            }

            // From here on, values are assigned to Settings in memory only. They reach disk
            // through Settings.Save below, so an early return after the mail test leaves them
            // changed in memory but unsaved.
            Settings.ProjectName = ProjectName;
            Settings.Language = Language;
            Settings.Currency = Currency;
            Settings.ProcedurePrefix = StoredProcPrefix;
            Settings.SMTPServer = SMTPServer;
            Settings.SMTPUsername = SMTPUsername;
            Settings.SMTPPassword = SMTPPassword;
            // The port is stored as the text of the parsed number, not the text as typed.
            Settings.SMTPPort = SMTPPortNum.ToString();
            Settings.AdminEmail = EmailAddress;
            Settings.TimeZoneOffset = TZO;

            // A test mail is sent only when an SMTP server is set, with the admin address in both
            // address arguments. Any error text stops the save and is put into the email_smtperror
            // message in place of [ERROR].
            if (Settings.SMTPServer.Trim() != "")
            {
                string Error = "";
                Mailer.SendHTMLEmail(Settings.AdminEmail, Settings.AdminEmail, Trans.T("email_testmessage"), Trans.T("email_testsubject"), out Error);
                if (Error != "")
                {
                    return new string[] { Trans.T("email_smtperror").Replace("[ERROR]", Error) };
                }
            }

            // Reporting is switched on exactly when an SMTP server is configured.
            Settings.Reporting.Active = Settings.SMTPServer.Trim() != "";

            Settings.SQLMode = ConnectMode;

            Settings.SQLServerName = SQLServer;
            Settings.SQLServerUsername = SQLUsername;
            Settings.SQLServerPassword = SQLPassword;
            Settings.SQLServerDatabase = SQLDatabaseName;
            Settings.SQLConnectionString = SQLConnectionString;
            Settings.ExcludeProcs = ExcludeProcs;
            Settings.ExcludeTables = ExcludeTables;
            Settings.ExcludeViews = ExcludeViews;
            Settings.DateFormat = DateFormat;

            // SqlConnection parses the string without opening it. Database then reports its
            // initial catalog, which for the MSSQL form path is SQLDatabaseName.
            SqlConnection cn = new SqlConnection(Settings.SQLConnectionString);
            Settings.DatabaseName = cn.Database;

            try
            {
                // Any failure to write the settings is reported as a permissions problem, whatever
                // the actual exception was.
                Settings.Save();
            }
            catch (Exception )
            {
                return new string[] { Trans.T("write_permissions") };
            }

            return new string[] { "OK" };
        }
        else
            return new string[] { Trans.T("couldnotconnect") };

    }

    /// <summary>
    /// Saves settings for user authentication
    /// </summary>
    /// <param name="UserMode">Database ( 1 ) or Login ( 0 ) based security</param>
    /// <param name="UsernameLogin">Username for login</param>
    /// <param name="PasswordLogin">Password for login</param>
    /// <param name="UserTable">Database table containing username and password</param>
    /// <param name="UserIDColumn">Column containing userid</param>
    /// <param name="UsernameColumn">Column containing username</param>
    /// <param name="PasswordColumn">Column containing password</param>
    /// <param name="RoleTable">Table with available roles</param>
    /// <param name="RoleIDColumn">Column containing roleID</param>
    /// <param name="RoleNameColumn">Column containing rolename</param>
    /// <param name="SecurityMode">User group(0) or role(1) based assignement</param>
    /// <param name="UsergroupIDColumn">(User group based) Column containing the users usergroup id </param>
    /// <param name="RoleMapTable">Role based column containing a table containing users and their roles</param>
    /// <param name="RoleMapUserIDColumn">Role based column containing the users id</param>
    /// <param name="RoleMapRoleIDColumn">Role based column containing the roleid</param>
    /// <returns>An array of errors, or OK if successful</returns>
    [WebMethod]
    public string[] SaveSettings2(int UserMode, string UsernameLogin, string PasswordLogin,
    string UserTable, string UserIDColumn, string UsernameColumn, string PasswordColumn,
    string RoleTable, string RoleIDColumn, string RoleNameColumn,
    int SecurityMode, string UsergroupIDColumn,
    string RoleMapTable, string RoleMapUserIDColumn, string RoleMapRoleIDColumn)
    {
        if (!CanAccess)
            return new string[] { Trans.T("accessdenied") };

        string Errors = "";

        // Only the login credentials are trimmed; table and column names are used as sent.
        UsernameLogin = UsernameLogin.Trim();
        PasswordLogin = PasswordLogin.Trim();

        // UserMode 0 uses one fixed username and password. UserMode 1 maps users and roles onto
        // existing database tables. Any other UserMode skips every check and still saves
        // UserConfig below.
        switch (UserMode)
        {
            case 0:
                if (UsernameLogin == "" || PasswordLogin == "")
                    Errors += Trans.T("enterusernamepassword") + "|";
                break;
            case 1:
                // A value of "-1" in any of these fields counts as not selected.
                if (UserTable == "-1" || UserIDColumn == "-1" || PasswordColumn == "-1" || RoleTable == "-1" || RoleIDColumn == "-1" || RoleNameColumn == "-1")
                    Errors += Trans.T("configuretableusersroles") + "|";

                // SecurityMode 0 takes each user's role from a group column on the user table, and
                // SecurityMode 1 goes through a separate mapping table. Other values add no check
                // here, and the query below then takes the mapping-table branch.
                switch (SecurityMode)
                {
                    case 0:
                        if (UsergroupIDColumn == "-1")
                            Errors += Trans.T("selectusergroupcolumn") + "|";
                        break;

                    case 1:
                        if (RoleMapTable == "-1" || RoleMapUserIDColumn == "-1" || RoleMapRoleIDColumn == "-1")
                            Errors += Trans.T("configurerolemapping") + "|";
                        break;

                }

                // Queries are built only when every check passed, so Settings gets no queries from
                // a partly configured form.
                if (Errors == "")
                {
                    // With SecurityMode 0, users Users(Id, Login, Pwd, GroupId) and roles
                    // Roles(RoleId, RoleName) give: SELECT A.[Id] AS CMS_USERID, B.[RoleName] AS
                    // CMS_ROLE FROM <Users> A JOIN <Roles> B ON B.[RoleId]=A.[GroupId] WHERE
                    // A.[Login]=@Username AND A.[Pwd]=@Password. Columns go through BracketName
                    // and tables through Discovery.EnclosedString.
                    string DBLoginQuery = "SELECT A." + BracketName(UserIDColumn) + " AS CMS_USERID";
                    DBLoginQuery += ", B." + BracketName(RoleNameColumn) + " AS CMS_ROLE";
                    DBLoginQuery += " FROM " + Discovery.EnclosedString(UserTable) + " A ";

                    if (SecurityMode == 0)
                    {
                        DBLoginQuery += " JOIN " + Discovery.EnclosedString(RoleTable) + " B ON B." + BracketName(RoleIDColumn) + "=A." + BracketName(UsergroupIDColumn);
                    }
                    else
                    {
                        // Mapping branch: users join map table C on the user id, and C joins role
                        // table B on the role id. A user with several mapped roles therefore
                        // returns one row per role.
                        DBLoginQuery += " JOIN " + Discovery.EnclosedString(RoleMapTable) + " C ON C." + BracketName(RoleMapUserIDColumn) + "=A." + BracketName(UserIDColumn);
                        DBLoginQuery += " JOIN " + Discovery.EnclosedString(RoleTable) + " B ON B." + BracketName(RoleIDColumn) + "=C." + BracketName(RoleMapRoleIDColumn);
                    }

                    // The values a user enters reach the query only as the @Username and @Password
                    // parameters; only identifiers are written into the text.
                    DBLoginQuery += " WHERE A." + BracketName(UsernameColumn) + "=@Username AND A." + BracketName(PasswordColumn) + "=@Password";

                    // Each query is stored HTML-encoded, so characters such as '<' and '&' are
                    // held as entities in Settings.
                    Settings.DBLoginQuery = HttpUtility.HtmlEncode(DBLoginQuery);

                    // Role list query: every role name aliased CMS_ROLENAME, in ascending order.
                    // WriteRolesFile reads that column by this name.
                    string DBRoleQuery = "SELECT A." + BracketName(RoleNameColumn) + " AS CMS_ROLENAME FROM " + Discovery.EnclosedString(RoleTable) + " A ORDER BY CMS_ROLENAME ASC";
                    Settings.DBRoleQuery = HttpUtility.HtmlEncode(DBRoleQuery);

                    // Password lookup for one username, returned under the alias PASSWORD.
                    string DBPasswordQuery = "SELECT " + BracketName(PasswordColumn) + " AS PASSWORD FROM " + Discovery.EnclosedString(UserTable) + " WHERE " + BracketName(UsernameColumn) + "=@Username";
                    Settings.DBPasswordQuery = HttpUtility.HtmlEncode(DBPasswordQuery);


                }
                break;
        }

        if (Errors != "")
        {
            Errors = Errors.Trim(new char[] { '|' });
            return Errors.Split(new char[] { '|' });
        }

        // Every UserConfig field is overwritten with the submitted values, including fields that
        // the chosen mode does not use.
        Settings.UserConfig.PasswordColumn = PasswordColumn;
        Settings.UserConfig.PasswordLogin = PasswordLogin;
        Settings.UserConfig.RoleIDColumn = RoleIDColumn;
        Settings.UserConfig.RoleMapRoleIDColumn = RoleMapRoleIDColumn;
        Settings.UserConfig.RoleMapTable = RoleMapTable;
        Settings.UserConfig.RoleMapUserIDColumn = RoleMapUserIDColumn;
        Settings.UserConfig.RoleNameColumn = RoleNameColumn;
        Settings.UserConfig.RoleTable = RoleTable;
        Settings.UserConfig.SecurityMode = SecurityMode;
        Settings.UserConfig.UsergroupIDColumn = UsergroupIDColumn;
        Settings.UserConfig.UserIDColumn = UserIDColumn;
        Settings.UserConfig.UserMode = UserMode;
        Settings.UserConfig.UsernameColumn = UsernameColumn;
        Settings.UserConfig.UsernameLogin = UsernameLogin;
        Settings.UserConfig.UserTable = UserTable;

        // Unlike in SaveSettings1, an exception from Save here is not caught and leaves the web
        // method.
        Settings.Save();

        return new string[] { "OK" };
    }

    /// <summary>
    /// Encloses a column name in brackets, doubling any closing bracket within it
    /// </summary>
    /// <param name="name">Column name</param>
    /// <returns>The bracketed column name</returns>
    private static string BracketName(string name)
    {
        // Doubling ']' keeps a name that contains it inside the brackets. For example, "a]b"
        // becomes "[a]]b]", and null becomes "[]".
        return "[" + (name ?? "").Replace("]", "]]") + "]";
    }
#endregion

    /// <summary>
    /// Loads an XML Object
    /// </summary>
    /// <param name="ObjectType">TABLE/VIEW/PROCEDURE</param>
    /// <param name="ObjectName">Name of the procedure</param>
    /// <returns>OK or an error</returns>
    public string LoadObject(string ObjectType, string ObjectName)
    {
        // Each case regenerates the object's XML fragment, then replaces the matching entry in its
        // configuration file or appends a new one. It then saves the file and removes the cached
        // configuration. Warnings come back prefixed "WARNING: ", an exception gives "ERROR: "
        // plus its message, and a clean run gives "OK".
        string Warning = "";
        try
        {


            bool Found = false;
            string warnings = "";

            // ObjectType is compared case-insensitively. An unknown type matches no case, and the
            // method returns "OK" without touching any file.
            switch (ObjectType.ToLower())
            {
                case "table":
                    Table T = Discovery.GetTable(ObjectName);
                    string s = XMLTABLE(T, out warnings);
                    XmlDocument tdoc = new XmlDocument();
                    tdoc.Load(ApplicationObject.WebDirectory + "\\XML\\TableConfiguration.config");
                    // The document's last child is taken as the list node, which skips an XML
                    // declaration or comments placed before the root element.
                    XmlNode tconfigList = tdoc.ChildNodes[tdoc.ChildNodes.Count - 1];

                    foreach (XmlNode cnode in tconfigList)
                    {
                        // ChildNodes[1] is each entry's second element, which in XMLTABLE output
                        // is TableName, right after Database. The key is built from the schema and
                        // name, each passed separately through EnclosedString and joined with a
                        // dot.
                        if (cnode.ChildNodes[1].InnerText == Discovery.EnclosedString(T.Schema) + "." + Discovery.EnclosedString(T.Name))
                        {
                            // Replacing InnerXml keeps the existing Table element but swaps all of
                            // its content, so every value held in that entry is replaced by
                            // freshly generated ones.
                            cnode.InnerXml = s;
                            Found = true;
                            break;
                        }
                    }

                    if (!Found)
                    {
                        XmlNode n = tdoc.ChildNodes[tdoc.ChildNodes.Count - 1];
                        // Appending to InnerXml reparses the whole list, with the new Table
                        // element at the end.
                        n.InnerXml += "<Table>" + s + "</Table>";
                    }

                    tdoc.Save(ApplicationObject.WebDirectory + "\\XML\\TableConfiguration.config");

                    // The cache entry is removed before the lookup below, so the lookup is not
                    // served the table configurations cached before this save.
                    CMSConfiguration.GlobalCache.Remove("TableConfigurations");
                    // First throws when no entry's TableName equals ObjectName exactly. The catch
                    // then turns that into an ERROR reply, even though the file has already been
                    // saved.
                    TableConfigurationsTable _t = CMSConfiguration.TableConfigurations.Table.First(p => p.TableName == ObjectName);
                    // Both procedures are regenerated from the stored configuration, so they
                    // follow its column flags. Each one drops its previous procedure first.
                    CreateUpdateProc(_t);
                    CreateInsertProc(_t);

                    if (warnings != "")
                        Warning = "WARNING: " + warnings;

                    break;
                case "procedure":
                    Procedure P = Discovery.GetProcedure(ObjectName);
                    // Every table in the database is loaded as a candidate lookup table, in sorted
                    // name order, so lookup entries come out alphabetically by table.
                    string[] tlist = Discovery.Tables(Settings.SQLConnectionString);

                    Array.Sort(tlist);
                    List<Table> tables = new List<Table>();

                    // Blank names are skipped before Discovery.GetTable is called.
                    foreach (string t in tlist)
                        if (t.Trim() != "")
                            tables.Add(Discovery.GetTable(t));

                    string pr = XMLPROC(P, tables, out warnings);
                    if (warnings != "")
                        Warning = "WARNING: " + warnings;
                    XmlDocument pdoc = new XmlDocument();
                    pdoc.Load(ApplicationObject.WebDirectory + "\\XML\\ProcedureConfiguration.config");
                    XmlNode pconfigList = pdoc.ChildNodes[pdoc.ChildNodes.Count - 1];

                    foreach (XmlNode pnode in pconfigList)
                    {
                        // Same match-or-append step as the table case, keyed on ProcName, the
                        // second element XMLPROC writes.
                        if (pnode.ChildNodes[1].InnerText == Discovery.EnclosedString(P.Schema) + "." + Discovery.EnclosedString(P.Name))
                        {
                            pnode.InnerXml = pr;
                            Found = true;
                            break;
                        }
                    }

                    if (!Found)
                    {
                        XmlNode n = pdoc.ChildNodes[pdoc.ChildNodes.Count - 1];
                        n.InnerXml += "<Proc>" + pr + "</Proc>";
                    }
                    pdoc.Save(ApplicationObject.WebDirectory + "\\XML\\ProcedureConfiguration.config");
                    CMSConfiguration.GlobalCache.Remove("ProcConfigurations");
                    break;
                case "view":
                    // Views follow the same match-or-append steps with ViewConfiguration.config
                    // and the ViewName key. No stored procedures are generated for views.
                    View V = Discovery.GetView(ObjectName);
                    string vs = XMLVIEW(V, out warnings);
                    if (warnings != "")
                        Warning = "WARNING: " + warnings;
                    XmlDocument vdoc = new XmlDocument();
                    vdoc.Load(ApplicationObject.WebDirectory + "\\XML\\ViewConfiguration.config");
                    XmlNode vconfigList = vdoc.ChildNodes[vdoc.ChildNodes.Count - 1];

                    foreach (XmlNode vnode in vconfigList)
                    {
                        if (vnode.ChildNodes[1].InnerText == Discovery.EnclosedString(V.Schema) + "." + Discovery.EnclosedString(V.Name))
                        {
                            vnode.InnerXml = vs;
                            Found = true;
                            break;
                        }
                    }

                    if (!Found)
                    {
                        XmlNode n = vdoc.ChildNodes[vdoc.ChildNodes.Count - 1];
                        n.InnerXml += "<View>" + vs + "</View>";
                    }
                    vdoc.Save(ApplicationObject.WebDirectory + "\\XML\\ViewConfiguration.config");
                    CMSConfiguration.GlobalCache.Remove("ViewConfigurations");
                    break;
            }

        }
        catch (Exception e)
        {
            // Any exception, such as a missing configuration file or a failed procedure creation,
            // replaces warning text already gathered with the error message.
            Warning = "ERROR: " + e.Message;
        }

        if (Warning == "")
            Warning = "OK";

        return (Warning);
    }

    /// <summary>
    /// Removes an XML Object from the configuration
    /// </summary>
    /// <param name="ObjectType">TABLE/VIEW/PROCEDURE</param>
    /// <param name="ObjectName">Name of the object to remove</param>
    /// <returns>OK or an error</returns>
    public string RemoveObject(string ObjectType, string ObjectName)
    {
        // Returns "OK" also when no entry matched, because the file is saved either way.
        string Message = "";
        try
        {

            switch (ObjectType.ToLower())
            {

                case "table":

                    XmlDocument tdoc = new XmlDocument();
                    tdoc.Load(ApplicationObject.WebDirectory + "\\XML\\TableConfiguration.config");
                    XmlNode tconfigList = tdoc.ChildNodes[tdoc.ChildNodes.Count - 1];

                    foreach (XmlNode tconfig in tconfigList)
                    {
                        // ObjectName is compared with the stored text as it is, with nothing
                        // enclosed here. Callers must pass the same form that LoadObject writes
                        // into the name element.
                        if (tconfig.ChildNodes[1].InnerText == ObjectName)
                        {
                            // The break ends the enumeration right after the node list is changed,
                            // so only the first matching entry is removed.
                            tconfigList.RemoveChild(tconfig);
                            break;
                        }
                    }

                    tdoc.Save(ApplicationObject.WebDirectory + "\\XML\\TableConfiguration.config");
                    CMSConfiguration.GlobalCache.Remove("TableConfigurations");
                    break;
                case "view":

                    XmlDocument vdoc = new XmlDocument();
                    vdoc.Load(ApplicationObject.WebDirectory + "\\XML\\ViewConfiguration.config");
                    XmlNode vconfigList = vdoc.ChildNodes[vdoc.ChildNodes.Count - 1];

                    foreach (XmlNode vconfig in vconfigList)
                    {
                        if (vconfig.ChildNodes[1].InnerText == ObjectName)
                        {
                            vconfigList.RemoveChild(vconfig);
                            break;
                        }
                    }

                    vdoc.Save(ApplicationObject.WebDirectory + "\\XML\\ViewConfiguration.config");
                    CMSConfiguration.GlobalCache.Remove("ViewConfigurations");
                    break;
                case "procedure":
                    XmlDocument pdoc = new XmlDocument();
                    pdoc.Load(ApplicationObject.WebDirectory + "\\XML\\ProcedureConfiguration.config");
                    XmlNode pconfigList = pdoc.ChildNodes[pdoc.ChildNodes.Count - 1];

                    foreach (XmlNode pconfig in pconfigList)
                    {
                        if (pconfig.ChildNodes[1].InnerText == ObjectName)
                        {
                            pconfigList.RemoveChild(pconfig);
                            break;
                        }
                    }

                    pdoc.Save(ApplicationObject.WebDirectory + "\\XML\\ProcedureConfiguration.config");
                    CMSConfiguration.GlobalCache.Remove("ProcConfigurations");
                    break;
            }

        }
        catch (Exception e)
        {
            Message = "ERROR: " + e.Message;
        }

        if (Message == "")
            Message = "OK";

        return (Message);
    }

    /// <summary>
    /// Creates an XML User Element
    /// </summary>
    /// <param name="_doc">The current XML Document</param>
    /// <param name="username">Username for the element</param>
    /// <param name="EncryptionKey">Encryption Key</param>
    /// <param name="password">Password for the element</param>
    /// <param name="Roles">An array of roles permitted to login with the account</param>
    /// <returns>A user element for the XML</returns>
    public XmlNode CreateUser(XmlDocument _doc, string username, string EncryptionKey, string password, string[] Roles)
    {
        // Nodes are created by the given document but never appended to it; the caller places the
        // returned element. Layout: User containing username, password (encrypted with
        // EncryptionKey) and userroles, which holds one role element per entry in Roles.
        XmlNode User = _doc.CreateNode(XmlNodeType.Element, "", "User", "");

        XmlNode Username = _doc.CreateNode(XmlNodeType.Element, "", "username", "");
        Username.InnerText = username;
        User.AppendChild(Username);

        XmlNode Password = _doc.CreateNode(XmlNodeType.Element, "", "password", "");
        // The password is stored as Base64 ciphertext from Encrypt rather than as plain text.
        Password.InnerText = Encrypt(password, EncryptionKey);
        User.AppendChild(Password);

        XmlNode userroles = _doc.CreateNode(XmlNodeType.Element, "", "userroles", "");
        foreach (string R in Roles)
        {
            XmlNode Role = _doc.CreateNode(XmlNodeType.Element, "", "role", "");
            Role.InnerText = R;
            userroles.AppendChild(Role);
        }
        User.AppendChild(userroles);


        return (User);
    }


    /// <summary>
    /// Encrypts a string
    /// </summary>
    /// <param name="clearText">Text to encrypt</param>
    /// <param name="Password">Encryption key</param>
    /// <returns>The encypted string</returns>
    public string Encrypt(string clearText, string Password)
    {
        // The UTF-16 little-endian bytes of the text are encrypted, so decrypting code must decode
        // with Encoding.Unicode to get the same string back.
        byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);

        // salt placeholder, set to the deployment's own value
        System.Security.Cryptography.PasswordDeriveBytes pdb = new System.Security.Cryptography.PasswordDeriveBytes(Password,
           System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));

        // Key and IV come from the same PasswordDeriveBytes stream: the first GetBytes call gives
        // 32 key bytes, and the next gives 16 IV bytes, so call order matters. The same password
        // and salt always give the same pair, and equal plaintexts give equal Base64 output.
        byte[] encryptedData = Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));

        return Convert.ToBase64String(encryptedData);
    }

    /// <summary>
    /// Encrypts a byte array with Rijndael
    /// </summary>
    /// <param name="clearData">Data to encrypt</param>
    /// <param name="Key">Encryption key</param>
    /// <param name="IV">Initialisation vector</param>
    /// <returns>The encrypted data</returns>
    private byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
    {
        // Rijndael.Create defaults to CBC mode with PKCS7 padding and a 128-bit block. The 32-byte
        // key selects a 256-bit key, and the 16-byte IV matches the block size.
        MemoryStream ms = new MemoryStream();

        System.Security.Cryptography.Rijndael alg = System.Security.Cryptography.Rijndael.Create();

        alg.Key = Key;
        alg.IV = IV;

        System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, alg.CreateEncryptor(),
           System.Security.Cryptography.CryptoStreamMode.Write);

        cs.Write(clearData, 0, clearData.Length);

        // Closing the CryptoStream writes the final padded block into the MemoryStream; reading ms
        // before this would miss it. ToArray still works on the closed MemoryStream.
        cs.Close();

        byte[] encryptedData = ms.ToArray();

        return encryptedData;
    }

    /// <summary>
    /// Writes the internal xml Roles file
    /// </summary>
    /// <param name="roles">An array of roles permitted to login with the account</param>
    public void WriteRolesFile(out string[] roles)
    {
        // Starts empty, so a UserMode other than 0 or 1, or a role query with no rows, writes a
        // Roles element with no children.
        roles = new string[0];

        if (Settings.UserConfig.UserMode == 0)
            roles = new string[] { "Admin" };

        if (Settings.UserConfig.UserMode == 1)
        {
            // Roles come from Settings.DBRoleQuery as stored by SaveSettings2. The finally closes
            // the connection even if the query throws, and the exception still propagates.
            SqlConnection cn = new SqlConnection(Settings.SQLConnectionString);
            string ReceivedRoles = "";
            try
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(Settings.DBRoleQuery, cn);
                cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
                SqlDataReader rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    // Role names are joined with commas and split again below, so each comma
                    // inside a name becomes '.' first. For example, "Sales, North" is written as
                    // "Sales. North".
                    ReceivedRoles += rdr["CMS_ROLENAME"].ToString().Replace(",", ".") + ",";
                }
                cmd.Dispose();
                cmd = null;
            }
            finally
            {
                cn.Close();
            }

            // Trim removes the comma after the last role. An empty result leaves roles as set
            // above.
            ReceivedRoles = ReceivedRoles.Trim(new char[] { ',' });

            if (ReceivedRoles != "")
                roles = ReceivedRoles.Split(new char[] { ',' });
        }

        XmlDocument _doc = new XmlDocument();

        XmlNode Rolenodes = _doc.CreateNode(XmlNodeType.Element, "", "Roles", "");

        // Each role becomes a Role element holding RoleName and an IsAdmin value of "true",
        // whichever mode supplied the names.
        foreach (string s in roles)
        {
            XmlNode Role = _doc.CreateNode(XmlNodeType.Element, "", "Role", "");

            XmlNode RoleName = _doc.CreateNode(XmlNodeType.Element, "", "RoleName", "");
            RoleName.InnerText = s;
            XmlNode IsAdmin = _doc.CreateNode(XmlNodeType.Element, "", "IsAdmin", "");
            IsAdmin.InnerText = "true";
            Role.AppendChild(RoleName);
            Role.AppendChild(IsAdmin);

            Rolenodes.AppendChild(Role);
        }

        _doc.AppendChild(Rolenodes);
        // Roles.config is overwritten completely on every call.
        _doc.Save(ApplicationObject.WebDirectory + "\\XML\\Roles.config");
    }


    /// <summary>
    /// Converts a Procedure and list of lookup tables into an XML Procedure Object for configuration
    /// </summary>
    /// <param name="_s">Procedure</param>
    /// <param name="_tables">Candidate lookup tables</param>
    /// <param name="Warning">Warnings raised while converting</param>
    /// <returns>The XML content of the procedure configuration</returns>
    public string XMLPROC(Procedure _s, List<Table> _tables, out string Warning)
    {
        // Fragment layout: Database, ProcName, DisplayName, Color, InMenu, Warning, Parameters,
        // LookupTables. InMenu and Warning start as comment placeholders because their values are
        // only known after every name and type has been checked.
        string template = "";
        Warning = "";

        template += "<Database>" + _s.Database + "</Database>" + NL;
        // ProcName is the second element, which LoadObject uses as the entry's key.
        template += "<ProcName>" + Discovery.EnclosedString(_s.Schema + "." + _s.Name) + "</ProcName>" + NL;


        // A name containing an ILLEGALCHARACTERS match only adds a warning. Through the InMenu
        // placeholder, any warning keeps the procedure out of the menu.
        if (ILLEGALCHARACTERS.IsMatch(_s.Name))
        {
            Warning += Trans.T("illegalcharacterwarning").Replace("[CHARACTERS]",ILLEGALCHARACTERS.ToString())+" (PROCEDURE: " + _s.Name + ")" + Environment.NewLine;
        }

        // Underscores become spaces for display. For example, "get_open_orders" shows as "get open
        // orders".
        template += "<DisplayName>" + _s.Name.Replace("_", " ") + "</DisplayName>" + NL;

        template += "<Color></Color>" + NL;
        template += "<InMenu><!--INMENU--></InMenu>" + NL;
        template += "<Warning><!--WARNING--></Warning>" + NL;
        template += "<Parameters>";

        // Sort numbers parameters from 0 in declaration order, and GetProcConfigJS orders them by
        // it later.
        int Sort = 0;

        foreach (Parameter pr in _s.Parameters)
        {
            template += "<Parameter>";

            template += "<Name>" + pr.Name + "</Name>";
            if (ILLEGALCHARACTERS.IsMatch(pr.Name))
            {
                Warning += Trans.T("illegalcharacterwarning").Replace("[CHARACTERS]", ILLEGALCHARACTERS.ToString()) + " (PARAMETER: " + pr.Name + ")" + Environment.NewLine;
            }

            // DisplayAs drops '@', turns commas into spaces, doubles apostrophes and HTML-encodes
            // the result. For example, "@Order,Date" becomes "Order Date".
            template += "<DisplayAs>" + HttpUtility.HtmlEncode(pr.Name.Replace("@", "").Replace(",", " ").Replace("'", "''")) + "</DisplayAs>";
            // Display and Validate are written as "True" or "False" through bool.ToString.
            template += "<Display>" + DisplayParam(pr).ToString() + "</Display>";
            template += "<Validate>" + ValidateParam(pr).ToString() + "</Validate>";
            template += "<Size>" + pr.Length.ToString() + "</Size>";
            template += "<SortOrder>" + Sort + "</SortOrder>";
            template += "<DataType>";
            string DataType = pr.DataType.ToString();

            // An unsupported type only adds a warning; the parameter is still written with that
            // type.
            foreach (string dt in UNSUPPORTED_DATATYPES)
                if (DataType.ToLower() == dt.ToLower())
                    Warning +=  Trans.T("unsupporteddatatype") + ": " + dt + Environment.NewLine;

            template += DataType + "</DataType>";
            // HasDefault is "True" when DefaultValue is non-empty.
            template += "<HasDefault>" + ((pr.DefaultValue != "") == true).ToString() + "</HasDefault>";
            // Direction is written as the numeric value of the ParamDirection enum.
            template += "<ParameterDirection>" + Convert.ToInt32(pr.Direction).ToString() + "</ParameterDirection>";

            //LOGIC FOR DEFAULT EXECUTION METHOD
            template += "<ExecuteMethod>" + GetExecuteMethod(pr) + "</ExecuteMethod>";

            template += "</Parameter>";
            Sort++;
        }

        template += "</Parameters>";




        template += "<LookupTables>";

        // Each table becomes a lookup for at most one parameter. It is used for the first
        // primary-key column whose name equals a parameter name without '@' (ignoring case) and
        // whose data type string is equal. For example, @CustomerID int and table Customers keyed
        // on CustomerID int give a LookupTable for schema.Customers.
        foreach (Table LinkedTable in _tables)
        {
            bool hasPK = false;

            foreach (Column PKCol in LinkedTable.Columns)
            {
                if (PKCol.PrimaryKey)
                {
                    foreach (Parameter p in _s.Parameters)
                    {
                        if (PKCol.Name.ToLower() == p.Name.Trim(new char[] { '@' }).ToLower()
                            && p.DataType.ToString() == PKCol.DataType.ToString()
                            )
                        {
                            template += "<LookupTable>";
                            template += "<SourceParameter>" + p.Name + "</SourceParameter>";
                            template += "<ForeignTable>" + LinkedTable.Schema + "." + LinkedTable.Name + "</ForeignTable>";
                            template += "<LinkedColumn>" + PKCol.Name + "</LinkedColumn>";
                            // GetLinkedParameter chooses the column to show for the matched key,
                            // preferring a text column whose name contains "name".
                            template += "<DisplayColumn>" + GetLinkedParameter(PKCol, LinkedTable) + "</DisplayColumn>";
                            template += "</LookupTable>";
                            hasPK = true;
                        }
                        // Once a match is found, both loops stop, so the remaining parameters and
                        // key columns of this table are not compared.
                        if (hasPK)
                            break;
                    }
                }

                if (hasPK)
                    break;
            }

        }

        template += "</LookupTables>";
        // InMenu becomes "True" only when no warning was raised. The collected warning text then
        // replaces the Warning placeholder.
        template = template.Replace("<!--INMENU-->", ((Warning=="")==true).ToString());
        template = template.Replace("<!--WARNING-->", Warning);
        return (template);
    }

    /// <summary>
    /// Converts a View into an XML View Object for configuration
    /// </summary>
    /// <param name="_v">View</param>
    /// <param name="Warning">Warnings raised while converting</param>
    /// <returns>The XML content of the view configuration</returns>
    public string XMLVIEW(View _v, out string Warning)
    {

        // Follows XMLTABLE but has no insert or update lists, linked tables or key. PrimaryKey is
        // written empty, and PageSize defaults to 10.
        Warning = "";
        string template = "";

        template += "<Database>" + _v.Database + "</Database>" + NL;

        template += "<ViewName>" + Discovery.EnclosedString(_v.Schema + "." + _v.Name) + "</ViewName>" + NL;
        if (ILLEGALCHARACTERS.IsMatch(_v.Name))
        {
            Warning += Trans.T("illegalcharacterwarning").Replace("[CHARACTERS]", ILLEGALCHARACTERS.ToString()) + " (VIEW: " + _v.Name + ")" +  Environment.NewLine;
        }

        template += "<DisplayName>" + _v.Name.Replace("_", " ") + "</DisplayName>" + NL;
        template += "<PrimaryKey></PrimaryKey>" + NL;
        // The View overloads of GenerateTables and GenerateFields give the FROM and SELECT parts:
        // the view under alias MT, with binary columns replaced by empty strings.
        template += "<QueryTables>" + GenerateTables(_v) + "</QueryTables>" + NL;
        template += "<QueryFields>" + GenerateFields(_v) + "</QueryFields>" + NL;

        // The type list is split on commas only to look for unsupported types; the unsplit list is
        // what gets stored.
        string dbtypes = GetDBTypes(_v);

        foreach (string dt in UNSUPPORTED_DATATYPES)
            foreach (string s in dbtypes.Split(new char[] { ',' }))
                if (s.ToLower() == dt.ToLower())
                    Warning += Trans.T("unsupporteddatatype") + ": " + dt + Environment.NewLine;



        template += "<DBTypes>" + dbtypes + "</DBTypes>" + NL;

        template += "<InMenu><!--INMENU--></InMenu>" + NL;
        template += "<PageSize>10</PageSize>" + NL;
        template += "<Color></Color>" + NL;
        template += "<Warning><!--WARNING--></Warning>" + NL;
        template += "<Columns>";

        int Sort = 0;

        foreach (Column c in _v.Columns)
        {
            // IncludeDetail reuses IncludeDisplay, so both attributes hold the same value for each
            // generated column. SortOrder counts from 0 in discovery order.
            template += "<Column Nullable=\"" + c.Nullable + "\" IncludeDisplay=\"" + IncludeDisplay(c) + "\" IncludeDetail=\"" + IncludeDisplay(c)
                + "\" SortOrder=\"" + Sort+"\">";

            template += "<ColumnName>" + c.Name + "</ColumnName>";

            if (ILLEGALCHARACTERS.IsMatch(c.Name))
            {
                Warning +=  Trans.T("illegalcharacterwarning").Replace("[CHARACTERS]", ILLEGALCHARACTERS.ToString()) + " (COLUMN: " + c.Name + ")" + Environment.NewLine;
            }

            template += "<DisplayAs>" + c.Name.Replace("_", " ") + "</DisplayAs>";

            string dt = c.DataType.ToString();

            template += "<DataType>" + dt + "</DataType>";
            template += "<DisplayMethod>" + GetDisplayMethod(c) + "</DisplayMethod>";
            template += "<SearchMethod>" + GetSearchMethod(c) + "</SearchMethod>";
            template += "</Column>";

            Sort++;
        }

        template += "</Columns>";

        template = template.Replace("<!--INMENU-->", ((Warning == "") == true).ToString());
        template = template.Replace("<!--WARNING-->", Warning);

        return (template);
    }

    /// <summary>
    /// Gets a Comma Delimited list of the data types of the columns defined in a view
    /// </summary>
    /// <param name="T">View</param>
    /// <returns>Comma delimited list of data types</returns>
    private string GetDBTypes(View T)
    {
        // For example, columns of types int, nvarchar and datetime give "int,nvarchar,datetime". A
        // view without columns gives an empty string.
        string DBType = "";

        foreach (Column _col in T.Columns)
        {
            string dt = _col.DataType.ToString();
            DBType += dt + ",";
        }


        DBType = DBType.Trim(new char[] { ',' });
        return (DBType);
    }

    /// <summary>
    /// Returns a standardised SQL table phrase for setting up views
    /// </summary>
    /// <param name="T">View</param>

    /// <returns>STandardised SQL table phrase for setting up views</returns>
    public string GenerateTables(View T)
    {
        // Views get no joins here, so the result is the enclosed schema and view name, then the
        // alias MT and a trailing space.
        string TableString = "";

        string joins = "";
        string Schema = "";
        string Tablename = "";
        string ColumnName = "";

        foreach (Column clmn in T.Columns)
        {
            Schema = Discovery.EnclosedString(T.Schema);
            Tablename = Discovery.EnclosedString(T.Name);
            ColumnName = Discovery.EnclosedString(clmn.Name);
        }


        Schema = Discovery.EnclosedString(T.Schema);
        Tablename = Discovery.EnclosedString(T.Name);

        TableString += Schema + "." + Tablename + " MT ";
        TableString += joins;

        return (TableString);
    }


    /// <summary>
    /// Returns a series a fields that have been substituted by their linked column
    /// </summary>
    /// <param name="T">View</param>
    /// <returns>Standardized SQL fields statement for a view</returns>
    public string GenerateFields(View T)
    {
        // Each column is selected as MT.[name]. Binary, varbinary, image and varbinarymax columns
        // become an empty string literal under the same name, so the result keeps every column
        // without carrying the bytes.
        string FieldsString = "";

        string ColumnName = "";

        foreach (Column clmn in T.Columns)
        {
            ColumnName = "MT.[" + clmn.Name + "]";

            switch(clmn.DataType.ToLower())
            {
                case "varbinary":
                case "binary":
                case "image":
                case "varbinarymax":
                     FieldsString += "'' AS [" + clmn.Name + "], ";
                    break;
                default:
                    FieldsString += ColumnName + ", ";
                    break;
            }
        }

        // Trim() removes the trailing space, and Trim(',') the comma left after the last item. For
        // example, "MT.[Id], '' AS [Photo], " becomes "MT.[Id], '' AS [Photo]".
        FieldsString = FieldsString.Trim().Trim(new char[] { ',' });

        return (FieldsString);
    }

    /// <summary>
    /// Converts a Table into an XML Table Object for configuration
    /// </summary>
    /// <param name="_t">Table</param>
    /// <param name="Warning">Warnings raised while converting</param>
    /// <returns>The XML content of the table configuration</returns>
    public string XMLTABLE(Table _t, out string Warning)
    {
        // Fragment order: Database, TableName, DisplayName, PrimaryKey, QueryTables, QueryFields,
        // DBTypes, the insert and update lists, InMenu, PageSize, Color, OptimisticConcurrency,
        // Warning, LinkedTables, Columns. TableName must stay second because LoadObject matches
        // entries by ChildNodes[1].
        Warning = "";
        string template = "";

        template += "<Database>" + _t.Database + "</Database>" + NL;

        template += "<TableName>" + Discovery.EnclosedString(_t.Schema + "." + _t.Name) + "</TableName>" + NL;

         if (ILLEGALCHARACTERS.IsMatch(_t.Name))
        {
            Warning += Trans.T("illegalcharacterwarning").Replace("[CHARACTERS]", ILLEGALCHARACTERS.ToString()) + " (TABLE: " + _t.Name + ")" + Environment.NewLine;
        }

        template += "<DisplayName>" + _t.Name.Replace("_", " ") + "</DisplayName>" + NL;

        // An identity column wins over a primary key, and the value is empty when neither exists.
        // In that case CreateUpdateProc builds a WHERE clause over all comparable columns.
        string PrimaryKey = GetPrimaryKeyName(_t);

        template += "<PrimaryKey>" + PrimaryKey + "</PrimaryKey>" + NL;

        // GenerateTables must run before GenerateFields and before the Columns loop. It assigns
        // the join aliases A, B, C... to foreign-key columns, and both GenerateFields and the
        // Alias element read clmn.Alias.
        template += "<QueryTables>" + GenerateTables(_t) + "</QueryTables>" + NL;

        template += "<QueryFields>" + GenerateFields(_t) + "</QueryFields>" + NL;

        // Each foreign-key column adds two entries: its own type, then its display column's type,
        // matching the extra field GenerateFields selects for it.
        string dbtypes = GetDBTypes(_t);

        foreach (string dt in UNSUPPORTED_DATATYPES)
            foreach(string s in dbtypes.Split(new char[]{','}))
                if (s.ToLower() == dt.ToLower())
                    Warning += Trans.T("unsupporteddatatype") + ": " + dt + Environment.NewLine;



        template += "<DBTypes>" + dbtypes + "</DBTypes>" + NL;

        // The insert and update lists include foreign-key columns even when IncludeInsert or
        // IncludeUpdate rejects them.
        template += "<InsertColumns>" + GetInsertColumns(_t) + "</InsertColumns>" + NL;
        template += "<InsertColumnValues>" + GetInsertColumnValues(_t) + "</InsertColumnValues>" + NL;
        template += "<UpdateColumns>" + GetUpdateColumns(_t) + "</UpdateColumns>" + NL;

        template += "<InMenu><!--INMENU--></InMenu>" + NL;
        template += "<PageSize>10</PageSize>" + NL;
        template += "<Color></Color>" + NL;
        // Written as "True" when any primary-key column exists.
        template += "<OptimisticConcurrency>" + OptimisticConcurrency(_t) + "</OptimisticConcurrency>" + NL;
        template += "<Warning><!--WARNING--></Warning>" + NL;
        template += "<LinkedTables>";

        // Only foreign-key columns with a LinkedTables entry for the same source column produce a
        // LinkedTable element; others produce nothing here.
        foreach (Column _c in _t.Columns)
        {
            if (_c.IsForeignKey)
            {

                LinkedTable a = _t.LinkedTables.FirstOrDefault(p => p.SourceColumn == _c.Name);

                if (a != null)
                {
                    template += "<LinkedTable>";

                    template += "<SourceColumn>" + _c.Name + "</SourceColumn>";
                    template += "<ForeignTable>" + a.TargetTable + "</ForeignTable>";
                    template += "<LinkedColumn>" + a.TargetColumn + "</LinkedColumn>";
                    template += "<DisplayColumn>" + a.DisplayColumn + "</DisplayColumn>";

                    template += "</LinkedTable>";
                }
            }
        }
        template += "</LinkedTables>";
        template += "<Columns>";


        int Sort = 0;

        foreach (Column clmn in _t.Columns)
        {
            // Flags are computed from the discovered column, and IncludeDetail again mirrors
            // IncludeDisplay. SortOrder counts from 0 in discovery order.
            template += "<Column Nullable=\"" + clmn.Nullable + "\" IncludeDisplay=\"" + IncludeDisplay(clmn) + "\" IncludeDetail=\"" + IncludeDisplay(clmn)
            + "\" SortOrder=\"" + Sort+"\" IncludeInsert=\"" + IncludeInsert(clmn) + "\" IncludeUpdate=\"" + IncludeUpdate(clmn)
            + "\" Validate=\"" + Validate(clmn) + "\">";
            template += "<ColumnName>" + clmn.Name + "</ColumnName>";
            // Alias is a single letter for foreign keys given one by GenerateTables, and empty
            // otherwise.
            template += "<Alias>" + clmn.Alias + "</Alias>";

            if (ILLEGALCHARACTERS.IsMatch(clmn.Name))
            {
                Warning += Trans.T("illegalcharacterwarning").Replace("[CHARACTERS]", ILLEGALCHARACTERS.ToString()) + " (COLUMN: " + clmn.Name + ")" + Environment.NewLine;
            }

            template += "<DisplayAs>" + clmn.Name.Replace("_", " ") + "</DisplayAs>";

            string dt = clmn.DataType.ToString();

            template += "<DataType>" + dt + "</DataType>";
            template += "<DisplayMethod>" + GetDisplayMethod(clmn) + "</DisplayMethod>";
            template += "<EditMethod>" + GetEditMethod(clmn) + "</EditMethod>";
            template += "<SearchMethod>" + GetSearchMethod(clmn) + "</SearchMethod>";
            // Size is the discovered column length, which GetTableConfigJS later writes as the
            // maximum length.
            template += "<Size>" + clmn.Length + "</Size>";

            template += "</Column>";

            Sort++;
        }

        template += "</Columns>";

        template = template.Replace("<!--INMENU-->", ((Warning == "") == true).ToString());
        template = template.Replace("<!--WARNING-->", Warning);

        return (template);
    }

    /// <summary>
    /// Returns True if the table has a key
    /// </summary>
    /// <param name="T">Table</param>
    /// <returns>True if the table has a key</returns>
    public bool OptimisticConcurrency(Table T)
    {
        // Returns true on the first primary-key column. A table with no key, or no columns, gives
        // false.
        foreach (Column c in T.Columns)
            if (c.PrimaryKey)
                return true;

        return false;
    }


    /// <summary>
    /// Returns the primary key (or identity) into the table
    /// </summary>
    /// <param name="_ts">Table</param>
    /// <returns>Name of the identity or primary key column, or an empty string</returns>
    public static string GetPrimaryKeyName(Table _ts)
    {
        // Two passes prefer an identity column even when a key column comes earlier. For example,
        // key Code listed before identity RowId returns RowId.
        foreach (Column c in _ts.Columns)
            if (c.Identity) return (c.Name);

        foreach (Column c in _ts.Columns)
            if (c.PrimaryKey) return (c.Name);

        return ("");
    }
    /// <summary>
    /// Gets a list of columns able to be updated
    /// </summary>
    /// <param name="clmn">Column</param>
    /// <returns>True if the column is included in the Update statement</returns>
    internal static bool IncludeUpdate(Column clmn)
    {
        // Computed, timestamp (compared case-insensitively here), identity and foreign-key columns
        // are excluded. Callers such as GetUpdateColumns and CreateUpdateProc add foreign keys
        // back by testing IsForeignKey or LinkedTables separately.
        bool IncludeUpdate = true;

        if (clmn.Computed || clmn.DataType.ToLower() == "timestamp" || clmn.Identity || clmn.IsForeignKey)
            IncludeUpdate = false;

        //if table has only 
        if (!clmn.Computed && clmn.DataType.ToString() != "timestamp" && clmn.Identity && ((Table)clmn.Owner).Columns.Count == 1)
            IncludeUpdate = false;

        return (IncludeUpdate);

    }

    /// <summary>
    /// Gets a list of columns able to be inserted
    /// </summary>
    /// <param name="clmn">Column</param>
    /// <returns>True if the column is included in the Insert statement</returns>
    internal static bool IncludeInsert(Column clmn)
    {

        // Same exclusions as IncludeUpdate, but a non-computed identity column that is its table's
        // only column is let back in, so that table still has an insertable column. The timestamp
        // test here is case-sensitive.
        bool IncludeInsert = true;

        if (clmn.Computed || clmn.DataType.ToString() == "timestamp" || clmn.Identity || clmn.IsForeignKey)
            IncludeInsert = false;

        //if table has only 
        if (!clmn.Computed && clmn.DataType.ToString() != "timestamp" && clmn.Identity && ((Table)clmn.Owner).Columns.Count == 1)
            IncludeInsert = true;

        return (IncludeInsert);
    }

    /// <summary>
    /// Gets a list of columns for display in a table display list
    /// </summary>
    /// <param name="clmn">Column</param>
    /// <returns>True if the column is included in the Display list</returns>
    internal static bool IncludeDisplay(Column clmn)
    {
        // Only timestamp columns are hidden, and even they stay visible when they are the only
        // column of their table or view. The owner test uses the exact runtime type.
        bool include = true;

        if (clmn.DataType.ToString() == "timestamp")
            include = false;

        if (!include)
        {
            if (clmn.Owner.GetType() == typeof(Table))
                if ((clmn.Owner as Table).Columns.Count == 1)
                    include = true;

            if (clmn.Owner.GetType() == typeof(View))
                if ((clmn.Owner as View).Columns.Count == 1)
                    include = true;
        }

        return (include);

    }

    /// <summary>
    /// Creates the stored procedure Update<TableName> which allows for updating of tables
    /// </summary>
    /// <param name="tbl">Table Configuration Object</param>
    public void CreateUpdateProc(TableConfigurationsTable tbl)
    {
        // Steps: drop any procedure with the generated name, build the UPDATE statement, then
        // declare one parameter per updatable or linked column plus the key or WHERE parameters.
        // Finally the procedure is created with the same command. Nothing is created unless at
        // least one column parameter was declared.
        Table _table = Discovery.GetTable(tbl.TableName);

        string SQL_Update = "UPDATE {0} SET " + NL + "{1} WHERE {2}";


        // The name is prefix + variable form of the table name without schema + "Update". For
        // example, prefix "cms_" and name "order items" give "cms_OrderItemsUpdate". The procedure
        // goes into the table's schema.
        string StoredProcedureName = Settings.ProcedurePrefix + TransformToVariable("", SQLCMSDA.StripSchema(tbl.TableName), false) + "Update";
        string PrimaryKey = tbl.PrimaryKey;
	    
	    // UpdateColumns holds the SET list stored by XMLTABLE, such as "[Name] = @Name" lines. It
	    // uses the same TransformToVariable parameter names that are declared below.
	    string Columns = tbl.UpdateColumns;
	    bool  Created =false;
        
        // The one connection serves both the DROP and the CREATE and is closed in the finally
        // block at the end.
        SqlConnection cn = new SqlConnection(Settings.SQLConnectionString);
        cn.Open();

        SqlCommand cmd = new SqlCommand("DROP PROCEDURE " + Discovery.EnclosedString(_table.Schema + "." + StoredProcedureName), cn);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = CommandType.Text;
        
        // DROP errors are ignored, so a procedure that does not exist yet does not stop creation.
        try
        {
            cmd.ExecuteNonQuery();
        }
        catch (Exception) { }

        string updated = "";

        if (PrimaryKey != "")
        {
            // With a key, the row is found by the key value passed as @PK_<name>, separate from
            // @<name>, which carries the new value. For example, key OrderId gives WHERE [OrderId]
            // = @PK_OrderId.
            updated = String.Format(SQL_Update, "[" + _table.Schema + "].[" + _table.Name + "]", Columns, "[" + PrimaryKey + "] = @PK_" + TransformToVariable("", PrimaryKey, false));
        }
        else
        {
        	// Without a key, every column except the text, image and binary types must equal its
        	// @WHERE_ parameter, so a row is matched on all its comparable values.
        	string whereclause="("+NL;
        	foreach(TableConfigurationsTableColumn _c in tbl.Columns)
        	{
        		switch(_c.DataType.ToLower())
        		{
					case "text":
					case "image":
					case "ntext":
					case "binary":
					case "varbinary":
					case "varbinarymax":
        			//FILE TYPES CANNOT BE IN THE WHERE CLAUSE, OR AT LEAST NOT UPDATED
						break;
					default:
						whereclause+="["+_c.ColumnName+"] = @WHERE_" + TransformToVariable("", _c.ColumnName, false)+ " AND " +NL;
						break;
        				
        		}
        	}
        	
        	// Cuts " AND " and the line break from the last condition: "(" + NL + "[A] = @WHERE_A
        	// AND " + NL loses 5 + NL.Length characters. If no column qualified, only "(" + NL
        	// remains, and the result becomes "(", two line breaks and ")".
        	if(whereclause.Length>("("+NL).Length)
        		whereclause = whereclause.Substring(0, whereclause.Length - 5 - NL.Length);
        	
        	whereclause+=NL+")";
        	
        	// This branch uses tbl.TableName as stored in the configuration, while the key branch
        	// builds [schema].[name] from the discovered table.
        	updated = String.Format(SQL_Update, tbl.TableName, Columns, whereclause);
        }

        string Proc = "CREATE PROCEDURE " + Discovery.EnclosedString(_table.Schema + "." + StoredProcedureName) + NL;

        

        // Parameters are declared only when there is a SET list. Otherwise Proc stays a bare
        // CREATE line that is never run, because Created stays false.
        if (Columns != "")
        {
            foreach (TableConfigurationsTableColumn _col in tbl.Columns)
            {
                bool isfk = false;
                // IncludeUpdate is stored as text such as "True" and converted here. A column
                // named in LinkedTables is declared even when not updatable, matching
                // GetUpdateColumns.
                bool include = Convert.ToBoolean(_col.IncludeUpdate);

                TableConfigurationsTableLinkedTable _linked = tbl.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);

                if (_linked != null)
                    isfk = true;

                if (include || isfk)
                {
                    // First throws if a configured column no longer exists in the discovered
                    // table.
                    Column c = _table.Columns.First(p => p.Name == _col.ColumnName);

                    Proc += "@" + TransformToVariable("", _col.ColumnName, false) + " [";
                    Proc += c.DataType + "]";

                    // Text types listed in WIDTHCOLUMNS get a length taken from Precision, and
                    // decimal gets (precision,scale). For example, nvarchar with precision 50
                    // gives @Name [nvarchar](50), and decimal 10,2 gives @Price [decimal](10,2).
                    if (WIDTHCOLUMNS.IndexOf("|" + c.DataType.ToLower()) != -1)
                        Proc += "(" + c.Precision + ")";
                    else
                        if (c.DataType.ToLower() == "decimal")
                            Proc += "(" + c.Precision + "," + c.Scale + ")";
		
					// Nullable columns get a default of null, so callers may leave them out when
					// executing.
					if(c.Nullable)
						Proc+=" = null"	;


                    Proc += "," + NL;
                    Created = true;
                }
            }
            
            // The key parameter gets no trailing comma and no null default. The Trim below only
            // removes a comma left by an earlier line.
            if(PrimaryKey!="")
            {
            	foreach (TableConfigurationsTableColumn _col in tbl.Columns)
            	{
            		if (_col.ColumnName == PrimaryKey)
            		{
                       Column c = _table.Columns.First(p => p.Name == _col.ColumnName);
                       Proc += "@PK_" + TransformToVariable("", _col.ColumnName, false) + " [";
                       Proc += c.DataType + "]";
                       

                        if (WIDTHCOLUMNS.IndexOf("|" + c.DataType.ToLower()) != -1)
                            Proc += "(" + c.Precision + ")";
                        else
                            if (c.DataType.ToLower() == "decimal")
                                Proc += "(" + c.Precision + "," + c.Scale + ")";
            			break;
            		}
            	}
            }else
            {
        	   
        		
        		// Keyless tables get one @WHERE_ parameter per comparable column, using the same
        		// type rules and exclusions as the WHERE clause above, so names and count line up.
        		foreach (TableConfigurationsTableColumn _col in tbl.Columns)
            	{
            		switch(_col.DataType.ToLower())
        			{
					case "text":
					case "image":
					case "ntext":
					case "binary":
					case "varbinary":
					case "varbinarymax":
						break;
					default:
		               Column c = _table.Columns.First(p => p.Name == _col.ColumnName);
		               Proc += "@WHERE_" + TransformToVariable("", _col.ColumnName, false) + " [";
		               Proc += c.DataType + "]";
		               

		                if (WIDTHCOLUMNS.IndexOf("|" + c.DataType.ToLower()) != -1)
		                    Proc += "(" + c.Precision + ")";
		                else
		                    if (c.DataType.ToLower() == "decimal")
		                        Proc += "(" + c.Precision + "," + c.Scale + ")";
		        
		                Proc += "," + NL;
		                break;
        		    }
            	}
        	    
            }

            // Trim() drops the final line break and Trim(',') the trailing comma. For example,
            // "@Price [decimal](10,2)," plus a line break ends as "@Price [decimal](10,2)".
            Proc = Proc.Trim().Trim(new char[] { ',' });
            Proc += NL + "AS" + NL + NL;
            Proc += updated;
        }


        try
        {
            // The CREATE reuses the DROP command and its timeout. The finally block disposes the
            // command and the connection even if creation throws, and the exception then reaches
            // LoadObject's catch.
            if (Created)
            {
                cmd.CommandText = Proc;
                cmd.ExecuteNonQuery();
            }
        }
        finally
        {
            cmd.Dispose();
            cn.Close();
            cn.Dispose();
        }
    }



    /// <summary>
    /// Generates an insert stored procedure for a table 
    /// </summary>
    /// <param name="tbl">Table Configuration Object</param>
    public void CreateInsertProc(TableConfigurationsTable tbl)
    {
        // Follows CreateUpdateProc: drop the old procedure, then declare one parameter per
        // insertable or linked column, and create INSERT INTO [schema].[table] (columns) VALUES
        // (values).
        Table _table = Discovery.GetTable(tbl.TableName);

        string SQL_Insert = "INSERT INTO {0} " + NL + "({1}) VALUES ({2})";


        // The name ends in "Insert". For example, prefix "cms_" and name "order items" give
        // "cms_OrderItemsInsert".
        string StoredProcedureName = Settings.ProcedurePrefix + TransformToVariable("", SQLCMSDA.StripSchema(tbl.TableName), false) + "Insert";
        string PrimaryKey = tbl.PrimaryKey;

        string Columns = tbl.InsertColumns;
        string ColumnValues = tbl.InsertColumnValues;

        SqlConnection cn = new SqlConnection(Settings.SQLConnectionString);
        cn.Open();

        SqlCommand cmd = new SqlCommand("DROP PROCEDURE " + Discovery.EnclosedString(_table.Schema + "." + StoredProcedureName), cn);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = CommandType.Text;
        
        try
        {
            cmd.ExecuteNonQuery();
        }
        catch (Exception) { }

        // With no insert columns, the old procedure is still dropped but no new one is created.
        if (Columns == "")
        {
            cn.Close();
            cn.Dispose();
            return;
        }

        // InsertColumnValues pairs with InsertColumns by position. Date types appear as
        // CONVERT(type,@Param,100), as produced by SQLCONVERTER.
        string inserted = String.Format(SQL_Insert, "[" + _table.Schema + "].[" + _table.Name + "]", Columns, ColumnValues);


        string Proc = "CREATE PROCEDURE " + Discovery.EnclosedString(_table.Schema + "." + StoredProcedureName) + NL;
        bool Created = false;

        foreach (TableConfigurationsTableColumn _col in tbl.Columns)
        {
            bool isfk = false;
            // The flag is stored text converted to bool. A linked column is declared even when not
            // insertable, matching GetInsertColumns.
            bool include = Convert.ToBoolean(_col.IncludeInsert);
            
            TableConfigurationsTableLinkedTable _linked = tbl.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);

            if (_linked != null)
                isfk = true;


            if (include || isfk)
            {
                Column c = _table.Columns.First(p => p.Name == _col.ColumnName);

                Proc += "@" + TransformToVariable("", _col.ColumnName, false) + " [";
                Proc += c.DataType + "]";

                if (WIDTHCOLUMNS.IndexOf("|" + c.DataType.ToLower()) != -1)
                    Proc += "(" + c.Precision + ")";
                else
                    if (c.DataType.ToLower() == "decimal")
                        Proc += "(" + c.Precision + "," + c.Scale + ")";

				if(c.Nullable)
					Proc+=" = null"	;

				
                Proc += "," + NL;
                Created = true;
            }
        }

        // Removes the final line break and then the trailing comma before AS and the INSERT
        // statement are added.
        Proc = Proc.Trim().Trim(new char[] { ',' });
        Proc += NL + "AS" + NL + NL;
        Proc += inserted;

        try
        {
            if (Created)
            {
                cmd.CommandText = Proc;
                cmd.ExecuteNonQuery();
            }
        }
        finally
        {
            cmd.Dispose();
            cn.Close();
            cn.Dispose();
        }
    }

    /// <summary>
    /// Returns the insert column based upon logic determining if the column is an insertable one
    /// </summary>
    /// <param name="_ts">Table</param>
    /// <returns>List of insertable columns</returns>
    private string GetInsertColumns(Table _ts)
    {
        // Each insertable or foreign-key column is bracketed and followed by "," and a line break;
        // the final comma and line break are then cut. For example, "[A],", break, "[B],", break
        // becomes "[A],", break, "[B]".
        string ret = "";

        foreach (Column c in _ts.Columns)
            if (IncludeInsert(c) || c.IsForeignKey)
                ret += "[" + c.Name + "]," + Environment.NewLine;

        if (ret != "")
            ret = ret.Substring(0, ret.Length - 1 - Environment.NewLine.Length);

        return (ret);
    }

    /// <summary>
    /// Gets the column list for insertion into a stored procedure based upon the insertable columns
    /// </summary>
    /// <param name="_ts">Table</param>
    /// <returns>Column list for insertion into a stored procedure based upon the insertable columns</returns>
    private string GetInsertColumnValues(Table _ts)
    {
        // Same selection and order as GetInsertColumns(Table), so the n-th value belongs to the
        // n-th column.
        string ret = "";
        foreach (Column c in _ts.Columns)
            if (IncludeInsert(c) || c.IsForeignKey)
                ret += SQLCONVERTER(c.Name, c.DataType) + "," + Environment.NewLine;

        if (ret != "")
            ret = ret.Substring(0, ret.Length - 1 - Environment.NewLine.Length);

        return (ret);
    }

    /// <summary>
    /// Returns a column name as a parameterized form, converts date to ISO convention
    /// </summary>
    /// <param name="ColumnName">Column Name</param>
    /// <param name="DataType">Data Type</param>
    /// <returns>Column Name in a form to append to a stored procedure as an input parameter</returns>
    private string SQLCONVERTER(string ColumnName, string DataType)
    {

        // Date and time types are wrapped in CONVERT with style 100; every other type is the bare
        // parameter. For example, ("Order Date","datetime") gives
        // CONVERT(datetime,@OrderDate,100), and ("Name","nvarchar") gives @Name.
        switch (DataType.ToLower())
        {
            case "datetime":
            case "smalldatetime":
            case "time":
            case "date":
            case "datetime2":
            case "datetimeoffset":
                return ("CONVERT(" + DataType + ",@" + TransformToVariable("", ColumnName, false) + ",100)");
            default:
                return ("@" + TransformToVariable("", ColumnName, false));
        }
    }
    /// <summary>
    /// Returns the column names to insert from a config file
    /// </summary>
    /// <param name="_ts">TableConfigurationsTable</param>
    /// <returns>List of columns to insert from a config file</returns>
    public string GetInsertColumns(TableConfigurationsTable _ts)
    {
        // Works from stored flags instead of discovered columns: a column is kept when
        // IncludeInsert is true or when a LinkedTables entry names it as source column.
        string ret = "";

        foreach (TableConfigurationsTableColumn _col in _ts.Columns)
        {
            if (!Convert.ToBoolean(_col.IncludeInsert))
            {
                //ignore columns that are foreign keys, they must be inserted
                if (_ts.LinkedTables.Where(p => p.SourceColumn == _col.ColumnName).Count() <= 0)
                    continue;
            }
            ret += "[" + _col.ColumnName + "]," + Environment.NewLine;
        }


        if (ret != "")
            ret = ret.Substring(0, ret.Length - 1 - Environment.NewLine.Length);

        return (ret);
    }



    /// <summary>
    /// Returns a list of values to insert from a config file
    /// </summary>
    /// <param name="_ts">TableConfigurationsTable</param>
    /// <returns> List of values to insert from a config file</returns>
    public string GetInsertColumnValues(TableConfigurationsTable _ts)
    {
        // Same selection and order as the configuration-based GetInsertColumns, so values and
        // columns line up.
        string ret = "";
        foreach (TableConfigurationsTableColumn _col in _ts.Columns)
        {
            if (!Convert.ToBoolean(_col.IncludeInsert))
            {
                //ignore columns that are foreign keys, they must be inserted
                if (_ts.LinkedTables.Where(p => p.SourceColumn == _col.ColumnName).Count() <= 0)
                    continue;
            }

            ret += SQLCONVERTER(_col.ColumnName, _col.DataType) + "," + Environment.NewLine;
        }

        if (ret != "")
            ret = ret.Substring(0, ret.Length - 1 - Environment.NewLine.Length);

        return (ret);
    }

    /// <summary>
    /// Gets a list of datatypes for JavaScript
    /// </summary>
    /// <param name="_ts">TableConfigurationsTable </param>
    /// <returns>List of datatypes for writing into a javascript array</returns>
    public string GetDBTypes(TableConfigurationsTable _ts)
    {
        // A linked column adds its display column's type after its own. That type is looked up
        // first among table configurations, then among view configurations. For example,
        // CustomerId int linked to a table whose display column is nvarchar adds "int,nvarchar".
        string DBType = "";
        string dt = null;

        foreach (TableConfigurationsTableColumn _col in _ts.Columns)
        {
            dt = _col.DataType.ToString();

            DBType += dt + ",";

            TableConfigurationsTableLinkedTable _linked = _ts.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);

            if (_linked != null)
            {

                TableConfigurationsTable _linkedTable = CMSConfiguration.TableConfigurations.Table.FirstOrDefault(p => p.TableName == _linked.ForeignTable);

                if (_linkedTable != null)
                {
                    TableConfigurationsTableColumn _linkedColumn = _linkedTable.Columns.First(p => p.ColumnName == _linked.DisplayColumn);
                    DBType += _linkedColumn.DataType + ",";
                }//end if
                else
                {
                    ViewConfigurationsView _linkedView = CMSConfiguration.ViewConfigurations.View.FirstOrDefault(p => p.ViewName == _linked.ForeignTable);
                    ViewConfigurationsViewColumn _linkedViewColumn = _linkedView.Columns.First(p => p.ColumnName == _linked.DisplayColumn);

                    DBType += _linkedViewColumn.DataType + ",";
                }
            }
        }

        DBType = DBType.Trim(new char[] { ',' });
        return (DBType);
    }

    /// <summary>
    /// Gets a list of datatypes for JavaScript
    /// </summary>
    /// <param name="T">Table</param>
    /// <returns>List of datatypes for writing into a javascript array</returns>
    private string GetDBTypes(Table T)
    {
        // Each foreign-key column adds two entries, its own type and the DisplayColumnDataType of
        // its link. First throws if a foreign-key column has no LinkedTables entry.
        string DBType = "";
        string dt = null;

        foreach (Column _col in T.Columns)
        {
            dt = _col.DataType.ToString();

            DBType += dt + ",";

            if (_col.IsForeignKey)
                DBType += T.LinkedTables.First(p=>p.SourceColumn == _col.Name).DisplayColumnDataType + ",";
        }

        DBType = DBType.Trim(new char[] { ',' });
        return (DBType);
    }

    /// <summary>
    /// Returns the updated columns with values for a table
    /// </summary>
    /// <param name="_table">Table</param>
    /// <returns>Updated columns with values for a table</returns>
    private string GetUpdateColumns(Table _table)
    {
        // Builds "[col] = value" lines for updatable and foreign-key columns. For example, Name
        // nvarchar and Shipped datetime give "[Name] = @Name," and "[Shipped] =
        // CONVERT(datetime,@Shipped,100)".
        string ret = "";

        foreach (Column c in _table.Columns)
            if (IncludeUpdate(c) || c.IsForeignKey)
                ret += "[" + c.Name + "] = " + SQLCONVERTER(c.Name, c.DataType) + "," + Environment.NewLine;

        // A length above 3 stands for a non-empty list. The cut removes the final comma and line
        // break.
        if(ret.Length>3)
            ret = ret.Substring(0, ret.Length - 1 - Environment.NewLine.Length);

        return (ret);
    }

    /// <summary>
    /// Gets the updated columns
    /// </summary>
    /// <param name="_ts">TableConfigurationsTable</param>
    /// <returns>string (updated columns)</returns>
    public string GetUpdateColumns(TableConfigurationsTable _ts)
    {
        // Kept when IncludeUpdate is true or when a LinkedTables entry names the column. Dates go
        // through SQLCONVERTER as in the Table overload.
        string ret = "";

        foreach (TableConfigurationsTableColumn _col in _ts.Columns)
        {
            if (!Convert.ToBoolean(_col.IncludeUpdate))
            {
                //ignore columns that are foreign keys, they must be updated
                if (_ts.LinkedTables.Where(p => p.SourceColumn == _col.ColumnName).Count() <= 0)
                    continue;
            }
            ret += "[" + _col.ColumnName + "] = " + SQLCONVERTER(_col.ColumnName, _col.DataType) + "," + Environment.NewLine;
        }

        if (ret.Length > 3)
            ret = ret.Substring(0, ret.Length - 1 - Environment.NewLine.Length);

        return (ret);
    }


    /// <summary>
    /// Generates a standardised SQL table statement to form a view 
    /// </summary>
    /// <param name="T">Table</param>
    /// <returns>Standardized SQL Table syntax with string</returns>
    public string GenerateTables(Table T)
    {
        // Foreign-key columns get single-letter aliases from A to Z in column order, stored on the
        // Column objects, and one LEFT JOIN each. For example, a foreign key CustomerId to
        // Customers.Id gives "<schema>.<table> MT LEFT JOIN <Customers> A ON MT.<CustomerId> =
        // A.<Id> ".
        string TableString = "";

        string joins = "";
        string Schema = "";
        string Tablename = "";
        string ColumnName = "";
        int alias = 0;
        char[] alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

        LinkedTable ltable;
        for (int i = 0; i < T.Columns.Count; i++)
        {
            Column clmn = T.Columns[i];

            Schema = Discovery.EnclosedString(T.Schema);
            Tablename = Discovery.EnclosedString(T.Name);
            ColumnName = Discovery.EnclosedString(clmn.Name);

            if (clmn.IsForeignKey)
            {
                // Twenty-six letters are available. The break ends the whole loop, so later
                // foreign keys get neither an alias nor a join.
                if (alias == alphabet.Length)
                    break;

                clmn.Alias = alphabet[alias] + "";

                alias++;



                // First throws if a foreign-key column has no LinkedTables entry. LEFT JOIN keeps
                // rows whose key is null or has no match.
                ltable = T.LinkedTables.First(p => p.SourceColumn == clmn.Name);
                joins += "LEFT JOIN " + Discovery.EnclosedString(ltable.TargetTable) + " " + clmn.Alias
                + " ON MT." + ColumnName + " = " + clmn.Alias + "." + Discovery.EnclosedString(ltable.TargetColumn) + " ";

            }
        }
        Schema = Discovery.EnclosedString(T.Schema);
        Tablename = Discovery.EnclosedString(T.Name);



        TableString += Schema + "." + Tablename + " MT ";
        TableString += joins;

        return (TableString);
    }

    /// <summary>
    /// Generates a standardised SQL table statement to form a view 
    /// </summary>
    /// <param name="T">TableConfigurationsTable</param>
    /// <returns>Formalized SQL Table syntax with string</returns>
    public string GenerateTables(TableConfigurationsTable T)
    {
        // Rebuilds the FROM part from a stored configuration, using the Alias saved with each
        // column. Every LinkedTables entry becomes a LEFT JOIN, so stored aliases must be distinct
        // for the SQL to be valid.
        string TableString = "";

        string joins = "";

        string ColumnName = "";

        TableConfigurationsTableLinkedTable ltable;
        foreach (TableConfigurationsTableColumn clmn in T.Columns)
        {
            ColumnName = Discovery.EnclosedString(clmn.ColumnName);

            ltable = T.LinkedTables.FirstOrDefault(p => p.SourceColumn == clmn.ColumnName);

            if (ltable != null)
                joins += "LEFT JOIN " + Discovery.EnclosedString(ltable.ForeignTable) + " " + clmn.Alias
                + " ON MT." + ColumnName + " = " + clmn.Alias + "." + Discovery.EnclosedString(ltable.LinkedColumn) + " ";
        }

        TableString += Discovery.EnclosedString(T.TableName) + " MT ";
        TableString += joins;

        return (TableString);
    }

    /// <summary>
    /// Generates a standardised SQL fields statement to form a view
    /// </summary>
    /// <param name="T">Table</param>
    /// <returns>Standardised SQL fields statement</returns>
    public string GenerateFields(Table T)
    {
        // Each foreign key adds a field <alias>.[display column] named [<alias>_<display column>],
        // such as A.[FullName] AS [A_FullName]. A binary display column becomes '' under that
        // name. The aliases come from GenerateTables(Table).
        string FieldsString = "";

        string ColumnName = "";

        LinkedTable ltable;
        foreach (Column clmn in T.Columns)
        {
            ColumnName = "MT.[" + clmn.Name + "]";
            
            switch(clmn.DataType.ToLower())
            {
                case "varbinary":
                case "binary":
                case "image":
                case "varbinarymax":
                     FieldsString += "'' AS [" + clmn.Name + "], ";
                    break;
                default:
                    FieldsString += ColumnName + ", ";
                    break;
            }

            // First throws if a foreign-key column has no LinkedTables entry.
            if (clmn.IsForeignKey)
            {
                ltable = T.LinkedTables.First(p => p.SourceColumn == clmn.Name);

                switch (ltable.DisplayColumnDataType.ToLower())
                {
                    case "varbinary":
                    case "binary":
                    case "image":
                    case "varbinarymax":
                        FieldsString += "'' AS [" + clmn.Alias + "_" + ltable.DisplayColumn + "], ";
                        break;
                    default:
                        FieldsString += clmn.Alias + ".[" + ltable.DisplayColumn + "] AS [" + clmn.Alias + "_" + ltable.DisplayColumn + "] , ";
                        break;
                }

            }
        }

        FieldsString = FieldsString.Trim().Trim(new char[] { ',' });

        return (FieldsString);
    }

    /// <summary>
    /// Generates a standardised SQL fields statement to form a view
    /// </summary>
    /// <param name="T">TableConfigurationsTable</param>
    /// <returns>Standardised SQL fields statement</returns>
    public string GenerateFields(TableConfigurationsTable T)
    {
        // Same output as GenerateFields(Table), but the display column's type comes from the
        // stored table configuration or, failing that, the view configuration.
        string FieldsString = "";

        string ColumnName = "";
        

        TableConfigurationsTableLinkedTable ltable;
        foreach (TableConfigurationsTableColumn clmn in T.Columns)
        {
            ColumnName = "MT.[" + clmn.ColumnName + "]";
            
            switch(clmn.DataType.ToLower())
            {
                case "varbinary":
                case "binary":
                case "image":
                case "varbinarymax":
                     FieldsString += "'' AS [" + clmn.ColumnName + "], ";
                    break;
                default:
                    FieldsString += ColumnName + ", ";
                    break;
            }

            ltable = T.LinkedTables.FirstOrDefault(p => p.SourceColumn == clmn.ColumnName);

            if (ltable != null)
            {
                TableConfigurationsTable _linkedtable = CMSConfiguration.TableConfigurations.Table.FirstOrDefault(p => p.TableName == ltable.ForeignTable);

                if (_linkedtable != null)
                {
                    TableConfigurationsTableColumn _linkedColumn = _linkedtable.Columns.First(p => p.ColumnName == ltable.DisplayColumn);

                    switch (_linkedColumn.DataType.ToLower())
                    {
                        case "varbinary":
                        case "binary":
                        case "image":
                        case "varbinarymax":
                            FieldsString += "'' AS [" + clmn.Alias + "_" + _linkedColumn.ColumnName + "], ";
                            break;
                        default:
                            FieldsString += clmn.Alias + ".[" + _linkedColumn.ColumnName + "] AS [" + clmn.Alias + "_" + _linkedColumn.ColumnName + "] , ";
                            break;
                    }

                }
                else
                {
                    // A foreign name that is not a configured table is looked up among the view
                    // configurations.
                    ViewConfigurationsView _linkedView = CMSConfiguration.ViewConfigurations.View.FirstOrDefault(p => p.ViewName == ltable.ForeignTable);

                    ViewConfigurationsViewColumn _linkedColumn = _linkedView.Columns.First(p => p.ColumnName == ltable.DisplayColumn);
                    switch (_linkedColumn.DataType.ToLower())
                    {
                         case "varbinary":
                        case "binary":
                        case "image":
                        case "varbinarymax":
                            FieldsString += "'' AS [" + clmn.Alias + "_" + _linkedColumn.ColumnName + "], ";
                            break;
                         default:
                            FieldsString += clmn.Alias + ".[" + _linkedColumn.ColumnName + "] AS [" + clmn.Alias + "_" + _linkedColumn.ColumnName + "] , ";
                            break;
                    }
            
                }


            }
        }

        FieldsString = FieldsString.Trim().Trim(new char[] { ',' });
        return (FieldsString);
    }

    /// <summary>
    /// Converts the data from the Procedure Configuration to a JavaScript array entry
    /// </summary>
    /// <param name="_ps">procedure configurations project procedure</param>
    /// <returns>String representing a configuration for an expected JavaScript array</returns>
    internal string GetProcConfigJS(ProcedureConfigurationsProc _ps)
    {
        // Emits a ProcConfig constructor call, then a parameters object built from seven parallel
        // arrays: names, lower-case data types, display flags, validate flags, execute methods,
        // labels and sizes. Finally it registers the object with o.put under the procedure name.
        string o = "";

        o += "c=new ProcConfig(\"" + _ps.ProcName + "\",\"" + _ps.DisplayName + "\",";
        // InMenu is stored as "True" or "False" text and written here as 1 or 0.
        o += Convert.ToInt16(Convert.ToBoolean(_ps.InMenu));
        o += ",\"" + _ps.Color + "\"";
        o += ");" + NL;

        o += "c.Parameters= new parameters(new Array(";
        // Parameters are ordered by SortOrder once, so index i names the same parameter in every
        // array below.
        List<ProcedureConfigurationsProcParameter> _param = _ps.Parameters.OrderBy(p => p.SortOrder).ToList();

        foreach (ProcedureConfigurationsProcParameter pr in _param)
            o += "\"" + pr.Name + "\",";
        // Trim(',') removes the comma after the last entry. With no parameters, nothing follows
        // "new Array(" and the array is empty.
        o = o.Trim(new char[] { ',' });
        o += "),new Array(";

        foreach (ProcedureConfigurationsProcParameter pr in _param)
            o += "\"" + pr.DataType.ToLower() + "\",";
        o = o.Trim(new char[] { ',' });
        o += "),new Array(";

        foreach (ProcedureConfigurationsProcParameter pr in _param)
            o += "\"" + Convert.ToInt16(Convert.ToBoolean(pr.Display))+"\",";
        o = o.Trim(new char[] { ',' });
        o += "),new Array(";

        foreach (ProcedureConfigurationsProcParameter pr in _param)
            o += "\"" + Convert.ToInt16(Convert.ToBoolean(pr.Validate)) + "\",";
        o = o.Trim(new char[] { ',' });
        o += "),new Array(";

        foreach (ProcedureConfigurationsProcParameter pr in _param)
        {
            // A parameter with a lookup entry gets one joined string, "Linked
            // Table,<table>,<column>,<display column>,<0 or 1>", in place of its execute method;
            // the last value is its validate flag.
            ProcedureConfigurationsProcLookupTable lb = _ps.LookupTables.FirstOrDefault(p => p.SourceParameter == pr.Name);

            if (lb != null)
            {
                o += "\"Linked Table,"+lb.ForeignTable+",";
                o += lb.LinkedColumn + ",";
                o += lb.DisplayColumn + ",";
                o += Convert.ToInt16(Convert.ToBoolean(pr.Validate))+"\",";
            }
            else
                o += "\"" + pr.ExecuteMethod + "\",";
        }

        o = o.Trim(new char[] { ',' });
        o += "),new Array(";

        foreach (ProcedureConfigurationsProcParameter pr in _param)
            o += "\"" + pr.DisplayAs + "\",";
        o = o.Trim(new char[] { ',' });
        o += "),new Array(";

        foreach (ProcedureConfigurationsProcParameter pr in _param)
            o += "\"" + pr.Size + "\",";
        o = o.Trim(new char[] { ',' });
        o += "));" + NL;

        o += "o.put(\"" + _ps.ProcName + "\",c);" + NL;

        return (o);

    }

    /// <summary>
    /// Returns true or false if a procedure parameter should be displayed on a stored procedure form
    /// </summary>
    /// <param name="p">Procedure Parameter</param>
    /// <returns>True or false if a procedure parameter should be displayed on a stored procedure form</returns>
    private bool DisplayParam(Parameter p)
    {
        if (p.Direction == ParamDirection.Output || p.Direction == ParamDirection.InputOutput || p.Direction == ParamDirection.Result 
            || p.Direction == ParamDirection.Return || p.Direction==ParamDirection.Unknown)
            return (false);

        return (true);
    }

    /// <summary>
    /// Returns a true or false if the parameter should be validated as a required field
    /// </summary>
    /// <param name="p">Procedure Parameter</param>
    /// <returns>True or false if a field should be validated as required</returns>
    private bool ValidateParam(Parameter p)
    {
        if (DisplayParam(p) == true)
            if (p.HasDefault)
                return (false);
            else
                return (true);

        return (false);

    }

    /// <summary>
    /// Prefixes a string suffixes the string with _ and forces the characters into uppercase and returns the string.
    /// Used primarily for converting a string into a C# compatable variable
    /// </summary>
    /// <param name="prefix">Prefix</param>
    /// <param name="name">string</param>
    /// <param name="toupper">True or false if the caller wants the entire string forced into upper case</param>
    /// <returns>String as a C# compatable variable declaration</returns>
    private string TransformParameterToVariable(string prefix, string name, bool toupper)
    {
        name = name.Replace("@", "");
        return (TransformToVariable(prefix, name, toupper));
    }

    /// <summary>
    /// Converts the data from the Table Configuration to a JavaScript array entry
    /// </summary>
    /// <param name="CurrentTable">TableConfigurationsTable</param>
    /// <returns>String representing a configuration for an expected JavaScript array</returns>
    internal string GetTableConfigJS(TableConfigurationsTable CurrentTable)
    {
        string o = "";

        // Columns are ordered by their numeric SortOrder, and every array below follows this
        // order. For a linked column most arrays carry two entries, first the key column and then
        // the joined display column, so indexes line up with the display-column array.
        List<TableConfigurationsTableColumn> Columns = CurrentTable.Columns.OrderBy(p => Convert.ToInt32(p.SortOrder)).ToList();

        // The display name has commas turned into spaces and apostrophes doubled before HTML
        // encoding. After it come two empty strings, 1, the page size and 1, then the concurrency
        // flag, a fixed 0, the key and the colour.
        o += "c=new TableConfig(\"" + CurrentTable.TableName + "\",\"" + HttpUtility.HtmlEncode(CurrentTable.DisplayName.Replace(",", " ").Replace("'", "''"))
        + "\",\"\",\"\",1," + CurrentTable.PageSize + ",1,";

        // The concurrency flag is written as 1 or 0. The fixed 0 that follows is the slot where
        // GetViewConfigJS writes 1.
        if (Convert.ToBoolean(CurrentTable.OptimisticConcurrency))
            o += "1";
        else
            o += "0";

           o += ",0";

       o +=  ",\""
        + CurrentTable.PrimaryKey + "\",\"" + CurrentTable.Color + "\");" + NL;

        {

            o += "c.Display= new display(new Array(";
            //DISPLAY COLUMNS
            //default sort col
            foreach (TableConfigurationsTableColumn _col in Columns)
            {
                o += "\"" + _col.ColumnName + "\",";
		
                // A linked column adds a second name, <alias>_<display column>, which is the same
                // name GenerateFields gives the joined field.
                TableConfigurationsTableLinkedTable _linked = CurrentTable.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);

                if (_linked != null)
                {
                    o += "\"" + _col.Alias + "_" + _linked.DisplayColumn + "\",";

                }
            }


            o = o.Trim(new char[] { ',' });
            o += "),new Array(";
            //DATA TYPE AND CREATION
            foreach (TableConfigurationsTableColumn _col in Columns)
            {
                // A column's first entry packs its type with its nullable, insert, update and
                // linked flags into one string, for example "int,0,1,1,1".
                o += "\"" + _col.DataType.ToLower() + ",";
                o += Convert.ToInt16(Convert.ToBoolean(_col.Nullable)) + ",";
                o += Convert.ToInt16(Convert.ToBoolean(_col.IncludeInsert)) + ",";
                o += Convert.ToInt16(Convert.ToBoolean(_col.IncludeUpdate)) + ",";

                TableConfigurationsTableLinkedTable _linked = CurrentTable.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);
                o += Convert.ToInt16(_linked != null);
                o += "\",";

                if (_linked != null)
                {
                    // A linked column adds a second string: foreign table, linked column and
                    // display column. Next come 1 when the target column is not nullable, the
                    // joined field name, an empty '' slot and the source column.
                    o += "\"" + _linked.ForeignTable + ",";
                    o += _linked.LinkedColumn + ",";
                    o += _linked.DisplayColumn + ",";

                    TableConfigurationsTable _foreignTable = CMSConfiguration.TableConfigurations.Table.FirstOrDefault(p => p.TableName == _linked.ForeignTable);

                    if (_foreignTable != null)
                    {
                        TableConfigurationsTableColumn _foreigncol = _foreignTable.Columns.FirstOrDefault(p => p.ColumnName == _linked.LinkedColumn);

                        o += Convert.ToInt16(!Convert.ToBoolean(_foreigncol.Nullable)) + ",";
                        o += _col.Alias + "_" + _linked.DisplayColumn + ",'',";

                        o += _linked.SourceColumn + "\",";
                    }
                    else
                    {
                        ViewConfigurationsView _foreignView = CMSConfiguration.ViewConfigurations.View.FirstOrDefault(p => p.ViewName == _linked.ForeignTable);

                        ViewConfigurationsViewColumn _foreigncol = _foreignView.Columns.FirstOrDefault(p => p.ColumnName == _linked.LinkedColumn);

                        o += Convert.ToInt16(!Convert.ToBoolean(_foreigncol.Nullable)) + ",";
                        o += _col.Alias + "_" + _linked.DisplayColumn + ",'',";

                        o += _linked.SourceColumn + "\",";
                    }

                }
            }

            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //DISPLAY AS

            foreach (TableConfigurationsTableColumn _col in Columns)
            {

                // A linked column repeats the same label for its display entry.
                o += "\"" + _col.DisplayAs + "\",";
                TableConfigurationsTableLinkedTable _linked = CurrentTable.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);

                if (_linked != null)
                    o += "\"" + _col.DisplayAs + "\",";
            }

            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //DISPLAY METHOD

            foreach (TableConfigurationsTableColumn _col in Columns)
            {
                TableConfigurationsTableLinkedTable _linked = CurrentTable.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);

                if (_linked != null)
                {
                    // The key entry gets the generic nn(val) display method, and the display entry
                    // gets the target column's own method.
                    o += "\"nn(val)\",";

                    TableConfigurationsTable _goaltable = CMSConfiguration.TableConfigurations.Table.FirstOrDefault(p => p.TableName == _linked.ForeignTable);

                    if (_goaltable != null)
                    {
                        TableConfigurationsTableColumn _col2 = _goaltable.Columns.FirstOrDefault(p => p.ColumnName == _linked.DisplayColumn);
                        o += "\"" + _col2.DisplayMethod + "\",";
                    }
                    else
                    {
                        ViewConfigurationsView _goalview = CMSConfiguration.ViewConfigurations.View.FirstOrDefault(p => p.ViewName == _linked.ForeignTable);

                        ViewConfigurationsViewColumn _viewcol2 = _goalview.Columns.FirstOrDefault(p => p.ColumnName == _linked.DisplayColumn);
                        o += "\"" + _viewcol2.DisplayMethod + "\",";
                    }

                }
                else
                    o += "\"" + _col.DisplayMethod + "\",";
            }
            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //EDIT METHOD

            foreach (TableConfigurationsTableColumn _col in Columns)
            {
                TableConfigurationsTableLinkedTable _linked = CurrentTable.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);

                if (_linked != null)
                {
                    // As with display methods, except that the display entry's edit method is left
                    // empty when the target is not a configured table.
                    o += "\"nn(val)\",";
                    TableConfigurationsTable _goaltable = CMSConfiguration.TableConfigurations.Table.FirstOrDefault(p => p.TableName == _linked.ForeignTable);

                    if (_goaltable != null)
                    {
                        TableConfigurationsTableColumn _col2 = _goaltable.Columns.FirstOrDefault(p => p.ColumnName == _linked.DisplayColumn);
                        o += "\"" + _col2.EditMethod + "\",";
                    }
                    else
                        o += "\"\",";
                }
                else
                    o += "\"" + _col.EditMethod + "\",";
            }
            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //SIZE

            foreach (TableConfigurationsTableColumn _col in Columns)
            {
                // This array, labelled SIZE, holds include-display flags. pq turns "0,1" into two
                // quoted entries, so a linked key is hidden and its display entry follows
                // IncludeDisplay.
                string val = "0";
                if (Convert.ToBoolean(_col.IncludeDisplay))
                    val = "1";

                TableConfigurationsTableLinkedTable _linked = CurrentTable.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);

                if (_linked != null)
                {
                    if (val == "1")
                        val = "0,1";
                    else
                        val = "0,0";
                }

                o += pq(val) + ",";
            }
            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //NO JOIN COLUMNS

            foreach (TableConfigurationsTableColumn _col in Columns)
            {
                // Same pattern with IncludeDetail: the key entry of a linked column is 0, and its
                // display entry carries the flag.
                string val = "0";
                if (Convert.ToBoolean(_col.IncludeDetail))
                    val = "1";

                TableConfigurationsTableLinkedTable _linked = CurrentTable.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);

                if (_linked != null)
                {
                    if (val == "1")
                        val = "0,1";
                    else
                        val = "0,0";
                }

                o += pq(val) + ",";
            }
            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //VALIDATE

            foreach (TableConfigurationsTableColumn _col in Columns)
            {
                string val = "0";
                if (Convert.ToBoolean(_col.Validate))
                    val = "1";

                TableConfigurationsTableLinkedTable _linked = CurrentTable.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);

                // A linked column is always "0,1" here: the key entry is not validated, but the
                // display entry is, whatever the stored Validate says.
                if (_linked != null)
                    val = "0,1";


                o += pq(val) + ",";
            }
            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //CHILD TABLE
            foreach (TableConfigurationsTable _table in CMSConfiguration.TableConfigurations.Table)
            {
                // Every configured table is scanned for links whose foreign table is this one.
                // Each such link is written as a pair 'table','source column' in single quotes.
                foreach (TableConfigurationsTableLinkedTable _link in _table.LinkedTables)
                    if (_link.ForeignTable == CurrentTable.TableName)
                        o += "'" + _table.TableName + "','" + _link.SourceColumn + "',";
            }

            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //SEARCH METHOD

            foreach (TableConfigurationsTableColumn _col in Columns)
            {
                TableConfigurationsTableLinkedTable _linked = CurrentTable.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);

                if (_linked != null)
                {
                    o += "\"nn(val)\",";

                    TableConfigurationsTable _goaltable = CMSConfiguration.TableConfigurations.Table.FirstOrDefault(p => p.TableName == _linked.ForeignTable);

                    if (_goaltable != null)
                    {
                        TableConfigurationsTableColumn _col2 = _goaltable.Columns.FirstOrDefault(p => p.ColumnName == _linked.DisplayColumn);
                        o += "\"" + _col2.SearchMethod + "\",";
                    }
                    else
                    {
                        ViewConfigurationsView _goalview = CMSConfiguration.ViewConfigurations.View.FirstOrDefault(p => p.ViewName == _linked.ForeignTable);

                        ViewConfigurationsViewColumn _viewcol2 = _goalview.Columns.FirstOrDefault(p => p.ColumnName == _linked.DisplayColumn);
                        o += "\"" + _viewcol2.SearchMethod + "\",";
                    }
                }
                else
                    o += "\"" + _col.SearchMethod + "\",";
            }
            o = o.Trim(new char[] { ',' });
            o += "), new Array(";

            //MAX LENGTH

            foreach (TableConfigurationsTableColumn _col in Columns)
            {
                // The maximum length repeats the key column's Size for the display entry.
                o += "\"" + _col.Size + "\",";

                TableConfigurationsTableLinkedTable _linked = CurrentTable.LinkedTables.FirstOrDefault(p => p.SourceColumn == _col.ColumnName);

                if (_linked != null)
                    o += "\"" + _col.Size + "\",";
            }
            o = o.Trim(new char[] { ',' });
            o += "));" + NL;


            // Registers the configuration under the table name. WriteJSConfig finds a block's end
            // by this o.put line.
            o += "o.put(\"" + CurrentTable.TableName + "\",c);";
        }

        return (o);

    }

    /// <summary>
    /// Converts the data from the View Configuration to a JavaScript array entry
    /// </summary>
    /// <param name="CurrentView">ViewConfigurationsView</param>
    /// <returns>String representing a configuration for an expected JavaScript array</returns>
    internal string GetViewConfigJS(ViewConfigurationsView CurrentView)
    {
        // Mirrors GetTableConfigJS with one entry per column, since views carry no links. Insert,
        // update and linked flags are fixed at 0, edit methods are empty, validate flags are 0,
        // and the child-table array stays empty.
        string o = "";
        string val;

        List<ViewConfigurationsViewColumn> Columns = CurrentView.Columns.OrderBy(p => p.SortOrder).ToList();

        o += "c=new TableConfig(\"" + CurrentView.ViewName + "\",\"" + HttpUtility.HtmlEncode(CurrentView.DisplayName.Replace(",", " ").Replace("'", "''")) + "\",\"\",\"\",1,"
            + CurrentView.PageSize + ",1," ;
             // Concurrency is written as 0, and the following slot as 1, where the table form
             // writes a fixed 0.
             o+="0";
                o+=",1";
              o+=",\"" + CurrentView.PrimaryKey + "\",\"" + CurrentView.Color + "\");" + NL;
        {

            o += "c.Display= new display(new Array(";
            //DISPLAY COLUMNS
            //default sort col
            foreach (ViewConfigurationsViewColumn _col in Columns)
                o += "\"" + _col.ColumnName + "\",";

            o = o.Trim(new char[] { ',' });
            o += "),new Array(";
            //DATA TYPE AND CREATION
            foreach (ViewConfigurationsViewColumn _col in Columns)
            {
                o += "\"" + _col.DataType.ToLower() + ",";
                o += Convert.ToInt16(Convert.ToBoolean(_col.Nullable)) + ",0,0,";
                o += "0\",";

            }

            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //DISPLAY AS

            foreach (ViewConfigurationsViewColumn _col in Columns)
            {

                o += "\"" + _col.DisplayAs + "\",";
            }

            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //DISPLAY METHOD

            foreach (ViewConfigurationsViewColumn _col in Columns)
                o += "\"" + _col.DisplayMethod + "\",";

            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //EDIT METHOD

            foreach (ViewConfigurationsViewColumn _col in Columns)
            {
                o += "\"\",";
            }

            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //SIZE

            foreach (ViewConfigurationsViewColumn _col in Columns)
            {
                val = "0";
                if (Convert.ToBoolean(_col.IncludeDisplay))
                    val = "1";

                o += pq(val) + ",";
            }

            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //NOJOIN COLUMNS

            foreach (ViewConfigurationsViewColumn _col in Columns)
            {
                val = "0";
                if (Convert.ToBoolean(_col.IncludeDetail))
                    val = "1";

                o += pq(val) + ",";
            }
            o = o.Trim(new char[] { ',' });
            o += "),new Array(";

            //VALIDATE

            foreach (ViewConfigurationsViewColumn _col in Columns)
            {
                val = "0";

                o += pq(val) + ",";
            }
            o = o.Trim(new char[] { ',' });
            // This append and the next one open and close the child-table array with nothing
            // inside.
            o += "),new Array(";
            //CHILD TABLE
            o += "),new Array(";

            //SEARCH METHOD

            foreach (ViewConfigurationsViewColumn _col in Columns)
            {
                o += "\"" + _col.SearchMethod + "\",";
            }

            o = o.Trim(new char[] { ',' });

            o += "));" + NL;

            o += "o.put(\"" + CurrentView.ViewName + "\",c);";
        }

        return (o);
    }

    /// <summary>
    /// Selects the appropriate display method for a column, if no method is available a generic nn(val) is returned
    /// </summary>
    /// <param name="c">Column</param>
    /// <returns>A string representing an appropriate display method for a column</returns>
    private string GetDisplayMethod(Column c)
    {
        // Text columns whose name contains "email" (in any case) get the email display method
        // before the configured methods are consulted. For example, nvarchar ContactEmail gives
        // email(val,'','').
        switch (c.DataType.ToLower())
        {
            case "char":
            case "nchar":
            case "nvarchar":
            case "varchar":
            case "sysname":
            case "sql_variant":
            case "ntext":
            case "nvarcharmax":
            case "text":
                if (c.Name.ToLower().IndexOf("email") != -1)
                    return ("email(val,'','')");

                break;
        }


        // DefaultForTypes is a comma list. Wrapping both it and the type in commas makes the match
        // exact, so "char" does not match "nchar". The first matching Display method wins, with
        // nn(val) as the fallback.
        List<MethodsMethod> M = CMSConfiguration.Methods.Method.Where(p => p.type == "Display" && (("," + p.DefaultForTypes + ",").IndexOf("," + c.DataType.ToLower() + ",") != -1)).ToList();

        if (M.Count > 0)
            return (M.First().Expression);
        else
            return ("nn(val)");
    }

    /// <summary>
    /// Gets the appropriate edit method for a data type formated as a string
    /// </summary>
    /// <param name="c">Column</param>
    /// <returns>String with the appropriate routine for an edit form</returns>
    private string GetEditMethod(Column c)
    {
        return (GetEditorMethod(c.DataType.ToString(), c.Length));
    }

    /// <summary>
    /// Gets the appropriate execute method for a procedure parameter as a string
    /// </summary>
    /// <param name="p">Procedure parameter</param>
    /// <returns>string representing the display method to use</returns>
    private string GetExecuteMethod(Parameter p)
    {
        return (GetEditorMethod(p.DataType.ToString(), p.Length));
    }

    /// <summary>
    /// Gets an appropriate edit method based upon the characters of a datatype
    /// </summary>
    /// <param name="DataType">Data Type</param>
    /// <param name="Size">size</param>

    /// <returns>String representing the data entry method</returns>
    private string GetEditorMethod(string DataType, int Size)
    {
        // Short text types of length up to 100 get a TextBox editor. Longer ones, such as
        // nvarchar(200), fall through to the configured Edit methods, and no match gives an empty
        // string.
        switch (DataType.ToLower())
        {
            case "char":
            case "nchar":
            case "nvarchar":
            case "varchar":
            case "sysname":
            case "sql_variant":
                if (Size < 101)
                    return ("TextBox(obj,ind,val,'',objecttype)");
                break;
        }

        List<MethodsMethod> M = CMSConfiguration.Methods.Method.Where(p => p.type == "Edit" && (("," + p.DefaultForTypes + ",").IndexOf("," + DataType.ToLower() + ",") != -1)).ToList();

        if (M.Count > 0)
            return (M.First().Expression);
        else
            return ("");
    }

    /// <summary>
    /// Gets the appropriate Search method for a column as a string
    /// </summary>
    /// <param name="c">Column</param>
    /// <returns>String with the appropriate search method</returns>
    private string GetSearchMethod(Column c)
    {
        // Same exact type match against the configured Search methods. No match gives an empty
        // string.
        List<MethodsMethod> M = CMSConfiguration.Methods.Method.Where(p => p.type == "Search" && (("," + p.DefaultForTypes + ",").IndexOf("," + c.DataType.ToLower() + ",") != -1)).ToList();

        if (M.Count > 0)
            return (M.First().Expression);
        else
            return ("");
    }

    /// <summary>
    /// Returns true or false if the column can be included in the data validation for the insert / update forms
    /// </summary>
    /// <param name="c">Column</param>
    /// <returns>true or false if the column can be included in the data validation for the insert / update forms</returns>
    public bool Validate(Column c)
    {
        // Identity, computed and timestamp columns are excluded because SQL Server fills their
        // values. Every other column, nullable or not, is marked for validation.
        if (c.Identity || c.Computed || c.DataType.ToLower() == "timestamp")
            return (false);

        return (true);
    }

    /// <summary>
    /// Encloses a string within quotes and returns the string
    /// </summary>
    /// <param name="e">A string list</param>
    /// <returns>Returns a string containing the original string seperated by a comma and enclosed with double quotes</returns>
    private string pq(string e)
    {
        // Splits on commas and quotes each part. For example, "0,1" becomes "0","1", and an empty
        // input gives one empty quoted entry.
        string ret = "";
        foreach (string s in e.Split(new char[] { ',' }))
            ret += "\"" + s + "\",";

        return (ret.Trim(new char[] { ',' }));
    }

    /// <summary>
    /// Gets the linked column for a href, typically this is a column with a name linked too but may change path to best 
    /// display the data based upon the representation of the dataype
    /// </summary>
    /// <param name="LinkedCol">The column that is being linked too</param>
    /// <param name="LinkedTable">The table where the column is linked to</param>

    /// <returns>Name of the column to display</returns>
    public static string GetLinkedParameter(Column LinkedCol, Table LinkedTable)
    {
        // The first column of a display type is the fallback choice. A display-type column whose
        // name contains "name" replaces it and ends the search. For example, Customers(CustomerID
        // int, Code char, FullName nvarchar) gives FullName. With only int columns, the linked key
        // column itself is returned.
        Column AlternateReturn = null;

        foreach (Column c in LinkedTable.Columns)
        {
            string s = c.DataType.ToLower();

            if (DISPLAYCOLUMNTYPES.IndexOf("|" + s + "|") != -1)
            {
                if (AlternateReturn == null)
                    AlternateReturn = c;

                if (c.Name.ToLower().IndexOf("name") != -1)
                {
                    AlternateReturn = c;
                    break;
                }
            }
        }

        if (AlternateReturn == null)
            AlternateReturn = LinkedCol;

        return (AlternateReturn.Name);
    }
    /// <summary>
    /// Text types that take a length in procedure declarations. Callers search for "|" + type, so
    /// "|nvarchar" is found but "|int" is not.
    /// </summary>
    public static string WIDTHCOLUMNS = "|nvarchar|nchar|char|varchar|sysname|";
    public static string DATECOLUMNS = "|datetime|date|datetime2|datetimeoffset|smalldatetime|time|";
    /// <summary>
    /// Types GetLinkedParameter accepts as display columns. They are searched with pipes on both
    /// sides, so a match is exact.
    /// </summary>
    public static string DISPLAYCOLUMNTYPES = "|nvarchar|nchar|char|varchar|sysname|money|datetime|smalldatetime|date|nvarcharmax|varcharmax|";
    /// <summary>
    /// Character class that matches an apostrophe, comma, double quote or backslash. Its pattern
    /// text also replaces [CHARACTERS] in the warning message.
    /// </summary>
    public static Regex ILLEGALCHARACTERS = new Regex("[\\',\"\\\\]");
    /// <summary>
    /// Types that only add a warning in XMLPROC, XMLVIEW and XMLTABLE; the comparison ignores case.
    /// </summary>
    public static string[] UNSUPPORTED_DATATYPES = new string[] { "hierarchyid", "geometry", "geography" };
    /// <summary>
    /// Prefixed a string suffixes the string with a _ and forces the characters into uppercase and returns the string
    /// </summary>
    /// <param name="prefix">Prefix</param>
    /// <param name="name">string</param>
    /// <param name="toupper">True or false if the callere wants the entire string forced into upper case</param>
    /// <returns>The transformed string</returns>
    public string TransformToVariable(string prefix, string name, bool toupper)
    {
        // Letters, digits and underscores are kept, '[' is dropped, and any other character
        // becomes '_'. Casing is then normalised, and MakeUpCaseAfterUnderscore joins the words.
        // For example, "[order date]" gives "order_date_", then "Order_date_", trimmed to
        // "Order_date", and finally "OrderDate".
        string rtn = "";

        // Null or empty input gives an empty string before any character is examined.
        if (String.IsNullOrEmpty(name))
            return (string.Empty);



        char[] characters = name.ToCharArray();

        for (int i = 0; i < characters.Length; i++)
        {
            if (characters[i] >= 'a' && characters[i] <= 'z' || characters[i] >= 'A' && characters[i] <= 'Z' || characters[i] >= '0' && characters[i] <= '9' || characters[i] == '_')
            {
                rtn += characters[i].ToString();
                continue;
            }

            if (characters[i] == '[')
                continue;

            rtn += "_";
        }

        if (toupper)
        {
            rtn = rtn.ToUpper();
        }
        else //upcase first character
        {
            // Leading underscores are skipped, so the first real character is upper-cased and
            // everything after it lower-cased. Capitals inside the name are lost, so "OrderID"
            // becomes "Orderid".
            int counter = 0;

            while (counter < rtn.Length && rtn.Substring(counter, 1) == "_")
                counter++;

            if (counter < rtn.Length)
                rtn = rtn.Substring(0, counter).ToLower() + rtn.Substring(counter, 1).ToUpper() + rtn.Substring(counter + 1).ToLower();



        }

        if (rtn.ToCharArray()[0] >= '0' && rtn.ToCharArray()[0] <= '9')
            rtn = "_" + rtn;

        rtn = rtn.Trim(new char[] { '_' });

        // The prefix is added after the underscore trim, so its own underscores are kept and then
        // handled by MakeUpCaseAfterUnderscore.
        rtn = prefix + rtn;

        rtn = MakeUpCaseAfterUnderscore(rtn);

        return rtn;
    }


    /// <summary>
    /// Makes the first character after an underscore upper case
    /// </summary>
    /// <param name="s">string</param>
    /// <returns>The string with the characters after underscores in upper case</returns>
    private static string MakeUpCaseAfterUnderscore(string s)
    {
        // Each pass removes the first underscore and upper-cases the character after it, while an
        // underscore remains past index 0. An underscore followed by only one final character ends
        // the loop and stays, so "Order_date" becomes "OrderDate" but "Col_x" stays "Col_x".
        if (s.IndexOf('_') == -1)
            return s;

        while (s.IndexOf('_', 1) != -1)
        {
            int ind = s.IndexOf('_');

            if (ind < s.Length - 2 && ind != 0)
                s = s.Substring(0, ind) + s.Substring(ind + 1, 1).ToUpper() + s.Substring(ind + 2);

            if (ind >= s.Length - 2)
                break;
        }
        return s;
    }

    /// <summary>
    /// Cuts the schema ID from a string
    /// </summary>
    /// <param name="s">string containing the schema components</param>

    /// <returns>A stripped string of the schema components</returns>
    private string clearschema(string s)
    {
        // Keeps the text after the last dot: "dbo.Orders" gives "Orders", and a name without dots
        // comes back unchanged.
        if (s.IndexOf(".") != -1)
            s = s.Substring(s.LastIndexOf(".") + 1);

        return (s);
    }

    /// <summary>
    /// Creates an XML node within a document
    /// </summary>
    /// <param name="_doc">the current XML document</param>
    /// <param name="NodeName">The node name to create</param>
    /// <param name="InnerText">The inner text for the XML node</param>
    /// <returns>An xml node object</returns>
    private XmlNode NewNode(XmlDocument _doc, string NodeName, string InnerText)
    {
        // Setting InnerText stores the text as a text node, escaping any markup characters in it.
        XmlNode s = _doc.CreateNode(XmlNodeType.Element, "", NodeName, "");
        s.InnerText = InnerText;
        return (s);
    }

    /// <summary>
    /// Writes the JavaScript configuration for the CMS
    /// </summary>
    /// <param name="js">JavaScript code to write into the config file</param>
    /// <param name="SourceFile">The source file location</param>
    /// <param name="_vs">The view config object</param>
    private void WriteJSConfig(string js, string SourceFile, View _vs)
    {
        // Replaces a view's existing block, from its c=new TableConfig("schema.name" line through
        // its o.put line, with js. If no block exists, js is inserted before the last
        // LoadPanelSets() call. Double line breaks anywhere in the file are then collapsed to
        // single ones.
        string crlf = Environment.NewLine;

        string s = System.IO.File.ReadAllText(SourceFile);

        string find = "o.put(\"" + _vs.Schema + "." + _vs.Name + "\",c);";

        int index = s.IndexOf("c=new TableConfig(\"" + _vs.Schema + "." + _vs.Name + "\"");

        // The o.put line is searched for only from the block start onward, so an identical line
        // earlier in the file is not taken as the end.
        if (index != -1)
            s = s.Substring(0, index) + js + s.Substring(index + s.Substring(index).IndexOf(find) + find.Length);
        else
            s = s.Substring(0, s.LastIndexOf("LoadPanelSets()")) + js + crlf + s.Substring(s.LastIndexOf("LoadPanelSets()"))
                ;

        s = s.Replace(crlf + crlf, crlf);


        System.IO.File.WriteAllText(SourceFile, s);
    }

    /// <summary>
    /// Writes the JavaScript configuration for the CMS
    /// </summary>
    /// <param name="js">JavaScript code to write into the config file</param>
    /// <param name="SourceFile">The source file location</param>
    /// <param name="_ps">The procedure object</param>
    private void WriteJSConfig(string js, string SourceFile, Procedure _ps)
    {
        // Same replacement, keyed on c=new ProcConfig. A new block goes before the last closing
        // brace in the file.
        string crlf = Environment.NewLine;

        string s = System.IO.File.ReadAllText(SourceFile);

        string find = "o.put(\"" + _ps.Schema + "." + _ps.Name + "\",c);";

        int index = s.IndexOf("c=new ProcConfig(\"" + _ps.Schema + "." + _ps.Name + "\"");

        if (index != -1)
            s = s.Substring(0, index) + js + s.Substring(index + s.Substring(index).IndexOf(find) + find.Length);
        else
            s = s.Substring(0, s.LastIndexOf("}")) + js + crlf + s.Substring(s.LastIndexOf("}"));

        s = s.Replace(crlf + crlf, crlf);

        System.IO.File.WriteAllText(SourceFile, s);
    }

}
