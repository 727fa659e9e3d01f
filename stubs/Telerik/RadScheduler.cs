// Stand-in for Telerik's RadScheduler control, which is not here: a plain calendar of the
// month, week or day around SelectedDate with the provider's appointments, view and period links
// that post back as navigation commands, the client click hook, and a read-only advanced form
// for a clicked appointment. Not a rebuild: settings of Telerik's own look are kept, not used.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadScheduler : WebControl, IPostBackEventHandler
    {
        public RadScheduler()
        {
            SelectedDate = DateTime.Today;
            SelectedView = SchedulerViewType.DayView;
            FirstDayOfWeek = DayOfWeek.Sunday;
            LastDayOfWeek = DayOfWeek.Saturday;
            Culture = CultureInfo.CurrentCulture;
            Skin = "Default";
        }

        public SchedulerProviderBase Provider { get; set; }
        public readonly AppointmentCollection Appointments = new AppointmentCollection();
        public DateTime SelectedDate { get; set; }
        public SchedulerViewType SelectedView { get; set; }
        public DayOfWeek FirstDayOfWeek { get; set; }
        public DayOfWeek LastDayOfWeek { get; set; }
        public CultureInfo Culture { get; set; }
        public string Skin { get; set; }
        public string OnClientAppointmentClick { get; set; }
        public Unit RowHeight { get; set; }
        public readonly MonthViewSettings MonthView = new MonthViewSettings { VisibleAppointmentsPerDay = 2 };
        public readonly WeekViewSettings WeekView = new WeekViewSettings();
        public readonly TimelineViewSettings TimelineView = new TimelineViewSettings();
        public readonly AdvancedFormSettings AdvancedForm = new AdvancedFormSettings();
        public readonly RemindersSettings Reminders = new RemindersSettings();
        public readonly SchedulerStrings Localization = new SchedulerStrings();

        // Telerik's own look and features: kept, not used.
        public bool AllowInsert { get; set; }
        public bool ReadOnly { get; set; }
        public bool StartEditingInAdvancedForm { get; set; }
        public bool StartInsertingInAdvancedForm { get; set; }
        public bool EnableRecurrenceSupport { get; set; }
        public bool EnableDatePicker { get; set; }
        public bool EnableDescriptionField { get; set; }
        public bool EnableExactTimeRendering { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowAllDayRow { get; set; }
        public bool ShowFullTime { get; set; }
        public int MinutesPerRow { get; set; }
        public string HoursPanelTimeFormat { get; set; }
        public string TimeZoneID { get; set; }
        public TimeSpan TimeZoneOffset { get; set; }
        public TimeSpan WorkDayStartTime { get; set; }
        public TimeSpan WorkDayEndTime { get; set; }
        public TimeSpan DayStartTime { get; set; }
        public TimeSpan DayEndTime { get; set; }
        public OverflowBehavior OverflowBehavior { get; set; }

        public event AppointmentClickEventHandler AppointmentClick;
        public event SchedulerFormCreatedEventHandler FormCreated;
        public event AppointmentCancelingEditEventHandler AppointmentCancelingEdit;
        /// <summary>
        /// AppointmentInsert is declared but never raised here, since no insert form exists.
        /// Telerik raises it when a user saves a new appointment.
        /// </summary>
        public event AppointmentInsertEventHandler AppointmentInsert;
        public event SchedulerNavigationCommandEventHandler NavigationCommand;

        string pendingCommand;
        int pendingIndex = -1;
        SchedulerAppointmentContainer form;

        // A postback carries "command:view shown[:appointment position]".
        public void RaisePostBackEvent(string eventArgument)
        {
            string[] arg = eventArgument.Split(':');
            SelectedView = (SchedulerViewType)Enum.Parse(typeof(SchedulerViewType), arg[1]);
            if (arg.Length > 2)
            {
                pendingCommand = arg[0];
                pendingIndex = int.Parse(arg[2]);
                return;
            }
            SchedulerNavigationCommand command = (SchedulerNavigationCommand)Enum.Parse(typeof(SchedulerNavigationCommand), arg[0]);
            // The handler runs before the date or view changes and cannot stop the change, unlike
            // Telerik's NavigationCommand, whose arguments carry Cancel.
            if (NavigationCommand != null) NavigationCommand(this, new SchedulerNavigationCommandEventArgs(command));
            int step = command == SchedulerNavigationCommand.NavigateToNextPeriod ? 1 : command == SchedulerNavigationCommand.NavigateToPreviousPeriod ? -1 : 0;
            if (command == SchedulerNavigationCommand.SwitchToDayView) SelectedView = SchedulerViewType.DayView;
            else if (command == SchedulerNavigationCommand.SwitchToWeekView) SelectedView = SchedulerViewType.WeekView;
            else if (command == SchedulerNavigationCommand.SwitchToMonthView) SelectedView = SchedulerViewType.MonthView;
            else if (SelectedView == SchedulerViewType.MonthView) SelectedDate = SelectedDate.AddMonths(step);
            else SelectedDate = SelectedDate.AddDays(step * (SelectedView == SchedulerViewType.WeekView ? 7 : 1));
        }

        // Takes the provider's appointments, then acts on a clicked or cancelled appointment.
        public override void DataBind()
        {
            // Provider must be set, because this stub has no DataSource binding, unlike Telerik's
            // scheduler.
            Appointments.Clear();
            Appointments.AddRange(Provider.GetAppointments(this) ?? new Appointment[0]);
            if (pendingIndex < 0 || pendingIndex >= Appointments.Count) return;
            Appointment apt = Appointments[pendingIndex];
            if (pendingCommand == "Cancel")
            {
                if (AppointmentCancelingEdit != null) AppointmentCancelingEdit(this, new AppointmentCancelingEditEventArgs(apt));
                return;
            }
            if (AppointmentClick != null) AppointmentClick(this, new SchedulerEventArgs(apt));
            // The form shows only subject and description, with a cancel link and no save.
            // Telerik's advanced form also edits the times and saves the appointment.
            form = new SchedulerAppointmentContainer { Mode = SchedulerFormMode.AdvancedEdit, Appointment = apt, ID = "Form" };
            Panel fields = new Panel { CssClass = "rsAdvOptions" };
            fields.Controls.Add(new RadTextBox { ID = "Subject", Text = apt.Subject, Label = Localization.AdvancedSubject, Width = Unit.Percentage(100) });
            fields.Controls.Add(new RadTextBox { ID = "Description", Text = apt.Description, Label = Localization.AdvancedDescription, Width = Unit.Percentage(100) });
            form.Controls.Add(fields);
            form.Controls.Add(new LiteralControl("<a class=\"rsAdvEditCancel\" href=\"" + Link("Cancel:" + SelectedView + ":" + pendingIndex) + "\">Cancel</a>"));
            Controls.Add(form);
            if (FormCreated != null) FormCreated(this, new SchedulerFormCreatedEventArgs(form));
        }

        string Link(string argument)
        {
            return HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackClientHyperlink(this, argument));
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetPostBackEventReference(this, "");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Day and TimelineView both draw only the single SelectedDate, so the timeline view
            // appears as one day instead of Telerik's row of time slots.
            DateTime first = SelectedDate.Date, last = first;
            string title;
            if (SelectedView == SchedulerViewType.MonthView)
            {
                first = WeekStart(new DateTime(first.Year, first.Month, 1));
                last = WeekStart(new DateTime(SelectedDate.Year, SelectedDate.Month, 1).AddMonths(1).AddDays(-1)).AddDays(6);
                title = SelectedDate.ToString(MonthView.HeaderDateFormat ?? "MMMM yyyy", Culture);
            }
            else if (SelectedView == SchedulerViewType.WeekView)
            {
                first = WeekStart(first);
                last = first.AddDays(6);
                string format = WeekView.HeaderDateFormat ?? "d";
                title = first.ToString(format, Culture) + " - " + first.AddDays(((int)LastDayOfWeek - (int)FirstDayOfWeek + 7) % 7).ToString(format, Culture);
            }
            else
                title = first.ToString(WeekView.HeaderDateFormat ?? "D", Culture);

            writer.Write("<style type=\"text/css\">.RadScheduler .rsHeader {background:#4a4a4a} .RadScheduler .rsHeader a {color:white} .RadScheduler .rsContentTable {table-layout:fixed} .RadScheduler td {vertical-align:top} .RadScheduler .rsApt {position:relative;border:2px solid;margin:1px 0;overflow:hidden;cursor:pointer}</style>");
            writer.Write("<div id=\"" + ClientID + "\" class=\"RadScheduler RadScheduler_" + Skin + "\" style=\"width:" + Width + ";height:" + Height + "\">");
            writer.Write("<div class=\"rsHeader\"><h2>" + HttpUtility.HtmlEncode(title) + "</h2>");
            foreach (SchedulerNavigationCommand command in Enum.GetValues(typeof(SchedulerNavigationCommand)))
                writer.Write(" <a class=\"rs" + command + "\" href=\"" + Link(command + ":" + SelectedView) + "\">" + new[] { "Day", "Week", "Month", "&gt;", "&lt;" }[(int)command] + "</a>");
            writer.Write("</div>");
            if (form != null)
            {
                writer.Write("<div class=\"rsAdvancedEdit\">");
                form.RenderControl(writer);
                writer.Write("</div></div>");
                return;
            }
            // The client handler gets the scheduler's element as sender. Its appointment offers
            // only get_start, get_end, get_subject and get_toolTip, so the other methods of
            // Telerik's client appointment are missing.
            if (!string.IsNullOrEmpty(OnClientAppointmentClick))
                writer.Write("<script type=\"text/javascript\">function rsAptArgs(d){var t=function(v){v=v.split(',');return new Date(v[0],v[1]-1,v[2],v[3],v[4]);};var a={get_start:function(){return t(d.getAttribute('data-start'));},get_end:function(){return t(d.getAttribute('data-end'));},get_subject:function(){return d.getAttribute('data-subject');},get_toolTip:function(){return d.getAttribute('title');}};return {get_appointment:function(){return a;}};}</script>");
            writer.Write("<table class=\"rsContentTable\"><tr>");
            for (DateTime day = first; day <= last; day = day.AddDays(1))
            {
                if (day > first && day.DayOfWeek == FirstDayOfWeek) writer.Write("</tr><tr>");
                if (SelectedView != SchedulerViewType.DayView && ((int)day.DayOfWeek - (int)FirstDayOfWeek + 7) % 7 > ((int)LastDayOfWeek - (int)FirstDayOfWeek + 7) % 7) continue;
                bool otherMonth = SelectedView == SchedulerViewType.MonthView && day.Month != SelectedDate.Month;
                string format = SelectedView != SchedulerViewType.MonthView ? "ddd dd" : day.Day == 1 ? MonthView.FirstDayHeaderDateFormat ?? "dd MMM" : MonthView.DayHeaderDateFormat ?? "dd";
                writer.Write("<td class=\"" + (otherMonth ? "rsOtherMonth" : "") + "\"><div class=\"rsDateBox\">" + HttpUtility.HtmlEncode(day.ToString(format, Culture)) + "</div>");
                var onDay = Appointments.Where(a => a.Start < day.AddDays(1) && (a.End > day || a.Start >= day)).OrderBy(a => a.Start).ToList();
                int shown = SelectedView == SchedulerViewType.MonthView ? Math.Min(onDay.Count, MonthView.VisibleAppointmentsPerDay) : onDay.Count;
                foreach (Appointment a in onDay.Take(shown))
                {
                    string click = string.IsNullOrEmpty(OnClientAppointmentClick) ? Page.ClientScript.GetPostBackEventReference(this, "Click:" + SelectedView + ":" + Appointments.IndexOf(a)) : OnClientAppointmentClick + "(document.getElementById('" + ClientID + "'), rsAptArgs(this))";
                    writer.Write("<div class=\"" + HttpUtility.HtmlAttributeEncode(("rsApt rsAptOut " + a.CssClass).Trim()) + "\" style=\"height:" + RowHeight + ";border-color:" + ColorTranslator.ToHtml(a.BorderColor) + ";background-color:" + ColorTranslator.ToHtml(a.BackColor) + "\" title=\"" + HttpUtility.HtmlAttributeEncode(a.ToolTip)
                        + "\" data-start=\"" + a.Start.ToString("yyyy,M,d,H,m") + "\" data-end=\"" + a.End.ToString("yyyy,M,d,H,m") + "\" data-subject=\"" + HttpUtility.HtmlAttributeEncode(a.Subject) + "\" onclick=\"" + HttpUtility.HtmlAttributeEncode(click) + "\">");
                    writer.Write("<div class=\"rsAptContent\">" + HttpUtility.HtmlEncode(a.Subject) + "</div></div>");
                }
                // The overflow note is plain text here, while Telerik's month view shows a more
                // link that opens that day.
                if (shown < onDay.Count) writer.Write("<div class=\"rsShowMore\">" + (onDay.Count - shown) + " more...</div>");
                writer.Write("</td>");
            }
            writer.Write("</tr></table></div>");
        }

        DateTime WeekStart(DateTime day)
        {
            return day.AddDays(-(((int)day.DayOfWeek - (int)FirstDayOfWeek + 7) % 7));
        }
    }
}
