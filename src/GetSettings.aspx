<%@ Page Language="C#" Inherits="GetSettings" %>
