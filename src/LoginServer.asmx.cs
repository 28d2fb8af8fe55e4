/*
 * Script-callable web service behind the login screen that checks credentials and sends password
 * reminders. CheckLogin wraps Login with a per-session count of failed attempts and fills the
 * shared _Response object, which Login and SendError also write to. An error flag set there tells
 * CheckLogin that the lookup itself failed, as opposed to the credentials being wrong.
 * SendPassword mails the stored password for a username to the configured admin address.
 */
#region

using System;
using System.Web;
using System.Web.UI;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using System.Web.UI.WebControls.WebParts;

#endregion

[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[System.Web.Script.Services.ScriptService]
public class LoginServer : WSBase

{

  public LoginServer()
  {
  }

  public void SendError(Exception ex)
  {
    // Mails the exception, then turns _Response into an error reply that carries the exception's
    // message.
    Mailer.SendError(ex, HttpContext.Current);
    _Response.IsError = true;
    _Response.Response = ex.Message;
    _Response.Type = Utility.ResponseType.Message;
  }

  [WebMethod(true)]
  public string SendPassword(string Username)
  {
    var PW = CMSConfiguration.GetUserPassword(Username);
    // An empty string from the lookup stands for an unknown username.
    if (PW == "")
    {
      return Trans.T("login_usernamenotfound");
    }
    var emBody = Trans.T("email_passwordreminder").Replace("[PASSWORD]", PW);
    emBody = emBody.Replace("[USERNAME]", HttpUtility.HtmlEncode(Username));
    emBody = emBody.Replace("[CMSNAME]", Settings.ProjectName);
    var Subject = Trans.T("email_passwordsubject").Replace("[USERNAME]", Username);
    var err = "";
    // The admin address is both sender and recipient, and a non-empty err from the mailer is
    // returned in place of the success text.
    Mailer.SendHTMLEmail(Settings.AdminEmail, Settings.AdminEmail, Subject, emBody, out err);
    if (err != "")
    {
      return err;
    }
    return Trans.T("email_passwordsent").Replace("[EMAILADDRESS]",Settings.AdminEmail);
  }

  [WebMethod(true)]
  public Utility.ResponseObject CheckLogin(string Username, string Password, string Language)
  {
    SessionObject.Language = Language;
    try
    {
      // Counts of 0, 1 and 2 allow a lookup; after the third failure the count is 3, and every
      // later call in the session returns false without checking credentials.
      if (SessionObject.LoginAttempts < 3)
      {
        var LoggedIn = Login(Username, Password);
        if (_Response.IsError)
        {
          return _Response; // the lookup failed: its error stands, and it is no failed attempt
        }
        _Response.Response = LoggedIn;
        _Response.Type = Utility.ResponseType.Boolean;
        if (!Convert.ToBoolean(_Response.Response))
        {
          SessionObject.LoginAttempts++;
        }
        else
        {
          SessionObject.LoginAttempts = 0;
        }
      }
      else
      {
        _Response.Response = false;
      }
      _Response.Handler = "LoginResult";
    }
    catch (Exception ex)
    {
      SendError(ex);
    }
    return _Response;
  }

  public bool Login(string Username, string Password)
  {
    var Result = false;
    try
    {
      // A null user means no match, and the session user is replaced whether or not the lookup
      // succeeds.
      SessionObject.User = CMSConfiguration.GetUser(Username, Password);
      if (SessionObject.User != null)
      {
        SessionObject.LoggedIn = true;
        Result = true;
        CMSConfiguration.LogAction(Username, "login", Username, HttpContext.Current);
      }
    }
    catch (Exception ex)
    {
      // Exceptions are not rethrown here: SendError marks _Response as an error, and false is
      // returned.
      SendError(ex);
    }
    return Result;
  }
}
