// Stand-in for the phone's shell, the host's part and no more: it starts the app as the manifest
// says, carries out the user's commands one a line, lets the dispatcher settle and prints the screen.
using System;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public class Phone
    {
        private readonly TextReader _input;
        private readonly TextWriter _output;
        private XElement _manifest;

        public Phone(TextReader input, TextWriter output)
        {
            _input = input;
            _output = output;
            PhoneConsole.In = input;
            PhoneConsole.Out = output;
        }

        /// <summary>
        /// True once the app has ended: the user went back from its first page, or it crashed.
        /// </summary>
        public bool Closed { get; private set; }

        public void Run()
        {
            Launch();
            string line;
            while (!Closed && (line = _input.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    Execute(line.Trim());
                }
            }
        }

        public void Launch()
        {
            _manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
            var startPage = _manifest.Descendants("DefaultTask").Single().Attribute("NavigationPage").Value;
            Deployment.Current.Dispatcher = new Dispatcher();
            GeoCoordinateWatcher.Reset();
            ScheduledActionService.Actions.Clear();
            Do(() =>
            {
                new Earthquakes.App();
                PhoneApplicationService.Current.Launch();
                PhoneApplicationFrame.Current.Navigate(new Uri("/" + startPage, UriKind.Relative));
            });
        }

        public void Execute(string line)
        {
            _output.WriteLine("> " + line);
            var words = line.Split(' ');
            var rest = string.Join(" ", words.Skip(1));
            var text = string.Join(" ", words.Skip(2));
            var page = PhoneApplicationFrame.Current.Content as PhoneApplicationPage;
            switch (words[0])
            {
                case "tap":
                    var item = 0;
                    var numbered = words.Length > 2 && int.TryParse(words.Last(), out item);
                    Do(() => Tap(page, numbered ? string.Join(" ", words.Skip(1).Take(words.Length - 2)) : rest, item));
                    break;
                case "swipe":
                    var pivot = page.Descendants().OfType<Pivot>().FirstOrDefault();
                    if (pivot == null || !int.TryParse(rest, out var index) || index < 1 || index > pivot.Items.Count)
                    {
                        _output.WriteLine("No pivot item " + rest + " to swipe to.");
                        break;
                    }
                    Do(() => pivot.SelectedIndex = index - 1);
                    break;
                case "type":
                    Do(() => ((TextBox)page.FindName(words[1])).Text = text);
                    break;
                case "pick":
                    Do(() =>
                    {
                        var picker = (ListPicker)page.FindName(words[1]);
                        picker.SelectedItem = picker.Shown.First(i => picker.TextOf(i) == text);
                    });
                    break;
                case "back":
                    if (PhoneApplicationFrame.Current.CanGoBack)
                    {
                        Do(() => PhoneApplicationFrame.Current.GoBack());
                    }
                    else
                    {
                        PhoneApplicationService.Current.Close();
                        Closed = true;
                        _output.WriteLine("[the app closed]");
                    }
                    break;
                case "rotate":
                    Do(() => page.Rotate(rest == "landscape" ? PageOrientation.Landscape : PageOrientation.Portrait));
                    break;
                case "location":
                    Do(() => GeoCoordinateWatcher.SetDevicePosition(double.Parse(words[1], CultureInfo.InvariantCulture),
                                                                    double.Parse(words[2], CultureInfo.InvariantCulture)));
                    break;
                case "agent":
                    RunAgent();
                    break;
                case "switch":
                    Do(() =>
                    {
                        // Each switch here makes every page again from its URI, as after
                        // tombstoning; the phone can instead keep a switched-away app dormant,
                        // with its pages and their state still in memory.
                        PhoneApplicationService.Current.Switch();
                        PhoneApplicationFrame.Current.Rebuild();
                    });
                    break;
                case "ok":
                case "cancel":
                    _output.WriteLine("No message box is open.");
                    break;
                default:
                    _output.WriteLine("Commands: tap NAME [N], swipe N, type NAME TEXT, pick NAME TEXT, back, rotate landscape|portrait, location LAT LON, agent, switch, ok, cancel");
                    break;
            }
        }

        private void Tap(PhoneApplicationPage page, string name, int item)
        {
            var element = page.FindName(name) as DependencyObject;
            var list = element as ItemsControl;
            if (list != null && item > 0)
            {
                var root = list.Realize(list.Shown.ElementAt(item - 1));
                element = new[] { root }.Concat(root.Descendants()).First(e => e.Has("GestureListener"));
            }
            if (element is RadioButton)
            {
                ((RadioButton)element).IsChecked = true;
            }
            else if (element is ToggleButton)
            {
                var toggle = (ToggleButton)element;
                toggle.IsChecked = toggle.IsChecked != true;
            }
            else if (element != null && element.Has("GestureListener"))
            {
                GestureService.GetGestureListener(element).RaiseTap();
            }
            else
            {
                var bar = page.ApplicationBar;
                var entry = bar == null ? null : bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).FirstOrDefault(b => b.Text == name);
                if (entry == null)
                {
                    _output.WriteLine("Nothing to tap named " + name + ".");
                    return;
                }
                entry.RaiseClick();
            }
        }

        /// <summary>
        /// Runs the manifest's agent for the registered periodic task until it calls NotifyComplete.
        /// </summary>
        private void RunAgent()
        {
            var task = ScheduledActionService.Actions.OfType<PeriodicTask>().FirstOrDefault();
            if (task == null)
            {
                _output.WriteLine("No periodic task is registered.");
                return;
            }
            var agentInfo = _manifest.Descendants("BackgroundServiceAgent").Single();
            var type = Assembly.Load(agentInfo.Attribute("Source").Value).GetType(agentInfo.Attribute("Type").Value, true);
            var agent = (ScheduledTaskAgent)Activator.CreateInstance(type);
            Do(() => agent.Invoke(task), () => agent.Completed);
            _output.WriteLine(agent.Completed ? "[agent] NotifyComplete" : "[agent] ended without NotifyComplete");
        }

        /// <summary>
        /// Runs the action on the dispatcher and lets it settle; what the app's code does not catch
        /// goes to Application.UnhandledException, and ends the app when no handler handles it.
        /// </summary>
        private void Do(Action action, Func<bool> done = null)
        {
            var dispatcher = Deployment.Current.Dispatcher;
            dispatcher.BeginInvoke(action);
            while (!Closed)
            {
                try
                {
                    dispatcher.Settle(done);
                    break;
                }
                catch (Exception exception)
                {
                    while (exception is TargetInvocationException && exception.InnerException != null)
                    {
                        exception = exception.InnerException;
                    }
                    if (Application.Current == null || !Application.Current.Report(exception))
                    {
                        Closed = true;
                        _output.WriteLine("[the app closed] unhandled {0}: {1}", exception.GetType().Name, exception.Message);
                    }
                }
            }
            if (!Closed)
            {
                Screen.Print(PhoneApplicationFrame.Current == null ? null : PhoneApplicationFrame.Current.Content as PhoneApplicationPage, _output);
            }
        }
    }
}
