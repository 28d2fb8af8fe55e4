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
    var ret = "";
    var sf = Request.QueryString.ToString().ToLower();
    if (sf.IndexOf("translations") != -1)
    {
      ret = Utility.TranslationsJS;
      Response.Write(ret);
      Response.End();
    }

    if (!SessionObject.LoggedIn)
    {
      Response.Write("document.location.href='Login.aspx?r='+Math.random();");
      Response.End();
    }

    if (!Settings.Licensed && !Settings.Trial)
    {
      Response.Write(Trans.T("notlicensed"));
      Response.End();
    }

    var sb = "//TABLE CONFIGURATIONS" + Environment.NewLine;
    sb += Utility.JSCONFIG + Environment.NewLine;
    sb += "//PROC CONFIGURATIONS" + Environment.NewLine;
    sb += Utility.JSPROCCONFIG + Environment.NewLine;
    sb += "//VIEW CONFIGURATIONS" + Environment.NewLine;
    sb += Utility.JSVIEWCONFIG + Environment.NewLine;
    sb += "//PAGES" + Environment.NewLine;
    sb += Utility.JSPAGECONFIG + Environment.NewLine;
    sb += "//CUSTOM ACTIONS" + Environment.NewLine;
    sb += File.ReadAllText(ApplicationObject.WebDirectory + "\\JS\\customactions.js") + Environment.NewLine;
    sb += "//PANELSETS" + Environment.NewLine;
    sb += File.ReadAllText(ApplicationObject.WebDirectory + "\\JS\\panelsets.js") + Environment.NewLine;
	sb += "//FORMATTING SCRIPTS" + Environment.NewLine;
    sb += Utility.JSSCRIPTS + Environment.NewLine;
    sb += "//TABLE PERMISSIONS" + Environment.NewLine;
    sb += Utility.GeneratePermissionsJS() + Environment.NewLine;
    sb += "//PROC PERMISSIONS" + Environment.NewLine;
    sb += Utility.GenerateProcPermissionsJS() + Environment.NewLine;
    sb += "//VIEW PERMISSIONS" + Environment.NewLine;
    sb += Utility.GenerateViewPermissionsJS() + Environment.NewLine;
    sb += "//PAGE PERMISSIONS" + Environment.NewLine;
    sb += Utility.GeneratePagePermissionsJS() + Environment.NewLine;
    Response.Write(sb);
    Response.End();
  }
}
