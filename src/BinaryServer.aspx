<%@ Page Language="C#" Inherits="BinaryServer" %>
