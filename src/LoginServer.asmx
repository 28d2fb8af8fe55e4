<%@ WebService Language="C#" Class="LoginServer" %>
