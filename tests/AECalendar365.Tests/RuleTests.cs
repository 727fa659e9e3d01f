/*
 * These theories and facts go through the same shared Host as the job tests, and each one builds a
 * page with a single changed property or query. Each one asserts on a fragment of the returned
 * HTML, on the rendered entries, or on the subjects Shown lists. The same four entries for adele
 * and alex are the baseline that each filter, colour, licence, secret, option and mailbox source
 * is measured against.
 */
using System;
using Xunit;

// The rules, branches and error paths that the jobs rest on.
[Collection("Host")]
public class RuleTests
{
    /// <summary>
    /// The shared fixture; pages are cached per property set, so each InlineData row with the same
    /// settings reuses its page.
    /// </summary>
    readonly Host host;
    public RuleTests(Host host) { this.host = host; }

    /// <summary>
    /// Each row tests one way to write a filter: "=" matches case-insensitively, "&lt;&gt;"
    /// excludes, "Not" inverts, and a comma gives alternatives. (private) passes StartsWith
    /// Sales,Doc although its shown text starts with neither, yet it fails =sales review and
    /// Review.
    /// </summary>
    [Theory]
    [InlineData("=sales review", "Sales Review")]
    [InlineData("<>Sales Review", "Weekly Standup,(private),Customer Call")]
    [InlineData("Not Contains Stand", "Sales Review,(private),Customer Call")]
    [InlineData("StartsWith Sales,Doc", "Sales Review,(private)")]
    [InlineData("Not EndsWith Call,Review", "Weekly Standup,(private)")]
    [InlineData("Review", "Sales Review")]
    public void SubjectFilter(string filter, string shown)
    {
        Assert.Equal(shown, Host.Shown(host.Get(host.Page("SubjectFilter=" + filter))));
    }

    /// <summary>
    /// Each row changes one property of the Sales Review entry. Asia/Tokyo is UTC+9 and the 10:00
    /// start becomes 19:00, so the default rendering uses a zero offset.
    /// </summary>
    [Theory]
    [InlineData("SuppressStartTime=true", "11:00 <br>Sales Review (Board Room)")]
    [InlineData("SuppressEndTime=true", "10:00 <br>Sales Review (Board Room)")]
    [InlineData("SuppressLocation=true", "10:00 11:00 <br>Sales Review")]
    [InlineData("Options=linebreaks=1", "10:00 11:00 <br>Sales Review<br>Board Room")]
    [InlineData("TimeZoneName=Asia/Tokyo", "19:00 20:00 <br>Sales Review (Board Room)")]
    public void EntryText(string property, string entry)
    {
        Assert.Contains(entry, Host.Entries(host.Get(host.Page(property))));
    }

    /// <summary>
    /// In a colour rule the text before "=" is matched, and the text after "|" labels the legend. A
    /// "$" value sets a CSS class instead of a colour, giving a gray-bordered legend cell and a
    /// class on the appointment. In the last row, colorcoding=left leaves the appointment's
    /// background-color empty.
    /// </summary>
    [Theory]
    [InlineData("adele;alex", "SubjectColors=Standup=#654321", "<td>&nbsp;Standup&nbsp;&nbsp;</td>", "Weekly Standup", "background-color:#654321\"")]
    [InlineData("adele;alex", "LocationColors=Board|Board Rooms=#224466", "<td>&nbsp;Board Rooms&nbsp;&nbsp;</td>", "Sales Review", "background-color:#224466\"")]
    [InlineData("adele;alex", "LocationColors=Board|Board Room=$boardroom", "<td class=boardroom style='border:1px solid gray'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;Board Room&nbsp;", "Sales Review", "rsAptOut boardroom\"")]
    [InlineData("adele;alex", "SubjectColors=Call=$call", "<td class=call style='border:1px solid gray'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;Call&nbsp;", "Customer Call", "rsAptOut call\"")]
    [InlineData("adele:#123456;alex", "Options=colorcoding=left|legendcolumns=1|legendheader=Who:", "Who:<table class=AEEXlegend cellpadding=0 cellspacing=2><tr><td style='border:1px solid gray; background-color:#123456'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;adele&nbsp;&nbsp;</td></tr><tr>", "Weekly Standup", "background-color:\"")]
    public void ColourEntries(string users, string property, string legend, string entry, string look)
    {
        string html = host.Get(host.Page("Users=" + users, property));
        Assert.Contains(legend, html);
        Assert.Contains(look, Host.Appointment(html, entry));
    }

    /// <summary>
    /// Each key is malformed in a different way and the test expects its message; the last row has
    /// no key and instead passes an lk value in tile mode (wp=1).
    /// </summary>
    [Theory]
    [InlineData("AEEX-2-a-b-c-d", "", "License Key Error")]
    [InlineData("WXYZ-1-2-3-4-5", "", "Invalid License Key")]
    [InlineData("AEEX-2-1-100-1-0", "", "No valid SP 2016 License Key")]
    [InlineData("AEEX-2-1-28000-11-0", "", "Outdated License Key")]
    [InlineData("AEEX-3-1-29600-1-5", "", "Invalid License Key")]
    [InlineData("", "?wp=1&lk=WXYZ", "<font color=#c00>Evaluation Version</font>")]
    public void Licence(string key, string query, string message)
    {
        Assert.Contains(message, host.Get(host.Page("LicenseKey=" + key), query));
    }

    [Fact]
    public void LicenceInTileModeWithoutKeyShowsTheNotice()
    {
        // In tile mode without a key, the notice becomes an entry and no "Evaluation" text
        // appears.
        string html = host.Get(host.Page(), "?wp=1");
        Assert.Contains("Test Example Software Exchange Calendar 365 Web Part", Host.Entries(html));
        Assert.DoesNotContain("Evaluation", html);
    }

    [Fact]
    public void SecretEncryptedFromAnotherSecretIsRefused()
    {
        // A secret encrypted from "wrong" decrypts to a value that Graph refuses with 401, so no
        // entries render and the error shows.
        string inner = new TalbeLix.AECalendar365().Encrypt("wrong", "YOUR_SECRET_ENCRYPTION_KEY");
        string html = host.Get(host.Page("ClientSecret=***", "InnerSecret=" + inner));
        Assert.Empty(Host.Entries(html));
        Assert.Contains("Error: The remote server returned an error: (401) Unauthorized.", html);
    }

    [Fact]
    public void SecretNotEncryptedIsUsedAsItIs()
    {
        // An InnerSecret that is not ciphertext is still used and authenticates as s1.
        Assert.Equal(4, Host.Entries(host.Get(host.Page("ClientSecret=***", "InnerSecret=s1"))).Length);
    }

    /// <summary>
    /// Each query overrides one setting on a page whose default view is Week. A bogus
    /// CalendarPeriod falls back to the month header, which {month} stands in for until the test
    /// method fills it in.
    /// </summary>
    [Theory]
    [InlineData("?CalendarPeriod=day&CalendarDate=2026-03-05", "<h2>Thursday, 05 March 2026</h2>")]
    [InlineData("?CalendarPeriod=bogus", "<h2>" + "{month}" + "</h2>")]
    [InlineData("?skin=Forest", "class=\"RadScheduler RadScheduler_Forest\"")]
    [InlineData("?ih=300", "style=\"width:100%;height:300px\"")]
    [InlineData("?CalendarPeriod=month&appointmentsperday=2", "<div class=\"rsShowMore\">2 more...</div>")]
    [InlineData("?CalendarPeriod=month&rowheight=50", "style=\"height:50px;")]
    [InlineData("?mailbox=alex", ">10:00 11:00 <br>Sales Review (Board Room)<")]
    public void QueryOverrides(string query, string expected)
    {
        // {month} becomes the current month in invariant "MMMM yyyy" form, since the expected
        // value can't be fixed in the attribute.
        Assert.Contains(expected.Replace("{month}", DateTime.Today.ToString("MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture)), host.Get(host.Page("DefaultView=Week"), query));
    }

    [Fact]
    public void FirstAndLastDayOfWeekFromTheQuery()
    {
        // With Sunday as 0, days 1 to 5 run Monday to Friday; splitting on the date box class
        // gives one more piece than there are boxes, so five boxes are expected.
        string html = host.Get(host.Page(), "?CalendarPeriod=week&firstdayofweek=1&lastdayofweek=5");
        Assert.Equal(5, html.Split(new[] { "class=\"rsDateBox\"" }, StringSplitOptions.None).Length - 1);
    }

    /// <summary>
    /// The filter value from the query feeds the connected field. It can be read as a date, as in
    /// the first row, or substituted for {filter} inside a property or option.
    /// </summary>
    [Theory]
    [InlineData("Title=Calendar", "?filter=2026-03-05", "<h2>Thursday, 05 March 2026</h2>")]
    [InlineData("CategoryFilter={filter}", "?filter=Customers", ">14:00 15:00 <br>Customer Call<")]
    [InlineData("Options=title=Team {filter}", "?filter=alex", "<h2 class=\"ms-webpart-titleText\">Team alex</h2>")]
    public void ConnectedField(string property, string query, string expected)
    {
        string html = host.Get(host.Page(property), query);
        Assert.Contains(expected, html);
        // Only the category row also checks that the filter keeps Customer Call alone.
        if (property.StartsWith("Category")) Assert.Equal("Customer Call", Host.Shown(html));
    }

    /// <summary>
    /// Either the AEdisabled query or a title ending in "/disabled" renders the part as an empty
    /// div.
    /// </summary>
    [Theory]
    [InlineData("Calendar", "?AEdisabled=1")]
    [InlineData("Calendar/disabled", "")]
    public void Disabled(string title, string query)
    {
        Assert.Contains("<div id=\"Calendar\" class=\"\"></div>", host.Get(host.Page("Title=" + title), query));
    }

    [Theory]
    [InlineData("ClientSecret=wrong", "", "Error: The remote server returned an error: (401) Unauthorized.")]
    [InlineData("Users=adele;nobody;alex", "?AEtrace=1", "<li>Graph Error: The remote server returned an error: (404) Not Found.")]
    public void Errors(string property, string query, string message)
    {
        string html = host.Get(host.Page(property), query);
        Assert.Contains(message, html);
        // An unknown mailbox fails on its own with 404 in the trace, and the other two still give
        // four entries; a wrong secret leaves none.
        Assert.Equal(property.StartsWith("Users") ? 4 : 0, Host.Entries(html).Length);
    }

    /// <summary>
    /// Each row sets one option and looks for its trace in the page. pagerefresh=2 becomes 120000
    /// ms, two minutes at 60000 each, and freebusycaption takes five captions split on ";".
    /// </summary>
    [Theory]
    [InlineData("javascript=var aeTest=1", "", "<script type='text/javascript'>var aeTest=1</script>")]
    [InlineData("css=.aeTest{color:red}", "", ".aeTest{color:red}</style>")]
    [InlineData("pagerefresh=2", "", "setTimeout(\"AEEXpageReload();\",120000);")]
    [InlineData("fixwidth=1", "", ".rsApt {min-width:100% !important}")]
    [InlineData("tooltiptitle=Info", "", "options.title = 'Info';")]
    [InlineData("freebusylegend=1|freebusycaption=f;t;b;o;w|freebusywidth=3", "", "<td>&nbsp;w&nbsp;&nbsp;</td></tr></table>")]
    [InlineData("weekviewrowheight=40", "?CalendarPeriod=week", "style=\"height:40px;")]
    [InlineData("dayviewrowheight=45", "?CalendarPeriod=day", "style=\"height:45px;")]
    [InlineData("dayheaderdateformat='D'dd", "", "<div class=\"rsDateBox\">D01</div>")]
    [InlineData("weekviewdateformat='W'dd", "?CalendarPeriod=week", "<h2>W")]
    [InlineData("", "?ifr=7", "window.parent.document.getElementById('AEIF_7')")]
    public void Options(string options, string query, string expected)
    {
        Assert.Contains(expected, host.Get(host.Page("Options=" + options), query));
    }

    [Fact]
    public void CssFileIsRegisteredInTheHead()
    {
        string html = host.Get(host.Page("Options=cssfile=team.css"));
        // InRange requires the link to appear and to come before </head>; a missing link gives -1
        // and fails.
        Assert.InRange(html.IndexOf("/_layouts/15/images/AEXCalendarEnterpriseWebpart/team.css"), 0, html.IndexOf("</head>"));
    }

    [Fact]
    public void TooltipTemplateLeavesOutWhatItDoesNotName()
    {
        // The template pairs a label with a field, separated by ";", so Attendees is left out of
        // the tooltip and, on the tooltip=0 page, out of the click form too.
        string page = host.Page("ToolTipTemplate=Host:Organizer;Body:Body", "Options=tooltip=0");
        Assert.Contains("title=\"\nHost:\nAdele Vance\n\nBody:\nRound of the team.\n\"", Host.Appointment(host.Get(host.Page("ToolTipTemplate=Host:Organizer;Body:Body")), "Weekly Standup"));
        string form = host.PostBack(page, host.Get(page), "Click:MonthView:0");
        Assert.Contains("value=\"Adele Vance\"", form);
        Assert.DoesNotContain("Attendees", form);
    }

    /// <summary>
    /// Each row is one mailbox syntax: a group in [@…], its siteusers or claims form (%2B is "+"),
    /// placeholders such as {uid}, {accountname} filled from the query (%5C is "\"), a plain
    /// address, and %23 for "#".
    /// </summary>
    [Theory]
    [InlineData("[@Sales]", "Sales Review,Customer Call,Plant Visit")]
    [InlineData("[@Sales/siteusers]", "Sales Review,Customer Call,Plant Visit")]
    [InlineData("[@c:0%2B.w|s-1-5-21-2001/claims]", "Sales Review,Customer Call,Plant Visit")]
    [InlineData("{uid}", "Weekly Standup,(private)")]
    [InlineData("{usermail};{siteowner}", "Weekly Standup,(private),Plant Visit")]
    [InlineData("{accountname}&accountname=CONTOSO%5Calex", "Sales Review,Customer Call")]
    [InlineData("megan@contoso.example;trace", "Plant Visit")]
    [InlineData("sales%23emea", "EMEA Sync")]
    public void MailboxSources(string mailbox, string shown)
    {
        string html = host.Get(host.Page(), "?mailbox=" + mailbox);
        Assert.Equal(shown, Host.Shown(html));
        // The provider trace appears exactly when the mailbox ends in ";trace".
        Assert.Equal(mailbox.EndsWith("trace"), html.Contains("ExchangeSchedulerProvider:<br>"));
    }
}
