// Stand-in for SharePoint's web part zone and web part manager, which are not here and which
// Mono's System.Web lacks: the zone holds the page's web parts, renders each under its title bar,
// hands a field provider's value to the consumers' connection method, and with ?ToolPaneView=2
// (edit mode) shows the tool pane with each part's editor parts.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    [ParseChildren(false)]
    public class WebPartZone : Control
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        WebPart[] Parts { get { return Controls.OfType<WebPart>().ToArray(); } }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.LoadComplete += delegate
            {
                foreach (IWebPartField provider in Parts.OfType<IWebPartField>())
                    foreach (WebPart consumer in Parts)
                    {
                        MethodInfo connect = consumer.GetType().GetMethods().FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(IWebPartField));
                        if (connect != null) connect.Invoke(consumer, new object[] { provider });
                    }
            };
        }

        protected override void Render(HtmlTextWriter writer)
        {
            bool editMode = Page.Request.QueryString["ToolPaneView"] == "2";
            foreach (WebPart part in Parts)
            {
                writer.Write("<div class=\"ms-webpart-chrome\"><h2 class=\"ms-webpart-titleText\">" + HttpUtility.HtmlEncode(part.Title) + "</h2>");
                writer.Write("<div id=\"" + part.ClientID + "\" class=\"" + part.CssClass + "\">");
                part.GetType().GetMethod("RenderContents", Any, null, new[] { typeof(HtmlTextWriter) }, null).Invoke(part, new object[] { writer });
                writer.Write("</div></div>");
                MethodInfo editors = part.GetType().GetMethod("CreateEditorParts", Type.EmptyTypes);
                if (editMode && editors != null)
                {
                    writer.Write("<div class=\"ms-ToolPane\">");
                    foreach (EditorPart editor in (IEnumerable)editors.Invoke(part, null))
                        editor.RenderControl(writer);
                    writer.Write("</div>");
                }
            }
        }
    }

    // A filter web part: provides the value of the page's ?filter= query to connected web parts.
    public class FilterWebPart : WebPart, IWebPartField
    {
        public PropertyDescriptor Schema { get { return null; } }

        public void GetFieldValue(FieldCallback callback)
        {
            callback(Page.Request.QueryString["filter"]);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(HttpUtility.HtmlEncode(Page.Request.QueryString["filter"]));
        }
    }
}
