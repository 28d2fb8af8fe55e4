/*
 * During Init, sends anyone who is not a logged-in admin to the login page (Redirect ends the
 * response), and ends with a translated notice when neither licensed nor in trial.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public class Admin_AdminSystem : System.Web.UI.MasterPage
{
    protected void Page_Init(object sender, EventArgs e)
    {
        if (SessionObject.LoggedIn == false || SessionObject.User.IsAdmin == false)
        {
            Response.Redirect("../Login.aspx");
        }
        
        if (Settings.Licensed == false && Settings.Trial == false)
        {
            Response.Write(Trans.T("notlicensed"));
            Response.End();
        }
    }
}
