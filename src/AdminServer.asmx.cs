/*
 * Serves the admin pages' script calls for configuring the database tables, views and stored
 * procedures the CMS exposes, along with scripted methods, system settings, translations, users
 * and roles. Each web method first requires a logged-in admin session, then reads or edits the
 * shared in-memory CMSConfiguration and Settings objects, and either builds an HTML fragment for
 * the page or persists the change. Changes are made in memory first and then written out, either
 * by serializing a whole collection to an XML file under WebDirectory\XML or through Settings.Save
 * and the Utility save helpers. Table edits go through the SaveConfiguration overload for a single
 * table, which also regenerates derived SQL fields and the update and insert procedures before the
 * file is written. The configuration endpoints return plain strings or string arrays, while the
 * translation, user and role endpoints fill the inherited _Response object and name a page handler
 * for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Script.Services;
using System.Xml;
using System.Xml.Serialization;
using System.Drawing.Imaging;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// ScriptService lets ASP.NET AJAX client script call these methods, and WebMethod(true) on each
/// one turns on ASP.NET session state for the call. The markup built here calls page script
/// functions by name, such as ManageObject, SaveTableSettings and ShowMethodHelp, and gives inputs
/// ids such as txtDisplayAs_0 or chkInMenu. Handler names and ids used here and in the page script
/// have to stay in step.
/// </summary>
[ScriptService]
[WebService(Namespace = "http://tempuri.org/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class AdminServer : WSBase {

    /*Table Update Methods*/

    [WebMethod(true)]
    public string ColumnsUpdate(string TableName, string[] ColumnNames, string[] DisplayAs, bool[] IncludeDisplay, bool[] IncludeDetail, bool[] Validate, string[] DisplayMethod, string[] EditMethod, string[] SearchMethod, string[] NewOrder) {
        // A non-admin or logged-out caller gets the Trans.T string for accessdenied as the return
        // value, and no configuration is touched. ColumnNames, DisplayAs, IncludeDisplay,
        // IncludeDetail, Validate, DisplayMethod, EditMethod and SearchMethod are parallel arrays:
        // entry i of each belongs to the column named ColumnNames[i], so each array must be at
        // least as long as ColumnNames.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }

        // NewOrder needs at least one element. A first entry that is empty or only spaces means
        // the rows were not reordered, and every SortOrder is kept. Otherwise NewOrder must hold
        // one numeric entry per configured column.
        bool bNewOrder = NewOrder[0].Trim() != "";

        // First throws InvalidOperationException when no configured table has exactly this name,
        // so an unknown name ends the call with an exception instead of a returned message.
        TableConfigurationsTable _tbl = CMSConfiguration.TableConfigurations.Table.First(p => p.TableName == TableName);
      
        if (bNewOrder) {
            Int32 intIndex = 0;
            // Each NewOrder[i] is parsed as an index into the Columns array, and that column
            // receives position i, stored as a string for tables. Example: NewOrder {"2","0","1"}
            // sets Columns[2].SortOrder to "0", Columns[0] to "1" and Columns[1] to "2", and
            // TableConfigSection then lists them in that order. intIndex always equals i here.
            for (int i = 0; i < _tbl.Columns.Count(); i++) {
                _tbl.Columns[Convert.ToInt32(NewOrder[i])].SortOrder = intIndex.ToString();
                intIndex++;
            }
        }

        // The loop runs over ColumnNames, not over the configured columns, so a column left out of
        // the request keeps its settings. Each name is matched exactly with First, which throws if
        // the name is not configured on this table.
        for (int i = 0; i < ColumnNames.Length; i++) {
            TableConfigurationsTableColumn _col = _tbl.Columns.First(p => p.ColumnName == ColumnNames[i]);
            _col.DisplayAs = DisplayAs[i];
            // Booleans are stored as their ToString form, "True" or "False", which CheckBox later
            // turns back into a checked state with Convert.ToBoolean.
            _col.IncludeDisplay = IncludeDisplay[i].ToString();
            _col.IncludeDetail = IncludeDetail[i].ToString();
            _col.Validate = Validate[i].ToString();
            _col.DisplayMethod = DisplayMethod[i];
            _col.EditMethod = EditMethod[i];
            _col.SearchMethod = SearchMethod[i];

        }
        // The single-table overload is used so the derived SQL fields and the generated update and
        // insert procedures follow the new column settings before the whole table configuration
        // file is rewritten.
        SaveConfiguration(_tbl);
        return Trans.T("settingssaved");
    }

    [WebMethod(true)]
    public string ColumnsUpdateView(string ViewName, string[] ColumnNames, string[] DisplayAs, bool[] IncludeDisplay, bool[] IncludeDetail, string[] DisplayMethod, string[] SearchMethod, string[] NewOrder) {
        // Same flow as ColumnsUpdate, but for a view and without the Validate and EditMethod
        // arrays. The remaining arrays are parallel to ColumnNames by index. A denied call returns
        // the accessdenied string and changes nothing.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }

        // A blank first NewOrder entry leaves the view's column order alone. An empty NewOrder
        // array throws IndexOutOfRangeException here.
        bool bNewOrder = NewOrder[0].Trim() != "";

        ViewConfigurationsView _view = CMSConfiguration.ViewConfigurations.View.First(p => p.ViewName == ViewName);

        if (bNewOrder) {
            Int32 intIndex = 0;
            for (int i = 0; i < _view.Columns.Count(); i++) {
                // View column SortOrder is an integer, unlike the string stored for tables, so the
                // position goes in as intIndex directly. Example: NewOrder {"1","0"} gives
                // Columns[1] position 0 and Columns[0] position 1.
                _view.Columns[Convert.ToInt32(NewOrder[i])].SortOrder = intIndex;
                intIndex++;
            }
        }

        for (int i = 0; i < ColumnNames.Length; i++) {
            // Columns are matched by exact name. An unknown name makes First throw, and then
            // nothing is saved.
            ViewConfigurationsViewColumn _col = _view.Columns.First(p => p.ColumnName == ColumnNames[i]);
            _col.DisplayAs = DisplayAs[i];
            _col.IncludeDisplay = IncludeDisplay[i].ToString();
            _col.IncludeDetail = IncludeDetail[i].ToString();
            _col.DisplayMethod = DisplayMethod[i];
            _col.SearchMethod = SearchMethod[i];

        }
        // Views have no generated procedures, so the whole ViewConfigurations object is serialized
        // straight to its file.
        SaveConfiguration(CMSConfiguration.ViewConfigurations);
        return Trans.T("settingssaved");
    }

    [WebMethod(true)]
    public string ParametersUpdate(string ProcName, string[] ParamNames, string[] DisplayAs, bool[] IncludeDisplay, bool[] Validate, string[] ExecuteMethod, string[] NewOrder) {
        // Procedure parameters follow the same pattern: ParamNames drives the loop, and DisplayAs,
        // IncludeDisplay, Validate and ExecuteMethod are read at the same index. NewOrder works as
        // in ColumnsUpdate and reorders the Parameters array positions when its first entry is not
        // blank.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }

        bool bNewOrder = NewOrder[0].Trim() != "";

        // Throws InvalidOperationException if no configured procedure has this exact name.
        ProcedureConfigurationsProc _proc = CMSConfiguration.ProcedureConfigurations.Proc.First(p => p.ProcName == ProcName);

        if (bNewOrder) {
            Int32 intIndex = 0;
            for (int i = 0; i < _proc.Parameters.Count(); i++) {
                // Parameter SortOrder is an integer. NewOrder[i] picks which Parameters array
                // element gets position i, so NewOrder must have one entry per parameter.
                _proc.Parameters[Convert.ToInt32(NewOrder[i])].SortOrder = intIndex;
                intIndex++;
            }
        }
        
        for (int i = 0; i < ParamNames.Length; i++) {
            ProcedureConfigurationsProcParameter _param = _proc.Parameters.First(p => p.Name == ParamNames[i]);
            _param.DisplayAs = DisplayAs[i];
            // The show checkbox maps onto the parameter's Display field, stored as "True" or
            // "False" text.
            _param.Display = IncludeDisplay[i].ToString();
            _param.Validate = Validate[i].ToString();
            _param.ExecuteMethod = ExecuteMethod[i];
        }
        // Writes the whole procedure configuration file; no SQL is regenerated for procedures.
        SaveConfiguration(CMSConfiguration.ProcedureConfigurations);
        return Trans.T("settingssaved");
    }

    [WebMethod(true)]
    public string[] GetAvailableMethods(string MethodType, string DataType) {
        // Returns two strings: an HTML table of the methods usable for a kind of method and a data
        // type, and a title for the dialog. A denied call puts the accessdenied string in both
        // slots, so a caller reading either index still shows it.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return new string[2] { Trans.T("accessdenied"), Trans.T("accessdenied") };
        }
        string MT = MethodType;
        // The comparison ignores case, so "ExecuteMethods" in any casing lists the Edit methods,
        // and procedure parameters choose from the same pool as column edit methods. Any other
        // value must match a method's type exactly, including case.
        if (MT.ToLower() == "executemethods") {
            MT = "Edit";
        }
        // AppliesToTypes is a comma list, and wrapping both it and the data type in commas makes
        // the test match whole entries only. Example: AppliesToTypes "int,bigint" with DataType
        // "INT" gives ",int,bigint," containing ",int,", so it matches, while DataType "big" gives
        // ",big,", which is not found. Only DataType is lowercased, so stored entries must be
        // lowercase and free of spaces; SaveScript strips the spaces.
        List<MethodsMethod> _M = CMSConfiguration.Methods.Method.Where(p => p.type == MT && ("," + p.AppliesToTypes + ",").IndexOf("," + DataType.ToLower() + ",") != -1).ToList();

        // The title key is built from the original MethodType, so "ExecuteMethods" uses
        // method_executemethods even though Edit methods are listed.
        string _prompt = "<div style=\"width:500px\"><div class=\"Header\">" + Trans.T("method_" + MethodType.ToLower()) + ": " + DataType + "</div>";
        _prompt += "<table cellpadding=\"2px\" style=\"width:500px\"><tr><th>" + Trans.T("method") + "</th><th>" + Trans.T("expression") + "</th><th>" + Trans.T("notes") + "</th></tr>";
        foreach (MethodsMethod M in _M) {
            _prompt += "<tr><td valign=\"top\">" + M.name + "</td>";
            // Clicking an expression passes the anchor element to the page function SetExpression.
            _prompt += "<td valign=\"top\"><a onclick=\"SetExpression(this)\">" + M.Expression + "</a></td>";
            // Only Environment.NewLine sequences become <br/>. The name, expression and notes
            // otherwise go into the markup as stored.
            _prompt += "<td valign=\"top\">" + M.Notes.Replace(Environment.NewLine, "<br/>") + "</td>";
            _prompt += "</tr>";
        }
        _prompt += "</table><br/>";
        _prompt += "</div>";

        // The second element repeats the header text for use as the dialog caption.
        return new string[2] { _prompt, Trans.T("method_" + MethodType.ToLower()) + ": " + DataType };

    }

    /*Table Configuration*/

    [WebMethod(true)]
    public string GetObjects(string ObjectType) {
        // Builds one HTML table that lists the configured tables, stored procedures or views,
        // sorted by name. Any other ObjectType, compared after lowercasing, gives an empty table.
        // Each row calls the page function ManageObject with the kind of object and its full name.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }

        string t = "<table class=\"tblObjects\">";
        int intRow = 0;
        switch (ObjectType.ToLower()) {
            case "tables":
                // A null Table array produces a single noresults row instead of throwing.
                if (CMSConfiguration.TableConfigurations.Table != null) {
                    foreach (TableConfigurationsTable _tbl in CMSConfiguration.TableConfigurations.Table.OrderBy(p => p.TableName).ToList()) {
                        t += "<tr>";
                        // Single quotes are doubled before the name goes into the JavaScript
                        // string argument, and GetConfig turns "''" back into "'" before its
                        // lookup. The visible text is the name after SQLCMSDA.StripSchema, cut by
                        // Utility.Shorten with a limit of 30.
                        t += "<td onclick=\"ManageObject('table','" + _tbl.TableName.Replace("'", "''") + "')\">" + Utility.Shorten(SQLCMSDA.StripSchema(_tbl.TableName), 30) + "</td>";
                        t += "</tr>";
                        intRow += 1;
                    }
                } else {
                    t += "<tr><td>" + Trans.T("noresults") + "</td></tr>";
                }
                break;
            case "stored procedures":
                if (CMSConfiguration.ProcedureConfigurations.Proc != null) {
                    // Same null handling as for tables; the procedures are copied into a list and
                    // sorted before rendering.
                    List<ProcedureConfigurationsProc> _procs = CMSConfiguration.ProcedureConfigurations.Proc.OrderBy(p => p.ProcName).ToList();
                    foreach (ProcedureConfigurationsProc _proc in _procs) {
                        t += "<tr>";
                        t += "<td onclick=\"ManageObject('procedure','" + _proc.ProcName.Replace("'", "''") + "')\">" + Utility.Shorten(SQLCMSDA.StripSchema(_proc.ProcName), 30) + "</td>";
                        t += "</tr>";
                        intRow += 1;
                    }
                } else {
                    t += "<tr><td>" + Trans.T("noresults") + "</td></tr>";
                }
                break;
            case "views":
                if (CMSConfiguration.ViewConfigurations.View != null) {
                    // Views are listed the same way, with 'view' as the kind passed to
                    // ManageObject.
                    foreach (ViewConfigurationsView _view in CMSConfiguration.ViewConfigurations.View.OrderBy(p => p.ViewName).ToList()) {
                        t += "<tr>";
                        t += "<td onclick=\"ManageObject('view','" + _view.ViewName.Replace("'", "''") + "')\">" + Utility.Shorten(SQLCMSDA.StripSchema(_view.ViewName), 30) + "</td>";
                        t += "</tr>";
                        intRow += 1;
                    }
                } else {
                    t += "<tr><td>" + Trans.T("noresults") + "</td></tr>";
                }
                break;
        }
        t += "</table>";
        return t;
    }

    [WebMethod(true)]
    public string GetScripts(string ObjectType) {
        // Lists the methods of one type as rows, sorted by name, and each row calls ManageScript
        // with the type and the name. ObjectType is compared case-sensitively with each method's
        // type, and a type with no methods gives an empty table.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }

        string t = "<table class=\"tblObjects\">";
        int intRow = 0;
        IEnumerable<MethodsMethod> _methods = CMSConfiguration.Methods.Method.Where(p => p.type == ObjectType);
        foreach (MethodsMethod _scr in _methods.OrderBy(p => p.name)) {
            t += "<tr>";
            t += "<td onclick=\"ManageScript('" + ObjectType + "','" + _scr.name + "')\">" + Utility.Shorten(_scr.name, 30) + "</td>";
            t += "</tr>";
            intRow += 1;
        }
        t += "</table>";
        return t;
    }

    [WebMethod(true)]
    public string GetScriptEditor(string ObjectType, string MethodName) {
        // Renders the edit form for one method, identified by its name and type together; First
        // throws when that pair is not configured. The buttons at the end call the page's
        // SaveScriptSettings and DeleteScript functions.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }

        MethodsMethod _method = CMSConfiguration.Methods.Method.First(p => p.name == MethodName && p.type == ObjectType);
        string t = "";
        t += "<table class=\"tblInstall\">";
        // The name box can be edited, and SaveScript looks methods up by name and type, so a
        // changed name creates a new entry and leaves the old one in place, as the
        // changenamecreatesnew label says.
        t += "<tr><th style=\"width:100px\">" + Trans.T("name") + "</th><td><input type=\"text\" id=\"txtMethodName\" value=\"" + _method.name + "\"/> " + Trans.T("changenamecreatesnew") + "</td></tr>";
        t += "<tr><th>" + Trans.T("appliestotypes") + "</th><td><input type=\"text\" id=\"txtAppliesToTypes\" value=\"" + _method.AppliesToTypes + "\" style=\"width:200px\"/></td></tr>";
        t += "<tr><th>" + Trans.T("defaultfortypes") + "</th><td><input type=\"text\" id=\"txtDefaultForTypes\" value=\"" + _method.DefaultForTypes + "\" style=\"width:200px\"/></td></tr>";
        t += "<tr><th>" + Trans.T("evalexpression") + "</th><td><input type=\"text\" id=\"txtEvalExpression\" value=\"" + _method.Expression + "\" style=\"width:200px\"/></td></tr>";
        // The script is stored as a CDATA section. Its Value is HTML-encoded so the textarea shows
        // the raw script text, while the other fields go into the markup as stored.
        t += "<tr><th valign=\"top\">" + Trans.T("script") + "</th><td valign=\"top\"><textarea id=\"txtScript\">" + Server.HtmlEncode(_method.Script.Value) + "</textarea></td></tr>";
        t += "<tr><th valign=\"top\">" + Trans.T("notes") + "</th><td valign=\"top\"><textarea id=\"txtNotes\">" + _method.Notes + "</textarea></td></tr>";
        t += "<tr><td></td><td><input type=\"button\" id=\"btnSaveScriptSettings\" value=\"" + Trans.T("savesettings") + "\" onclick=\"SaveScriptSettings()\"/> <input type=\"button\" id=\"btnDeleteScript\" value=\"" + Trans.T("delete") + "\" onclick=\"DeleteScript()\"/></td></tr>";
        t += "</table>";

        return t;
    }

    [WebMethod(true)]
    public string DeleteScript(string ObjectType, string MethodName) {
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }
        // Finds the method by name and type; First throws if the pair is not configured.
        MethodsMethod _method = CMSConfiguration.Methods.Method.First(p => p.name == MethodName && p.type == ObjectType);
        // Method is an array, so removal goes through a list copy. List.Remove drops the first
        // element equal to _method, and the shorter array replaces the old one before Methods.xml
        // is rewritten.
        List<MethodsMethod> _m = CMSConfiguration.Methods.Method.ToList();
        _m.Remove(_method);
        CMSConfiguration.Methods.Method = _m.ToArray();
        SaveConfiguration(CMSConfiguration.Methods);
        return Trans.T("scriptupdated");
    }

    [WebMethod(true)]
    public string SaveScript(string ObjectType, string MethodName, string AppliesToTypes, string DefaultForTypes, string EvalExpression, string Script, string Notes) {
        // Updates the method with this name and type, or creates it when none exists, then
        // rewrites Methods.xml.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }
        bool bNew = false;
        // FirstOrDefault is used instead of First, so an unknown name or type leads to a new
        // method being created rather than an error.
        MethodsMethod _method = CMSConfiguration.Methods.Method.FirstOrDefault(p => p.name == MethodName && p.type == ObjectType);
        if (_method == null) {
            _method = new MethodsMethod();
            _method.type = ObjectType;
            _method.name = MethodName;
            bNew = true;
        }
        // All spaces are removed from both type lists, so "int, bigint" is stored as "int,bigint"
        // and the comma matching in GetAvailableMethods finds every entry.
        _method.AppliesToTypes = AppliesToTypes.Replace(" ","").Trim();
        _method.DefaultForTypes = DefaultForTypes.Replace(" ", "").Trim();
        _method.Expression = EvalExpression.Trim();
        _method.Notes = Notes;
        // The script is wrapped in an XmlCDataSection created from a throwaway XmlDocument, so it
        // is written to the XML file as a CDATA block and characters such as < or & need no
        // escaping.
        XmlDocument xml = new XmlDocument();
        _method.Script = xml.CreateCDataSection(Script.Trim());
        // Only a new method is appended. An existing one was edited in place through the reference
        // FirstOrDefault returned, so the array does not change.
        if (bNew) {
            List<MethodsMethod> _mList = CMSConfiguration.Methods.Method.ToList();
            _mList.Add(_method);
            CMSConfiguration.Methods.Method = _mList.ToArray();
        }
        SaveConfiguration(CMSConfiguration.Methods);
        return Trans.T("scriptupdated");
    }

    [WebMethod(true)]
    public string[] GetConfig(string ObjectType, string ObjectName) {
        // Returns an array whose first element names the kind of object. Tables and procedures
        // give five elements (kind, header, body, footer and an extra section), views give four
        // with no extra section, an unknown kind gives the single string "nothing", and a denied
        // call gives only the accessdenied string. The page can tell these cases apart by the
        // first element and the length.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return new string[1] { Trans.T("accessdenied") };
        }

        string _head = "<div class=\"Header\">";
        // The rescan button receives ObjectName before the quote doubling from GetObjects is
        // undone, so the name stays a valid JavaScript string literal inside the onclick
        // attribute.
        _head += "<input type=\"button\" onclick=\"RescanObject('" + ObjectType + "','" + ObjectName + "')\" value=\"" + Trans.T("rescanobject") + "\" style=\"float:right;position:relative;top:-5px;\"/>"; 
        // Reverses the doubling done by GetObjects so the lookup uses the real name. Example:
        // O'Brien is listed as O''Brien and becomes O'Brien again here.
        ObjectName = ObjectName.Replace("''", "'");
        _head += ObjectName + "</div>";
        string _body = "";
        string _footer = "";
        string _attr = "";
        switch (ObjectType.ToLower()) {
            case "table":
                // Each section of the table page is rendered by TableConfigSection into its own
                // container div, so GetConfigSection can later refresh a single section by name.
                TableConfigurationsTable _tbl = CMSConfiguration.TableConfigurations.Table.First(p => p.TableName == ObjectName);
                _body = "<div id=\"contTables\">" + TableConfigSection(_tbl, "Table") + "</div>";
                _footer = "<div id=\"contColumns\">" + TableConfigSection(_tbl, "Columns") + "</div>";
                _attr = "<div id=\"contLinkedTables\">" + TableConfigSection(_tbl, "LinkedTables") + "</div>";
                return new string[5] { "table", _head, _body, _footer, _attr };

            case "procedure":
                ProcedureConfigurationsProc _proc = CMSConfiguration.ProcedureConfigurations.Proc.First(p => p.ProcName == ObjectName);
                _body = "<div id=\"contProcs\">" + ProcConfigSection(_proc, "Procedure") + "</div>";
                _footer = "<div id=\"contParams\">" + ProcConfigSection(_proc, "Parameters") + "</div>";
                _attr = "<div id=\"contLookupTables\">" + ProcConfigSection(_proc, "LookupTables") + "</div>";
                return new string[5] { "procedure", _head, _body, _footer, _attr };

            case "view":
                ViewConfigurationsView _view = CMSConfiguration.ViewConfigurations.View.First(p => p.ViewName == ObjectName);
                _body = "<div id=\"contViews\">" + ViewConfigSection(_view, "View") + "</div>";
                // The view's column section is placed in a container with the same id as the
                // procedure parameters section.
                _footer = "<div id=\"contParams\">" + ViewConfigSection(_view, "Columns") + "</div>";
                return new string[4] { "view", _head, _body, _footer};

        }

        return new string[1]{"nothing"};
    }

    [WebMethod(true)]
    public string GetAlterText(string ObjectName) {
        // ObjectName is expected as "prefix|[schema].[name]". The part after the first pipe loses
        // its brackets and is split on dots, and the first two pieces are passed to
        // SQLCMSDA.GetDefinition. Example: "proc|[dbo].[GetOrders]" gives "dbo.GetOrders", then
        // schema "dbo" and name "GetOrders".
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }
        string[] _selectDetails = ObjectName.Split(new char[] { '|' });
        string newObjectName = _selectDetails[1].Replace("[", "").Replace("]", "");
        string[] schemaAndName = newObjectName.Split(new char[] { '.' });
        string definition = SQLCMSDA.GetDefinition(schemaAndName[0], schemaAndName[1]);
        // A Regex replace with a count of 1 turns only the first case-sensitive "CREATE" into
        // "ALTER" and leaves later occurrences in the body alone. A definition without that word
        // is returned unchanged.
        return new Regex("CREATE").Replace(definition, "ALTER", 1);
    }

    [WebMethod(true)]
    public string GetConfigSection(string ObjectType, string ObjectName, string SectionName) {
        // Re-renders one section of a table or procedure page. Views and unknown kinds get an
        // empty string. SectionName must match a helper's case-sensitive labels, such as "Columns"
        // or "LookupTables"; any other name also gives an empty string.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }

        switch (ObjectType.ToLower()) {
            case "table":
                TableConfigurationsTable _tbl = CMSConfiguration.TableConfigurations.Table.First(p => p.TableName == ObjectName);
                return TableConfigSection(_tbl, SectionName);
            case "procedure":
                ProcedureConfigurationsProc _proc = CMSConfiguration.ProcedureConfigurations.Proc.First(p => p.ProcName == ObjectName);
                return ProcConfigSection(_proc, SectionName);
        }

        return "";
    }

    [WebMethod(true)]
    public string SaveTableSettings(string TableName, string TableColor, string DisplayName, bool InMenu, string PageSize, string PrimaryKey) {
        // The checks run in order, and the first failure returns its message before anything
        // changes: the page size must parse as an integer, then the trimmed display name must not
        // be empty. The parsed number only serves as a check, because the table keeps PageSize as
        // the submitted string.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }
        Int32 intPagesize = 0;
        if (!Int32.TryParse(PageSize, out intPagesize)) {
            return Trans.T("enternumericpagesize");
        }
        DisplayName = DisplayName.Trim();
        if (DisplayName == "") { return Trans.T("enterdisplayname"); }
        TableConfigurationsTable _tbl = CMSConfiguration.TableConfigurations.Table.First(p => p.TableName == TableName);
        _tbl.Color = TableColor;
        _tbl.DisplayName = DisplayName;
        _tbl.InMenu = InMenu.ToString();
        _tbl.PageSize = PageSize;
        // The primary key is trimmed, and the single-table save below runs the table's SQL
        // generation with the new values.
        _tbl.PrimaryKey = PrimaryKey.Trim();
        SaveConfiguration(_tbl);
        return Trans.T("settingssaved");
    }

    [WebMethod(true)]
    public string SaveViewSettings(string ViewName, string TableColor, string DisplayName, bool InMenu, string PageSize) {
        // Same checks as SaveTableSettings, in the same order. The view stores the parsed integer
        // page size and has no primary key, and the whole view configuration file is rewritten.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }
        Int32 intPageSize = 0;
        if (!Int32.TryParse(PageSize, out intPageSize)) {
            return Trans.T("enternumericpagesize");
        }
        DisplayName = DisplayName.Trim();
        if (DisplayName == "") { return Trans.T("enterdisplayname"); }
        ViewConfigurationsView _view = CMSConfiguration.ViewConfigurations.View.First(p => p.ViewName == ViewName);
        _view.Color = TableColor;
        _view.DisplayName = DisplayName;
        _view.InMenu = InMenu.ToString();
        _view.PageSize = intPageSize;
        SaveConfiguration(CMSConfiguration.ViewConfigurations);
        return Trans.T("settingssaved");
    }

    [WebMethod(true)]
    public string SaveProcSettings(string ProcName, string TableColor, string DisplayName, bool InMenu) {
        // A procedure has only a colour, a display name and a menu flag. The display name is
        // trimmed and must not be empty, and the whole procedure file is rewritten.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }
        DisplayName = DisplayName.Trim();
        if (DisplayName == "") { return Trans.T("enterdisplayname"); }
        ProcedureConfigurationsProc _proc = CMSConfiguration.ProcedureConfigurations.Proc.First(p => p.ProcName == ProcName);
        _proc.Color = TableColor;
        _proc.DisplayName = DisplayName;
        _proc.InMenu = InMenu.ToString();
        SaveConfiguration(CMSConfiguration.ProcedureConfigurations);
        return Trans.T("settingssaved");
    }
    
    /// <summary>
    /// Returns the HTML for one section of the table page, chosen by the case-sensitive name
    /// "Table", "Columns" or "LinkedTables"; any other name gives an empty string. Values are
    /// placed into attributes and cells as stored.
    /// </summary>
    private string TableConfigSection(TableConfigurationsTable _tbl, string section) {
        string t = "";
        int intRow = 0;
        switch (section) {
            case "Table":
                // The hidden hdnTableName input carries the full table name for the page's save
                // calls.
                t += "<input type=\"hidden\" id=\"hdnTableName\" value=\"" + _tbl.TableName + "\"/>";
                t += "<table class=\"tblInstall\">";
                t += "<tr><th style=\"width:100px\">" + Trans.T("color") + "</th><td><input type=\"color\" value=\"" + _tbl.Color + "\" id=\"txtColor\" hex=\"true\" /></td></tr>";
                t += "<tr><th>" + Trans.T("displayas") + "</th><td><input type=\"text\" id=\"txtDisplayName\" value=\"" + _tbl.DisplayName + "\"/></td></tr>";
                t += "<tr><th>" + Trans.T("primarykey") + "</th><td><input type=\"text\" id=\"txtPrimaryKey\" value=\"" + _tbl.PrimaryKey + "\"/></td></tr>";
                // The in-menu checkbox is disabled whenever the table has a non-blank Warning, the
                // same condition that adds the error messages row below. Warning is trimmed here,
                // so it must not be null.
                t += "<tr><th>" + Trans.T("inmenu") + "</th><td>" + CheckBox("chkInMenu", _tbl.InMenu, _tbl.Warning.Trim()!="") + " (<a href=\"users.aspx\" style=\"color:blue\">" + Trans.T("checkroles") + "</a>)</td></tr>";
                t += "<tr><th>" + Trans.T("pagesize") + "</th><td><input type=\"text\" id=\"txtPageSize\" value=\"" + _tbl.PageSize + "\"/></td></tr>";
                if (_tbl.Warning.Trim() != "") {
                    t += "<tr><th valign=\"top\" style=\"color:red\">" + Trans.T("errormessages") + "</th><td><textarea readonly=\"readonly\">" + _tbl.Warning + "</textarea></td></tr>";
                }
                t += "</table>";
                t += "<input type=\"button\" id=\"btnSaveTableSettings\" value=\"" + Trans.T("savesettings") + "\" onclick=\"SaveTableSettings()\"/>";
                break;
            case "Columns":
                t += "<table class=\"tblInstall\" id=\"tblColumns\">";
                t += "<tr class=\"nodrop\" class=\"nodrag\"><th>" + Trans.T("tablename") + "</th><th>" + Trans.T("show") + "</th><th>" + Trans.T("detail") + "</th><th>" + Trans.T("validate") + "</th><th>" + Trans.T("display") + "</th><th>" + Trans.T("edit") + "</th><th>" + Trans.T("search") + "</th></tr>";
                intRow = 0;
                // Columns are listed in order of SortOrder parsed as an integer, and intRow is
                // each column's position in that sorted list. Every input id in the row ends with
                // _ and intRow, for example txtDisplayAs_0 for the first column, which ties each
                // input to its row. A SortOrder that is not numeric makes Convert.ToInt32 throw.
                foreach (TableConfigurationsTableColumn _col in _tbl.Columns.OrderBy(p => Convert.ToInt32(p.SortOrder))) {
                    t += "<tr id=\"colind_" + intRow + "\"><td><input type=\"hidden\" id=\"txtColumnName_" + intRow + "\" value=\"" + _col.ColumnName + "\"/><input type=\"hidden\" id=\"txtDataType_" + intRow + "\" value=\"" + _col.DataType + "\"/><input type=\"text\" id=\"txtDisplayAs_" + intRow + "\" value=\"" + _col.DisplayAs + "\"/></td>";
                    t += "<td>" + CheckBox("chkIncludeDisplay_" + intRow, _col.IncludeDisplay) + "</td>";
                    t += "<td>" + CheckBox("chkIncludeDetail_" + intRow, _col.IncludeDetail) + "</td>";
                    t += "<td>" + CheckBox("chkValidate_" + intRow, _col.Validate) + "</td>";
                    t += "<td><input type=\"text\" id=\"txtDisplayMethod_" + intRow + "\" value=\"" + _col.DisplayMethod + "\"/><input type=\"button\" value=\"?\" onclick=\"ShowMethodHelp('Display'," + intRow + ")\"/></td>";
                    t += "<td>";
                    // The edit method box appears only when IncludeUpdate is "true" in any casing.
                    // Otherwise the cell holds the linkednotupdatable string, and that row has no
                    // txtEditMethod_ input.
                    if (_col.IncludeUpdate.ToLower() == "true") {
                        t += "<input type=\"text\" id=\"txtEditMethod_" + intRow + "\" value=\"" + _col.EditMethod + "\"/><input type=\"button\" value=\"?\" onclick=\"ShowMethodHelp('Edit'," + intRow + ")\"/>";
                    } else {
                        t += Trans.T("linkednotupdatable");
                    }
                    t += "</td>";
                    t += "<td><input type=\"text\" id=\"txtSearchMethod_" + intRow + "\" value=\"" + _col.SearchMethod + "\"/><input type=\"button\" value=\"?\" onclick=\"ShowMethodHelp('Search'," + intRow + ")\"/></td>";
                    t += "</tr>";
                    intRow += 1;
                }
                t += "</table>";
                t += "<input type=\"button\" id=\"btnSaveColumnSettings\" value=\"" + Trans.T("savesettings") + "\" onclick=\"SaveColumnSettings()\"/> (drag the rows to re-order the columns)<br/><br/>Note: Linked tables override all methods.";
                break;
            case "LinkedTables":
                // Each linked table row passes its position in the unsorted LinkedTables array to
                // EditLinkedTable and DeleteLinkedTable. On the server, GetLinkedTableEditor and
                // DeleteLinkedTable use that index directly against the same array.
                if (_tbl.LinkedTables.Count() > 0) {
                    t += "<table class=\"tblInstall\">";
                    t += "<tr><th>" + Trans.T("column") + "</th><th>" + Trans.T("linkswith") + "</th><th>" + Trans.T("via") + "</th><th>" + Trans.T("displays") + "</th><td colspan=\"2\"></td></tr>";
                    intRow = 0;
                    foreach (TableConfigurationsTableLinkedTable _linTbl in _tbl.LinkedTables) {
                        t += "<tr><td>" + _linTbl.SourceColumn + "</td><td>" + _linTbl.ForeignTable + "</td><td>" + _linTbl.LinkedColumn + "</td><td><b>" + _linTbl.DisplayColumn + "</b></td><td><a onclick=\"EditLinkedTable('table'," + intRow + ")\"><img src=\"../Img/edit.gif\" title=\"Edit\" alt=\"Edit\"/></a></td><td><a onclick=\"DeleteLinkedTable('table'," + intRow + ")\"><img src=\"../Img/del.gif\" title=\"Delete\" alt=\"Delete\"/></a></td></tr>";
                            
                        intRow += 1;
                    }
                    t += "</table>";
                } else {
                    t += "<p>" + Trans.T("nolinkedtables") + "</p>";
                }
                // An index of -1 asks GetLinkedTableEditor for an empty form, and SaveLinkedTable
                // treats -1 as a new link.
                t += "<input type=\"button\" id=\"btnAddLinked\" value=\"" + Trans.T("addlinkedtable") + "\" onclick=\"EditLinkedTable('table',-1)\"/>";
                break;
        }
        return t;
    }

    /// <summary>
    /// Builds the "View" or "Columns" section of the view page; any other name gives an empty
    /// string. Unlike tables, a warning never disables the in-menu checkbox, and view columns have
    /// no validate or edit settings.
    /// </summary>
    private string ViewConfigSection(ViewConfigurationsView _view, string section) {
        string t = "";
        int intRow = 0;
        switch (section) {
            case "View":
                t += "<input type=\"hidden\" id=\"hdnViewName\" value=\"" + _view.ViewName + "\"/>";
                t += "<table class=\"tblInstall\">";
                t += "<tr><th style=\"width:100px\">" + Trans.T("color") + "</th><td><input type=\"color\" value=\"" + _view.Color + "\" id=\"txtColor\" hex=\"true\" /></td></tr>";
                t += "<tr><th>" + Trans.T("displayas") + "</th><td><input type=\"text\" id=\"txtDisplayName\" value=\"" + _view.DisplayName + "\"/></td></tr>";
                t += "<tr><th>" + Trans.T("inmenu") + "</th><td>" + CheckBox("chkInMenu", _view.InMenu) + " (<a href=\"users.aspx\" style=\"color:blue\">" + Trans.T("checkroles") + "</a>)</td></tr>";
                t += "<tr><th>" + Trans.T("pagesize") + "</th><td><input type=\"text\" id=\"txtPageSize\" value=\"" + _view.PageSize + "\"/></td></tr>";
                if (_view.Warning.Trim() != "")
                {
                    t += "<tr><th valign=\"top\" style=\"color:red\">" + Trans.T("errormessages") + "</th><td><textarea readonly=\"readonly\">" + _view.Warning + "</textarea></td></tr>";
                }
                t += "</table>";
                t += "<input type=\"button\" id=\"btnSaveViewSettings\" value=\"" + Trans.T("savesettings") + "\" onclick=\"SaveViewSettings()\"/>";
                break;
            case "Columns":
                t += "<table class=\"tblInstall\" id=\"tblColumns\">";
                t += "<tr class=\"nodrop\" class=\"nodrag\"><th>" + Trans.T("viewname") + "</th><th>" + Trans.T("show") + "</th><th>" + Trans.T("detail") + "</th><th>" + Trans.T("display") + "</th><th>" + Trans.T("search") + "</th></tr>";
                intRow = 0;
                // View SortOrder is already an integer, so the rows sort without conversion.
                // intRow suffixes the ids as in the table columns section.
                foreach (ViewConfigurationsViewColumn _col in _view.Columns.OrderBy(p => p.SortOrder)) {
                    t += "<tr id=\"colind_" + intRow + "\"><td><input type=\"hidden\" id=\"txtColumnName_" + intRow + "\" value=\"" + _col.ColumnName + "\"/><input type=\"hidden\" id=\"txtDataType_" + intRow + "\" value=\"" + _col.DataType + "\"/><input type=\"text\" id=\"txtDisplayAs_" + intRow + "\" value=\"" + _col.DisplayAs + "\"/></td>";
                    t += "<td>" + CheckBox("chkIncludeDisplay_" + intRow, _col.IncludeDisplay) + "</td>";
                    t += "<td>" + CheckBox("chkIncludeDetail_" + intRow, _col.IncludeDetail) + "</td>";
                    t += "<td><input type=\"text\" id=\"txtDisplayMethod_" + intRow + "\" value=\"" + _col.DisplayMethod + "\"/><input type=\"button\" value=\"?\" onclick=\"ShowMethodHelp('Display'," + intRow + ")\"/></td>";
                    t += "<td><input type=\"text\" id=\"txtSearchMethod_" + intRow + "\" value=\"" + _col.SearchMethod + "\"/><input type=\"button\" value=\"?\" onclick=\"ShowMethodHelp('Search'," + intRow + ")\"/></td>";
                    t += "</tr>";
                    intRow += 1;
                }
                t += "</table>";
                // The save button calls SaveViewColumnSettings, the view counterpart of
                // SaveColumnSettings.
                t += "<input type=\"button\" id=\"btnSaveColumnSettings\" value=\"" + Trans.T("savesettings") + "\" onclick=\"SaveViewColumnSettings()\"/> (drag the rows to re-order the columns)";
                break;
        }
        return t;
    }

    /// <summary>
    /// Builds the "Procedure", "Parameters" or "LookupTables" section of a procedure page; any
    /// other name gives an empty string. It mirrors TableConfigSection, with parameters in place of
    /// columns and lookup tables in place of linked tables.
    /// </summary>
    private string ProcConfigSection(ProcedureConfigurationsProc _proc, string section) {
        string t = "";
        int intRow = 0;
        switch (section) {
            case "Procedure":
                t += "<input type=\"hidden\" id=\"hdnProcName\" value=\"" + _proc.ProcName + "\"/>";
                t += "<table class=\"tblInstall\">";
                t += "<tr><th style=\"width:100px\">" + Trans.T("color") + "</th><td><input type=\"color\" value=\"" + _proc.Color + "\" id=\"txtColor\" hex=\"true\" /></td></tr>";
                t += "<tr><th>" + Trans.T("displayas") + "</th><td><input type=\"text\" id=\"txtDisplayName\" value=\"" + _proc.DisplayName + "\"/></td></tr>";
                // As for tables, a non-blank Warning disables the in-menu checkbox and adds a
                // read-only error messages box.
                t += "<tr><th>" + Trans.T("inmenu") + "</th><td>" + CheckBox("chkInMenu", _proc.InMenu, _proc.Warning.Trim()!="") + " (<a href=\"users.aspx\" style=\"color:blue\">" + Trans.T("checkroles") + "</a>)</td></tr>";
                if (_proc.Warning.Trim() != "") {
                    t += "<tr><th valign=\"top\" style=\"color:red\">" + Trans.T("errormessages") + "</th><td><textarea readonly=\"readonly\">" + _proc.Warning + "</textarea></td></tr>";
                }
                t += "</table>";
                t += "<input type=\"button\" id=\"btnSaveProcSettings\" value=\"" + Trans.T("savesettings") + "\" onclick=\"SaveProcSettings()\"/>";
                break;
            case "Parameters":
                t += "<table class=\"tblInstall\" id=\"tblParameters\">";
                t += "<tr class=\"nodrop\" class=\"nodrag\"><th>" + Trans.T("procname") + "</th><th>" + Trans.T("show") + "</th><th>" + Trans.T("validate") + "</th><th>" + Trans.T("execute") + "</th></tr>";
                intRow = 0;
                foreach (ProcedureConfigurationsProcParameter _param in _proc.Parameters.OrderBy(p => p.SortOrder)) {
                    t += "<tr id=\"colind_" + intRow + "\"><td><input type=\"hidden\" id=\"txtParamName_" + intRow + "\" value=\"" + _param.Name + "\"/><input type=\"hidden\" id=\"txtDataType_" + intRow + "\" value=\"" + _param.DataType + "\"/><input type=\"text\" id=\"txtDisplayAs_" + intRow + "\" value=\"" + _param.DisplayAs + "\"/></td>";
                    t += "<td>" + CheckBox("chkIncludeDisplay_" + intRow, _param.Display) + "</td>";
                    t += "<td>" + CheckBox("chkValidate_" + intRow, _param.Validate) + "</td>";
                    // The execute method box reuses the txtEditMethod_ id and asks for 'Edit'
                    // help, in line with GetAvailableMethods, which lists Edit methods for execute
                    // methods.
                    t += "<td><input type=\"text\" id=\"txtEditMethod_" + intRow + "\" value=\"" + _param.ExecuteMethod + "\"/><input type=\"button\" value=\"?\" onclick=\"ShowMethodHelp('Edit'," + intRow + ")\"/></td>";
                    t += "</tr>";
                    intRow += 1;
                }
                t += "</table>";
                t += "<input type=\"button\" id=\"btnSaveParameterSettings\" value=\"" + Trans.T("savesettings") + "\" onclick=\"SaveParameterSettings()\"/> (drag the rows to re-order the columns)<br/><br/>Note: Lookup tables override execute methods.";
                break;
            case "LookupTables":
                if (_proc.LookupTables.Count() > 0) {
                    t += "<table class=\"tblInstall\">";
                    t += "<tr><th>" + Trans.T("parameter") + "</th><th>" + Trans.T("lookuptable") + "</th><th>" + Trans.T("value") + "</th><th>" + Trans.T("displays") + "</th><td colspan=\"2\"></td></tr>";
                    intRow = 0;
                    // Each row passes the lookup table's index in the unsorted LookupTables array.
                    // Editing goes through the shared EditLinkedTable function with the
                    // 'procedure' kind, and deleting goes through DeleteLookupTable.
                    foreach (ProcedureConfigurationsProcLookupTable _lutTbl in _proc.LookupTables) {
                        t += "<tr><td>" + _lutTbl.SourceParameter + "</td><td>" + _lutTbl.ForeignTable + "</td><td>" + _lutTbl.LinkedColumn + "</td><td><b>" + _lutTbl.DisplayColumn + "</b></td><td><a onclick=\"EditLinkedTable('procedure'," + intRow + ")\"><img src=\"../Img/edit.gif\" title=\"Edit\" alt=\"Edit\"/></a></td><td><a onclick=\"DeleteLookupTable('procedure'," + intRow + ")\"><img src=\"../Img/del.gif\" title=\"Delete\" alt=\"Delete\"/></a></td></tr>";

                        intRow += 1;
                    }
                    t += "</table>";
                } else {
                    t += "<p>" + Trans.T("nolookuptables") + "</p>";
                }
                t += "<input type=\"button\" id=\"btnAddLookup\" value=\"" + Trans.T("addlookuptable") + "\" onclick=\"EditLinkedTable('procedure',-1)\"/>";
                break;
        }
        return t;
    }

    [WebMethod(true)]
    public string GetLinkedTableEditor(string ObjectType, string ObjectName, int LinkedTableIndex) {
        // Builds the form that edits one link, or adds one when LinkedTableIndex is -1. It has a
        // list of source columns or parameters, a list of target tables and views, and two lists
        // of the target's columns for the linked column and the displayed column. _lnkTbl or
        // _lnkView holds the target whose columns fill those last two lists.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }
        string t = "";
        TableConfigurationsTable _lnkTbl = null;
        ViewConfigurationsView _lnkView = null;
        switch (ObjectType) {
            case "table":
                TableConfigurationsTable _tbl = CMSConfiguration.TableConfigurations.Table.First(p => p.TableName == ObjectName);
                TableConfigurationsTableLinkedTable _lnk = null;
                // An index above -1 reads that entry straight from the array. Its ForeignTable is
                // looked up among the tables first and then, if the view array exists, among the
                // views.
                if (LinkedTableIndex > -1) {
                    _lnk = _tbl.LinkedTables[LinkedTableIndex];
                    _lnkTbl = CMSConfiguration.TableConfigurations.Table.FirstOrDefault(p => p.TableName == _lnk.ForeignTable);
                    if (_lnkTbl == null && CMSConfiguration.ViewConfigurations.View != null) {
                        _lnkView = CMSConfiguration.ViewConfigurations.View.FirstOrDefault(p => p.ViewName == _lnk.ForeignTable);
                    }
                }
                // For a new link, or a target that is no longer configured, the first configured
                // table supplies the column lists. After this step exactly one of _lnkTbl and
                // _lnkView is set, and the column loops below depend on that.
                if (_lnkTbl == null && _lnkView == null) {
                    _lnkTbl = CMSConfiguration.TableConfigurations.Table.First();
                }
                t += "<table class=\"tblInstall\">";
                t += "<tr><th>" + Trans.T("sourcetable") + "</th><td>" + _tbl.TableName + "</td></tr>";
                t += "<tr><th>" + Trans.T("sourcecolumn") + "</th><td><select id=\"ddlSourceColumn\">";
                foreach (TableConfigurationsTableColumn _col in _tbl.Columns) {
                    t += "<option value=\"" + _col.ColumnName + "\"";
                    // When an existing link is edited, the option matching the stored value is
                    // marked selected. For a new link no option is marked, and the browser shows
                    // the first one.
                    if (_lnk != null && _lnk.SourceColumn == _col.ColumnName) { t += " selected=\"selected\""; }
                    t += ">" + _col.ColumnName + "</option>";
                }
                t += "</select></td></tr>";
                // Changing the target calls the page function PopLinkedTableColumns. Tables are
                // listed first, then a separator, then views.
                t += "<tr><th>" + Trans.T("linkedtable") + "</th><td><select id=\"ddlTargetTable\" onchange=\"PopLinkedTableColumns()\">";
                if (CMSConfiguration.TableConfigurations.Table != null) {
                    foreach (TableConfigurationsTable _newTbl in CMSConfiguration.TableConfigurations.Table)
                    {
                        t += "<option value=\"" + _newTbl.TableName + "\"";
                        if (_lnk != null && _lnk.ForeignTable == _newTbl.TableName) { t += " selected=\"selected\""; }
                        t += ">" + _newTbl.TableName + "</option>";
                    }
                }
                if (CMSConfiguration.ViewConfigurations.View != null) {
                    // The separator has an empty value and is disabled, so it cannot be chosen as
                    // a target.
                    t += "<option disabled value=\"\">---" + Trans.T("views") + "---</option>";
                    foreach (ViewConfigurationsView _newView in CMSConfiguration.ViewConfigurations.View)
                    {
                        t += "<option value=\"" + _newView.ViewName + "\"";
                        if (_lnk != null && _lnk.ForeignTable == _newView.ViewName) { t += " selected=\"selected\""; }
                        t += ">" + _newView.ViewName + "</option>";
                    }
                }
                t += "</select></td></tr>";
                t += "<tr><th>" + Trans.T("linkedcolumn") + "</th><td><select id=\"ddlTargetColumn\">";
                // The target's columns fill the linked column list, taken from the table
                // configuration, or from the view configuration when the target is a view.
                if (_lnkTbl != null) {
                    foreach (TableConfigurationsTableColumn _col in _lnkTbl.Columns) {
                        t += "<option value=\"" + _col.ColumnName + "\"";
                        if (_lnk != null && _lnk.LinkedColumn == _col.ColumnName) { t += " selected=\"selected\""; }
                        t += ">" + _col.ColumnName + "</option>";
                    }
                } else {
                    foreach (ViewConfigurationsViewColumn _col in _lnkView.Columns) {
                        t += "<option value=\"" + _col.ColumnName + "\"";
                        if (_lnk != null && _lnk.LinkedColumn == _col.ColumnName) { t += " selected=\"selected\""; }
                        t += ">" + _col.ColumnName + "</option>";
                    }
                }
                t += "</select></td></tr>";
                t += "<tr><th>" + Trans.T("displaycolumn") + "</th><td><select id=\"ddlDisplayColumn\">";
                // The display column list is filled from the same target columns, with the stored
                // DisplayColumn marked selected.
                if (_lnkTbl != null) {
                    foreach (TableConfigurationsTableColumn _col in _lnkTbl.Columns) {
                        t += "<option value=\"" + _col.ColumnName + "\"";
                        if (_lnk != null && _lnk.DisplayColumn == _col.ColumnName) { t += " selected=\"selected\""; }
                        t += ">" + _col.ColumnName + "</option>";
                    }
                } else {
                    foreach (ViewConfigurationsViewColumn _col in _lnkView.Columns) {
                        t += "<option value=\"" + _col.ColumnName + "\"";
                        if (_lnk != null && _lnk.DisplayColumn == _col.ColumnName) { t += " selected=\"selected\""; }
                        t += ">" + _col.ColumnName + "</option>";
                    }
                }
                t += "</select></td></tr>";
                t += "</table>";
                // The save button sends the same index back, so SaveLinkedTable updates that entry
                // or, for -1, adds a new one.
                t += "<input type=\"button\" value=\"" + Trans.T("save") + "\" onclick=\"SaveLinkedTable(" + LinkedTableIndex + ")\" id=\"btnSaveLinkedTable\"/>";
                break;
            case "procedure":
                // The procedure case has the same structure, but uses the procedure's LookupTables
                // array, lists its parameters as the source, and calls SaveLookupTable on save.
                ProcedureConfigurationsProc _proc = CMSConfiguration.ProcedureConfigurations.Proc.First(p => p.ProcName == ObjectName);
                ProcedureConfigurationsProcLookupTable _lut = null;
                if (LinkedTableIndex > -1) {
                    _lut = _proc.LookupTables[LinkedTableIndex];
                    _lnkTbl = CMSConfiguration.TableConfigurations.Table.FirstOrDefault(p => p.TableName == _lut.ForeignTable);
                    if (_lnkTbl == null && CMSConfiguration.ViewConfigurations.View != null) {
                        _lnkView = CMSConfiguration.ViewConfigurations.View.FirstOrDefault(p => p.ViewName == _lut.ForeignTable);
                    }
                }
                // Same default as in the table case: without an existing target, the first
                // configured table supplies the column lists.
                if (_lnkTbl == null && _lnkView == null) {
                    _lnkTbl = CMSConfiguration.TableConfigurations.Table.First();
                }
                t += "<table class=\"tblInstall\">";
                t += "<tr><th>" + Trans.T("procedure") + "</th><td>" + _proc.ProcName + "</td></tr>";
                t += "<tr><th>" + Trans.T("parameter") + "</th><td><select id=\"ddlSourceParam\">";
                foreach (ProcedureConfigurationsProcParameter _param in _proc.Parameters) {
                    t += "<option value=\"" + _param.Name + "\"";
                    if (_lut != null && _lut.SourceParameter == _param.Name) { t += " selected=\"selected\""; }
                    t += ">" + _param.Name + "</option>";
                }
                t += "</select></td></tr>";
                t += "<tr><th>" + Trans.T("lookuptable") + "</th><td><select id=\"ddlTargetTable\" onchange=\"PopLinkedTableColumns()\">";
                if (CMSConfiguration.TableConfigurations.Table != null) {
                    foreach (TableConfigurationsTable _newTbl in CMSConfiguration.TableConfigurations.Table)
                    {
                        t += "<option value=\"" + _newTbl.TableName + "\"";
                        if (_lut != null && _lut.ForeignTable == _newTbl.TableName) { t += " selected=\"selected\""; }
                        t += ">" + _newTbl.TableName + "</option>";
                    }
                }
                if (CMSConfiguration.ViewConfigurations.View != null)
                {
                    t += "<option disabled value=\"\">---" + Trans.T("views") + "---</option>";
                    foreach (ViewConfigurationsView _newView in CMSConfiguration.ViewConfigurations.View)
                    {
                        t += "<option value=\"" + _newView.ViewName + "\"";
                        if (_lut != null && _lut.ForeignTable == _newView.ViewName) { t += " selected=\"selected\""; }
                        t += ">" + _newView.ViewName + "</option>";
                    }
                }
                t += "</select></td></tr>";
                t += "<tr><th>" + Trans.T("linkedcolumn") + "</th><td><select id=\"ddlTargetColumn\">";
                if (_lnkTbl != null) {
                    foreach (TableConfigurationsTableColumn _col in _lnkTbl.Columns) {
                        t += "<option value=\"" + _col.ColumnName + "\"";
                        if (_lut != null && _lut.LinkedColumn == _col.ColumnName) { t += " selected=\"selected\""; }
                        t += ">" + _col.ColumnName + "</option>";
                    }
                } else {
                    foreach (ViewConfigurationsViewColumn _col in _lnkView.Columns) {
                        t += "<option value=\"" + _col.ColumnName + "\"";
                        if (_lut != null && _lut.LinkedColumn == _col.ColumnName) { t += " selected=\"selected\""; }
                        t += ">" + _col.ColumnName + "</option>";
                    }
                }
                t += "</select></td></tr>";
                t += "<tr><th>" + Trans.T("displaycolumn") + "</th><td><select id=\"ddlDisplayColumn\">";
                if (_lnkTbl != null) {
                    foreach (TableConfigurationsTableColumn _col in _lnkTbl.Columns) {
                        t += "<option value=\"" + _col.ColumnName + "\"";
                        if (_lut != null && _lut.DisplayColumn == _col.ColumnName) { t += " selected=\"selected\""; }
                        t += ">" + _col.ColumnName + "</option>";
                    }
                } else {
                    foreach (ViewConfigurationsViewColumn _col in _lnkView.Columns) {
                        t += "<option value=\"" + _col.ColumnName + "\"";
                        if (_lut != null && _lut.DisplayColumn == _col.ColumnName) { t += " selected=\"selected\""; }
                        t += ">" + _col.ColumnName + "</option>";
                    }
                }
                t += "</select></td></tr>";
                t += "</table>";
                t += "<input type=\"button\" value=\"" + Trans.T("save") + "\" onclick=\"SaveLookupTable(" + LinkedTableIndex + ")\" id=\"btnSaveLookupTable\"/>";
                break;
        }
        return t;
    }

    [WebMethod(true)]
    public string[] GetColumns(string ObjectName) {
        // Returns the column names of the configured table or view with this name, checking tables
        // first. The names are joined with '|', the trailing pipe is trimmed, and the string is
        // split again. Example: columns Id and Name give "Id|Name|", then "Id|Name", then
        // {"Id","Name"}; a table with no columns gives one empty string.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return new string[1] { Trans.T("accessdenied") };
        }
        string t = "";
        TableConfigurationsTable _tbl = CMSConfiguration.TableConfigurations.Table.FirstOrDefault(p => p.TableName == ObjectName);
        ViewConfigurationsView _view = null;
        // The view lookup runs only when no table has the name.
        if (_tbl == null && CMSConfiguration.ViewConfigurations != null) {
            _view = CMSConfiguration.ViewConfigurations.View.FirstOrDefault(p => p.ViewName == ObjectName);
        }

        if (_tbl != null) {
            foreach (TableConfigurationsTableColumn _col in _tbl.Columns) {
                t += _col.ColumnName + "|";
            }
        } else {
            foreach (ViewConfigurationsViewColumn _col in _view.Columns) {
                t += _col.ColumnName + "|";
            }
        }

        t = t.Trim(new char[] { '|' });
        return t.Split(new char[] { '|' });
    }

    /// <summary>
    /// Shorthand for a checkbox that is not disabled.
    /// </summary>
    private string CheckBox(string ID, string IsChecked) {
        return CheckBox(ID, IsChecked, false);
    }

    /// <summary>
    /// Builds a checkbox input whose checked state comes from the stored text through
    /// Convert.ToBoolean. "True" or "true" checks it, "False" leaves it unchecked, null counts as
    /// false, and any other text throws FormatException. IsDisabled adds the disabled attribute,
    /// which the callers set for objects that have a warning.
    /// </summary>
    private string CheckBox(string ID, string IsChecked, bool IsDisabled) {
        string t = "<input type=\"checkbox\" id=\"" + ID + "\"";
        if (Convert.ToBoolean(IsChecked)) { t += " checked=\"checked\""; }
        if (IsDisabled) { t += " disabled=\"disabled\""; }
        t += "/>";
        return t;
    }

    [WebMethod(true)]
    public string RescanObject(string ObjectType, string ObjectName) {
        // Reloads the configuration of one object by passing a lowercase kind and the name to
        // SQLCMS.LoadObject, and returns whatever string that call returns. An unknown kind
        // returns an empty string. Unlike Rescan, this adds no permission entries.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }
        string t = "";
        SQLCMS WS = new SQLCMS();
        // The shared Discovery.ForeignKeys value is set to null before loading, as Rescan also
        // does at its start.
        Discovery.ForeignKeys = null;
        switch (ObjectType.ToLower()) {
            case "table":
                t = WS.LoadObject("table", ObjectName);
                break;
            case "procedure":
                t = WS.LoadObject("procedure", ObjectName);
                break;
            case "view":
                t = WS.LoadObject("view", ObjectName);
                break;
        }
        return t;
    }

    [WebMethod(true)]
    public string[] Rescan() {
        // Brings the configuration in line with the database in three passes: tables, stored
        // procedures, then views. Each pass asks Discovery for the current names, loads any name
        // not yet configured, removes configured objects whose name is no longer listed, and then
        // rewrites the configuration file for that kind. Failures and changes are collected in one
        // HTML log string, and that log decides the result.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return new string[] { Trans.T("accessdenied") };
        }

        string error = "";
        string[] tableList = null;

        SQLCMS WS = new SQLCMS();
        Discovery.ForeignKeys = null;

        // Sorted so that objects are added, and reported in the log, in name order.
        tableList = Discovery.Tables(Settings.SQLConnectionString);
        Array.Sort(tableList);

        foreach (string tableName in tableList) {
            // Blank names are skipped when adding, while the removal pass compares configured
            // names with the full list.
            if (tableName.Trim() != "") {
                bool tblExists = false;
                if (CMSConfiguration.TableConfigurations.Table != null) {
                    // A linear search over a copy of the configured tables, repeated for each
                    // discovered name.
                    foreach (TableConfigurationsTable _tbl in CMSConfiguration.TableConfigurations.Table.ToList()) {
                        if (_tbl.TableName == tableName) {
                            tblExists = true;
                            break;
                        }
                    }
                }
                if (!tblExists) {
                    // LoadObject counts as successful only when it returns "OK". Any other text is
                    // logged with the table name, and no permissions are added.
                    string result = WS.LoadObject("table", tableName);
                    if (result != "OK") {
                        error += tableName + ": " + result + "<br/>";
                    } else {
                        // Every existing role gets an entry for the new table with all six rights
                        // false. The reminder at the end of the log asks for permissions to be
                        // assigned.
                        foreach (string _role in CMSConfiguration.Roles.Keys) {
                            CMSConfiguration.TablePermissions.Add(new CMSConfiguration.TablePermission(_role, tableName, false, false, false, false, false, false));
                        }
                        // The [OBJECT] placeholder in the objectadded string is replaced with the
                        // name, and successes are logged alongside errors.
                        error += Trans.T("objectadded").Replace("[OBJECT]",tableName) + "<br/>";
                    }
                }
            }
        }

        //Remove any non-existent tables in tables config and the table permissions table
        if (CMSConfiguration.TableConfigurations.Table != null) {
            // The loop walks a ToList copy of the configured tables, so it does not read the array
            // itself while objects are being removed.
            foreach (TableConfigurationsTable _tbl in CMSConfiguration.TableConfigurations.Table.ToList()) {
                bool tblExists = false;
                foreach (string tableName in tableList) {
                    if (tableName == _tbl.TableName) {
                        tblExists = true;
                        break;
                    }
                }
                if (!tblExists) {
                    // When RemoveObject returns "OK", the table's permission entries for all roles
                    // are dropped as well. Otherwise the error is logged and the permissions stay.
                    string result = WS.RemoveObject("table", _tbl.TableName);
                    if (result != "OK") {
                        error += _tbl.TableName + ": " + result + "<br/>";
                    } else {
                        CMSConfiguration.TablePermissions.RemoveAll(p => p.TableName == _tbl.TableName);
                        error += Trans.T("objectremoved").Replace("[OBJECT]", _tbl.TableName) + "<br/>";
                    }
                }
            }
        }
        // The table file is written even when this pass changed nothing.
        SaveConfiguration(CMSConfiguration.TableConfigurations);

        // tableList is reused for the procedure names, and the removal pass below compares
        // configured procedures with this new list.
        tableList = Discovery.StoredProcedures(Settings.SQLConnectionString);
        Array.Sort(tableList);
        foreach (string tableName in tableList) {
            if (tableName.Trim() != "") {
                bool tblExists = false;
                if (CMSConfiguration.ProcedureConfigurations.Proc != null) {
                    foreach (ProcedureConfigurationsProc _proc in CMSConfiguration.ProcedureConfigurations.Proc.ToList()) {
                        if (_proc.ProcName == tableName) {
                            tblExists = true;
                            break;
                        }
                    }
                }
                if (!tblExists) {
                    string result = WS.LoadObject("procedure", tableName);
                    if (result != "OK") {
                        error += tableName + ": " + result + "<br/>";
                    } else {
                        foreach (string _role in CMSConfiguration.Roles.Keys) {
                            // Each new procedure gets one entry per role, built with false.
                            CMSConfiguration.ProcPermissions.Add(new CMSConfiguration.ProcPermission(_role, tableName, false));
                        }
                        error += Trans.T("objectadded").Replace("[OBJECT]", tableName) + "<br/>";
                    }
                }
            }
        }

        //Remove any non-existent procedures in procedures config and the procedure permissions table
        if (CMSConfiguration.ProcedureConfigurations.Proc != null) {
            foreach (ProcedureConfigurationsProc _proc in CMSConfiguration.ProcedureConfigurations.Proc.ToList()) {
                bool tblExists = false;
                foreach (string tableName in tableList) {
                    if (tableName == _proc.ProcName) {
                        tblExists = true;
                        break;
                    }
                }
                if (!tblExists) {
                    string result = WS.RemoveObject("procedure", _proc.ProcName);
                    if (result != "OK") {
                        error += _proc.ProcName + ": " + result + "<br/>";
                    } else {
                        CMSConfiguration.ProcPermissions.RemoveAll(p => p.ProcName == _proc.ProcName);
                        error += Trans.T("objectremoved").Replace("[OBJECT]", _proc.ProcName) + "<br/>";
                    }
                }
            }
        }
        SaveConfiguration(CMSConfiguration.ProcedureConfigurations);

        // Views follow the same pattern, with three false rights per role.
        tableList = Discovery.Views(Settings.SQLConnectionString);
        Array.Sort(tableList);
        foreach (string tableName in tableList) {
            if (tableName.Trim() != "") {
                bool tblExists = false;
                if (CMSConfiguration.ViewConfigurations.View != null) {
                    foreach (ViewConfigurationsView _view in CMSConfiguration.ViewConfigurations.View.ToList()) {
                        if (_view.ViewName == tableName) {
                            tblExists = true;
                            break;
                        }
                    }
                }
                if (!tblExists) {
                    string result = WS.LoadObject("view", tableName);
                    if (result != "OK") {
                        error += tableName + ": " + result + "<br/>";
                    } else {
                        foreach (string _role in CMSConfiguration.Roles.Keys) {
                            CMSConfiguration.ViewPermissions.Add(new CMSConfiguration.ViewPermission(_role, tableName, false, false, false));
                        }
                        error += Trans.T("objectadded").Replace("[OBJECT]", tableName) + "<br/>";
                    }
                }
            }
        }

        //Remove any non-existent views in views config and the view permissions table
        if (CMSConfiguration.ViewConfigurations.View != null) {
            foreach (ViewConfigurationsView _view in CMSConfiguration.ViewConfigurations.View.ToList()) {
                bool tblExists = false;
                foreach (string tableName in tableList) {
                    if (tableName == _view.ViewName) {
                        tblExists = true;
                        break;
                    }
                }
                if (!tblExists) {
                    string result = WS.RemoveObject("view", _view.ViewName);
                    if (result != "OK") {
                        error += _view.ViewName + ": " + result + "<br/>";
                    } else {
                        CMSConfiguration.ViewPermissions.RemoveAll(p => p.ViewName == _view.ViewName);
                        error += Trans.T("objectremoved").Replace("[OBJECT]", _view.ViewName) + "<br/>";
                    }
                }
            }
        }
        SaveConfiguration(CMSConfiguration.ViewConfigurations);

        // An empty log means nothing was added, removed or failed. The three configuration files
        // have already been written, but permissions are saved only when the log has content.
        if (error == "") {
            return new string[1] { Trans.T("nothingchanged") };
        }
        Utility.SavePermissions();
        error += "<p><b>" + Trans.T("important") + ":</b><br/>" + Trans.T("assignpermissionsreminder") + "</p>";
        // A change returns {"OK", log}, with two elements, while no change returns a single
        // element, so the page can tell them apart by length.
        return new string[2] { "OK", error  };
    }

    [WebMethod(true)]
    public string SaveLinkedTable(int LinkedTableIndex, string SourceTable, string SourceColumn, string TargetTable, string TargetColumn, string DisplayColumn) {
        // Checks and stores a link from a source column to a column of a target table or view.
        // LinkedTableIndex -1 adds a link, and any other value updates that array entry. The
        // result is "OK" or a message string, and a name that is not configured makes the call
        // throw.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }
        TableConfigurationsTable _tblConfig = CMSConfiguration.TableConfigurations.Table.First(p => p.TableName == SourceTable);

        TableConfigurationsTableColumn _col = _tblConfig.Columns.First(p => p.ColumnName == SourceColumn);

        // A source column without an alias gets the first capital letter that no column of the
        // table uses as its alias. Example: if columns already carry A and B, the counter stops at
        // 2 and C is assigned. DeleteLinkedTable clears the alias again.
        if (_col.Alias == "") {
            int intAliasCounter = 0;
            while (_tblConfig.Columns.Any(p => p.Alias == "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(intAliasCounter, 1))) {
                intAliasCounter += 1;
            }
            _col.Alias =  "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(intAliasCounter,1);
        }

        //Makes sure the column types are going to work on a join
        TableConfigurationsTable _targetTableConfig = CMSConfiguration.TableConfigurations.Table.FirstOrDefault(p => p.TableName == TargetTable);
        // The target is looked up as a table first and, if it is not found, as a view. Source and
        // target data types must be equal ignoring case: "int" and "INT" pass, while "int" and
        // "bigint" return the datatypemismatch string before the link is stored.
        if (_targetTableConfig != null) {
            TableConfigurationsTableColumn _linColTbl = _targetTableConfig.Columns.First(p => p.ColumnName == TargetColumn);
            if (_col.DataType.ToLower() != _linColTbl.DataType.ToLower()) {
                return Trans.T("datatypemismatch");
            }
        } else {
            ViewConfigurationsView _targetViewConfig = CMSConfiguration.ViewConfigurations.View.FirstOrDefault(p => p.ViewName == TargetTable);
            ViewConfigurationsViewColumn _linColView = _targetViewConfig.Columns.First(p => p.ColumnName == TargetColumn);
            if (_col.DataType.ToLower() != _linColView.DataType.ToLower()) {
                return Trans.T("datatypemismatch");
            }
        }

        // An existing link is edited in place through the array reference, without the duplicate
        // check that applies to new links.
        if (LinkedTableIndex != -1) {
            //Update existing
            TableConfigurationsTableLinkedTable _linTbl = _tblConfig.LinkedTables[LinkedTableIndex];
            _linTbl.DisplayColumn = DisplayColumn;
            _linTbl.ForeignTable = TargetTable;
            _linTbl.LinkedColumn = TargetColumn;
            _linTbl.SourceColumn = SourceColumn;
        } else {
            //Add new
            if (_tblConfig.LinkedTables.Where(p => p.SourceColumn == SourceColumn).Count() > 0) {
                return Trans.T("onelinkedcolumn");
            }
            TableConfigurationsTableLinkedTable _linTbl = new TableConfigurationsTableLinkedTable();
            _linTbl.DisplayColumn = DisplayColumn;
            _linTbl.ForeignTable = TargetTable;
            _linTbl.LinkedColumn = TargetColumn;
            _linTbl.SourceColumn = SourceColumn;
            // The backing field linkedTablesField is passed by ref so AddToArray can put the
            // enlarged array in its place.
            AddToArray(ref _tblConfig.linkedTablesField, _linTbl);
        }

        // The single-table save regenerates the SQL fields and procedures with the new link.
        SaveConfiguration(_tblConfig);

        return "OK";
    }

    [WebMethod(true)]
    public string SaveLookupTable(int LinkedLookupTableIndex, string ProcName, string SourceParam, string TargetTable, string TargetColumn, string DisplayColumn) {
        // The procedure counterpart of SaveLinkedTable, for lookup tables tied to a parameter. It
        // makes the same type check against the target table or view and follows the same -1 rule
        // and the one-lookup-per-parameter limit. No alias is set and no SQL is regenerated; the
        // whole procedure configuration file is simply rewritten.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }
        ProcedureConfigurationsProc _procConfig = CMSConfiguration.ProcedureConfigurations.Proc.First(p => p.ProcName == ProcName);

        ProcedureConfigurationsProcParameter _param = _procConfig.Parameters.First(p => p.Name == SourceParam);

        //Makes sure the column types are going to work on a join
        TableConfigurationsTable _targetTableConfig = CMSConfiguration.TableConfigurations.Table.FirstOrDefault(p => p.TableName == TargetTable);
        if (_targetTableConfig != null) {
            TableConfigurationsTableColumn _linColTbl = _targetTableConfig.Columns.First(p => p.ColumnName == TargetColumn);
            if (_param.DataType.ToLower() != _linColTbl.DataType.ToLower()) {
                return Trans.T("datatypemismatch");
            }
        } else {
            ViewConfigurationsView _targetViewConfig = CMSConfiguration.ViewConfigurations.View.FirstOrDefault(p => p.ViewName == TargetTable);
            ViewConfigurationsViewColumn _linColView = _targetViewConfig.Columns.First(p => p.ColumnName == TargetColumn);
            if (_param.DataType.ToLower() != _linColView.DataType.ToLower()) {
                return Trans.T("datatypemismatch");
            }
        }

        if (LinkedLookupTableIndex != -1) {
            //Update existing
            ProcedureConfigurationsProcLookupTable _linTbl = _procConfig.LookupTables[LinkedLookupTableIndex];
            _linTbl.DisplayColumn = DisplayColumn;
            _linTbl.ForeignTable = TargetTable;
            _linTbl.LinkedColumn = TargetColumn;
            _linTbl.SourceParameter = SourceParam;
        } else {
            //Add new
            if (_procConfig.LookupTables.Where(p => p.SourceParameter == SourceParam).Count() > 0) {
                return Trans.T("onelinkedcolumn");
            }
            ProcedureConfigurationsProcLookupTable _linTbl = new ProcedureConfigurationsProcLookupTable();
            _linTbl.DisplayColumn = DisplayColumn;
            _linTbl.ForeignTable = TargetTable;
            _linTbl.LinkedColumn = TargetColumn;
            _linTbl.SourceParameter = SourceParam;
            AddToArray(ref _procConfig.lookupTablesField, _linTbl);
        }

        SaveConfiguration(CMSConfiguration.ProcedureConfigurations);

        return "OK";
    }

    /// <summary>
    /// Recomputes the table's derived SQL fields from its current settings, creates the update and
    /// insert procedures, then writes the complete table configuration file. The fields are stored
    /// on _tbl before the procedure calls, which receive the same object. WS is disposed in the
    /// finally block, and if a procedure call throws, the exception leaves the method before the
    /// file is written.
    /// </summary>
    public void SaveConfiguration(TableConfigurationsTable _tbl) {
        SQLCMS WS = new SQLCMS();

        _tbl.UpdateColumns = WS.GetUpdateColumns(_tbl);
        _tbl.InsertColumns = WS.GetInsertColumns(_tbl);
        _tbl.InsertColumnValues = WS.GetInsertColumnValues(_tbl);
        _tbl.DBTypes = WS.GetDBTypes(_tbl);
        _tbl.QueryTables = WS.GenerateTables(_tbl);
        _tbl.QueryFields = WS.GenerateFields(_tbl);

        try {
            WS.CreateUpdateProc(_tbl);
            WS.CreateInsertProc(_tbl);
        } finally {
            WS.Dispose();
        }

        SaveConfiguration(CMSConfiguration.TableConfigurations);
    }

    public void SaveConfiguration(TableConfigurations TC) {
        // Serializes the entire TableConfigurations object to XML\TableConfiguration.config under
        // the web directory. FileMode.Create replaces any existing file, so each save writes the
        // whole collection, not a single table.
        XmlSerializer x = new XmlSerializer(typeof(TableConfigurations));
        FileStream f = new System.IO.FileStream(ApplicationObject.WebDirectory + "\\XML\\TableConfiguration.config", FileMode.Create);
        TextWriter w = new StreamWriter(f);
        f.Position = 0;
        x.Serialize(w, TC);
        f.Close();
        f.Dispose();
    }

    public void SaveConfiguration(Methods M) {
        // Same pattern for the method list, written to XML\Methods.xml.
        XmlSerializer x = new XmlSerializer(typeof(Methods));
        FileStream f = new System.IO.FileStream(ApplicationObject.WebDirectory + "\\XML\\Methods.xml", FileMode.Create);
        TextWriter w = new StreamWriter(f);
        f.Position = 0;
        x.Serialize(w, M);
        f.Close();
        f.Dispose();
    }

    /// <summary>
    /// Writes every translation set in CMSConfiguration.Translations to XML\Translations.xml, then
    /// removes the "Translations" entry from CMSConfiguration.GlobalCache.
    /// </summary>
    public void SaveTranslations() {
        XmlSerializer x = new XmlSerializer(typeof(Translations));
        FileStream f = new System.IO.FileStream(ApplicationObject.WebDirectory + "\\XML\\Translations.xml", FileMode.Create);
        TextWriter w = new StreamWriter(f);
        f.Position = 0;
        x.Serialize(w, CMSConfiguration.Translations);
        f.Close();
        f.Dispose();
        CMSConfiguration.GlobalCache.Remove("Translations");
    }

    public void SaveConfiguration(ProcedureConfigurations PC) {
        // Writes the whole procedure configuration to XML\ProcedureConfiguration.config.
        XmlSerializer x = new XmlSerializer(typeof(ProcedureConfigurations));
        FileStream f = new System.IO.FileStream(ApplicationObject.WebDirectory + "\\XML\\ProcedureConfiguration.config", FileMode.Create);
        TextWriter w = new StreamWriter(f);
        f.Position = 0;
        x.Serialize(w, PC);
        f.Close();
        f.Dispose();
    }

    public void SaveConfiguration(ViewConfigurations VC) {
        // Writes the whole view configuration to XML\ViewConfiguration.config.
        XmlSerializer x = new XmlSerializer(typeof(ViewConfigurations));
        FileStream f = new System.IO.FileStream(ApplicationObject.WebDirectory + "\\XML\\ViewConfiguration.config", FileMode.Create);
        TextWriter w = new StreamWriter(f);
        f.Position = 0;
        x.Serialize(w, VC);
        f.Close();
        f.Dispose();
    }

    /// <summary>
    /// Appends by growing the array by one element. Array.Resize allocates a new array and copies
    /// the elements into it, and the ref parameter lets the caller's field point at the new array.
    /// Example: an array of length 2 becomes length 3, and value goes to index 2.
    /// </summary>
    private void AddToArray(ref TableConfigurationsTableLinkedTable[] array, TableConfigurationsTableLinkedTable value) {
        int intNewPos = array.Length;
        Array.Resize(ref array, intNewPos + 1);
        array[intNewPos] = value;
    }

    /// <summary>
    /// Removes an element found by reference equality. From the first match onward, each slot takes
    /// the next element, and then the array shrinks by one. Example: removing b from [a, b, c]
    /// overwrites b with c at index 1, leaves index 2 because it is the last slot, and the resize
    /// keeps [a, c].
    /// </summary>
    private void DeleteFromArray(ref TableConfigurationsTableLinkedTable[] array, TableConfigurationsTableLinkedTable value) {
        bool deleteCheck = false;
        for (int i = 0; i < array.Length; i++) {
            if (array[i] == value) {
                deleteCheck = true;
            }
            if (deleteCheck && (i < array.Length - 1)) {
                array[i] = array[i + 1];
            }
        }
        Array.Resize(ref array, array.Length - 1);
    }

    /// <summary>
    /// Same append logic for procedure lookup tables.
    /// </summary>
    private void AddToArray(ref ProcedureConfigurationsProcLookupTable[] array, ProcedureConfigurationsProcLookupTable value) {
        int intNewPos = array.Length;
        Array.Resize(ref array, intNewPos + 1);
        array[intNewPos] = value;
    }

    /// <summary>
    /// Same shifting removal for lookup tables, also by reference.
    /// </summary>
    private void DeleteFromArray(ref ProcedureConfigurationsProcLookupTable[] array, ProcedureConfigurationsProcLookupTable value) {
        bool deleteCheck = false;
        for (int i = 0; i < array.Length; i++) {
            if (array[i] == value) {
                deleteCheck = true;
            }
            if (deleteCheck && (i < array.Length - 1)) {
                array[i] = array[i + 1];
            }
        }
        Array.Resize(ref array, array.Length - 1);
    }

    [WebMethod(true)]
    public string DeleteLinkedTable(string ObjType, Int32 Index, string ObjectName) {
        // Removes a linked table (ObjType "table") or a lookup table ("procedure") by its array
        // index, as shown in the config sections. Any other kind changes nothing and still returns
        // "OK", and ObjType is compared case-sensitively.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }
        switch (ObjType) {
            case "table":
                TableConfigurationsTable _tbl = CMSConfiguration.TableConfigurations.Table.FirstOrDefault(p => p.TableName == ObjectName);
                TableConfigurationsTableLinkedTable _linTbl = _tbl.LinkedTables[Index];
                string _sourceColumn = _linTbl.SourceColumn;
                // The alias that SaveLinkedTable gave the source column is cleared so the letter
                // can be used again. The link is then removed, and the table is saved with its SQL
                // regenerated.
                TableConfigurationsTableColumn _col = _tbl.Columns.First(p => p.ColumnName == _sourceColumn);
                _col.Alias = "";

                DeleteFromArray(ref _tbl.linkedTablesField, _linTbl);
                SaveConfiguration(_tbl);
                break;
            case "procedure":
                ProcedureConfigurationsProc _proc = CMSConfiguration.ProcedureConfigurations.Proc.First(p => p.ProcName == ObjectName);
                // The lookup entry is removed by reference, and the procedure file is rewritten.
                DeleteFromArray(ref _proc.lookupTablesField, _proc.LookupTables[Index]);
                SaveConfiguration(CMSConfiguration.ProcedureConfigurations);
                break;
        }
        return "OK";
    }
    /*SQL Tool*/
    [WebMethod(true)]
    public string ExecuteQuery(string Query) {
        // Runs SQL entered by an admin through SQLCMSDA.ExecuteQuery and returns its output
        // string. The access check sits inside the try block, and any exception's Message becomes
        // the return value, so errors and results come back as the same kind of string.
        string output = "";
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                return Trans.T("accessdenied");
            }

            output = SQLCMSDA.ExecuteQuery(Query, HttpContext.Current);
        } catch (Exception err) {
            return err.Message;
        }
        return output;
    }

    [WebMethod(true)]
    public string[] GetChildObjects(string ObjectName) {
        // ObjectName is "tbl|name", "view|name" or "proc|name", and each child becomes
        // "insertText|label". An unknown prefix returns an empty array, and an exception comes
        // back as a one-element array holding its message.
        List<string> _cols = new List<string>();
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                return new string[1] { Trans.T("accessdenied") };
            }

            string[] _ids = ObjectName.Split(new char[] { '|' });
            switch (_ids[0]) {
                case "tbl":
                    TableConfigurationsTable _tbl = CMSConfiguration.TableConfigurations.Table.First(p => p.TableName == _ids[1]);
                    foreach (TableConfigurationsTableColumn _col in _tbl.Columns) {
                        // Columns use Discovery.EnclosedString for the insert text, and the label
                        // shows name, data type and size, for example "OrderId (int 4)". Views
                        // omit the size, and parameters use their plain name for both parts.
                        _cols.Add(Discovery.EnclosedString(_col.ColumnName) + "|" + _col.ColumnName + " (" + _col.DataType + " " + _col.Size + ")");
                    }
                    break;
                case "view":
                    ViewConfigurationsView _view = CMSConfiguration.ViewConfigurations.View.First(p => p.ViewName == _ids[1]);
                    foreach (ViewConfigurationsViewColumn _col in _view.Columns) {
                        _cols.Add(Discovery.EnclosedString(_col.ColumnName) + "|" + _col.ColumnName + " (" + _col.DataType + ")");
                    }
                    break;
                case "proc":
                    ProcedureConfigurationsProc _proc = CMSConfiguration.ProcedureConfigurations.Proc.First(p => p.ProcName == _ids[1]);
                    foreach (ProcedureConfigurationsProcParameter _col in _proc.Parameters) {
                        _cols.Add(_col.Name + "|" + _col.Name + " (" + _col.DataType + " " + _col.Size + ")");
                    }
                    break;
            }
        } catch (Exception err) {
            return new string[1] { err.Message };
        }
        return _cols.ToArray();
    }

    /*System Settings*/
    [WebMethod(true)]
    public string SaveSettings(string ProjectName, string ConnectionString, string CommandTimeout, bool UsageStats, bool ForwardOnExceptions, string Language, string DateFormat, string TimeZoneOffset, string Currency, string StartUpScript, string SMTPServer, string SMTPUsername, string SMTPPassword, string SMTPPort, string AdminEmail, string ExcludeTables, string ExcludeViews, string ExcludeProcs, string CSSURL) {
        // Checks every input first and returns the message for the first failure, then copies all
        // values into Settings and saves once. The checks run in this order: command timeout,
        // connection string, SMTP port, project name, the three exclusion patterns, time zone
        // offset, and finally a test mail if the SMTP settings changed.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }

        // SMTPPort is parsed only to check it, and the string form is what gets stored. TryParse
        // overwrites the initial 25.
        int intSMTPPort = 25;
        int intCommandTimeOut = 0;
        double dblTimeZoneOffset = 0;
        
        if (!Int32.TryParse(CommandTimeout, out intCommandTimeOut)) {
            return Trans.T("numerictimeout");
        }
        // The connection test runs only when the connection string changed, and the message of any
        // exception from Discovery.CanConnect is returned as it is.
        if (ConnectionString != Settings.SQLConnectionString) {
            try {
                Discovery.CanConnect(Settings.ServerType, ConnectionString);
            } catch (Exception sqlerror) {
                return sqlerror.Message;
            }
        }
        if (!Int32.TryParse(SMTPPort, out intSMTPPort)) {
            return Trans.T("numericport");
        }
        ProjectName = ProjectName.Trim();
        if (ProjectName == "") {
            return Trans.T("enternamecms");
        }
        try {
            // Each pattern is compiled only to prove it is a valid regular expression. The Regex
            // is then discarded and the pattern text is stored, and an empty pattern compiles.
            Regex _regExExcludeTables = new Regex(ExcludeTables);
        } catch (Exception) {
            return Trans.T("regextables");
        }
        try {
            Regex _regExExcludeViews = new Regex(ExcludeViews);
        } catch (Exception) {
            return Trans.T("regexviews");
        }
        try {
            Regex _regExExcludeProcs = new Regex(ExcludeProcs);
        } catch (Exception) {
            return Trans.T("regexprocs");
        }
        // Fractional offsets such as 5.5 are accepted, and the value is stored as a double.
        if (!double.TryParse(TimeZoneOffset, out dblTimeZoneOffset)) {
            return Trans.T("invalidtimezoneoffset");
        }
        // When any of the four SMTP values differ, a non-empty server is tested: the new values
        // are applied to Settings and a test mail is sent from and to AdminEmail. If sending
        // fails, the previous four values kept in _smtp are restored and the error is returned
        // inside the email_smtperror string. An empty server switches reporting off instead, in
        // line with SetReporting refusing to start reporting without a server.
        if (Settings.SMTPServer != SMTPServer || Settings.SMTPPort != SMTPPort || Settings.SMTPUsername != SMTPUsername || Settings.SMTPPassword != SMTPPassword) {
            if (SMTPServer != "") {
                string errorMsg = "";
                string[] _smtp = new string[] { Settings.SMTPServer, Settings.SMTPPort, Settings.SMTPUsername, Settings.SMTPPassword };
                Settings.SMTPServer = SMTPServer; Settings.SMTPPort = SMTPPort; Settings.SMTPUsername = SMTPUsername; Settings.SMTPPassword = SMTPPassword;
                Mailer.SendHTMLEmail(AdminEmail, AdminEmail, Trans.T("email_testmessage"), Trans.T("email_testsubject"), out errorMsg);
                if (errorMsg != "") {
                    Settings.SMTPServer = _smtp[0]; Settings.SMTPPort = _smtp[1]; Settings.SMTPUsername = _smtp[2]; Settings.SMTPPassword = _smtp[3];
                    return Trans.T("email_smtperror").Replace("[ERROR]",errorMsg);
                }
            } else {
                Settings.Reporting.Active = false;
            }
        }
        // Reached only after every check has passed. Settings.Save persists all values at once,
        // and the connection string is applied last.
        Settings.ProjectName = ProjectName;
        Settings.Language = Language;
        Settings.DateFormat = DateFormat;
        Settings.TimeZoneOffset = dblTimeZoneOffset;
        Settings.TrackingEnabled = UsageStats;
        Settings.ForwardOnExceptions = ForwardOnExceptions;
        Settings.Currency = Currency;
        Settings.SMTPServer = SMTPServer;
        Settings.SMTPUsername = SMTPUsername;
        Settings.SMTPPassword = SMTPPassword;
        Settings.StartUpScript = StartUpScript;
        Settings.SMTPPort = SMTPPort;
        Settings.AdminEmail = AdminEmail;
        Settings.ExcludeTables = ExcludeTables;
        Settings.ExcludeViews = ExcludeViews;
        Settings.ExcludeProcs = ExcludeProcs;
        Settings.CSSURL = CSSURL;
        Settings.SQLServerCommandTimeOut = intCommandTimeOut;
        Settings.SQLConnectionString = ConnectionString;

        Settings.Save();

        return Trans.T("settingssaved");

    }

    [WebMethod(true)]
    public string Reinstall() {
        // When a procedure prefix is configured, drops each stored procedure whose name, after the
        // first dot, starts with that prefix. It then deletes XML/SetupLog.txt and returns "OK".
        // Example: with prefix "p_", "dbo.p_Update" becomes "p_Update" and is dropped, while
        // "dbo.Update" stays.
        if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
            return Trans.T("accessdenied");
        }

        //Drop all auto stored procedures with procedure prefix
        if (Settings.ProcedurePrefix != "")
        {
            string[] s = Discovery.StoredProcedures(Settings.SQLConnectionString);
            // One connection serves all the drops and is closed and disposed in the finally block
            // even if a drop throws.
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Settings.SQLConnectionString);
            conn.Open();
            string name;
            try
            {
            foreach (string proc in s)
            {
                name = proc;
                if (name.IndexOf(".") != -1)
                {
                    name = name.Substring(name.IndexOf(".") + 1);
                }
                if (name.StartsWith(Settings.ProcedurePrefix))
                {
                    SQLCMSDA.DropProcedure(proc, conn);
                }
            }
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
        }
        // File.Delete does not throw when the file does not exist.
        File.Delete(ApplicationObject.WebDirectory + "\\XML/SetupLog.txt");

        return "OK";
    }

    /*Translation*/

    public void SendError(Exception ex) {
        Mailer.SendError(ex, HttpContext.Current);
        _Response.IsError = true;
        _Response.Response = ex.Message;
        _Response.Type = Utility.ResponseType.Message;
    }

    [WebMethod(true)]
    public Utility.ResponseObject GetTranslationSets() {
        // A denied call gets a MessageAndRedirect response carrying the login page path and
        // CMSServer.LoggedOutMessage rather than a plain string. On success each set is returned
        // as "Name|lang", where lang is the culture code up to its first hyphen: French with fr-FR
        // gives "French|fr".
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                ArrayList al = new ArrayList();
                foreach (TranslationsTranslationSet _set in CMSConfiguration.TranslationSets) {
                    al.Add(_set.Name + "|" + _set.CultureCode.Split(new char[] { '-' })[0]);
                }
                _Response.Handler = "RenderTranslationSets";
                _Response.Type = Utility.ResponseType.Array;
                _Response.Response = al;
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

    [WebMethod(true)]
    public Utility.ResponseObject GetTranslationsEditor(string Language) {
        // Builds editor rows that pair each English value with its translation in Language. Tokens
        // come from the English set, ordered by English value, so a token that English lacks never
        // appears. Tokens starting with "JS_" are placed after a separate header, and count runs
        // across both groups so the english_n and tran_n ids stay unique.
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                // The cached translations entry is removed before the editor is built.
                CMSConfiguration.GlobalCache.Remove("Translations");

                string autoTranslate = "";
                List<TranslationsTranslationSetTranslation> _EnglishTrans = CMSConfiguration.TranslationSets.First(p => p.Name == "English").Translation.OrderBy(p => p.Value).ToList();
                TranslationsTranslationSetTranslation[] _alltoks = CMSConfiguration.TranslationSets.First(p => p.Name == Language).Translation;

                // A set whose Translation array is null shows every English value as its
                // translation, with the normal style.
                bool hasCustomTranslations = _alltoks != null;

                int count = 0;
                string html = "";
                foreach (TranslationsTranslationSetTranslation _t in _EnglishTrans.Where(p => !p.Token.StartsWith("JS_"))) {
                    html += "<tr><td valign=\"top\"><div class=\"l_s\" id=\"english_" + count + "\">" + _t.Value + "</div></td>";

                    string _customVal = _t.Value;
                    string _customCSS = "l_t";

                    if (hasCustomTranslations) {
                        List<TranslationsTranslationSetTranslation> _toks = _alltoks.Where(p => p.Token == _t.Token).ToList();
                        // A token stored more than once in the target set is added to the comma
                        // list returned as the fourth element, and the value of its first entry is
                        // shown. Example: two "save" entries give "save,".
                        if (_toks.Count > 1) {
                            autoTranslate += _toks.First().Token + ",";
                        }
                        TranslationsTranslationSetTranslation _val = _toks.FirstOrDefault();
                        if (_val != null) {
                            _customVal = _val.Value;
                        } else {
                            // A token with no entry in the target set shows the English value and
                            // gets the extra notset class.
                            _customCSS = "l_t notset";
                        }
                    }
                    html += "<td valign=\"top\"><a style=\"float:right;position:relative;right:-20px\" title=\"" + Trans.T("autotranslate") + "\" onclick=\"ATI(" + count + ")\">@</a>";
                    html += "<div class=\"" + _customCSS + "\" id=\"tran_" + count + "\" onclick=\"e_t(this)\" token=\"" + _t.Token + "\">" + _customVal + "</div></td></tr>";
                    count += 1;
                }

                html += "<tr><td colspan=\"2\"><div class=\"Header\">" + Trans.T("javascripttranslations") + "</div></td></tr>";

                foreach (TranslationsTranslationSetTranslation _t in _EnglishTrans.Where(p => p.Token.StartsWith("JS_"))) {
                    html += "<tr><td valign=\"top\"><div class=\"l_s\" id=\"english_" + count + "\">" + _t.Value + "</div></td>";

                    string _customVal = _t.Value;
                    string _customCSS = "l_t";

                    if (hasCustomTranslations) {
                        List<TranslationsTranslationSetTranslation> _toks = _alltoks.Where(p => p.Token == _t.Token).ToList();
                        if (_toks.Count > 1) {
                            autoTranslate += _toks.First().Token + ",";
                        }
                        TranslationsTranslationSetTranslation _val = _toks.FirstOrDefault();
                        if (_val != null) {
                            _customVal = _val.Value;
                        } else {
                            _customCSS = "l_t notset";
                        }
                    }
                    html += "<td valign=\"top\"><a style=\"float:right;position:relative;right:-20px\" title=\"" + Trans.T("autotranslate") + "\" onclick=\"ATI(" + count + ")\">@</a><div class=\"" + _customCSS + "\" id=\"tran_" + count + "\" onclick=\"e_t(this)\" token=\"" + _t.Token + "\">" + _customVal + "</div></td></tr>";
                    count += 1;
                }
                _Response.Handler = "RenderTranslationEditor";
                // The response holds the source set name, the target name, the rows, and the comma
                // list of duplicated tokens.
                _Response.Response = new string[4] { "English", Language, html, autoTranslate };
            }
        } catch (Exception ex) {
            SendError(ex);
        }
       
        return _Response;
    }


    [WebMethod(true)]
    public Utility.ResponseObject SetReporting(bool Active, bool Logins, bool View, bool Edit, bool Insert, bool Delete, bool Export, bool Execute) {
        // Switches usage reporting on or off and sets which actions are reported. Turning it on is
        // refused while no SMTP server is set, and the refusal is a one-element message for the
        // ReportingSet handler. Otherwise every flag is copied into Settings.Reporting and saved
        // with Settings.Save.
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] {"../Login.aspx",CMSServer.LoggedOutMessage };
            } else if (Active && Settings.SMTPServer.Trim() == "") {
                _Response.Type = Utility.ResponseType.Message;
                _Response.Handler = "ReportingSet";
                _Response.Response = new string[1] {Trans.T("") };
            } else {
                // A log entry is written only when Active actually changes: turning it on while it
                // is already on, or off while it is already off, logs nothing.
                if (Active && !Settings.Reporting.Active) {
                    //Starting reporting, log action
                    CMSConfiguration.LogAction(SessionObject.User.Username, "reporting_started", "", HttpContext.Current);
                }
                if (!Active && Settings.Reporting.Active) {
                    //Stopping reporting, log action
                    CMSConfiguration.LogAction(SessionObject.User.Username, "reporting_stopped", "", HttpContext.Current);
                }
                Settings.Reporting.Active = Active;
                Settings.Reporting.Logins = Logins;
                Settings.Reporting.View = View;
                Settings.Reporting.Edit = Edit;
                Settings.Reporting.Insert = Insert;
                Settings.Reporting.Delete = Delete;
                Settings.Reporting.Export = Export;
                Settings.Reporting.Execute = Execute;
                Settings.Save();

                _Response.Type = Utility.ResponseType.Message;
                _Response.Response = new string[2]{"OK",Trans.T("settingssaved")};
                _Response.Handler = "ReportingSet";
            }
        } catch (Exception ex) {
            SendError(ex);
        }

        return _Response;
    }

    [WebMethod(true)]
    public Utility.ResponseObject SaveTranslations(string Language, string[] TokenValues) {
        // Replaces the whole translation array of the named set with the submitted entries, then
        // writes the file and clears the cache through SaveTranslations. Each entry is
        // "token|value" split at its first pipe, so values may contain pipes: "save|A|B" gives
        // token "save" and value "A|B". An entry without a pipe makes Substring throw, SendError
        // reports it, and nothing is saved.
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                List<TranslationsTranslationSetTranslation> _toks = new List<TranslationsTranslationSetTranslation>();
                foreach(string _val in TokenValues) {
                    string _t = _val.Substring(0,_val.IndexOf("|"));
                    string _v =_val.Substring(_val.IndexOf("|")+1);
                    TranslationsTranslationSetTranslation _tok = new TranslationsTranslationSetTranslation();
                    _tok.Token = _t;
                    _tok.Value = _v;
                    _toks.Add(_tok);
                }
                // First throws if no set has this name. Tokens left out of TokenValues are gone
                // from the set afterwards.
                CMSConfiguration.TranslationSets.First(p => p.Name == Language).Translation = _toks.ToArray();
                SaveTranslations();
                _Response.Handler = "TranslationsSaved";
                _Response.Response = Trans.T("translationsupdated");
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

    [WebMethod(true)]
    public Utility.ResponseObject AddTranslationSet(string Language, string CultureCode) {
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else if (((CultureCode.IndexOf("-") == -1) && (CultureCode.Length > 2)) || CultureCode.Length < 2) {
                _Response.Response = Trans.T("checkculturecode");
                _Response.Type = Utility.ResponseType.Message;
            } else if (CMSConfiguration.TranslationSets.FirstOrDefault(p => p.Name.ToLower() == Language.ToLower()) != null) {
                _Response.Response = Trans.T("uniquevalue");
                _Response.Type = Utility.ResponseType.Message;
            } else {
                TranslationsTranslationSet _newSet = new TranslationsTranslationSet();
                _newSet.Name = Language;
                _newSet.CultureCode = CultureCode;

                List<TranslationsTranslationSet> _TSets = CMSConfiguration.TranslationSets;
                _TSets.Add(_newSet);

                CMSConfiguration.TranslationSets = _TSets;

                SaveTranslations();
                _Response.Handler = "TranslationSetAdded";
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

	 /*User Management*/
    [WebMethod(true)]
    public Utility.ResponseObject GetUsers() {
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                // UserMode 0 lists usernames from the in-memory users table. Any other mode
                // returns the text "Database", or "Active Directory" for mode 2, with the
                // DisableUsers handler instead of a list.
                if (Settings.UserConfig.UserMode == 0) {
                    ArrayList al = new ArrayList();
                    foreach (CMSConfiguration.User u in CMSConfiguration.UsersHashTable.Values) {
                        al.Add(u.Username);
                    }
                    _Response.Response = al;
                    _Response.Type = Utility.ResponseType.Array;
                    _Response.Handler = "RenderUsers";
                } else {
                    string userMode = "Database";
                    if (Settings.UserConfig.UserMode == 2) {
                        userMode = "Active Directory";
                    }
                    _Response.Response = userMode;
                    _Response.Type = Utility.ResponseType.HTML;
                    _Response.Handler = "DisableUsers";
                }
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

    [WebMethod(true)]
    public Utility.ResponseObject AddUser(string Username, string Password, string[] Roles) {
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                CMSConfiguration.User u = new CMSConfiguration.User(Roles, Username, Password, "0");
                // Users are keyed by "username|password" in UsersHashTable. Hashtable.Add throws
                // ArgumentException when that exact key already exists, SendError reports it, and
                // then nothing is saved.
                CMSConfiguration.UsersHashTable.Add(Username + "|" + Password, u);
                Utility.SaveUsers();
                _Response.Response = true;
                _Response.Handler = "UserAdded";
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

    [WebMethod(true)]
    public Utility.ResponseObject DeleteUser(string Username) {
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                // Finds the first key that starts with the username plus a pipe, so "ann" does not
                // match "anna|…". With no match the key stays empty, Hashtable.Remove of an absent
                // key does nothing, and the users file is still saved.
                string key = "";
                foreach (string k in CMSConfiguration.UsersHashTable.Keys) {
                    if (k.StartsWith(Username + "|")) {
                        key = k;
                        break;
                    }
                }
                CMSConfiguration.UsersHashTable.Remove(key);
                Utility.SaveUsers();
                _Response.Response = true;
                _Response.Handler = "UserDeleted";
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

    [WebMethod(true)]
    public Utility.ResponseObject EditUser(string Username) {
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                // Returns the stored User object for the first key that starts with "Username|".
                // With no match the indexer returns null, and the response carries null.
                string key = "";
                foreach (string k in CMSConfiguration.UsersHashTable.Keys) {
                    if (k.StartsWith(Username + "|")) {
                        key = k;
                        break;
                    }
                }
                CMSConfiguration.User u = (CMSConfiguration.User)CMSConfiguration.UsersHashTable[key];
                _Response.Response = u;
                _Response.Handler = "EditUser";
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

    [WebMethod(true)]
    public Utility.ResponseObject UpdateUser(string OldUsername, string Username, string Password, string[] Roles) {
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                // The key contains the password, so an edit removes the old entry and adds one
                // under the new username and password. Removing first lets an unchanged key be
                // added again without a duplicate error. When the signed-in admin is the user
                // being renamed, the session's username follows the change.
                string key = "";
                foreach (string k in CMSConfiguration.UsersHashTable.Keys) {
                    if (k.StartsWith(OldUsername + "|")) {
                        key = k;
                        break;
                    }
                }
                CMSConfiguration.User u = (CMSConfiguration.User)CMSConfiguration.UsersHashTable[key];
                if (SessionObject.User.Username == OldUsername) {
                    SessionObject.User.Username = Username;
                }
                u.Username = Username;
                u.Password = Password;
                u.Roles = Roles;
                CMSConfiguration.UsersHashTable.Remove(key);
                CMSConfiguration.UsersHashTable.Add(Username + "|" + Password, u);
                Utility.SaveUsers();
                _Response.Response = true;
                _Response.Handler = "UserEdited";
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }
	
    /*Role Management*/

    [WebMethod(true)]
    public Utility.ResponseObject GetRoles() {
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                // Role names are joined with commas, trimmed and split again into a string array.
                // With no roles, the array holds one empty string.
                string RoleList = "";
                foreach (string key in CMSConfiguration.Roles.Keys) {
                    RoleList += key + ",";
                }
                _Response.Response = RoleList.Trim(new char[] { ',' }).Split(new char[] { ',' });
                _Response.Type = Utility.ResponseType.Array;
                _Response.Handler = "RenderRoles";
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

    [WebMethod(true)]
    public Utility.ResponseObject GetRoleOptions(string RoleName) {
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                // An empty RoleName returns the new-role form, listing every configured table,
                // view, procedure and page with all boxes checked. Otherwise the rows come from
                // that role's existing permission entries. Both cases return eight strings: table,
                // view and procedure rows, a fourth slot left empty, page rows, the role name, the
                // admin flag as "true" or "false", and MaxObjects.
                bool bNew = true;
                if (RoleName != "") { bNew = false; }

                string TP = "";
                string PP = "";
                string VP = "";
                string GP = "";
                string PGP = "";

                int intRow = 0;
                if (bNew) {
                    if (CMSConfiguration.TableConfigurations.Table != null) {
                        List<TableConfigurationsTable> _tbls = CMSConfiguration.TableConfigurations.Table.ToList().OrderBy(p => p.TableName).ToList();
                        foreach (TableConfigurationsTable Tbl in _tbls) {
                            TP += "<tr>";
                            // Each row pairs a hidden name input (tn, tnv, tnp or tng plus the row
                            // number) with checkboxes built by cb, such as v0, e0, i0, d0, t0 and
                            // s0 for the first table. Each group starts its row count again at 0.
                            TP += "<td>" + Shorten(Tbl.TableName,30) + "<input type=\"hidden\" value=\"" + Tbl.TableName + "\" id=\"tn" + intRow + "\"/></td>";
                            TP += "<td>" + cb(true, intRow, "v") + "</td>";
                            TP += "<td>" + cb(true, intRow, "e") + "</td>";
                            TP += "<td>" + cb(true, intRow, "i") + "</td>";
                            TP += "<td>" + cb(true, intRow, "d") + "</td>";
                            TP += "<td>" + cb(true, intRow, "t") + "</td>";
                            TP += "<td>" + cb(true, intRow, "s") + "</td>";
                            TP += "</tr>";
                            intRow += 1;
                        }
                    }

                    intRow = 0;
                    if (CMSConfiguration.ViewConfigurations.View != null) {
                        List<ViewConfigurationsView> _views = CMSConfiguration.ViewConfigurations.View.OrderBy(p=>p.ViewName).ToList();
                        foreach (ViewConfigurationsView _view in _views) {
                            VP += "<tr>";
                            VP += "<td>" + Shorten(_view.ViewName,30) + "<input type=\"hidden\" value=\"" + _view.ViewName + "\" id=\"tnv" + intRow + "\"/></td>";
                            VP += "<td>" + cb(true, intRow, "vv") + "</td>";
                            VP += "<td>" + cb(true, intRow, "vd") + "</td>";
                            VP += "<td>" + cb(true, intRow, "vs") + "</td>";
                            VP += "</tr>";
                            intRow += 1;
                        }
                    }

                    intRow = 0;
                    if (CMSConfiguration.ProcedureConfigurations.Proc != null) {
                        List<ProcedureConfigurationsProc> _procs = CMSConfiguration.ProcedureConfigurations.Proc.OrderBy(p => p.ProcName).ToList();
                        foreach (ProcedureConfigurationsProc _proc in _procs) {
                            PP += "<tr>";
                            PP += "<td>" + Shorten(_proc.ProcName,30) + "<input type=\"hidden\" value=\"" + _proc.ProcName + "\" id=\"tnp" + intRow + "\"/></td>";
                            PP += "<td>" + cb(true, intRow, "x") + "</td>";
                            PP += "</tr>";
                            intRow += 1;
                        }
                    }

                    intRow = 0;
                    List<CMSConfiguration.UserPageConfiguration> _pages = CMSConfiguration.PageConfigurations.OrderBy(p => p.PageName).ToList();
                    foreach (CMSConfiguration.UserPageConfiguration P in _pages) {
                        GP += "<tr>";
                        GP += "<td>" + Shorten(P.PageName,30) + "<input type=\"hidden\" value=\"" + P.PageName + "\" id=\"tng" + intRow + "\"/></td>";
                        GP += "<td>" + cb(true, intRow, "g") + "</td>";
                        GP += "</tr>";
                        intRow += 1;
                    }

                    _Response.Handler = "NewRole";
                    _Response.Response = new string[8]{TP, VP, PP, PGP, GP, "", "false",Settings.MaxObjects.ToString()};
                } else {
                    intRow = 0;
                    // An existing role lists only the objects it has permission entries for, so an
                    // object without an entry for this role does not appear. Names are shortened
                    // to 50 characters here, against 30 in the new-role form.
                    List<CMSConfiguration.TablePermission> _tbls = CMSConfiguration.TablePermissions.Where(p => p.RoleName == RoleName).ToList();
                    foreach (CMSConfiguration.TablePermission Tbl in _tbls) {
                        TP += "<tr>";
                        TP += "<td>" + Shorten(Tbl.TableName,50) + "<input type=\"hidden\" value=\"" + Tbl.TableName + "\" id=\"tn" + intRow + "\"/></td>";
                        TP += "<td>" + cb(Tbl.View, intRow, "v") + "</td>";
                        TP += "<td>" + cb(Tbl.Edit, intRow, "e") + "</td>";
                        TP += "<td>" + cb(Tbl.Add, intRow, "i") + "</td>";
                        TP += "<td>" + cb(Tbl.Delete, intRow, "d") + "</td>";
                        TP += "<td>" + cb(Tbl.Detail, intRow, "t") + "</td>";
                        TP += "<td>" + cb(Tbl.Search, intRow, "s") + "</td>";
                        TP += "</tr>";
                        intRow += 1;
                    }

                    intRow = 0;
                    List<CMSConfiguration.ViewPermission> _views = CMSConfiguration.ViewPermissions.Where(p => p.RoleName == RoleName).ToList();
                    foreach (CMSConfiguration.ViewPermission _view in _views) {
                        VP += "<tr>";
                        VP += "<td>" + Shorten(_view.ViewName,50) + "<input type=\"hidden\" value=\"" + _view.ViewName + "\" id=\"tnv" + intRow + "\"/></td>";
                        VP += "<td>" + cb(_view.View, intRow, "vv") + "</td>";
                        VP += "<td>" + cb(_view.Detail, intRow, "vd") + "</td>";
                        VP += "<td>" + cb(_view.Search, intRow, "vs") + "</td>";
                        VP += "</tr>";
                        intRow += 1;
                    }

                    intRow = 0;
                    List<CMSConfiguration.ProcPermission> _procs = CMSConfiguration.ProcPermissions.Where(p => p.RoleName == RoleName).ToList();
                    foreach (CMSConfiguration.ProcPermission _proc in _procs) {
                        PP += "<tr>";
                        PP += "<td>" + Shorten(_proc.ProcName,50) + "<input type=\"hidden\" value=\"" + _proc.ProcName + "\" id=\"tnp" + intRow + "\"/></td>";
                        PP += "<td>" + cb(_proc.Execute, intRow, "x") + "</td>";
                        PP += "</tr>";
                        intRow += 1;
                    }

                    intRow = 0;
                    List<CMSConfiguration.PagePermission> _pages = CMSConfiguration.PagePermissions.Where(p => p.RoleName == RoleName).ToList();
                    foreach (CMSConfiguration.PagePermission P in _pages) {
                        GP += "<tr>";
                        GP += "<td>" + Shorten(P.PageName,50) + "<input type=\"hidden\" value=\"" + P.PageName + "\" id=\"tng" + intRow + "\"/></td>";
                        GP += "<td>" + cb(P.Execute, intRow, "g") + "</td>";
                        GP += "</tr>";
                        intRow += 1;
                    }
                    _Response.Handler = "UpdateRole";
                    // The Roles entry is cast to Utility.Role to read its admin flag.
                    Utility.Role _role = (Utility.Role)CMSConfiguration.Roles[RoleName];
                    _Response.Response = new string[8]{TP, VP, PP, PGP, GP, RoleName,_role.IsAdmin.ToString().ToLower(),Settings.MaxObjects.ToString()};
                }
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

    [WebMethod(true)]
    public Utility.ResponseObject AddRole(string RoleName, bool IsAdmin, string[] TableNames, string[] View, string[] Edit, string[] Insert, string[] Delete, string[] Detail, string[] Search, string[] ViewNames, string[] ViewView, string[] ViewDetail, string[] ViewSearch, string[] ProcNames, string[] Execute, string[] PageNames, string[] PGExecute) {
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                // Adds the role and saves the roles before building permissions, so the role
                // exists even if a later step fails. Every configured table, view, procedure and
                // page gets an entry for the new role, and the posted arrays, matched by name,
                // only set its flags. The flag arrays share indexes with their name array; for
                // example, View[i] belongs to TableNames[i].
                Utility.Role r = new Utility.Role(RoleName, IsAdmin);
                // Hashtable.Add throws on a duplicate role name, and SendError reports it before
                // anything is saved.
                CMSConfiguration.Roles.Add(RoleName, r);
                Utility.SaveRoles();

                int intMax = Settings.MaxObjects;
                int intcount = 0;
                bool blnLimit = false;

                if (CMSConfiguration.TableConfigurations.Table != null) {
                    foreach (TableConfigurationsTable _t in CMSConfiguration.TableConfigurations.Table.ToList()) {
                        // Tables missing from TableNames keep whatever the two-argument
                        // constructor sets.
                        CMSConfiguration.TablePermission t = new CMSConfiguration.TablePermission(RoleName, _t.TableName);
                        for (int i = 0; i < TableNames.Length; i++) {
                            if (TableNames[i] == _t.TableName) {
                                // MaxObjects limits how many tables a role may view. Each matched
                                // table asking for View adds one to the count, and once the count
                                // exceeds the limit, that table and every later matched table get
                                // all rights false and blnLimit is set. Example: with a limit of 2
                                // and three tables asking for View, the first two keep their flags
                                // and the third is cleared.
                                if (Convert.ToBoolean(View[i])) {
                                    intcount += 1;
                                }
                                if (intcount > intMax) {
                                    t.Edit = t.Add = t.Delete = t.Detail = t.Search = t.View = false;
                                    blnLimit = true;
                                    break;
                                }
                                t.View = Convert.ToBoolean(View[i]);
                                t.Add = Convert.ToBoolean(Insert[i]);
                                t.Delete = Convert.ToBoolean(Delete[i]);
                                t.Detail = Convert.ToBoolean(Detail[i]);
                                t.Edit = Convert.ToBoolean(Edit[i]);
                                t.Search = Convert.ToBoolean(Search[i]);
                                break;
                            }
                        }
                        CMSConfiguration.TablePermissions.Add(t);
                    }
                }

                // Views and procedures are counted separately against the same limit, and pages
                // have no limit.
                intcount = 0;
                if (CMSConfiguration.ViewConfigurations.View != null) {
                    foreach (ViewConfigurationsView _v in CMSConfiguration.ViewConfigurations.View.ToList()) {
                        CMSConfiguration.ViewPermission t = new CMSConfiguration.ViewPermission(RoleName, _v.ViewName);
                        for (int i = 0; i < ViewNames.Length; i++) {
                            if (ViewNames[i] == _v.ViewName) {
                                if (Convert.ToBoolean(ViewView[i])) {
                                    intcount += 1;
                                }
                                if (intcount > intMax) {
                                    t.Detail = t.Search = t.View = false;
                                    blnLimit = true;
                                    break;
                                }
                                t.View = Convert.ToBoolean(ViewView[i]);
                                t.Detail = Convert.ToBoolean(ViewDetail[i]);
                                t.Search = Convert.ToBoolean(ViewSearch[i]);
                                break;
                            }
                        }
                        CMSConfiguration.ViewPermissions.Add(t);
                    }
                }

                intcount = 0;
                if (CMSConfiguration.ProcedureConfigurations.Proc != null) {
                    foreach (ProcedureConfigurationsProc _p in CMSConfiguration.ProcedureConfigurations.Proc.ToList()) {
                        CMSConfiguration.ProcPermission t = new CMSConfiguration.ProcPermission(RoleName, _p.ProcName);
                        for (int i = 0; i < ProcNames.Length; i++) {
                            if (ProcNames[i] == _p.ProcName) {
                                if (Convert.ToBoolean(Execute[i])) {
                                    intcount += 1;
                                }
                                if (intcount > intMax) {
                                    t.Execute = false;
                                    blnLimit = true;
                                    break;
                                }
                                t.Execute = Convert.ToBoolean(Execute[i]);
                                break;
                            }
                        }
                        CMSConfiguration.ProcPermissions.Add(t);
                    }
                }

                intcount = 0;
                foreach (CMSConfiguration.UserPageConfiguration P in CMSConfiguration.PageConfigurations) {
                    // Pages start with Execute false and take the posted value when their name is
                    // in PageNames.
                    CMSConfiguration.PagePermission t = new CMSConfiguration.PagePermission(RoleName, P.PageName, false);
                    for (int i = 0; i < PageNames.Length; i++) {
                        if (PageNames[i] == P.PageName) {
                            t.Execute = Convert.ToBoolean(PGExecute[i]);
                            break;
                        }
                    }
                    CMSConfiguration.PagePermissions.Add(t);
                }

                Utility.SavePermissions();
                // The Warn handler variants let the page know that the limit cleared some rights.
                if (blnLimit) {
                    _Response.Handler = "RoleAddedWarn";
                } else {
                    _Response.Handler = "RoleAdded";
                }
                _Response.Response = true;
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

    [WebMethod(true)]
    public Utility.ResponseObject UpdateRole(string RoleName, bool IsAdmin, string[] TableNames, string[] View, string[] Edit, string[] Insert, string[] Delete, string[] Detail, string[] Search, string[] ViewNames, string[] ViewView, string[] ViewDetail, string[] ViewSearch, string[] ProcNames, string[] Execute, string[] PageNames, string[] PGExecute) {
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
                return _Response;
            }
            // Updates the admin flag, then the existing permission entries named in the request.
            // An unknown role returns the rolenotexist string without changes.
            if (CMSConfiguration.Roles[RoleName] == null) {
                _Response.Type = Utility.ResponseType.Message;
                _Response.Response = Trans.T("rolenotexist");
                return _Response;
            }

            Utility.Role _role = (Utility.Role)CMSConfiguration.Roles[RoleName];
            _role.IsAdmin = IsAdmin;
            CMSConfiguration.Roles[RoleName] = _role;
            Utility.SaveRoles();

            int intMax = Settings.MaxObjects;
            int intcount = 0;
            bool blnLimit = false;

            // Names that are blank after trimming, or that have no entry for this role, are
            // skipped, and no new entries are created. The MaxObjects counting from AddRole
            // applies, following the order of the rows in the request.
            for (int i = 0; i < TableNames.Length; i++) {
                string _tblName = TableNames[i].Trim();
                if (_tblName != "") {
                    CMSConfiguration.TablePermission t = CMSConfiguration.TablePermissions.FirstOrDefault(p => p.TableName == _tblName && p.RoleName == RoleName);
                    if (t != null) {
                        // View is set first so it can be counted. Once the count passes the limit,
                        // all of this table's rights are cleared; otherwise the other five flags
                        // are taken from the request.
                        t.View = Convert.ToBoolean(View[i]);
                        if (t.View) {
                            intcount += 1;
                        }
                        if (intcount > intMax) {
                            t.Edit = t.Add = t.Delete = t.Detail = t.Search = t.View = false;
                            blnLimit = true;
                        } else {
                            t.Edit = Convert.ToBoolean(Edit[i]);
                            t.Add = Convert.ToBoolean(Insert[i]);
                            t.Delete = Convert.ToBoolean(Delete[i]);
                            t.Detail = Convert.ToBoolean(Detail[i]);
                            t.Search = Convert.ToBoolean(Search[i]);
                        }
                    }
                }
            }

            intcount = 0;
            for (int i = 0; i < ViewNames.Length; i++) {
                string _viewName = ViewNames[i].Trim();
                if (_viewName != "") {
                    CMSConfiguration.ViewPermission t = CMSConfiguration.ViewPermissions.FirstOrDefault(p => p.ViewName == _viewName && p.RoleName == RoleName);
                    if (t != null) {
                        t.View = Convert.ToBoolean(ViewView[i]);
                        if (t.View) {
                            intcount += 1;
                        }
                        if (intcount > intMax) {
                            t.Detail = t.Search = t.View = false;
                            blnLimit = true;
                        } else {
                            t.Detail = Convert.ToBoolean(ViewDetail[i]);
                            t.Search = Convert.ToBoolean(ViewSearch[i]);
                            // Under the limit the view's View flag is read again from the request,
                            // so it matches the input.
                            t.View = Convert.ToBoolean(ViewView[i]);
                        }
                    }
                }
            }

            intcount = 0;
            for (int i = 0; i < ProcNames.Length; i++) {
                string _procName = ProcNames[i].Trim();
                if (_procName != "") {
                    CMSConfiguration.ProcPermission t = CMSConfiguration.ProcPermissions.FirstOrDefault(p => p.ProcName == _procName && p.RoleName == RoleName);
                    if (t != null) {
                        t.Execute = Convert.ToBoolean(Execute[i]);
                        if (t.Execute) {
                            intcount += 1;
                        }
                        if (intcount > intMax) {
                            // A procedure over the limit has Execute turned back off.
                            t.Execute = false;
                            blnLimit = true;
                        }
                    }
                }
            }

            for (int i = 0; i < PageNames.Length; i++) {
                string _pageName = PageNames[i].Trim();
                if (_pageName != "") {
                    CMSConfiguration.PagePermission t = CMSConfiguration.PagePermissions.FirstOrDefault(p => p.PageName == _pageName && p.RoleName == RoleName);
                    if (t != null) {
                        t.Execute = Convert.ToBoolean(PGExecute[i]);
                    }
                }
            }

            // Permissions are saved once after all four groups; the roles file was already saved
            // above.
            Utility.SavePermissions();

            if (blnLimit) {
                _Response.Handler = "RoleUpdatedWarn";
            } else {
                _Response.Handler = "RoleUpdated";
            }
            _Response.Response = true;
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

    [WebMethod(true)]
    public Utility.ResponseObject DeleteRole(string RoleName) {
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                // Removes the role from each user's role list, from all four permission lists and
                // from Roles, saving each store in that order. Each user's roles are joined again
                // without this role and split. Example: {Admin, Sales} minus Sales gives "Admin|",
                // then "Admin", then {Admin}, while a user left with no roles gets one empty
                // string.
                string _s="";
                foreach (CMSConfiguration.User u in CMSConfiguration.UsersHashTable.Values) {
                    _s = "";
                    foreach (string R in u.Roles) {
                        if (R != RoleName) {
                            _s += R + "|";
                        }
                    }
                    _s = _s.Trim(new char[] { '|' });
                    u.Roles = _s.Split(new char[]{'|'});
                }
                Utility.SaveUsers();
                CMSConfiguration.TablePermissions.RemoveAll(p => p.RoleName == RoleName);
                CMSConfiguration.ViewPermissions.RemoveAll(p => p.RoleName == RoleName);
                CMSConfiguration.ProcPermissions.RemoveAll(p => p.RoleName == RoleName);
                CMSConfiguration.PagePermissions.RemoveAll(p => p.RoleName == RoleName);
                Utility.SavePermissions();
                CMSConfiguration.Roles.Remove(RoleName);
                Utility.SaveRoles();
                _Response.Handler = "RoleDeleted";
                _Response.Response = true;
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

    [WebMethod(true)]
    public Utility.ResponseObject GetUsersInRole(string RoleName) {
        try {
            if (!SessionObject.User.IsAdmin || !SessionObject.LoggedIn) {
                _Response.Type = Utility.ResponseType.MessageAndRedirect;
                _Response.Response = new string[2] { "../Login.aspx", CMSServer.LoggedOutMessage };
            } else {
                // Lists each user holding the role, compared exactly and case-sensitively. A user
                // whose list holds the role twice appears twice.
                ArrayList h = new ArrayList();
                foreach (CMSConfiguration.User u in CMSConfiguration.UsersHashTable.Values) {
                    foreach (string R in u.Roles) {
                        if (R == RoleName) {
                            h.Add(u.Username);
                        }
                    }
                }
                _Response.Handler = "ShowUsersInRole";
                _Response.Response = h;
            }
        } catch (Exception ex) {
            SendError(ex);
        }
        return _Response;
    }

    /*MISC*/
    private string Shorten(string s, int len) {
        // Cuts s to len characters for display and keeps the full text in the span's title
        // tooltip. Example: a 40-character name with len 30 shows its first 30 characters.
        string S = "";
        if (s.Length > len) {
            S = s.Substring(0, len);
        } else {
            S = s;
        }
        return "<span title=\"" + s + "\">" + S + "</span>";
    }

    private string cb(bool chk, int i, string pre) {
        // Returns a checkbox whose id is pre followed by the row number, for example "v3". It is
        // checked when chk is true, and clicking it calls the page function chkview.
        string chked = "";
        if (chk) { chked = "checked"; }
        chked = chked + " onclick=\"chkview(this)\"";
        return "<input type=\"checkbox\" id=\"" + pre + i + "\" " + chked + "/>";
    }

    public string[] Sort(System.Collections.ICollection _keys) {
        // Returns the keys as a sorted string array by joining them with '|', trimming and
        // splitting again, so the keys must be strings that do not contain '|'. Example: keys b
        // and a give "b|a", then {"a","b"}, and an empty collection gives one empty string.
        string tbl = "";
        foreach (string key in _keys) {
            tbl += key + "|";
        }
        tbl = tbl.Trim(new char[] { '|' });
        string[] b = tbl.Split(new char[] { '|' });
        Array.Sort(b);
        return b;
    }
}
