/*
 * Runs the first step of installation. It refuses to run once a setup log exists, resets the site
 * configuration from the default file, and makes sure an encryption key is set. It then builds the
 * language drop-down options from the configured translation sets.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO;

public partial class cms_installer : System.Web.UI.Page
{
    public string LanguageOptions = "";
    public string LocalServers = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        
        // An existing SetupLog.txt marks a finished install, so the page stops here.
        if (File.Exists(ApplicationObject.WebDirectory + "\\XML\\SetupLog.txt"))
        {
            Response.Write(Trans.T("already_installed"));
            Response.End();
        }
        try
        {
            // A failure while copying the defaults or saving the key is reported as missing write
            // permissions, and the page ends.
            File.Copy(ApplicationObject.WebDirectory + "\\XML\\DefaultSiteConfig.xml", ApplicationObject.WebDirectory + "\\XML\\SiteConfig.config", true);
            Settings.DocSettings = null;
            if(Settings.EncryptionKey.Trim()=="")
            {
                // When the configuration has no key, a new GUID string becomes the key and is
                // saved at once.
                Settings.EncryptionKey = System.Guid.NewGuid().ToString();
                Settings.Save();
            }
        }
        catch (Exception)
        {
            System.Web.HttpContext.Current.Response.Write(Trans.T("write_permissions"));
            System.Web.HttpContext.Current.Response.End();
        }
        // A lang query value becomes both the saved site language and the session language.
        SessionObject.LoginAttempts = 0;
        if (Request.QueryString["lang"] != null)
        {
            string l = Request.QueryString["lang"].ToString();
            Settings.Language = l;
            SessionObject.Language = l;
        }
        foreach (TranslationsTranslationSet TranslationSet in CMSConfiguration.TranslationSets)
        {
            // The entry whose name equals the current language is marked as selected.
            LanguageOptions += "<option value=\"" + TranslationSet.Name + "\"";
            if (TranslationSet.Name == Settings.Language)
            {
                LanguageOptions += " selected=\"selected\"";
            }
            LanguageOptions += ">" + TranslationSet.Name + "</option>";
        }
    }
}
