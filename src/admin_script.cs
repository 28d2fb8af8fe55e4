/*
 * Serves a page whose load handler does nothing at all.
 */
#region

using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

#endregion

public class admin_script : Page
{
  protected void Page_Load(object sender, EventArgs e)
  {
  }
}
