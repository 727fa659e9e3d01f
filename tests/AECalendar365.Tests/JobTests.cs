/*
 * Every test here shares one Host from the "Host" collection, so all of them use the same running
 * site and its cache of generated pages. Each test builds a page for a set of web part properties
 * with Page, fetches it with Get or clicks on it with PostBack, and then checks what was rendered.
 * It reads the entries, the opening markup of single appointments, or plain text. Trace is the one
 * test that edits the shared site.xml, and it puts the file back in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// One test a job of the web part (../shared/JOBS.md), through the example's host.
[Collection("Host")]
public class JobTests
{
    /// <summary>
    /// The fixture xUnit injects; Page returns the same .aspx file for the same property set, so
    /// tests that repeat a configuration reuse one page.
    /// </summary>
    readonly Host host;
    public JobTests(Host host) { this.host = host; }

    [Fact]
    public void Calendar()
    {
        string html = host.Get(host.Page());
        // With the default settings (adele;alex, Sunday to Saturday), four entries come back from
        // the graph data in start-time order. Only the recurring one carries the icon, the private
        // one shows no location, and Customer Call has none to show.
        Assert.Equal(new[] { "08:00 09:00 <br><img src='/_layouts/15/images/AEXCalendarEnterpriseWebpart/recurring.gif'>Weekly Standup (Room 1)",
            "10:00 11:00 <br>Sales Review (Board Room)", "12:00 13:00 <br>(private)", "14:00 15:00 <br>Customer Call" }, Host.Entries(html));
        // The border colour differs for each of the four entries; the exact values are what the
        // test expects from the default BusyTypeColor.
        Assert.Contains("border-color:#0088FF;", Host.Appointment(html, "Weekly Standup"));
        Assert.Contains("border-color:#BAF2F1;", Host.Appointment(html, "Sales Review"));
        Assert.Contains("border-color:#ED8EEE;", Host.Appointment(html, "(private)"));
        Assert.Contains("border-color:#555555;", Host.Appointment(html, "Customer Call"));
        Assert.Contains("Body:\nQ1+Q2 figures.", Host.Appointment(html, "Sales Review"));
        // An empty BusyTypeColor changes only the look; all four entries still render.
        Assert.Equal(4, Host.Entries(host.Get(host.Page("BusyTypeColor="))).Length);
    }

    [Fact]
    public void ViewsAndNavigation()
    {
        // Options takes several name=value settings joined by "|"; trace=1 adds the text checked
        // after the day switch.
        string page = host.Page("DefaultView=Week", "Options=timezonecorrection=1|trace=1");
        // DayOfWeek counts Sunday as 0, so on a Wednesday this subtracts 3 days and lands on the
        // Sunday that starts the default week.
        DateTime week = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
        string html = host.Get(page);
        // The invariant "d" pattern gives month/day/year, so the header reads first day - last day
        // of that Sunday-to-Saturday week.
        Assert.Contains("<h2>" + week.ToString("d", CultureInfo.InvariantCulture) + " - " + week.AddDays(6).ToString("d", CultureInfo.InvariantCulture) + "</h2>", html);
        // Postback arguments take the form Command:View, as the scheduler's links send them.
        html = host.PostBack(page, html, "NavigateToNextPeriod:WeekView");
        Assert.Contains("<h2>" + week.AddDays(7).ToString("d", CultureInfo.InvariantCulture) + " - ", html);
        html = host.PostBack(page, html, "SwitchToDayView:WeekView");
        Assert.Contains("Selected Date corrected=", html);
        // The selected date moved a week forward, so the month header shows the month of today
        // plus 7 days, which can differ from the current month near its end.
        html = host.PostBack(page, html, "SwitchToMonthView:DayView");
        Assert.Contains("<h2>" + DateTime.Today.AddDays(7).ToString("MMMM yyyy", CultureInfo.InvariantCulture) + "</h2>", html);
    }

    [Fact]
    public void Filters()
    {
        // The comma gives alternatives, so an entry that contains either word stays, in the order
        // it is shown.
        Assert.Equal("Sales Review,Customer Call", Host.Shown(host.Get(host.Page("SubjectFilter=Contains Sales,Call"))));
        Assert.Equal("Weekly Standup", Host.Shown(host.Get(host.Page("CategoryFilter=Team"))));
    }

    [Fact]
    public void ColoursAndLegends()
    {
        // In a Users entry the text after ":" is the colour and the text after "|" is the legend
        // name; alex has no name, so the legend shows the mailbox itself.
        string html = host.Get(host.Page("Users=adele:#123456|Ann Lee;alex:#654321", "ShowFreeBusyLegend=true"));
        Assert.Contains("background-color:#123456'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;Ann Lee&nbsp;&nbsp;</td>", html);
        Assert.Contains("background-color:#654321'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;alex&nbsp;&nbsp;</td>", html);
        // Weekly Standup takes adele's colour as its background.
        Assert.Contains("background-color:#123456\"", Host.Appointment(html, "Weekly Standup"));
        Assert.Contains("<table class=AEEXfreebusy", html);
        Assert.Contains("background-color:tomato'>&nbsp;</td><td>&nbsp;working elsewhere&nbsp;", html);
        // %23 decodes to "#" and %26 to "&", so the name R&D from the query replaces the Users
        // setting and shows HTML-encoded.
        Assert.Contains("<td>&nbsp;R&amp;D&nbsp;&nbsp;</td>", host.Get(host.Page(), "?mailbox=adele:%23123456|R%26D"));
    }

    [Fact]
    public void Details()
    {
        string html = host.Get(host.Page());
        Assert.Contains("function OnClientAppointmentClick(sender, eventArgs)", html);
        string standup = Host.Appointment(html, "Weekly Standup");
        Assert.Contains("title=\"\nOrganizer:\nAdele Vance\n\nAttendees:\nAlex Wilber; Megan Bowen\n\nBody:\nRound of the team.\n\"", standup);
        // The click handler gets the scheduler element Calendar_ctl00 with its quotes
        // HTML-encoded, plus the arguments built from the clicked appointment.
        Assert.Contains("onclick=\"OnClientAppointmentClick(document.getElementById(&#39;Calendar_ctl00&#39;), rsAptArgs(this))\"", standup);

        // On this page, Click:MonthView:0 on the first appointment returns a form whose fields
        // hold the same details as the tooltip.
        string page = host.Page("Options=tooltip=0");
        html = host.PostBack(page, host.Get(page), "Click:MonthView:0");
        foreach (string field in new[] { "Description\" class=\"\" style=\"width:100%\" value=\"Round of the team.\"", "Location\" class=\"\" style=\"width:100%\" value=\"Room 1\"",
            "Organizer\" class=\"\" style=\"width:100%\" value=\"Adele Vance\"", "Attendees\" class=\"\" style=\"width:100%\" value=\"Alex Wilber; Megan Bowen\"" })
            Assert.Contains(field, html);
        // Cancel closes the form, and the month view comes back with all four entries.
        html = host.PostBack(page, html, "Cancel:MonthView:0");
        Assert.DoesNotContain("rsAdvancedEdit", html);
        Assert.Equal(4, Host.Entries(html).Length);
    }

    [Fact]
    public void MailboxSources()
    {
        // A bracketed name as the Users source gives three subjects, including Plant Visit, which
        // the default adele;alex pair never shows.
        Assert.Equal("Weekly Standup,(private),Plant Visit", Host.Shown(host.Get(host.Page("Users=[Project Team]"))));
    }

    [Fact]
    public void Connection()
    {
        // With filter=alex in the query, only the two entries that also appear for mailbox=alex in
        // RuleTests remain.
        Assert.Equal("Sales Review,Customer Call", Host.Shown(host.Get(host.Page(), "?filter=alex")));
    }

    [Fact]
    public void Secret()
    {
        // With ClientSecret masked as ***, the test expects InnerSecret, the secret encrypted
        // under this key, to be decrypted and to authenticate, which yields all four entries.
        string inner = new TalbeLix.AECalendar365().Encrypt("s1", "YOUR_SECRET_ENCRYPTION_KEY");
        Assert.Equal(4, Host.Entries(host.Get(host.Page("ClientSecret=***", "InnerSecret=" + inner))).Length);
    }

    [Fact]
    public void Licence()
    {
        Assert.Contains("30 day Evaluation period: 30 days left", host.Get(host.Page()));
        // Forty days back is past the 30-day evaluation, so the expired message shows and a notice
        // entry appears among the entries.
        string html = host.Get(host.Page("InstallDate=@DateTime.Today.AddDays(-40)"));
        Assert.Contains("30 day Evaluation period has expired!", html);
        Assert.Contains("Test Example Software Exchange Calendar 365 Web Part", Host.Entries(html));
    }

    [Fact]
    public void NotConfigured()
    {
        Assert.Contains("Please configure the Exchange Calendar web part<br>", host.Get(host.Page("DirectoryID=")));
    }

    [Fact]
    public void LocalTest()
    {
        // localtest=1 yields one Local Test entry, which the SubjectColors word "Local" matches
        // and colours green; the trace confirms that no Graph session opened.
        string html = host.Get(host.Page("Options=localtest=1|trace=1", "SubjectColors=Local=#00AA00"));
        Assert.Equal(new[] { "Local Test" }, Host.Entries(html));
        Assert.Contains("background-color:#00AA00\"", Host.Appointment(html, "Local Test"));
        Assert.DoesNotContain("GraphSession opened", html);
    }

    [Fact]
    public void PageOptions()
    {
        string html = host.Get(host.Page("Options=header=TOP-TEXT|footer=BOTTOM-TEXT"));
        // The header text must come before the scheduler's content table, and the footer text
        // after it.
        Assert.True(html.IndexOf("TOP-TEXT") < html.IndexOf("rsContentTable") && html.IndexOf("rsContentTable") < html.IndexOf("BOTTOM-TEXT"));
    }

    [Fact]
    public void Trace()
    {
        // AEtrace=1 adds the trace to the calendar, while AEtrace=99 gives the trace without the
        // calendar table.
        string html = host.Get(host.Page(), "?AEtrace=1");
        Assert.Contains("<li>Subject 1:Weekly Standup", html);
        Assert.Contains("ExchangeSchedulerProvider:<br><li>ExchangeSchedulerProvider.GetAppointments", html);
        html = host.Get(host.Page(), "?AEtrace=99");
        Assert.Contains("<li>Subject 1:Weekly Standup", html);
        Assert.DoesNotContain("rsContentTable", html);
        // A visitor who is not one of the web's administrators gets the calendar without a trace.
        string siteXml = Path.Combine(host.Site, "App_Data/site.xml"), site = File.ReadAllText(siteXml);
        // Renaming the admins attribute takes the visitor out of the web's administrators; the
        // finally block restores the file so the other tests sharing the Host see the original.
        File.WriteAllText(siteXml, site.Replace(" admins=", " owners="));
        try
        {
            // Both trace requests, in AEtrace and in the mailbox suffix, are ignored here, and
            // only adele's two entries are shown.
            html = host.Get(host.Page(), "?AEtrace=99&mailbox=adele;trace");
            Assert.Equal("Weekly Standup,(private)", Host.Shown(html));
            Assert.DoesNotContain("<li>Subject 1:", html);
            Assert.DoesNotContain("ExchangeSchedulerProvider:<br>", html);
        }
        finally { File.WriteAllText(siteXml, site); }
    }

    [Fact]
    public void ToolPane()
    {
        // ToolPaneView=2 adds the web part's heading, which a plain view leaves out.
        Assert.Contains("Exchange Calendar 365 Web Part<br>", host.Get(host.Page(), "?ToolPaneView=2"));
        Assert.DoesNotContain("Exchange Calendar 365 Web Part<br>", host.Get(host.Page()));
    }
}
