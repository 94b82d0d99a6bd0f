// Stand-in for the BugSense crash-report service: Init hooks the application's unhandled
// exceptions and raises this handler's own event; LogError writes the report to standard error.
using System;
using System.Windows;

namespace BugSense
{
    public class BugSenseHandler
    {
        public static BugSenseHandler Instance { get; } = new BugSenseHandler();

        public event EventHandler<BugSenseUnhandledExceptionEventArgs> UnhandledException;

        public void Init(Application application, string apiKey)
        {
            // A new session: the handlers of an earlier application are dropped.
            UnhandledException = null;
            application.UnhandledException += (sender, e) =>
            {
                var handler = UnhandledException;
                if (handler != null)
                {
                    handler(sender, new BugSenseUnhandledExceptionEventArgs { ExceptionObject = e.ExceptionObject });
                }
            };
        }

        public void LogError(Exception exception)
        {
            Console.Error.WriteLine("BugSense report: {0}", exception);
        }
    }

    public class BugSenseUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; set; }
    }
}
