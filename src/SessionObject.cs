using System.Web;

/// <summary>
/// The session state of the current request.
/// </summary>
public static class SessionObject
{
    static System.Web.SessionState.HttpSessionState Session { get { return HttpContext.Current.Session; } }

    public static bool LoggedIn
    {
        get { return Session["LoggedIn"] != null && (bool)Session["LoggedIn"]; }
        set { Session["LoggedIn"] = value; }
    }

    public static CMSConfiguration.User User
    {
        get { return (CMSConfiguration.User)Session["User"]; }
        set { Session["User"] = value; }
    }

    public static string Language
    {
        get { return (string)Session["Language"] ?? Settings.Language; }
        set { Session["Language"] = value; }
    }

    public static int LoginAttempts
    {
        get { return Session["LoginAttempts"] == null ? 0 : (int)Session["LoginAttempts"]; }
        set { Session["LoginAttempts"] = value; }
    }
}
