/*
 * Static data-access helpers that run SQL Server queries and stored procedures; most methods open
 * their own SqlConnection from Settings.SQLConnectionString and dispose it before returning.
 * Record inserts and updates turn parallel column and value string arrays into parameters of a
 * stored procedure named from Settings.ProcedurePrefix, the table name and "Insert" or "Update".
 * The table's configured QueryFields and DBTypes lists choose each parameter's name and type, and
 * AddParameter converts the text value to that type. Values that match a key in
 * ApplicationObject.FileCollection are replaced by that entry's contents or path, and those keys
 * are removed once the command has run. Procedure and ad hoc query execution return their results
 * as HTML, while deletes and binary reads go through generic prefixed procedures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Data.SqlClient;

public static partial class SQLCMSDA
{
    public static DataSet UserLogin(string Username,string Password)
    {
        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        // The query text comes from Settings, so it has to use the parameter names @Username and
        // @Password added below.
        SqlCommand cmd = new SqlCommand(Settings.DBLoginQuery, con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.Text;
        SqlParameter usernameParam = new SqlParameter("@Username", Username);
        SqlParameter passwordParam = new SqlParameter("@Password", Password);
        cmd.Parameters.Add(usernameParam);
        cmd.Parameters.Add(passwordParam);

        //execute
        SqlDataAdapter da = new SqlDataAdapter(cmd);
        DataSet output = new DataSet();
        // The adapter runs on the connection that is already open and leaves it open, which is why
        // the connection is closed and disposed explicitly after the fill.
        da.Fill(output);

        cmd.Dispose();

        //close connection
        con.Close();
        con.Dispose();

        return output;
    }

    /// <summary>
    /// Returns the PASSWORD column of the first row of the first result table for the given user,
    /// or an empty string when the query yields no table or no rows.
    /// </summary>
    public static string UserPasswordGet(string Username)
    {
        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        SqlCommand cmd = new SqlCommand(Settings.DBPasswordQuery, con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.Text;
        SqlParameter usernameParam = new SqlParameter("@Username", Username);
        cmd.Parameters.Add(usernameParam);

        //execute
        SqlDataAdapter da = new SqlDataAdapter(cmd);
        DataSet output = new DataSet();
        da.Fill(output);

        cmd.Dispose();

        //close connection
        con.Close();
        con.Dispose();

        // Both checks are needed: a query that returns no result set leaves Tables empty, and an
        // unknown user gives a table with zero rows. Either case returns "".
        if (output.Tables.Count > 0 && output.Tables[0].Rows.Count > 0)
        {
            return output.Tables[0].Rows[0]["PASSWORD"].ToString();
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Runs the configured role query with no parameters and returns the raw DataSet to the caller.
    /// </summary>
    public static DataSet LoadRoles()
    {
        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        SqlCommand cmd = new SqlCommand(Settings.DBRoleQuery, con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.Text;
        
        //execute
        SqlDataAdapter da = new SqlDataAdapter(cmd);
        DataSet output = new DataSet();
        da.Fill(output);

        cmd.Dispose();

        //close connection
        con.Close();
        con.Dispose();
        return output;
    }

    public static void UpdateRecord(string Table,string PKValue,string[] Columns,string[] Values)
    {
        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        TableConfigurationsTable tableInfo = CMSConfiguration.GetTableConfiguration(Table);
        // The procedure name is the prefix, the transformed table name without its schema, and
        // "Update"; for example, a Table of "dbo.Orders" passes "Orders" to TransformToVariable.
        SqlCommand cmd = new SqlCommand(Settings.ProcedurePrefix + Utility.TransformToVariable("",StripSchema(Table),false) + "Update", con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        string paramName = "";
        // qFields and dbTypes are used as parallel lists, so the type of qFields[j] is read from
        // dbTypes[j]. Both config strings must list their entries in the same order and number.
        string[] qFields = tableInfo.QueryFields.Split(new char[] { ',' });
        string[] dbTypes = tableInfo.DBTypes.Split(new char[] { ',' });

        //add primary key
        for(int i=0;i<qFields.Length;i++)
        {
            // Brackets are removed before matching, so "MT.[Id]" becomes "MT.Id" and matches a
            // PrimaryKey of "Id". Only the first matching field is used. If none matches, no @PK_
            // parameter is added.
            if (qFields[i].Replace("[", "").Replace("]", "").EndsWith("."+tableInfo.PrimaryKey))
            {
                paramName = Utility.TransformToVariable("",StripSchema(qFields[i]),false);
                cmd.Parameters.Add(new SqlParameter("@PK_" + paramName, PKValue));
                break;
            }
        }

        //add columns
        string FileNames = "";
        // Each requested column is paired with the first query field that names it. A column with
        // no matching field gets no parameter at all.
        for (int i = 0; i < Columns.Length; i++)
        {
            //find param in qFields
            for (int j = 0; j < qFields.Length; j++)
            {
                // Only fields that start with "MT." or "'' AS " are candidates for parameters;
                // every other entry in QueryFields is skipped.
                if (qFields[j].Trim().StartsWith("MT.") || qFields[j].Trim().StartsWith("'' AS "))
                {
                    string queryField = qFields[j].Trim().Replace("[", "").Replace("]", "");
                    // Matching on the end of the field handles both forms: "MT.Name" ends with
                    // ".Name", and "'' AS Photo" ends with " Photo".
                    if (queryField.EndsWith("."+Columns[i]) || queryField.EndsWith(" " + Columns[i]))
                    {
                        //Add Param
                        paramName = Utility.TransformToVariable("",StripSchema(qFields[j]),false);
                        // AddParameter appends the new parameter to cmd and adds any file keys it
                        // used to FileNames. PKValue is passed on so that binary columns without a
                        // new upload can keep their stored bytes.
                        AddParameter(paramName, Values[i], dbTypes[j],ref cmd,ref FileNames,Table,PKValue,Columns[i]);
                        break;
                    }
                }
            }
        }

        //execute
        cmd.ExecuteNonQuery();

        //if the fields have been updated remove the file references from the collection because the file is no longer on disk
        FileNames = FileNames.Trim(new char[] { ',' });
        // This loop only runs after ExecuteNonQuery has returned, so if the update throws, the
        // uploaded entries stay in FileCollection. An empty FileNames still splits into one empty
        // string, so Remove is called once with "".
        foreach (string fileReference in FileNames.Split(new char[] { ',' }))
        {
            ApplicationObject.FileCollection.Remove(fileReference);
        }
        cmd.Dispose();
        //close connection
        con.Close();
        con.Dispose();
    }

    /// <summary>
    /// Converts one posted text value into a typed SqlParameter named "@" + ParameterName and
    /// appends it to Command. DataType is a config type name that Utility.GetDBType maps to a
    /// DbType. When a value names an entry in ApplicationObject.FileCollection, the key is added to
    /// FileNames so the caller can drop it after the command runs.
    /// </summary>
    private static void AddParameter(string ParameterName,string ParameterValue,string DataType,ref SqlCommand Command,ref string FileNames,string Table,string PKValue,string Column)
    {
        DbType type = Utility.GetDBType(DataType);
        // "null" and "" become DBNull for most types. Binary, Guid and Boolean are left out here
        // because their cases below treat those strings in their own way, for example "" becomes
        // false for a Boolean.
        if ((ParameterValue == "null" || ParameterValue == "") && type != DbType.Binary && type != DbType.Guid && type != DbType.Boolean)
        {
            Command.Parameters.Add(new SqlParameter("@" + ParameterName,DBNull.Value));
        }
        else
        {
            //check type
            switch (type)
            {
                // The Boolean case recognises the exact lowercase strings "null", "", "false" and
                // "true".
                case DbType.Boolean:
                    switch (ParameterValue)
                    {
                        case "null":
                            Command.Parameters.Add(new SqlParameter("@" + ParameterName, DBNull.Value));
                            break;
                        case "":
                        case "false":
                            Command.Parameters.Add(new SqlParameter("@" + ParameterName, false));
                            break;
                        case "true":
                            Command.Parameters.Add(new SqlParameter("@" + ParameterName, true));
                            break;
                    }
                    break;
                // Date types arrive as a number in text form. Int64.TryParse leaves seconds at 0
                // when parsing fails, and the number is then converted by UnixTimeStampToDateTime.
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTime2:
                    long seconds = 0;
                    Int64.TryParse(ParameterValue, out seconds);
                    Command.Parameters.Add(new SqlParameter("@" + ParameterName, seconds.UnixTimeStampToDateTime()));
                    break;
                case DbType.DateTimeOffset:
                    // DateTimeOffset values arrive as "<number>|<offset>", for example "120|5"
                    // gives seconds2 = 120 and offset = 5. A value with no "|" throws at
                    // splitArray[1], and an offset that is not a number throws in Convert.ToInt32.
                    string[] splitArray = ParameterValue.Split(new char[] { '|' });
                    long seconds2 = 0;
                    Int64.TryParse(splitArray[0], out seconds2);
                    int offset = Convert.ToInt32(splitArray[1]);
                    string sOffset="";
                    // Positive offsets get an explicit sign so the parsed text carries one: 5
                    // becomes "+5", -3 stays "-3", and 0 stays "0".
                    if (offset > 0)
                    {
                        sOffset = "+" + offset;
                    }
                    else
                    {
                        sOffset = offset.ToString();
                    }
                    // offset.ToString() is never empty, so a space is always put in front, which
                    // gives text such as " +5" to append.
                    if(sOffset!=""){
                        sOffset=" " + sOffset;
                    }
                    DateTime dt2 = seconds2.UnixTimeStampToDateTime();
                    // The date is rebuilt as text (long date, time of day, offset) and read back
                    // by DateTimeOffset.Parse, so the result depends on the current culture's long
                    // date format.
                    Command.Parameters.Add(new SqlParameter("@" + ParameterName, DateTimeOffset.Parse(dt2.ToLongDateString() + " " + dt2.TimeOfDay.ToString() + sOffset)));
                    break;
                // A blank or whitespace-only Guid string becomes DBNull. Any other text is passed
                // to the Guid constructor.
                case DbType.Guid:
                    if (ParameterValue.Trim() != "")
                    {
                        Command.Parameters.Add(new SqlParameter("@" + ParameterName, new Guid(ParameterValue)));
                    }
                    else
                    {
                        Command.Parameters.Add(new SqlParameter("@" + ParameterName, DBNull.Value));
                    }
                    break;
                // Binary values are a FileCollection key, optionally prefixed with "database".
                // Substring(8) removes exactly that 8-character prefix before the lookup.
                case DbType.Binary:
                    if (ParameterValue.StartsWith("database"))
                    {
                        ParameterValue = ParameterValue.Substring(8);
                    }
                    //handle binary
                    if (ApplicationObject.FileCollection.ContainsKey(ParameterValue))
                    {
                        // A pending upload is sent as its raw bytes, and its key is recorded in
                        // FileNames for removal once the command has run.
                        Utility.FileObject resultFileObject = (Utility.FileObject)ApplicationObject.FileCollection[ParameterValue];
                        Command.Parameters.Add(new SqlParameter("@" + ParameterName, resultFileObject.FileContents));
                        //add file name to filenames
                        FileNames = FileNames + ParameterValue + ",";
                    }
                    else
                    {
                        try
                        {
                            // With no primary key there is no way to reread the stored bytes. The
                            // throw sends control to the catch below, so InsertRecord and
                            // UpdateRecordNoKey, which both pass "", always write DBNull for a
                            // binary column that has no pending upload.
                            if (PKValue == "")
                            {
                                throw new Exception("no primary key for update of binary value");
                            }
                            else
                            {
                                // An update without a new upload keeps the column's current bytes
                                // by reading them through GetBinaryFromTable and sending them
                                // back.
                                Command.Parameters.Add(new SqlParameter("@" + ParameterName, GetBinaryFromTable(Table, PKValue, Column)));
                            }
                        }
                        catch (Exception)
                        {
                            Command.Parameters.Add(new SqlParameter("@" + ParameterName, DBNull.Value));
                        }
                    }
                    break;
                // For DbType.Object, the type names geography, geometry and hierarchyid (in any
                // case) set UdtTypeName. Any other name stays a plain Object parameter.
                case DbType.Object:
                    SqlParameter p = new SqlParameter("@" + ParameterName,ParameterValue);
                    //geography
                    switch(DataType.ToLower())
                    {
                        case "geography":
                            p.UdtTypeName = "Geography";
                            break;
                        case "geometry":
                            p.UdtTypeName = "Geometry";
                            break;
                        case "hierarchyid":
                            p.UdtTypeName = "Hierarchyid";
                            break;
                        default:
                            p.DbType = DbType.Object;
                            break;
                    }
                    Command.Parameters.Add(p);
                    break;
                // For every other type, a value that is a FileCollection key is replaced by the
                // file's stored path. For example, FileName "x\a.png" with FilePath "files/" gives
                // "files/a.png". Any other value is sent as the text itself.
                default:
                    if (ApplicationObject.FileCollection.ContainsKey(ParameterValue))
                    {
                        Utility.FileObject resultFileObject = (Utility.FileObject)ApplicationObject.FileCollection[ParameterValue];
                        // LastIndexOf returns -1 when FileName has no backslash, so the +1 makes
                        // Substring start at 0 and the whole name is used.
                        Command.Parameters.Add(new SqlParameter("@" + ParameterName, resultFileObject.FilePath + resultFileObject.FileName.Substring((resultFileObject.FileName.LastIndexOf(@"\") + 1))));
                        //add file name to filenames
                        FileNames = FileNames + ParameterValue + ",";
                    }
                    else
                    {
                        Command.Parameters.Add(new SqlParameter("@" + ParameterName, ParameterValue));
                    }
                    break;
            }
        }
        // The last parameter in the collection is taken to be the one this call added. Its DbType
        // is set to the mapped type, so the DbType ADO.NET would infer from the value's CLR type
        // is not used.
        Command.Parameters[Command.Parameters.Count - 1].DbType = type;

    }

    /// <summary>
    /// Drops the named procedure on a connection the caller supplies. The caller must have opened
    /// it and stays responsible for closing it, since this method does neither.
    /// </summary>
    public static void DropProcedure(string ProcName,SqlConnection Conn)
    {
        string dropCommand = "DROP PROCEDURE " + ProcName;
        SqlCommand cmd = new SqlCommand(dropCommand, Conn);
        //set command time out
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.Text;
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Runs a configured stored procedure, taking input values from the parallel Parameters and
    /// Values arrays. It returns HTML made of a back button, any output, input-output or return
    /// values, and every result table rendered by Utility.ConvertDataTableToHTML.
    /// </summary>
    public static string ExecuteProcedure(string Procedure, string[] Parameters, string[] Values, HttpContext Ctxt)
    {
        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        // The header HTML is built first, so it appears at the top of the returned string whatever
        // the procedure returns.
        string ret = "<input type=\"button\" value=\"back\" class=\"procbutton\" onclick=\"ProcDisplay('"+Procedure+"','')\"/><div class=\"proctitle\">" + Trans.T("procedureexecuted") + "</div>";
        //get proc configuraton information
        ProcedureConfigurationsProc info = CMSConfiguration.GetProcConfiguration(Procedure);

        string FileNames = "";
        SqlCommand cmd = new SqlCommand(Procedure, con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        // Parameters are created from the procedure's configuration, not from the caller's arrays.
        // A name passed in Parameters that the config does not list is ignored.
        foreach (ProcedureConfigurationsProcParameter param in info.Parameters)
        {
            string paramName = param.Name.Trim();
            
            // Config entries whose name is blank after trimming produce no parameter.
            if (paramName != "")
            {
                object val = DBNull.Value;
                // Convert.ToInt32 returns 0 for a null Size and throws for text that is not a
                // number.
                int size = Convert.ToInt32(param.Size);
                bool isOverriden = false;
                
                //find in parameters
                for (int i = 0; i < Parameters.Length; i++)
                {
                    // Names must match exactly. The first match wins, and a configured parameter
                    // with no supplied value keeps DBNull.
                    if (Parameters[i] == paramName)
                    {
                        val = Values[i];
                        isOverriden = true;
                        break;
                    }
                }

                // GetDBType maps the config type name. As in AddParameter, the three spatial or
                // hierarchy names set UdtTypeName.
                DbType type = Utility.GetDBType(param.DataType);
                SqlParameter p = new SqlParameter(paramName, DBNull.Value);
                p.DbType = type;
                if (type == DbType.Object)
                {
                    switch (param.DataType.ToLower())
                    {
                        case "geography":
                            p.UdtTypeName = "Geography";
                            break;
                        case "geometry":
                            p.UdtTypeName = "Geometry";
                            break;
                        case "hierarchyid":
                            p.UdtTypeName = "Hierarchyid";
                            break;
                        default:
                            p.DbType = DbType.Object;
                            break;
                    }
                }
                p.Size = size;
                // The configured integer is mapped to ParameterDirection: Input, InputOutput and
                // Return each map directly, and any other value falls through to Output.
                switch ((ParamDirection)param.ParameterDirection)
                {
                    case ParamDirection.Input:
                        p.Direction = ParameterDirection.Input;
                        break;
                    case ParamDirection.InputOutput:
                        p.Direction = ParameterDirection.InputOutput;
                        break;
                    default:
                        p.Direction = ParameterDirection.Output;
                        break;
                    case ParamDirection.Return:
                        p.Direction = ParameterDirection.ReturnValue;
                        break;
                }
                // The type conversions below apply only to supplied values. A configured parameter
                // that gets no value is still added, holding DBNull.
                if (isOverriden)
                {
                    // A supplied value that is empty or null counts as omitted.
                    if (val == null || val.ToString() == "")
                    {
                        //if input parameter and has a default then use it
                        if (param.ParameterDirection == (int)ParamDirection.Input || param.ParameterDirection == (int)ParamDirection.InputOutput)
                        {
                            // An input parameter with a default is left out of the command
                            // entirely, so SQL Server uses the procedure's own default. Without a
                            // default, an empty string is sent.
                            if (Convert.ToBoolean(param.HasDefault.ToLower()))
                            {
                                continue;
                            }
                            else
                            {
                                val = "";
                            }
                        }
                    }
                    else
                    {
                        // These conversions match AddParameter's, with two differences: a Boolean
                        // string other than "null", "", "false" or "true" is kept as the original
                        // string, and Guid text is trimmed before parsing.
                        switch (type)
                        {
                            case DbType.Boolean:
                                switch (val.ToString())
                                {
                                    case "null":
                                        val = DBNull.Value;
                                        break;
                                    case "":
                                    case "false":
                                        val = false;
                                        break;
                                    case "true":
                                        val = true;
                                        break;
                                }
                                break;
                            case DbType.Date:
                            case DbType.DateTime:
                            case DbType.DateTime2:
                                // A date value that is not numeric parses as 0, and 0 is what
                                // UnixTimeStampToDateTime receives.
                                long seconds = 0;
                                Int64.TryParse(val.ToString(), out seconds);
                                val = seconds.UnixTimeStampToDateTime();
                                break;
                            // Uses the same "<number>|<offset>" format and sign handling as
                            // AddParameter; for example, "60|-2" builds its text with the offset "
                            // -2".
                            case DbType.DateTimeOffset:
                                string[] splitArray = val.ToString().Split(new char[] { '|' });
                                long seconds2 = 0;
                                Int64.TryParse(splitArray[0], out seconds2);
                                int offset = Convert.ToInt32(splitArray[1]);
                                string sOffset = "";
                                if (offset > 0)
                                {
                                    sOffset = "+" + offset;
                                }
                                else
                                {
                                    sOffset = offset.ToString();
                                }
                                if (sOffset != "")
                                {
                                    sOffset = " " + sOffset;
                                }
                                DateTime dt2 = seconds2.UnixTimeStampToDateTime();
                                val = DateTimeOffset.Parse(dt2.ToLongDateString() + " " + dt2.TimeOfDay.ToString() + sOffset);
                                break;
                            case DbType.Guid:
                                if (val.ToString().Trim() != "")
                                {
                                    val = new Guid(val.ToString().Trim());
                                }
                                else
                                {
                                    val = DBNull.Value;
                                }
                                break;
                            // Only a FileCollection key gives bytes here. There is no "database"
                            // prefix handling and no fallback read from the table, so anything
                            // else becomes DBNull.
                            case DbType.Binary:
                                //handle binary
                                if (ApplicationObject.FileCollection.ContainsKey(val.ToString()))
                                {
                                    string fileKey = val.ToString();
                                    Utility.FileObject resultFileObject = (Utility.FileObject)ApplicationObject.FileCollection[fileKey];
                                    val = resultFileObject.FileContents;
                                    //add file name to filenames
                                    FileNames = FileNames + fileKey + ",";
                                }
                                else
                                {
                                    val = DBNull.Value;
                                }
                                break;
                        }
                    }
                }
                // Output and return parameters that were not supplied keep DBNull as their initial
                // value.
                p.Value = val;
                cmd.Parameters.Add(p);
            }

        }

        //execute
        
        SqlDataAdapter da;
        DataSet output = new DataSet();
        da = new SqlDataAdapter(cmd);
        // Fill reads every result set into output. Output and return parameter values are read
        // from cmd.Parameters only after Fill has finished.
        da.Fill(output);

        //if the fields have been updated remove the file references from the collection because the file is no longer on disk
        FileNames = FileNames.Trim(new char[] { ',' });
        // Uploaded entries used by the procedure are removed only after Fill succeeds. As in the
        // update methods, an empty list still calls Remove once with "".
        foreach (string fileReference in FileNames.Split(new char[] { ',' }))
        {
            ApplicationObject.FileCollection.Remove(fileReference);
        }

        int outParameterCount = 0;
        string outputParameterHTML = "";
        // Every non-input parameter is reported, shown under its configured DisplayAs name when
        // the config lists a parameter with the same name.
        foreach (SqlParameter param in cmd.Parameters)
        {
            switch (param.Direction)
            {
                case ParameterDirection.Output:
                case ParameterDirection.InputOutput:
                case ParameterDirection.ReturnValue:
                    string paramNameDisplay = param.ParameterName;
                    foreach (ProcedureConfigurationsProcParameter p in info.Parameters)
                    {
                        if (p.Name == param.ParameterName)
                        {
                            paramNameDisplay = p.DisplayAs;
                            break;
                        }
                    }
                    // The value is HTML-encoded before it is put into the markup; DBNull renders
                    // as an empty string.
                    outputParameterHTML += "<div><b>" + paramNameDisplay + "</b> :" + HttpUtility.HtmlEncode(param.Value.ToString()) + "</div>";
                    outParameterCount++;
                    break;
            }
        }
        // The output panel is added only when at least one non-input parameter exists.
        if (outParameterCount != 0)
        {
            ret += "<div class=\"procoutputpanel\">" + Trans.T("outputparameters") + ":";
            ret += "<div class=\"procoutput\">";
            ret += outputParameterHTML;
            ret += "</div></div>";
        }

        // Each result table is rendered in order and followed by two line breaks, so an empty
        // table still adds markup.
        foreach (System.Data.DataTable dt in output.Tables)
        {
            ret += Utility.ConvertDataTableToHTML(dt, Ctxt) + "<br/><br/>";
        }

        cmd.Dispose();
        //close connection
        con.Close();
        con.Dispose();

        return ret;

    }

    /// <summary>
    /// Runs the given SQL text as-is and returns each result table as HTML. When no result set
    /// comes back at all, for example from a plain UPDATE, it returns the translated
    /// "commandcompleted" message instead.
    /// </summary>
    public static string ExecuteQuery(string Query, HttpContext Ctxt)
    {
        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        string ret = "";
        SqlCommand cmd = new SqlCommand(Query, con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.Text;

        //execute

        SqlDataAdapter da;
        DataSet output = new DataSet();
        da = new SqlDataAdapter(cmd);
        // If Fill fails, the connection is disposed before the exception is rethrown. The bare
        // throw keeps the original stack trace.
        try
        {
            da.Fill(output);
        }
        catch
        {
            con.Dispose();
            throw;
        }

        int outParameterCount = 0;
        string outputParameterHTML = "";
        foreach (SqlParameter param in cmd.Parameters)
        {
            switch (param.Direction)
            {
                case ParameterDirection.Output:
                case ParameterDirection.InputOutput:
                case ParameterDirection.ReturnValue:
                    outputParameterHTML += "<div><b>" + param.ParameterName + "</b> :" + param.Value.ToString() + "</div>";
                    outParameterCount++;
                    break;
            }
        }
        if (outParameterCount != 0)
        {
            ret += "<div class=\"procoutputpanel\">" + Trans.T("outputparameters") + ":";
            ret += "<div class=\"procoutput\">";
            ret += outputParameterHTML;
            ret += "</div></div>";
        }

        foreach (System.Data.DataTable dt in output.Tables)
        {
            ret += Utility.ConvertDataTableToHTML(dt, Ctxt) + "<br/><br/>";
        }
        // ret is empty only when output has no tables, because each rendered table adds
        // "<br/><br/>" even when it has no rows.
        if (ret.Trim() == "")
        {
            ret = Trans.T("commandcompleted");
        }
        cmd.Dispose();
        //close connection
        con.Close();
        con.Dispose();
        return ret;

    }

    /// <summary>
    /// Returns the stored SQL text of the module (a procedure, view, function or trigger) that has
    /// the given schema and name, or the translated "noresults" message when no module matches.
    /// </summary>
    public static string GetDefinition(string Schema, string ObjectName)
    {
        string ret = "";

        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();
        // The schema name is resolved with SCHEMA_ID, so an unknown schema yields NULL, no row
        // matches, and the method returns "noresults".
        string cmdText = "SELECT m.definition FROM sys.sql_modules AS m INNER JOIN sys.objects AS o ON m.object_id = o.object_id WHERE (o.schema_id = SCHEMA_ID(@Schema)) AND (o.name = @ObjectName)";
        SqlCommand cmd = new SqlCommand(cmdText, con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.Text;
        // Null arguments become "" because ADO.NET sends no value for a parameter whose Value is
        // null.
        cmd.Parameters.Add(new SqlParameter("@Schema", Schema ?? ""));
        cmd.Parameters.Add(new SqlParameter("@ObjectName", ObjectName ?? ""));

        //execute
        SqlDataAdapter da;
        DataSet output = new DataSet();
        da = new SqlDataAdapter(cmd);
        da.Fill(output);

        cmd.Dispose();
        //close connection
        con.Close();
        con.Dispose();
        // Column 0 of the first row is m.definition, the only selected column.
        if (output.Tables.Count > 0 && output.Tables[0].Rows.Count > 0)
        {
            return output.Tables[0].Rows[0][0].ToString();
        }
        else
        {
            return Trans.T("noresults");
        }
    }

    public static void UpdateRecordNoKey(string Table, string WHERE, string[] Columns, string[] Values)
    {
        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        TableConfigurationsTable tableInfo = CMSConfiguration.GetTableConfiguration(Table);
        SqlCommand cmd = new SqlCommand(Settings.ProcedurePrefix + Utility.TransformToVariable("", StripSchema(Table), false) + "Update", con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        string[] qFields = tableInfo.QueryFields.Split(new char[] { ',' });
        string[] dbTypes = tableInfo.DBTypes.Split(new char[] { ',' });

        //add where parameter for each where key
        string paramName = "";
        // If no row is found, the method disposes the connection and throws the translated
        // "rownotfound" message. When several rows are returned, only the first one is used.
        DataTable dt = TableRowGetNoKey(Table, WHERE);
        if (dt.Rows.Count == 0)
        {
            con.Dispose();
            throw new Exception(Trans.T("rownotfound"));
        }
        DataRow row = dt.Rows[0];
        // One @WHERE_ parameter is added for each "MT." field, taking its value from the fetched
        // row.
        for(int i=0;i<qFields.Length;i++)
        {
            if (qFields[i].Trim().StartsWith("MT."))
            {
                // Substring(3) drops "MT." and the brackets are then removed, so "MT.[Name]" gives
                // the DataRow column "Name".
                string columnName = qFields[i].Trim().Substring(3);
                columnName=columnName.Replace("[", "").Replace("]", "");
                // Large text and binary types get no @WHERE_ parameter; every other type passes
                // its current value.
                switch(dbTypes[i].ToLower())
                {
                    case "text":
                    case "image":
                    case "ntext":
                    case "binary":
                    case "varbinary":
                    case "varbinarymax":
                        //do nothing
                        break;
                    default:
                        paramName = Utility.TransformToVariable("", StripSchema(qFields[i]), false);
                        cmd.Parameters.Add(new SqlParameter("@WHERE_" + paramName,row[columnName]));
                        break;
                }
            }
        }

        //add columns
        string FileNames = "";
        for (int i = 0; i < Columns.Length; i++)
        {
            //find param in qFields
            for (int j = 0; j < qFields.Length; j++)
            {
                if (qFields[j].Trim().StartsWith("MT.") || qFields[j].Trim().StartsWith("'' AS "))
                {
                    string queryField = qFields[j].Trim().Replace("[", "").Replace("]", "");
                    if (queryField.EndsWith("." + Columns[i]) || queryField.EndsWith(" " + Columns[i]))
                    {
                        //Add Param
                        paramName = Utility.TransformToVariable("", StripSchema(qFields[j]), false);
                        // The primary key value is "", so a binary column with no pending upload
                        // is written as DBNull (see AddParameter).
                        AddParameter(paramName, Values[i], dbTypes[j],ref cmd,ref FileNames,Table,"",Columns[i]);
                        break;
                    }
                }
            }

        }

        //execute
        cmd.ExecuteNonQuery();

        //if the fields have been updated remove the file references from the collection because the file is no longer on disk
        FileNames = FileNames.Trim(new char[] { ',' });
        foreach (string fileReference in FileNames.Split(new char[] { ',' }))
        {
            ApplicationObject.FileCollection.Remove(fileReference);
        }

        cmd.Dispose();

        //close connection
        con.Close();
        con.Dispose();

    }

    /// <summary>
    /// Inserts a row through the table's generated Insert procedure, building parameters from
    /// Columns and Values in the same way as UpdateRecord. Because there is no primary key value, a
    /// binary column with no pending upload is sent as DBNull.
    /// </summary>
    public static void InsertRecord(string Table, string[] Columns, string[] Values)
    {

        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        TableConfigurationsTable tableInfo = CMSConfiguration.GetTableConfiguration(Table);
        // The procedure name is the prefix, the transformed table name without its schema, and
        // "Insert".
        SqlCommand cmd = new SqlCommand(Settings.ProcedurePrefix  + Utility.TransformToVariable("",StripSchema(Table),false) + "Insert", con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        string[] qFields = tableInfo.QueryFields.Split(new char[] { ',' });
        string[] dbTypes = tableInfo.DBTypes.Split(new char[] { ',' });

        //add columns
        string FileNames = "";
        string paramName = "";
        for (int i = 0; i < Columns.Length; i++)
        {
            //find param in qFields
            for (int j = 0; j < qFields.Length; j++)
            {
                if (qFields[j].Trim().StartsWith("MT.") || qFields[j].Trim().StartsWith("'' AS "))
                {
                    string queryField = qFields[j].Trim().Replace("[", "").Replace("]", "");
                    if (queryField.EndsWith("." + Columns[i]) || queryField.EndsWith(" " + Columns[i]))
                    {
                        //Add Param
                        paramName = Utility.TransformToVariable("", StripSchema(qFields[j]), false);
                        // This inner loop has no break, so a column that matches several query
                        // fields adds one parameter for each of them.
                        AddParameter(paramName, Values[i], dbTypes[j],ref cmd,ref FileNames,Table,"",Columns[i]);
                    }
                }
            }

        }
        //execute
        cmd.ExecuteNonQuery();

        cmd.Dispose();

        //close connection
        con.Close();
        con.Dispose();

        //if the fields have been updated remove the file references from the collection because the file is no longer on disk
        FileNames = FileNames.Trim(new char[] { ',' });
        // Here the upload keys are removed after the connection is closed, but still only when
        // ExecuteNonQuery has succeeded.
        foreach (string fileReference in FileNames.Split(new char[] { ',' }))
        {
            ApplicationObject.FileCollection.Remove(fileReference);
        }

    }

    /// <summary>
    /// Returns the text after the last dot, or the whole string when it has no dot: "dbo.Orders"
    /// gives "Orders", "a.b.c" gives "c", and "Orders" is returned unchanged.
    /// </summary>
    public static string StripSchema(string s)
    {
        if (s.IndexOf(".") != -1)
        {
            s = s.Substring(s.LastIndexOf(".") + 1);
        }
        return s;
    }

    /// <summary>
    /// Calls the generic delete procedure with the table name, the configured primary key column
    /// and PKValues, passed as one string exactly as received.
    /// </summary>
    public static void DeleteFromTable(string Table,string PKValues)
    {
        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        TableConfigurationsTable tableInfo = CMSConfiguration.GetTableConfiguration(Table);
        // Unlike insert and update, which call per-table procedures, every delete by key uses the
        // same shared procedure.
        SqlCommand cmd = new SqlCommand(Settings.ProcedurePrefix  + "GenericDelete", con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.Add(new SqlParameter("@Table", Table));
        cmd.Parameters.Add(new SqlParameter("@PK", tableInfo.PrimaryKey));
        cmd.Parameters.Add(new SqlParameter("@PKValues", PKValues));
        cmd.ExecuteNonQuery();

        cmd.Dispose();
        //close connection
        con.Close();
        con.Dispose();

    }

    /// <summary>
    /// Deletes through the generic no-key procedure, but first counts the rows that WHERE matches
    /// and refuses when there is more than one.
    /// </summary>
    public static void DeleteFromTableNoKey(string Table, string WHERE)
    {
        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        //check how many rows will be deleted, if more than 1 reject
        int rows = 0;
        // TableGetNoKey is asked for the first page of 10 rows. Only the total reported through
        // its out parameter decides whether the delete goes ahead.
        DataTable dt = TableGetNoKey(Table, "", WHERE, 0, 10, out rows);
        // A total of 2 or more disposes the connection and throws "multiplerowerror". A total of 0
        // or 1 still runs the delete.
        if (rows > 1)
        {
            con.Dispose();
            throw new Exception(Trans.T("multiplerowerror"));
        }
        else
        {
            //get where string
            TableConfigurationsTable tableInfo = CMSConfiguration.GetTableConfiguration(Table);
            SqlCommand cmd = new SqlCommand(Settings.ProcedurePrefix + "GenericDeleteNoKey", con);
            cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@Table", Table));
            cmd.Parameters.Add(new SqlParameter("@WHERE", WHERE));
            cmd.ExecuteNonQuery();

            cmd.Dispose();
        }
        //close connection
        con.Close();
        con.Dispose();
    }

    /// <summary>
    /// Sends Table and WHERE to the same no-key delete procedure without the row-count check that
    /// DeleteFromTableNoKey does first.
    /// </summary>
    public static void DeleteAllFromTableNoKey(string Table, string WHERE)
    {
        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        //get where string
        TableConfigurationsTable tableInfo = CMSConfiguration.GetTableConfiguration(Table);
        SqlCommand cmd = new SqlCommand(Settings.ProcedurePrefix + "GenericDeleteNoKey", con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.Add(new SqlParameter("@Table", Table));
        cmd.Parameters.Add(new SqlParameter("@WHERE", WHERE));
        cmd.ExecuteNonQuery();

        cmd.Dispose();
        //close connection

        con.Close();
        con.Dispose();
    }

    /// <summary>
    /// Reads one binary cell through the CellServer procedure, identified by the table's configured
    /// primary key column, the key value and the column name. It returns null when the result can't
    /// be read as a byte array.
    /// </summary>
    public static byte[] GetBinaryFromTable(string Table,string PKValue,string Column)
    {
        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        //get info about table in config file
        TableConfigurationsTable info = CMSConfiguration.GetTableConfiguration(Table);

        SqlCommand cmd = new SqlCommand(Settings.ProcedurePrefix + "CellServer", con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.Add(new SqlParameter("@Table", Table));
        cmd.Parameters.Add(new SqlParameter("@PK", info.PrimaryKey));
        cmd.Parameters.Add(new SqlParameter("@PKValue", PKValue));
        cmd.Parameters.Add(new SqlParameter("@Column", Column));

        SqlDataAdapter da = new SqlDataAdapter(cmd);
        DataSet output = new DataSet();
        da.Fill(output);
        byte[] ret = null;
        // Any failure here returns null instead of throwing: no result table, no row, or a DBNull
        // or non-binary value that fails the byte[] cast.
        try
        {
            ret = (byte[])output.Tables[0].Rows[0][0];
        }
        catch (Exception)
        {
        }

        cmd.Dispose();
        //close connection
        con.Close();
        con.Dispose();

        return ret;
    }

    /// <summary>
    /// Reads one binary cell through the CellServerNoKey procedure, using a WHERE string in place
    /// of a primary key.
    /// </summary>
    public static byte[] GetBinaryFromTableNoKey(string Table, string WHERE, string Column)
    {
        //create connection
        SqlConnection con = new SqlConnection(Settings.SQLConnectionString);
        con.Open();

        //get info about table in config file
        TableConfigurationsTable info = CMSConfiguration.GetTableConfiguration(Table);

        SqlCommand cmd = new SqlCommand(Settings.ProcedurePrefix + "CellServerNoKey", con);
        cmd.CommandTimeout = Settings.SQLServerCommandTimeOut;
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.Add(new SqlParameter("@Table", Table));
        cmd.Parameters.Add(new SqlParameter("@WHERE", WHERE));
        cmd.Parameters.Add(new SqlParameter("@Column", Column));

        SqlDataAdapter da = new SqlDataAdapter(cmd);
        DataSet output = new DataSet();
        da.Fill(output);
        // Unlike GetBinaryFromTable, an empty result throws the translated "rownotfound" message
        // after disposing the command and connection. A found row whose cell is DBNull still
        // returns null.
        if (output.Tables[0].Rows.Count == 0)
        {
            cmd.Dispose();
            con.Dispose();
            throw new Exception(Trans.T("rownotfound"));
        }
        byte[] ret = null;
        try
        {
            ret = (byte[])output.Tables[0].Rows[0][0];
        }
        catch (Exception)
        {
        }

        cmd.Dispose();
        //close connection
        con.Close();
        con.Dispose();
        
        return ret;
    }

    /// <summary>
    /// The parameterless constructor gives a writable DateTimeFormatInfo that does not depend on
    /// any culture, shared by the whole class.
    /// </summary>
    public static System.Globalization.DateTimeFormatInfo DTFI = new System.Globalization.DateTimeFormatInfo();

    /// <summary>
    /// Returns one page of a lookup list for a configured table or view, selecting the key column,
    /// KeyField and DisplayField through PagerGet. The total number of matching rows is returned
    /// through TotalRows.
    /// </summary>
    public static DataTable LookupTableGet(string Table, string KeyField, string DisplayField,int PageNumber,int PageSize,string WHERE,out int TotalRows)
    {
        //set tables to query
        var tableDef = CMSConfiguration.TableConfigurations.Table.Where(p => p.TableName == Table).FirstOrDefault();
        // A blank configured primary key falls back to KeyField. For example, PrimaryKey "Id",
        // KeyField "Code" and DisplayField "Name" select "MT.[Id],MT.[Code],MT.[Name]". Views have
        // no primary key, so KeyField is selected twice, which keeps the same three-column shape.
        if (tableDef != null)
        {
            //get tables, fields and primary key
            string primaryKey = tableDef.PrimaryKey.Trim() == "" ? KeyField : tableDef.PrimaryKey;
            return PagerGet(Table, tableDef.QueryTables, "MT.[" + primaryKey + "],MT.[" + KeyField + "],MT.[" + DisplayField + "]", primaryKey, "MT.[" + DisplayField + "]", WHERE, PageNumber, PageSize, out TotalRows);
        }
        else
        {
            //it is a view
            var viewDef = CMSConfiguration.ViewConfigurations.View.Where(p => p.ViewName == Table).FirstOrDefault();

            //get tables, fields and primary key
            return PagerGet(Table, viewDef.QueryTables, "MT.[" + KeyField + "],MT.[" + KeyField + "],MT.[" + DisplayField + "]", KeyField, "MT.[" + DisplayField + "]", WHERE, PageNumber, PageSize, out TotalRows);
        }
    }

}
