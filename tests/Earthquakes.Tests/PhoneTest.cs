using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Earthquakes.Tests
{
    /// <summary>
    /// Each test starts on a phone whose app has never run: no saved settings.
    /// </summary>
    public abstract class PhoneTest
    {
        protected PhoneTest()
        {
            IsolatedStorageSettings.ApplicationSettings.Clear();
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>
        /// Starts the app on the stand-in phone, carries out the commands as a user types them and
        /// returns all that the phone printed.
        /// </summary>
        protected static string Play(params string[] commands)
        {
            var output = new StringWriter();
            new Phone(new StringReader(string.Join("\n", commands)), output).Run();
            return output.ToString();
        }

        /// <summary>
        /// The last screen that the phone printed.
        /// </summary>
        protected static string Last(string output)
        {
            return output.Substring(output.LastIndexOf("--- "));
        }
    }
}
