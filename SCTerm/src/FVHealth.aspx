<%@ Page Language="C#" Inherits="FVHealth" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <title>Check Health</title>
</head>
<body>
    <div>
         Server=<asp:Label ID="lblStatus" runat="server"></asp:Label>
    </div>
</body>
</html>
