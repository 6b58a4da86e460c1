<%@ Application Codebehind="Global.asax.cs" Inherits="Eyewear_Store_System.MvcApplication" Language="C#" %>
