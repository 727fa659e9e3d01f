using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// Serves a copy of the example site with example/start.sh (nginx, fastcgi-mono-server4 and the
// Graph stand-in with the tests' graph.xml, on free loopback ports); each configuration of the
// web part's properties gets its own small page, as a SharePoint page holds them.
public class Host : IDisposable
{
    public static readonly string Root = FindRoot();
    public readonly string Site = Path.Combine(Path.GetTempPath(), "aecal-" + Guid.NewGuid().ToString("N"));
    readonly Process server;
    readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
    readonly Dictionary<string, string> pages = new Dictionary<string, string>();
    readonly int port = FreePort();

    public Host()
    {
        int graphPort = FreePort();
        Directory.CreateDirectory(Path.Combine(Site, "App_Data"));
        foreach (string file in new[] { "Global.asax", "Default.aspx", "App_Data/site.xml" })
            File.Copy(Path.Combine(Root, "example", file), Path.Combine(Site, file));
        File.WriteAllText(Path.Combine(Site, "web.config"), File.ReadAllText(Path.Combine(Root, "example/web.config")).Replace("127.0.0.1:8091", "127.0.0.1:" + graphPort));
        ProcessStartInfo start = new ProcessStartInfo("bash", "example/start.sh") { WorkingDirectory = Root, UseShellExecute = false };
        start.EnvironmentVariables["SITE"] = Site;
        start.EnvironmentVariables["PORT"] = port.ToString();
        start.EnvironmentVariables["GRAPH_PORT"] = graphPort.ToString();
        start.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
        start.EnvironmentVariables["GRAPH_DATA"] = Path.Combine(Root, "tests/AECalendar365.Tests/graph.xml");
        server = Process.Start(start);
        for (int i = 0; ; i++)
        {
            try { if (http.GetAsync(Url("Global.asax")).Result.StatusCode == HttpStatusCode.Forbidden) break; }
            catch (AggregateException) { }
            if (i > 300) throw new TimeoutException("example/start.sh did not serve the site");
            Thread.Sleep(1000);
        }
    }

    static string FindRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "example/start.sh"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    string Url(string path) { return "http://127.0.0.1:" + port + "/" + path; }

    // The page holding the web part with the tests' settings, changed by "Name=value" entries;
    // "Name=@expression" sets the property in code (Mono's page parser can't take a DateTime).
    public string Page(params string[] properties)
    {
        var attributes = new Dictionary<string, string> { { "Title", "Calendar" }, { "DirectoryID", "t1" }, { "ApplicationID", "c1" }, { "ClientSecret", "s1" },
            { "MailDomain", "contoso.example" }, { "Users", "adele;alex" }, { "FirstDayOfWeek", "Sunday" }, { "LastDayOfWeek", "Saturday" } };
        foreach (string p in properties) attributes[p.Substring(0, p.IndexOf('='))] = p.Substring(p.IndexOf('=') + 1);
        string tag = string.Join(" ", attributes.Where(a => !a.Value.StartsWith("@")).Select(a => a.Key + "=\"" + a.Value + "\""));
        string code = string.Concat(attributes.Where(a => a.Value.StartsWith("@")).Select(a => "Calendar." + a.Key + " = " + a.Value.Substring(1) + ";"));
        lock (pages)
            if (!pages.ContainsKey(tag + code))
            {
                pages[tag + code] = "p" + pages.Count + ".aspx";
                File.WriteAllText(Path.Combine(Site, pages[tag + code]), "<%@ Page Language=\"C#\" %>\n<%@ Register TagPrefix=\"SharePoint\" Namespace=\"Microsoft.SharePoint.WebPartPages\" Assembly=\"Microsoft.SharePoint\" %>\n<%@ Register TagPrefix=\"AE\" Namespace=\"TalbeLix\" Assembly=\"AECalendar365\" %>\n"
                    + "<script runat=\"server\">void Page_Init(object sender, EventArgs e) { " + code + " }</script>\n"
                    + "<html><head runat=\"server\"></head><body><form id=\"Form\" runat=\"server\"><asp:ScriptManager runat=\"server\" /><SharePoint:WebPartZone ID=\"Zone\" runat=\"server\">"
                    + "<SharePoint:FilterWebPart ID=\"Filter\" runat=\"server\" /><AE:AECalendar365 ID=\"Calendar\" runat=\"server\" " + tag + " /></SharePoint:WebPartZone></form></body></html>");
            }
        return pages[tag + code];
    }

    public string Get(string page, string query = "")
    {
        return http.GetStringAsync(Url(page + query)).Result;
    }

    // Posts the page back as a click on the scheduler's link or appointment with that argument.
    public string PostBack(string page, string html, string argument)
    {
        var form = Regex.Matches(html, "<input type=\"hidden\" (?:name=\"([^\"]*)\" id=\"[^\"]*\"|id=\"[^\"]*\" name=\"([^\"]*)\") value=\"([^\"]*)\"").Cast<Match>()
            .ToDictionary(m => m.Groups[1].Value + m.Groups[2].Value, m => WebUtility.HtmlDecode(m.Groups[3].Value));
        form["__EVENTTARGET"] = "Calendar$ctl00";
        form["__EVENTARGUMENT"] = argument;
        return http.PostAsync(Url(page), new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    // The entries of the calendar as shown: times, icon, subject and location.
    public static string[] Entries(string html)
    {
        return Regex.Matches(html, "<div class=\"rsAptContent\">(.*?)</div>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    // The opening of the appointment whose entry holds the text: its style, tooltip and click.
    public static string Appointment(string html, string text)
    {
        return html.Split(new[] { "<div class=\"rsApt " }, StringSplitOptions.None).Skip(1).Select(a => a.Substring(0, a.IndexOf("</div></div>"))).Single(a => a.Contains(text));
    }

    // The subjects shown, in the order shown: the entries without times, icon and location.
    public static string Shown(string html)
    {
        return string.Join(",", Entries(html).Select(e => Regex.Replace(e, "^[0-9: ]*<br>(<img[^>]*>)?| \\(.*\\)$", "")));
    }

    public void Dispose()
    {
        Process.Start("kill", "-TERM " + server.Id).WaitForExit();
        server.WaitForExit(30000);
        Directory.Delete(Site, true);
    }
}

[CollectionDefinition("Host")]
public class HostCollection : ICollectionFixture<Host> { }
