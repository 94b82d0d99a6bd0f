// Stand-in for the USGS catalog server: a small HTTP server on 127.0.0.1 that serves
// /earthquakes/catalogs/eqs1hour-M0.xml, eqs1day-M0.xml and eqs7day-M2.5.xml as RSS, newest first.
// Its quakes come from a file, read at each request, one a line:
// id, minutes before now, magnitude, latitude, longitude, depth in km, place (the rest of the line).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace UsgsFeed
{
    public class FeedServer : IDisposable
    {
        private static readonly XNamespace Geo = "http://www.w3.org/2003/01/geo/wgs84_pos#";
        private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
        private readonly TcpListener _listener;
        private readonly string _file;

        public FeedServer(string file, int port)
        {
            _file = file;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(Accept);
        }

        public int Port { get; private set; }

        public void Dispose()
        {
            _listener.Stop();
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>
        /// Takes the request's target, absolute as a proxy gets it or a plain path.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream);
                var target = (reader.ReadLine() ?? string.Empty).Split(' ').ElementAtOrDefault(1) ?? string.Empty;
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                var match = Regex.Match(target, @"/earthquakes/catalogs/eqs(\d+)(hour|day)-M([\d.]+)\.xml$");
                var body = Encoding.UTF8.GetBytes(match.Success
                    ? Rss(TimeSpan.FromHours(int.Parse(match.Groups[1].Value) * (match.Groups[2].Value == "day" ? 24 : 1)),
                          double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture))
                    : "Not found");
                var head = string.Format("HTTP/1.1 {0}\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                                         match.Success ? "200 OK" : "404 Not Found", body.Length);
                var headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>
        /// The file's quakes of the window at or above the lowest magnitude, as the feed's RSS.
        /// </summary>
        public string Rss(TimeSpan window, double lowest)
        {
            var now = DateTime.UtcNow;
            var items = File.ReadAllLines(_file)
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(new[] { ',' }, 7).Select(f => f.Trim()).ToArray())
                .Select(f => new
                {
                    Id = f[0],
                    Minutes = double.Parse(f[1], CultureInfo.InvariantCulture),
                    Magnitude = double.Parse(f[2], CultureInfo.InvariantCulture),
                    Latitude = f[3],
                    Longitude = f[4],
                    Depth = double.Parse(f[5], CultureInfo.InvariantCulture),
                    Place = f[6]
                })
                .Where(q => q.Minutes <= window.TotalMinutes && q.Magnitude >= lowest)
                .OrderBy(q => q.Minutes)
                .Select(q =>
                {
                    var time = now.AddMinutes(-q.Minutes);
                    return new XElement("item",
                        new XElement("guid", q.Id),
                        new XElement("title", string.Format(CultureInfo.InvariantCulture, "M {0:F1}, {1}", q.Magnitude, q.Place)),
                        new XElement("description", string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss} UTC, {1:F2} km deep", time, q.Depth)),
                        new XElement("pubDate", time.ToString("r", CultureInfo.InvariantCulture)),
                        new XElement(Geo + "lat", q.Latitude),
                        new XElement(Geo + "long", q.Longitude),
                        new XElement(Dc + "subject", string.Format(CultureInfo.InvariantCulture, "{0:F2} km", q.Depth)));
                });
            var rss = new XElement("rss", new XAttribute("version", "2.0"),
                new XAttribute(XNamespace.Xmlns + "geo", Geo), new XAttribute(XNamespace.Xmlns + "dc", Dc),
                new XElement("channel", new XElement("title", "USGS M " + lowest + "+ Earthquakes"), items));
            return rss.ToString();
        }
    }
}
