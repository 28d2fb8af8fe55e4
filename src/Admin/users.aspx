<%@ Page Language="C#" Inherits="users" MasterPageFile="AdminSystem.master" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<div class="Panel Half" id="UsersPanel">
  <div class="Header"><%= Trans.T("JS_users") %></div>
  <div id="UserList"></div>
  <table class="tblInstall" id="UserForm">
    <tr><th><%= Trans.T("JS_username") %></th><td><input type="text" id="txtUsername" autocomplete="off" /></td></tr>
    <tr><th><%= Trans.T("JS_password") %></th><td><input type="password" id="txtPassword" autocomplete="new-password" /></td></tr>
    <tr><th valign="top"><%= Trans.T("JS_roles") %></th><td id="UserRoles"></td></tr>
    <tr><td></td><td>
      <input type="button" id="btnSaveUser" value="<%= Trans.T("JS_adduser") %>" onclick="SaveUser()" />
      <input type="button" id="btnDeleteUser" value="<%= Trans.T("delete") %>" onclick="DeleteUser()" />
      <input type="button" id="btnNewUser" value="<%= Trans.T("JS_new") %>" onclick="NewUser()" />
    </td></tr>
  </table>
</div>
<div class="Panel Half" id="RolesPanel">
  <div class="Header"><%= Trans.T("JS_roles") %></div>
  <div id="RoleList"></div>
  <%= SUIR %>
  <input type="button" id="btnNewRole" value="<%= Trans.T("JS_addrole") %>" onclick="GetRoleOptions('')" />
</div>
<div class="Panel" id="RoleEditor"></div>
<script type="text/javascript">InitUsers();</script>
</asp:Content>
