// Stand-in for SharePoint's farm, utility and page-control classes, which are not here.
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        public static readonly SPFarm Local = new SPFarm();
        // A SharePoint 2016 farm.
        public Version BuildVersion { get { return new Version(16, 0, 4351, 1000); } }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        // The members of the domain group with that login name, or null where the site has no such group.
        public static SPPrincipalInfo[] GetPrincipalsInGroup(SPWeb web, string input, int maxCount, out bool reachedMaxCount)
        {
            reachedMaxCount = false;
            SPUser group = web.AllUsers.Find(u => u.IsDomainGroup && u.LoginName == input);
            if (group == null) return null;
            return group.Members.Select(m => web.AllUsers.Find(u => u.LoginName == m)).Where(u => u != null).Take(maxCount)
                .Select(u => new SPPrincipalInfo { LoginName = u.LoginName, Email = u.Email, DisplayName = u.Name }).ToArray();
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class CssRegistration
    {
        // Puts a stylesheet link for the url into the current page's head.
        public static void Register(string url)
        {
            HtmlLink link = new HtmlLink { Href = url };
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            ((Page)HttpContext.Current.Handler).Header.Controls.Add(link);
        }
    }
}
