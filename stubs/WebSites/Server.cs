// Replacement for the outside servers easyRing talks to: www.mobiles24.com, www.amazon.com and the
// error-report server, as one small HTTP server on 127.0.0.1 that every request reaches through the
// web proxy setting. Every answer is computed from catalog.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace WebSites
{
    public class Server
    {
        private const int PageSize = 10;
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string[]> catalog = new List<string[]>();

        public Server()
        {
            using (var reader = new StreamReader(typeof(Server).Assembly.GetManifestResourceStream("catalog.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0 && !line.StartsWith("#"))
                        catalog.Add(line.Split('\t'));
                }
            }
            listener.Start();
            Address = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    // Each connection carries one request: the reply is sent with Connection:
                    // close and the client is disposed, where an HTTP/1.1 server would by default
                    // keep the connection open for further requests.
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        /// <summary>The address to use as the web proxy.</summary>
        public Uri Address { get; private set; }

        private class Reply
        {
            public int Status = 200;
            public string Type = "text/html; charset=ISO-8859-1";
            public byte[] Body = new byte[0];
            public string Range;
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = reader.ReadLine().Split(' ');
                string host = null, range = null, line;
                // Only the Host and Range headers are read, and any request body is left unread,
                // so a POST's content never reaches Answer; queries come from the URL alone.
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                        host = line.Substring(5).Trim();
                    if (line.StartsWith("Range:", StringComparison.OrdinalIgnoreCase))
                        range = line.Substring(6).Trim();
                }
                Uri uri = request[1].StartsWith("/") ? new Uri("http://" + host + request[1]) : new Uri(request[1]);
                Reply reply = Answer(uri, range);
                string head = "HTTP/1.1 " + reply.Status + " " + (reply.Status < 300 ? "OK" : "Error") + "\r\n"
                    + "Content-Type: " + reply.Type + "\r\n"
                    + "Content-Length: " + reply.Body.Length + "\r\n"
                    + (reply.Range == null ? "" : "Content-Range: " + reply.Range + "\r\n")
                    + "Connection: close\r\n\r\n";
                stream.Write(Encoding.ASCII.GetBytes(head));
                stream.Write(reply.Body);
            }
        }

        private Reply Answer(Uri uri, string range)
        {
            Dictionary<string, string> query = Query(uri.Query);
            string path = uri.AbsolutePath;
            int page = query.ContainsKey("page") ? int.Parse(query["page"]) : 1;
            if (uri.Host == "www.mobiles24.com")
            {
                if (path == "/search")
                {
                    string next = "http://www.mobiles24.com/search?keywords=" + Uri.EscapeDataString(query["keywords"]) + "&amp;c=free-mp3-ringtones&amp;page=";
                    return Mobiles24Page(Search(query["keywords"]), page, next);
                }
                if (path.StartsWith("/downloads/free-mp3-ringtones"))
                {
                    string genre = path.Substring("/downloads/free-mp3-ringtones".Length).Trim('/');
                    string order = query.ContainsKey("orderby") ? query["orderby"] : "popular";
                    IEnumerable<string[]> found = catalog.Where(ring => genre == "" || ring[3] == genre);
                    string next = "http://www.mobiles24.com" + path + "?orderby=" + Uri.EscapeDataString(order) + "&amp;page=";
                    return Mobiles24Page(Order(found, order.Trim()), page, next);
                }
                if (path == "/metapreview.php")
                    return Audio(query.GetValueOrDefault("loc"), range);
            }
            else if (uri.Host == "www.amazon.com")
            {
                if (path.StartsWith("/s/"))
                {
                    string next = "http://www.amazon.com/s/ref=sr_pg?field-keywords=" + Uri.EscapeDataString(query["field-keywords"]) + "&amp;page=";
                    return AmazonPage(Search(query["field-keywords"]), page, next);
                }
                if (path.StartsWith("/dp/") && Find(path.Substring(4)) != null)
                {
                    // The product page ends in URL= and the sample's address, escaped.
                    string sample = "http://www.amazon.com/sample?id=" + path.Substring(4);
                    return Text("<html><body><div id=\"sample\">Listen to a sample</div>URL=" + Uri.EscapeDataString(sample));
                }
                if (path == "/sample")
                    return Audio(query.GetValueOrDefault("id"), range);
            }
            else if (path == "/request.php")
            {
                Console.WriteLine("Error report from " + query.GetValueOrDefault("ID") + ": " + query.GetValueOrDefault("content"));
                return Text("OK");
            }
            return new Reply { Status = 404 };
        }

        private static Dictionary<string, string> Query(string query)
        {
            var values = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                    values[pair.Substring(0, equals)] = Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
            }
            return values;
        }

        private string[] Find(string id)
        {
            return catalog.FirstOrDefault(ring => ring[0] == id);
        }

        /// <summary>Ringtones whose title or artist holds the keyword, ignoring case.</summary>
        private IEnumerable<string[]> Search(string keyword)
        {
            return catalog.Where(ring => ring[1].Contains(keyword, StringComparison.OrdinalIgnoreCase)
                || ring[2].Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The app's five orders: most downloads, newest, best rated, by title, by artist.</summary>
        private static IEnumerable<string[]> Order(IEnumerable<string[]> rings, string order)
        {
            switch (order)
            {
                case "最近": return rings.OrderByDescending(ring => ring[5]);
                case "最受好评": return rings.OrderByDescending(ring => double.Parse(ring[4], CultureInfo.InvariantCulture));
                case "az": return rings.OrderBy(ring => ring[1], StringComparer.OrdinalIgnoreCase);
                case "az-艺术家": return rings.OrderBy(ring => ring[2], StringComparer.OrdinalIgnoreCase);
                default: return rings.OrderByDescending(ring => int.Parse(ring[6]));
            }
        }

        /// <summary>A results page in the markup that Mobiles24Services.Parse reads.</summary>
        private static Reply Mobiles24Page(IEnumerable<string[]> found, int page, string next)
        {
            var html = new StringBuilder("<html><body>\n<div class=\"previews-wrap-list\">\n");
            foreach (string[] ring in found.Skip((page - 1) * PageSize).Take(PageSize))
            {
                html.Append("<div class=\"preview\">\n<script type=\"text/javascript\">AC_FL_RunContent('src', 'player');</script>\n")
                    .Append("<param name=\"FlashVars\" value=\"loc=" + ring[0] + "\" />\n")
                    .Append("<a class=\"links-black\" href=\"http://www.mobiles24.com/downloads/" + ring[0] + "\">" + Entities(ring[1]) + "</a>\n")
                    .Append("<span class=\"txt-arial-11px\">By: <a href=\"http://www.mobiles24.com/members/\">" + Entities(ring[2]) + "</a><br />ID: " + ring[0] + "<br /></span>\n")
                    .Append("</div>\n");
            }
            html.Append("</div>\n<div class=\"ns-nav-bottom\">");
            if (found.Count() > page * PageSize)
                html.Append("<a href=\"" + next + (page + 1) + "\">Next</a>");
            html.Append("</div>\n</body></html>");
            return Text(html.ToString());
        }

        /// <summary>A results page in the markup that Mobiles24Services.AmazonParse reads.</summary>
        private static Reply AmazonPage(IEnumerable<string[]> found, int page, string next)
        {
            var html = new StringBuilder("<html><body>\n<table class=\"trackList\">");
            foreach (string[] ring in found.Skip((page - 1) * PageSize).Take(PageSize))
            {
                html.Append("\n<tr><td class=\"titleCol\"><a href=\"/dp/" + ring[0] + "\"><img src=\"/img/" + ring[0] + ".png\" /></a> ")
                    .Append("<a href=\"/dp/" + ring[0] + "\">" + ring[1] + "</a></td><td class=\"artistCol\">" + ring[2] + "</td></tr>");
            }
            html.Append("\n<tr class=\"searchItemsLastRow\"><td colspan=\"2\"></td></tr>\n</table>\n");
            if (found.Count() > page * PageSize)
                html.Append("<span class=\"pagnNext\"><a href=\"" + next + (page + 1) + "\">Next</a></span>\n");
            html.Append("</body></html>");
            return Text(html.ToString());
        }

        /// <summary>Characters outside Latin-1, and markup characters, as decimal entities.</summary>
        private static string Entities(string text)
        {
            return string.Concat(text.Select(c => c > 255 || c == '&' || c == '<' || c == '"' ? "&#" + (int)c + ";" : c.ToString()));
        }

        private static Reply Text(string text)
        {
            return new Reply { Body = Encoding.Latin1.GetBytes(text) };
        }

        /// <summary>
        /// The ringtone's audio: tens of kilobytes made from its id. "bytes=N-..." is answered 206
        /// from byte N.
        /// </summary>
        private Reply Audio(string id, string range)
        {
            if (id == null || Find(id) == null)
                return new Reply { Status = 404 };
            int seed = id.Sum(c => c);
            // The body is labelled audio/mpeg but holds pseudo-random bytes, not MP3 data; only
            // its length (40000 plus the id's character sum modulo 10000) and its bytes stay the
            // same for one id.
            var audio = new byte[40000 + seed % 10000];
            uint state = (uint)seed;
            for (int i = 0; i < audio.Length; i++)
            {
                state = state * 1664525 + 1013904223;
                audio[i] = (byte)(state >> 24);
            }
            var reply = new Reply { Type = "audio/mpeg", Body = audio };
            if (range != null && range.StartsWith("bytes="))
            {
                // Only the start of the first range is used: "bytes=100-199" is answered with byte
                // 100 through the last byte, where HTTP would send just bytes 100 to 199.
                int from = int.Parse(range.Substring(6).Split('-')[0]);
                if (from >= audio.Length)
                    return new Reply { Status = 416 };
                reply.Status = 206;
                reply.Range = "bytes " + from + "-" + (audio.Length - 1) + "/" + audio.Length;
                reply.Body = audio.Skip(from).ToArray();
            }
            return reply;
        }
    }
}
