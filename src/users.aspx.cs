/*
 * In database user mode, brings the in-memory role table in line with the roles stored in the
 * database and saves it. In other modes it prepares the HTML for a "users in role" link.
 */
using System;
using System.Collections;
using System.Data;

public partial class users : System.Web.UI.Page
{
    public String SUIR = "";
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Settings.UserConfig.UserMode == 1)
        {
            DataSet _Roles = SQLCMSDA.LoadRoles();
            ArrayList _listExisting = new ArrayList();
            ArrayList _listRoles = new ArrayList();
            foreach (DataRow _Row in _Roles.Tables[0].Rows)
            {

                string key = _Row["CMS_ROLENAME"].ToString();
                // Roles already known keep their existing Utility.Role; new ones are added with
                // false as the second argument.
                if (!CMSConfiguration.Roles.ContainsKey(key))
                    CMSConfiguration.Roles.Add(key, new Utility.Role(_Row["CMS_ROLENAME"].ToString(), false));
                _listExisting.Add(_Row["CMS_ROLENAME"].ToString());

            }
            foreach (String _Role in CMSConfiguration.Roles.Keys)
            {
                if (!_listExisting.Contains(_Role))
                {
                    _listRoles.Add(_Role);
                }

            }

            // Removal runs after the scan, because removing entries from a Hashtable while
            // enumerating its Keys throws InvalidOperationException.
            foreach (String _RoleName in _listRoles)
            {
                CMSConfiguration.Roles.Remove(_RoleName);
            }
            Utility.SaveRoles();
        }
        else
        {
            // SUIR stays empty in mode 1 and holds the link markup in every other mode.
            SUIR = "<div style=\"clear:both;height:20px;text-align:right\"><a onclick=\"showusersinrole()\" id=\"btnusersinrole\">" + Trans.T("showusersinrole") + "</a></div>";
        }
    }

    
}
