<%@ Page Language="C#" Inherits="_Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>SQLCMS</title>
<script type="text/javascript" src="GetSettings.aspx?translations"></script>
<script type="text/javascript" src="JS/common.js"></script>
<script type="text/javascript" src="JS/cms.js"></script>
</head>
<body>
<div id="header"><span id="headtitle"><%= WelcomeMessage %></span><span id="headlinks"><a id="lnkAdmin" href="Admin/admin.aspx"></a> <a id="lnkLogout" href="Login.aspx?task=logout"></a></span></div>
<div id="menu"></div>
<div id="main"></div>
<div id="dialogback"><div id="dialog"></div></div>
<script type="text/javascript" src="GetSettings.aspx"></script>
<script type="text/javascript">Init();</script>
</body>
</html>
