/*
 * Keeps state shared by every request: the application-state reference, the site's root folder,
 * and a table of uploaded files created on first use.
 */
using System.Collections;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public class ApplicationObject {
    public static HttpApplicationState ApplicationReference;
	public static string WebDirectory;

    public static System.Collections.Hashtable FileCollection
    {
        get
        {
            // The lock makes check-and-create atomic, so two first requests at once cannot store
            // different tables.
            ApplicationReference.Lock();
            if (ApplicationReference["FileCollection"] == null)
            {
                ApplicationReference["FileCollection"] = new Hashtable();
            }
            ApplicationReference.UnLock();
            return (Hashtable)ApplicationReference["FileCollection"];
        }
        set { HttpContext.Current.Application["FileCollection"] = value; }
    }
}
