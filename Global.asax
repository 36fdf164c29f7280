<%@ Application Inherits="SelriFen.Global" Language="C#" %>
