<%@ WebService Language="C#" Class="CMSServer" %>
