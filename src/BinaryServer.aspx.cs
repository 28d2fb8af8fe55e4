/*
 * Serves binary content to logged-in users: a stored image or file from a database column, a file
 * from the site's folder, or one page of a table or view exported as CSV or Excel. Page_Load picks
 * the path from the ServeType query value, which defaults to Image, and SendImage or ExportData
 * then writes straight to the unbuffered response. Both methods check the session user's roles
 * against the table or view permissions before reading any data. Any exception, including the
 * Permission Denied ones thrown here, is caught and swallowed, and the response is ended.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Drawing;
using System.Net.Mail;
using System.Drawing.Imaging;

public partial class BinaryServer : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // A request without a logged-in session gets an empty response, because Response.End stops
        // the page before any data is read.
        if (!SessionObject.LoggedIn)
        {
            Response.End();
        }
        try
        {
            // With buffering off, output goes to the client as it is written instead of being held
            // until the page ends.
            Response.Buffer = false;
            // ScriptTimeout is in seconds, so long transfers get a large allowance before the
            // request is aborted.
            Server.ScriptTimeout = 30000;
            string ServeType = "Image";
            if (Request.QueryString["ServeType"] != null)
            {
                ServeType = Request.QueryString["ServeType"].ToString();
            }
            // An unknown ServeType falls through to default and ends the response with no content.
            switch (ServeType)
            {
                case "Image":
                    SendImage();
                    break;
                case "csv":
                case "xls":
                    ExportData(ServeType);
                    break;
                default:
                    break;
            }
        }
        catch (Exception)
        { }
        Response.End();
    }

    private void SendImage()
    {
        // With tbl given, the content comes from a database row, where pk selects the row and col
        // the column; without tbl, path names a file under the site folder.
        if (Request.QueryString["tbl"] != null)
        {
            string TableName = Request.QueryString["tbl"].ToString();
            string PrimaryKey = Request.QueryString["pk"].ToString();
            string Column = Request.QueryString["col"].ToString();
            string ColumnType = Request.QueryString["type"].ToLower();
            // Permission is looked up per table for the user's roles, and reading a column needs
            // only View.
            CMSConfiguration.TablePermission Permission = CMSConfiguration.GetTablePermissions(TableName, SessionObject.User.Roles);
            if (!Permission.View)
            {
                throw new Exception("Permission Denied");
            }
            byte[] Contents = SQLCMSDA.GetBinaryFromTable(TableName, PrimaryKey, Column);
            // type=image re-encodes the bytes as JPEG, optionally shrunk, while any other type
            // sends the raw bytes as a download.
            if (ColumnType == "image")
            {
                System.Drawing.Bitmap Image;
                // Null or empty column content is replaced by the placeholder image from the img
                // folder, and no thumbnail is made of the placeholder.
                if (Contents == null || Contents.Length == 0)
                {
                    Contents = File.ReadAllBytes(ApplicationObject.WebDirectory + "\\img\\noimage.jpg");
                    Image = new Bitmap(new MemoryStream(Contents));
                }
                else
                {
                    Image = new Bitmap(new MemoryStream(Contents));
                    // thumb must parse as a boolean; when it is true, width and height give the
                    // box the thumbnail must fit in.
                    if (Convert.ToBoolean(Request.QueryString["thumb"].ToLower()))
                    {
                        int maxWidth = Convert.ToInt32(Request.QueryString["width"]);
                        int maxHeight = Convert.ToInt32(Request.QueryString["height"]);
                        int NewWidth = maxWidth;
                        int NewHeight = maxHeight;
                        // A bound of zero or less, or one larger than the image, leaves that side
                        // at the image's own size, so images are never enlarged.
                        if (Image.Width < maxWidth || maxWidth <= 0)
                        {
                            NewWidth = Image.Width;
                        }
                        if (Image.Height < maxHeight || maxHeight <= 0)
                        {
                            NewHeight = Image.Height;
                        }
                        // keep the picture's proportions within the bounds
                        NewWidth = Math.Max(1, Math.Min(NewWidth, Image.Width * NewHeight / Image.Height));
                        // Example: an 800x600 image with bounds 200x200 gives NewWidth = min(200,
                        // 800*200/600 = 266) = 200, then NewHeight = min(200, 600*200/800 = 150) =
                        // 150, so the result is 200x150; Math.Max keeps each side at least 1
                        // pixel.
                        NewHeight = Math.Max(1, Math.Min(NewHeight, Image.Height * NewWidth / Image.Width));

                        // The original bitmap is disposed once the thumbnail exists, and Image
                        // then points to the thumbnail, so the single Dispose after saving frees
                        // whichever bitmap was sent.
                        Bitmap Thumbnail = (Bitmap)Image.GetThumbnailImage(NewWidth, NewHeight, null, IntPtr.Zero);
                        Image.Dispose();
                        Image = Thumbnail;
                    }
                }
                Response.ContentType = "image/jpeg";
                // The JPEG is written straight to the output stream, and no Content-Length is set
                // on this path.
                Image.Save(HttpContext.Current.Response.OutputStream, ImageFormat.Jpeg);
                Image.Dispose();
            }
            else
            {
                // Non-image content is sent as an attachment, with its content type and file name
                // taken from the mimetype and filename query values.
                Response.AddHeader("Content-Length", Contents.Length.ToString());
                Response.ContentType = Request.QueryString["mimetype"].ToString();
                Response.AddHeader("Content-Disposition", "attachment; filename=" + Request.QueryString["filename"].ToString());
                Response.BinaryWrite(Contents);
            }

        }
        else
        {
            // GetFullPath normalizes the mapped path and resolves any .. segments, so the prefix
            // check below tests where the file really is.
            string FilePath = System.IO.Path.GetFullPath(Server.MapPath(Request.QueryString["path"].ToString()).Replace('\\', '/'));
            // The lowercased root ends in a separator, so a sibling folder whose name only starts
            // with the root's name fails the test; for example, a root of C:\site\ rejects
            // C:\site2\a.jpg.
            string WebRoot = System.IO.Path.GetFullPath(ApplicationObject.WebDirectory).TrimEnd('/', '\\').ToLower() + System.IO.Path.DirectorySeparatorChar;
            // a file of the site, and none that the web server refuses to serve: its settings (.config) and code (.cs)
            if (!FilePath.ToLower().StartsWith(WebRoot) || FilePath.ToLower().EndsWith(".config") || FilePath.ToLower().EndsWith(".cs"))
            {
                throw new Exception("Permission Denied");
            }
            // From here the file branch repeats the database branch: either image re-encoding with
            // placeholder and thumbnail, or a raw download.
            string ColumnType = Request.QueryString["type"].ToLower();
            byte[] Contents = File.ReadAllBytes(FilePath);
            if (ColumnType == "image")
            {
                System.Drawing.Bitmap Image;
                // An empty file is served as the placeholder image, and no thumbnail is made of
                // it.
                if (Contents == null || Contents.Length == 0)
                {
                    Contents = File.ReadAllBytes(ApplicationObject.WebDirectory + "\\img\\noimage.jpg");
                    Image = new Bitmap(new MemoryStream(Contents));
                }
                else
                {
                    Image = new Bitmap(new MemoryStream(Contents));
                    if (Convert.ToBoolean(Request.QueryString["thumb"].ToLower()))
                    {
                        int maxWidth = Convert.ToInt32(Request.QueryString["width"]);
                        int maxHeight = Convert.ToInt32(Request.QueryString["height"]);
                        int NewWidth = maxWidth;
                        int NewHeight = maxHeight;
                        // The same fitting rules as the database branch apply: a non-positive or
                        // oversized bound leaves that side unchanged.
                        if (Image.Width < maxWidth || maxWidth <= 0)
                        {
                            NewWidth = Image.Width;
                        }
                        if (Image.Height < maxHeight || maxHeight <= 0)
                        {
                            NewHeight = Image.Height;
                        }
                        // keep the picture's proportions within the bounds
                        NewWidth = Math.Max(1, Math.Min(NewWidth, Image.Width * NewHeight / Image.Height));
                        NewHeight = Math.Max(1, Math.Min(NewHeight, Image.Height * NewWidth / Image.Width));

                        Bitmap Thumbnail = (Bitmap)Image.GetThumbnailImage(NewWidth, NewHeight, null, IntPtr.Zero);
                        Image.Dispose();
                        Image = Thumbnail;
                    }
                }
                Response.ContentType = "image/jpeg";
                Image.Save(HttpContext.Current.Response.OutputStream, ImageFormat.Jpeg);
                Image.Dispose();
            }
            else
            {
                // The file bytes are sent as a download, named and typed by the filename and
                // mimetype query values.
                Response.AddHeader("Content-Length", Contents.Length.ToString());
                Response.ContentType = Request.QueryString["mimetype"].ToString();
                Response.AddHeader("Content-Disposition", "attachment; filename=" + Request.QueryString["filename"].ToString());
                Response.BinaryWrite(Contents);
            }
        }
        // Flush pushes out any remaining output before Page_Load ends the response.
        Response.Flush();
    }

    /// <summary>
    /// Exports one page of a table or view, applying the caller's sort and filter; Format is the
    /// csv or xls value passed on from ServeType.
    /// </summary>
    private void ExportData(string Format)
    {
        // All six query values are required, and a missing one throws, which through Page_Load's
        // catch ends in an empty response.
        string ObjectName = Request.QueryString["ObjectName"].ToString();
        string Sort = Request.QueryString["Sort"].ToString();
        string Filter = Request.QueryString["Filter"].ToString();
        int PageNumber = Convert.ToInt32(Request.QueryString["PageNumber"].ToString());
        int PageSize = Convert.ToInt32(Request.QueryString["PageSize"].ToString());
        // Only the value 1 selects view permissions and the view query; any other value treats
        // ObjectName as a table.
        bool IsView = (Request.QueryString["IsView"].ToString() == "1");
        System.Data.DataTable Result;
        if (!IsView)
        {
            CMSConfiguration.TablePermission Permission = CMSConfiguration.GetTablePermissions(ObjectName, SessionObject.User.Roles);
            if (!Permission.View)
            {
                throw new Exception("Permission Denied");
            }
            TableConfigurationsTable TableConfig = CMSConfiguration.GetTableConfiguration(ObjectName);
            int RecordCount = 0;
            // A table with no configured primary key is read through the query for tables without
            // a key.
            if (TableConfig.PrimaryKey != "")
            {
                // Invoke data access layer method
                Result = SQLCMSDA.TableGet(ObjectName, Sort, Filter, PageNumber, PageSize, out RecordCount);
            }
            else
            { // No Key - Cannot Edit
                Result = SQLCMSDA.TableGetNoKey(ObjectName, Sort, Filter, PageNumber, PageSize, out RecordCount);
            }
        }
        else
        {
            CMSConfiguration.ViewPermission VPermission = CMSConfiguration.GetViewPermissions(ObjectName, SessionObject.User.Roles);
            if (!VPermission.View)
            {
                throw new Exception("Permission Denied");
            }
            CMSConfiguration.GetViewConfiguration(ObjectName);
            int RecordCount = 0;
            Result = SQLCMSDA.ViewGet(ObjectName, Sort, Filter, PageNumber, PageSize, out RecordCount);
        }

        // The format defaults to CSV and switches to Excel only for xls; Result.Copy() hands
        // Export a separate table with the same schema and rows.
        Export Exp = new Export("Web");
        Export.ExportFormat FileFormat = Export.ExportFormat.CSV;
        if (Format == "xls")
        {
            FileFormat = Export.ExportFormat.Excel;
        }
        Exp.ExportDetails(Result.Copy(), FileFormat, "Results." + Format);
        // The export is logged as reporting_export under the user's name and the object name after
        // the file has been written.
        CMSConfiguration.LogAction(SessionObject.User.Username, "reporting_export", ObjectName, HttpContext.Current);

    }
    
}
