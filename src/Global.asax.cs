/*
 * Configures the application at start and runs a one-second timer that mails and clears the daily
 * activity report and cleans in-memory files hourly. It also checks access to custom pages before
 * their handlers run and handles session start and end. Application_Start sets
 * ApplicationObject.WebDirectory first, because every CMSConfiguration path is built from it. The
 * timer and request threads meet in CMSConfiguration.Report, which the timer sets to null after
 * each daily run.
 */
using System;
using System.Timers;
using System.Web;

public class Global : System.Web.HttpApplication
{
    /// <summary>
    /// Raises Elapsed every second on a thread-pool thread, independent of requests; Session_Start
    /// creates it again if it is still null.
    /// </summary>
    public static Timer TaskManager;

    static DateTime _currentdate;
    static DateTime _installdate;
    /// <summary>
    /// The date already reported. It keeps the five-second window at 23:59:55 to 23:59:59 from
    /// sending more than once a day.
    /// </summary>
    static DateTime _reportdate;

    #region Properties
    /// <summary>
    /// Gets the current date and time.
    /// </summary>
    /// <value>The current date and time.</value>
    internal static DateTime CurrentDate
    {
        get
        {
            return _currentdate;
        }
    }

    /// <summary>
    /// Gets the install date of the CMS.
    /// </summary>
    /// <value>The install date.</value>
    internal static DateTime InstallDate
    {
        get
        {
            return _installdate;
        }
    }

#endregion

    /// <summary>
    /// Sends the error in an email.  
    /// </summary>
    /// <param name="ex">Exception to notify by email.</param>
    public static void SendError(Exception ex, HttpContext Ctxt)
    {
        // Mails the error, then throws it again, so the caller still sees the exception after the
        // mail.
        Mailer.SendError(ex, Ctxt);
        throw ex;
        
    }

    void Application_Start(object sender, EventArgs e)
    {
        // Code that runs on application startup
        ApplicationObject.WebDirectory = Server.MapPath("~");
        // These patterns are set on SQLCMSDA's shared DateTimeFormatInfo, which date formatting
        // elsewhere reads.
        SQLCMSDA.DTFI.ShortDatePattern = "MMM dd yyyy";
        SQLCMSDA.DTFI.LongDatePattern = "MMM dd yyyy hh:mmtt";

        Utility.Configure(HttpContext.Current);
        // The same timer setup is repeated in Session_Start for the case where TaskManager is null
        // there.
        TaskManager = new Timer(1000);
        TaskManager.Elapsed += new ElapsedEventHandler(TaskManager_Elapsed);
        TaskManager.Start();
        _currentdate = DateTime.Now;
        // The install date is the creation time of the XML folder under the web root.
        _installdate = System.IO.File.GetCreationTime(ApplicationObject.WebDirectory  + "\\XML");
    }

    public static void TaskManager_Elapsed(object sender, ElapsedEventArgs e)
    {
        // the settings are loaded by the requests, so that the timer never reads the file while the installer writes it
        if (Settings._docSettings != null && Settings.Reporting.Active)
        {
            DateTime _localtime = Utility.LocalTime;
            // once a day, in its last seconds: the timer may step over a second or tick twice in one
            if (_localtime.Hour == 23 && _localtime.Minute == 59 && _localtime.Second >= 55 && _localtime.Date != _reportdate)
            {
                _reportdate = _localtime.Date;
                // Report always holds its start entry, so a count of 1 means nothing was logged
                // and no mail is sent.
                if (CMSConfiguration.Report.Count > 1)
                {
                    Utility.SendActivityReport();
                }
                // Clears the day's entries even when no mail was sent, so the next read starts a
                // new list.
                CMSConfiguration.Report = null;
            }
        }
        DateTime _date = DateTime.Now;
        // Runs CleanInMemoryFiles on a tick that falls at second 0 of minute 59 of server time
        // (DateTime.Now, not Utility.LocalTime), which gives at most one chance per hour.
        if (_date.Second== 0)
        {
            if (DateTime.Now.Minute == 59)
            {
                Utility.CleanInMemoryFiles();
            }

        }
    }
    
    void Application_PreRequestHandlerExecute(object sender, EventArgs e)
    {
        String _path = Request.FilePath.ToLower();
        // Only paths under custompages/ or /subpages/ are checked; all other requests pass
        // untouched.
        if (_path.IndexOf("custompages/") != -1 || _path.IndexOf("/subpages/") != -1)
        {
            System.Text.RegularExpressions.Regex _regex = new System.Text.RegularExpressions.Regex("(.aspx|.html|.htm|.pl|.cgi|.php|.asp|.cfm|.cfml|.jsp)");

            if (_path.IndexOf("?") != -1)//strip parameters from querystrings
                _path = _path.Substring(0, _path.IndexOf("?"));

            String _extension = System.IO.Path.GetExtension(Server.MapPath(_path));


            // Only script and page extensions are gated; other files in those folders are served
            // without a login check.
            if (_regex.IsMatch(_extension))
            {
                // Response.End stops the request, so the permission check below never reads the
                // Roles of a null user.
                if (SessionObject.User == null)
                {
                    Response.Write(Trans.T("accessdenied"));

                    Response.End();
                }
                if (_path.IndexOf("/subpages/") == -1)
                {
                    // 12 is the length of "custompages/". Example: FilePath
                    // "/CustomPages/Reports/Sales.aspx" gives i = 13 and the page name
                    // "Reports/Sales". The cut is taken from the original FilePath, so the name
                    // keeps its case.
                    int i = _path.IndexOf("custompages/") + 12;
                    String _pagename = Request.FilePath.Substring(i);
                    _pagename = _pagename.Substring(0, _pagename.LastIndexOf("."));

                    CMSConfiguration.PagePermission _pagepermissions = CMSConfiguration.GetPagePermissions(_pagename, SessionObject.User.Roles);
                    if (!_pagepermissions.Execute)
                    {
                        Response.Write(Trans.T("accessdenied"));
                        
                        Response.End();
                    }
                }
            }
        }


    }
   
    #region UnusedEvents
    void Application_End(object sender, EventArgs e)
    {
        //  Code that runs on application shutdown

    }

    void Application_Error(object sender, EventArgs e)
    {
        // Code that runs when an unhandled error occurs

    }
    #endregion

    #region Session events
    void Session_Start(object sender, EventArgs e)
    {
        SessionObject.LoginAttempts = 0;
        // Logs the user in again from the "un" and "pw" cookies when both exist and the password
        // is not empty.
        if (Request.Cookies["pw"] != null && Request.Cookies["un"] != null)
        {
            String _Username = Request.Cookies["un"].Value.ToString();
            String _Password = Request.Cookies["pw"].Value.ToString();
            if (_Password != "")
            {
                LoginServer _ls = new LoginServer();
                if (!_ls.Login(_Username, _Password))
                {
                    // A failed cookie login clears the stored password, so the next session
                    // doesn't retry it.
                    Response.Cookies["pw"].Value = null;
                }
            }
        }
        if (TaskManager == null)
        {
            TaskManager = new Timer(1000);
            TaskManager.Elapsed += new ElapsedEventHandler(TaskManager_Elapsed);
            TaskManager.Start();
        }
        // CurrentDate only ever moves forward, to the start time of the newest session.
        if (DateTime.Now > CurrentDate)
        {
            _currentdate = DateTime.Now;
        }
    }
    void Session_End(object sender, EventArgs e)
    {
        // The logout entry has no HttpContext here, so LogAction records it with an empty IP
        // address.
        if (SessionObject.User != null && SessionObject.User.Username != null)
        {
            CMSConfiguration.LogAction(SessionObject.User.Username, "logout", "",null);
        }
    }
    #endregion
}
