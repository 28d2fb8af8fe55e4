/*
 * Typed properties over the current request's ASP.NET session, each kept under its own name as
 * key. Reads use Get, which gives null when there is no HTTP context or session, so the getters
 * then yield false, null, Settings.Language or 0. The setters index Session directly and need a
 * live session.
 */
using System.Web;

/// <summary>
/// The session state of the current request.
/// </summary>
public static class SessionObject
{
    static System.Web.SessionState.HttpSessionState Session { get { return HttpContext.Current == null ? null : HttpContext.Current.Session; } }

    static object Get(string Key) { return Session == null ? null : Session[Key]; }

    public static bool LoggedIn
    {
        get { return Get("LoggedIn") != null && (bool)Get("LoggedIn"); }
        set { Session["LoggedIn"] = value; }
    }

    public static CMSConfiguration.User User
    {
        get { return (CMSConfiguration.User)Get("User"); }
        set { Session["User"] = value; }
    }

    public static string Language
    {
        get { return (string)Get("Language") ?? Settings.Language; }
        set { Session["Language"] = value; }
    }

    public static int LoginAttempts
    {
        get { return Get("LoginAttempts") == null ? 0 : (int)Get("LoginAttempts"); }
        set { Session["LoginAttempts"] = value; }
    }
}
