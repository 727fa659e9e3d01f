// Stand-in for SharePoint's site object model (Microsoft.SharePoint), which is not here.
// It holds a small demo site read from the host's ~/App_Data/site.xml: users, one owner, the
// web's administrators, SharePoint groups and domain groups with their members; the current user
// is the request's login.
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null) return null;
                if (http.Items["SPContext"] == null) http.Items["SPContext"] = new SPContext(XDocument.Load(http.Server.MapPath("~/App_Data/site.xml")).Root, http.User == null ? "" : http.User.Identity.Name);
                return (SPContext)http.Items["SPContext"];
            }
        }

        SPContext(XElement site, string login)
        {
            SPUserCollection users = new SPUserCollection();
            foreach (XElement u in site.Elements())
                if (u.Name != "group") users.Add(new SPUser { LoginName = (string)u.Attribute("login"), Name = (string)u.Attribute("name"), Email = (string)u.Attribute("email") ?? "", IsDomainGroup = u.Name == "domaingroup", Members = ((string)u.Attribute("members") ?? "").Split(';') });
            Web = new SPWeb { AllUsers = users, CurrentUser = users.Find(login), UserIsWebAdmin = ((string)site.Attribute("admins") ?? "").Split(';').Contains(login, System.StringComparer.OrdinalIgnoreCase), Groups = new SPGroupCollection() };
            foreach (XElement g in site.Elements("group"))
                Web.Groups.Add(new SPGroup { Name = (string)g.Attribute("name"), Users = new SPUserCollection(((string)g.Attribute("members")).Split(';').Select(users.Find)) });
            Site = new SPSite { Owner = users.Find((string)site.Attribute("owner")), RootWeb = Web };
        }

        public SPWeb Web { get; private set; }
        public SPSite Site { get; private set; }
    }

    public class SPSite
    {
        public SPUser Owner { get; internal set; }
        public SPWeb RootWeb { get; internal set; }
    }

    public class SPWeb
    {
        public SPUser CurrentUser { get; internal set; }
        public bool UserIsWebAdmin { get; internal set; }
        public SPUserCollection AllUsers { get; internal set; }
        /// <summary>
        /// SiteUsers is the very same collection as AllUsers here, while in SharePoint they are
        /// separate collections.
        /// </summary>
        public SPUserCollection SiteUsers { get { return AllUsers; } }
        public SPGroupCollection Groups { get; internal set; }
    }

    public class SPUser
    {
        public string LoginName { get; internal set; }
        public string Name { get; internal set; }
        public string Email { get; internal set; }
        public bool IsDomainGroup { get; internal set; }
        internal string[] Members;
    }

    public class SPUserCollection : List<SPUser>
    {
        public SPUserCollection() { }
        internal SPUserCollection(IEnumerable<SPUser> users) : base(users) { }
        internal SPUser Find(string login) { return Find(u => string.Equals(u.LoginName, login, System.StringComparison.OrdinalIgnoreCase)); }
    }

    public class SPGroup
    {
        public string Name { get; internal set; }
        public SPUserCollection Users { get; internal set; }
    }

    public class SPGroupCollection : List<SPGroup>
    {
        /// <summary>
        /// A group that is not found gives null in this stub, unlike SharePoint, which throws.
        /// </summary>
        public SPGroup this[string name] { get { return Find(g => g.Name == name); } }
    }

    public class SPPrincipalInfo
    {
        public string LoginName { get; internal set; }
        public string Email { get; internal set; }
        public string DisplayName { get; internal set; }
    }
}
