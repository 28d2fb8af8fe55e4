<%@ Page Language="C#" Inherits="cms_installer" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8">
<title>SQLCMS</title>
<link href="css/install.css" type="text/css" rel="stylesheet">
<script><%= Utility.TranslationsJS %></script>
<script src="JS/common.js"></script>
<script src="JS/install.js"></script>
</head>
<body>
<h1><%= Trans.T("JS_install_title") %></h1>
<ol id="steps">
<li class="current"><%= Trans.T("JS_install_language") %></li>
<li><%= Trans.T("JS_install_settings") %></li>
<li><%= Trans.T("JS_install_users") %></li>
<li><%= Trans.T("JS_install_publish") %></li>
</ol>

<fieldset id="step1" class="step">
<div class="row"><label for="lstLanguage"><%= Trans.T("JS_install_language") %></label><select id="lstLanguage" onchange="location.href='install.aspx?lang='+encodeURIComponent(this.value)"><%= LanguageOptions %></select></div>
<div class="buttons"><button type="button" onclick="INSTALLER.go(2)"><%= Trans.T("JS_install_next") %></button></div>
</fieldset>

<fieldset id="step2" class="step" hidden>
<h2><%= Trans.T("JS_install_general") %></h2>
<div class="row"><label for="txtProjectName"><%= Trans.T("JS_install_projectname") %></label><input id="txtProjectName" value="<%: Settings.ProjectName %>"></div>
<div class="row"><label for="txtDateFormat"><%= Trans.T("JS_install_dateformat") %></label><input id="txtDateFormat" value="<%: Settings.DateFormat %>"></div>
<div class="row"><label for="txtTimeZoneOffset"><%= Trans.T("JS_install_timezone") %></label><input id="txtTimeZoneOffset" value="<%: Settings.TimeZoneOffset %>"></div>
<div class="row"><label for="txtCurrency"><%= Trans.T("JS_install_currency") %></label><input id="txtCurrency" value="<%: Settings.Currency %>"></div>
<div class="row"><label for="txtPrefix"><%= Trans.T("JS_install_prefix") %></label><input id="txtPrefix" value="<%: Settings.ProcedurePrefix %>"></div>
<h2><%= Trans.T("JS_install_mail") %></h2>
<div class="row"><label for="txtSMTPServer"><%= Trans.T("JS_install_smtpserver") %></label><input id="txtSMTPServer" value="<%: Settings.SMTPServer %>"></div>
<div class="row"><label for="txtSMTPPort"><%= Trans.T("JS_install_smtpport") %></label><input id="txtSMTPPort" value="<%: Settings.SMTPPort %>"></div>
<div class="row"><label for="txtSMTPUsername"><%= Trans.T("JS_install_smtpuser") %></label><input id="txtSMTPUsername" value="<%: Settings.SMTPUsername %>"></div>
<div class="row"><label for="txtSMTPPassword"><%= Trans.T("JS_install_smtppassword") %></label><input id="txtSMTPPassword" type="password"></div>
<div class="row"><label for="txtEmail"><%= Trans.T("JS_install_adminemail") %></label><input id="txtEmail" value="<%: Settings.AdminEmail %>"></div>
<h2><%= Trans.T("JS_install_database") %></h2>
<div class="row"><span class="label"><%= Trans.T("JS_install_connectwith") %></span><label class="choice"><input type="radio" name="ConnectMode" value="0" checked onclick="INSTALLER.toggle()"><%= Trans.T("JS_install_byfields") %></label><label class="choice"><input type="radio" name="ConnectMode" value="1" onclick="INSTALLER.toggle()"><%= Trans.T("JS_install_bystring") %></label></div>
<div class="row"><label for="lstServerType"><%= Trans.T("JS_install_servertype") %></label><select id="lstServerType"><option value="MSSQL">SQL Server</option><option value="MYSQL">MySQL</option></select></div>
<div id="connect0">
<div class="row"><label for="txtServer"><%= Trans.T("JS_install_server") %></label><input id="txtServer" value="<%: Settings.SQLServerName %>"><button type="button" onclick="INSTALLER.servers()"><%= Trans.T("JS_install_browse") %></button></div>
<div class="row"><label for="lstAuthentication"><%= Trans.T("JS_install_authentication") %></label><select id="lstAuthentication"><option value="SQL"><%= Trans.T("JS_install_sqlauth") %></option><option value="Windows"><%= Trans.T("JS_install_windowsauth") %></option></select></div>
<div class="row"><label for="txtUsername"><%= Trans.T("JS_login_username") %></label><input id="txtUsername" value="<%: Settings.SQLServerUsername %>"></div>
<div class="row"><label for="txtPassword"><%= Trans.T("JS_login_password") %></label><input id="txtPassword" type="password"></div>
<div class="row"><label for="txtDatabaseName"><%= Trans.T("JS_install_databasename") %></label><input id="txtDatabaseName" value="<%: Settings.SQLServerDatabase %>"><button type="button" onclick="INSTALLER.databases()"><%= Trans.T("JS_install_browse") %></button></div>
</div>
<div id="connect1" hidden>
<div class="row"><label for="txtConnectionString"><%= Trans.T("JS_install_connectionstring") %></label><input id="txtConnectionString" class="wide"></div>
</div>
<h2><%= Trans.T("JS_install_exclude") %></h2>
<div class="row"><label for="txtExcludeTables"><%= Trans.T("tables") %></label><input id="txtExcludeTables" value="<%: Settings.ExcludeTables %>"></div>
<div class="row"><label for="txtExcludeViews"><%= Trans.T("views") %></label><input id="txtExcludeViews" value="<%: Settings.ExcludeViews %>"></div>
<div class="row"><label for="txtExcludeProcs"><%= Trans.T("procedures") %></label><input id="txtExcludeProcs" value="<%: Settings.ExcludeProcs %>"></div>
<ul class="errors"></ul>
<div class="buttons"><button type="button" onclick="INSTALLER.go(1)"><%= Trans.T("JS_back") %></button><button type="button" onclick="INSTALLER.saveSettings()"><%= Trans.T("JS_install_next") %></button></div>
</fieldset>

<fieldset id="step3" class="step" hidden>
<div class="row"><label class="choice"><input type="radio" name="UserMode" value="0" checked onclick="INSTALLER.toggle()"><%= Trans.T("JS_install_builtin") %></label></div>
<div class="row"><label class="choice"><input type="radio" name="UserMode" value="1" onclick="INSTALLER.toggle()"><%= Trans.T("JS_install_dbusers") %></label></div>
<div id="user0">
<div class="row"><label for="txtAdminUsername"><%= Trans.T("JS_login_username") %></label><input id="txtAdminUsername" value="admin"></div>
<div class="row"><label for="txtAdminPassword"><%= Trans.T("JS_login_password") %></label><input id="txtAdminPassword" type="password"></div>
</div>
<div id="user1" hidden>
<div class="row"><label for="lstUserTable"><%= Trans.T("JS_install_usertable") %></label><select id="lstUserTable" onchange="INSTALLER.columns(this)"></select></div>
<div class="row"><label for="lstUserIDColumn"><%= Trans.T("JS_install_useridcolumn") %></label><select id="lstUserIDColumn"></select></div>
<div class="row"><label for="lstUsernameColumn"><%= Trans.T("JS_install_usernamecolumn") %></label><select id="lstUsernameColumn"></select></div>
<div class="row"><label for="lstPasswordColumn"><%= Trans.T("JS_install_passwordcolumn") %></label><select id="lstPasswordColumn"></select></div>
<div class="row"><label for="lstRoleTable"><%= Trans.T("JS_install_roletable") %></label><select id="lstRoleTable" onchange="INSTALLER.columns(this)"></select></div>
<div class="row"><label for="lstRoleIDColumn"><%= Trans.T("JS_install_roleidcolumn") %></label><select id="lstRoleIDColumn"></select></div>
<div class="row"><label for="lstRoleNameColumn"><%= Trans.T("JS_install_rolenamecolumn") %></label><select id="lstRoleNameColumn"></select></div>
<div class="row"><span class="label"><%= Trans.T("JS_install_rolesfrom") %></span><label class="choice"><input type="radio" name="SecurityMode" value="0" onclick="INSTALLER.toggle()"><%= Trans.T("JS_install_groupcolumn") %></label><label class="choice"><input type="radio" name="SecurityMode" value="1" checked onclick="INSTALLER.toggle()"><%= Trans.T("JS_install_rolemap") %></label></div>
<div id="security0" hidden>
<div class="row"><label for="lstUsergroupIDColumn"><%= Trans.T("JS_install_groupcolumn") %></label><select id="lstUsergroupIDColumn"></select></div>
</div>
<div id="security1">
<div class="row"><label for="lstRoleMapTable"><%= Trans.T("JS_install_rolemaptable") %></label><select id="lstRoleMapTable" onchange="INSTALLER.columns(this)"></select></div>
<div class="row"><label for="lstRoleMapUserIDColumn"><%= Trans.T("JS_install_useridcolumn") %></label><select id="lstRoleMapUserIDColumn"></select></div>
<div class="row"><label for="lstRoleMapRoleIDColumn"><%= Trans.T("JS_install_roleidcolumn") %></label><select id="lstRoleMapRoleIDColumn"></select></div>
</div>
</div>
<ul class="errors"></ul>
<div class="buttons"><button type="button" onclick="INSTALLER.go(2)"><%= Trans.T("JS_back") %></button><button type="button" onclick="INSTALLER.saveUsers()"><%= Trans.T("JS_install_next") %></button></div>
</fieldset>

<fieldset id="step4" class="step" hidden>
<div id="bar"><div id="barfill"></div></div>
<div id="progress"></div>
<p id="track"></p>
<ul class="errors"></ul>
<div class="buttons"><button type="button" id="btnBack4" onclick="INSTALLER.go(3)"><%= Trans.T("JS_back") %></button><button type="button" id="btnPublish" onclick="INSTALLER.publish()"><%= Trans.T("JS_install_publish") %></button><a id="lnkLogin" href="Login.aspx?task=logout" hidden><%= Trans.T("JS_install_tologin") %></a></div>
<iframe id="frmPublish" title="publish" hidden></iframe>
</fieldset>

<div id="dialog" hidden><div id="dialogBody"></div><div class="buttons"><button type="button" onclick="INSTALLER.dialog.hide()"><%= Trans.T("JS_close") %></button></div></div>
</body>
</html>
