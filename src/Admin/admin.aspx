<%@ Page Language="C#" Inherits="Admin_admin" MasterPageFile="AdminSystem.master" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<div class="Tabs" id="SettingsTabs">
  <a onclick="ShowTab(0)"><%= Trans.T("JS_general") %></a>
  <a onclick="ShowTab(1)"><%= Trans.T("JS_database") %></a>
  <a onclick="ShowTab(2)"><%= Trans.T("JS_objectfilters") %></a>
  <a onclick="ShowTab(3)"><%= Trans.T("JS_email") %></a>
  <a onclick="ShowTab(4)"><%= Trans.T("JS_licence") %></a>
</div>
<div id="frmSettings" class="Panel">
<table class="tblInstall TabPage" id="tab0">
  <tr><th><%= Trans.T("JS_projectname") %></th><td><input type="text" name="ProjectName" id="txtProjectName" value="<%= Server.HtmlEncode(Settings.ProjectName) %>" /></td></tr>
  <tr><th><%= Trans.T("JS_language") %></th><td><select name="Language" id="lstLanguage" onchange="document.location.href='admin.aspx?tabid=0&amp;lang='+encodeURIComponent(this.value)"><%= LanguageOptions %></select></td></tr>
  <tr><th><%= Trans.T("JS_dateformat") %></th><td><input type="text" name="DateFormat" id="txtDateFormat" value="<%= Server.HtmlEncode(Settings.DateFormat) %>" /></td></tr>
  <tr><th><%= Trans.T("JS_timezoneoffset") %></th><td><input type="text" name="TimeZoneOffset" id="txtTimeZoneOffset" value="<%= Settings.TimeZoneOffset %>" /></td></tr>
  <tr><th><%= Trans.T("JS_currency") %></th><td><input type="text" name="Currency" id="txtCurrency" value="<%= Server.HtmlEncode(Settings.Currency) %>" /></td></tr>
  <tr><th><%= Trans.T("JS_cssurl") %></th><td><input type="text" name="CSSURL" id="txtCSSURL" value="<%= Server.HtmlEncode(Settings.CSSURL) %>" /></td></tr>
  <tr><th><%= Trans.T("JS_usagestats") %></th><td><input type="checkbox" name="UsageStats" id="chkUsageStats" <%= UsageStats %> /></td></tr>
  <tr><th><%= Trans.T("JS_forwardonexceptions") %></th><td><input type="checkbox" name="ForwardOnExceptions" id="chkForwardOnExceptions" <%= ForwardOnExceptions %> /></td></tr>
</table>
<table class="tblInstall TabPage" id="tab1">
  <tr><th><%= Trans.T("JS_connectionstring") %></th><td><textarea name="ConnectionString" id="txtConnectionString" rows="3"><%= Server.HtmlEncode(Settings.SQLConnectionString) %></textarea></td></tr>
  <tr><th><%= Trans.T("JS_commandtimeout") %></th><td><input type="text" name="CommandTimeout" id="txtCommandTimeout" value="<%= Settings.SQLServerCommandTimeOut %>" /></td></tr>
  <tr><th><%= Trans.T("JS_startupscript") %></th><td><textarea name="StartUpScript" id="txtStartUpScript" rows="5"><%= Server.HtmlEncode(Settings.StartUpScript) %></textarea></td></tr>
</table>
<table class="tblInstall TabPage" id="tab2">
  <tr><td colspan="2"><%= Trans.T("JS_excludeintro") %></td></tr>
  <tr><th><%= Trans.T("tables") %></th><td><input type="text" name="ExcludeTables" id="txtExcludeTables" value="<%= Server.HtmlEncode(Settings.ExcludeTables) %>" /></td></tr>
  <tr><th><%= Trans.T("views") %></th><td><input type="text" name="ExcludeViews" id="txtExcludeViews" value="<%= Server.HtmlEncode(Settings.ExcludeViews) %>" /></td></tr>
  <tr><th><%= Trans.T("procedures") %></th><td><input type="text" name="ExcludeProcs" id="txtExcludeProcs" value="<%= Server.HtmlEncode(Settings.ExcludeProcs) %>" /></td></tr>
</table>
<table class="tblInstall TabPage" id="tab3">
  <tr><th><%= Trans.T("JS_smtpserver") %></th><td><input type="text" name="SMTPServer" id="txtSMTPServer" value="<%= Server.HtmlEncode(Settings.SMTPServer) %>" /></td></tr>
  <tr><th><%= Trans.T("JS_smtpport") %></th><td><input type="text" name="SMTPPort" id="txtSMTPPort" value="<%= Server.HtmlEncode(Settings.SMTPPort) %>" /></td></tr>
  <tr><th><%= Trans.T("JS_smtpusername") %></th><td><input type="text" name="SMTPUsername" id="txtSMTPUsername" value="<%= Server.HtmlEncode(Settings.SMTPUsername) %>" /></td></tr>
  <tr><th><%= Trans.T("JS_smtppassword") %></th><td><input type="password" name="SMTPPassword" id="txtSMTPPassword" value="<%= Server.HtmlEncode(Settings.SMTPPassword) %>" /></td></tr>
  <tr><th><%= Trans.T("JS_adminemail") %></th><td><input type="text" name="AdminEmail" id="txtAdminEmail" value="<%= Server.HtmlEncode(Settings.AdminEmail) %>" /></td></tr>
</table>
<div class="TabPage" id="tab4">
  <table class="tblInstall">
    <tr><th><%= Trans.T("JS_licence") %></th><td><%= LicenseInfo %><%= Settings.Licensed ? Trans.T("JS_licensed") : Server.HtmlEncode(Settings.LicenseType) %></td></tr>
    <tr><th><%= Trans.T("JS_version") %></th><td><%= Settings.SQLCMS_VERSION %> <%= RequestCode %></td></tr>
  </table>
  <p><%= Trans.T("JS_reinstallintro") %></p>
  <input type="button" id="btnReinstall" value="<%= Trans.T("JS_reinstall") %>" onclick="Reinstall()" />
</div>
<p><input type="button" id="btnSaveSettings" value="<%= Trans.T("savesettings") %>" onclick="SaveSettings()" /></p>
</div>
<script type="text/javascript">ShowTab('<%= HttpUtility.JavaScriptStringEncode(TabID) %>');</script>
</asp:Content>
