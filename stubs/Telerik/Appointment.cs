// Stand-in for Telerik.Web.UI (the RadScheduler control), which is not here: the appointment,
// the provider base, and the settings, event and form types that the web part uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public enum SchedulerViewType { DayView, WeekView, MonthView, TimelineView }
    public enum SchedulerNavigationCommand { SwitchToDayView, SwitchToWeekView, SwitchToMonthView, NavigateToNextPeriod, NavigateToPreviousPeriod }
    /// <summary>
    /// Telerik also has other form modes, such as Insert, Edit and AdvancedInsert; only Hidden and
    /// AdvancedEdit exist here.
    /// </summary>
    public enum SchedulerFormMode { Hidden, AdvancedEdit }
    public enum RecurrenceState { NotRecurring, Master, Occurrence, Exception }
    public enum GroupingDirection { Horizontal, Vertical }
    public enum OverflowBehavior { Auto, Expand }

    public class Appointment
    {
        public object ID { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string ToolTip { get; set; }
        public Color BorderColor { get; set; }
        public Color BackColor { get; set; }
        public string CssClass { get; set; }
        public RecurrenceState RecurrenceState { get; set; }
        public readonly AppointmentAttributes Attributes = new AppointmentAttributes();
    }

    // Custom attributes of an appointment; a missing one reads as null.
    public class AppointmentAttributes : Dictionary<string, string>
    {
        public new string this[string key]
        {
            get { string value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }
    }

    public class AppointmentCollection : List<Appointment>
    {
        public Appointment FindByID(object id) { return Find(a => Equals(a.ID, id)); }
    }

    /// <summary>
    /// Both classes carry no members here, unlike Telerik's, which hold properties such as a
    /// resource's type, key and text.
    /// </summary>
    public class Resource { }
    public class ResourceType { }

    /// <summary>
    /// Only the three reading methods are abstract here. Telerik's provider base also requires
    /// Insert, Update and Delete.
    /// </summary>
    public abstract class SchedulerProviderBase
    {
        public abstract IEnumerable<Appointment> GetAppointments(RadScheduler owner);
        public abstract IEnumerable<ResourceType> GetResourceTypes(RadScheduler owner);
        public abstract IEnumerable<Resource> GetResourcesByType(RadScheduler owner, string resourceType);
    }

    public class MonthViewSettings
    {
        public bool AdaptiveRowHeight { get; set; }
        public string HeaderDateFormat { get; set; }
        public string DayHeaderDateFormat { get; set; }
        public string FirstDayHeaderDateFormat { get; set; }
        public int VisibleAppointmentsPerDay { get; set; }
    }

    public class WeekViewSettings
    {
        public string HeaderDateFormat { get; set; }
    }

    // Telerik's own look and features: kept, not used.
    public class TimelineViewSettings
    {
        public string GroupBy { get; set; }
        public TimeSpan SlotDuration { get; set; }
        public int NumberOfSlots { get; set; }
        public int TimeLabelSpan { get; set; }
        public bool ShowResourceHeaders { get; set; }
        public GroupingDirection GroupingDirection { get; set; }
        public bool UserSelectable { get; set; }
        public bool EnableExactTimeRendering { get; set; }
        public string ColumnHeaderDateFormat { get; set; }
        public TimeSpan StartTime { get; set; }
    }

    public class AdvancedFormSettings
    {
        public bool EnableResourceEditing { get; set; }
        public bool Enabled { get; set; }
        public bool Modal { get; set; }
        public bool EnableCustomAttributeEditing { get; set; }
    }

    public class RemindersSettings
    {
        public bool Enabled { get; set; }
    }

    public class SchedulerStrings
    {
        public string AdvancedSubject = "Subject";
        public string AdvancedDescription = "Description";
    }

    public class SchedulerEventArgs : EventArgs
    {
        public SchedulerEventArgs(Appointment appointment) { Appointment = appointment; }
        public Appointment Appointment { get; private set; }
    }

    public class AppointmentCancelingEditEventArgs : SchedulerEventArgs
    {
        public AppointmentCancelingEditEventArgs(Appointment appointment) : base(appointment) { }
    }

    public class AppointmentInsertEventArgs : SchedulerEventArgs
    {
        public AppointmentInsertEventArgs(Appointment appointment) : base(appointment) { }
    }

    public class SchedulerNavigationCommandEventArgs : EventArgs
    {
        public SchedulerNavigationCommandEventArgs(SchedulerNavigationCommand command) { Command = command; }
        public SchedulerNavigationCommand Command { get; private set; }
    }

    public class SchedulerFormContainer : Control, INamingContainer
    {
        public SchedulerFormMode Mode { get; set; }
    }

    public class SchedulerAppointmentContainer : SchedulerFormContainer
    {
        public Appointment Appointment { get; set; }
    }

    public class SchedulerFormCreatedEventArgs : EventArgs
    {
        public SchedulerFormCreatedEventArgs(SchedulerFormContainer container) { Container = container; }
        public SchedulerFormContainer Container { get; private set; }
    }

    public delegate void AppointmentClickEventHandler(object sender, SchedulerEventArgs e);
    public delegate void AppointmentCancelingEditEventHandler(object sender, AppointmentCancelingEditEventArgs e);
    public delegate void AppointmentInsertEventHandler(object sender, AppointmentInsertEventArgs e);
    public delegate void SchedulerFormCreatedEventHandler(object sender, SchedulerFormCreatedEventArgs e);
    public delegate void SchedulerNavigationCommandEventHandler(object sender, SchedulerNavigationCommandEventArgs e);

    // A text box with its wrapper and label classes.
    public class RadTextBox : WebControl
    {
        public string Text { get; set; }
        public string Label { get; set; }
        public bool ReadOnly { get; set; }
        public bool AutoPostBack { get; set; }
        public int MaxLength { get; set; }
        public bool Wrap { get; set; }
        public string WrapperCssClass { get; set; }
        public string LabelCssClass { get; set; }

        /// <summary>
        /// Renders a plain input that ignores MaxLength, AutoPostBack and Wrap, and nothing reads
        /// the posted value back into Text. Telerik's RadTextBox applies those settings and keeps
        /// typed text across postbacks.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<span class=\"" + WrapperCssClass + "\">");
            if (!string.IsNullOrEmpty(Label)) writer.Write("<label class=\"" + LabelCssClass + "\" for=\"" + ClientID + "\">" + System.Web.HttpUtility.HtmlEncode(Label) + "</label>");
            writer.Write("<input type=\"text\" id=\"" + ClientID + "\" name=\"" + UniqueID + "\" class=\"" + CssClass + "\" style=\"width:" + Width + "\" value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(Text) + "\"" + (ReadOnly ? " readonly=\"readonly\"" : "") + " /></span>");
        }
    }
}
