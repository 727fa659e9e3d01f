<%@ Application Language="C#" %>
<script runat="server">
    // SharePoint signs every request in: here as the demo site's current user (App_Data/site.xml).
    void Application_AuthenticateRequest(object sender, EventArgs e)
    {
        Context.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(@"CONTOSO\adele"), new string[0]);
    }
</script>
