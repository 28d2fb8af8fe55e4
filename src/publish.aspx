<%@ Page Language="C#" Inherits="publish" %>
