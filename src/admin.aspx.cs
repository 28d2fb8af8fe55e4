/*
 * Fills public strings that the admin page markup reads: the tab id from the query string,
 * checked-attribute text for two setting checkboxes, and HTML option tags for every translation
 * set. A lang query value is applied first, updating both Settings and the session language.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class Admin_admin : System.Web.UI.Page
{

    public string LicenseInfo = "";
    /// <summary>
    /// Stays "0" when the request has no tabid parameter.
    /// </summary>
    public string TabID = "0";
    public string RequestCode = "";
    public string LanguageOptions = "";
    
    public string UsageStats ="";
    public string ForwardOnExceptions = "";


    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["tabid"] != null)
        { 
            TabID = Request.QueryString["tabid"].ToString();
        }

        if (Settings.TrackingEnabled)
        {
            UsageStats = "checked=\"checked\"";
        }

        if (Settings.ForwardOnExceptions)
        {
            ForwardOnExceptions = "checked=\"checked\"";
        }

        // Handled before the option loop so that the language just chosen is the one marked
        // selected.
        if (Request.QueryString["lang"] != null)
        {
            string s = Request.QueryString["lang"].ToString();
            Settings.Language = s;
            SessionObject.Language = s;
        }
        
        foreach (TranslationsTranslationSet tr in CMSConfiguration.TranslationSets)
        {
            LanguageOptions += "<option value=\""+tr.Name+"\"";
            if (tr.Name == Settings.Language)
            {
                LanguageOptions += " selected=\"selected\"";
            }
            LanguageOptions += ">"+tr.Name+"</option>";

        }

    }
}
