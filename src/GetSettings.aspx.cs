/*
 * Serves a JavaScript response that bundles the client's configuration and permission data into
 * one script. A query string that mentions translations gets only the translation script and skips
 * every other check. Otherwise the caller must be logged in and the install licensed or on trial,
 * and each failed check writes its own reply and ends the response. The fixed sections are then
 * joined in a set order, each under a JavaScript comment header.
 */
#region

using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;

#endregion

public class GetSettings : Page
{

  protected void Page_Load(object sender, EventArgs e)
  {
    Response.ContentType = "text/javascript";
    // The whole raw query string is lowercased and searched, so "?Translations" or any key or
    // value that contains the word will match.
    var Query = Request.QueryString.ToString().ToLower();
    if (Query.IndexOf("translations") != -1)
    {
      Response.Write(Utility.TranslationsJS);
      // Response.End stops the page here, so nothing later is added to this reply.
      Response.End();
    }

    if (!SessionObject.LoggedIn)
    {
      // The random number makes each redirect URL different.
      Response.Write("document.location.href='Login.aspx?r='+Math.random();");
      Response.End();
    }

    if (!Settings.Licensed && !Settings.Trial)
    {
      Response.Write(Trans.T("notlicensed"));
      Response.End();
    }

    var Script = "//TABLE CONFIGURATIONS" + Environment.NewLine;
    Script += Utility.JSCONFIG + Environment.NewLine;
    Script += "//PROC CONFIGURATIONS" + Environment.NewLine;
    Script += Utility.JSPROCCONFIG + Environment.NewLine;
    Script += "//VIEW CONFIGURATIONS" + Environment.NewLine;
    Script += Utility.JSVIEWCONFIG + Environment.NewLine;
    Script += "//PAGES" + Environment.NewLine;
    Script += Utility.JSPAGECONFIG + Environment.NewLine;
    Script += "//CUSTOM ACTIONS" + Environment.NewLine;
    // File.ReadAllText throws if this file is missing from the web directory's JS folder, and the
    // same holds for panelsets.js below.
    Script += File.ReadAllText(ApplicationObject.WebDirectory + "\\JS\\customactions.js") + Environment.NewLine;
    Script += "//PANELSETS" + Environment.NewLine;
    Script += File.ReadAllText(ApplicationObject.WebDirectory + "\\JS\\panelsets.js") + Environment.NewLine;
	Script += "//FORMATTING SCRIPTS" + Environment.NewLine;
    Script += Utility.JSSCRIPTS + Environment.NewLine;
    Script += "//TABLE PERMISSIONS" + Environment.NewLine;
    Script += Utility.GeneratePermissionsJS() + Environment.NewLine;
    Script += "//PROC PERMISSIONS" + Environment.NewLine;
    Script += Utility.GenerateProcPermissionsJS() + Environment.NewLine;
    Script += "//VIEW PERMISSIONS" + Environment.NewLine;
    Script += Utility.GenerateViewPermissionsJS() + Environment.NewLine;
    Script += "//PAGE PERMISSIONS" + Environment.NewLine;
    Script += Utility.GeneratePagePermissionsJS() + Environment.NewLine;
    Response.Write(Script);
    Response.End();
  }
}
