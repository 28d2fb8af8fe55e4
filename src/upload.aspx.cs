/*
 * Receives a file upload from a logged-in user and stores the first posted file in the
 * application-wide file table under its client file name. Unless Path is database, it also writes
 * the file into that folder of the site. Failures are mailed to the admin through Mailer instead
 * of being shown.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;

public partial class upload : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // A request without a logged-in session ends here with an empty response.
        if (!SessionObject.LoggedIn)
        {
            Response.End();
        }
        try
        {
            string Path = "";
            if (Request.QueryString["Path"] != null)
            {
                Path = Request.QueryString["Path"].ToString();
            }
            // Test to make sure a file was sent
            if (Request.Files.Count > 0)
            {
                // Capture part of the raw file
                HttpPostedFile iFile = Request.Files[0];
                // Only the first posted file is handled, and its whole stream is read into memory.
                Utility.FileObject FileObj = new Utility.FileObject();
                FileObj.FileName = iFile.FileName;
                FileObj.FilePath = Path;
                FileObj.FileContents = new byte[iFile.InputStream.Length];
                iFile.InputStream.Read(FileObj.FileContents, 0, (int)iFile.InputStream.Length);
                FileObj.CreatedDate = DateTime.Now;
                // A later upload with the same file name replaces the earlier entry.
                if (ApplicationObject.FileCollection.Contains(iFile.FileName))
                {
                    ApplicationObject.FileCollection[iFile.FileName] = FileObj;
                }
                else
                {
                    ApplicationObject.FileCollection.Add(iFile.FileName, FileObj);
                }
                // A Path of database keeps the file only in the application table, with nothing
                // written to disk.
                if (Path.ToLower() != "database")
                {
                    string ServerPath = HttpContext.Current.Server.MapPath(Path);
                    // Only the part after the last backslash is kept, so a full client path such
                    // as C:\docs\a.png becomes a.png.
                    string FilePath = System.IO.Path.GetFullPath((ServerPath + "\\" + FileObj.FileName.Substring(FileObj.FileName.LastIndexOf("\\") + 1)).Replace('\\', '/'));
                    // Ending the root in a separator stops a sibling folder whose name only starts
                    // with the root's name from passing the prefix test.
                    string WebRoot = System.IO.Path.GetFullPath(ApplicationObject.WebDirectory).TrimEnd('/', '\\').ToLower() + System.IO.Path.DirectorySeparatorChar;
                    // into a folder of the site, but not among its settings (XML) or code (bin), and no file that the server runs or reads as settings
                    if (!FilePath.ToLower().StartsWith(WebRoot) || FilePath.ToLower().StartsWith(WebRoot + "xml" + System.IO.Path.DirectorySeparatorChar) || FilePath.ToLower().StartsWith(WebRoot + "bin" + System.IO.Path.DirectorySeparatorChar)
                        || System.Text.RegularExpressions.Regex.IsMatch(FilePath.ToLower(), @"\.(aspx|asmx|ashx|asax|ascx|master|config)$"))
                    {
                        throw new Exception("Permission Denied");
                    }
                    // CreateNew throws when the file already exists, so an existing file is never
                    // overwritten and the error goes to the catch.
                    using (FileStream fs = new FileStream(FilePath, FileMode.CreateNew))
                    {
                        BinaryWriter bw = new BinaryWriter(fs);
                        bw.Write(FileObj.FileContents);
                        bw.Close();
                    }
                }
            }
            // Uploaded is written even when no file was posted.
            Response.Write("Uploaded");
        }
        catch (Exception ex)
        {
            SendError(ex);
        }
        Response.End();
    }

    public void SendError(Exception ex)
    {
        Mailer.SendError(ex, HttpContext.Current);
    }
}
