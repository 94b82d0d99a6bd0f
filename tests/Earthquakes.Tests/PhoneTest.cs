using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using PhoneHost;
using UsgsFeed;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Earthquakes.Tests
{
    /// <summary>
    /// Each test starts on a phone whose app has never run, with no saved settings; the app's USGS
    /// URLs reach the feed stand-in, which serves the quakes that the test gives.
    /// </summary>
    public abstract class PhoneTest
    {
        private static readonly string QuakeFile = Path.GetTempFileName();
        private static readonly FeedServer Feed = new FeedServer(QuakeFile, 0);

        static PhoneTest()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Feed.Port);
        }

        protected readonly StringWriter Output = new StringWriter();
        protected Phone Phone;

        protected PhoneTest()
        {
            IsolatedStorageSettings.ApplicationSettings.Clear();
            IsolatedStorageSettings.ApplicationSettings.Save();
            Quakes();
        }

        /// <summary>
        /// The feed's quakes, as lines of the feed stand-in's file.
        /// </summary>
        protected static void Quakes(params string[] lines)
        {
            File.WriteAllLines(QuakeFile, lines);
        }

        /// <summary>
        /// Launches the app; the answers go to the message boxes that it shows. Returns the screen.
        /// </summary>
        protected string Start(params string[] answers)
        {
            Phone = new Phone(new StringReader(string.Join("\n", answers)), Output);
            return Printed(Phone.Launch);
        }

        /// <summary>
        /// Carries out a command as the user types it and returns what the phone printed then.
        /// </summary>
        protected string Do(string command)
        {
            return Printed(() => Phone.Execute(command));
        }

        private string Printed(Action action)
        {
            var start = Output.GetStringBuilder().Length;
            action();
            return Output.ToString().Substring(start);
        }

        /// <summary>
        /// The places of the quakes that the screen's list shows, in order.
        /// </summary>
        protected static string[] Places(string screen)
        {
            return Regex.Matches(screen, @"^  \d+\. M [\d.]+ \(#\w+\) \| ([^|]+?) \|", RegexOptions.Multiline)
                .Select(m => m.Groups[1].Value).ToArray();
        }
    }
}
