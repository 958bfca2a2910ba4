<%@ Application Codebehind="Global.asax.cs" Inherits="MvcLiteBlog.MvcApplication" Language="C#" %>
