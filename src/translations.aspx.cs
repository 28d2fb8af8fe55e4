/*
 * Page whose load removes the "Translations" entry from the global configuration cache, so the
 * next lookup under that key finds nothing cached.
 */
#region

using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Net.Sockets;
using System.Xml.XPath;

#endregion

public class translations : Page
{
  protected void Page_Load(object sender, EventArgs e)
  {
	CMSConfiguration.GlobalCache.Remove("Translations");
  }
}
