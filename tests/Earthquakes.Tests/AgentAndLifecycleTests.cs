/*
 * Drives the app through the background agent, a switch away and back, and an exception raised on
 * the dispatcher, and checks the printed screens, the settings the app rebuilds from and the error
 * report. Each test sets the feed with Quakes and answers message boxes, in order, through the
 * arguments to Start.
 */
using System;
using System.IO;
using System.Windows;
using Earthquakes.BI;
using Xunit;

namespace Earthquakes.Tests
{
    public class AgentAndLifecycleTests : PhoneTest
    {
        [Fact]
        public void AgentToastsTheStrongestCloseQuakeOnceAndNotOnAStaleLocation()
        {
            Start("ok");
            Do("location 37.8 -122.3");
            Do("tap settings");
            Do("swipe 3");
            Do("tap tsActivateNotifications");
            // With the phone at 37.8, -122.3, the far quake's 6.0 at 40, -120 is left out, and of
            // the close ones only Strongest close at 4.2 is toasted; the second agent run finds
            // nothing new to toast.
            Quakes("close, 10, 3.5, 37.85, -122.3, 5, Close",
                   "strongest, 20, 4.2, 37.9, -122.3, 5, Strongest close",
                   "far, 5, 6.0, 40, -120, 5, Far",
                   "small, 5, 2.9, 37.8, -122.3, 5, Small");

            Assert.Contains("[toast] Earthquake: 4.2 - Strongest close\n", Do("agent"));
            Assert.DoesNotContain("[toast]", Do("agent"));

            Quakes("new, 1, 5.0, 37.8, -122.3, 5, New");
            // Dating the saved location 16 minutes back makes it stale, so even a 5.0 quake at the
            // phone's spot brings no toast, while the agent still reports completion.
            IsolatedStorage.SaveToIsolatedStorage("LastKnownLocationDateTime", DateTime.Now.AddMinutes(-16));
            var stale = Do("agent");

            Assert.DoesNotContain("[toast]", stale);
            Assert.Contains("[agent] NotifyComplete", stale);
        }

        [Fact]
        public void SwitchingBackRebuildsContextFromTheSavedSettings()
        {
            Quakes("a, 10, 2.0, 1, 1, 5, First");
            Start("cancel");
            Do("tap settings");
            Do("tap rbSortDate");
            Do("back");
            var before = App.Context;

            Do("switch");
            Quakes("a, 10, 2.0, 1, 1, 5, First", "b, 1, 1.0, 1, 1, 5, Second");

            Assert.NotSame(before, App.Context);
            Assert.Equal(SortBy.Date, App.Context.SortBy);
            Assert.Equal(new[] { "Second", "First" }, Places(Do("tap refresh")));
        }

        [Fact]
        public void UnhandledExceptionIsReportedThroughBugSense()
        {
            var report = new StringWriter();
            var error = Console.Error;
            Console.SetError(report);
            try
            {
                Start("cancel");
                Deployment.Current.Dispatcher.BeginInvoke(() => { throw new InvalidOperationException("lost"); });
                Do("swipe 1");
            }
            finally
            {
                Console.SetError(error);
            }

            Assert.Contains("BugSense report: System.InvalidOperationException: lost", report.ToString());
        }
    }
}
