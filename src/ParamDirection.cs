/*
 * Names parameter directions, numbered implicitly from zero in the order declared.
 */
using System.Web;
using System.Web.Mail;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.IO.Compression;

public enum ParamDirection
{
    /// <summary>
    /// Unknown is zero, so it is the enum's default value.
    /// </summary>
    Unknown,
    Input,
    InputOutput,
    Result,
    Output,
    Return
}
