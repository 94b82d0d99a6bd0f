using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using BugSense;

namespace Earthquakes
{
    public partial class App : Application
    {
        /// <summary>
        /// Shared state used by every page. It is rebuilt on launch and on every activation, so
        /// nothing in it outlives a deactivation.
        /// </summary>
        public static Context Context { get; private set; }

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // BugSense must be initialised before InitializeComponent so that exceptions thrown
            // during start-up are still reported.
            BugSenseHandler.Instance.Init(this, "YOUR_BUGSENSE_API_KEY");
            BugSenseHandler.Instance.UnhandledException += Instance_UnhandledException;

            if (Debugger.IsAttached)
            {
                // Keep the frame rate counters hidden while debugging.
                Current.Host.Settings.EnableFrameRateCounter = false;
            }

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
        }

        public bool PhoneApplicationInitialized { get; private set; }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            Context = new Context();
            try
            {
                // Devices with less than 90 MB of working set (94371840 bytes) count as
                // low-memory, and the settings page then hides notifications.
                var size = (long)DeviceExtendedProperties.GetValue("ApplicationWorkingSetLimit");
                Context.IsLowMemoryDevice = size < (90 * 1024 * 1024);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Older OS versions do not expose this property and throw, so those devices are
                // treated as not low-memory.
                Context.IsLowMemoryDevice = false;
            }
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Activation builds a fresh Context and does not re-run the memory check;
            // IsLowMemoryDevice reads the value that the launch stored.
            Context = new Context();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e) 
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        private void Instance_UnhandledException(object sender, BugSenseUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
            // Logs the error to BugSense after any debugger break, so debug sessions are reported
            // too.
            BugSenseHandler.Instance.LogError(e.ExceptionObject);
        }

        // Initialize the Phone Application
        private void InitializePhoneApplication()
        {
            // Guards against creating a second frame if this method is ever called again.
            if (PhoneApplicationInitialized)
                return;

            // Create the PhoneApplicationFrame
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is set only after the first navigation completes, so the splash screen
            // stays visible until the first page is ready.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            PhoneApplicationInitialized = true;
        }

        // Complete Phone Application initialization
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove handler for initialization
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
    }
}
