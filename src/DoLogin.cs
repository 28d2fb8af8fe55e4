/*
 * Serves the login page: it redirects to install.aspx until the setup log exists, stops with a
 * notice when neither licensed nor in trial, and otherwise tries a login from the un and pw
 * cookies. A successful cookie login redirects to default.aspx; a failed one clears the pw cookie
 * and counts the attempt. It then marks the session logged out and fills the public strings and
 * header markup that the page renders.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

public class DoLogin : System.Web.UI.Page
{
	public string LanguageOptions = "";
	public string forgotpasswordtab = "";
	public string forgotpasswordstyle = "";
	protected void Page_Load(object sender, EventArgs e)
	{
		//Make sure we have installed SQLCMS!
		if (!File.Exists(ApplicationObject.WebDirectory + "\\XML\\SetupLog.txt"))
		{
			Response.Redirect("install.aspx");
		}
		
		//Check SQLCMS License!
		if (Settings.Licensed == false && Settings.Trial == false)
		{
			Response.Write(Trans.T("notlicensed"));
			Response.End();
		}

		bool tryAutoLogin = false;
		if (Request.QueryString["task"] != null)
		{
			switch (Request.QueryString["task"].ToString().ToLower())
			{
				case "logout":
					// Logout clears the stored pw cookie, and setting tryAutoLogin here is what
					// skips the cookie login below.
					Response.Cookies["pw"].Value = null;
					tryAutoLogin = true;
					if (SessionObject.User != null && SessionObject.User.Username != null)
					{
						CMSConfiguration.LogAction(SessionObject.User.Username, "logout", "", System.Web.HttpContext.Current);
					}
					break;
			}
		}

		// Cookie login runs only when not logging out, both un and pw cookies exist and pw is
		// non-empty.
		if (!tryAutoLogin && Request.Cookies["pw"] != null && Request.Cookies["un"] != null)
		{
			string u = Request.Cookies["un"].Value.ToString();
			string p = Request.Cookies["pw"].Value.ToString();

			if (p != "")
			{
				LoginServer l = new LoginServer();
				bool Success = l.Login(u, p);
				if (Success)
				{
					Random r = new Random();
					// Redirect ends the response; the random r value makes each target URL differ.
					Response.Redirect("default.aspx?r=" + r.Next().ToString());
				}
				else
				{
					Response.Cookies["pw"].Value = null;
					SessionObject.LoginAttempts += 1;
				}
			}
		}

		// Reached only when no cookie login succeeded, so the session is reset to logged out.
		SessionObject.LoggedIn = false;
		SessionObject.User = null;
		var HeaderLiteral = new System.Web.UI.WebControls.Literal();
		// Exposes the session's failed-attempt count to page script.
		HeaderLiteral.Text = "<script type=\"text/javascript\">var LoginAttempts=" + SessionObject.LoginAttempts + ";</script>";

		string style = "default";
		if (Request.Cookies["style"] != null)
		{
			style = Request.Cookies["style"].Value;
		}
		HeaderLiteral.Text += "<link href=\"CSS/styles/" + HttpUtility.HtmlAttributeEncode(style) + ".css\" type=\"text/css\" rel=\"stylesheet\" />";
        this.Page.Header.Controls.Add(HeaderLiteral);

		foreach (TranslationsTranslationSet ts in CMSConfiguration.TranslationSets)
		{
			// One option per translation set, preselecting the session's current language.
			LanguageOptions += "<option value=\"" + ts.Name + "\"";
			if (ts.Name == SessionObject.Language)
			{
				LanguageOptions += " selected=\"selected\"";
			}
			LanguageOptions += ">" + ts.Name + "</option>";
		}

        // The forgot-password tab appears only when an SMTP server is configured; otherwise its
        // panel is hidden through the style string.
        if (Settings.SMTPServer.Trim() != "")
        {
            forgotpasswordtab = "<li><a href=\"#fragment-2\"><span>" + Trans.T("login_forgotpassword") + "</span></a></li>";
        }
        else
        {
            forgotpasswordstyle = "display:none;visibility:hidden";
        }
	}
}
