<%@ Page Language="C#" Inherits="admin_database" MasterPageFile="AdminSystem.master" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<div class="Tabs" id="DatabaseTabs">
  <a onclick="ShowTab(0)"><%= Trans.T("JS_objects") %></a>
  <a onclick="ShowTab(1)"><%= Trans.T("JS_scripts") %></a>
  <a onclick="ShowTab(2)"><%= Trans.T("JS_sqltool") %></a>
</div>
<div class="TabPage" id="tab0">
  <div class="SideList">
    <%= ObjectTypes %>
    <div id="ObjectList"></div>
    <input type="button" id="btnRescan" value="<%= Trans.T("JS_rescandatabase") %>" onclick="RescanDatabase()" />
  </div>
  <div class="Panel Config" id="ObjectConfig"><p><%= Trans.T("JS_pickobject") %></p></div>
</div>
<div class="TabPage" id="tab1">
  <div class="SideList">
    <select id="ddlScriptType" onchange="GetScripts()">
      <option value="Display"><%= Trans.T("method_display") %></option>
      <option value="Edit"><%= Trans.T("method_edit") %></option>
      <option value="Search"><%= Trans.T("method_search") %></option>
    </select>
    <div id="ScriptList"></div>
  </div>
  <div class="Panel Config" id="ScriptConfig"><p><%= Trans.T("JS_pickscript") %></p></div>
</div>
<div class="TabPage" id="tab2">
  <div class="SideList">
    <select id="ddlDBObjects" onchange="GetChildObjects()"><option value=""><%= Trans.T("JS_pickobject") %></option><%= DBObjects %></select>
    <div id="ChildObjects"></div>
    <input type="button" id="btnSelectFrom" value="SELECT" onclick="QuerySelect()" />
    <input type="button" id="btnAlterText" value="ALTER" onclick="GetAlterText()" />
  </div>
  <div class="Panel Config">
    <textarea id="txtQuery" rows="10" spellcheck="false"></textarea>
    <p><input type="button" id="btnExecuteQuery" value="<%= Trans.T("JS_runquery") %>" onclick="ExecuteQuery()" /></p>
    <div id="QueryResults"></div>
  </div>
</div>
<script type="text/javascript">InitDatabase('<%= HttpUtility.JavaScriptStringEncode(ShowType) %>', '<%= HttpUtility.JavaScriptStringEncode(InitialObject) %>');</script>
</asp:Content>
