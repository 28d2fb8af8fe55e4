/*
 * Runs a nine-stage publish job in a single request, streaming each progress message to the parent
 * frame as a script tag with output buffering off. Stages run in fixed order: ensure an encryption
 * key, recreate stored procedures from SQL files, discover tables, procedures and views into
 * Application state, write XML definition and JS files from those lists, generate update and
 * insert procedures per configured table, write per-role permission files, then clear the cached
 * lists and save the report. Send writes every message, accumulates the plain-text report and
 * raises the warning flag; an exception escaping a stage ends the run through a fatal-error
 * message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.IO;
using System.Data.SqlClient;
using System.Xml;
using System.Linq;

public partial class publish : System.Web.UI.Page
{
    /// <summary>
    /// Collects every Send message as plain text; it is written to SetupLog.txt by the last stage,
    /// or prefixed to the details in ErrorLog.txt on a fatal error.
    /// </summary>
    private string _report = "";
    /// <summary>
    /// Set by any Send with class "warning"; decides which completion message and tracking label
    /// the last stage emits.
    /// </summary>
    private bool  Warnings;

    protected void Page_Load(object sender, EventArgs e)
    {   
        /* Set Output Buffer */
        Response.Buffer = false;

        /* Set Access Variable*/
        SQLCMS Access = new SQLCMS();
        
        /* If the user does not have access then you cannot be here */
        if (!Access.CanAccess)
        {   
            // Response.End stops the request here, so a user without access never reaches the
            // stages below.
            Response.Write(Trans.T("accessdenied"));
            Response.End();
        }

        /* Generate the encryption key */
        Guid g = Guid.NewGuid();

        /* Set the number of steps below */
        int maxStep = 8;

        // One try wraps the whole loop, so an exception not caught inside a stage skips every
        // later stage and goes to the fatal handler.
        try
        {
        // n runs from 0 to maxStep inclusive, so with maxStep 8 there are nine stages and the
        // headers read "Stage 1 of 9" through "Stage 9 of 9".
        for (int n = 0; n <= maxStep; n++)
        {

            /* Report Step To User*/
         
         Send("header","Stage "+(n+1).ToString()+" of "+(maxStep+1).ToString()+":");

          switch (n)
          {        
            case 0:
                Send("task",Trans.T("publish_settingencryptionkey"));
                // A key is generated only when the stored one is blank, so a repeated publish
                // keeps the existing key that the user file step passes to CreateUser.
                if (Settings.EncryptionKey.Trim()=="")
                {
                    Settings.EncryptionKey = g.ToString();
                    Settings.Save();
                    Send("info", Trans.T("done"));
                }
                break;
            case 1:

                // Connect to SQL Server
                SqlConnection connection = new SqlConnection(Settings.SQLConnectionString);
                connection.Open();

                /* Copy Stored Procedures */
                Send("task", Trans.T("publish_copyingstoredprocedures"));                
                // Every .sql file in this folder is treated as one procedure script.
                string ProcDir = ApplicationObject.WebDirectory+"\\StoredProcs\\";
                string[] FileNames = Directory.GetFiles(ProcDir, "*.sql");
                foreach (string filename in FileNames)
                {
                    try
                    {
                        // Example with prefix "abc_": "C:\site\StoredProcs\CMS_GetItem.sql" loses
                        // ".sql", is cut after the last slash to "CMS_GetItem", and becomes
                        // "abc_GetItem". The index is taken on the unshortened name, which still
                        // works because removing the extension only shortens the part after that
                        // slash.
                        string proc = filename.Replace(".sql","").Substring(filename.LastIndexOfAny(new char[] { '\\', '/' })+1).Replace("CMS_",Settings.ProcedurePrefix);
                        Send("info", proc);
                        // The drop is tried first and its failure ignored, so a procedure that
                        // does not exist yet does not stop its creation.
                        SqlCommand dropcommand = new SqlCommand("DROP PROCEDURE " + Discovery.EnclosedString(proc), connection);
                        dropcommand.CommandTimeout = Settings.SQLServerCommandTimeOut;
                        try
                        {
                            dropcommand.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                        }

                        // The same command, with its timeout, is reused for the create script;
                        // CMS_ is replaced inside the script too, so the created name matches the
                        // dropped one.
                        dropcommand.CommandText = File.ReadAllText(filename, System.Text.Encoding.UTF8).Replace("CMS_", Settings.ProcedurePrefix);
                        dropcommand.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // A failing file is reported and the loop goes on with the next file.
                        Send("error", ex.Message);
                    }
                }
                connection.Close();
                break;
              
            case 2:

                // Get Tables
                Send("task", Trans.T("publish_loadingtables"));
                
                // Sorting fixes the list order, and that order decides which objects fall under
                // the MaxObjects cutoff in the permissions stage.
                string[] TableNames = Discovery.Tables(Settings.SQLConnectionString);
                Array.Sort(TableNames);
                List<Table> T = new List<Table>();
                foreach (string TableName in TableNames)
                {
                    // Blank names are skipped rather than passed to GetTable.
                    if (TableName.Trim() != "")
                    {
                        Send("info", TableName);
                        T.Add(Discovery.GetTable(TableName));
                    }
                }
                // Remove then Add replaces any list left from an earlier run; later stages read it
                // back through the TABLES key.
                Application.Remove("TABLES");
                Application.Add("TABLES", T);
                break;
               
            case 3:
                // Get Sprocs
                Send("task", Trans.T("publish_loadingprocedures"));

                // Same pattern as the tables stage, stored under PROCS.
                string[] ProcNames = Discovery.StoredProcedures(Settings.SQLConnectionString);
                Array.Sort(ProcNames);
                List<Procedure> P = new List<Procedure>();
                foreach (string ProcName in ProcNames)
                {
                    if (ProcName.Trim() != "")
                    {
                        Send("info", ProcName);
                        P.Add(Discovery.GetProcedure(ProcName));
                    }
                }
                Application.Remove("PROCS");
                Application.Add("PROCS", P);
                break;
                
            case 4:
                // Get Views
                Send("task", Trans.T("publish_loadingviews"));
                // Same pattern again for views, stored under VIEWS.
                string[] ViewNames = Discovery.Views(Settings.SQLConnectionString);
                Array.Sort(ViewNames);
                List<View> V = new List<View>();
                foreach (string ViewName in ViewNames)
                {
                    if (ViewName.Trim() != "")
                    {
                        Send("info", ViewName);
                        V.Add(Discovery.GetView(ViewName));
                    }
                }
                Application.Remove("VIEWS");
                Application.Add("VIEWS", V);
                break;
              
            case 5:

                /* Create Definition Files */

                //DatabaseDefinition File
                Send("task", Trans.T("publish_generatingdatabasefile"));
                // Databases.config gets a single Database element holding the configured database
                // name.
                XmlDocument DefDoc = new XmlDocument();
                XmlNode DefRoot = DefDoc.CreateNode(XmlNodeType.Element, "", "Databases", "");
                XmlNode DefOne = DefDoc.CreateNode(XmlNodeType.Element, "", "Database", "");
                DefOne.InnerText = Settings.DatabaseName;
                DefRoot.AppendChild(DefOne);
                DefDoc.AppendChild(DefRoot);
                DefDoc.Save(ApplicationObject.WebDirectory + "\\XML\\Databases.config");
                Send("info",Trans.T("done"));

                /* Tables File */

                T = (List<Table>)Application["TABLES"];
                // Reassigned from Application state because locals assigned in other cases of this
                // switch are not definitely assigned here.
                P = (List<Procedure>)Application["PROCS"];
                V = (List<View>)Application["VIEWS"];

                //line seperator
                string LS = System.Environment.NewLine;

                //Generate Table XML
                Send("task", Trans.T("publish_generatetablesxml"));
                string xmlout = "";
                xmlout = xmlout + "<TableConfigurations>" + LS;
                foreach (Table t in T)
                {
                    Send("info", t.Name);
                    string message="";
                    // XMLTABLE returns the inner XML for one table and reports problems through
                    // message; a non-empty message is sent as a warning, which also sets Warnings.
                    xmlout = xmlout + "<Table>" + Access.XMLTABLE(t, out message) + "</Table>";
                    if (message != "")
                    {
                        Send("warning", message);
                    }
                }
                xmlout += "</TableConfigurations>";
                // Each config file is overwritten in full on every publish.
                File.WriteAllText(ApplicationObject.WebDirectory + "\\XML\\TableConfiguration.config", xmlout);

                //Generate Procedure XML
                Send("task", Trans.T("publish_generateproceduresxml"));
                xmlout = "";
                xmlout = xmlout + "<ProcedureConfigurations>" + LS;
                foreach (Procedure pr in P)
                {
                    Send("info", pr.Name);
                    string message = "";
                    // Procedure XML also receives the table list, unlike the table and view calls.
                    xmlout = xmlout + "<Proc>" + Access.XMLPROC(pr, T, out message) + "</Proc>";
                    if (message != "")
                    {
                        Send("warning", message);
                    }
                }
                xmlout += "</ProcedureConfigurations>";
                File.WriteAllText(ApplicationObject.WebDirectory + "\\XML\\ProcedureConfiguration.config", xmlout);

                //Generate View XML
                Send("task",Trans.T("publish_generateviewsxml"));
                xmlout = "";
                xmlout = xmlout + "<ViewConfigurations>" + LS;
                foreach (View view in V)
                {
                    Send("info", view.Name);
                    string message = "";
                    xmlout = xmlout + "<View>" + Access.XMLVIEW(view, out message) + "</View>";
                    if (message != "")
                    {
                        Send("warning", message);
                    }
                }
                xmlout += "</ViewConfigurations>";
                File.WriteAllText(ApplicationObject.WebDirectory + "\\XML\\ViewConfiguration.config", xmlout);

                // Create Custom Action File
                Send("task", Trans.T("publish_writingcustomactions"));
                string customActionsJSFile = "function LoadCustomActions() {" + LS+"var o=htCustomActions;"+LS+"var c;"+LS;
                // Proc is null when no procedures are configured; customactions.js then holds only
                // the function header and closing brace.
                if (CMSConfiguration.ProcedureConfigurations.Proc != null)
                {
                    foreach (ProcedureConfigurationsProc pro in CMSConfiguration.ProcedureConfigurations.Proc)
                    {
                        foreach (ProcedureConfigurationsProcLookupTable LookupTable in pro.LookupTables)
                        {

                            Send("info", Trans.T("publish_customaction")+" "+pro.ProcName+" ("+LookupTable.ForeignTable+")");
                            // Example: proc "dbo.GetOrders" with SourceParameter "@Id",
                            // ForeignTable "Customers" and LinkedColumn "CustId" emits c = new
                            // CustomAction("dbo.GetOrders","@Id","1","Customers","CustId"), then
                            // stores it under the stripped proc name followed by " (CustId->@Id)".
                            customActionsJSFile += "c = new CustomAction(\"" + pro.ProcName + "\",\"" + LookupTable.SourceParameter + "\",\"1\",\"" + LookupTable.ForeignTable + "\",\"" + LookupTable.LinkedColumn + "\");" + LS;
                            customActionsJSFile += "o.put(\"" + SQLCMSDA.StripSchema(pro.ProcName) + " (" + LookupTable.LinkedColumn + "->" + LookupTable.SourceParameter + ")\", c);" + LS;
                        }
                    }
                }
                Send("info", Trans.T("done"));
                customActionsJSFile += "}";
                File.WriteAllText(ApplicationObject.WebDirectory + "\\JS\\customactions.js", customActionsJSFile);

                // Skip Panel Sets
                Send("task", Trans.T("publish_generatepanelsets"));
                // The loader only declares its variables, so panelsets.js defines LoadPanelSets
                // but adds nothing to htPanelSets.
                string panelsetsJSFile = "function LoadPanelSets()   {" + LS + "var o=htPanelSets;" + LS + "var c;" + LS+"}";

                File.WriteAllText(ApplicationObject.WebDirectory + "\\JS\\panelsets.js", panelsetsJSFile);
                Send("info", Trans.T("done"));

                /* Users File */
                if (Settings.UserConfig.UserMode == 0)
                {
                    /* Create Initial User File */
                    Send("task",Trans.T("publish_writinguserfile"));
                    // Only when UserMode is 0: Users.config is rebuilt with one user built from
                    // the configured login and password, in role Admin, using the key from the
                    // first stage.
                    XmlDocument UserDoc = new XmlDocument();
                    XmlNode UserRoot = UserDoc.CreateNode(XmlNodeType.Element, "", "Users", "");

                    UserRoot.AppendChild(Access.CreateUser(UserDoc,Settings.UserConfig.UsernameLogin, Settings.EncryptionKey, Settings.UserConfig.PasswordLogin, new string[] { "Admin" }));

                    UserDoc.AppendChild(UserRoot);
                    UserDoc.Save(ApplicationObject.WebDirectory + "\\XML\\Users.config");
                    Send("info", Trans.T("done"));
                }
                break;

            case 6:

                /* Create Procs File */
                Send("task",Trans.T("publish_generateprocedures"));
                // Null Table means there are no table configurations, and this stage creates
                // nothing.
                if (CMSConfiguration.TableConfigurations.Table != null)
                {

                    foreach (TableConfigurationsTable TableConfiguration in CMSConfiguration.TableConfigurations.Table)
                    {
                        // Errors are caught per table, so one failing table does not stop the
                        // rest; if the update procedure fails, the insert procedure for that table
                        // is skipped.
                        try
                        {
                            // ProcName only labels the progress messages; the Create calls receive
                            // the configuration itself.
                            string ProcName = Settings.ProcedurePrefix + Access.TransformToVariable("", SQLCMSDA.StripSchema(TableConfiguration.TableName), false);
                            Send("info",ProcName + "Update");
                            Access.CreateUpdateProc(TableConfiguration);
                            Send("info",ProcName + "Insert");
                            Access.CreateInsertProc(TableConfiguration);
                        }
                        catch (Exception ex)
                        {
                            Send("error", ex.Message);
                        }
                    }
                }
                break;

            case 7:
                     
                /* Create Permission Files */
                Send("task", Trans.T("publish_generatepermissions"));

                /* Get Tables*/
                T = (List<Table>)Application["TABLES"];
                P = (List<Procedure>)Application["PROCS"];
                V = (List<View>)Application["VIEWS"];

                /* Delete the file if it exists */
                if (File.Exists(ApplicationObject.WebDirectory + "\\XML\\TablePermissions.config"))
                {
                    File.Delete(ApplicationObject.WebDirectory + "\\XML\\TablePermissions.config");
                }

                string[] UserRoles;
                // WriteRolesFile returns the role names that every permission block below iterates
                // over.
                Access.WriteRolesFile(out UserRoles);

                /* Table Permissions */
                XmlDocument permissionsdoc = new XmlDocument();
                XmlNode permissions = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Permissions", "");

                /* Max */
                int maxObjects = Settings.MaxObjects;

                /* 
                
                TABLE
                    
                */
                Send("info", Trans.T("tables"));
                foreach (string Role in UserRoles)
                {
                    Send("info", Trans.T("role") + ": " + Role);

                    for (int Table = 0; Table < T.Count; Table++)
                    {
                        Table t = T[Table];

                        string permission = "true";
                        // The cutoff uses the position in the sorted list. With MaxObjects 5 and 7
                        // tables, tables 0 to 4 get true for all six rights and tables 5 and 6 get
                        // false, for every role.
                        if (Table < maxObjects)
                        {
                            permission = "true";
                        }
                        else
                        {
                            permission = "false";
                        }

                        XmlNode permi = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Permission", "");

                        XmlNode role = permissionsdoc.CreateNode(XmlNodeType.Element, "", "TableRole", "");
                        // The key is the enclosed schema and name, a pipe, then the role, so each
                        // table gets one Permission element per role.
                        role.InnerText = Discovery.EnclosedString(t.Schema) + "." + Discovery.EnclosedString(t.Name) + "|" + Role;
                        
                        XmlNode view = permissionsdoc.CreateNode(XmlNodeType.Element, "", "View", "");
                        view.InnerText = permission;

                        XmlNode edit = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Edit", "");
                        edit.InnerText = permission;

                        XmlNode insert = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Insert", "");
                        insert.InnerText = permission;

                        XmlNode delete = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Delete", "");
                        delete.InnerText = permission;

                        XmlNode detail = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Detail", "");
                        detail.InnerText = permission;

                        XmlNode search = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Search", "");
                        search.InnerText = permission;

                        permi.AppendChild(role);
                        permi.AppendChild(view);
                        permi.AppendChild(edit);
                        permi.AppendChild(insert);
                        permi.AppendChild(delete);
                        permi.AppendChild(detail);
                        permi.AppendChild(search);

                        permissions.AppendChild(permi);

                    }
                }

                permissionsdoc.AppendChild(permissions);
                // Saving rewrites the file with the root holding all roles times all tables.
                permissionsdoc.Save(ApplicationObject.WebDirectory + "\\XML\\TablePermissions.config");



                /*
                 
                 PROCEDURES
                 
                 */

                Send("info", Trans.T("procedures"));
            
                // A fresh document per category keeps each file to its own Permissions root.
                permissionsdoc = new XmlDocument();
                permissions = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Permissions", "");

                foreach (string Role in UserRoles)
                {
                    Send("info", Trans.T("role") + ": " + Role);
                    for (int Proc = 0; Proc < P.Count; Proc++)
                    {
                        string permission = "true";
                        // Procedures are counted separately, so their first MaxObjects entries are
                        // allowed regardless of the table count.
                        if (Proc < maxObjects)
                        {
                            permission = "true";
                        }
                        else
                        {
                            permission = "false";
                        }

                        Procedure pr = P[Proc];

                        XmlNode permi = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Permission", "");

                        XmlNode role = permissionsdoc.CreateNode(XmlNodeType.Element, "", "ProcRole", "");
                        // Procedures carry only an Execute right.
                        role.InnerText = Discovery.EnclosedString(pr.Schema) + "." + Discovery.EnclosedString(pr.Name) + "|" + Role;

                        XmlNode execute = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Execute", "");
                        execute.InnerText = permission;
                        
                        
                        permi.AppendChild(role);
                        permi.AppendChild(execute);

                        permissions.AppendChild(permi);

                    }
                }

                permissionsdoc.AppendChild(permissions);
                permissionsdoc.Save(ApplicationObject.WebDirectory + "\\XML\\ProcPermissions.config");


                /*
                 
                 VIEWS
                 
                 */
                Send("info", Trans.T("views"));
                
                permissionsdoc = new XmlDocument();
                permissions = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Permissions", "");

                foreach (string Role in UserRoles)
                {
                    Send("info", Trans.T("role") + ": " + Role);
                    for (int View = 0; View < V.Count; View++)
                    {
                        View vw = V[View];

                        string permission = "true";
                        // Views use the same cutoff, counted on their own list, with only View,
                        // Detail and Search rights.
                        if (View < maxObjects)
                        {
                            permission = "true";
                        }
                        else
                        {
                            permission = "false";
                        }

                        XmlNode permi = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Permission", "");

                        XmlNode role = permissionsdoc.CreateNode(XmlNodeType.Element, "", "ViewRole", "");
                        role.InnerText = Discovery.EnclosedString(vw.Schema) + "." + Discovery.EnclosedString(vw.Name) + "|" + Role;

                        XmlNode view = permissionsdoc.CreateNode(XmlNodeType.Element, "", "View", "");
                        view.InnerText = permission;

                        XmlNode detail = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Detail", "");
                        detail.InnerText = permission;

                        XmlNode search = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Search", "");
                        search.InnerText = permission;

                        permi.AppendChild(role);
                        permi.AppendChild(view);
                        permi.AppendChild(detail);
                        permi.AppendChild(search);

                        permissions.AppendChild(permi);

                    }
                }

                permissionsdoc.AppendChild(permissions);
                permissionsdoc.Save(ApplicationObject.WebDirectory + "\\XML\\ViewPermissions.config");



                /*
                 
                 PAGES
                 
                 */
                Send("info", Trans.T("pages"));

                permissionsdoc = new XmlDocument();
                permissions = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Permissions", "");

                foreach (string Role in UserRoles)
                {
                    Send("info", "ROLE: " + Role);
                    
                    // An exception while building pages for one role drops that role's remaining
                    // page entries but lets later roles continue.
                    try
                    {
                        // Page permissions are always true and ignore MaxObjects; each role gets
                        // entries for the same three fixed page names.
                        string pPermission = "true";

                        //Getting Started
                        XmlNode permi = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Permission", "");

                        XmlNode role = permissionsdoc.CreateNode(XmlNodeType.Element, "", "PageRole", "");
                        role.InnerText = "Getting Started" + "|" + Role;

                        XmlNode execute = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Execute", "");
                        execute.InnerText = pPermission;

                        permi.AppendChild(role);
                        permi.AppendChild(execute);

                        permissions.AppendChild(permi);

                        //Example Page
                        permi = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Permission", "");

                        role = permissionsdoc.CreateNode(XmlNodeType.Element, "", "PageRole", "");
                        role.InnerText = "Example Page" + "|" + Role;

                        execute = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Execute", "");
                        execute.InnerText = pPermission;

                        permi.AppendChild(role);
                        permi.AppendChild(execute);

                        permissions.AppendChild(permi);

                        //Latest Updates
                        permi = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Permission", "");

                        role = permissionsdoc.CreateNode(XmlNodeType.Element, "", "PageRole", "");
                        role.InnerText = "Latest Updates" + "|" + Role;

                        execute = permissionsdoc.CreateNode(XmlNodeType.Element, "", "Execute", "");
                        execute.InnerText = pPermission;

                        permi.AppendChild(role);
                        permi.AppendChild(execute);

                        permissions.AppendChild(permi);
                    }
                    catch (Exception)
                    {
                    }
                }

                permissionsdoc.AppendChild(permissions);
                permissionsdoc.Save(ApplicationObject.WebDirectory + "\\XML\\PagePermissions.config");
                break;

           
            case 8:

                /* Unload cached objects */
                
                Application.Remove("VIEWS");
                // After removal, any later read of these keys returns null until another publish
                // runs the discovery stages.
                Application.Remove("PROCS");
                Application.Remove("TABLES");

                /* CREATE SETUP REPORT */
                Send("task",Trans.T("publish_writinginstallreport"));
                // The report holds every message sent before this line; later Send calls add to it
                // only in memory.
                File.WriteAllText(ApplicationObject.WebDirectory + "\\XML\\SetupLog.txt", _report);

                /* SETUP COMPLETE */
                Send("info",Trans.T("publish_setupcomplete")+" <a href=\"Login.aspx?task=logout\" style=\"color:Blue\">"+Trans.T("continue")+"</a>");
                // Any warning sent during the run switches both the tracking label and the confirm
                // text.
                if (!Warnings)
                {
                    Response.Write("<script type=\"text/javascript\">parent.INSTALLER.Track(\"Install Complete\");</script>");
                    // JavaScriptStringEncode escapes the translated text so it fits inside the
                    // single-quoted script literal.
                    Response.Write("<script type=\"text/javascript\">if (window.confirm('"+ HttpUtility.JavaScriptStringEncode(Trans.T("publish_installed"))+"')) parent.location.href='Login.aspx?task=logout';</script>");
                }
                else
                {
                    Response.Write("<script type=\"text/javascript\">parent.INSTALLER.Track(\"Install Complete (Warnings)\");</script>");
                    Response.Write("<script type=\"text/javascript\">if (window.confirm('" + HttpUtility.JavaScriptStringEncode(Trans.T("publish_installedwarning")) + "')) parent.location.href='Login.aspx?task=logout';</script>");
                }
                break;
            default:
                break;
          }
        }
        }
        catch (Exception ex)
        { 
            /* Some fatal error occured somewhere - show the message from exceptions */
            string exMessage = Environment.NewLine + "FATAL ERROR: " + ex.Message;
            // Only the fatal message, with backslashes doubled, is shown to the user; source,
            // stack trace and inner exception details go into exMessage for the tracker and the
            // log.
            string exMessageOut = "<hr/>" + exMessage.Replace("\\", "\\\\");
            // Errors while composing, tracking or logging are swallowed so the fatal message below
            // is still sent.
            try
            {
                exMessage += Environment.NewLine + "SOURCE:" + Environment.NewLine + ex.Source;
                exMessage += Environment.NewLine + "STACK TRACE:" + Environment.NewLine + ex.StackTrace;
                exMessage += Environment.NewLine + "HelpLink:" + Environment.NewLine + ex.HelpLink;
                if (ex.InnerException != null)
                {
                    try
                    {
                        exMessage += Environment.NewLine + "INNER EXCEPTION: " + ex.InnerException.Message;
                        exMessage += Environment.NewLine + "SOURCE:" + Environment.NewLine + ex.InnerException.Source;
                        exMessage += Environment.NewLine + "STACK TRACE:" + Environment.NewLine + ex.InnerException.StackTrace;
                        exMessage += Environment.NewLine + "HelpLink:" + Environment.NewLine + ex.InnerException.HelpLink;

                    }
                    catch (Exception)
                    {
                    }
                }

                // Newlines become <br/> before URL encoding, and apostrophes left after encoding
                // become double quotes to keep the single-quoted argument intact.
                Response.Write("<script type=\"text/javascript\">parent.INSTALLER.Track('" + HttpContext.Current.Server.UrlEncode(exMessage.Replace(System.Environment.NewLine, "<br/>")).Replace("'", "\"") + "');</script>");


                //save log
                File.WriteAllText(ApplicationObject.WebDirectory + "\\XML\\ErrorLog.txt", _report + exMessage);
            }
            catch (Exception)
            {
                
                
            }
            // Send with this class writes the failure scripts and ends the response.
            Send("fatalerror",exMessageOut);
        }
        // Reached only when no fatal error occurred, since a fatal Send ends the response first.
        Response.Flush();      
    }
    /// <summary>
    /// Appends _out to the report, sends it to the parent frame's progress display as a div of
    /// class _class, and flushes at once; "warning" raises Warnings and "fatalerror" ends the
    /// request.
    /// </summary>
    private void Send(string _class,string _out)
    {
        if (_class == "warning")
        {
            Warnings = true;
        }
        // A non-empty header gets a blank line before it and a line break after, so stages are
        // separated in the report.
        if (_class == "header" && _out!="")
        {
            _report +=System.Environment.NewLine;
        }
        _report += System.Environment.NewLine + _out;
        if (_class == "header")
        {
            _report += System.Environment.NewLine;
        }
        // Apostrophes are removed because the text sits inside a single-quoted script string; e.g.
        // "can't connect" is shown as "cant connect". Newlines become <br/>.
        Response.Write("<script type=\"text/javascript\">parent.INSTALLER.ShowProgress('<div class=\"" + _class + "\">" + _out.Replace("'","").Replace(System.Environment.NewLine, "<br/>") + "</div>');</script>");
        // Flushing per message lets the browser show progress while later stages still run.
        Response.Flush();

        /* End processing if fatal error sent */
        if (_class == "fatalerror")
        {
            Response.Write("<script type=\"text/javascript\">parent.INSTALLER.ShowProgress(\"" + Trans.T("publish_errormessage") + "\");</script>");
            Response.Write("<script type=\"text/javascript\">parent.INSTALLER.ResetProgress();</script>");
            Response.Write("<script type=\"text/javascript\">parent.INSTALLER.FailAlert();</script>");
            Response.Flush();
            // Response.End stops the page here, so nothing after a fatal Send runs, including the
            // final flush in Page_Load.
            Response.End();
        }
    }
}
