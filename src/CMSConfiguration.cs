/*
 * Holds the CMS configuration, permissions, users, translations and activity log in static fields.
 * Each is exposed through a property that reloads it via Utility whenever its entry in GlobalCache
 * is missing. Cache entries carry a file or directory dependency and a 60-minute absolute expiry,
 * so editing a config file or waiting an hour makes the next read reload. Permission lookups merge
 * the entries of all roles a user holds by OR-ing their flags. GetUser resolves credentials from
 * the Users hashtable or through SQLCMSDA, depending on Settings.UserConfig.UserMode. LogAction,
 * ReportCSV and Report share _ReportLock around the in-memory activity list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Web;
using System.Data;
using System.Linq;


public static class CMSConfiguration
{
    #region Variables

    /// <summary>
    /// Must be assigned before any property below is read, because each caching getter indexes it.
    /// The entries stored here only signal whether the matching static field is current; the data
    /// itself stays in the fields.
    /// </summary>
    public static System.Web.Caching.Cache GlobalCache;

    static Hashtable _Roles;
    static Hashtable _Databases;
    static TableConfigurations _TableConfigurations;
    static Methods _Methods;
    static ProcedureConfigurations _ProcConfigurations;
    static ViewConfigurations _ViewConfigurations;
    static List<UserPageConfiguration> _PageConfigurations;
    static List<TablePermission> _TablePermissions;
    static List<ViewPermission> _ViewPermissions;
    static List<ProcPermission> _ProcPermissions;
    static List<PagePermission> _PagePermissions;
    static Translations _Translations;
    static List<ReportEntry> _Report;
    /// <summary>
    /// Guards _Report: LogAction adds under it, ReportCSV copies under it, and the Report getter
    /// creates the list under it.
    /// </summary>
    static readonly object _ReportLock = new object();
    static Hashtable _UsersHashTable;
    public static string DefaultDatabase;
    #endregion

    #region Properties

    /// <summary>
    /// Returns _Roles while the "Roles" cache entry exists. Otherwise it reloads through
    /// Utility.LoadRoles and adds an entry that expires after 60 minutes or when XML\Roles.config
    /// changes. The other caching properties below follow the same pattern with their own key and
    /// file.
    /// </summary>
    public static Hashtable Roles
    {
        get
        {
            if (GlobalCache["Roles"] != null)
            {
                return _Roles;
            }
            else
            {
                _Roles = Utility.LoadRoles();
                GlobalCache.Add("Roles", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\XML\\Roles.config"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _Roles;
            }
        }
        // Replaces the field without touching the cache, so an assigned value lasts only until the
        // "Roles" entry lapses and the next read reloads from the file.
        set
        {
            _Roles = value;
        }
    }

    public static Hashtable Databases
    {
        get
        {
            if (GlobalCache["Databases"] != null)
            {
                return _Databases;
            }
            else
            {
                _Databases = Utility.LoadDatabases();
                GlobalCache.Add("Databases", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\XML\\Databases.config"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _Databases;
            }
        }
        set
        {
            _Databases = value;
        }
    }

    public static TableConfigurations TableConfigurations
    {
        get
        {
            if (GlobalCache["TableConfigurations"] != null)
            {
                return _TableConfigurations;
            }
            else
            {
                _TableConfigurations = Utility.LoadTableConfigurations();
                GlobalCache.Add("TableConfigurations", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\XML\\TableConfiguration.config"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _TableConfigurations;
            }
        }
        set
        {
            _TableConfigurations = value;
        }
    }

    public static Methods Methods
    {
        get
        {
            if (GlobalCache["Methods"] != null)
            {
                return _Methods;
            }
            else
            {
                _Methods = Utility.LoadMethods();
                // Uses its own cache key but watches TableConfiguration.config, the same file as
                // TableConfigurations, so both reload after that file changes.
                GlobalCache.Add("Methods", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\XML\\TableConfiguration.config"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _Methods;
            }
        }
        set
        {
            _Methods = value;
        }
    }
    public static ViewConfigurations ViewConfigurations
    {
        get
        {
            if (GlobalCache["ViewConfigurations"] != null)
            {
                return _ViewConfigurations;
            }
            else
            {
                _ViewConfigurations = Utility.LoadViewConfigurations();
                GlobalCache.Add("ViewConfigurations", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\XML\\ViewConfiguration.config"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _ViewConfigurations;
            }
        }
        set
        {
            _ViewConfigurations = value;
        }
    }

    public static ProcedureConfigurations ProcedureConfigurations
    {
        get
        {
            if (GlobalCache["ProcConfigurations"] != null)
            {
                return _ProcConfigurations;
            }
            else
            {
                _ProcConfigurations = Utility.LoadProcConfigurations();
                GlobalCache.Add("ProcConfigurations", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\XML\\ProcedureConfiguration.config"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _ProcConfigurations;
            }
        }
        set
        {
            _ProcConfigurations = value;
        }
    }
    public static List<UserPageConfiguration> PageConfigurations
    {
        get
        {
            if (GlobalCache["PageConfigurations"] != null)
            {
                return _PageConfigurations;
            }
            else
            {
                // The list is built from the current HttpContext. Its dependency watches the
                // CustomPages directory instead of one file, so changes to that directory
                // invalidate it.
                _PageConfigurations = Utility.GetUserPages(HttpContext.Current);
                GlobalCache.Add("PageConfigurations", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\CustomPages\\"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _PageConfigurations;
            }
        }
        set
        {
            _PageConfigurations = value;
        }
    }

    public static List<TablePermission> TablePermissions
    {
        get
        {
            if (GlobalCache["TablePermissions"] != null)
            {
                return _TablePermissions;
            }
            else
            {
                _TablePermissions = Utility.LoadTablePermissions();
                GlobalCache.Add("TablePermissions", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\XML\\TablePermissions.config"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _TablePermissions;
            }
        }
        set
        {
            _TablePermissions = value;
        }
    }

    public static List<ViewPermission> ViewPermissions
    {
        get
        {
            if (GlobalCache["ViewPermissions"] != null)
            {
                return _ViewPermissions;
            }
            else
            {
                _ViewPermissions = Utility.LoadViewPermissions();
                GlobalCache.Add("ViewPermissions", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\XML\\ViewPermissions.config"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _ViewPermissions;
            }
        }
        set
        {
            _ViewPermissions = value;
        }
    }
    public static List<ProcPermission> ProcPermissions
    {
        get
        {
            if (GlobalCache["ProcPermissions"] != null)
            {
                return _ProcPermissions;
            }
            else
            {
                _ProcPermissions = Utility.LoadProcPermissions();
                GlobalCache.Add("ProcPermissions", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\XML\\ProcPermissions.config"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _ProcPermissions;
            }
        }
        set
        {
            _ProcPermissions = value;
        }
    }

    #region Translations

    public static List<TranslationsTranslationSet> TranslationSets
    {
        get
        {
            // ToList returns a new list, so adding or removing items on it doesn't change
            // Translations; assign this property to write an array back.
            return Translations.TranslationSet.ToList<TranslationsTranslationSet>();
        }
        set
        {
            
            // Writes into the Translations instance, which may itself be reloaded first if its
            // cache entry has lapsed.
            Translations.TranslationSet = value.ToArray();
        }
    }

    public static Translations Translations
    {
        get
        {
            if (GlobalCache["Translations"] != null)
            {
                return _Translations;
            }
            else
            {
                _Translations = Utility.LoadTranslations();
                // Translations are tied to DefaultSiteConfig.xml in the web root rather than to a
                // file under XML.
                GlobalCache.Add("Translations", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\DefaultSiteConfig.xml"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _Translations;
            }
        }
        set
        {
            _Translations = value;
        }
    }

    public static List<TranslationsTranslationSetTranslation> TranslationsList
    {
        get
        {
           
            // Picks the set whose Name equals SessionObject.Language. First throws
            // InvalidOperationException when no set matches, so each language a session can hold
            // needs a translation set.
            return TranslationSets.First(p => p.Name == SessionObject.Language).Translation.ToList<TranslationsTranslationSetTranslation>();
        }
    }

    #endregion

    public static List<PagePermission> PagePermissions
    {
        get
        {
            if (GlobalCache["PagePermissions"] != null)
            {
                return _PagePermissions;
            }
            else
            {
                _PagePermissions = Utility.LoadPagePermissions();
                GlobalCache.Add("PagePermissions", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\XML\\PagePermissions.config"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _PagePermissions;
            }
        }
        set
        {
            _PagePermissions = value;
        }
    }


    /// <summary>
    /// GetUser looks entries up by the key Username + "|" + Password, and GetUserPassword scans
    /// keys by the prefix Username + "|".
    /// </summary>
    public static Hashtable UsersHashTable
    {
        get
        {
            if (GlobalCache["Users"] != null)
            {
                return _UsersHashTable;
            }
            else
            {
                _UsersHashTable = new Hashtable();
                _UsersHashTable = Utility.LoadUsers();
                GlobalCache.Add("Users", "dependant", new System.Web.Caching.CacheDependency(ApplicationObject.WebDirectory + "\\XML\\Users.config"), DateTime.Now.AddMinutes(60), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);
                return _UsersHashTable;
            }
        }
        set
        {
            _UsersHashTable = value;
        }
    }
    #endregion
    #region Classes
    public class User
    {
        public string[] Roles;
        public string Username;
        public string Password;
        public string UserID;
        public User(string[] _Roles, string _Username, string _Password,string _UserID)
        {
            this.Roles = _Roles;
            this.Username = _Username;
            this.Password = _Password;
            this.UserID = _UserID;
        }
        /// <summary>
        /// True when any of the user's role names is a key of CMSConfiguration.Roles whose
        /// Utility.Role has IsAdmin set. Names missing from Roles are skipped, and null Roles gives
        /// false. Reading it may trigger a reload of Roles.
        /// </summary>
        public bool IsAdmin
        {
            get
            {
                if (this.Roles != null)
                {
                    foreach (string RoleName in this.Roles)
                    {
                        if (CMSConfiguration.Roles.ContainsKey(RoleName) && ((Utility.Role)CMSConfiguration.Roles[RoleName]).IsAdmin)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }


    public class ProcConfiguration
    {
        public string Proc;
        public string Database;
        public string[] Parameters;
        public string[] Sizes;
        public string[] DisplayNames;
        public string[] DBTypes;
        public string[] HasDefaults;
        public string[] IsOutput;

        /// <summary>
        /// The arrays are taken in the order Parameters, DisplayNames, Sizes, DBTypes, HasDefaults,
        /// IsOutput, which differs from the field order above.
        /// </summary>
        public ProcConfiguration(string _Proc, string _Database, String[] _Parameters, String[] _DisplayNames, String[] _Sizes, String[] _DBTypes, String[] _HasDefaults, String[] _IsOutput)
        {
            this.Proc = _Proc;
            this.Database = _Database;
            this.Sizes = _Sizes;
            this.Parameters = _Parameters;
            this.DisplayNames = _DisplayNames;
            this.DBTypes = _DBTypes;
            this.HasDefaults = _HasDefaults;
            this.IsOutput = _IsOutput;

        }
    }

    public class UserPageConfiguration
    {
        public string PageName;
        public string PagePath;

        public UserPageConfiguration(string _PageName, string _PagePath)
        {
            this.PageName = _PageName;
            this.PagePath = _PagePath;
        }
    }

    public class ProcPermission
    {
        public string ProcName;
        public Boolean Execute;
        public string RoleName;

        public ProcPermission(string _RoleName, string _ProcName, Boolean _Execute)
        {
            this.RoleName = _RoleName;
            this.ProcName = _ProcName;
            this.Execute = _Execute;
        }

        /// <summary>
        /// Execute keeps its default of false, so this entry grants nothing.
        /// </summary>
        public ProcPermission(string _RoleName, string _ProcName)
        {
            this.RoleName = _RoleName;
            this.ProcName = _ProcName;
        }
    }

    public class ViewPermission
    {
        public string ViewName;
        public Boolean View;
        public Boolean Search;
        public Boolean Detail;
        public string RoleName;

        public ViewPermission(string _RoleName, string _ViewName, Boolean _View, Boolean _Detail, Boolean _Search)
        {
            this.RoleName = _RoleName;
            this.ViewName = _ViewName;
            this.View = _View;
            this.Detail = _Detail;
            this.Search = _Search;
        }

        /// <summary>
        /// All three flags are false, giving an entry that grants nothing for this view.
        /// </summary>
        public ViewPermission(string _RoleName, string _ViewName)
        {
            this.ViewName = _ViewName;
            this.RoleName = _RoleName;
            this.View = this.Search = this.Detail = false;
        }
    }



    public class PagePermission
    {
        public string PageName;
        public Boolean Execute;
        public string RoleName;

        public PagePermission(string _RoleName, string _PageName, Boolean _Execute)
        {
            this.RoleName = _RoleName;
            this.PageName = _PageName;
            this.Execute = _Execute;
        }
    }

    public class TablePermission
    {

        public Boolean View;
        public Boolean Edit;
        public Boolean Add;
        public Boolean Delete;
        public Boolean Detail;
        public Boolean Search;
        public string RoleName;
        public string TableName;
        public TablePermission(string _RoleName, string _TableName, Boolean _View, Boolean _Edit, Boolean _Add, Boolean _Delete, Boolean _Detail, Boolean _Search)
        {
            this.View = _View;
            this.Edit = _Edit;
            this.Add = _Add;
            this.Delete = _Delete;
            this.Detail = _Detail;
            this.Search = _Search;
            this.RoleName = _RoleName;
            this.TableName = _TableName;
        }

        /// <summary>
        /// All six flags start false, giving an entry that grants nothing for this table.
        /// </summary>
        public TablePermission(string _RoleName, string _TableName)
        {
            this.View = false;
            this.Edit = false;
            this.Add = false;
            this.Delete = false;
            this.Detail = false;
            this.Search = false;
            this.RoleName = _RoleName;
            this.TableName = _TableName;
        }
    }

    public class ReportEntry
    {
        public string Username;
        public DateTime CreatedDate;
        public string Action;
        public string Detail;
        public string IPAddress;
        /// <summary>
        /// CreatedDate comes from Utility.LocalTime, the same clock Global.TaskManager_Elapsed uses
        /// to decide when the daily report is sent.
        /// </summary>
        public ReportEntry(string Username, string Action, string Detail, string IPAddress)
        {
            this.Username = Username;
            this.Action = Action;
            this.Detail = Detail;
            this.CreatedDate = Utility.LocalTime;
            this.IPAddress = IPAddress;
        }


    }

    #endregion

    #region Methods
    /// <summary>
    /// First throws InvalidOperationException when no table has this name; the two lookups below
    /// behave the same for procedures and views.
    /// </summary>
    public static TableConfigurationsTable GetTableConfiguration(string TableName)
    {
        return TableConfigurations.Table.First(p => p.TableName == TableName);
    }
    public static ProcedureConfigurationsProc GetProcConfiguration(string ProcName)
    {
        return ProcedureConfigurations.Proc.First(p => p.ProcName == ProcName);
    }
    public static ViewConfigurationsView GetViewConfiguration(string ViewName)
    {
        return ViewConfigurations.View.First(p => p.ViewName == ViewName);
    }

    /// <summary>
    /// Starts from a result that denies everything, then ORs in the flags of each role's entry, so
    /// any role granting a right grants it. Example: with roles Editor {Edit} and Viewer {View,
    /// Search}, the result has Edit, View and Search true and Add, Delete and Detail false. Roles
    /// without an entry add nothing. A null RoleNames throws at the foreach.
    /// </summary>
    public static CMSConfiguration.TablePermission GetTablePermissions(string TableName, string[] RoleNames)
    {
        TablePermission EffectivePermissions = new TablePermission("Effective", TableName, false, false, false, false, false, false);
        foreach (string RoleName in RoleNames)
        {
            // Skips empty names; GetUser yields one when a CMS_ROLE value is blank, e.g. "A||B"
            // splits into A, "" and B.
            if (RoleName != "")
            {
                // Only the first entry for this table and role counts; any later duplicate is
                // ignored.
                TablePermission CurrentPermissions = TablePermissions.FirstOrDefault(p => (p.TableName == TableName && p.RoleName == RoleName));

                if (CurrentPermissions != null)
                {
                    EffectivePermissions.Edit = EffectivePermissions.Edit || CurrentPermissions.Edit;
                    EffectivePermissions.Detail = EffectivePermissions.Detail || CurrentPermissions.Detail;
                    EffectivePermissions.Delete = EffectivePermissions.Delete || CurrentPermissions.Delete;
                    EffectivePermissions.View = EffectivePermissions.View || CurrentPermissions.View;
                    EffectivePermissions.Add = EffectivePermissions.Add || CurrentPermissions.Add;
                    EffectivePermissions.Search = EffectivePermissions.Search || CurrentPermissions.Search;
                }
            }
        }
        return EffectivePermissions;
    }
    /// <summary>
    /// Same OR merge as GetTablePermissions, over the single Execute flag. With no matching entries
    /// the result denies execution.
    /// </summary>
    public static CMSConfiguration.ProcPermission GetProcPermissions(string ProcName, string[] RoleNames)
    {
        CMSConfiguration.ProcPermission _permissions;
        CMSConfiguration.ProcPermission EffectivePermissions = new ProcPermission("Effective", ProcName, false);
        foreach (string RoleName in RoleNames)
        {
            if (RoleName != "")
            {
                _permissions = CMSConfiguration.ProcPermissions.FirstOrDefault(p => (p.ProcName == ProcName && p.RoleName == RoleName));

                if (_permissions != null)
                {
                    EffectivePermissions.Execute = EffectivePermissions.Execute || _permissions.Execute;
                }
            }
        }

        return EffectivePermissions;
    }
    /// <summary>
    /// Same OR merge over View, Detail and Search; a view with no entries for these roles yields
    /// all three false.
    /// </summary>
    public static CMSConfiguration.ViewPermission GetViewPermissions(string ViewName, string[] RoleNames)
    {
        CMSConfiguration.ViewPermission _permissions;
        CMSConfiguration.ViewPermission EffectivePermissions = new ViewPermission("Effective", ViewName, false, false, false);
        foreach (string RoleName in RoleNames)
        {
            if (RoleName != "")
            {
                _permissions = CMSConfiguration.ViewPermissions.FirstOrDefault(p => (p.ViewName == ViewName && p.RoleName == RoleName));

                if (_permissions != null)
                {
                    EffectivePermissions.View = EffectivePermissions.View || _permissions.View;
                    EffectivePermissions.Detail = EffectivePermissions.Detail || _permissions.Detail;
                    EffectivePermissions.Search = EffectivePermissions.Search || _permissions.Search;
                }
            }
        }

        return EffectivePermissions;
    }
    /// <summary>
    /// Same OR merge over Execute. Global.Application_PreRequestHandlerExecute uses it with the
    /// session user's roles to gate custom pages.
    /// </summary>
    public static CMSConfiguration.PagePermission GetPagePermissions(string PageName, string[] RoleNames)
    {
        CMSConfiguration.PagePermission _permissions;
        CMSConfiguration.PagePermission EffectivePermissions = new PagePermission("Effective", PageName, false);
        foreach (string RoleName in RoleNames)
        {
            if (RoleName != "")
            {
                _permissions = CMSConfiguration.PagePermissions.FirstOrDefault(p => (p.PageName == PageName && p.RoleName == RoleName));

                if (_permissions != null)
                {
                    EffectivePermissions.Execute = EffectivePermissions.Execute || _permissions.Execute;
                }
            }
        }

        return EffectivePermissions;
    }

    /// <summary>
    /// Returns a User for valid credentials, or null otherwise. Mode 0 reads the in-memory Users
    /// table; mode 1 asks the database.
    /// </summary>
    public static User GetUser(string Username, string Password)
    {
        User _User = null;
        string _roles = "";

        switch (Settings.UserConfig.UserMode)
        {
            case 0:
                // Indexing a Hashtable with a missing key gives null, and casting null succeeds,
                // so wrong credentials leave _User null.
                _User = (User)CMSConfiguration.UsersHashTable[Username + "|" + Password];

                break;
            case 1:
                // Each returned row carries one role of the user in CMS_ROLE; an empty first table
                // means the login failed.
                DataSet _Users = SQLCMSDA.UserLogin(Username, Password);
                if (_Users.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow _Row in _Users.Tables[0].Rows)
                    {
                        // Builds a "|"-joined list. Example: rows Admin and Editor give
                        // "Admin|Editor|", which the Trim below turns into "Admin|Editor" and
                        // Split into [Admin, Editor].
                        _roles += _Row["CMS_ROLE"].ToString() + "|";
                    }
                    _roles = _roles.Trim(new char[] { '|' });
                    // The user ID is read from the first row only.
                    _User = new User(_roles.Split(new char[] { '|' }), Username, Password, _Users.Tables[0].Rows[0]["CMS_USERID"].ToString());
                }
                break;
        }
        // Null for failed logins and for any UserMode other than 0 or 1.
        return _User;
    }

    public static string GetUserPassword(string Username)
    {
        User _User = null;
        switch (Settings.UserConfig.UserMode)
        {
            case 0:
                // Scans keys rather than indexing, because the password is part of the key.
                foreach (string Key in UsersHashTable.Keys)
                {
                    // Including the "|" keeps the prefix exact: "bob" matches "bob|secret" but not
                    // "bobby|secret". The first match in Hashtable order wins.
                    if (Key.StartsWith(Username + "|"))
                    {
                        _User = (User)UsersHashTable[Key];
                        return _User.Password;
                    }
                }
                break;
            case 1:
                // In mode 1 the database supplies the password directly.
                return SQLCMSDA.UserPasswordGet(Username);
        }
        // Empty string when no user matched or UserMode is neither 0 nor 1.
        return "";

    }
    #endregion


    /// <summary>
    /// Gets the reporting variables in CSV format. 
    /// </summary>
    /// <value>string of CSV row.</value>
    public static string ReportCSV
    {
        get
        {
            String data = "";
            // The header row is the translated column list followed by a comma.
            data += Trans.T("reporting_csv_columns") + "," + Environment.NewLine;
            CMSConfiguration.ReportEntry[] _entries;
            // Copies the entries under the lock, so LogAction can keep adding while the text is
            // built. Report locks the same object again; Monitor locks are re-entrant, so this
            // doesn't deadlock.
            lock (_ReportLock)
            {
                _entries = Report.ToArray();
            }
            foreach (CMSConfiguration.ReportEntry _reportentry in _entries)
            {
                // Commas are stripped from the user name and replaced by spaces in the date,
                // action and detail, so each row keeps five fields; the IP address is written as
                // is.
                data += _reportentry.Username.Replace(",", "") + "," + _reportentry.CreatedDate.ToString().Replace(",", " ") + "," + _reportentry.Action.Replace(",", " ") + "," + _reportentry.Detail.Replace(",", " ") + "," + _reportentry.IPAddress + Environment.NewLine;
            }

            return data;
        }
    }


    /// <summary>
    /// Appends an entry to the in-memory report unless reporting is off or the switch for this kind
    /// of action is off.
    /// </summary>
    public static void LogAction(string Username, string Action, string Detail, HttpContext Context)
    {
        if (!Settings.Reporting.Active)
            return;
        // Each action checked below is dropped when its Settings.Reporting switch is off. Action
        // names not listed are logged whenever reporting is active.
        if (Action == "login" || Action == "logout")
        {
            if (!Settings.Reporting.Logins)
                return;
        }
        if (Action == "reporting_delete" || Action == "reporting_delete_all")
        {
            if (!Settings.Reporting.Delete)
                return;
        }
        if (Action == "reporting_executeprocedure")
        {
            if (!Settings.Reporting.Execute)
                return;
        }

        if (Action == "reporting_view")
        {
            if (!Settings.Reporting.View)
                return;
        }

        if (Action == "reporting_insert")
        {
            if (!Settings.Reporting.Insert)
                return;
        }

        if (Action == "reporting_edit")
        {
            if (!Settings.Reporting.Edit)
                return;
        }

        if (Action == "reporting_export")
        {
            if (!Settings.Reporting.Export)
                return;
        }
        string _ipaddress = "";
        // A null context, as Session_End passes, leaves the IP address empty.
        if (Context != null && Context.Request != null && Context.Request.ServerVariables["REMOTE_ADDR"] != null)
        {
            _ipaddress = Context.Request.ServerVariables["REMOTE_ADDR"].ToString();
        }
        

        lock (_ReportLock)
        {
            // The action key is stored already translated, so the CSV shows the text for the
            // language active when it was logged.
            Report.Add(new CMSConfiguration.ReportEntry(Username, Trans.T(Action), Detail, _ipaddress));
        }

    }
    #region Report
    /// <summary>
    /// Gets the reporting entries.
    /// </summary>
    /// <value>The report.</value>
    public static List<ReportEntry> Report
    {
        get
        {
            // Creating the list under the lock makes concurrent first reads share one list. A
            // fresh list always holds the "reporting_started" entry, so its Count is 1 before
            // anything is logged.
            lock (_ReportLock)
            {
            if (_Report == null)
            {
                _Report = new List<ReportEntry>();
                _Report.Add(new ReportEntry("System", Trans.T("reporting_started"), DateTime.Now.ToString(), ""));
            }
            return _Report;
            }
        }
        set
        {
            // Assigning null makes the next read start a new list with the start entry, which is
            // how the daily report is cleared.
            _Report = value;
        }
    }
    #endregion

}
