/*
 * Supplies a Telerik RadScheduler with appointments from a public list that callers must fill
 * before the scheduler asks for data, and adds an HTML list item to a debug string on each
 * provider call. Resource lookups return null, so the scheduler gets no resources from this
 * provider.
 */
using System; using System.Collections.Generic; using System.Linq; using System.Web; using System.Web.UI; using System.Web.UI.WebControls; using System.Web.UI.WebControls.WebParts; using System.Net; using System.Xml; using System.Xml.Linq; using System.Globalization; using System.IO; using System.Text; using Microsoft.SharePoint; using Telerik.Web.UI;

namespace TalbeLix {

public class ExchangeSchedulerProvider : SchedulerProviderBase {
    public bool trace = false;
    public string DebugLog = "";
    public List<Appointment> TelerikAppList = new List<Appointment>();
    public override IEnumerable<Appointment> GetAppointments(RadScheduler owner)
    {
        // Logs ticks since local midnight: at 01:00 this is 3600 s × 10,000,000 = 36,000,000,000.
        DebugLog += "<li>ExchangeSchedulerProvider.GetAppointments, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);
        // Returns the list itself, not a copy.
        return TelerikAppList;
    }

    public override IEnumerable<ResourceType> GetResourceTypes(RadScheduler owner) {
        DebugLog += "<li>ExchangeSchedulerProvider called GetResourceTypes()";
        return null;
    }

    public override IEnumerable<Resource> GetResourcesByType(RadScheduler owner, string resourceType) {
        DebugLog += "<li>ExchangeSchedulerProvider called GetResourcesByType()";
        return null;
    }
} }
