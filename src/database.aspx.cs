/*
 * Builds two HTML fragments for the database page from the configured tables, views and stored
 * procedures. ObjectTypes is a select of the three object kinds, with the kind named by ShowType
 * marked as selected. DBObjects is a single option list grouped by kind. InitialObject and
 * ShowType take their values from the query string when those keys are present.
 */
#region

using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

#endregion

public class admin_database : Page
{
  public string DBObjects = "";

  public string ShowType = "Tables";
  public string InitialObject = "";
  public string ObjectTypes = "";

  protected void Page_Load(object sender, EventArgs e)
  {
    if (Request.QueryString["InitialObject"] != null)
    {
      InitialObject = Request.QueryString["InitialObject"];
    }
    if (Request.QueryString["ShowType"] != null)
    {
      ShowType = Request.QueryString["ShowType"];
    }
    ObjectTypes = "<select id=\"ddlObjectType\" onchange=\"GetObjects()\"><option value=\"tables\"";
    // The comparisons are case-sensitive and use singular names, so the default "Tables" matches
    // none of them and no option gets marked selected.
    if (ShowType == "table")
    {
      ObjectTypes += " selected=\"selected\"";
    }
    ObjectTypes += ">" + Trans.T("tables") + "</option>";
    ObjectTypes += "<option value=\"views\"";
    if (ShowType == "view")
    {
      ObjectTypes += " selected=\"selected\"";
    }
    ObjectTypes += ">" + Trans.T("views") + "</option>";
    ObjectTypes += "<option value=\"stored procedures\"";
    if (ShowType == "procedure")
    {
      ObjectTypes += " selected=\"selected\"";
    }
    ObjectTypes += ">" + Trans.T("procedures") + "</option></select>";
    // A null collection skips its whole group, heading included.
    if (CMSConfiguration.TableConfigurations.Table != null)
    {
      // Each group opens with a disabled option that acts as a heading and cannot be chosen.
      DBObjects += "<option value=\"\" disabled>" + Trans.T("tables") + "</option>";
      foreach (var TableConfig in CMSConfiguration.TableConfigurations.Table.OrderBy(p => p.TableName))
      {
        // Values carry a tbl|, view| or proc| prefix, so one list holds the kind along with the
        // name, and names are sorted within each group.
        DBObjects += "<option value=\"tbl|" + TableConfig.TableName + "\"";
        DBObjects += ">" + TableConfig.TableName + "</option>";
      }
    }
    if (CMSConfiguration.ViewConfigurations.View != null)
    {
      DBObjects += "<option value=\"\" disabled>" + Trans.T("views") + "</option>";
      foreach (var ViewConfig in CMSConfiguration.ViewConfigurations.View.OrderBy(p => p.ViewName))
      {
        DBObjects += "<option value=\"view|" + ViewConfig.ViewName + "\"";
        DBObjects += ">" + ViewConfig.ViewName + "</option>";
      }
    }
    if (CMSConfiguration.ProcedureConfigurations.Proc != null)
    {
      DBObjects += "<option value=\"\" disabled>" + Trans.T("storedprocedures") + "</option>";
      foreach (var ProcConfig in CMSConfiguration.ProcedureConfigurations.Proc.OrderBy(p => p.ProcName))
      {
        DBObjects += "<option value=\"proc|" + ProcConfig.ProcName + "\"";
        DBObjects += ">" + ProcConfig.ProcName + "</option>";
      }
    }
  }
}
