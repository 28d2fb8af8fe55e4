/*
 * Builds the main application page once the setup, login and licence checks pass. Each failed
 * check either redirects or writes a message and ends the request, so the rest runs only for a
 * logged-in user. It then injects a script block of client globals and the stylesheet links for
 * the chosen style into the page head. It also prepares the shortened username and the welcome
 * text as public fields.
 */
#region

using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

#endregion

public class _Default : Page
{
  public string UN;
  public string WelcomeMessage;

  protected void Page_Load(object sender, EventArgs e)
  {
	// A missing setup log file sends the browser to the installer, and Response.Redirect ends the
	// request there.
	if (!File.Exists(ApplicationObject.WebDirectory +"\\XML\\SetupLog.txt"))
	{
	  Response.Redirect("install.aspx");
	}
    if (!SessionObject.LoggedIn)
    {
      Response.Redirect("Login.aspx");
    }
    if (!Settings.Licensed && !Settings.Trial)
    {
      Response.Write(Trans.T("notlicensed"));
      Response.End();
    }
    var ScriptLiteral = new Literal();
    var style = "default";
    // The style cookie overrides the "default" style name.
    if (Request.Cookies["style"] != null)
    {
      style = Request.Cookies["style"].Value;
    }
    var JSScript = "<script type=\"text/javascript\">";
    JSScript += "document.write('<div id=\"loader\">" + Trans.T("") + "</div>');";
	JSScript += "var IsAdmin=" + SessionObject.User.IsAdmin.ToString().ToLower() + ";";
    JSScript += "var DATEFORMATSTRING=\"" + Settings.DateFormat + "\";";
    JSScript += "var CurrentStyle=\"" + HttpUtility.JavaScriptStringEncode(style) + "\";";
    // First throws if no translation set has a name equal to the session's language.
    JSScript += "var CULTURECODE=\"" + CMSConfiguration.TranslationSets.First(p => p.Name == SessionObject.Language).CultureCode + "\";";
    JSScript += "var CURRENCY=\"" + Settings.Currency + "\";";
    JSScript += "var FREEWARE=false;";
    JSScript += "var WIDTHCOLUMNS = \"" + SQLCMS.WIDTHCOLUMNS + "\";";
    JSScript += "var DATETYPES = \"" + SQLCMS.DATECOLUMNS + "\";";
    var di = new DirectoryInfo(ApplicationObject.WebDirectory + "\\css\\styles\\");
    var lstFiles = di.GetFiles();
    var Styles = "";
    foreach (var StyleFile in lstFiles)
    {
      var FileName = StyleFile.Name.ToLower();
      // Name holds no directory part, so LastIndexOf gives -1 and the whole name is kept.
      FileName = FileName.Substring(FileName.LastIndexOf("\\") + 1);
      if (FileName.ToLower().EndsWith("css"))
      {
        // Keeps the text before the first dot: "blue.css" gives "blue", and "dark.v2.css" gives
        // "dark".
        Styles += FileName.Substring(0, FileName.IndexOf(".")) + ",";
      }
    }
    JSScript += "var STYLELIST=\"" + Styles.Trim(",".ToCharArray()) + "\";";

    JSScript += "</script>";
    ScriptLiteral.Text = JSScript;
    Page.Header.Controls.AddAt(1, ScriptLiteral);

    var StyleLinks = new Literal();
    StyleLinks.Text = "<link href=\"CSS/styles/" + HttpUtility.HtmlAttributeEncode(HttpUtility.UrlPathEncode(style)) + ".css\" type=\"text/css\" rel=\"stylesheet\" />";
    if (Settings.CSSURL != "")
    {
      StyleLinks.Text += "<link href=\"" + HttpUtility.HtmlAttributeEncode(Settings.CSSURL) + "\" type=\"text/css\" rel=\"stylesheet\" />";
    }
    // Index 3 counts the script literal already inserted at 1, so the links come after it.
    Page.Header.Controls.AddAt(3, StyleLinks);
    UN = SessionObject.User.Username;
    // Names longer than 18 characters become their first 15 characters plus "...", 18 in all, so a
    // 20-character name loses its last five.
    if (UN.Length > 18)
    {
      UN = UN.Substring(0, 15) + "...";
    }
    WelcomeMessage = "<span id=\"MenuLoggedIn\" title=\"" + HttpUtility.HtmlEncode(UN) + "\">" + Settings.ProjectName + " / " + HttpUtility.HtmlEncode(UN) + "</span>";
  }

}
