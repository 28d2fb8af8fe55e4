using System;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ComponentModel;

/// <summary>
/// Static accessors over one cached XmlDocument loaded from XML\SiteConfig.config. Each getter runs
/// an XPath lookup on every call. Setters change only the in-memory document, and nothing reaches
/// disk until Save is called.
/// </summary>
public static class Settings
{
	/// <summary>
	/// Null means the file has not been loaded yet. The DocSettings getter fills it on first use.
	/// </summary>
	internal static XmlDocument _docSettings = null;
	/// <summary>
	/// Guards the lazy load in DocSettings so that only one thread reads the file and builds the
	/// document.
	/// </summary>
	static readonly object _docSettingsLock = new object();

	internal static string[] Keys { get { return Statics.Keys; } }


	/// <summary>
	/// True if tracking is enabled. False otherwise.
	/// </summary>
	public static bool TrackingEnabled
	{
		// SelectSingleNode returns null when the element is absent, so a config file without this
		// node throws here rather than returning a default. Convert.ToBoolean accepts "True" or
		// "False" in any case and throws FormatException on anything else, including an empty
		// element.
		get { return Convert.ToBoolean(DocSettings.SelectSingleNode("/SiteConfig/TrackingEnabled").InnerText); }
		// Writes "True" or "False", which the getter reads back. The change stays in memory until
		// Save is called.
		set { DocSettings.SelectSingleNode("/SiteConfig/TrackingEnabled").InnerText = value.ToString(); }
	}

	/// <summary>
	/// Sets whether or not error messages are sent as messages to the smtp server.
	/// </summary>
	public static bool ForwardOnExceptions
	{
		// Same parsing rules as TrackingEnabled: a missing node or non-boolean text throws.
		get { return Convert.ToBoolean(DocSettings.SelectSingleNode("/SiteConfig/ForwardOnExceptions").InnerText); }
		set { DocSettings.SelectSingleNode("/SiteConfig/ForwardOnExceptions").InnerText = value.ToString(); }
	}

	/// <summary>
	/// True if this site has to do with DIAB forms.
	/// </summary>
	public static bool IsDIAB
	{
		// Read-only here. The value can only come from the config file itself.
		get { return Convert.ToBoolean(DocSettings.SelectSingleNode("/SiteConfig/IsDIAB").InnerText); }
	}

	/// <summary>
	/// Number of objects that can be registered in database and have the system still operate.
	/// </summary>
	public static int MaxObjects
	{
		// Fixed at int.MaxValue, so this property never imposes a limit on the number of objects.
		get { return int.MaxValue; }
	}

	/// <summary>
	/// True if licensed. False otherwise.
	/// </summary>
	public static bool Licensed
	{
		// Reads the license file from disk on every access, with no caching. A missing file always
		// means unlicensed, whatever Trial reports.
		get
		{
			if (File.Exists(ApplicationObject.WebDirectory + @"\XML\License.config"))
			{
				// Trim removes surrounding whitespace and line breaks, so a key saved with a
				// trailing newline still compares as intended.
				string strLicenseKey = File.ReadAllText(ApplicationObject.WebDirectory + @"\XML\License.config").Trim();

				// The installation code comes from Registration and the key from the file. Both
				// must match for Licensed to return true.
				Registration r = new Registration();

				// First, get installation key.
				string strInstallationCode = r.InstallCode;

				// Now, test key
				return r.Licensed(strInstallationCode, strLicenseKey);
			}
			else
			{
				// No license file present, so the site is treated as unlicensed.
				return false;
			}
		}
	}


	/// <summary>
	/// True if trial period is still in effect. False otherwise.
	/// </summary>
	public static bool Trial
	{
		// Does not consult Licensed. A licensed site with an expired trial still reports false
		// here.
		get
		{
			// The trial lasts until the install date falls strictly more than seven days behind
			// the current date. Installed exactly seven days ago to the tick, it is still on
			// trial. Installed seven days and one second ago, it has expired.
			if (Global.InstallDate < Global.CurrentDate.AddDays(-7))
			{
				// 7 day trial expired
				return false;
			}
			else
			{
				// Also covers an install date later than the current date.
				return true;
			}
		}
	}

	/// <summary>
	/// Returns a message describing what type of license this is.
	/// </summary>
	public static string LicenseType
	{
		// Calls Licensed, which reads the license file each time.
		get
		{
			// Callers can append the result unconditionally. When licensed the result is empty and
			// adds nothing.
			if (Licensed)
			{
				return "";
			}
			else
			{
				// The text starts with a space and is wrapped in brackets, and any "[DBNAME]" in
				// the translation is replaced with DatabaseName. If the translation reads "Trial
				// of [DBNAME]" and the database is "Sales", the result is " [Trial of Sales]".
				// This suffix appears whenever the site is unlicensed, including after Trial has
				// become false.
				return (" [" + Trans.T("7daytrial") + "]").Replace("[DBNAME]", DatabaseName);
			}
		}
	}



	/// <summary>
	/// Returns an XmlDocument representation of the SiteConfig.config file located in the users webdirectory. If the
	/// file does not exist there, then the DefaultSiteConfig.xml file is copied into the directory and loaded.
	/// </summary>
	public static XmlDocument DocSettings
	{
		// Every property in this class and its nested classes goes through this getter.
		get
		{
			// the day's-end timer reads the settings too: one thread loads them, and the document is shared once loaded
			lock (_docSettingsLock)
			{
			// Checked inside the lock so that two first callers cannot both load the file.
			if (_docSettings == null)
			{
				// Load and return document object
				if (!File.Exists(ApplicationObject.WebDirectory + @"\XML\SiteConfig.config"))
				{
					// Only runs when SiteConfig.config is absent, so an existing configuration is
					// never overwritten by the defaults. If DefaultSiteConfig.xml is also missing,
					// File.Copy throws and nothing is cached.
					File.Copy(ApplicationObject.WebDirectory + @"\XML\DefaultSiteConfig.xml", ApplicationObject.WebDirectory + @"\XML\SiteConfig.config");
				}

				XmlDocument doc = new XmlDocument();

				// Load document
				doc.Load(ApplicationObject.WebDirectory + @"\XML\SiteConfig.config");
				// Assigned only after Load succeeds. If the XML is malformed, Load throws,
				// _docSettings stays null, and the next access tries the load again.
				_docSettings = doc;
			}

			// All callers share this instance, so a value written through any setter is visible to
			// every later reader even before Save runs.
			return _docSettings;
			}
		}
		// Replacing the document discards any unsaved changes in the current one.
		set
		{
			// Setting null makes the next read reload SiteConfig.config from disk. Setting a
			// document makes all properties read from it, and Save writes it over the file.
			_docSettings = value;
		}
	}


	/// <summary>
	/// Saves _docSettings to a file.
	/// </summary>
	public static void Save() { DocSettings.Save(ApplicationObject.WebDirectory + @"\XML\SiteConfig.config"); }

	/// <summary>
	/// The default format for datetime columns when working with dates in queries.
	/// </summary>
	public static String DateFormat { get { return DocSettings.SelectSingleNode("/SiteConfig/DateFormat").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/DateFormat").InnerText = value; } }

	/// <summary>
	/// The name you call your project.
	/// </summary>
	public static String ProjectName { get { return DocSettings.SelectSingleNode("/SiteConfig/ProjectName").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/ProjectName").InnerText = value; } }

	/// <summary>
	/// Traditionally Patient Information System (PIS).
	/// </summary>
	public static String ServerType { get { return DocSettings.SelectSingleNode("/SiteConfig/ServerType").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/ServerType").InnerText = value; } }

	/// <summary>
	/// Dollar? Euro? Pesos?
	/// </summary>
	public static String Currency { get { return DocSettings.SelectSingleNode("/SiteConfig/Currency").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/Currency").InnerText = value; } }

	/// <summary>
	/// Prefix given to procedures that are stored on the remote machine.
	/// </summary>
	public static String ProcedurePrefix { get { return DocSettings.SelectSingleNode("/SiteConfig/ProcedurePrefix").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/ProcedurePrefix").InnerText = value; } }

	/// <summary>
	/// The address or ip address to send errors to.
	/// </summary>
	public static String SMTPServer { get { return DocSettings.SelectSingleNode("/SiteConfig/SMTPServer").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/SMTPServer").InnerText = value; } }

	/// <summary>
	/// The port that the smtp server is listening on.
	/// </summary>
	public static String SMTPPort { get { return DocSettings.SelectSingleNode("/SiteConfig/SMTPPort").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/SMTPPort").InnerText = value; } }

	/// <summary>
	/// Who the smtp server sends errors / messages to.
	/// </summary>
	public static String AdminEmail { get { return DocSettings.SelectSingleNode("/SiteConfig/AdminEmail").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/AdminEmail").InnerText = value; } }

	/// <summary>
	/// For multilanguage interfaces.
	/// </summary>
	public static String Language { get { return DocSettings.SelectSingleNode("/SiteConfig/Language").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/Language").InnerText = value; } }

	/// <summary>
	/// Username required to log onto the smtp server.
	/// </summary>
	public static String SMTPUsername { get { return DocSettings.SelectSingleNode("/SiteConfig/SMTPUsername").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/SMTPUsername").InnerText = value; } }

	/// <summary>
	/// URL to stylesheet override.
	/// </summary>
	public static String CSSURL { get { return DocSettings.SelectSingleNode("/SiteConfig/CSSURL").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/CSSURL").InnerText = value; } }

	/// <summary>
	/// Password required to log onto the smtp server.
	/// </summary>
	public static String SMTPPassword { get { return DocSettings.SelectSingleNode("/SiteConfig/SMTPPassword").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/SMTPPassword").InnerText = value; } }

	/// <summary>
	/// Obsolete. Do not use.
	/// </summary>
	public static Int32 SQLMode { get { return Convert.ToInt32(DocSettings.SelectSingleNode("/SiteConfig/SQLMode").InnerText); } set { DocSettings.SelectSingleNode("/SiteConfig/SQLMode").InnerText = value.ToString(); } }


	/// <summary>
	/// Connection string used for accessing the local database. Stored encrypted.
	/// </summary>
	public static String SQLConnectionString { get { return Utility.Decrypt(DocSettings.SelectSingleNode("/SiteConfig/SQLConnectionString").InnerText, EncryptionKey); } set { DocSettings.SelectSingleNode("/SiteConfig/SQLConnectionString").InnerText = Utility.Encrypt(value, EncryptionKey); } }

	/// <summary>
	/// Servername of remote sql server.
	/// </summary>
	public static String SQLServerName { get { return DocSettings.SelectSingleNode("/SiteConfig/SQLServerName").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/SQLServerName").InnerText = value; } }

	/// <summary>
	/// Username used to access remote sql server.
	/// </summary>
	public static String SQLServerUsername { get { return DocSettings.SelectSingleNode("/SiteConfig/SQLServerUsername").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/SQLServerUsername").InnerText = value; } }

	/// <summary>
	/// If the local machines clock and the remote machines clocks do not share the same timezone, then modify the timezone offset
	/// such that the clocks will match.
	/// </summary>
	public static double TimeZoneOffset { get { return Convert.ToDouble(DocSettings.SelectSingleNode("/SiteConfig/TimeZoneOffset").InnerText); } set { DocSettings.SelectSingleNode("/SiteConfig/TimeZoneOffset").InnerText = value.ToString(); } }

	/// <summary>
	/// Password used to access remote sql server.
	/// </summary>
	public static string SQLServerPassword { get { return DocSettings.SelectSingleNode("/SiteConfig/SQLServerPassword").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/SQLServerPassword").InnerText = value; } }
	
	/// <summary>
	/// name of database.
	/// </summary>
	public static String SQLServerDatabase { get { return DocSettings.SelectSingleNode("/SiteConfig/SQLServerDatabase").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/SQLServerDatabase").InnerText = value; } }

	/// <summary>
	/// Name of currently working on database.
	/// </summary>
	public static string DatabaseName { get { return DocSettings.SelectSingleNode("/SiteConfig/DatabaseName").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/DatabaseName").InnerText = value; } }

	/// <summary>
	/// Encryption password given to the file. Used to encrypt the connection string.
	/// </summary>
	public static string EncryptionKey { get { return DocSettings.SelectSingleNode("/SiteConfig/EncryptionKey").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/EncryptionKey").InnerText = value; } }

	/// <summary>
	/// SQL query used to check username and password as a login procedure.
	/// </summary>
	public static string DBLoginQuery { get { return DocSettings.SelectSingleNode("/SiteConfig/DBLoginQuery").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/DBLoginQuery").InnerText = value; } }
	/// <summary>
	/// SQL query used to check if password is being used by another user.
	/// </summary>
	public static string DBPasswordQuery { get { return DocSettings.SelectSingleNode("/SiteConfig/DBPasswordQuery").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/DBPasswordQuery").InnerText = value; } }
	/// <summary>
	/// SQL query used to determine a persons role.
	/// </summary>
	public static string DBRoleQuery { get { return DocSettings.SelectSingleNode("/SiteConfig/DBRoleQuery").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/DBRoleQuery").InnerText = value; } }

	/// <summary>
	/// Comma delimited list of tables to exclude from the tables view. No spaces between comma and words.
	/// </summary>
	public static string ExcludeTables { get { return DocSettings.SelectSingleNode("/SiteConfig/SQLExcludeTables").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/SQLExcludeTables").InnerText = value; } }
	/// <summary>
	/// Comma delimited list of views to exclude from the tables view. No spaces between comma and words.
	/// </summary>
	public static string ExcludeViews { get { return DocSettings.SelectSingleNode("/SiteConfig/SQLExcludeViews").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/SQLExcludeViews").InnerText = value; } }
	/// <summary>
	/// Comma delimited list of procedures to exclude from the tables view. No spaces between comma and words.
	/// </summary>
	public static string ExcludeProcs { get { return DocSettings.SelectSingleNode("/SiteConfig/SQLExcludeProcs").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/SQLExcludeProcs").InnerText = value; } }

	/// <summary>
	/// SQL code to be executed when the database is initially created.
	/// </summary>
	public static string StartUpScript { get { return DocSettings.SelectSingleNode("/SiteConfig/StartUpScript").InnerText; } set { DocSettings.SelectSingleNode("/SiteConfig/StartUpScript").InnerText = value; } }

	/// <summary>
	/// Number of seconds to wait before the command times out while waiting for the sql server to respond.
	/// </summary>
	public static int SQLServerCommandTimeOut { get { return Convert.ToInt32(DocSettings.SelectSingleNode("/SiteConfig/SQLTimeout").InnerText); } set { DocSettings.SelectSingleNode("/SiteConfig/SQLTimeout").InnerText = value.ToString(); } }

	/// <summary>
	/// Version number of SQLCMS. Currently 1.5.1.0
	/// </summary>
	public static string SQLCMS_VERSION { get { return "1.5.1.0"; } }

	/// <summary>
	/// UserConfig nested class. Used to define how users log in to the system.
	/// </summary>
	public static class UserConfig
	{
		/// <summary>
		/// UserMode. 0 = no users, 1 = default (no DIAB), 2 = DIAB.
		/// </summary>
		public static int UserMode { get { return Convert.ToInt32(Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/UserMode").InnerText); } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/UserMode").InnerText = value.ToString(); } }

		/// <summary>
		/// For default login. Table name that contains the username and password.
		/// </summary>
		public static string UsernameLogin { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/UsernameLogin").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/UsernameLogin").InnerText = value; } }
		/// <summary>
		/// For default login. Table name that contains the login password.
		/// </summary>
		public static string PasswordLogin { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/PasswordLogin").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/PasswordLogin").InnerText = value; } }
		
		/// <summary>
		/// User table name. 
		/// </summary>
		public static string UserTable { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/UserTable").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/UserTable").InnerText = value; } }
		/// <summary>
		/// User table name's ID column.
		/// </summary>
		public static string UserIDColumn { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/UserIDColumn").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/UserIDColumn").InnerText = value; } }
		/// <summary>
		/// Username column name.
		/// </summary>
		public static string UsernameColumn { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/UsernameColumn").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/UsernameColumn").InnerText = value; } }
		/// <summary>
		/// Password column name.
		/// </summary>
		public static string PasswordColumn { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/PasswordColumn").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/PasswordColumn").InnerText = value; } }

		/// <summary>
		/// Role table name.
		/// </summary>
		public static string RoleTable { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/RoleTable").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/RoleTable").InnerText = value; } }
		/// <summary>
		/// Role table names ID column.
		/// </summary>
		public static string RoleIDColumn { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/RoleIDColumn").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/RoleIDColumn").InnerText = value; } }
		/// <summary>
		/// Role table names RoleName column.
		/// </summary>
		public static string RoleNameColumn { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/RoleNameColumn").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/RoleNameColumn").InnerText = value; } }

		/// <summary>
		/// SecurityMode. 0 = none, 1 = role mode, 2 = usergroup mode, 3 = profile on user mode.
		/// </summary>
		public static int SecurityMode { get { return Convert.ToInt32(Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/SecurityMode").InnerText); } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/SecurityMode").InnerText = value.ToString(); } }

		/// <summary>
		/// User table column name that holds a users usergroup id.
		/// </summary>
		public static string UsergroupIDColumn { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/UsergroupIDColumn").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/UsergroupIDColumn").InnerText = value; } }

		/// <summary>
		/// Used when the roleifier is placed on a user. Other tables link to roles based upon the users ID. (users_role_map).
		/// </summary>
		public static string RoleMapTable { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/RoleMapTable").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/RoleMapTable").InnerText = value; } }
		/// <summary>
		/// The name of the "user id" column in the role map table.
		/// </summary>
		public static string RoleMapUserIDColumn { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/RoleMapUserIDColumn").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/RoleMapUserIDColumn").InnerText = value; } }
		/// <summary>
		/// The name of the "role id" column in the role map table.
		/// </summary>
		public static string RoleMapRoleIDColumn { get { return Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/RoleMapRoleIDColumn").InnerText; } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/UserConfig/RoleMapRoleIDColumn").InnerText = value; } }
	}


	/// <summary>
	/// Nested class for the reporting functions. 
	/// </summary>
	public static class Reporting
	{
		/// <summary>
		/// Whether or not to record activity.
		/// </summary>
		public static bool Active { get { return Convert.ToBoolean(Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Active").InnerText); } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Active").InnerText = value.ToString(); } }
	
		/// <summary>
		/// Whether or not to record when a users log in to the system.
		/// </summary>
		public static bool Logins { get { return Convert.ToBoolean(Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Logins").InnerText); } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Logins").InnerText = value.ToString(); } }
		
		/// <summary>
		/// Whether or not to record when a row is viewed.
		/// </summary>
		public static bool View { get { return Convert.ToBoolean(Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/View").InnerText); } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/View").InnerText = value.ToString(); } }
		/// <summary>
		/// Whether or not to record when a row is modified.
		/// </summary>
		public static bool Edit { get { return Convert.ToBoolean(Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Edit").InnerText); } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Edit").InnerText = value.ToString(); } }
		/// <summary>
		/// Whether or not to record when a user exports a query.
		/// </summary>
		public static bool Export { get { return Convert.ToBoolean(Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Export").InnerText); } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Export").InnerText = value.ToString(); } }
		/// <summary>
		/// Whether or not to record when a user inserts a new row.
		/// </summary>
		public static bool Insert { get { return Convert.ToBoolean(Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Insert").InnerText); } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Insert").InnerText = value.ToString(); } }
		/// <summary>
		/// Whether or not to record when a user deletes a row.
		/// </summary>
		public static bool Delete { get { return Convert.ToBoolean(Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Delete").InnerText); } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Delete").InnerText = value.ToString(); } }
		/// <summary>
		/// Whether or not to record when a user executes a query.
		/// </summary>
		public static bool Execute { get { return Convert.ToBoolean(Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Execute").InnerText); } set { Settings.DocSettings.SelectSingleNode("/SiteConfig/Reporting/Execute").InnerText = value.ToString(); } }
	}
}
