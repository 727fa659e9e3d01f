using System; using System.Text; using System.Web.UI; using System.Web.UI.WebControls; using System.Web.UI.WebControls.WebParts;   using System.Collections.Generic;  using System.Security.Principal;   using System.Security.Permissions;

namespace TalbeLix {
    public class MyEditor : EditorPart     {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Written raw, so the entities and anchor tags reach the page unchanged.
            writer.Write("Exchange Calendar 365 Web Part<br>&copy; 2025 <a href='http://www.vendor.example/sharepoint' title='Example Software Sharepoint Homepage'>EXAMPLE SOFTWARE AG</a>");

            writer.Write("<br><span style='color:gray'>Version 1.0.4</span>");
            writer.Write("&nbsp;&nbsp;<a href='http://www.vendor.example/apps/page.asp?Q=5778' target=_blank>(Details..)</a>");


        }
        public override void SyncChanges() { }

        /// <summary>
        /// Reports success without copying any value to the web part, so applying changes nothing.
        /// </summary>
        public override bool ApplyChanges() { return true; }
    }
}
