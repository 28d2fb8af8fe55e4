<%@ WebService Language="C#" Class="AdminServer" %>
