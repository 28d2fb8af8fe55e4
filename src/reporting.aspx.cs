/*
 * Prepares the reporting settings page. An export query value returns the report as a CSV download
 * instead of the page. Otherwise each reporting flag in Settings becomes a public string the page
 * can place in its checkbox tags. The introduction text gets its [EMAIL] marker filled in with the
 * admin address or a link for setting one.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class reporting : System.Web.UI.Page
{
    public string ReportingChecked = "";
    public string LoginsChecked = "";
    public string ViewChecked = "";
    public string EditChecked = "";
    public string InsertChecked = "";
    public string DeleteChecked = "";
    public string ExecuteChecked = "";
    public string ExportChecked = "";
    public string ReportingIntro = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        // Any export value, even an empty one, triggers the download, and Response.End stops the
        // rest of the page.
        if (Request.QueryString["export"] != null)
        {
            string Report = CMSConfiguration.ReportCSV;
            Response.ContentType = "text/csv";
            Response.AppendHeader("content-disposition", "attachment; filename=report.csv");
            Response.Write(Report);
            Response.End();
        }
        // Each of these strings stays empty or becomes checked="checked", ready to place inside an
        // input tag.
        if (Settings.Reporting.Active)
        {
            ReportingChecked = "checked=\"checked\"";
        }
        if (Settings.Reporting.Logins)
        {
            LoginsChecked = "checked=\"checked\"";
        }
        if (Settings.Reporting.View)
        {
            ViewChecked = "checked=\"checked\"";
        }
        if (Settings.Reporting.Edit)
        {
            EditChecked = "checked=\"checked\"";
        }
        if (Settings.Reporting.Insert)
        {
            InsertChecked = "checked=\"checked\"";
        }
        if (Settings.Reporting.Delete)
        {
            DeleteChecked = "checked=\"checked\"";
        }
        if (Settings.Reporting.Export)
        {
            ExportChecked = "checked=\"checked\"";
        }
        if (Settings.Reporting.Execute)
        {
            ExecuteChecked = "checked=\"checked\"";
        }
        ReportingIntro = Trans.T("reporting_intro");
        // With an admin address set, [EMAIL] shows that address; otherwise it becomes a link to
        // tab 3 of admin.aspx asking for one.
        if (Settings.AdminEmail != "")
        {
            ReportingIntro = ReportingIntro.Replace("[EMAIL]", Settings.AdminEmail);
        }
        else
        {
            ReportingIntro = ReportingIntro.Replace("[EMAIL]", "<a href=\"admin.aspx?tabid=3\">" + Trans.T("specifyemailaddress") + "</a>");
        }

    }
}
