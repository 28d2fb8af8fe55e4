// Stand-in for the outside export library that the site's BinaryServer uses: a plain
// replacement that writes a DataTable to the current web response as a CSV file or as a
// sheet that Excel opens (SpreadsheetML).
using System.Data;
using System.Security;
using System.Text;
using System.Web;

public class Export
{
    public enum ExportFormat { CSV, Excel }

    public Export(string Application) { }

    public void ExportDetails(DataTable DetailsTable, ExportFormat FormatType, string FileName)
    {
        StringBuilder sb = new StringBuilder();
        if (FormatType == ExportFormat.CSV)
        {
            foreach (DataColumn c in DetailsTable.Columns) sb.Append(c.Ordinal > 0 ? "," : "").Append(Csv(c.ColumnName));
            sb.Append("\r\n");
            foreach (DataRow r in DetailsTable.Rows)
            {
                for (int i = 0; i < DetailsTable.Columns.Count; i++) sb.Append(i > 0 ? "," : "").Append(Csv(r[i].ToString()));
                sb.Append("\r\n");
            }
        }
        else
        {
            sb.Append("<?xml version=\"1.0\"?>\r\n<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Worksheet ss:Name=\"Sheet1\"><Table>");
            sb.Append("<Row>");
            foreach (DataColumn c in DetailsTable.Columns) sb.Append(Cell(c.ColumnName, false));
            sb.Append("</Row>");
            foreach (DataRow r in DetailsTable.Rows)
            {
                sb.Append("<Row>");
                foreach (DataColumn c in DetailsTable.Columns)
                    sb.Append(Cell(r[c].ToString(), r[c] is int || r[c] is long || r[c] is short || r[c] is decimal || r[c] is double || r[c] is float));
                sb.Append("</Row>");
            }
            sb.Append("</Table></Worksheet></Workbook>");
        }
        HttpResponse Response = HttpContext.Current.Response;
        Response.Clear();
        Response.ContentType = FormatType == ExportFormat.CSV ? "text/csv" : "application/vnd.ms-excel";
        Response.AddHeader("Content-Disposition", "attachment; filename=" + FileName);
        Response.ContentEncoding = Encoding.UTF8;
        Response.Write(sb.ToString());
        Response.Flush();
    }

    static string Csv(string Value)
    {
        return Value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) == -1 ? Value : "\"" + Value.Replace("\"", "\"\"") + "\"";
    }

    static string Cell(string Value, bool Number)
    {
        return "<Cell><Data ss:Type=\"" + (Number ? "Number" : "String") + "\">" + SecurityElement.Escape(Value) + "</Data></Cell>";
    }
}
