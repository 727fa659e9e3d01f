<%@ Page Language="C#" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebPartPages" Assembly="Microsoft.SharePoint" %>
<%@ Register TagPrefix="AE" Namespace="TalbeLix" Assembly="AECalendar365" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>AECalendar365 example</title>
    <script type="text/javascript">
        // SharePoint's dialog script, which the web part's popup calls.
        var SP = { SOD: { executeFunc: function (file, name, fn) { if (fn) fn(); } }, UI: {
            $create_DialogOptions: function () { return {}; },
            ModalDialog: { showModalDialog: function (options) {
                var d = document.getElementById('SPDialog');
                d.innerHTML = '<div style="background:white;margin:10% auto;width:400px;padding:10px"><b></b><a href="#" style="float:right" onclick="this.parentNode.parentNode.style.display=\'none\';return false">Close</a></div>';
                d.firstChild.firstChild.textContent = options.title;
                d.firstChild.appendChild(options.html);
                d.style.display = 'block';
            } } } };
    </script>
</head>
<body>
    <form id="PageForm" runat="server">
        <asp:ScriptManager ID="ScriptManager" runat="server" />
        <SharePoint:WebPartZone ID="Zone" runat="server">
            <SharePoint:FilterWebPart ID="Filter" runat="server" Title="Filter" />
            <AE:AECalendar365 ID="Calendar" runat="server" Title="Team Calendar"
                DirectoryID="contoso-tenant" ApplicationID="calendar-app" ClientSecret="demo-secret" MailDomain="contoso.example"
                Users="adele:#FFE4B5|Adele Vance;alex:#E0FFFF|Alex Wilber;megan:#E6E6FA|Megan Bowen"
                FirstDayOfWeek="Sunday" LastDayOfWeek="Saturday" ShowFreeBusyLegend="true" />
        </SharePoint:WebPartZone>
        <div id="SPDialog" style="display:none;position:fixed;top:0;left:0;right:0;bottom:0;background:rgba(0,0,0,0.4)"></div>
    </form>
</body>
</html>
