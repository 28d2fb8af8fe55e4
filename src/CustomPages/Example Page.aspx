<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>Example Page</title><link href="../css/styles/default.css" rel="stylesheet" type="text/css" /></head>
<body style="padding:12px">
<h2>Example page</h2>
<p>This is a page of your own. Put .aspx or .html pages in the CustomPages folder of the site: they appear in the menu under Pages, and an administrator chooses which roles may open them.</p>
<p>Signed in as <b><%: SessionObject.User.Username %></b>, at <%= DateTime.Now.ToString("yyyy-MM-dd HH:mm") %> (server time).</p>
</body>
</html>
