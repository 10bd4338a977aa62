<%@ Page Language="C#" AutoEventWireup="true" Inherits="Logoff" %>
