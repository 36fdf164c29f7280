<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelriFen.Default" %>
<html>
<body>
	<form id="form1" runat="server">
	</form>
</body>
</html>
