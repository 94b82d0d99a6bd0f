// Starts the USGS feed stand-in: UsgsFeed FILE [PORT], port 8765 unless given.
using System;
using System.Threading;

namespace UsgsFeed
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new FeedServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 8765);
            Console.WriteLine("USGS feed stand-in on http://127.0.0.1:{0}/ serving {1}", server.Port, args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
