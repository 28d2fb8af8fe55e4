<%@ Page Language="C#" Inherits="translations" MasterPageFile="AdminSystem.master" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<div class="SideList">
  <div class="Header"><%= Trans.T("JS_translationsets") %></div>
  <div id="TranslationSets"></div>
  <table class="tblInstall">
    <tr><th><%= Trans.T("JS_language") %></th><td><input type="text" id="txtNewLanguage" /></td></tr>
    <tr><th><%= Trans.T("JS_culturecode") %></th><td><input type="text" id="txtCultureCode" /></td></tr>
    <tr><td></td><td><input type="button" id="btnAddTranslationSet" value="<%= Trans.T("JS_addtranslationset") %>" onclick="AddTranslationSet()" /></td></tr>
  </table>
</div>
<div class="Panel Config" id="TranslationEditor"><p><%= Trans.T("JS_picktranslationset") %></p></div>
<script type="text/javascript">WS('GetTranslationSets', {});</script>
</asp:Content>
