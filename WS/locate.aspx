<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelriFen.locate" %>
