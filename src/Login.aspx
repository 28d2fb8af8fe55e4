<%@ Page Language="C#" Inherits="DoLogin" %>
<!DOCTYPE html>
<html>
<head runat="server">
<meta charset="utf-8">
<title>SQLCMS</title>
<link href="css/install.css" type="text/css" rel="stylesheet">
<script src="JS/common.js"></script>
<script src="JS/login.js"></script>
</head>
<body class="login">
<script><%= Utility.TranslationsJS %></script>
<h1><%: Settings.ProjectName %></h1>
<ul class="tabs">
<li><a href="#fragment-1" class="current"><span><%= Trans.T("JS_login_title") %></span></a></li>
<%= forgotpasswordtab %>
</ul>
<fieldset id="fragment-1">
<form id="frmLogin" onsubmit="LOGIN.login(); return false;">
<div class="row"><label for="lstLanguage"><%= Trans.T("JS_install_language") %></label><select id="lstLanguage"><%= LanguageOptions %></select></div>
<div class="row"><label for="txtUsername"><%= Trans.T("JS_login_username") %></label><input id="txtUsername" autocomplete="username"></div>
<div class="row"><label for="txtPassword"><%= Trans.T("JS_login_password") %></label><input id="txtPassword" type="password" autocomplete="current-password"></div>
<div class="row"><span class="label"></span><label class="choice"><input id="chkRemember" type="checkbox"><%= Trans.T("JS_login_remember") %></label></div>
<p id="loginMessage" class="message"></p>
<div class="buttons"><button type="submit" id="btnLogin"><%= Trans.T("JS_login_title") %></button></div>
</form>
</fieldset>
<fieldset id="fragment-2" hidden style="<%= forgotpasswordstyle %>">
<form id="frmForgot" onsubmit="LOGIN.sendPassword(); return false;">
<p><%= Trans.T("JS_login_forgotintro") %></p>
<div class="row"><label for="txtForgotUsername"><%= Trans.T("JS_login_username") %></label><input id="txtForgotUsername"></div>
<p id="forgotMessage" class="message"></p>
<div class="buttons"><button type="submit" id="btnSendPassword"><%= Trans.T("JS_login_sendpassword") %></button></div>
</form>
</fieldset>
</body>
</html>
