/*
 * Drives the running portal as a browser would, with one connection per request. Each PortalClient
 * binds its socket to its own local address, so the portal sees every client as a distinct
 * address, and it keeps the cookies it receives for later requests. Send writes an HTTP/1.0
 * request, reads until the server closes, and stores the status, Location and body. Post rebuilds
 * the form from the last stored body, so a Get of the page must come first. Gateway writes rows
 * straight into the SQLite database the portal reads, sets up an in-process HttpContext, and
 * records authorizations for addresses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Mono.Data.Sqlite;

namespace Tests
{
    /// <summary>
    /// A browser at one client address (127.0.0.x): it keeps its cookies and speaks HTTP/1.0 to
    /// the portal that run.sh started (PORTAL_URL).
    /// </summary>
    public class PortalClient
    {
        /// <summary>
        /// Read from PORTAL_URL, with a local default; page names are resolved against it.
        /// </summary>
        public static readonly Uri BaseUrl = new Uri(Environment.GetEnvironmentVariable("PORTAL_URL") ?? "http://127.0.0.1:8181/portal/");

        /// <summary>
        /// Local IP that each connection is bound to; the portal tells clients apart by it.
        /// </summary>
        private readonly string address;
        /// <summary>
        /// Keyed by cookie name, with the whole name=value pair as the value, so a later Set-Cookie
        /// for the same name replaces the old one.
        /// </summary>
        private readonly Dictionary<string, string> cookies = new Dictionary<string, string>();

        /// <summary>
        /// Status, Location and Body describe the last response only; Post reads its fields from
        /// Body.
        /// </summary>
        public int Status;
        public string Location;
        public string Body;

        public PortalClient(string address)
        {
            this.address = address;
        }

        public string Get(string page)
        {
            return Send("GET", page, null);
        }

        /// <summary>Posts the form of the page as last received (its fields as a browser would), with the given fields changed.</summary>
        public string Post(string page, IDictionary<string, string> changes)
        {
            // Only double-quoted name and value attributes are found; a hidden or text input with
            // no value attribute posts an empty string, because a failed match's group value is
            // empty. A null Body makes Regex.Matches throw.
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(Body, "<input[^>]*type=\"(hidden|text)\"[^>]*>"))
            {
                Match name = Regex.Match(m.Value, "name=\"([^\"]*)\"");
                Match value = Regex.Match(m.Value, "value=\"([^\"]*)\"");
                fields[name.Groups[1].Value] = HttpUtility.HtmlDecode(value.Groups[1].Value);
            }
            // A select posts the option marked selected, or else its first option, as a browser
            // does.
            foreach (Match m in Regex.Matches(Body, "<select name=\"([^\"]*)\".*?</select>", RegexOptions.Singleline))
            {
                Match option = Regex.Match(m.Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                fields[m.Groups[1].Value] = HttpUtility.HtmlDecode((option.Success ? option : Regex.Match(m.Value, "<option value=\"([^\"]*)\"")).Groups[1].Value);
            }
            // The given changes win over the fields taken from the page and may also add new ones.
            foreach (KeyValuePair<string, string> change in changes)
                fields[change.Key] = change.Value;
            StringBuilder form = new StringBuilder();
            foreach (KeyValuePair<string, string> field in fields)
                form.Append(form.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value));
            return Send("POST", page, form.ToString());
        }

        private string Send(string method, string page, string form)
        {
            // A relative name lands under the portal path, as with default.aspx, while one
            // starting with a slash, such as /getAgent.aspx, resolves from the site root.
            Uri uri = new Uri(BaseUrl, page);
            // Port 0 lets the system pick the local port while the source address stays fixed.
            using (TcpClient tcp = new TcpClient(new IPEndPoint(IPAddress.Parse(address), 0)))
            {
                tcp.Connect(uri.Host, uri.Port);
                NetworkStream stream = tcp.GetStream();
                StringBuilder request = new StringBuilder();
                // HTTP/1.0 makes the server close the connection after answering, which is what
                // ends the read below.
                request.AppendFormat("{0} {1} HTTP/1.0\r\nHost: {2}:{3}\r\n", method, uri.PathAndQuery, uri.Host, uri.Port);
                if (cookies.Count > 0)
                    request.Append("Cookie: ").Append(string.Join("; ", cookies.Values)).Append("\r\n");
                byte[] content = Encoding.UTF8.GetBytes(form ?? "");
                // Form headers go out only when a form is given, so a POST with no fields still
                // sends Content-Length 0 and a GET sends none.
                if (form != null)
                    request.AppendFormat("Content-Type: application/x-www-form-urlencoded\r\nContent-Length: {0}\r\n", content.Length);
                byte[] head = Encoding.ASCII.GetBytes(request.Append("\r\n").ToString());
                stream.Write(head, 0, head.Length);
                stream.Write(content, 0, content.Length);
                MemoryStream answer = new MemoryStream();
                // Reads until the server closes the connection; the whole response is then decoded
                // as UTF-8.
                stream.CopyTo(answer);
                string text = Encoding.UTF8.GetString(answer.ToArray());
                // The first blank line ends the headers; a response without one makes Substring
                // throw.
                int split = text.IndexOf("\r\n\r\n");
                string[] headers = text.Substring(0, split).Split(new[] { "\r\n" }, StringSplitOptions.None);
                // Takes the second space-separated word of the status line, for example 302 from
                // "HTTP/1.1 302 Found".
                Status = int.Parse(headers[0].Split(' ')[1]);
                // Cleared so that a response without Location does not keep the previous value.
                Location = null;
                foreach (string header in headers)
                {
                    if (header.StartsWith("Location:", StringComparison.OrdinalIgnoreCase))
                        Location = header.Substring(9).Trim();
                    if (header.StartsWith("Set-Cookie:", StringComparison.OrdinalIgnoreCase))
                    {
                        // Drops the 11-character header name and every cookie attribute after the
                        // first ';', keeping only name=value.
                        string cookie = header.Substring(11).Split(';')[0].Trim();
                        cookies[cookie.Split('=')[0]] = cookie;
                    }
                }
                Body = text.Substring(split + 4);
                return Body;
            }
        }
    }

    /// <summary>
    /// The gateway stand-in's database of the running portal (TRAFINSP_DB).
    /// </summary>
    public static class Gateway
    {
        /// <summary>
        /// The user id that tests authorize when they need a known account.
        /// </summary>
        public const string UserGuid = "{3F2504E0-4F89-11D3-9A0C-0305E82C3301}";

        public static void Execute(string sql, params object[] values)
        {
            // Opens a new connection per call to the file named by TRAFINSP_DB; the values bind in
            // order to @p0, @p1 and so on.
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + Environment.GetEnvironmentVariable("TRAFINSP_DB") + ";Version=3"))
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                conn.Open();
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.Add(new SqliteParameter("@p" + i, values[i]));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>A request from 127.0.0.1 (the seed authorizes its user) for the portal's code in this process.</summary>
        public static void Request(string query)
        {
            // The web application's folder and virtual path, as the host sets them, for the settings.
            AppDomain.CurrentDomain.SetData(".appPath", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../web")) + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/portal");
            // The request targets default.aspx with the given query string and discards its
            // output; code that reads HttpContext.Current in this process then sees this request.
            HttpContext.Current = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("default.aspx", query, TextWriter.Null));
        }

        /// <summary>The gateway authorizes the user at the address (permLevel 0 NINJA, 1 admin).</summary>
        public static PortalClient Authorize(string address, string userGuid, int permLevel)
        {
            // With insert or replace, a row that conflicts on a unique key of the table is
            // replaced instead of the statement failing.
            Execute("insert or replace into Authorizations (Address, UserGUID, PermLevel) values (@p0, @p1, @p2)", address, userGuid, permLevel);
            // The returned client is bound to the same address the authorization names.
            return new PortalClient(address);
        }
    }
}
