<%@ WebService Language="C#" Class="SQLCMS" %>
