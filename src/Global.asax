<%@ Application Codebehind="Global.asax.cs" Inherits="Shopping.MvcApplication" Language="C#" %>
