<%@ Page Language="C#" Inherits="reporting" MasterPageFile="AdminSystem.master" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<div class="Panel">
  <div class="Header"><%= Trans.T("JS_activityreport") %></div>
  <p><%= ReportingIntro %></p>
  <table class="tblInstall" id="ReportingSwitches">
    <tr><th><%= Trans.T("JS_reportingactive") %></th><td><input type="checkbox" name="Active" id="chkActive" <%= ReportingChecked %> /></td></tr>
    <tr><th><%= Trans.T("JS_reportlogins") %></th><td><input type="checkbox" name="Logins" id="chkLogins" <%= LoginsChecked %> /></td></tr>
    <tr><th><%= Trans.T("JS_reportview") %></th><td><input type="checkbox" name="View" id="chkView" <%= ViewChecked %> /></td></tr>
    <tr><th><%= Trans.T("JS_reportedit") %></th><td><input type="checkbox" name="Edit" id="chkEdit" <%= EditChecked %> /></td></tr>
    <tr><th><%= Trans.T("JS_reportinsert") %></th><td><input type="checkbox" name="Insert" id="chkInsert" <%= InsertChecked %> /></td></tr>
    <tr><th><%= Trans.T("JS_reportdelete") %></th><td><input type="checkbox" name="Delete" id="chkDelete" <%= DeleteChecked %> /></td></tr>
    <tr><th><%= Trans.T("JS_reportexecute") %></th><td><input type="checkbox" name="Execute" id="chkExecute" <%= ExecuteChecked %> /></td></tr>
    <tr><th><%= Trans.T("JS_reportexport") %></th><td><input type="checkbox" name="Export" id="chkExport" <%= ExportChecked %> /></td></tr>
  </table>
  <p>
    <input type="button" id="btnSetReporting" value="<%= Trans.T("savesettings") %>" onclick="SetReporting()" />
    <a href="reporting.aspx?export=1" id="lnkExport"><%= Trans.T("JS_exportreport") %></a>
  </p>
</div>
</asp:Content>
