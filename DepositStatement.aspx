<%@ Page Language="C#" Inherits="KafaalaSystem.DepositStatement" %>
<!DOCTYPE html>
<html>
<head><title>Deposit Statement</title></head>
<body>
    <h1>Deposit Statement</h1>
    <form method="get">
        From Date <input name="FromDate" placeholder="dd/MM/yyyy" value="<%: Request.QueryString["FromDate"] %>" />
        To Date <input name="ToDate" placeholder="dd/MM/yyyy" value="<%: Request.QueryString["ToDate"] %>" />
        Account No <input name="AccountNo" placeholder="All" value="<%: Request.QueryString["AccountNo"] %>" />
        <button name="Format" value="PDF">PDF</button>
        <button name="Format" value="Excel">Excel</button>
    </form>
    <asp:Literal ID="Message" runat="server" />
</body>
</html>
