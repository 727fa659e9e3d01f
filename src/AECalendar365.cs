/*
 * Renders one or more Office 365 mailbox calendars on a SharePoint page as a read-only Telerik
 * RadScheduler, with every setting held in a personalizable web part property. The ASP.NET page
 * lifecycle drives the work. OnInit ensures a ScriptManager exists. CreateChildControls parses the
 * pipe-separated Options string, evaluates the license key, and builds and configures the
 * scheduler. OnPreRender resolves the mailbox list, gets a client-credentials token, reads each
 * mailbox's calendar view from Microsoft Graph into Appointment objects, and binds them.
 * RenderContents writes the scheduler HTML, followed by legends, scripts and styles. These stages
 * hand state to each other through instance fields such as theScheduler, the color arrays, the
 * license message and the lit and dmp HTML accumulators, so they depend on running in lifecycle
 * order within one request.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Net;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Telerik.Web.UI;
using System.Linq;
using System.IO;

[assembly: WebResource("AEXCalendarEnterpriseWebpart.Icons.recurring.gif", "image/gif")]

namespace TalbeLix
{

    // Telerik Scheduler

    public class AECalendar365 : WebPart
    {
        /// <summary>
        /// Default pixel row height. Month view uses it when CalendarEntryHeight is 0, week and day
        /// views start from it, and any other view falls back to it.
        /// </summary>
        private const int rowHeightDefault = 34;
        /// <summary>
        /// Separator placed around tooltip labels and between tooltip sections. The client popup
        /// script turns each "\n" into a &lt;br /&gt; tag.
        /// </summary>
        private const string ToolTipLineBreak = "\n";

        /// <summary>
        /// Tenant directory ID. OnLoad returns early while it is empty. OnPreRender needs it (with
        /// ApplicationID, ClientSecret and MailDomain) before fetching anything, and it becomes the
        /// path segment of the token URL.
        /// </summary>
        protected String _DirectoryID = "";
        [WebDescription("Enter your Office 365 Tenant Directory ID"),
        Personalizable(),
        Category("Office 365 Settings"),
        WebBrowsable(true),
        WebDisplayName("Directory ID")]
        public string DirectoryID
        {
            get { return _DirectoryID; }
            set { _DirectoryID = value; }
        }

        /// <summary>
        /// Sent as client_id in the client-credentials token request. The fetch is skipped and a
        /// configuration message is shown while it is empty.
        /// </summary>
        protected String _ApplicationID = "";
        [WebBrowsable(true),
        WebDescription("Enter your Office 365 Application ID"),
        WebDisplayName("Application ID"),
        Personalizable(),
        Category("Office 365 Settings")]
        public string ApplicationID
        {
            get { return _ApplicationID; }
            set { _ApplicationID = value; }
        }

        /// <summary>
        /// Once OnPreRender sees a value other than "***", it encrypts the value into InnerSecret,
        /// replaces this property with "***" and marks personalization dirty. From then on the
        /// stored value is only the mask.
        /// </summary>
        protected String _ClientSecret = "";
        [WebDescription("Enter your Office 365 Client Secret"),
        WebDisplayName("Client Secret"),
        Personalizable(),
        WebBrowsable(true),
        Category("Office 365 Settings")]
        public string ClientSecret
        {
            get { return _ClientSecret; }
            set { _ClientSecret = value; }
        }

        /// <summary>
        /// Hidden property holding the Base64 ciphertext of the client secret. OnPreRender decrypts
        /// it on each request while ClientSecret is "***". If decryption throws, the stored text
        /// itself is used as the secret.
        /// </summary>
        protected String _InnerSecret;
        [WebDisplayName("Hidden Secret"),
        Personalizable(),
        WebBrowsable(false)]
        public string InnerSecret
        {
            get { return _InnerSecret; }
            set { _InnerSecret = value; }
        }

        /// <summary>
        /// Appended after "@" to every mailbox entry that has no "@" of its own. With the tile
        /// query value "domain", tile mode can swap in another domain.
        /// </summary>
        protected String _MailDomain = "";
        [WebDescription("Enter the user mail domain"),
        WebDisplayName("Mail Domain"),
        Personalizable(),
        Category("Office 365 Settings"),
        WebBrowsable(true)]
        public string MailDomain
        {
            get { return _MailDomain; }
            set { _MailDomain = value; }
        }

        /// <summary>
        /// Mailbox list split on ";" or ",". Each entry has the form alias[:color][|friendly name].
        /// A leading "[" marks a SharePoint or AD group, placeholders such as {uid} are
        /// substituted, and a trailing ";trace" turns on tracing. The query value "mailbox" or a
        /// connected field can replace the whole list.
        /// </summary>
        protected String _Users = "";
        [Personalizable(),
        WebDescription("Enter the user calendar(s) to be displayed, separated by semicolon (;)"),
        WebBrowsable(true),
        WebDisplayName("Mailbox Calendar(s)")]
        public string Users
        {
            get { return _Users; }
            set { _Users = value; }
        }

        /// <summary>
        /// When set, each Graph request carries a Prefer outlook.timezone header with this name, so
        /// returned start and end times are expressed in that zone instead of Graph's default.
        /// </summary>
        protected String _TimeZoneName = "";
        [WebDescription("Enter the optional desired time zone name (as eg. 'Eastern Standard Time"),
        Personalizable(),
        WebBrowsable(true),
        WebDisplayName("Time Zone")]
        public string TimeZoneName
        {
            get { return _TimeZoneName; }
            set { _TimeZoneName = value; }
        }

        /// <summary>
        /// Fractional hour. OnPreRender turns the integer part into hours and the fraction into
        /// minutes, so 8.5 becomes 08:30. This value sets the work day start, the day start and the
        /// timeline start, and the query value "workdaystart" overrides it.
        /// </summary>
        protected float _WorkDayStart = 8.000f;
        [WebDisplayName("Work Day Start Hour"),
        WebDescription("Enter the Calendar Work Day Start Hour, e.g. 7 or 8.5"),
        WebBrowsable(true),
        Personalizable()]
        public float WorkDayStart
        {
            get { return _WorkDayStart; }
            set { _WorkDayStart = value; }
        }

        /// <summary>
        /// Same fractional-hour rule as the start, so 17.25 becomes 17:15. It sets the work day end
        /// and the day end, and the query value "workdayend" overrides it.
        /// </summary>
        protected float _WorkDayEnd = 17.000f;
        [WebDescription("Enter the Calendar Work Day End Hour, e.g. 17 or 18.5"),
        Personalizable(),
        WebBrowsable(true),
        WebDisplayName("Work Day End Hour")]
        public float WorkDayEnd
        {
            get { return _WorkDayEnd; }
            set { _WorkDayEnd = value; }
        }

        /// <summary>
        /// The query value "firstdayofweek" overrides this with an integer cast straight to
        /// DayOfWeek, where 0 is Sunday.
        /// </summary>
        protected DayOfWeek _FirstDayOfWeek = DayOfWeek.Monday;
        [WebBrowsable(true),
        Personalizable(),
        WebDescription("Select the first Day of Week"),
        WebDisplayName("First Day of Week")]
        public DayOfWeek FirstDayOfWeek
        {
            get { return _FirstDayOfWeek; }
            set { _FirstDayOfWeek = value; }
        }

        /// <summary>
        /// The query value "lastdayofweek" overrides this with the same integer-to-DayOfWeek cast
        /// used for the first day.
        /// </summary>
        protected DayOfWeek _LastDayOfWeek = DayOfWeek.Friday;
        [Personalizable(),
        WebDescription("Select the last Day of Week"),
        WebBrowsable(true),
        WebDisplayName("Last Day of Week")]
        public DayOfWeek LastDayOfWeek
        {
            get { return _LastDayOfWeek; }
            set { _LastDayOfWeek = value; }
        }

        /// <summary>
        /// Skin choices. The chosen member's name is passed to RadScheduler.Skin via ToString, so
        /// each name has to match a Telerik skin name exactly. The query value "skin" is parsed
        /// against these names with Enum.Parse, which is case-sensitive.
        /// </summary>
        public enum CalendarSkinEn
        {
            Black,
            Default,
            Forest,
            Hay,
            Metro,
            Office2007,
            Office2010Black,
            Office2010Blue,
            Office2010Silver,
            Outlook,
            Simple,
            Sitefinity,
            Sunset,
            Telerik,
            Transparent,
            Vista,
            Web20,
            WebBlue,
            Windows7,
        }
        /// <summary>
        /// Default Metro. Tile mode forces Metro whatever is stored, and RenderContents adds a
        /// white header-title rule only for Metro.
        /// </summary>
        protected CalendarSkinEn _CalendarSkin = CalendarSkinEn.Metro;
        [Personalizable(),
        WebBrowsable(true),
        WebDisplayName("Calendar Skin"),
        WebDescription("Choose a Calendar Skin")]
        public CalendarSkinEn CalendarSkin
        {
            get { return _CalendarSkin; }
            set { _CalendarSkin = value; }
        }

        /// <summary>
        /// Becomes MonthView.VisibleAppointmentsPerDay, and the query value "appointmentsperday"
        /// overrides it.
        /// </summary>
        protected int _VisibleAppointmentsPerDay = 5;
        [WebDisplayName("Visible Appointments per Day"),
        WebDescription("Enter how many Calendar Entries are visible per Day. If there are more then a \"more link\" appears."),
        WebBrowsable(true),
        Personalizable()]
        public int VisibleAppointmentsPerDay
        {
            get { return _VisibleAppointmentsPerDay; }
            set { _VisibleAppointmentsPerDay = value; }
        }

        /// <summary>
        /// A value of 0 lets the scheduler expand to its content. Any other value sets a pixel
        /// height with automatic overflow. A non-empty query value "ih" overrides it, which lets an
        /// embedding frame choose the height.
        /// </summary>
        protected int _CalendarHeight = 0;
        [Personalizable(),
        WebDescription("Enter the optional desired Calendar Height in pixel. Set 0 for automatic height."),
        WebBrowsable(true),
        WebDisplayName("Calendar Height (pixel)")]
        public int CalendarHeight
        {
            get { return _CalendarHeight; }
            set { _CalendarHeight = value; }
        }

        /// <summary>
        /// Sign selects the unit. Positive means pixels. Negative means a percentage of its
        /// absolute value, so -80 gives 80%. Zero means 100%. The last two cases also prepend an
        /// rsTopWrap width rule to cssStyle.
        /// </summary>
        protected int _CalendarWidth = 0;
        [WebDescription("Enter the optional desired Calendar Width in pixel. Set 0 for default width."),
        WebDisplayName("Calendar Width (pixel)"),
        Personalizable(),
        WebBrowsable(true)]
        public int CalendarWidth
        {
            get { return _CalendarWidth; }
            set { _CalendarWidth = value; }
        }

        /// <summary>
        /// Month view row height in pixels, where 0 falls back to rowHeightDefault. The query value
        /// "rowheight" overrides it.
        /// </summary>
        protected int _CalendarEntryHeight = rowHeightDefault;
        [WebBrowsable(true),
        WebDisplayName("Month View Entry Height (pixel)"),
        WebDescription("Enter the desired Month View Calendar Entry Height in pixel. Set 0 or 34 for two rows)."),
        Personalizable()]
        public int CalendarEntryHeight
        {
            get { return _CalendarEntryHeight; }
            set { _CalendarEntryHeight = value; }
        }

        /// <summary>
        /// Five colors separated by ";". The free/busy position from Graph's showAs indexes them: 0
        /// free, 1 tentative, 2 busy, 3 out of office, 4 working elsewhere. They are used for
        /// appointment borders and the legend. An empty value turns off both.
        /// </summary>
        protected String _BusyTypeColor = "#555555;#BAF2F1;#0088FF;#ED8EEE;tomato";
        [WebBrowsable(true),
        Personalizable(),
        WebDescription("Enter the desired Busy Type color codings (free, tentative, busy, out of office, working elsewhere), separated by semicolon (;)"),
        WebDisplayName("Busy Type Colors")]
        public string BusyTypeColor
        {
            get { return _BusyTypeColor; }
            set { _BusyTypeColor = value; }
        }

        /// <summary>
        /// Startup view choices. CreateChildControls maps each one to the matching
        /// SchedulerViewType when no CalendarPeriod query value is given.
        /// </summary>
        public enum Views
        {
            Month,
            Week,
            Day
        }
        /// <summary>
        /// Used only when the request has no CalendarPeriod query value.
        /// </summary>
        protected Views _DefaultView = Views.Month;
        [WebDescription("choose the startup calendar view"),
        WebDisplayName("Default View"),
        WebBrowsable(true),
        Personalizable()]
        public Views DefaultView
        {
            get { return _DefaultView; }
            set { _DefaultView = value; }
        }

        /// <summary>
        /// An event is kept only when its raw categories text contains this value wrapped in double
        /// quotes, which is a case-sensitive exact name match. The value "{filter}" is replaced by
        /// the connected field's value, or cleared when there is none.
        /// </summary>
        protected String _CategoryFilter = "";
        [Personalizable(),
        WebDescription("optionally enter the Category to filter the appointments by category"),
        WebDisplayName("Category Filter"),
        WebBrowsable(true)]
        public string CategoryFilter
        {
            get { return _CategoryFilter; }
            set { _CategoryFilter = value; }
        }
        /// <summary>
        /// Parsed once in CreateChildControls into SubjFiNot, SubjFiOperator and SubjFiValue.
        /// FilterMatch then applies those to each event subject, and commas in the value give
        /// alternatives.
        /// </summary>
        protected String _SubjectFilter = "";
        [WebDisplayName("Subject Filter"),
        WebDescription("Example:\n=Lunch\n<>Sales\nContains Meeting\nNot Contains Meeting\nStartsWith Business\nNot StartsWith Business\nEndsWith Business\nNot EndsWith Business"),
        WebBrowsable(true),
        Personalizable()]
        public string SubjectFilter
        {
            get { return _SubjectFilter; }
            set { _SubjectFilter = value; }
        }

        /// <summary>
        /// Pairs of the form text=color separated by ";". A subject containing the text gets that
        /// background, and a value starting with "$" is treated as a CSS class name instead of a
        /// color.
        /// </summary>
        protected String _SubjectColors = "";
        [WebDescription("optionally enter the event colors to be associated with the event subject"),
        WebBrowsable(true),
        WebDisplayName("Subject Color Coding"),
        Personalizable()]
        public string SubjectColors
        {
            get { return _SubjectColors; }
            set { _SubjectColors = value; }
        }

        /// <summary>
        /// Pairs of the form text[|label]=color separated by ";". A location containing the text
        /// gets that color or "$" CSS class, and the optional label is what the legend shows.
        /// </summary>
        protected String _LocationColors = "";
        [WebDescription("optionally enter the event colors to be associated with the event location"),
        WebDisplayName("Location Color Coding"),
        Personalizable(),
        WebBrowsable(true)]
        public string LocationColors
        {
            get { return _LocationColors; }
            set { _LocationColors = value; }
        }

        /// <summary>
        /// Hides the location both in the appointment text and as the extra row of the advanced
        /// form.
        /// </summary>
        protected bool _SuppressLocation = false;
        [WebDisplayName("Hide Appointment Location"),
        WebDescription("Show/hide the appointment's Location"),
        WebBrowsable(true),
        Personalizable()]
        public bool SuppressLocation
        {
            get { return _SuppressLocation; }
            set { _SuppressLocation = value; }
        }

        /// <summary>
        /// Drops the formatted start-time prefix from appointment subjects, including when the
        /// cancel-edit handler rebuilds a subject.
        /// </summary>
        protected bool _SuppressStartTime = false;
        [WebBrowsable(true),
        WebDescription("Show/hide the appointment's start time"),
        Personalizable(),
        WebDisplayName("Hide Start Time")]
        public bool SuppressStartTime
        {
            get { return _SuppressStartTime; }
            set { _SuppressStartTime = value; }
        }

        /// <summary>
        /// Drops the formatted end-time prefix from appointment subjects in the same two places.
        /// </summary>
        protected bool _SuppressEndTime = false;
        [Personalizable(),
        WebDisplayName("Hide End Time"),
        WebDescription("Show/hide the appointment's end time"),
        WebBrowsable(true)]
        public bool SuppressEndTime
        {
            get { return _SuppressEndTime; }
            set { _SuppressEndTime = value; }
        }

        protected bool _SuppressWeekView = false;
        /// <summary>
        /// Indexes the three parallel tooltip arrays below. Count is the loop bound of 3.
        /// </summary>
        public enum ToolTipIx { Organizer = 0, Attendees = 1, Body = 2, Count = 3 };
        /// <summary>
        /// Each entry stays true until SetToolTipElements finds its placeholder in the template. A
        /// true entry hides that tooltip section and the matching read-only row of the advanced
        /// form.
        /// </summary>
        bool[] SuppressProps = { true, true, true };
        /// <summary>
        /// Placeholder words matched case-insensitively against each template part, then replaced
        /// with the real value in ApplyToolTipTemplate.
        /// </summary>
        protected String[] ToolTipPlaceHolders = { "Organizer", "Attendees", "Body" };
        /// <summary>
        /// Filled as newline + "Label:" + newline for each placeholder the template uses.
        /// </summary>
        protected String[] ToolTipLabels = { "", "", "" };
        /// <summary>
        /// The text after the colon of the template part that names the placeholder, kept with the
        /// placeholder still in it.
        /// </summary>
        protected String[] ToolTipContTempls = { "", "", "" };
        /// <summary>
        /// Parts of the form Label:Placeholder separated by ";". The query value "template"
        /// overrides it for one request.
        /// </summary>
        protected String _ToolTipTemplate = "Organizer:Organizer;Attendees:Attendees;Body:Body";
        [WebDisplayName("Properties Template (Label:Placeholder;...)"),
        WebDescription("Format: \"Label:Placeholder;\"  Placeholders: Body, Attendees, Organizer"),
        Personalizable(),
        WebBrowsable(true)]
        public string ToolTipTemplate
        {
            get { return _ToolTipTemplate; }
            set { _ToolTipTemplate = value; }
        }
        /// <summary>
        /// Only stored as a personalizable setting. No rendering step in this class reads it.
        /// </summary>
        [WebDescription("Show/hide the calendar's View Tabs: Day / Week / Month"),
        WebDisplayName("Suppress View Tabs"),
        Personalizable(),
        WebBrowsable(true)]
        public bool SuppressWeekView
        {
            get { return _SuppressWeekView; }
            set { _SuppressWeekView = value; }
        }
        /// <summary>
        /// Copied into showFreeBusyLegend, which the freebusylegend option and the tile query value
        /// "showfreebusy" can then change.
        /// </summary>
        protected bool _ShowFreeBusyLegend = false;

        [WebDescription("Show or hide the free/busy legend"),
        WebDisplayName("Show Free/Busy Legend"),
        Personalizable(),
        WebBrowsable(true)]
        public bool ShowFreeBusyLegend
        {
            get { return _ShowFreeBusyLegend; }
            set { _ShowFreeBusyLegend = value; }
        }

        /// <summary>
        /// Cache minutes. OnPreRender bypasses the cache lookup whenever this is 0. Tile mode can
        /// copy a query value "cache" into cacheDuration.
        /// </summary>
        protected int _CacheDuration = 60;
        [Personalizable(),
        WebBrowsable(true),
        WebDescription("Enter the cache retention time in minutes. Mailbox Full Access and Public Folder Access are cached. Mailbox Free / Busy Access is not cached."),
        WebDisplayName("Cache Retention Time (min.)")]
        public int CacheDuration
        {
            get { return _CacheDuration; }
            set { _CacheDuration = value; }
        }

        /// <summary>
        /// Set to 4 by a valid key or a running evaluation period. Any lower value makes each
        /// successful mailbox response add a sample appointment.
        /// </summary>
        int Licensed = 0;
        /// <summary>
        /// Entries of the form name=value separated by "|". Names are matched case-insensitively,
        /// unknown names are ignored, and an entry without "=" gets an empty value.
        /// </summary>
        protected string _Options = "";
        [WebDisplayName("Options"),
        WebDescription("Enter additional web part options as needed"),
        WebBrowsable(true),
        Personalizable()]
        public string Options
        {
            get { return _Options; }
            set { _Options = value; }
        }

        /// <summary>
        /// Dash-separated key checked in CreateChildControls. When it is empty, the code falls back
        /// in order to the AEEX and AEWB appSettings, then a License.txt file in the feature
        /// folder, then the tile query value "lk".
        /// </summary>
        protected String _LicenseKey = "";
        [WebDescription("Enter your Product License Key"),
        WebBrowsable(true),
        WebDisplayName("License Key"),
        Personalizable()]
        public string LicenseKey
        {
            get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }

        /// <summary>
        /// Set to the current time the first time CreateChildControls finds DateTime.MinValue. It
        /// starts the 30-day evaluation count when no key is found.
        /// </summary>
        protected DateTime _InstallDate;
        [Personalizable(),
        WebBrowsable(false),
        WebDisplayName("Install Date")]
        public DateTime InstallDate
        {
            get { return _InstallDate; }
            set { _InstallDate = value; }
        }

        /// <summary>
        /// lit collects HTML written after the scheduler (errors, scripts, license notice). dmp
        /// collects the trace log shown in trace mode. lic holds the license message, and an empty
        /// value means no notice is rendered.
        /// </summary>
        String lit = "", dmp = "", lic = "";
        /// <summary>
        /// Pixel row heights for week and day views, set from the weekviewrowheight and
        /// dayviewrowheight options.
        /// </summary>
        int weekviewRowHeight = rowHeightDefault, dayviewRowHeight = rowHeightDefault;
        /// <summary>
        /// hasUserColors turns on the mailbox legend. hasSubjColors and hasLocaColors turn on
        /// subject and location coloring. showBusyInfo is false when BusyTypeColor is empty.
        /// </summary>
        bool trace = false, showBusyInfo = true, hasUserColors = false, hasSubjColors = false, hasLocaColors = false;
        /// <summary>
        /// Parallel arrays built in OnPreRender, one slot per mailbox entry, so index i of each
        /// refers to the same mailbox.
        /// </summary>
        string[] users, userColors, mailboxesFriendlyNames, busyColors;
        /// <summary>
        /// Effective cache minutes for this request, copied from CacheDuration and possibly
        /// overridden in tile mode.
        /// </summary>
        int cacheDuration;
        ScriptManager scriptManager;

        /// <summary>
        /// Supplies a single custom editor part. Its ID is derived from this web part's ID so that
        /// several instances on one page don't clash.
        /// </summary>
        public override EditorPartCollection CreateEditorParts()
        {
            System.Collections.ArrayList editorParts = new ArrayList();
            MyEditor p = new MyEditor();
            p.ID = this.ID + "_editorPart";
            editorParts.Add(p);
            return new EditorPartCollection(editorParts);
        }

        /// <summary>
        /// Callback passed to the connected provider. It stores the provided value in myField,
        /// which OnPreRender later reads as a category filter, a date or a mailbox list.
        /// </summary>
        private void ReceiveField(object objField)
        {
            dmp += "<li>ReceiveField";
            if (objField != null)
            {
                myField = (string)objField;
                dmp += "<li>Value=" + myField;
            }
        }

        /// <summary>
        /// Provider set by SetConnectionInterface. Value retrieval goes through the ReceiveField
        /// callback rather than through this field.
        /// </summary>
        System.Web.UI.WebControls.WebParts.IWebPartField myProvider;
        /// <summary>
        /// Consumer end of a "Field" connection. It asks the provider for its value immediately, so
        /// myField is filled before OnPreRender reads it.
        /// </summary>
        [ConnectionConsumer("Field")]
        public void SetConnectionInterface(IWebPartField provider)
        {
            myProvider = provider;
            dmp += "<li>SetConnectionInterface";
            provider.GetFieldValue(new FieldCallback(this.ReceiveField));
        }


        /// <summary>
        /// Builds AES-128 in CBC mode with PKCS7 padding. The key is the first 16 UTF-8 bytes of
        /// secretKey, zero-padded when shorter (a 10-byte secret leaves the last 6 bytes zero), and
        /// the same bytes serve as the IV. Encrypt and Decrypt given the same key string therefore
        /// invert each other.
        /// </summary>
        public RijndaelManaged GetRijndaelManaged(String secretKey)
        {
            var keyBytes = new byte[16];
            var secretKeyBytes = Encoding.UTF8.GetBytes(secretKey);
            Array.Copy(secretKeyBytes, keyBytes, Math.Min(keyBytes.Length, secretKeyBytes.Length));
            return new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 128,
                BlockSize = 128,
                Key = keyBytes,
                IV = keyBytes
            };
        }
        /// <summary>
        /// Runs the whole buffer through a fresh encryptor in one final block, so PKCS7 padding is
        /// added and the output length is a multiple of 16.
        /// </summary>
        public byte[] Encrypt(byte[] plainBytes, RijndaelManaged rijndaelManaged)
        {
            return rijndaelManaged.CreateEncryptor()
                .TransformFinalBlock(plainBytes, 0, plainBytes.Length);
        }
        /// <summary>
        /// Inverse of the byte Encrypt. It throws a CryptographicException when the data was not
        /// produced with the same key and padding.
        /// </summary>
        public byte[] Decrypt(byte[] encryptedData, RijndaelManaged rijndaelManaged)
        {
            return rijndaelManaged.CreateDecryptor()
                .TransformFinalBlock(encryptedData, 0, encryptedData.Length);
        }
        /// <summary>
        /// UTF-8 bytes, then AES, then Base64. This is the form stored in InnerSecret.
        /// </summary>
        public String Encrypt(String plainText, String key)
        {
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(Encrypt(plainBytes, GetRijndaelManaged(key)));
        }
        /// <summary>
        /// Base64 decode, then AES, then UTF-8. Non-Base64 input throws FormatException, which the
        /// caller in OnPreRender catches.
        /// </summary>
        public String Decrypt(String encryptedText, String key)
        {
            var encryptedBytes = Convert.FromBase64String(encryptedText);
            return Encoding.UTF8.GetString(Decrypt(encryptedBytes, GetRijndaelManaged(key)));
        }

        /// <summary>
        /// Runs before child controls are created. It ensures an AJAX ScriptManager exists and puts
        /// the Telerik license key into application state for RadScheduler.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Ticks since midnight act as a cheap timestamp in every trace entry, so the time
            // between lifecycle stages can be compared.
            dmp += "<li>OnInit: Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

            base.OnInit(e);
            CheckScriptManager();
            this.Page.Application["Telerik.Web.UI.Key"] = "YOUR_TELERIK_LICENSE_KEY";
        }
        /// <summary>
        /// Returns the page's existing ScriptManager, or creates one when none exists and the page
        /// has a form. It returns null when there is neither.
        /// </summary>
        private ScriptManager CheckScriptManager()
        {
            ScriptManager scriptManager = ScriptManager.GetCurrent(this.Page);

            // If it doesn't exist
            if (scriptManager == null && this.Page.Form != null)
            {
                // Create it and place it at the top of the form
                scriptManager = new ScriptManager();
                scriptManager.ID = this.Page.Form.ID + "_ScriptManager";
                this.Page.Form.Controls.Add(scriptManager);
            }
            return scriptManager;
        }

        /// <summary>
        /// Attached only when the tooltip popup is off, in which case a click goes to the server
        /// and opens the advanced form.
        /// </summary>
        protected void AppointmentClicked(object sender, SchedulerEventArgs e)
        {
            if (trace) dmp += "<li>Called AppointmentClicked, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);
            DidAppointmentClick = true;

        }

        bool DidAppointmentClick = false;
        bool wpManager = false;
        /// <summary>
        /// Hidden field that carries the selected date across postbacks. The scheduler's view state
        /// is disabled, so without it a postback would reset the date.
        /// </summary>
        System.Web.UI.WebControls.HiddenField tboxCurDate;
        /// <summary>
        /// Fires when the scheduler builds a form. In advanced edit mode it shows the stored
        /// subject, makes the body read-only, and appends table rows for location, organizer and
        /// attendees. mi records the current step so a caught error can report where it happened.
        /// </summary>
        protected void WPFormCreated(object sender, SchedulerFormCreatedEventArgs e)
        {
            string mi = "Start";
            try
            {
                if (trace) dmp += "<li>Called WPFormCreated, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);
                if (e.Container.Mode == SchedulerFormMode.AdvancedEdit)
                {
                    mi = "AdvancedEdit";
                    SchedulerAppointmentContainer container = (SchedulerAppointmentContainer)e.Container;
                    Appointment apt = container.Appointment;
                    mi = "Subject";
                    RadTextBox tboxSubject = container.FindControl("Subject") as RadTextBox;

                    // The Subject attribute holds the text stored when the appointment was
                    // created, including any time prefix, ¦ separator and recurring marker.
                    apt.Subject = apt.Attributes["Subject"];
                    tboxSubject.Text = apt.Subject;

                    mi = "Description";
                    RadTextBox tboxBody = container.FindControl("Description") as RadTextBox;
                    tboxBody.ReadOnly = true;
                    tboxBody.AutoPostBack = false;
                    mi = "theMainTable";
                    HtmlTable theMainTable = new HtmlTable();
                    theMainTable.Attributes.Add("class", "riTable");
                    theMainTable.Attributes.Add("style", "padding-left: 3px; padding-bottom: 6px;");
                    // Attaches the extra table only if at least one row will go into it, so an
                    // empty table is never added below the subject.
                    if (!_SuppressLocation || !SuppressProps[(int)ToolTipIx.Organizer] || !SuppressProps[(int)ToolTipIx.Attendees])
                    {
                        tboxSubject.Parent.Controls.Add(theMainTable);
                        theMainTable.Width = "100%";
                    }

                    // Location row. Its text box copies the subject box's length, CSS, width and
                    // wrap settings, and its label gets a fixed 63px width so the labels of all
                    // three rows line up.
                    if (!_SuppressLocation)
                    {
                        mi = "Location";
                        RadTextBox tboxLocation = new RadTextBox();
                        tboxLocation.ID = "Location";
                        tboxLocation.Text = apt.Attributes["Location"];
                        if (trace) dmp += "<li>Location.Text=" + tboxLocation.Text;
                        tboxLocation.MaxLength = tboxSubject.MaxLength;
                        tboxLocation.CssClass = tboxSubject.CssClass;
                        tboxLocation.Width = tboxSubject.Width;
                        tboxLocation.Wrap = tboxSubject.Wrap;
                        tboxLocation.WrapperCssClass = tboxSubject.WrapperCssClass;
                        HtmlTableRow r = new HtmlTableRow();
                        theMainTable.Rows.Add(r);
                        HtmlTableCell c = new HtmlTableCell();
                        c.Attributes.Add("class", "riCell");
                        r.Cells.Add(c);
                        Label lblLoca = new Label();
                        lblLoca.Attributes.Add("class", tboxSubject.LabelCssClass);
                        lblLoca.Attributes.Add("style", "line-height: 23px; padding-right: 6px; padding-left: 6px;");
                        lblLoca.Text = "Location";
                        lblLoca.CssClass = tboxSubject.LabelCssClass;
                        lblLoca.Width = Unit.Pixel(63);
                        c.Controls.Add(lblLoca);
                        HtmlTableCell c2 = new HtmlTableCell();
                        c2.Attributes.Add("class", "riCell");
                        c2.Width = "100%";
                        r.Cells.Add(c2);
                        c2.Controls.Add(tboxLocation);
                    }

                    // Organizer row, added only when the tooltip template contains the Organizer
                    // placeholder. It is read-only like the attendees row.
                    if (!SuppressProps[(int)ToolTipIx.Organizer])
                    {
                        mi = "Organizer";
                        RadTextBox tboxOrganizer = new RadTextBox();
                        tboxOrganizer.ID = "Organizer";
                        tboxOrganizer.Text = apt.Attributes["Organizer"];
                        if (trace) dmp += "<li>Organizer.Text=" + tboxOrganizer.Text;
                        tboxOrganizer.MaxLength = tboxSubject.MaxLength;
                        tboxOrganizer.CssClass = tboxSubject.CssClass;
                        tboxOrganizer.Width = tboxSubject.Width;
                        tboxOrganizer.Wrap = tboxSubject.Wrap;
                        tboxOrganizer.WrapperCssClass = tboxSubject.WrapperCssClass;
                        tboxOrganizer.ReadOnly = true;
                        HtmlTableRow r = new HtmlTableRow();
                        theMainTable.Rows.Add(r);
                        HtmlTableCell c = new HtmlTableCell();
                        c.Attributes.Add("class", "riCell");
                        r.Cells.Add(c);
                        Label lblOrganizer = new Label();
                        lblOrganizer.Attributes.Add("class", tboxSubject.LabelCssClass);
                        lblOrganizer.Attributes.Add("style", "line-height: 23px; padding-right: 6px; padding-left: 6px;");
                        lblOrganizer.Text = "Organizer";
                        lblOrganizer.CssClass = tboxSubject.LabelCssClass;
                        lblOrganizer.Width = Unit.Pixel(63);
                        c.Controls.Add(lblOrganizer);
                        HtmlTableCell c2 = new HtmlTableCell();
                        c2.Attributes.Add("class", "riCell");
                        c2.Width = "100%";
                        r.Cells.Add(c2);
                        c2.Controls.Add(tboxOrganizer);
                    }

                    // Attendees row, shown only when the template contains the Attendees
                    // placeholder. Its text is the "; "-joined attendee names gathered in
                    // OnPreRender.
                    if (!SuppressProps[(int)ToolTipIx.Attendees])
                    {
                        mi = "Attendees";
                        RadTextBox tboxAttendees = new RadTextBox();
                        tboxAttendees.ID = "Attendees";
                        tboxAttendees.Text = apt.Attributes["Attendees"];
                        if (trace) dmp += "<li>Attendees.Text=" + tboxAttendees.Text;
                        tboxAttendees.MaxLength = tboxSubject.MaxLength;
                        tboxAttendees.CssClass = tboxSubject.CssClass;
                        tboxAttendees.Width = tboxSubject.Width;
                        tboxAttendees.Wrap = tboxSubject.Wrap;
                        tboxAttendees.WrapperCssClass = tboxSubject.WrapperCssClass;
                        tboxAttendees.ReadOnly = true;
                        HtmlTableRow r = new HtmlTableRow();
                        theMainTable.Rows.Add(r);
                        HtmlTableCell c = new HtmlTableCell();
                        c.Attributes.Add("class", "riCell");
                        r.Cells.Add(c);
                        Label lblAttendees = new Label();
                        lblAttendees.Attributes.Add("class", tboxSubject.LabelCssClass);
                        lblAttendees.Attributes.Add("style", "line-height: 23px; padding-right: 6px; padding-left: 6px;");
                        lblAttendees.Text = "Attendees";
                        lblAttendees.CssClass = tboxSubject.LabelCssClass;
                        lblAttendees.Width = Unit.Pixel(63);
                        c.Controls.Add(lblAttendees);
                        HtmlTableCell c2 = new HtmlTableCell();
                        c2.Attributes.Add("class", "riCell");
                        c2.Width = "100%";
                        r.Cells.Add(c2);
                        c2.Controls.Add(tboxAttendees);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors inside the form setup are swallowed, so a missing control only stops the
                // rows after it. The step name is logged only in trace mode.
                if (trace) this.dmp += "<li>WPFormCreated: " + mi + "<br>Error=" + ex.Message + "<br>";
            }
        }
        /// <summary>
        /// On leaving the advanced form, this rebuilds the display subject of the scheduler's copy
        /// of the appointment. The start and end time prefixes are skipped for whole-day events or
        /// when suppressed, the recurring marker comes next, and then the subject. In timeline view
        /// the subject is blanked instead.
        /// </summary>
        protected void CancelingEditAppointmentHandler(object sender, AppointmentCancelingEditEventArgs e)
        {
            if (trace) dmp += "<li><br>Called CancelingEditAppointmentHandler";
            string ms = "Set Subject";
            try
            {
                if (trace) dmp += ":  Subject old: " + e.Appointment.Subject;
                Appointment apt = theScheduler.Appointments.FindByID(e.Appointment.ID);
                // Whole day means start and end both fall at 00:00. For example, Mon 00:00 to Tue
                // 00:00 gets no time prefix, while 09:00 to 10:00 gets something like "9:00 AM
                // 10:00 AM " in the current culture.
                bool wholeDay = (((e.Appointment.Start.Hour == 0 && e.Appointment.Start.Minute == 0) && e.Appointment.End.Hour == 0) && e.Appointment.End.Minute == 0);
                if (theScheduler.SelectedView != SchedulerViewType.TimelineView)
                {
                    apt.Subject = (wholeDay || _SuppressStartTime ? "" : String.Format("{0:t} ", e.Appointment.Start)) + (wholeDay || _SuppressEndTime ? "" : String.Format("{0:t} ", e.Appointment.End)) + (e.Appointment.Attributes["IsRecurring"] == "y" ? "[[recurring]]" : "") + e.Appointment.Subject;
                }
                else
                {
                    apt.Subject = "";
                    if (trace) dmp += "<li>Canceling: Timeline View: Suppress Subject";
                }
                if (trace) dmp += ":  Subject new: " + e.Appointment.Subject;
            }
            catch (Exception ex)
            {
                if (trace) this.dmp += "<li>Canceling Edit Appointment Handler: " + ms + "<br>Error=" + ex.Message + "<br>";
            }
        }

        /// <summary>
        /// Only traced. AllowInsert is false, so this exists for completeness of the handler set.
        /// </summary>
        protected void InsertAppointmentHandler(object sender, AppointmentInsertEventArgs e)
        {
            if (trace) dmp += "<li><br>Called InsertAppointmentHandler";
        }
        /// <summary>
        /// When switching to day view with the timezonecorrection option set, this shifts the
        /// selected date by dayViewHourCorrection hours. For example, option -2 read at 14:00 gives
        /// 12, so a midnight date moves to noon.
        /// </summary>
        protected void NavigationCommandHandler(object sender, SchedulerNavigationCommandEventArgs e)
        {
            if (trace) dmp += "<hr><b>Navigation Command Handler:</b> Command=" + e.Command.ToString() + ", Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);
            DateTime cd = theScheduler.SelectedDate;
            if (trace) dmp += "<li>Selected Date=" + cd.ToString();
            if (dayViewHourCorrection != 0 && e.Command.ToString() == "SwitchToDayView")
            {
                theScheduler.SelectedDate = cd.AddHours(dayViewHourCorrection);
                if (trace) dmp += "<li>Selected Date corrected=" + theScheduler.SelectedDate.ToString();
            }
        }

        /// <summary>
        /// On postback, restores the selected date from the hidden field that the previous
        /// OnPreRender filled. It returns early when the part is disabled or has no directory ID.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {


            // The part is turned off per request by the query value AEdisabled=1, or permanently
            // by a title ending in "/disabled".
            isDisabled = (Page.Request.QueryString["AEdisabled"] == "1") || Title.EndsWith("/disabled");
            if (isDisabled) return;
            if (string.IsNullOrEmpty(_DirectoryID)) return;
            dmp += "<hr><b>OnLoad:</b> Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);


            if (this.Page.IsPostBack)
            {
                if (!String.IsNullOrEmpty(tboxCurDate.Value))
                {
                    // DateTime.Parse uses the current culture, the same culture that
                    // ToShortDateString used when writing the field, so the date round-trips.
                    DateTime d2 = DateTime.Parse(tboxCurDate.Value);
                    dmp += "<li>tbox Date=" + d2.ToShortDateString();
                    theScheduler.SelectedDate = d2;
                }
                dmp += "<li>Selected Date=" + theScheduler.SelectedDate.ToString();
            }

        }

        /// <summary>
        /// Records whether the page has a WebPartManager. SetPersonalizationDirty is called only
        /// when one exists.
        /// </summary>
        private void FindWebPartManager()
        {
            WebPartManager wpm = WebPartManager.GetCurrentWebPartManager(this.Page);
            wpManager = (wpm != null);
        }

        /// <summary>
        /// Major farm build version: 14, 15 or 16. It selects the feature and image paths and which
        /// license rules apply.
        /// </summary>
        int SPVersion = 0;
        /// <summary>
        /// The ToolTipTemplate (or query "template") split on ";". SetToolTipElements reads it
        /// right after it is set.
        /// </summary>
        string[] toolTipTemplateParts;
        /// <summary>
        /// Builds and configures the scheduler. Settings parsed here (options, license, filters,
        /// color tables) are read later by OnPreRender and RenderContents.
        /// </summary>
        protected override void CreateChildControls()
        {
            isDisabled = (Page.Request.QueryString["AEdisabled"] == "1") || Title.EndsWith("/disabled");
            if (isDisabled) return;
            dmp += "<li><br><strong>CreateChildControls</strong>, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);
            base.CreateChildControls();

            // Tile mode is flagged by any query value "wp". It forces the Metro skin, allows extra
            // query overrides, and changes the license fallback and the notice layout.
            isTile = (System.Web.HttpContext.Current.Request.QueryString["wp"] != null);
            // A non-empty query value "ifr" means the page runs inside a frame with that ID.
            // RenderContents then adds a script that resizes that frame.
            isSPFx = !(String.IsNullOrEmpty(Page.Request.QueryString["ifr"]));
            string weekViewDateFormat = "";
            // A value of -1 means no timezoneoffset option was given, so the scheduler's offset is
            // left alone.
            var timeZoneOffset = -1;
            string timeZoneId = "";
            string timeFormat = "";
            string dayHeaderDateFormat = "";
            string cssFile = "";
            showFreeBusyLegend = _ShowFreeBusyLegend;
            // Option example: "tooltip=0|trace=1" sets tooltipPopup to false and trace to true.
            // The "=" has to be past index 0 for the split to happen, so "=x" stays a name with an
            // empty value. Numeric options use int.Parse with no handler in this loop, so a
            // non-numeric value throws out of CreateChildControls.
            foreach (String option in _Options.Split('|'))
            {
                string o = option;
                string op = "";
                int pos = o.IndexOf("=");
                if (pos > 0)
                {
                    op = o.Substring(pos + 1);
                    o = o.Substring(0, pos);
                }
                switch (o.ToLower())
                {
                    case "javascript":
                        javaScript = op;
                        break;
                    case "tooltip":
                        tooltipPopup = (op == "1");
                        break;
                    case "icons":
                        useImageFolder = (op == "1");
                        break;
                    case "alldayontop":
                        allDayOnTop = (op == "1");
                        break;
                    case "weekviewdateformat":
                        weekViewDateFormat = op;
                        break;
                    case "timezoneoffset":
                        timeZoneOffset = int.Parse(op);
                        break;
                    case "timezoneid":
                        timeZoneId = op;
                        break;
                    case "timezonecorrection":
                        // Stores the option value plus the server's current hour.
                        // NavigationCommandHandler later adds that many hours when switching to
                        // day view.
                        dayViewHourCorrection = int.Parse(op) + DateTime.Now.Hour;
                        break;
                    case "weekviewrowheight":
                        weekviewRowHeight = int.Parse(op);
                        break;
                    case "dayviewrowheight":
                        dayviewRowHeight = int.Parse(op);
                        break;
                    case "private":
                        showPrivate = (op == "1");
                        break;
                    case "freebusylegend":
                        showFreeBusyLegend = (op == "1");
                        break;
                    case "freebusycaption":
                        freeBusyNames = op;
                        break;
                    case "timeformat":
                        timeFormat = op;
                        break;
                    case "freebusywidth":
                        freeBusyWidth = int.Parse(op);
                        break;
                    case "colorcoding":
                        colorCodingLeft = (op == "left");
                        break;
                    case "dayheaderdateformat":
                        dayHeaderDateFormat = op;
                        break;
                    case "legendcolumns":
                        nbrLegendColumns = int.Parse(op);
                        break;
                    case "legendheader":
                        legendHeader = op;
                        break;
                    case "pagerefresh":
                        pageReload = int.Parse(op);
                        break;
                    case "emptycalendars":
                        showEmptyCalendars = (op == "1");
                        break;
                    case "showlocation":
                        showLocation = (op == "1");
                        break;
                    case "showsubject":
                        showSubject = (op == "1");
                        break;
                    case "showorganizer":
                        showOrganizer = (op == "1");
                        break;
                    case "tooltiptitle":
                        tooltipDialogTitle = op;
                        break;
                    case "cssfile":
                        cssFile = op;
                        break;
                    case "fixwidth":
                        rsAptFix = (op == "1");
                        break;
                    case "title":
                        wpTitle = op;
                        break;
                    case "header":
                        wpHeader = op;
                        break;
                    case "footer":
                        wpFooter = op;
                        break;
                    case "ip":
                        timezoneIP = op;
                        break;
                    case "css":
                        cssStyle = op;
                        break;
                    case "linebreaks":
                        useLineBreaks = (op == "1");
                        break;
                    case "timeout":
                        timeout = int.Parse(op);
                        break;
                    case "localtest":
                        localTest = (op == "1");
                        break;
                    case "trace":
                        trace = (op == "1");
                        break;
                }
                // Every entry is logged, recognized or not, so the trace shows exactly what was
                // parsed.
                dmp = dmp + "<li>Option " + o + "=" + op;
            }

            // The AEtrace query value counts only for site administrators. Any non-empty value
            // turns trace on, and "99" makes RenderContents output only the trace log.
            aeTrace = SPContext.Current.Web.UserIsWebAdmin ? System.Web.HttpContext.Current.Request.QueryString["AEtrace"] : "";
            if (!String.IsNullOrEmpty(aeTrace))
            {
                trace = true;
            }

            // Container class for this part's markup.
            this.CssClass = "AEEX";
            // Major and build numbers are both read here. The license rules below compare the
            // build against fixed thresholds for version 16.
            SPVersion = SPFarm.Local.BuildVersion.Major;
            int Build = SPFarm.Local.BuildVersion.Build;
            if (trace)
            {
                dmp += "<li>SP Version=" + SPVersion + "|Build=" + Build;
                dmp += "<li>Postback=" + this.Page.IsPostBack;
            }

            // Second ScriptManager check, made because CheckScriptManager may have found no form
            // during OnInit. A missing one is inserted at the head of the form's controls.
            scriptManager = ScriptManager.GetCurrent(this.Page);
            if (scriptManager == null)
            {
                scriptManager = new ScriptManager();
                this.Page.Form.Controls.AddAt(0, scriptManager);
            }

            try
            {
                FindWebPartManager();
            }
            catch (Exception ex)
            {
                lit += "Web Part Manager:" + ex.Message;
            }
            // First run starts the evaluation clock. The date is persisted only when a
            // WebPartManager can save personalization, so without one the date resets each
            // request.
            if (InstallDate == DateTime.MinValue)
            {
                InstallDate = DateTime.Now;
                if (wpManager) SetPersonalizationDirty();
            }

            // The key sources are tried in order, and each later one is consulted only while the
            // key is still empty.
            string licenseKey = _LicenseKey;
            if (string.IsNullOrEmpty(licenseKey))
            {
                licenseKey = System.Configuration.ConfigurationSettings.AppSettings["AEEX"];
            }
            if (string.IsNullOrEmpty(licenseKey))
            {
                licenseKey = System.Configuration.ConfigurationSettings.AppSettings["AEWB"];
            }
            if (string.IsNullOrEmpty(licenseKey))
            {
                try
                {
                    // Derives the feature folder from the mapped _layouts path. "\14" is swapped
                    // for the farm version, then the text before the last backslash is kept and
                    // the feature path appended. For example, …\14\TEMPLATE\LAYOUTS on version 15
                    // becomes …\15\TEMPLATE\Features\…\License.txt. Any read error is ignored and
                    // leaves the key empty.
                    string featureFolder = System.Web.HttpContext.Current.Server.MapPath("~\\_layouts");
                    if (SPVersion == 15)
                    {
                        featureFolder = featureFolder.Replace("\\14", "\\15");
                    }
                    else if (SPVersion == 16)
                    {
                        featureFolder = featureFolder.Replace("\\14", "\\16");
                    }
                    if (trace) dmp += "<li>Feature Folder=" + featureFolder;
                    int posL = featureFolder.LastIndexOf("\\");
                    string licFile = featureFolder.Substring(0, posL) + "\\Features\\AEXCalendarEnterpriseWebpart\\License.txt";
                    if (trace) dmp += "<li>LicFile=" + licFile;
                    StreamReader licReader = new StreamReader(licFile);
                    licenseKey = licReader.ReadToEnd();
                    if (trace) dmp += "<li>LicKey read";
                    licReader.Close();
                }
                catch
                {
                }
            }
            // Tile pages may pass the key in the query value "lk", but only after every configured
            // source came up empty.
            if (string.IsNullOrEmpty(licenseKey) && isTile)
            {
                licenseKey = System.Web.HttpContext.Current.Request.QueryString["lk"];
            }
            // With no key, non-tile mode grants 30 days counted from InstallDate. Installed 10
            // days ago gives Licensed = 4 and "20 days left". Past 30 days only the expiry message
            // is set. Tile mode with no key sets neither the message nor Licensed.
            if (string.IsNullOrEmpty(licenseKey))
            {
                if (!isTile)
                {
                    TimeSpan evalSpan = DateTime.Now - _InstallDate;
                    if (evalSpan.Days > 30)
                    {
                        lic = "30 day Evaluation period has expired!";
                    }
                    else
                    {
                        Licensed = 4;
                        lic = "30 day Evaluation period: " + (30 - evalSpan.Days) + " days left";
                    }
                }
            }
            else
            {
                try
                {
                    // Starts as invalid and is cleared only when every check passes. Any exception
                    // from a short key or a non-numeric part turns it into "License Key Error".
                    lic = "Invalid License Key";
                    string[] keyParts = licenseKey.Split('-');
                    // Accepted keys have first part AEEX with a second part of 2 or 3, or first
                    // part AEWB. Parts 2 to 5 are read as serial, expiry, key type and checksum.
                    if ((keyParts[0] == "AEEX" && (keyParts[1] == "2" || keyParts[1] == "3")) || keyParts[0] == "AEWB")
                    {
                        int serial = int.Parse(keyParts[2]);
                        int expiry = int.Parse(keyParts[3]);
                        int keyType = int.Parse(keyParts[4]);
                        // Version gates are checked in order and the first match sets the message.
                        // Key type 11 bypasses the two version-16 gates but still has to pass the
                        // general expiry floor.
                        if (SPVersion == 16 && Build > 10000 && expiry < 28130 && keyType != 11)
                        {
                            lic = "No valid SP 2019 License Key";
                        }
                        else if (SPVersion == 16 && expiry < 27254 && keyType != 11)
                        {
                            lic = "No valid SP 2016 License Key";
                        }
                        else if (expiry < 29537)
                        {
                            lic = "Outdated License Key";
                        }
                        else
                        {
                            // The prefix comes from the third and fourth characters of the first
                            // part, each reduced by 64. For "AEEX", 'E' (69) gives 5 and 'X' (88)
                            // gives 24, so the prefix is 5024.
                            int prefix = (keyParts[0][2] - 64) * 1000 + (keyParts[0][3] - 64);
                            // Checksum worked example: serial 100, expiry 30000, type 1 and prefix
                            // 5024 sum to 35125, and 35125 % 999 = 160. That result must equal
                            // part 5. AEWB keys use (serial + expiry) % 99 instead.
                            int checksum = (serial + expiry + keyType + prefix) % 999;
                            if (keyParts[0] == "AEWB")
                            {
                                checksum = (serial + expiry) % 99;
                            }
                            if (checksum == int.Parse(keyParts[5]))
                            {
                                // The expiry part is compared with the whole days elapsed since a
                                // fixed base date. Key type 11 also shows the remaining days,
                                // otherwise the message is cleared.
                                TimeSpan sinceBase = DateTime.Now - new DateTime(1951, 10, 17);
                                int daysSinceBase = sinceBase.Days;
                                if (daysSinceBase <= expiry)
                                {
                                    lic = "";
                                    Licensed = 4;
                                    if (keyType == 11)
                                    {
                                        lic = "Evaluation copy:" + (expiry - daysSinceBase) + " days left";
                                    }
                                }
                                else
                                {
                                    lic = "Trial License has expired!";
                                }
                            }
                        }
                    }
                }
                catch
                {
                    lic = "License Key Error";
                }
            }

            try
            {
                // Telerik Scheduler
                theScheduler = new RadScheduler();
                // Relabels the advanced form's description field, which holds the Graph body
                // preview.
                theScheduler.Localization.AdvancedDescription = "Body";
                // View state is off, so the selected date survives postbacks only through the
                // tboxCurDate hidden field.
                theScheduler.EnableViewState = false;
                if (trace) dmp += "<li>Current Locale=" + System.Globalization.CultureInfo.CurrentUICulture.LCID + "|" + System.Globalization.CultureInfo.CurrentUICulture.Name;
                // The scheduler follows the SharePoint UI culture for its labels and date formats.
                theScheduler.Culture = System.Globalization.CultureInfo.CurrentUICulture;
                theScheduler.AllowInsert = false;
                theScheduler.StartEditingInAdvancedForm = true;
                theScheduler.EnableRecurrenceSupport = false;
                // Timeline shows 30 slots of 30 minutes, 15 hours in all, starting at the work-day
                // start that OnPreRender sets.
                theScheduler.TimelineView.GroupBy = "Calendar";
                theScheduler.TimelineView.SlotDuration = new TimeSpan(0, 30, 0);
                theScheduler.TimelineView.NumberOfSlots = 30;
                theScheduler.TimelineView.TimeLabelSpan = 2;
                theScheduler.TimelineView.ShowResourceHeaders = true;
                theScheduler.TimelineView.GroupingDirection = GroupingDirection.Vertical;
                theScheduler.MinutesPerRow = 30;
                theScheduler.EnableDatePicker = true;
                theScheduler.AdvancedForm.EnableResourceEditing = false;
                theScheduler.AdvancedForm.Enabled = true;
                theScheduler.AdvancedForm.Modal = true;
                theScheduler.AdvancedForm.EnableCustomAttributeEditing = true;
                theScheduler.StartInsertingInAdvancedForm = true;
                theScheduler.EnableDescriptionField = true;
                // Scheduler features that need writable data are switched off. OnPreRender also
                // sets ReadOnly, so appointments can only be viewed.
                theScheduler.Reminders.Enabled = false;
                theScheduler.TimelineView.UserSelectable = false;
                theScheduler.TimelineView.EnableExactTimeRendering = true;
                theScheduler.TimelineView.ColumnHeaderDateFormat = "H:mm";
                theScheduler.ShowHeader = true;
                theScheduler.ShowAllDayRow = false;
                theScheduler.ShowFullTime = false;
                if (!string.IsNullOrEmpty(timeFormat))
                {
                    theScheduler.HoursPanelTimeFormat = timeFormat;
                }
                // Appointments built in OnPreRender are added to this provider's TelerikAppList
                // before DataBind runs.
                theScheduler.Provider = new ExchangeSchedulerProvider();
                if (trace) dmp += "<li>Telerik Scheduler with ExchangeSchedulerProvider, Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

                if (!string.IsNullOrEmpty(weekViewDateFormat))
                {
                    theScheduler.WeekView.HeaderDateFormat = weekViewDateFormat;
                }
                theScheduler.MonthView.AdaptiveRowHeight = true;
                theScheduler.MonthView.HeaderDateFormat = "MMMM yyyy";
                if (!string.IsNullOrEmpty(dayHeaderDateFormat))
                {
                    theScheduler.MonthView.DayHeaderDateFormat = dayHeaderDateFormat;
                    theScheduler.MonthView.FirstDayHeaderDateFormat = dayHeaderDateFormat;
                }
                theScheduler.EnableExactTimeRendering = true;

                // Popup mode wires a client-side click handler whose script RenderContents emits.
                // Otherwise clicks post back and open the advanced form through the server
                // handlers.
                if (tooltipPopup)
                {
                    theScheduler.OnClientAppointmentClick = "OnClientAppointmentClick";
                }
                else
                {
                    theScheduler.AppointmentClick += new AppointmentClickEventHandler(this.AppointmentClicked);
                    theScheduler.FormCreated += new SchedulerFormCreatedEventHandler(this.WPFormCreated);
                    theScheduler.AppointmentCancelingEdit += new AppointmentCancelingEditEventHandler(this.CancelingEditAppointmentHandler);
                    theScheduler.AppointmentInsert += new AppointmentInsertEventHandler(this.InsertAppointmentHandler);
                }
                theScheduler.NavigationCommand += new SchedulerNavigationCommandEventHandler(this.NavigationCommandHandler);

                if (trace) dmp += "<li>Telerik selected date=" + theScheduler.SelectedDate.ToString();

                if (timeZoneOffset != -1)
                {
                    // The timezoneoffset option is taken in minutes, so 120 gives a two-hour
                    // offset.
                    theScheduler.TimeZoneOffset = TimeSpan.FromMinutes(timeZoneOffset);
                }
                if (!string.IsNullOrEmpty(timeZoneId))
                {
                    theScheduler.TimeZoneID = timeZoneId;
                }
                if (trace) dmp += "<hr>";

                // A template from the query string replaces the configured one for this request
                // only.
                string toolTipTemplate = _ToolTipTemplate;
                if (Page.Request.QueryString["template"] != null)
                {
                    toolTipTemplate = Page.Request.QueryString["template"];
                }
                toolTipTemplateParts = toolTipTemplate.Split(';');
                // Has to run before OnPreRender builds tooltips, because it sets which sections
                // and form rows are shown.
                SetToolTipElements();

                // Busy coloring is on whenever BusyTypeColor is non-empty. The five colors
                // themselves are split after the scheduler setup.
                showBusyInfo = !string.IsNullOrEmpty(_BusyTypeColor);
                // The query value CalendarPeriod takes precedence over DefaultView. Matching is
                // case-insensitive, and unrecognized values fall back to month view.
                if (Page.Request.QueryString["CalendarPeriod"] != null)
                {
                    switch (Page.Request.QueryString["CalendarPeriod"].ToLower())
                    {
                        case "day":
                            theScheduler.SelectedView = SchedulerViewType.DayView;
                            break;
                        case "week":
                            theScheduler.SelectedView = SchedulerViewType.WeekView;
                            break;
                        case "month":
                            theScheduler.SelectedView = SchedulerViewType.MonthView;
                            break;
                        default:
                            theScheduler.SelectedView = SchedulerViewType.MonthView;
                            break;
                    }
                }
                else
                {
                    switch (this._DefaultView)
                    {
                        case Views.Month:
                            theScheduler.SelectedView = SchedulerViewType.MonthView;
                            break;
                        case Views.Week:
                            theScheduler.SelectedView = SchedulerViewType.WeekView;
                            break;
                        case Views.Day:
                            theScheduler.SelectedView = SchedulerViewType.DayView;
                            break;
                        default:
                            theScheduler.SelectedView = SchedulerViewType.MonthView;
                            break;
                    }
                }
                if (trace) dmp += "<li>Scheduler View=" + theScheduler.SelectedView.ToString() + ", Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

                // Filter parsing starts as "contains" with the whole text. A leading "not " sets
                // negation and is removed, then a keyword or "=" or "<>" prefix sets the operator
                // and value. For example, "Not StartsWith Business" gives negated startswith with
                // the value "Business".
                if (!string.IsNullOrEmpty(_SubjectFilter))
                {
                    string f = _SubjectFilter;
                    this.SubjFiOperator = "contains";
                    this.SubjFiValue = _SubjectFilter;
                    if (f.ToLower().StartsWith("not "))
                    {
                        this.SubjFiNot = true;
                        f = f.Substring(4);
                    }

                    if (f.ToLower().StartsWith("contains "))
                    {
                        this.SubjFiOperator = "contains";
                        this.SubjFiValue = f.Substring(9);
                    }
                    else if (f.ToLower().StartsWith("startswith "))
                    {
                        this.SubjFiOperator = "startswith";
                        this.SubjFiValue = f.Substring(11);
                    }
                    else if (f.ToLower().StartsWith("endswith "))
                    {
                        this.SubjFiOperator = "endswith";
                        this.SubjFiValue = f.Substring(9);
                    }
                    else if (f.StartsWith("="))
                    {
                        this.SubjFiOperator = "=";
                        this.SubjFiValue = f.Substring(1);
                    }
                    else if (f.StartsWith("<>"))
                    {
                        this.SubjFiOperator = "<>";
                        this.SubjFiValue = f.Substring(2);
                    }

                    if (trace) { this.dmp += "<li><br>Subject Filtering enanbled: Filter Operator=" + SubjFiOperator + ", Filter Value=" + SubjFiValue; }

                }

                // Both arrays start as the same ";" split. Entries with "=" are cut into a key and
                // a value: "Sales=#ff0;Lunch=$lunch" gives keys Sales and Lunch with values "#ff0"
                // and "$lunch". Entries without "=" keep the whole text in both arrays.
                subjectColors = _SubjectColors.Split(';');
                subjectColorValues = _SubjectColors.Split(';');
                for (int i = 0; i < subjectColors.Length; i++)
                {
                    if (subjectColors[i].Contains('='))
                    {
                        int u = subjectColors[i].IndexOf("=");
                        subjectColorValues[i] = subjectColors[i].Substring(u + 1);
                        subjectColors[i] = subjectColors[i].Substring(0, u);
                        // Mailbox colors are detected later, in OnPreRender, so clearing the flag
                        // here does not hide a mailbox legend.
                        hasUserColors = false;
                        hasSubjColors = true;
                    }
                }
                try
                {
                    // Location entries may carry a legend label: "Room A|Conference=#0f0" gives
                    // key "Room A", label "Conference" and value "#0f0". Without "|", the label is
                    // the key. Errors are shown in the page output.
                    locationColors = _LocationColors.Split(';');
                    locationColorValues = _LocationColors.Split(';');
                    locationColorLabels = _LocationColors.Split(';');
                    for (int i = 0; i < locationColors.Length; i++)
                        if (locationColors[i].Contains('='))
                        {
                            int c = locationColors[i].IndexOf("=");
                            locationColorValues[i] = locationColors[i].Substring(c + 1);
                            locationColors[i] = locationColors[i].Substring(0, c);
                            hasUserColors = false;
                            hasLocaColors = true;
                            if (locationColors[i].Contains('|'))
                            {
                                c = locationColors[i].IndexOf("|");
                                locationColorLabels[i] = locationColors[i].Substring(c + 1);
                                locationColors[i] = locationColors[i].Substring(0, c);
                            }
                            else
                            {
                                locationColorLabels[i] = locationColors[i];
                            }
                        }
                }
                catch (Exception exx) { lit += "<br>Location Color Error: " + exx.Message; }

                // The scheduler joins the control tree only when the whole setup block succeeded,
                // because an exception jumps past this line.
                this.Controls.Add(theScheduler);
            }
            catch (Exception ex)
            {
                if (trace) dmp += "<li>Telerik Setup: " + ex.Message;
            }

            // Added after the scheduler. RenderContents renders it by hand after the other output.
            tboxCurDate = new HiddenField();
            tboxCurDate.EnableViewState = true;
            this.Controls.Add(tboxCurDate);

            if (showBusyInfo)
            {
                // The busy color list is split once here and indexed 0 to 4 when borders and the
                // legend are drawn.
                busyColors = _BusyTypeColor.Split(';');
            }

            if (!(String.IsNullOrEmpty(cssFile)))
            {
                // The cssfile option names a file under the web part's _layouts/15 image folder,
                // whatever the farm version.
                CssRegistration.Register("/_layouts/15/images/AEXCalendarEnterpriseWebpart/" + cssFile);
            }

        }

        bool isDisabled = false;
        bool isTile = false;
        bool isSPFx = false;
        CalendarSkinEn calendarSkin;

        bool useImageFolder = false;
        bool allDayOnTop = false;
        /// <summary>
        /// Hours added to the selected date when switching to day view. A value of 0 leaves
        /// navigation unchanged.
        /// </summary>
        int dayViewHourCorrection = 0;
        /// <summary>
        /// Legend captions for the five free/busy states, in the same order as the busy colors. The
        /// freebusycaption option can replace them.
        /// </summary>
        string freeBusyNames = "free;tentative;busy;out of office;working elsewhere";
        /// <summary>
        /// Width in pixels of the left appointment border that shows the busy color.
        /// </summary>
        int freeBusyWidth = 7;
        /// <summary>
        /// The legend starts a new table row after every this many entries.
        /// </summary>
        int nbrLegendColumns = 8;
        string legendHeader = "";
        bool showEmptyCalendars = true;
        bool showPrivate = false;
        bool showFreeBusyLegend = false;
        bool colorCodingLeft = false;
        /// <summary>
        /// Minutes before the page reloads itself. A value of 0 turns reloading off.
        /// </summary>
        int pageReload = 0;
        bool showLocation = true;
        bool showSubject = true;
        bool showOrganizer = false;
        string tooltipDialogTitle = "Details";
        bool rsAptFix = false;
        string wpTitle = "";
        string wpHeader = "";
        string wpFooter = "";
        string timezoneIP = "";
        bool useLineBreaks = false;

        /// <summary>
        /// Builds one tooltip section. With template part "Organizer:Organizer" and the organizer
        /// "Ann", the label is newline + "Organizer:" + newline, the content is "Ann", and
        /// FinalString is appended, giving "\nOrganizer:\nAnn\n". A suppressed section yields an
        /// empty string.
        /// </summary>
        protected string ApplyToolTipTemplate(string PropertyText, ToolTipIx ix, string FinalString)
        {
            if (trace) dmp += "<br>Apply Tooltip Template:";
            if (SuppressProps[(int)ix] == false)
            {
                string s = ToolTipContTempls[(int)ix].Replace(ToolTipPlaceHolders[(int)ix], PropertyText);
                string l = ToolTipLabels[(int)ix];
                if (trace) dmp += "Content=" + s + ", Label=" + l;
                // FinalString is left off only when both the label and the content are empty, so
                // empty sections add no blank lines.
                return l + s + ((l == "" && s == "") ? "" : FinalString);
            }
            else
                return "";
        }

        /// <summary>
        /// For each Label:Content part, the content is searched for every placeholder. A match
        /// unsuppresses that property and records its label and content. A later part naming the
        /// same placeholder overrides an earlier one, and parts without ":" or with nothing after
        /// it are skipped.
        /// </summary>
        protected void SetToolTipElements()
        {
            int posC = -1;
            string c = "";
            foreach (String t in toolTipTemplateParts)
            {
                posC = t.IndexOf(":");

                if (posC > -1 && t.Length > posC + 1)
                {
                    c = t.Substring(posC + 1);
                    for (int x = 0; x < (int)ToolTipIx.Count; x++)
                    {
                        if (c.IndexOf(ToolTipPlaceHolders[x], StringComparison.CurrentCultureIgnoreCase) > -1)
                        {
                            SuppressProps[x] = false;
                            if (posC > -1)
                            {
                                ToolTipLabels[x] = ToolTipLineBreak + t.Substring(0, posC + 1) + ToolTipLineBreak;
                            }
                            ToolTipContTempls[x] = c;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Subject and location color keys with their parallel value and label arrays, filled in
        /// CreateChildControls. Entry i of each array describes the same rule.
        /// </summary>
        String[] subjectColors;
        String[] subjectColorValues;
        String[] locationColors;
        String[] locationColorValues;
        String[] locationColorLabels;
        String aeTrace = "";
        String cssStyle = "";
        String mailboxes = "";
        String javaScript = "";
        Boolean tooltipPopup = true;
        /// <summary>
        /// delimiterChars separates mailbox entries. delimiterChars2 splits one entry into alias,
        /// color and friendly name.
        /// </summary>
        char[] delimiterChars = { ';', ',' };
        char[] delimiterChars2 = { ':', '|' };

        bool SubjFiNot = false;
        String SubjFiOperator = "";
        String SubjFiValue = "";

        /// <summary>
        /// Returns true when no subject filter is set. Otherwise it tests each comma-separated
        /// alternative with the operator and stops at the first one that gives true. SubjFiNot then
        /// inverts the result. An empty subject becomes a single space first. For example,
        /// "&lt;&gt;Lunch,Break" against "Lunch" yields false, then true, so the result is true.
        /// </summary>
        protected bool FilterMatch(string Subj)
        {


            if (!string.IsNullOrEmpty(_SubjectFilter))
            {
                if (trace) this.dmp += "<li>Subject Filter:" + SubjFiValue;
                string[] SubFiVals = SubjFiValue.Split(',');
                bool rs = true;
                if (string.IsNullOrEmpty(Subj))
                {
                    Subj = " ";
                }
                for (int i = 0; i < SubFiVals.Length; i++)
                {
                    switch (SubjFiOperator)
                    {
                        case "=":
                            rs = string.Compare(Subj, SubFiVals[i], true) == 0;
                            break;
                        case "<>":
                            rs = !(string.Compare(Subj, SubFiVals[i], true) == 0);
                            break;
                        case "contains":
                            rs = Subj.ToLower().Contains(SubFiVals[i].ToLower());
                            break;
                        case "startswith":
                            rs = Subj.ToLower().StartsWith(SubFiVals[i].ToLower());
                            break;
                        case "endswith":
                            rs = Subj.ToLower().EndsWith(SubFiVals[i].ToLower());
                            break;
                        default:
                            rs = Subj.ToLower().Contains(SubFiVals[i].ToLower());
                            break;
                    }
                    if (trace) this.dmp += "<br>Subject matches: " + SubFiVals[i] + " " + (SubjFiNot ? !rs : rs) + ", Subject=" + Subj;
                    if (rs == true)
                    {
                        break;
                    }
                }
                if (SubjFiNot == false)
                {
                    return rs;
                }
                else
                {
                    return (!rs);
                }
            }
            else
            {
                return true;
            }
        }

        string mailDomain = "";
        int timeout = 5000;
        string myField = "";
        bool localTest = false;

        /// <summary>
        /// Resolves the effective settings from properties and query values, builds the mailbox
        /// list, fetches each mailbox's events from Graph (or takes them from the local test or the
        /// cache), turns them into colored, tooltipped appointments, and binds the scheduler.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (isDisabled) return;
            if (trace) dmp += "<hr><b>PreRender:</b> ViewType=" + theScheduler.SelectedView + ", Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);
            if (trace) { DateTime cd = theScheduler.SelectedDate; this.dmp += "<li>Selected Date=" + cd.ToString(); dmp += "<li>myField (PreRender)=" + myField; }
            mailDomain = _MailDomain;
            mailboxes = _Users;
            // A query value "mailbox" replaces the configured list for this request, and uses the
            // same entry syntax.
            if (Page.Request.QueryString["mailbox"] != null)
            {
                mailboxes = Page.Request.QueryString["mailbox"];
            }
            float workdaystart = _WorkDayStart;
            if (Page.Request.QueryString["workdaystart"] != null)
            {
                // Query overrides use float.Parse and int.Parse in the current culture. A
                // malformed value throws out of OnPreRender.
                workdaystart = float.Parse(Page.Request.QueryString["workdaystart"]);
            }
            float workdayend = _WorkDayEnd;
            if (Page.Request.QueryString["workdayend"] != null)
            {
                workdayend = float.Parse(Page.Request.QueryString["workdayend"]);
            }
            DayOfWeek firstdayofweek = _FirstDayOfWeek;
            if (Page.Request.QueryString["firstdayofweek"] != null)
            {
                firstdayofweek = (DayOfWeek)int.Parse(Page.Request.QueryString["firstdayofweek"]);
            }
            DayOfWeek lastdayofweek = _LastDayOfWeek;
            if (Page.Request.QueryString["lastdayofweek"] != null)
            {
                lastdayofweek = (DayOfWeek)int.Parse(Page.Request.QueryString["lastdayofweek"]);
            }
            int calendarheight = _CalendarHeight;
            if (Page.Request.QueryString["ih"] != null && !String.IsNullOrEmpty(Page.Request.QueryString["ih"]))
            {
                calendarheight = int.Parse(Page.Request.QueryString["ih"]);
            }
            int calendarentryheight = _CalendarEntryHeight;
            if (Page.Request.QueryString["rowheight"] != null)
            {
                calendarentryheight = int.Parse(Page.Request.QueryString["rowheight"]);
            }
            cacheDuration = _CacheDuration;

            if (isTile)
            {
                if (Page.Request.QueryString["domain"] != null)
                {
                    mailDomain = Page.Request.QueryString["domain"];
                }
                if (Page.Request.QueryString["showfreebusy"] == "1")
                {
                    showFreeBusyLegend = true;
                }
                if (Page.Request.QueryString["cache"] != null)
                {
                    cacheDuration = int.Parse(Page.Request.QueryString["cache"]);
                }
            }

            // Records the currently selected date so OnLoad on the next postback can restore it.
            tboxCurDate.Value = theScheduler.SelectedDate.ToShortDateString();

            bool dateFilter = false;
            DateTime newDate = DateTime.Now;
            string categoryFilter = _CategoryFilter;
            // A connected field value is read three ways, in this order. It becomes the category
            // filter when CategoryFilter is "{filter}", otherwise a date (switching to day view)
            // when it parses as one, otherwise a replacement mailbox list. A title option can then
            // show it through its own {filter} placeholder.
            if (!String.IsNullOrEmpty(myField))
            {
                if (categoryFilter == "{filter}")
                {
                    categoryFilter = myField;
                }
                else if (DateTime.TryParse(myField, out newDate))
                {
                    if (trace) dmp += "<li>FilterDate=" + myField;
                    dateFilter = true;
                }
                else
                {
                    mailboxes = myField;
                }
                if (!String.IsNullOrEmpty(wpTitle))
                {
                    this.Title = wpTitle.Replace("{filter}", myField);
                }
            }
            // An unfilled {filter} placeholder must not become a literal category name, so it is
            // cleared.
            if (categoryFilter == "{filter}") categoryFilter = "";

            // {uid} becomes the part of the login name after the domain backslash.
            if (mailboxes.Contains("{uid}"))
            {
                string uid = HttpContext.Current.User.Identity.Name;
                uid = uid.Split('\\')[1];
                if (trace) dmp += "<li>Current User=" + uid;
                mailboxes = mailboxes.Replace("{uid}", uid);
            }
            // {usermail} becomes the local part of the current user's e-mail, the text before "@".
            if (mailboxes.Contains("{usermail}"))
            {
                string um = SPContext.Current.Web.CurrentUser.Email;
                if (trace) dmp += "<li>Usermail1=" + um;
                int pos3 = um.IndexOf("@");
                if (pos3 > 0) um = um.Substring(0, pos3);
                if (trace) dmp += "<li>Usermail2=" + um;
                mailboxes = mailboxes.Replace("{usermail}", um);
            }
            // {accountname} comes from the query value "accountname", with the domain prefix cut
            // when present. A missing value makes Replace remove the placeholder.
            if (mailboxes.Contains("{accountname}"))
            {
                string un = Page.Request.QueryString["accountname"];
                if (!string.IsNullOrEmpty(un) && un.Contains("\\"))
                {
                    un = un.Split('\\')[1];
                    if (trace) dmp += "<li>Accountname=" + HttpUtility.HtmlEncode(un);
                }
                mailboxes = mailboxes.Replace("{accountname}", un);
            }
            // {siteowner} becomes the local part of the site collection owner's e-mail.
            if (mailboxes.Contains("{siteowner}"))
            {
                SPSite site = SPContext.Current.Site;
                if (trace) dmp += "<li>Site Owner=" + site.Owner.ToString();
                SPUser owner = site.Owner;
                if (trace) dmp += "|Site Owner Name=" + owner.Name;
                string ownerMail = owner.Email;
                if (trace) dmp += "|Site Owner Email=" + ownerMail;
                int pos3 = ownerMail.IndexOf("@");
                if (pos3 > 0) ownerMail = ownerMail.Substring(0, pos3);
                mailboxes = mailboxes.Replace("{siteowner}", ownerMail);
            }
            // A list ending in ";trace" turns on tracing if that suffix is in the configured Users
            // or the viewer is a web administrator. The flag is passed to the provider, and the
            // 6-character suffix is removed.
            if (mailboxes.EndsWith(";trace"))
            {
                if (_Users.EndsWith(";trace") || SPContext.Current.Web.UserIsWebAdmin) trace = true;
                ((ExchangeSchedulerProvider)theScheduler.Provider).trace = trace;
                mailboxes = mailboxes.Substring(0, mailboxes.Length - 6);
                if (trace) dmp += "<li>Trace Mode: " + HttpUtility.HtmlEncode(mailboxes) + "<br>";
            }
            // Group syntax: "[Name]" expands a SharePoint group and "[@Name]" a domain group, and
            // "/claims" or "/siteusers" suffixes change the lookup. The code removes only the
            // leading bracket and every "]".
            if (mailboxes.StartsWith("["))
            {
                String MyGroupName = mailboxes;
                MyGroupName = MyGroupName.Substring(1);
                MyGroupName = MyGroupName.Replace("]", "");
                try
                {
                    SPWeb web = SPContext.Current.Web;
                    mailboxes = "";
                    if (MyGroupName.StartsWith("@"))
                    {
                        // AD Group
                        bool isClaims = false;
                        bool isSU = false;
                        if (MyGroupName.EndsWith("/claims"))
                        {
                            isClaims = true;
                            MyGroupName = MyGroupName.Replace("/claims", "");
                        }
                        if (MyGroupName.EndsWith("/siteusers"))
                        {
                            isSU = true;
                            MyGroupName = MyGroupName.Replace("/siteusers", "");
                        }
                        if (trace) { dmp += "<li>resolving " + HttpUtility.HtmlEncode(MyGroupName); }
                        MyGroupName = MyGroupName.Substring(1);
                        System.Collections.ArrayList groupMembers = new System.Collections.ArrayList();
                        // On SharePoint 2013 or later, or with /claims, a name that is not already
                        // a claims login ("c:…") is matched by display name against the domain
                        // groups in the web's users, or in the site users with /siteusers, to get
                        // its login name.
                        if (SPVersion >= 15 || isClaims)
                        {
                            if (!MyGroupName.StartsWith("c:"))
                            {
                                if (trace) { dmp += "<li>searching for domain group " + HttpUtility.HtmlEncode(MyGroupName); }
                                try
                                {
                                    string lowerGroupName = MyGroupName.ToLower();
                                    SPUserCollection userCollection = null;
                                    if (isSU)
                                    {
                                        userCollection = SPContext.Current.Site.RootWeb.SiteUsers;
                                    }
                                    else
                                    {
                                        userCollection = SPContext.Current.Web.AllUsers;
                                    }
                                    foreach (SPUser u in userCollection)
                                    {
                                        if (u.IsDomainGroup)
                                        {
                                            if (trace) { dmp += "<li>Domain Group=" + u.LoginName + " | " + u.Name; }
                                            if (u.Name.ToLower() == lowerGroupName)
                                            {
                                                MyGroupName = u.LoginName;
                                                if (!trace) break;
                                                dmp += "<li>Domain Group SID found..";
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    if (trace) { dmp += "<li>SPUser Error:" + ex2.Message; }
                                }
                            }
                        }
                        // Expands the group into at most 3999 principals. Members without an
                        // e-mail containing "@" after its first character are skipped.
                        SPPrincipalInfo[] users = SPUtility.GetPrincipalsInGroup(web, MyGroupName, 3999, out bool SharePointGroupExpansionNotPossible);
                        if (users == null)
                        {
                            if (trace) { dmp += "<li>..group is empty"; }
                        }
                        else
                        {
                            try
                            {
                                foreach (SPPrincipalInfo u in users)
                                {
                                    if (trace) { dmp += "<li>" + u.LoginName + "|" + u.Email + "|" + u.DisplayName; }
                                    if (!string.IsNullOrEmpty(u.Email))
                                    {
                                        int pos2 = u.Email.IndexOf("@");
                                        if (pos2 > 0)
                                        {
                                            // Stored as "DisplayName|alias" so the sort orders by
                                            // display name, then rewritten below as
                                            // "alias|DisplayName" to match the mailbox entry
                                            // syntax. For example, "Ann Lee|alee" becomes
                                            // "alee|Ann Lee".
                                            groupMembers.Add(u.DisplayName + "|" + u.Email.Remove(pos2));
                                        }
                                    }
                                }
                                if (trace) { dmp += "<br>sorting members.."; }
                                if (groupMembers.Count > 0)
                                {
                                    groupMembers.Sort();
                                }
                                for (int i = 0; i < groupMembers.Count; i++)
                                {
                                    if (mailboxes != "") mailboxes += ";";
                                    String p = groupMembers[i].ToString();
                                    int pos2 = p.IndexOf("|");
                                    mailboxes += p.Substring(pos2 + 1) + "|" + p.Substring(0, pos2);
                                    if (trace) { dmp += "<li>AD Member=" + p.Substring(pos2 + 1) + "|" + p.Substring(0, pos2); }
                                }
                            }
                            catch (Exception ex) { if (trace) { dmp += "<li>AD Group Error:" + ex.Message + "<br>" + ex.StackTrace; } }
                        }
                    }
                    else
                    {
                        // SharePoint Group
                        SPGroup theGroup = web.Groups[MyGroupName];
                        foreach (SPUser u in theGroup.Users)
                        {
                            if (trace) { dmp += "<li>" + u.Name + "|" + u.LoginName + "|" + u.Email; }
                            if (!string.IsNullOrEmpty(u.Email))
                            {
                                int pos2 = u.Email.IndexOf("@");
                                if (pos2 > 0)
                                {
                                    if (mailboxes != "") mailboxes += ";";
                                    mailboxes += u.Email.Remove(pos2) + "|" + u.Name;
                                }
                            }
                        }
                    }
                    if (trace) { dmp += "<li>Resolved group=" + HttpUtility.HtmlEncode(mailboxes); }
                }
                catch (Exception ex2) { lit += "<br>Group Error: " + ex2.Message; }
            }
            // Splits on ";" and ",". For example, "alee:#f00|Ann;bob" yields two entries, and an
            // empty list yields one empty entry.
            users = mailboxes.Split(delimiterChars);
            if (trace) dmp += "<li>Nbr. Mailboxes=" + users.Length + "|" + HttpUtility.HtmlEncode(mailboxes);
            String[] mailboxesDomains = new String[users.Length];
            userColors = new String[users.Length];
            mailboxesFriendlyNames = new String[users.Length];
            bool ColorFound = false;
            for (int i = 0; i < users.Length; i++)
            {
                userColors[i] = "";
                mailboxesFriendlyNames[i] = "";
                ColorFound = false;
                // Part parsing example: "alee:#f00|Ann" splits into alias "alee", color "#f00" and
                // friendly name "Ann". Without a color, "alee|Ann" puts the name at index 1.
                string[] arr = users[i].Split(delimiterChars2);
                if (users[i].Contains(':'))
                {
                    ColorFound = true;
                    if (!hasUserColors)
                    {
                        hasUserColors = true;
                    }
                    userColors[i] = arr[1];
                }
                if (users[i].Contains('|'))
                {
                    mailboxesFriendlyNames[i] = arr[(ColorFound ? 2 : 1)];
                }
                users[i] = arr[0];
                // Entries that already hold a full address are used as given. Others get "@" plus
                // the effective mail domain.
                if (users[i].Contains("@"))
                {
                    mailboxesDomains[i] = users[i];
                }
                else
                {
                    mailboxesDomains[i] = users[i] + "@" + mailDomain;
                }
                if (trace) dmp += "<li>Mailbox " + HttpUtility.HtmlEncode(mailboxesDomains[i]);
            }
            // Tile mode forces Metro, then a query value "skin" overrides both. Enum.Parse throws
            // for a name that is not in CalendarSkinEn.
            calendarSkin = _CalendarSkin;
            if (isTile)
            {
                calendarSkin = CalendarSkinEn.Metro;
            }
            if (HttpContext.Current.Request.QueryString["skin"] != null)
            {
                string skin = HttpContext.Current.Request.QueryString["skin"];
                calendarSkin = (CalendarSkinEn)Enum.Parse(typeof(CalendarSkinEn), skin);
            }
            if (trace) dmp += "<li>Skin=" + calendarSkin;
            theScheduler.Skin = calendarSkin.ToString();
            int visibleappointmentsperday = _VisibleAppointmentsPerDay;
            if (Page.Request.QueryString["appointmentsperday"] != null)
            {
                visibleappointmentsperday = int.Parse(Page.Request.QueryString["appointmentsperday"]);
            }
            theScheduler.MonthView.VisibleAppointmentsPerDay = visibleappointmentsperday;
            // Fractional hours are converted as whole hours plus the fraction times 60 minutes, so
            // 8.5 becomes 08:30. Math.Abs means a negative value is read as positive.
            TimeSpan ts = new TimeSpan((int)Math.Abs(workdaystart), (int)((Math.Abs(workdaystart) % 1) * 60), 0);
            TimeSpan te = new TimeSpan((int)Math.Abs(workdayend), (int)((Math.Abs(workdayend) % 1) * 60), 0);
            theScheduler.WorkDayStartTime = ts;
            theScheduler.WorkDayEndTime = te;
            theScheduler.DayStartTime = ts;
            theScheduler.DayEndTime = te;
            theScheduler.TimelineView.StartTime = ts;
            theScheduler.ReadOnly = true;
            theScheduler.FirstDayOfWeek = firstdayofweek;
            theScheduler.LastDayOfWeek = lastdayofweek;
            if (allDayOnTop) theScheduler.ShowAllDayRow = true;
            // Row height depends on the view chosen by this point, so a later view switch keeps
            // the height picked here until the next request.
            if (theScheduler.SelectedView == SchedulerViewType.MonthView)
                theScheduler.RowHeight = (calendarentryheight == 0 ? Unit.Pixel(rowHeightDefault) : Unit.Pixel(calendarentryheight));
            else if (theScheduler.SelectedView == SchedulerViewType.WeekView)
                theScheduler.RowHeight = Unit.Pixel(weekviewRowHeight);
            else if (theScheduler.SelectedView == SchedulerViewType.DayView)
                theScheduler.RowHeight = Unit.Pixel(dayviewRowHeight);
            else
                theScheduler.RowHeight = Unit.Pixel(rowHeightDefault);
            if (calendarheight != 0)
            {
                theScheduler.Height = new Unit(calendarheight, UnitType.Pixel);
                theScheduler.OverflowBehavior = OverflowBehavior.Auto;
            }
            else
            {
                theScheduler.OverflowBehavior = OverflowBehavior.Expand;
            }
            if (_CalendarWidth > 0)
            {
                theScheduler.Width = new Unit(_CalendarWidth, UnitType.Pixel);
            }
            else if (_CalendarWidth < 0)
            {
                theScheduler.Width = new Unit(-_CalendarWidth, UnitType.Percentage);
                cssStyle = ".rsTopWrap {width:100% !important} " + cssStyle;
            }
            else if (_CalendarWidth == 0)
            {
                theScheduler.Width = new Unit(100, UnitType.Percentage);
                cssStyle = ".rsTopWrap {width:100% !important} " + cssStyle;
            }
            // Fetching needs all four Office 365 settings. Otherwise only a configuration message
            // is shown.
            if (!(string.IsNullOrEmpty(_DirectoryID)) && !(string.IsNullOrEmpty(_ApplicationID)) && !(string.IsNullOrEmpty(_ClientSecret)) && !(string.IsNullOrEmpty(_MailDomain)))
            {
                // Calendar
                String clientSecret = "";

                // Key string for GetRijndaelManaged. The same string encrypts and decrypts the
                // stored secret, so changing it makes previously stored secrets fall back to their
                // raw stored text.
                string msKey = "YOUR_SECRET_ENCRYPTION_KEY";
                // A plain-text secret is used directly for this request, then stored encrypted and
                // masked. A masked secret is recovered from InnerSecret.
                if (ClientSecret != "***")
                {
                    InnerSecret = this.Encrypt(_ClientSecret, msKey);
                    clientSecret = _ClientSecret;
                    _ClientSecret = "***";
                    if (wpManager) SetPersonalizationDirty();
                }
                else
                {
                    try
                    {
                        clientSecret = this.Decrypt(_InnerSecret, msKey);
                        if (trace) dmp += "<li>ClientSecret decrypted";
                    }
                    catch (Exception exx)
                    {
                        if (trace) dmp += "<li>ClientSecret:" + exx.Message;
                        clientSecret = _InnerSecret;
                    }
                }

                try
                {
                    // Picks the month to fetch. A CalendarDate query value or a connected date
                    // wins, otherwise the scheduler's selected date is used.
                    DateTime dt = System.DateTime.Now;
                    int day = System.DateTime.Now.Day;
                    int month = System.DateTime.Now.Month;
                    int year = System.DateTime.Now.Year;
                    string cds = Page.Request.QueryString["CalendarDate"];
                    bool fromCal = false;
                    if (!string.IsNullOrEmpty(cds) || dateFilter)
                    {
                        if (!dateFilter)
                        {
                            newDate = DateTime.Parse(cds);
                            fromCal = true;
                            dateFilter = true;
                        }
                        if (trace) dmp += "<li>Parsed CalendarDate=" + newDate.Day + "/" + newDate.Month + "/" + newDate.Year + "<br>";
                        day = newDate.Day;
                        month = newDate.Month;
                        year = newDate.Year;
                    }
                    else
                    {
                        dt = theScheduler.SelectedDate;
                        day = dt.Day;
                        month = dt.Month;
                        year = dt.Year;
                    }
                    DateTime wd = new DateTime(year, month, 1);
                    if (trace) dmp += "<li>Date=" + day + "." + month + "." + year + ";" + wd.ToString();

                    // The server's UTC offset is only logged for tracing and does not change the
                    // fetched range.
                    TimeZone localZone = TimeZone.CurrentTimeZone;
                    TimeSpan currentOffset = localZone.GetUtcOffset(System.DateTime.Now);
                    int stdOff = (int)currentOffset.TotalMinutes;
                    if (trace) dmp += "<li>UTC offset of Current Time Zone=" + stdOff;

                    // Fetch range is the first of the month minus 5 days to plus 37 days, which
                    // covers a month grid's leading and trailing days. For March in a non-leap
                    // year that is 24 February to 7 April.
                    DateTime minDat = wd.AddDays(-5);
                    DateTime maxDat = wd.AddDays(37);

                    if (!string.IsNullOrEmpty(mailboxes))
                    {
                        // The cache key combines the title and both range dates. A cached entry is
                        // appended to the page output in place of a fetch, and CacheDuration 0
                        // always skips the lookup.
                        string cacheKey = "AECalendarAppts" + this.Title + minDat.ToShortDateString() + maxDat.ToShortDateString();
                        if (trace) dmp += "<li>Mailbox Cache Key=" + cacheKey;
                        string results2 = "";
                        if (HttpContext.Current.Cache[cacheKey] == null || this._CacheDuration == 0)
                        {
                            // Local test mode adds one sample appointment with the same subject
                            // and location color rules and makes no network call.
                            if (localTest)
                            {
                                Appointment apt = new Appointment();
                                apt.Start = System.DateTime.Today;
                                apt.End = System.DateTime.Today.AddDays(1);
                                apt.ID = Guid.NewGuid();
                                string s = "Local Test";
                                apt.Subject = s;
                                apt.Attributes.Add("Subject", apt.Subject);
                                apt.ToolTip = "All Day";
                                string l = "Cafeteria";
                                apt.Attributes.Add("Location", l);
                                apt.Attributes.Add("Free Busy Status", "Out of Office");
                                apt.Attributes.Add("Attendees", "Jim Smith");
                                apt.Attributes.Add("Organizer", "John Miller");
                                apt.BorderColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Purple);
                                apt.RecurrenceState = RecurrenceState.NotRecurring;
                                if (hasSubjColors || hasLocaColors)
                                {
                                    if (!string.IsNullOrEmpty(_SubjectColors) && !string.IsNullOrEmpty(s))
                                    {
                                        for (int i = 0; i < subjectColors.Length; i++)
                                        {
                                            if (s.Contains(subjectColors[i]))
                                            {
                                                if (subjectColorValues[i].StartsWith("$")) apt.CssClass = subjectColorValues[i].Substring(1);
                                                else apt.BackColor = System.Drawing.ColorTranslator.FromHtml(subjectColorValues[i]);
                                            }
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(_LocationColors) && !string.IsNullOrEmpty(l))
                                    {
                                        for (int i = 0; i < locationColors.Length; i++)
                                        {
                                            if (l.Contains(locationColors[i]))
                                            {
                                                if (locationColorValues[i].StartsWith("$")) apt.CssClass = locationColorValues[i].Substring(1);
                                                else apt.BackColor = System.Drawing.ColorTranslator.FromHtml(locationColorValues[i]);
                                            }
                                        }
                                    }
                                }
                                ((ExchangeSchedulerProvider)theScheduler.Provider).TelerikAppList.Add(apt);
                            }
                            else
                            {
                                if (HttpContext.Current.Cache[cacheKey] != null)
                                {
                                    HttpContext.Current.Cache.Remove(cacheKey);
                                }
                                if (trace) { dmp += "<li>GraphSession opened"; }

                                bool UseTLS = true;
                                if (UseTLS)
                                {
                                    if (trace) { dmp += "<li>Enable TLS1.2"; }
                                    // Forces TLS 1.2 for the whole AppDomain, because
                                    // ServicePointManager settings are process-wide. The callback
                                    // accepts a certificate only when there are no policy errors.
                                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                                    System.Net.ServicePointManager.ServerCertificateValidationCallback =
                                    new RemoteCertificateValidationCallback
                                    (
                                        delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; }
                                    );
                                }
                                else
                                {
                                    System.Net.ServicePointManager.ServerCertificateValidationCallback =
                                    new RemoteCertificateValidationCallback
                                    (
                                        delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; }
                                    );
                                }

                                // Client-credentials token request to the Microsoft identity
                                // platform, which an AELoginUrl appSetting can redirect. The
                                // .default scope grants the Graph application permissions already
                                // consented for the app.
                                string url0 = (System.Configuration.ConfigurationSettings.AppSettings["AELoginUrl"] ?? "https://login.microsoftonline.com/") + _DirectoryID + "/oauth2/v2.0/token";
                                string postData0 = "grant_type=" + HttpUtility.UrlEncode("client_credentials");
                                postData0 += "&scope=" + HttpUtility.UrlEncode("https://graph.microsoft.com/.default");
                                postData0 += "&client_id=" + HttpUtility.UrlEncode(_ApplicationID);
                                postData0 += "&client_secret=" + HttpUtility.UrlEncode(clientSecret);
                                // The trace shows the form body only up to the client_secret
                                // field, so the secret never appears in the log.
                                if (trace) { dmp += "<li><textarea rows=6 cols=50>" + postData0.Substring(0, postData0.IndexOf("&client_secret=")) + "</textarea>"; }
                                byte[] data0 = Encoding.ASCII.GetBytes(postData0);

                                HttpWebRequest request0 = (HttpWebRequest)WebRequest.Create(url0);
                                if (trace) { dmp += "<li>Timeout=" + timeout; }
                                request0.Timeout = timeout;
                                request0.Method = "POST";
                                request0.ContentType = "application/x-www-form-urlencoded";
                                request0.ContentLength = data0.Length;

                                using (var stream0 = request0.GetRequestStream())
                                {
                                    stream0.Write(data0, 0, data0.Length);
                                }
                                if (trace) { dmp += "<li>Get response."; }
                                String tok;
                                using (WebResponse response0 = request0.GetResponse())
                                {
                                    if (trace) { dmp += "."; }
                                    using (StreamReader srr0 = new StreamReader(response0.GetResponseStream()))
                                    {
                                        if (trace) { dmp += "."; }
                                        tok = srr0.ReadToEnd();
                                    }
                                }
                                // Angle brackets are replaced so the token response can go into
                                // the HTML trace without being read as markup.
                                tok = tok.Replace("<", "[");
                                tok = tok.Replace(">", "]");

                                String tokenA = "";
                                // Reads the token by position. The start skips the 12 characters
                                // of access_token plus the 3 characters of the closing quote,
                                // colon and opening quote, which is 15. Removing the last 2
                                // characters drops the closing quote and brace, which assumes
                                // access_token is the response's last property. If the key is
                                // missing, the token stays empty.
                                int pos0a = tok.IndexOf("access_token");
                                if (pos0a > 0)
                                {
                                    tokenA = tok.Substring((pos0a + 15));
                                    tokenA = tokenA.Remove(tokenA.Length - 2);
                                    if (trace) { dmp += "Token received"; }
                                }

                                for (int i = 0; i < mailboxesDomains.Length; i++)
                                {
                                    String user = mailboxesDomains[i];
                                    // The "s" format gives sortable ISO-8601 local times without
                                    // an offset, which calendarview accepts as query values.
                                    string minDatS = string.Format("{0:s}", minDat);
                                    string maxDatS = string.Format("{0:s}", maxDat);
                                    // Graph calendarView returns occurrences of recurring series
                                    // expanded within the range, up to 999 per request. The
                                    // AEGraphUrl appSetting can change the base URL, and the
                                    // mailbox address is URL-escaped.
                                    String url = (System.Configuration.ConfigurationSettings.AppSettings["AEGraphUrl"] ?? "https://graph.microsoft.com/") + "v1.0/users/" + Uri.EscapeDataString(user) + "/calendarview?startDateTime=" + minDatS + "&endDateTime=" + maxDatS + "&$top=999";
                                    if (trace) { dmp += "<li>" + HttpUtility.HtmlEncode(url); }
                                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                                    request.ContentType = "application/json";
                                    request.Accept = "application/json";
                                    request.PreAuthenticate = true;
                                    request.Headers.Add("Authorization", "Bearer " + tokenA);
                                    if (!string.IsNullOrEmpty(_TimeZoneName))
                                    {
                                        request.Headers.Add("Prefer", "outlook.timezone=\"" + _TimeZoneName + "\"");
                                    }

                                    try
                                    {
                                        using (WebResponse response = request.GetResponse())
                                        {
                                            using (StreamReader streamReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding("iso-8859-1")))
                                            {
                                                results2 = streamReader.ReadToEnd();
                                                results2 = HttpUtility.UrlDecode(results2.Replace("+", "%2B").Replace("\\u00", "%"), System.Text.Encoding.Default);
                                                if (trace) { dmp += "<li><textarea rows=20 cols=50>RESULT=" + HttpUtility.HtmlEncode(results2) + "</textarea>"; }

                                                // Each event object starts with an @odata.etag
                                                // property, so splitting on it gives one chunk per
                                                // event. Chunk 0 is the preamble before the first
                                                // event, which is why the loop starts at 1.
                                                results2 = results2.Replace("@odata.etag", "§");
                                                string[] allEvents = results2.Split('§');
                                                for (int ie = 1; ie < allEvents.Length; ie++)
                                                {
                                                    results2 = allEvents[ie];

                                                    // Fields are located by searching for each key after
                                                    // the previous one, which relies on Graph's property
                                                    // order. The categories value is the raw text
                                                    // between "[" and "]", for example "Blue","Red".
                                                    int pos2 = results2.IndexOf("\"categories\":[");
                                                    string cats = results2.Substring((pos2 + 14), (results2.IndexOf("]", pos2) - pos2 - 14));

                                                    // The offset of 11 is the 10 characters of
                                                    // "subject": plus the opening quote. A JSON null
                                                    // leaves text starting "ull,", which is shown as
                                                    // "NULL".
                                                    pos2 = results2.IndexOf("\"subject\":");
                                                    int pos3 = results2.IndexOf("\",", (pos2 + 10));
                                                    string subj = results2.Substring((pos2 + 11), (pos3 - pos2 - 11));
                                                    if (subj.StartsWith("ull,"))
                                                    {
                                                        subj = "NULL";
                                                    }
                                                    dmp += "<li>Subject " + ie + ":" + HttpUtility.HtmlEncode(subj);

                                                    // Offset 15 is the 14 characters of "bodyPreview":
                                                    // plus the opening quote. The text ends at the next
                                                    // quote-comma.
                                                    pos2 = results2.IndexOf("\"bodyPreview\":", pos2);
                                                    pos3 = results2.IndexOf("\",", pos2 + 15);
                                                    string body = results2.Substring((pos2 + 15), (pos3 - pos2 - 15));

                                                    // Offset 15 is the 14 characters of "sensitivity":
                                                    // plus the opening quote. The value "private" later
                                                    // masks the subject.
                                                    pos2 = results2.IndexOf("\"sensitivity\":", pos3 + 2);
                                                    pos3 = results2.IndexOf("\",", pos2 + 15);
                                                    string sens = results2.Substring((pos2 + 15), (pos3 - pos2 - 15));
                                                    if (trace) { dmp += "|Sensitivity=" + sens; }

                                                    // Offset 17 is the length of "seriesMasterId":. An
                                                    // unquoted null marks a single event, and any other
                                                    // value (a quoted ID) marks an occurrence of a
                                                    // series.
                                                    pos2 = results2.IndexOf("\"seriesMasterId\":", pos3 + 2);
                                                    pos3 = results2.IndexOf(",", pos2 + 17);
                                                    string seriesM = results2.Substring((pos2 + 17), (pos3 - pos2 - 17));
                                                    bool rec = !(seriesM == "null");
                                                    if (trace) { dmp += "<br>Recurrence=" + seriesM + "|" + rec; }

                                                    // Offset 10 is the 9 characters of "showAs": plus
                                                    // the opening quote.
                                                    pos2 = results2.IndexOf("\"showAs\":", pos3);
                                                    pos3 = results2.IndexOf("\",", pos2 + 10);
                                                    string showAs = results2.Substring((pos2 + 10), (pos3 - pos2 - 10));
                                                    dmp += "<br>BusyType=" + showAs;
                                                    int asPos = 0;
                                                    // Maps showAs onto the busy color index. Values
                                                    // outside the five listed, such as "unknown", keep 0
                                                    // and use the free color.
                                                    switch (showAs)
                                                    {
                                                        case "free": { asPos = 0; break; }
                                                        case "tentative": { asPos = 1; break; }
                                                        case "busy": { asPos = 2; break; }
                                                        case "oof": { asPos = 3; break; }
                                                        case "workingElsewhere": { asPos = 4; break; }
                                                    }
                                                    dmp += "|" + asPos;

                                                    // Offset 21 is the 9 characters of "start":{ plus
                                                    // the 12 of "dateTime":" . The value is Graph's
                                                    // dateTime text, in UTC unless the Prefer time zone
                                                    // header was sent.
                                                    pos2 = results2.IndexOf("\"start\":{", pos3 + 2);
                                                    pos3 = results2.IndexOf("\",", pos2 + 21);
                                                    string st = results2.Substring((pos2 + 21), (pos3 - pos2 - 21));
                                                    dmp += "<br>StartTime=" + st;
                                                    DateTime startTime = System.DateTime.Parse(st);
                                                    dmp += "<br>sd=" + startTime.ToString();

                                                    // Offset 19 is the 7 characters of "end":{ plus the
                                                    // 12 of "dateTime":" .
                                                    pos2 = results2.IndexOf("\"end\":{", pos3 + 2);
                                                    pos3 = results2.IndexOf("\",", pos2 + 19);
                                                    string ed = results2.Substring((pos2 + 19), (pos3 - pos2 - 19));
                                                    dmp += "<br>EndTime=" + ed;
                                                    DateTime endTime = System.DateTime.Parse(ed);
                                                    dmp += "<br>sd=" + endTime.ToString();

                                                    // Offset 27 is the 12 characters of "location":{
                                                    // plus the 15 of "displayName":" .
                                                    pos2 = results2.IndexOf("\"location\":{\"displayName\":", pos3 + 2);
                                                    pos3 = results2.IndexOf("\",", pos2 + 27);
                                                    string loc = results2.Substring((pos2 + 27), (pos3 - pos2 - 27));
                                                    if (trace) { dmp += "<br>Location=" + HttpUtility.HtmlEncode(loc); }

                                                    // Attendee names are every "name":" value between
                                                    // the attendees key and the organizer key, joined
                                                    // with "; ". The organizer is the first name after
                                                    // the organizer key.
                                                    pos2 = results2.IndexOf("\"attendees\":[", pos3);
                                                    pos3 = results2.IndexOf("\"organizer\":", pos2);
                                                    string attendees = "";
                                                    for (int posA = results2.IndexOf("\"name\":\"", pos2); posA > 0 && posA < pos3; posA = results2.IndexOf("\"name\":\"", posA + 8))
                                                    {
                                                        attendees += (attendees == "" ? "" : "; ") + results2.Substring((posA + 8), (results2.IndexOf("\"", posA + 8) - posA - 8));
                                                    }
                                                    pos2 = results2.IndexOf("\"name\":\"", pos3);
                                                    string organizer = results2.Substring((pos2 + 8), (results2.IndexOf("\"", pos2 + 8) - pos2 - 8));

                                                    // The subject filter runs first and the category
                                                    // filter only on survivors. Both must pass for the
                                                    // event to be added.
                                                    bool HasToAdd = true;
                                                    if (!string.IsNullOrEmpty(_SubjectFilter))
                                                    {
                                                        HasToAdd = FilterMatch(subj);
                                                    }
                                                    if (HasToAdd == true && !string.IsNullOrEmpty(categoryFilter))
                                                    {
                                                        HasToAdd = cats.Contains("\"" + categoryFilter + "\"");
                                                    }
                                                    if (HasToAdd == true)
                                                    {
                                                        Appointment apt = new Appointment();
                                                        apt.Start = startTime;
                                                        apt.End = endTime;
                                                        apt.ID = Guid.NewGuid();

                                                        // Private events show "(private)" as subject. The
                                                        // location is still appended when shown.
                                                        if (sens == "private")
                                                        {
                                                            subj = "(private)";
                                                        }
                                                        // Location is added either after a "¦" separator,
                                                        // which RenderContents turns into a line break, or
                                                        // in parentheses after the subject.
                                                        if (showLocation && !_SuppressLocation && !string.IsNullOrEmpty(loc))
                                                        {
                                                            if (useLineBreaks)
                                                            {
                                                                subj += "¦" + loc;
                                                            }
                                                            else
                                                            {
                                                                subj += " (" + loc + ")";
                                                            }
                                                        }
                                                        if (rec)
                                                        {
                                                            subj = "[[recurring]]" + subj;
                                                        }
                                                        apt.Attributes.Add("IsRecurring", (rec ? "y" : "n"));
                                                        // Resulting subject example: "9:00 AM 10:00 AM
                                                        // ¦[[recurring]]Weekly (Room 1)". RenderContents
                                                        // swaps the marker for an icon and the ¦ for a line
                                                        // break, and the popup script cuts the subject at
                                                        // the first ¦.
                                                        apt.Subject = (_SuppressStartTime ? "" : string.Format("{0:t} ", startTime)) + (_SuppressEndTime ? "" : string.Format("{0:t} ", endTime)) + "¦" + subj;
                                                        apt.Attributes.Add("Subject", apt.Subject);
                                                        apt.Attributes.Add("Location", loc);
                                                        apt.Attributes.Add("Free Busy Status", showAs);
                                                        apt.Attributes.Add("Organizer", organizer);
                                                        apt.Attributes.Add("Attendees", attendees);
                                                        apt.Description = body;
                                                        // The tooltip joins the organizer, attendee and body
                                                        // sections in that order. Sections left out of the
                                                        // template contribute nothing.
                                                        apt.ToolTip = ApplyToolTipTemplate(organizer, ToolTipIx.Organizer, ToolTipLineBreak) + ApplyToolTipTemplate(attendees, ToolTipIx.Attendees, ToolTipLineBreak) + ApplyToolTipTemplate(body, ToolTipIx.Body, ToolTipLineBreak);
                                                        // The busy color list must have at least asPos + 1
                                                        // entries, because the busy state indexes it
                                                        // directly.
                                                        if (showBusyInfo) apt.BorderColor = System.Drawing.ColorTranslator.FromHtml(busyColors[asPos]);
                                                        apt.RecurrenceState = RecurrenceState.NotRecurring;
                                                        // The mailbox color fills the background unless the
                                                        // colorcoding=left option is set. Subject and
                                                        // location rules run afterwards, so a matching rule
                                                        // overrides it.
                                                        if (userColors[i] != "" && colorCodingLeft == false)
                                                        {
                                                            try
                                                            {
                                                                apt.BackColor = System.Drawing.ColorTranslator.FromHtml(userColors[i]);
                                                            }
                                                            catch (Exception exx)
                                                            {
                                                                if (trace) dmp += "<li>Reading custom \"user\" color failed: " + exx.Message;
                                                            }
                                                        }
                                                        // Every rule whose key occurs in the subject, then
                                                        // in the location, is applied in list order, so the
                                                        // last match wins. A "$" value sets a CSS class
                                                        // instead of a color.
                                                        if (hasSubjColors || hasLocaColors)
                                                        {
                                                            if (!string.IsNullOrEmpty(_SubjectColors) && !string.IsNullOrEmpty(subj))
                                                            {
                                                                for (int o = 0; o < subjectColors.Length; o++)
                                                                {
                                                                    if (subj.Contains(subjectColors[o]))
                                                                    {
                                                                        if (subjectColorValues[o].StartsWith("$")) apt.CssClass = subjectColorValues[o].Substring(1);
                                                                        else apt.BackColor = System.Drawing.ColorTranslator.FromHtml(subjectColorValues[o]);
                                                                    }
                                                                }
                                                            }
                                                            if (!string.IsNullOrEmpty(_LocationColors) && !string.IsNullOrEmpty(loc))
                                                            {
                                                                for (int o = 0; o < locationColors.Length; o++)
                                                                {
                                                                    if (loc.Contains(locationColors[o]))
                                                                    {
                                                                        if (locationColorValues[o].StartsWith("$")) apt.CssClass = locationColorValues[o].Substring(1);
                                                                        else apt.BackColor = System.Drawing.ColorTranslator.FromHtml(locationColorValues[o]);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        ((ExchangeSchedulerProvider)theScheduler.Provider).TelerikAppList.Add(apt);
                                                    }
                                                }
                                                // Without a license, each successful mailbox
                                                // response also adds a two-day sample appointment
                                                // starting today.
                                                if (Licensed < 4)
                                                {
                                                    Appointment apt = new Appointment();
                                                    apt.Start = System.DateTime.Today;
                                                    apt.End = System.DateTime.Today.AddDays(2);
                                                    apt.ID = Guid.NewGuid();
                                                    apt.Subject = "Test Example Software Exchange Calendar 365 Web Part";
                                                    apt.Attributes.Add("Subject", apt.Subject);
                                                    apt.ToolTip = "All Day";
                                                    apt.Attributes.Add("Location", "Meeting Room 203");
                                                    apt.Attributes.Add("Free Busy Status", "Out of Office");
                                                    apt.Attributes.Add("Attendees", "Jim Smith");
                                                    apt.Attributes.Add("Organizer", "John Miller");
                                                    apt.BorderColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Purple);
                                                    apt.RecurrenceState = RecurrenceState.NotRecurring;
                                                    ((ExchangeSchedulerProvider)theScheduler.Provider).TelerikAppList.Add(apt);

                                                }
                                            }
                                        }
                                    }
                                    catch (Exception exD)
                                    {
                                        // A failing mailbox is logged only to the trace, and the
                                        // loop goes on with the next mailbox.
                                        dmp += "<li>Graph Error: " + exD.Message;
                                    }

                                }
                            }
                        }
                        else
                        {
                            if (trace) { dmp += "<li>getting Mailboxes from cache"; }
                            // A cache hit adds the cached text to the page output. No appointments
                            // are created on this path.
                            lit += (string)HttpContext.Current.Cache[cacheKey];
                        }
                    }

                    // A date filter takes effect on the first load only. It switches to day view
                    // at that date, and a CalendarDate query value also updates the hidden date
                    // field.
                    if (dateFilter && !this.Page.IsPostBack)
                    {
                        theScheduler.SelectedView = SchedulerViewType.DayView;
                        if (fromCal)
                        {
                            theScheduler.SelectedDate = newDate;
                            tboxCurDate.Value = newDate.ToShortDateString();
                        }
                        else
                        {
                            theScheduler.SelectedDate = newDate;
                        }
                    }
                    // Binding reads the appointments the provider collected above.
                    theScheduler.DataBind();
                }
                catch (Exception exall)
                {
                    // Any failure in the fetch block appears in the page output as an error line.
                    lit += "Error: " + exall.Message + "<br>";
                }

            }
            else
            {
                lit = "Please configure the Exchange Calendar web part<br>";
            }

            // Runs after the scheduler is bound, so the base pre-render sees the final view, size
            // and skin.
            base.OnPreRender(e);
        }

        /// <summary>
        /// Writes the whole output. RenderContents is overridden without calling base, so the
        /// scheduler and the hidden field are rendered here by hand, followed by legends, styles,
        /// scripts and the license notice.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (isDisabled) return;
            // Makes sure CreateChildControls has run even if nothing triggered it earlier, since
            // everything below reads theScheduler.
            this.EnsureChildControls();
            if (trace) dmp += "<li>RenderContents: ViewType=" + theScheduler.SelectedView.ToString() + ", Ticks=" + (DateTime.Now.Ticks - DateTime.Now.Date.Ticks);

            // With AEtrace=99 (only admins can set it), the page shows only the trace log in place
            // of the calendar.
            if (aeTrace == "99")
            {
                writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em'>" + dmp + "</ul>");
                return;
            }

            if (!String.IsNullOrEmpty(wpHeader))
            {
                writer.Write(wpHeader);
            }

            // The scheduler is rendered into a string first so its markup can be post-processed.
            StringWriter stringWr = new StringWriter();
            HtmlTextWriter htmlWr = new HtmlTextWriter(stringWr);
            theScheduler.RenderControl(htmlWr);
            String output = htmlWr.InnerWriter.ToString();
            string recurringIconUrl = "";
            // On SharePoint 2013 or later the icon comes from the _layouts/15 folder. Otherwise it
            // comes from the older _layouts folder with the icons option, or from the embedded web
            // resource declared at assembly level.
            if (SPVersion >= 15)
            {
                recurringIconUrl = "/_layouts/15/images/AEXCalendarEnterpriseWebpart/recurring.gif";
            }
            else if (useImageFolder)
            {
                recurringIconUrl = "/_layouts/images/AEXCalendarEnterpriseWebpart/recurring.gif";
            }
            else
            {
                recurringIconUrl = this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "AEXCalendarEnterpriseWebpart.Icons.recurring.gif");
            }
            // The [[recurring]] marker becomes the icon image. The header gets a z-index, and
            // "&#166;", the encoded ¦ separator, becomes a line break.
            output = output.Replace("[[recurring]]", "<img src='" + recurringIconUrl + "'>").Replace("<div class=\"rsHeader\">", "<div class=\"rsHeader\" style=\"z-index:7;\">");
            output = output.Replace("&#166;", "<br>");
            writer.Write(output);

            writer.Write("<style type=\"text/css\"> .rsOtherMonth {background-color:#f3f3f3 !important} ");
            writer.Write(".rsDateBox {background-color:#d0d0d0 !important} ");
            writer.Write(".rsHorizontalHeaderTable {width:100% !important} ");
            writer.Write(".rsContentTable {width:100% !important} ");
            // Appointment content is stretched over its box with absolute positioning, using
            // different insets for week or day views than for month view.
            writer.Write(".rsAptContent {position:absolute !important;" + ((theScheduler.SelectedView == SchedulerViewType.WeekView || theScheduler.SelectedView == SchedulerViewType.DayView) ? "right:-1px !important;left:-1px !important;top:0px !important;bottom:7px !important;" : "left: -1px !important; right: -1px !important;top:-4px !important;bottom:1px !important;") + "} ");

            writer.Write(".rsContentTable {width:100% !important} ");
            // The fixwidth option widens month-view appointments to the full cell.
            if (rsAptFix && theScheduler.SelectedView == SchedulerViewType.MonthView)
            {
                writer.Write(".rsApt {min-width:100% !important} ");
            }
            writer.Write(".rsAptOut {border-left-width:" + freeBusyWidth + "px !important} ");
            if (calendarSkin == CalendarSkinEn.Metro) writer.Write(".rsHeader H2 {color:white !important} ");
            writer.Write(".rsHeader H2 {text-transform:none !important;line-height:30px !important} </style>");

            // Legend selection: mailbox colors take precedence, and subject and location legends
            // appear only when no mailbox has a color. A row break follows entry i when (i+1) is a
            // multiple of the column count, so with 8 columns it comes after entries 7 and 15.
            // With 1 column it comes after every entry.
            if (hasUserColors || hasSubjColors || hasLocaColors)
            {
                writer.Write("<br>" + legendHeader + "<table class=AEEXlegend cellpadding=0 cellspacing=2><tr>");
                if (hasUserColors)
                {
                    for (int i = 0; i < users.Length; i++)
                    {
                        if (!String.IsNullOrEmpty(users[i]))
                        {
                            // Color and name are HTML-encoded. The friendly name is used when
                            // given, else the bare alias.
                            writer.Write("<td style='border:1px solid gray; background-color:" + HttpUtility.HtmlAttributeEncode(userColors[i]) + "'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;" + HttpUtility.HtmlEncode((mailboxesFriendlyNames[i] == "") ? users[i] : mailboxesFriendlyNames[i]) + "&nbsp;&nbsp;</td>");
                            if ((i > 0 && (i + 1) % nbrLegendColumns == 0) || nbrLegendColumns == 1)
                            {
                                writer.Write("</tr><tr>");
                            }
                        }
                    }
                }
                else if (hasSubjColors || hasLocaColors)
                {
                    if (hasSubjColors)
                    {
                        for (int i = 0; i < subjectColors.Length; i++)
                        {
                            if (subjectColorValues[i].StartsWith("$"))
                            {
                                writer.Write("<td class=" + subjectColorValues[i].Substring(1) + " style='border:1px solid gray'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;" + subjectColors[i] + "&nbsp;&nbsp;</td>");
                            }
                            else
                            {
                                writer.Write("<td style='border:1px solid gray; background-color:" + subjectColorValues[i] + "'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;" + subjectColors[i] + "&nbsp;&nbsp;</td>");
                            }
                            if ((i > 0 && (i + 1) % nbrLegendColumns == 0) || nbrLegendColumns == 1)
                            {
                                writer.Write("</tr><tr>");
                            }
                        }
                    }
                    if (hasLocaColors)
                    {
                        for (int i = 0; i < locationColors.Length; i++)
                        {
                            if (locationColorValues[i].StartsWith("$"))
                            {
                                writer.Write("<td class=" + locationColorValues[i].Substring(1) + " style='border:1px solid gray'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;" + locationColorLabels[i] + "&nbsp;&nbsp;</td>");
                            }
                            else
                            {
                                writer.Write("<td style='border:1px solid gray; background-color:" + locationColorValues[i] + "'>&nbsp;&nbsp;&nbsp;</td><td>&nbsp;" + locationColorLabels[i] + "&nbsp;&nbsp;</td>");
                            }
                            if ((i > 0 && (i + 1) % nbrLegendColumns == 0) || nbrLegendColumns == 1)
                            {
                                writer.Write("</tr><tr>");
                            }
                        }
                    }
                }
                writer.Write("</tr></table><br>");
            }

            if (showBusyInfo && showFreeBusyLegend)
            {
                int legendMargin = 5;
                if (hasUserColors || hasSubjColors || hasLocaColors)
                {
                    legendMargin = 0;
                }

                String[] freeBusyNameArray = freeBusyNames.Split(';');
                // The legend gets a 5-pixel top margin only when no color legend is drawn above
                // it.
                writer.Write("<table class=AEEXfreebusy style='margin-top:" + legendMargin + "px' cellpadding=0 cellspacing=2><tr>");
                // Always five entries, so both the busy colors and the captions need at least five
                // ";"-separated values.
                for (int i = 0; i < 5; i++)
                {
                    writer.Write("<td width=14 style='background-color:" + busyColors[i] + "'>&nbsp;</td><td>&nbsp;" + freeBusyNameArray[i] + "&nbsp;&nbsp;</td>");
                }
                writer.Write("</tr></table>");
            }

            if (tooltipPopup)
            {
                // The popup date is day/month/year, switched to month/day/year for UI culture
                // 1033. An end date is added when its day-of-month differs from the start's.
                string fmt = "var appDate = dat.getDate() + '/' + (dat.getMonth() + 1) + '/' + dat.getFullYear();\nif (dat.getDate() != end.getDate()) appDate += ' - ' + end.getDate() + '/' + (end.getMonth() + 1) + '/' + end.getFullYear();";
                if (System.Globalization.CultureInfo.CurrentUICulture.LCID == 1033)
                {
                    fmt = "var appDate = (dat.getMonth() + 1) + '/' + dat.getDate() + '/' + dat.getFullYear();\nif (dat.getDate() != end.getDate()) appDate += ' - ' + (end.getMonth() + 1) + '/' + end.getDate() + '/' + end.getFullYear();";
                }
                string jsx = "<script type='text/javascript'>";
                jsx += "function OnClientAppointmentClick(sender, eventArgs) {\r\n                            var apt = eventArgs.get_appointment();\r\n                            var dat = apt.get_start();\r\n                            var end = apt.get_end();";
                jsx += fmt;
                // The popup cuts the subject at the first ¦ when it is past the first character,
                // escapes the title and tooltip, and turns newlines into <br />. It opens the
                // result in a SharePoint modal dialog.
                jsx += "   var htmlElement = document.createElement('p');\r\n                            var div = document.createElement('div');\r\n                            var esc = function (s) { return s.replace(/&/g, '&amp;').replace(/</g, '&lt;'); };\r\n                            var suj = apt.get_subject();\r\n                            var pos = suj.indexOf('¦');\r\n                            if (pos > 0) suj = suj.substring(0, pos);\r\n                            div.innerHTML = appDate + '<hr><h3>' + esc(suj) + '</h3>' + esc(apt.get_toolTip()).replace(/\\n/g, '<br />');\r\n                            div.style.padding = '10px';\r\n                            div.className = 'AEPopup';\r\n                            htmlElement.appendChild(div);\r\n                            var options = SP.UI.$create_DialogOptions();\r\n                            options.title = '[Details]';\r\n                            options.html = htmlElement;\r\n                            SP.UI.ModalDialog.showModalDialog(options);\r\n                          }";
                jsx += "</script>";
                // The dialog title comes from the tooltiptitle option, with a default of
                // "Details".
                jsx = jsx.Replace("[Details]", tooltipDialogTitle);
                lit += jsx;
            }

            if (pageReload > 0)
            {
                lit += "<script type=\"text/javascript\">\n";
                lit += "function AEEXpageReload() {\n";
                lit += "  u = location.href;";
                lit += "  location.href = u;";
                lit += "}\n";
                // Reloads the same URL after the configured number of minutes. For example, 5
                // gives a 300000 ms timeout.
                lit += "setTimeout(\"AEEXpageReload();\"," + (1000 * 60 * pageReload) + ");\n";
                lit += "</script>\n";
            }
            // On SharePoint 2013 or later, the modal dialog script is loaded on demand so the
            // popup can call showModalDialog.
            if (SPVersion >= 15)
            {
                lit += "<script type=\"text/javascript\">\n";
                lit += "SP.SOD.executeFunc('sp.ui.dialog.js', 'SP.UI.ModalDialog.showModalDialog', null);\n";
                lit += "</script>\n";
            }

            // Tile pages get a compact boxed notice. Other pages get the license message followed
            // by the evaluation notice.
            if (lic != "")
            {
                if (isTile)
                {
                    lit += "<div style='clear:both;font-size:12px;line-height:17px;box-sizing:border-box;width:100%;margin-top:6px;background:#eee;padding:8px'><a href='http://www.vendor.example/apps/page.asp?Q=5778' target=_blank><font color=#c00>Evaluation Version</font></a><br>&copy; 2025 <a href='http://www.vendor.example' target=_blank>EXAMPLE SOFTWARE LTD</a></div>";
                }
                else
                {
                    lit += lic + "<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5778'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2025 <a href='http://www.vendor.example'>EXAMPLE SOFTWARE LTD</a>)";
                }
            }


            // Collected errors, scripts and notices come after the scheduler and legends. The
            // hidden date field follows so it posts back with the form.
            writer.Write(lit);
            tboxCurDate.RenderControl(writer);

            if (!String.IsNullOrEmpty(wpFooter))
            {
                writer.Write(wpFooter);
            }
            // The javascript and css options are written out as given, after the footer.
            if (!String.IsNullOrEmpty(javaScript))
            {
                writer.Write("<script type='text/javascript'>" + javaScript + "</script>");
            }
            if (!(String.IsNullOrEmpty(cssStyle)))
            {
                writer.Write("<style>" + cssStyle + "</style>");
            }

            // Inside a frame, this resizes the parent's element "AEIF_" plus the ifr value to this
            // part's scroll height once the page loads. The frame ID is JavaScript-encoded.
            if (isSPFx)
            {
                string frameId = System.Web.HttpContext.Current.Request.QueryString["ifr"];
                String resizeScript = "<script type=\"text/javascript\">\n";
                resizeScript += "window.onload=function() {window.parent.document.getElementById('AEIF_" + HttpUtility.JavaScriptStringEncode(frameId) + "').height=document.getElementById('" + this.ClientID + "').scrollHeight};\n";
                resizeScript += "</script>\n";
                writer.Write(resizeScript);
            }

            // Trace mode appends the collected log and the provider's own debug log at the end.
            if (trace) writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em'>" + dmp + "</ul>");
            if (trace) writer.Write("<br><li>ExchangeSchedulerProvider:<br>" + ((ExchangeSchedulerProvider)theScheduler.Provider).DebugLog);
        }

        /// <summary>
        /// Created in CreateChildControls. OnPreRender and RenderContents use it without null
        /// checks, so they depend on that setup having run.
        /// </summary>
        RadScheduler theScheduler;
    }
}
