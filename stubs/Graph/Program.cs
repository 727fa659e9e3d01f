// Stand-in for the Office 365 sign-in (login.microsoftonline.com) and the Microsoft Graph calendar
// service (graph.microsoft.com), which can't be reached here: a small HTTP server on 127.0.0.1.
// Usage: mono GraphStandIn.exe PORT DATAFILE. The data file holds the app registrations and the
// mailboxes with their events; an event's day is its offset from today, its times are UTC.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

class Program
{
    static XElement data;
    static readonly HashSet<string> tokens = new HashSet<string>();

    static void Main(string[] args)
    {
        data = XDocument.Load(args[1]).Root;
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("Graph stand-in on http://127.0.0.1:" + args[0] + "/");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            int status = 200;
            string body;
            try { body = Answer(context.Request, ref status); }
            catch (Exception ex) { status = 500; body = Error("InternalServerError", ex.Message); }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    static string Answer(HttpListenerRequest request, ref int status)
    {
        string[] path = request.RawUrl.Split('?')[0].Trim('/').Split('/');
        // Only four-segment paths such as tenant/oauth2/v2.0/token match, with any third segment,
        // and only the client-credentials grant. The v1 path tenant/oauth2/token, which Azure AD
        // also serves, falls through to the 400 at the end.
        if (request.HttpMethod == "POST" && path.Length == 4 && path[1] == "oauth2" && path[3] == "token")
        {
            var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
            if (form["grant_type"] != "client_credentials") { status = 400; return Error("unsupported_grant_type", "AADSTS70003: grant_type must be client_credentials."); }
            bool known = data.Elements("app").Any(a => (string)a.Attribute("tenant") == path[0] && (string)a.Attribute("client") == form["client_id"]);
            if (!known) { status = 400; return Error("unauthorized_client", "AADSTS700016: Application not found in the directory."); }
            if (!data.Elements("app").Any(a => (string)a.Attribute("tenant") == path[0] && (string)a.Attribute("client") == form["client_id"] && (string)a.Attribute("secret") == form["client_secret"]))
            { status = 401; return Error("invalid_client", "AADSTS7000215: Invalid client secret provided."); }
            string token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            lock (tokens) tokens.Add(token);
            // Every token is kept until the process ends, so the advertised lifetime of 3599
            // seconds is never enforced, unlike Azure AD tokens, which expire.
            return "{\"token_type\":\"Bearer\",\"expires_in\":3599,\"ext_expires_in\":3599,\"access_token\":\"" + token + "\"}";
        }
        if (request.HttpMethod == "GET" && path.Length == 4 && path[0] == "v1.0" && path[1] == "users" && path[3] == "calendarview")
        {
            string auth = request.Headers["Authorization"] ?? "";
            lock (tokens) if (!auth.StartsWith("Bearer ") || !tokens.Contains(auth.Substring(7))) { status = 401; return Error("InvalidAuthenticationToken", "Access token is empty or invalid."); }
            string user = Uri.UnescapeDataString(path[2]);
            XElement mailbox = data.Elements("mailbox").FirstOrDefault(m => string.Equals((string)m.Attribute("address"), user, StringComparison.OrdinalIgnoreCase));
            if (mailbox == null) { status = 404; return Error("ErrorInvalidUser", "The requested user '" + user + "' is invalid."); }
            DateTime from = DateTime.Parse(request.QueryString["startDateTime"]), to = DateTime.Parse(request.QueryString["endDateTime"]);
            // Graph pages beyond top with an @odata.nextLink. This stub returns only the first top
            // events and gives no link to the rest.
            int top = request.QueryString["$top"] == null ? 10 : int.Parse(request.QueryString["$top"]);
            TimeZoneInfo zone = TimeZoneInfo.Utc;
            string prefer = request.Headers["Prefer"] ?? "";
            if (prefer.StartsWith("outlook.timezone="))
                try { zone = TimeZoneInfo.FindSystemTimeZoneById(prefer.Substring(17).Trim('"')); } catch (TimeZoneNotFoundException) { }
            var events = mailbox.Elements("event").Select(e => new { e, start = Time(e, "start"), end = Time(e, "end") })
                .Where(x => x.start < to && x.end > from).OrderBy(x => x.start).Take(top)
                .Select(x => Event(x.e, TimeZoneInfo.ConvertTimeFromUtc(x.start, zone), TimeZoneInfo.ConvertTimeFromUtc(x.end, zone), zone == TimeZoneInfo.Utc ? "UTC" : zone.Id));
            return "{\"@odata.context\":\"https://graph.microsoft.com/v1.0/$metadata#users('" + Uri.EscapeDataString(user) + "')/calendarView\",\"value\":[" + string.Join(",", events) + "]}";
        }
        status = 400;
        return Error("BadRequest", "Unsupported request: " + request.HttpMethod + " " + request.Url.AbsolutePath);
    }

    static DateTime Time(XElement e, string name)
    {
        return DateTime.SpecifyKind(DateTime.UtcNow.Date.AddDays((int)e.Attribute("day")) + TimeSpan.Parse((string)e.Attribute(name)), DateTimeKind.Utc);
    }

    static string Text(string value)
    {
        return value == null ? "null" : HttpUtility.JavaScriptStringEncode(value, true);
    }

    static string Person(string nameAndAddress)
    {
        string[] p = nameAndAddress.Split('|');
        return "{\"name\":" + Text(p[0]) + ",\"address\":" + Text(p.Length > 1 ? p[1] : "") + "}";
    }

    // One event in Graph's compact JSON and property order.
    static string Event(XElement e, DateTime start, DateTime end, string zone)
    {
        // The id comes from the subject and the start ticks after conversion to the requested
        // zone, so it changes with the Prefer zone, unlike Graph's event ids, which stay the same.
        string id = Convert.ToBase64String(Encoding.UTF8.GetBytes((string)e.Attribute("subject") + start.Ticks));
        string series = (string)e.Attribute("series");
        string location = (string)e.Attribute("location") ?? "";
        string categories = string.Join(",", ((string)e.Attribute("categories") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(Text));
        string attendees = string.Join(",", ((string)e.Attribute("attendees") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(a => "{\"type\":\"required\",\"status\":{\"response\":\"none\",\"time\":\"0001-01-01T00:00:00Z\"},\"emailAddress\":" + Person(a) + "}"));
        string time = "yyyy-MM-ddTHH:mm:ss.0000000";
        return "{\"@odata.etag\":\"W/\\\"" + id.Substring(0, 8) + "\\\"\",\"id\":" + Text(id) + ",\"categories\":[" + categories + "]"
            + ",\"subject\":" + Text((string)e.Attribute("subject")) + ",\"bodyPreview\":" + Text((string)e.Attribute("body") ?? "")
            + ",\"importance\":\"normal\",\"sensitivity\":" + Text((string)e.Attribute("sensitivity") ?? "normal") + ",\"isAllDay\":false,\"isCancelled\":false"
            + ",\"seriesMasterId\":" + Text(series) + ",\"showAs\":" + Text((string)e.Attribute("showAs") ?? "busy") + ",\"type\":" + Text(series == null ? "singleInstance" : "occurrence")
            + ",\"body\":{\"contentType\":\"text\",\"content\":" + Text((string)e.Attribute("body") ?? "") + "}"
            + ",\"start\":{\"dateTime\":\"" + start.ToString(time, System.Globalization.CultureInfo.InvariantCulture) + "\",\"timeZone\":" + Text(zone) + "}"
            + ",\"end\":{\"dateTime\":\"" + end.ToString(time, System.Globalization.CultureInfo.InvariantCulture) + "\",\"timeZone\":" + Text(zone) + "}"
            + ",\"location\":{\"displayName\":" + Text(location) + ",\"locationType\":\"default\"}"
            + ",\"locations\":[" + (location == "" ? "" : "{\"displayName\":" + Text(location) + ",\"locationType\":\"default\"}") + "]"
            + ",\"recurrence\":null,\"attendees\":[" + attendees + "],\"organizer\":{\"emailAddress\":" + Person((string)e.Attribute("organizer") ?? "") + "}}";
    }

    static string Error(string code, string message)
    {
        return "{\"error\":{\"code\":" + Text(code) + ",\"message\":" + Text(message) + "}}";
    }
}
