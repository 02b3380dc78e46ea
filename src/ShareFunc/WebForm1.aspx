<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WebForm1.aspx.cs" Inherits="ShareFunc.WebForm1" %>
<!DOCTYPE html>
<html>
<body>
    <form id="form1" runat="server">
        <asp:TextBox ID="txtTest" runat="server"></asp:TextBox>
        <asp:Button ID="btnTry" runat="server" Text="Try" OnClick="btnTry_Click" />
    </form>
</body>
</html>
