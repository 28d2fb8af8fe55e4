/*
 * Static helper for the CMS web app: it loads the permission, user, role and database lists and
 * the serialized table, view, procedure, method and translation configurations from XML files
 * under ApplicationObject.WebDirectory\XML, and writes the editable ones back. It also builds
 * JavaScript source strings from that configuration and the session user's roles. The save methods
 * write child elements in the same order the load methods read them by position, so the two must
 * be changed together. Most methods read or fill the static collections on CMSConfiguration.
 * Smaller helpers convert column names and SQL type names, encrypt stored passwords, render tables
 * as HTML, fetch URLs, expire in-memory files and mail an activity report.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Net;
using System.Collections;
using System.Web;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web.SessionState;
using System.Web.Security;
using System.Data;
using System.Linq;

public sealed class Utility
{
    /// <summary>
    /// Role entry kept in CMSConfiguration.Roles, keyed by RoleName; LoadRoles builds it and
    /// SaveRoles writes it out.
    /// </summary>
    public struct Role
    {
        public string RoleName;
        public bool IsAdmin;
        public Role(string _RoleName,bool _IsAdmin)
        {
            RoleName = _RoleName;
            IsAdmin = _IsAdmin;
        }
    }

    /// <summary>
    /// File held in ApplicationObject.FileCollection; CleanInMemoryFiles removes entries whose
    /// CreatedDate is more than 20 minutes old.
    /// </summary>
    public struct FileObject
    {
        public byte[] FileContents;
        public string FileName;
        public string FilePath;
        public DateTime CreatedDate;
    }

    /// <summary>
    /// Result wrapper with a payload, an error flag and a ResponseType that tells what kind of
    /// payload Response holds.
    /// </summary>
    public struct ResponseObject
    {
        public object Response;
        public bool IsError;
        public ResponseType Type;
        public string Handler;
        public int TotalRows;
    }

    /// <summary>
    /// Each member has an explicit number, so reordering members does not change the values.
    /// </summary>
    public enum ResponseType : int
    {
        Script = 1,
        Message = 2,
        Array = 3,
        DataArray = 4,
        Boolean = 5,
        DataTable = 6,
        Redirect = 7,
        DataRow = 8,
        Integer = 9,
        HTML = 10,
        MessageAndRedirect = 11,
    }

    /// <summary>
    /// Copies the request's Cache and Application state into static holders so later static code
    /// can reach them without an HttpContext.
    /// </summary>
    public static void Configure(HttpContext Context)
    {
        CMSConfiguration.GlobalCache = Context.Cache;
        ApplicationObject.ApplicationReference = Context.Application;

    }

    /// <summary>
    /// When settings are loaded, returns UTC shifted by Settings.TimeZoneOffset hours, so an offset
    /// of 2 gives UTC plus two hours; otherwise it falls back to the server's local clock.
    /// </summary>
    public static DateTime LocalTime
    {
        get
        {
            if (!(Settings._docSettings == null))
            {
                return System.DateTime.Now.ToUniversalTime().AddHours(Settings.TimeZoneOffset);
            }
            return System.DateTime.Now;
        }
    }

    /// <summary>
    /// Turns a column or alias expression into an identifier made of the prefix plus letters,
    /// digits and case changes. Worked example, prefix "txt", name "[Order Date]", toupper false:
    /// '[' is dropped, the space and ']' become '_' giving "Order_Date_", casing gives
    /// "Order_date_", trimming gives "Order_date", prefixing gives "txtOrder_date", and
    /// MakeUpCaseAfterUnderscore returns "txtOrderDate".
    /// </summary>
    public static string TransformToVariable(string prefix, string name, bool toupper)
    {
        string _name = "";
        name = name.Trim();
        // Substring(5) keeps the space after "AS"; that space becomes '_' below and is removed
        // again by Trim('_').
        if (name.StartsWith("'' AS "))
        {
            name = name.Substring(5);
        }

        if (String.IsNullOrEmpty(name))
        {
            return String.Empty;
        }

        char[] buffer = name.ToCharArray();

        for (int i = 0; i < buffer.Length; i++)
        {
            // Keeps only ASCII a-z, A-Z, 0-9 and underscore.
            if ((buffer[i] >= (char)97 && buffer[i] <= (char)122) ||
                (buffer[i] >= (char)65 && buffer[i] <= (char)90) ||
               (buffer[i] >= (char)48 && buffer[i] <= (char)57) || buffer[i] == (char)95)
            {
                _name += buffer[i].ToString();
            }
            else
            {


                // '[' is dropped outright, while every other character, including ']', becomes
                // '_'.
                if (buffer[i] != (char)91)
                {
                    _name += "_";


                }
            }
        }

        // Upper-case mode keeps all letters capitalised; the other mode lower-cases everything
        // except the first character after any leading underscores.
        if (toupper)
        {
            _name = _name.ToUpper();
        }
        else
        {
            // Skips leading underscores so the capital goes on the first real character, for
            // example "__abc" becomes "__Abc".
            int t = 0;
            while ((t < _name.Length) && (_name.Substring(t, 1) == "_"))
            {
                t++;
            }

            if (t < _name.Length)
                _name = _name.Substring(0, t).ToLower() + _name.Substring(t, 1).ToUpper() + _name.Substring(t + 1).ToLower();
        }

        if (_name != "" && _name.ToCharArray()[0] >= '0' && _name.ToCharArray()[0] <= '9')
        {
            _name = "_" + _name;
        }

        // Trimming runs before the prefix is added, so underscores inside the prefix are kept.
        _name = _name.Trim('_');
        _name = prefix + _name;
        _name = MakeUpCaseAfterUnderscore(_name);
        return _name;
    }

    /// <summary>
    /// Removes each underscore found at index 1 or later and upper-cases the character after it,
    /// for example "a_bc_de" becomes "aBcDe". The loop stops at an underscore that is followed by
    /// only one character, so "a_b" and "ab_c" come back unchanged, and an underscore at index 0 is
    /// never touched.
    /// </summary>
    private static string MakeUpCaseAfterUnderscore(string s)
    {

        while (s.IndexOf('_') != -1)
        {
            // Searching from index 1 means a leading underscore is never removed.
            int i = s.IndexOf('_', 1);
            if (i == -1)
            {
                break;
            }
            if ((i < s.Length - 2) && (i != 0))
            {
                s = s.Substring(0, i) + s.Substring(i + 1, 1).ToUpper() + s.Substring(i + 2);
            }
            // An underscore in one of the last two positions is left as is and ends the loop.
            if (i >= s.Length - 2)
            {
                break;
            }
            if (s.IndexOf('_',1) == -1)
            {
                break;
            }
            

        }

        return s;
    }

    /// <summary>
    /// Maps a SQL Server type name, in any letter case, to a DbType. Names not listed, and
    /// sql_variant, map to DbType.Object. Note that tinyint maps to Int16, float and real to
    /// Double, and the money types to Decimal.
    /// </summary>
    public static DbType GetDBType(string dbType)
    {
        switch (dbType.ToLower())
        {
            case "bit":
                return DbType.Boolean;
            case "tinyint":
                return DbType.Int16;
            case "timestamp":
            case "binary":
            case "varbinary":
            case "image":
            case "variant":
                return DbType.Binary;
            case "datetime":
            case "smalldatetime":
                return DbType.DateTime;
            case "date":
                return DbType.Date;
            case "time":
                return DbType.Time;
            case "datetime2":
                return DbType.DateTime2;
            case "datetimeoffset":
                return DbType.DateTimeOffset;
            case "float":
                return DbType.Double;
            case "money":
            case "smallmoney":
                return DbType.Decimal;
            case "uniqueidentifier":
                return DbType.Guid;
            case "smallint":
                return DbType.Int16;
            case "int":
                return DbType.Int32;
            case "bigint":
                return DbType.Int64;
            case "decimal":
                return DbType.Decimal;
            case "real":
                return DbType.Double;
            case "numeric":
                return DbType.Decimal;
            case "char":
            case "varchar":
            case "nchar":
            case "nvarchar":
            case "ntext":
            case "text":
                return DbType.String;
            case "xml":
                return DbType.Xml;
            case "sql_variant":
                return DbType.Object;
            default:
                return DbType.Object;
        }
    }



    /// <summary>
    /// Reads TablePermissions.config. Each Permission element is read by position: table|role text,
    /// then View, Edit, Insert, Delete, Detail and Search, which is the order SavePermissions
    /// writes. Convert.ToBoolean accepts "true" or "false" in any case and throws on anything else.
    /// </summary>
    public static List<CMSConfiguration.TablePermission> LoadTablePermissions()
    {
        List<CMSConfiguration.TablePermission> Permissions = new List<CMSConfiguration.TablePermission>();
        XmlDocument doc = new XmlDocument();
        doc.Load(ApplicationObject.WebDirectory + "\\XML\\TablePermissions.config");

        // Takes the last top-level node as the root, which skips a leading XML declaration if the
        // file has one.
        XmlNode PermissionsNode = doc.ChildNodes[doc.ChildNodes.Count - 1];
        XmlNode PermissionNode;
        IEnumerator enumerator = PermissionsNode.GetEnumerator();
        int MaxObjects = Settings.MaxObjects;
        while (enumerator.MoveNext())
        {
            PermissionNode = (XmlNode)enumerator.Current;
            string TableRole = PermissionNode.ChildNodes[0].InnerText;
            bool CanView = Convert.ToBoolean(PermissionNode.ChildNodes[1].InnerText);
            bool CanEdit = Convert.ToBoolean(PermissionNode.ChildNodes[2].InnerText);
            bool CanInsert = Convert.ToBoolean(PermissionNode.ChildNodes[3].InnerText);
            bool CanDelete = Convert.ToBoolean(PermissionNode.ChildNodes[4].InnerText);
            bool CanDetail = Convert.ToBoolean(PermissionNode.ChildNodes[5].InnerText);
            bool CanSearch = Convert.ToBoolean(PermissionNode.ChildNodes[6].InnerText);
            // The first field is split on '|' into table name (index 0) and role name (index 1);
            // text without a '|' throws IndexOutOfRangeException.
            string RoleName = TableRole.Split('|')[1];
            CMSConfiguration.TablePermission p = new CMSConfiguration.TablePermission(RoleName, TableRole.Split('|')[0], CanView, CanEdit, CanInsert, CanDelete, CanDetail, CanSearch);
            Permissions.Add(p);
        }
        return Permissions;
    }

    /// <summary>
    /// Same layout as the table file, but only View, Detail and Search follow the view|role field.
    /// </summary>
    public static List<CMSConfiguration.ViewPermission> LoadViewPermissions()
    {
        List<CMSConfiguration.ViewPermission> Permissions = new List<CMSConfiguration.ViewPermission>();
        XmlDocument doc = new XmlDocument();
        doc.Load(ApplicationObject.WebDirectory + "\\XML\\ViewPermissions.config");

        XmlNode PermissionsNode = doc.ChildNodes[doc.ChildNodes.Count - 1];
        XmlNode PermissionNode;
        IEnumerator enumerator = PermissionsNode.GetEnumerator();
        int MaxObjects = Settings.MaxObjects;
        while (enumerator.MoveNext())
        {
            PermissionNode = (XmlNode)enumerator.Current;
            string ViewRole = PermissionNode.ChildNodes[0].InnerText;
            bool CanView = Convert.ToBoolean(PermissionNode.ChildNodes[1].InnerText);
            bool CanDetail = Convert.ToBoolean(PermissionNode.ChildNodes[2].InnerText);
            bool CanSearch = Convert.ToBoolean(PermissionNode.ChildNodes[3].InnerText);
            string RoleName = ViewRole.Split('|')[1];
            CMSConfiguration.ViewPermission p = new CMSConfiguration.ViewPermission(RoleName, ViewRole.Split('|')[0], CanView, CanDetail, CanSearch);
            Permissions.Add(p);
        }
        return Permissions;
    }

    /// <summary>
    /// Each entry holds a proc|role field followed by an Execute flag.
    /// </summary>
    public static List<CMSConfiguration.ProcPermission> LoadProcPermissions()
    {
        List<CMSConfiguration.ProcPermission> Permissions = new List<CMSConfiguration.ProcPermission>();
        XmlDocument doc = new XmlDocument();
        doc.Load(ApplicationObject.WebDirectory + "\\XML\\ProcPermissions.config");

        // Unlike the table and view loaders, this takes the first top-level node as the root, so
        // the root element must come first in the file.
        XmlNode PermissionsNode = doc.ChildNodes[0];
        XmlNode PermissionNode;
        IEnumerator enumerator = PermissionsNode.GetEnumerator();
        int MaxObjects = Settings.MaxObjects;
        while (enumerator.MoveNext())
        {
            PermissionNode = (XmlNode)enumerator.Current;
            string ProcRole = PermissionNode.ChildNodes[0].InnerText;
            bool CanExecute = Convert.ToBoolean(PermissionNode.ChildNodes[1].InnerText);
            Permissions.Add(new CMSConfiguration.ProcPermission(ProcRole.Split('|')[1], ProcRole.Split('|')[0], CanExecute));
        }
        return Permissions;
    }

    /// <summary>
    /// Each entry holds a page|role field followed by an Execute flag; the root is taken as the
    /// first node, as in LoadProcPermissions.
    /// </summary>
    public static List<CMSConfiguration.PagePermission> LoadPagePermissions()
    {
        List<CMSConfiguration.PagePermission> Permissions = new List<CMSConfiguration.PagePermission>();
        XmlDocument doc = new XmlDocument();
        doc.Load(ApplicationObject.WebDirectory + "\\XML\\PagePermissions.config");

        XmlNode PermissionsNode = doc.ChildNodes[0];
        XmlNode PermissionNode;
        IEnumerator enumerator = PermissionsNode.GetEnumerator();
        while (enumerator.MoveNext())
        {
            PermissionNode = (XmlNode)enumerator.Current;
            string PageRole = PermissionNode.ChildNodes[0].InnerText;
            bool CanExecute = Convert.ToBoolean(PermissionNode.ChildNodes[1].InnerText);
            string RoleName = PageRole.Split('|')[1];
            CMSConfiguration.PagePermission p = new CMSConfiguration.PagePermission(RoleName, PageRole.Split('|')[0], CanExecute);
            Permissions.Add(p);
        }
        return Permissions;
    }

    /// <summary>
    /// Rewrites all four permission files from the CMSConfiguration lists, one new XmlDocument per
    /// file. The child order in each Permission element must match the positions the
    /// Load*Permissions methods read.
    /// </summary>
    public static void SavePermissions()
    {
        XmlDocument doc = new XmlDocument();
        XmlNode PermissionsNode = doc.CreateNode(XmlNodeType.Element, "", "Permissions", "");
        XmlNode PermissionNode;
        XmlNode TableRoleNode;
        XmlNode ViewNode;
        XmlNode EditNode;
        XmlNode InsertNode;
        XmlNode DeleteNode;
        XmlNode DetailNode;
        XmlNode SearchNode;
        // Builds a TableRole field as "table|role", then writes the six flags as lower-case "true"
        // or "false" in the order View, Edit, Insert, Delete, Detail, Search.
        foreach (CMSConfiguration.TablePermission p in CMSConfiguration.TablePermissions)
        {
            PermissionNode = doc.CreateNode(XmlNodeType.Element, "", "Permission", "");

            TableRoleNode = doc.CreateNode(XmlNodeType.Element, "", "TableRole", "");
            TableRoleNode.InnerText = p.TableName + "|" + p.RoleName;

            ViewNode = doc.CreateNode(XmlNodeType.Element, "", "View", "");
            ViewNode.InnerText = p.View.ToString().ToLower();

            EditNode = doc.CreateNode(XmlNodeType.Element, "", "Edit", "");
            EditNode.InnerText = p.Edit.ToString().ToLower();

            InsertNode = doc.CreateNode(XmlNodeType.Element, "", "Insert", "");
            InsertNode.InnerText = p.Add.ToString().ToLower();

            DeleteNode = doc.CreateNode(XmlNodeType.Element, "", "Delete", "");
            DeleteNode.InnerText = p.Delete.ToString().ToLower();

            DetailNode = doc.CreateNode(XmlNodeType.Element, "", "Detail", "");
            DetailNode.InnerText = p.Detail.ToString().ToLower();

            SearchNode = doc.CreateNode(XmlNodeType.Element, "", "Search", "");
            SearchNode.InnerText = p.Search.ToString().ToLower();

            PermissionNode.AppendChild(TableRoleNode);
            PermissionNode.AppendChild(ViewNode);
            PermissionNode.AppendChild(EditNode);
            PermissionNode.AppendChild(InsertNode);
            PermissionNode.AppendChild(DeleteNode);
            PermissionNode.AppendChild(DetailNode);
            PermissionNode.AppendChild(SearchNode);
            PermissionsNode.AppendChild(PermissionNode);
        }
        // The root is appended only after all children, so each file has exactly one root element.
        doc.AppendChild(PermissionsNode);
        doc.Save(ApplicationObject.WebDirectory + "\\XML\\TablePermissions.config");


        //Save ViewPermissions
        doc = new XmlDocument();
        PermissionsNode = doc.CreateNode(XmlNodeType.Element, "", "Permissions", "");
        foreach (CMSConfiguration.ViewPermission p in CMSConfiguration.ViewPermissions)
        {
            PermissionNode = doc.CreateNode(XmlNodeType.Element, "", "Permission", "");

            // The element is named TableRole even for views; LoadViewPermissions reads by
            // position, so the name does not matter there.
            XmlNode ViewRoleNode = doc.CreateNode(XmlNodeType.Element, "", "TableRole", "");
            ViewRoleNode.InnerText = p.ViewName + "|" + p.RoleName;

            XmlNode ViewNode2 = doc.CreateNode(XmlNodeType.Element, "", "View", "");
            ViewNode2.InnerText = p.View.ToString().ToLower();

            XmlNode DetailNode2 = doc.CreateNode(XmlNodeType.Element, "", "Detail", "");
            DetailNode2.InnerText = p.Detail.ToString().ToLower();

            XmlNode SearchNode2 = doc.CreateNode(XmlNodeType.Element, "", "Search", "");
            SearchNode2.InnerText = p.Search.ToString().ToLower();

            PermissionNode.AppendChild(ViewRoleNode);
            PermissionNode.AppendChild(ViewNode2);
            PermissionNode.AppendChild(DetailNode2);
            PermissionNode.AppendChild(SearchNode2);
            PermissionsNode.AppendChild(PermissionNode);
        }
        doc.AppendChild(PermissionsNode);
        doc.Save(ApplicationObject.WebDirectory + "\\XML\\ViewPermissions.config");


        // Procedure permissions: a proc|role field followed by Execute.
        doc = new XmlDocument();
        PermissionsNode = doc.CreateNode(XmlNodeType.Element, "", "Permissions", "");
        foreach (CMSConfiguration.ProcPermission p in CMSConfiguration.ProcPermissions)
        {
            PermissionNode = doc.CreateNode(XmlNodeType.Element, "", "Permission", "");

            XmlNode ProcRoleNode = doc.CreateNode(XmlNodeType.Element, "", "ProcRole", "");
            ProcRoleNode.InnerText = p.ProcName + "|" + p.RoleName;

            XmlNode ExecuteNode = doc.CreateNode(XmlNodeType.Element, "", "Execute", "");
            ExecuteNode.InnerText = p.Execute.ToString().ToLower();

            PermissionNode.AppendChild(ProcRoleNode);
            PermissionNode.AppendChild(ExecuteNode);
            PermissionsNode.AppendChild(PermissionNode);
        }
        doc.AppendChild(PermissionsNode);
        doc.Save(ApplicationObject.WebDirectory + "\\XML\\ProcPermissions.config");

        // Page permissions: a page|role field followed by Execute.
        doc = new XmlDocument();
        PermissionsNode = doc.CreateNode(XmlNodeType.Element, "", "Permissions", "");
        foreach (CMSConfiguration.PagePermission p in CMSConfiguration.PagePermissions)
        {
            PermissionNode = doc.CreateNode(XmlNodeType.Element, "", "Permission", "");

            XmlNode PageRoleNode = doc.CreateNode(XmlNodeType.Element, "", "PageRole", "");
            PageRoleNode.InnerText = p.PageName + "|" + p.RoleName;

            XmlNode ExecuteNode = doc.CreateNode(XmlNodeType.Element, "", "Execute", "");
            ExecuteNode.InnerText = p.Execute.ToString().ToLower();

            PermissionNode.AppendChild(PageRoleNode);
            PermissionNode.AppendChild(ExecuteNode);
            PermissionsNode.AppendChild(PermissionNode);
        }
        doc.AppendChild(PermissionsNode);
        doc.Save(ApplicationObject.WebDirectory + "\\XML\\PagePermissions.config");


    }

    /// <summary>
    /// Writes Users.config from CMSConfiguration.UsersHashTable in the order username, password,
    /// userroles, which is the order LoadUsers reads by position.
    /// </summary>
    public static void SaveUsers()
    {
        XmlDocument doc = new XmlDocument();
        XmlNode UsersNode = doc.CreateNode(XmlNodeType.Element, "", "users", "");
        XmlNode UserNode;
        XmlNode UserNameNode;
        XmlNode PasswordNode;
        XmlNode UserRolesNode;
        XmlNode RoleNode;
        foreach (CMSConfiguration.User u in CMSConfiguration.UsersHashTable.Values)
        {
            UserNode = doc.CreateNode(XmlNodeType.Element, "", "user", "");

            UserNameNode = doc.CreateNode(XmlNodeType.Element, "", "username", "");
            UserNameNode.InnerText = u.Username;

            PasswordNode = doc.CreateNode(XmlNodeType.Element, "", "password", "");
            // Passwords are stored encrypted with Settings.EncryptionKey; LoadUsers decrypts them
            // with the same key, so changing the key makes saved passwords unreadable.
            PasswordNode.InnerText = Encrypt(u.Password, Settings.EncryptionKey);

            UserRolesNode = doc.CreateNode(XmlNodeType.Element, "", "userroles", "");
            foreach (string ro in u.Roles)
            {
                RoleNode = doc.CreateNode(XmlNodeType.Element, "", "role", "");
                RoleNode.InnerText = ro;
                UserRolesNode.AppendChild(RoleNode);
            }
            UserNode.AppendChild(UserNameNode);
            UserNode.AppendChild(PasswordNode);
            UserNode.AppendChild(UserRolesNode);
            UsersNode.AppendChild(UserNode);
        }
        doc.AppendChild(UsersNode);
        doc.Save(ApplicationObject.WebDirectory + "\\XML\\Users.config");
    }

    /// <summary>
    /// Writes Roles.config, with RoleName and then IsAdmin inside each Role element, matching the
    /// positions LoadRoles reads.
    /// </summary>
    public static void SaveRoles()
    {
        XmlDocument doc = new XmlDocument();
        XmlNode RolesNode = doc.CreateNode(XmlNodeType.Element, "", "roles", "");
        Utility.Role r;
        XmlNode RoleNode;
        XmlNode RoleNameNode;
        XmlNode IsAdminNode;
        foreach (string Rolename in CMSConfiguration.Roles.Keys)
        {
            r = (Utility.Role)CMSConfiguration.Roles[Rolename];
            RoleNode = doc.CreateNode(XmlNodeType.Element, "", "Role", "");
            RoleNameNode = doc.CreateNode(XmlNodeType.Element, "", "RoleName", "");
            RoleNameNode.InnerText = r.RoleName;
            IsAdminNode = doc.CreateNode(XmlNodeType.Element, "", "IsAdmin", "");
            // bool.ToString writes "True" or "False"; Convert.ToBoolean in LoadRoles accepts
            // either case.
            IsAdminNode.InnerText = r.IsAdmin.ToString();
            RoleNode.AppendChild(RoleNameNode);
            RoleNode.AppendChild(IsAdminNode);
            RolesNode.AppendChild(RoleNode);
        }
        doc.AppendChild(RolesNode);
        doc.Save(ApplicationObject.WebDirectory + "\\XML\\Roles.config");
    }

    /// <summary>
    /// Returns the JavaScript function LoadTables, whose body is the concatenated GetTableConfigJS
    /// output for every table with InMenu equal to "true" in any case. If there are no tables, the
    /// function keeps only its variable declarations.
    /// </summary>
    public static String JSCONFIG
    {
        get
        {
            // "[REPLACE]" is a marker in the template that is swapped for the generated body
            // below.
            string ret = "function LoadTables() {var o=htTables;var c,d;" + "[REPLACE]" + "}";
            string tableConfig = "";

            SQLCMS _SQLCMS = new SQLCMS();
            if (CMSConfiguration.TableConfigurations.Table != null)
            {
                foreach (TableConfigurationsTable t in CMSConfiguration.TableConfigurations.Table.Where(p => p.InMenu.ToLower() == "true"))
                {
                    tableConfig = tableConfig + _SQLCMS.GetTableConfigJS(t);
                }
            }

            // The SQLCMS instance is disposed only after all table scripts are built.
            _SQLCMS.Dispose();
            ret = ret.Replace("[REPLACE]", tableConfig);
            
            return ret;
        }

    }

    /// <summary>
    /// Same pattern as JSCONFIG for views, producing LoadViews from GetViewConfigJS.
    /// </summary>
    public static String JSVIEWCONFIG
    {
        get
        {
            string ret = "function LoadViews() {var o=htTables;var c,d;" + "[REPLACE]" + "}";
            string tableConfig = "";

            SQLCMS _SQLCMS = new SQLCMS();
            if (CMSConfiguration.ViewConfigurations.View != null)
            {
                foreach (ViewConfigurationsView t in CMSConfiguration.ViewConfigurations.View.Where(p => p.InMenu.ToLower() == "true"))
                {
                    tableConfig = tableConfig + _SQLCMS.GetViewConfigJS(t);
                }
            }
            _SQLCMS.Dispose();
            ret = ret.Replace("[REPLACE]", tableConfig);

            return ret;
        }

    }

    /// <summary>
    /// Same pattern for stored procedures, producing LoadProcedures over htProcs from
    /// GetProcConfigJS.
    /// </summary>
    public static String JSPROCCONFIG
    {
        get
        {
            string ret = "function LoadProcedures() {var o=htProcs;var c,d;" + "[REPLACE]" + "}";
            string procConfig = "";

            SQLCMS _SQLCMS = new SQLCMS();

            if (CMSConfiguration.ProcedureConfigurations.Proc != null)
            {
                foreach (ProcedureConfigurationsProc t in CMSConfiguration.ProcedureConfigurations.Proc.Where(p => p.InMenu.ToLower() == "true"))
                {
                    procConfig = procConfig + _SQLCMS.GetProcConfigJS(t);
                }
            }
            _SQLCMS.Dispose();
            ret = ret.Replace("[REPLACE]", procConfig);

            return ret;
        }
    }

    /// <summary>
    /// Emits LoadPermissions, which puts one Permission(name, view, edit, add, delete, detail,
    /// search) per in-menu table into htPermissions, using the current session user's roles. Flags
    /// are written as 1 or 0.
    /// </summary>
    public static String GeneratePermissionsJS()
    {
        string ret = "";
        ret += "function LoadPermissions() {var o=htPermissions;" + Environment.NewLine;
        int MaxObjects = Settings.MaxObjects;
        int count = 0;
        if (CMSConfiguration.TableConfigurations.Table != null)
        {
            foreach (TableConfigurationsTable t in CMSConfiguration.TableConfigurations.Table.Where(p => p.InMenu.ToLower() == "true"))
            {
                CMSConfiguration.TablePermission p = CMSConfiguration.GetTablePermissions(t.TableName, SessionObject.User.Roles);
                // Only tables the user can view are counted.
                count += p.View ? 1 : 0; //To make it simple, we are only going to check for View permission

                // Once the count passes Settings.MaxObjects, View is turned off for later tables.
                // With MaxObjects 2 and three viewable tables, the third is emitted with view 0.
                if (count > MaxObjects)
                {
                    p.View = false;
                }
                ret += "o.put(\"" + p.TableName + "\",new Permission(\"" + p.TableName + "\",";
                ret += b(p.View) + ",";
                ret += b(p.Edit) + ",";
                ret += b(p.Add) + ",";
                ret += b(p.Delete) + ",";
                ret += b(p.Detail) + ",";
                ret += b(p.Search) + "));" + Environment.NewLine;

            }
        }

        ret += "}";
        return ret;
    }

    /// <summary>
    /// Emits LoadViewPermissions into the same htPermissions object, using the same Permission
    /// signature as tables.
    /// </summary>
    public static String GenerateViewPermissionsJS()
    {
        string ret = "";
        ret += "function LoadViewPermissions() {var o=htPermissions;" + Environment.NewLine;
        int MaxObjects = Settings.MaxObjects;
        int count = 0;
        if (CMSConfiguration.ViewConfigurations.View != null)
        {
            foreach (ViewConfigurationsView t in CMSConfiguration.ViewConfigurations.View.Where(p => p.InMenu.ToLower() == "true"))
            {
                CMSConfiguration.ViewPermission p = CMSConfiguration.GetViewPermissions(t.ViewName, SessionObject.User.Roles);
                count += p.View ? 1 : 0; //To make it simple, we are only going to check for View permission

                if (count > MaxObjects)
                {
                    p.View = false;
                }
                ret += "o.put(\"" + p.ViewName + "\",new Permission(\"" + t.ViewName + "\",";
                ret += b(p.View) + ",";
                // Views never get edit, add or delete, so those three positions are always 0.
                ret += "0,0,0,";
                ret += b(p.Detail) + ",";
                ret += b(p.Search) + "));" + Environment.NewLine;

            }
        }

        ret += "}";
        return ret;
    }

    /// <summary>
    /// Emits LoadProcPermissions over htProcPermissions, with the same MaxObjects cap applied to
    /// Execute.
    /// </summary>
    public static String GenerateProcPermissionsJS()
    {
        string ret = "";
        ret += "function LoadProcPermissions() {var o=htProcPermissions;" + Environment.NewLine;
        int MaxObjects = Settings.MaxObjects;
        int count = 0;
        if (CMSConfiguration.ProcedureConfigurations.Proc != null)
        {
            foreach (ProcedureConfigurationsProc t in CMSConfiguration.ProcedureConfigurations.Proc.Where(p => p.InMenu.ToLower() == "true"))
            {
                CMSConfiguration.ProcPermission p = CMSConfiguration.GetProcPermissions(t.ProcName, SessionObject.User.Roles);
                count += p.Execute ? 1 : 0;

                if (count > MaxObjects)
                {
                    p.Execute = false;
                }
                ret += "o.put(\"" + p.ProcName + "\",new ProcPermission(\"" + p.ProcName + "\",";
                ret += b(p.Execute) + "));" + Environment.NewLine;
            }
        }
        ret += "}";
        return ret;
    }

    /// <summary>
    /// Emits LoadPagePermissions for every configured page. Unlike the other generators, there is
    /// no MaxObjects cap here.
    /// </summary>
    public static String GeneratePagePermissionsJS()
    {
        string ret = "";
        ret += "function LoadPagePermissions() {var o=htPagePermissions;" + Environment.NewLine;
        
        foreach (CMSConfiguration.UserPageConfiguration t in CMSConfiguration.PageConfigurations)
        {
            CMSConfiguration.PagePermission p = CMSConfiguration.GetPagePermissions(t.PageName, SessionObject.User.Roles);
            ret += "o.put(\"" + p.PageName + "\",new PagePermission(\"" + p.PageName + "\",";
            ret += b(p.Execute) + "));" + Environment.NewLine;
        }
        
        ret += "}";
        return ret;
    }
  


    /// <summary>
    /// Emits LoadPages, which registers each configured page as UserPage(name, path) in htPages.
    /// </summary>
    public static String JSPAGECONFIG
    {
        get
        {
            string ret = "";

            ret += "function LoadPages() {var o=htPages;";

            foreach (CMSConfiguration.UserPageConfiguration p in CMSConfiguration.PageConfigurations)
            {
                ret += "o.put(\"" + p.PageName + "\",new UserPage(\"" + p.PageName + "\",\"" + p.PagePath + "\"));";
            }
            ret += "}";
            return ret;
        }
    }

    /// <summary>
    /// Joins every configured method's script, each preceded by JavaScript comment lines holding
    /// its name, its expression and its notes.
    /// </summary>
    public static String JSSCRIPTS
    {
        get
        {
           
            string ret = "";
            foreach (MethodsMethod m in CMSConfiguration.Methods.Method)
            {
                ret += Environment.NewLine + "//NAME: " + m.name;
                ret += Environment.NewLine + "//EXPRESSION: " + m.Expression.Trim();
                ret += Environment.NewLine + "/*NOTES: " + m.Notes.Trim() + "*/";
                ret += Environment.NewLine + m.Script.Value.Trim();
                ret += Environment.NewLine + Environment.NewLine;
            }
            
            // Trailing marker comment appended after the last script.
            ret += "//END FORMATTION SCRIPTS";

            return ret;
        }
    }

    /// <summary>
    /// Emits a tracking flag variable and a Translations object literal. The object holds only
    /// tokens starting with "JS_", and each value is escaped with JavaScriptStringEncode so quotes
    /// and newlines cannot break the string.
    /// </summary>
    public static String TranslationsJS
    {
        get
        {
            string ret = "";
            ret = ret + "var SQLCMS_Tracking_Enabled = " + Settings.TrackingEnabled.ToString().ToLower() + "; var Translations = {";
            foreach (TranslationsTranslationSetTranslation t in CMSConfiguration.TranslationsList.Where(p => p.Token.StartsWith("JS_")).ToList())
            {
                ret = ret + t.Token + ":\"" + HttpUtility.JavaScriptStringEncode(t.Value) + "\",";
            }
            // Removes the comma after the last entry; with no entries the result is "var
            // Translations = {};".
            ret = ret.Trim(',');
            ret += "};";
            return ret;
        }
    }

    /// <summary>
    /// Formats a flag as "1" or "0" for the generated permission scripts.
    /// </summary>
    private static string b(bool t)
    {
        if (t)
        {
            return "1";
        }
        return "0";
    }

    /// <summary>
    /// Encrypts the UTF-16 bytes of clearText with a key and IV derived from Password and a fixed
    /// ASCII salt, then returns Base64. Decrypt must use the same password, salt and derivation
    /// order.
    /// </summary>
    public static string Encrypt(string clearText, string Password)
    {
        byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);

        PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                                                                                                System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));

        // The 32 key bytes are requested first and the 16 IV bytes second; each GetBytes call
        // continues the same derived stream, so the order must match Decrypt.
        byte[] encryptedData = Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));

        return Convert.ToBase64String(encryptedData);

    }

    /// <summary>
    /// Runs Rijndael with the default 128-bit block, CBC mode and PKCS7 padding, using a 256-bit
    /// key from the 32 bytes.
    /// </summary>
    static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
    {

        MemoryStream ms = new MemoryStream();

        Rijndael alg = Rijndael.Create();

        alg.Key = Key;

        alg.IV = IV;

        CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);

        cs.Write(clearData, 0, clearData.Length);

        // Closing the CryptoStream flushes the final padded block into the MemoryStream; reading
        // ms before this would lose the last block.
        cs.Close();

        byte[] encryptedData = ms.ToArray();

        return encryptedData;

    }

    /// <summary>
    /// Reverses Encrypt: it decodes the Base64, derives the same key and IV, and decodes the plain
    /// bytes as UTF-16. Input that is not valid Base64 throws FormatException.
    /// </summary>
    public static string Decrypt(string cipherText, string Password)
    {
        byte[] cipherBytes = Convert.FromBase64String(cipherText);

        PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                                                                                                System.Text.Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));

        byte[] decryptedData = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));


        return System.Text.Encoding.Unicode.GetString(decryptedData);

    }

    /// <summary>
    /// Same cipher setup as Encrypt, with a decryptor in write mode.
    /// </summary>
    static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
    {

        MemoryStream ms = new MemoryStream();

        Rijndael alg = Rijndael.Create();

        alg.Key = Key;

        alg.IV = IV;

        CryptoStream cs = new CryptoStream(ms,
 alg.CreateDecryptor(), CryptoStreamMode.Write);

        cs.Write(cipherData, 0, cipherData.Length);

        // Close processes the final block and strips padding; a wrong password or damaged data
        // usually fails here with a CryptographicException.
        cs.Close();

        byte[] decryptedData = ms.ToArray();

        return decryptedData;

    }

    /// <summary>
    /// Renders a DataTable as an HTML table with a header row of column names and alternating
    /// row1/row2 classes on the data rows.
    /// </summary>
    public static string ConvertDataTableToHTML(DataTable _dt, HttpContext Ctxt)
    {
        string html = "<table cellpadding=\"2\" border=\"0\" class=\"tablegrid\">";
        html += "<tbody><tr class=\"headeritem\">";
        foreach (DataColumn c in _dt.Columns)
        {
            // Column names go in as they are, while the cell values below are HTML-encoded.
            html += "<td class=\"headeritem\">" + c.ColumnName + "</td>";
        }
        html += "</tr>";

        string rowClass = "";
        bool b = false;
        foreach (DataRow d in _dt.Rows)
        {
            // The first data row gets row1, the second row2, and so on alternately.
            rowClass = "row1";
            if (b)
            {
                rowClass = "row2";
            }
            b = !b;
            html += "<tr class=\"" + rowClass + "\">";
            for (int i = 0; i < _dt.Columns.Count; i++)
            {
                // DBNull values turn into empty cells, because their ToString is empty.
                html += "<td>" + Ctxt.Server.HtmlEncode(d[i].ToString()) + "</td>";
            }
            html += "</tr>";
        }

        html += "</tbody></table>";
        return html;

    }

    /// <summary>
    /// Reads each child of the first node in Databases.config as a database name, stored as a key
    /// with an empty value, and makes the first one CMSConfiguration.DefaultDatabase. A duplicate
    /// name makes Hashtable.Add throw, and an empty list leaves the default unchanged.
    /// </summary>
    public static Hashtable LoadDatabases()
    {
        Hashtable Databases = new Hashtable();
        XmlDocument doc = new XmlDocument();
        doc.Load(ApplicationObject.WebDirectory + "\\XML\\Databases.config");

        XmlNode DatabasesNode = doc.ChildNodes[0];
        XmlNode DatabaseNode;
        IEnumerator enumerator = DatabasesNode.GetEnumerator();
        bool DefaultSet = false;
        while (enumerator.MoveNext())
        {
            DatabaseNode = (XmlNode)enumerator.Current;
            Databases.Add(DatabaseNode.InnerText, "");
            if (!DefaultSet)
            {
                CMSConfiguration.DefaultDatabase = DatabaseNode.InnerText;
                DefaultSet = true;
            }
        }
        return Databases;
    }

    /// <summary>
    /// Deserializes TableConfiguration.config with XmlSerializer and closes the file before
    /// returning; a missing file or invalid XML throws.
    /// </summary>
    public static TableConfigurations LoadTableConfigurations()
    {
        TableConfigurations _TableConfigurations = new TableConfigurations();
        XmlSerializer sr = new XmlSerializer(typeof(TableConfigurations));
        System.IO.FileStream fs = new System.IO.FileStream(ApplicationObject.WebDirectory + "\\XML\\TableConfiguration.config", System.IO.FileMode.Open, System.IO.FileAccess.Read);
        System.IO.TextReader f = new System.IO.StreamReader(fs);
        fs.Position = 0;
        _TableConfigurations = (TableConfigurations)sr.Deserialize(f);
        fs.Close();
        f.Dispose();
        fs.Dispose();

        return _TableConfigurations;
    }

    /// <summary>
    /// Same deserialization pattern, reading Methods.xml into Methods.
    /// </summary>
    public static Methods LoadMethods()
    {
        Methods m = new Methods();
        XmlSerializer sr = new XmlSerializer(typeof(Methods));
        System.IO.FileStream fs = new System.IO.FileStream(ApplicationObject.WebDirectory + "\\XML\\Methods.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
        System.IO.TextReader f = new System.IO.StreamReader(fs);
        fs.Position = 0;
        m = (Methods)sr.Deserialize(f);
        fs.Close();
        f.Dispose();
        fs.Dispose();

        return m;
    }

    /// <summary>
    /// Same deserialization pattern, for ViewConfiguration.config.
    /// </summary>
    public static ViewConfigurations LoadViewConfigurations()
    {
        ViewConfigurations _ViewConfigurations = new ViewConfigurations();
        XmlSerializer sr = new XmlSerializer(typeof(ViewConfigurations));
        System.IO.FileStream fs = new System.IO.FileStream(ApplicationObject.WebDirectory + "\\XML\\ViewConfiguration.config", System.IO.FileMode.Open, System.IO.FileAccess.Read);
        System.IO.TextReader f = new System.IO.StreamReader(fs);
        fs.Position = 0;
        _ViewConfigurations = (ViewConfigurations)sr.Deserialize(f);
        fs.Close();
        f.Dispose();
        fs.Dispose();

        return _ViewConfigurations;
    }

    /// <summary>
    /// Same deserialization pattern, for ProcedureConfiguration.config.
    /// </summary>
    public static ProcedureConfigurations LoadProcConfigurations()
    {
        ProcedureConfigurations _ProcedureConfigurations = new ProcedureConfigurations();
        XmlSerializer sr = new XmlSerializer(typeof(ProcedureConfigurations));
        System.IO.FileStream fs = new System.IO.FileStream(ApplicationObject.WebDirectory + "\\XML\\ProcedureConfiguration.config", System.IO.FileMode.Open, System.IO.FileAccess.Read);
        System.IO.TextReader f = new System.IO.StreamReader(fs);
        fs.Position = 0;
        _ProcedureConfigurations = (ProcedureConfigurations)sr.Deserialize(f);
        fs.Close();
        f.Dispose();
        fs.Dispose();

        return _ProcedureConfigurations;
    }

    /// <summary>
    /// Same deserialization pattern, for Translations.xml.
    /// </summary>
    public static Translations LoadTranslations()
    {
        Translations _Translations = new Translations();
        XmlSerializer sr = new XmlSerializer(typeof(Translations));
        System.IO.FileStream fs = new System.IO.FileStream(ApplicationObject.WebDirectory + "\\XML\\Translations.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
        System.IO.TextReader f = new System.IO.StreamReader(fs);
        fs.Position = 0;
        _Translations = (Translations)sr.Deserialize(f);
        fs.Close();
        f.Dispose();
        fs.Dispose();
        sr = null;
        return _Translations;
    }

    /// <summary>
    /// Builds a Hashtable of Role keyed by role name from Roles.config; a duplicate name throws.
    /// </summary>
    public static Hashtable LoadRoles()
    {
        Hashtable Rolenames = new Hashtable();
        XmlDocument doc = new XmlDocument();
        doc.Load(ApplicationObject.WebDirectory + "\\XML\\Roles.config");

        XmlNode RolesNode = doc.ChildNodes[0];
        XmlNode RoleNode;
        IEnumerator enumerator = RolesNode.GetEnumerator();
        string RoleName = "";
        bool IsAdmin = false;
        while (enumerator.MoveNext())
        {
            RoleNode = (XmlNode)enumerator.Current;
            // Reads the text node inside RoleName and inside IsAdmin, so each of these elements
            // needs text content.
            RoleName = RoleNode.ChildNodes[0].ChildNodes[0].InnerText;
            IsAdmin = Convert.ToBoolean(RoleNode.ChildNodes[1].ChildNodes[0].InnerText);
            Rolenames.Add(RoleName, new Role(RoleName, IsAdmin));
        }
        return Rolenames;
    }

    /// <summary>
    /// Loads Users.config into a Hashtable keyed by "username|password", with the password
    /// decrypted, so lookups need both the name and the clear password.
    /// </summary>
    public static Hashtable LoadUsers()
    {
        Hashtable Users = new Hashtable();
        XmlDocument doc = new XmlDocument();
        doc.Load(ApplicationObject.WebDirectory + "\\XML\\Users.config");

        XmlNode UsersNode = doc.ChildNodes[0];
        XmlNode UserNode;
        IEnumerator enumerator = UsersNode.GetEnumerator();
        while (enumerator.MoveNext())
        {
            UserNode = (XmlNode)enumerator.Current;
            string UserName = UserNode.ChildNodes[0].InnerText;
            string Password = UserNode.ChildNodes[1].InnerText;
            Password = Decrypt(Password, Settings.EncryptionKey);

            IEnumerator enum2 = UserNode.ChildNodes[2].GetEnumerator();
            string rolenames = "";
            while (enum2.MoveNext())
            {
                rolenames = rolenames + ((XmlNode)enum2.Current).InnerText + "|";
            }
            // The role texts are joined with '|' and split again. A user with no roles gets an
            // array with one empty string, and a role name containing '|' is split into two.
            rolenames = rolenames.Trim('|');
            string[] roles = rolenames.Split('|');
            // The key includes the password, so two users with the same name but different
            // passwords do not collide, while an exact repeat throws.
            Users.Add(UserName + "|" + Password, new CMSConfiguration.User(roles, UserName, Password, "0"));

        }
        return Users;
    }

    /// <summary>
    /// Removes files older than 20 minutes from ApplicationObject.FileCollection, in two passes so
    /// the collection is not changed while its keys are being read.
    /// </summary>
    public static void CleanInMemoryFiles()
    {
        string arrkeystore = "";
        // The keys are copied to an array first, so the loop walks a snapshot rather than the live
        // collection.
        string[] keys = new string[ApplicationObject.FileCollection.Keys.Count];
        ApplicationObject.FileCollection.Keys.CopyTo(keys, 0);
        Utility.FileObject o;
        foreach (string s in keys)
        {
            try
            {
                o = (FileObject)ApplicationObject.FileCollection[s];
                // Entries that cannot be cast to FileObject throw inside the try and are skipped
                // without being removed.
                if (o.CreatedDate < DateTime.Now.AddMinutes(-20))
                {
                    arrkeystore += s + ",";
                }
            }
            catch (Exception)
            {
            }

        }

        // Expired keys are joined with commas, so this relies on keys containing no comma. With
        // nothing expired, Split yields one empty key, whose Remove is wrapped in the try.
        arrkeystore = arrkeystore.Trim(',');
        foreach (string s in arrkeystore.Split(','))
        {
            try
            {
                ApplicationObject.FileCollection.Remove(s);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Rewrites a three-part Sort value "a.table.column" as "alias.column" when the table appears
    /// after the first " JOIN " in TableConfig. For example, TableConfig "Orders o INNER JOIN
    /// Customers c ON ..." with Sort "dbo.Customers.Name" gives "c.Name".
    /// </summary>
    public static string ParseAliasForSort(string TableConfig, string Sort)
    {
        string Alias = "";
        if (Sort != "")
        {
            // Needs at least three dot-separated parts, because indexes 1 and 2 are used below.
            string[] arr = Sort.Split('.');
            int i1 = TableConfig.IndexOf(" JOIN ");
            int i2 = TableConfig.IndexOf(arr[1]);
            if (i2 > i1 && i1 != -1)
            {
                // Skips the table name and one following character, then takes the text up to the
                // first "ON" and removes spaces; in the example this turns "c ON ..." into "c".
                Alias = TableConfig.Substring(i2 + arr[1].Length + 1);
                Alias = Alias.Substring(0, Alias.IndexOf("ON")).Replace(" ", "");
            }
            if (Alias != "")
            {
                Sort = Alias + "." + arr[2];
            }
        }
        return Sort;
    }

    /// <summary>
    /// Uses a 12-second timeout by default.
    /// </summary>
    public static String GetFullURLContent(string url)
    {
        return GetFullURLContent(url, 12);
    }

    /// <summary>
    /// Performs a GET and decodes the body as UTF-8 whatever charset the response declares. Any
    /// failure, including a timeout or an error status, returns null rather than throwing.
    /// </summary>
    public static String GetFullURLContent(string url, int TimeoutSeconds)
    {
        Encoding encoding = Encoding.GetEncoding("utf-8");
        string strBuff = "";
        try
        {
            // Spaces in the URL are turned into hyphens before the request is made.
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url.Replace(" ", "-"));
            req.Method = "GET";
            req.Timeout = TimeoutSeconds * 1000;
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            Stream strm = res.GetResponseStream();
            StreamReader reader = new StreamReader(strm, encoding);
            strBuff = reader.ReadToEnd();
            res.Close();
            reader.Close();
        }
        catch (Exception)
        {
            strBuff = null;
        }
        return strBuff;
    }

    /// <summary>
    /// Lists .aspx, .html and .htm files in the CustomPages folder as pages. The name is the file
    /// name without its extension, and the path is relative to WebDirectory with forward slashes.
    /// For example, WebDirectory\CustomPages\About.aspx becomes name "About" and path
    /// "CustomPages/About.aspx".
    /// </summary>
    public static List<CMSConfiguration.UserPageConfiguration> GetUserPages(HttpContext Ctxt)
    {
        List<CMSConfiguration.UserPageConfiguration> List = new List<CMSConfiguration.UserPageConfiguration>();
        foreach (string s in System.IO.Directory.GetFiles(ApplicationObject.WebDirectory + "\\CustomPages\\"))
        {
            // The extension is lower-cased, so ".ASPX" also matches.
            string type = s.ToLower().Substring(s.LastIndexOf(".") + 1);
            switch (type)
            {
                case "aspx":
                case "html":
                case "htm":
                    string st = s;
                    int i = st.LastIndexOfAny(new char[] { '\\', '/' });
                    int j = st.LastIndexOf(".");
                    if (i > -1 && j > i)
                    {
                        st = st.Substring(i + 1, j - i - 1);
                        // Removing the WebDirectory prefix can leave a leading slash, which is
                        // stripped below.
                        string path = s.Replace(ApplicationObject.WebDirectory, "");
                        path = path.Replace("\\", "/").Replace("//", "/");
                        if (path.StartsWith("/"))
                        {
                            path = path.Substring(1);
                        }
                        List.Add(new CMSConfiguration.UserPageConfiguration(st, path));
                    }
                    break;
            }
        }
        return List;
    }
    /// <summary>
    /// Cuts input to l characters including a trailing "...", so "abcdefghij" with l of 6 gives
    /// "abc...". When l is 3 or less, or the input already fits, the input comes back unchanged.
    /// </summary>
    public static string Shorten(string input, int l)
    {
        if ((input.Length > l) && l > 3)
        {
            return input.Substring(0, l - 3) + "...";
        }
        return input;

    }

    /// <summary>
    /// Mails CMSConfiguration.ReportCSV as a UTF-8 CSV attachment, using Settings.AdminEmail for
    /// both address arguments. The subject is the translated text with [CMSNAME] replaced by the
    /// project name.
    /// </summary>
    public static void SendActivityReport()
    {
        System.IO.Stream s = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(CMSConfiguration.ReportCSV));

        string Response = "";
        string subject = Trans.T("reporting_emailsubject").Replace("[CMSNAME]", Settings.ProjectName);
        // The attachment name uses year, month and day without zero padding, so month 3 shows as
        // "_3_". The Response output is not checked.
        Mailer.SendHTMLEmail(Settings.AdminEmail, Settings.AdminEmail, subject, Trans.T("reporting_emailbody"), s, "report_" + DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + ".csv", out Response);
        s.Dispose();
    }

}
