<%@ Application Language="C#" Inherits="DotNetNuke.Hosting.HostApplication" %>
