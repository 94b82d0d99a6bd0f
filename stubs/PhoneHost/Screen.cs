// The stand-in phone's screen as plain text: the page's class, each visible element with its
// x:Name and its text, state or selection, lists through their templates, the pivot, the map and
// the application bar.
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    internal static class Screen
    {
        internal static void Print(PhoneApplicationPage page, TextWriter output)
        {
            if (page == null)
            {
                return;
            }
            output.WriteLine("--- " + page.GetType().Name + " ---");
            Print(page, string.Empty, output);
            var bar = page.ApplicationBar;
            if (bar != null)
            {
                output.WriteLine("[app bar] " + string.Join(" | ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => b.Text)));
                if (bar.MenuItems.Count > 0)
                {
                    output.WriteLine("[menu] " + string.Join(" | ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(b => b.Text)));
                }
            }
        }

        private static void Print(DependencyObject element, string indent, TextWriter output)
        {
            var ui = element as UIElement;
            if (ui != null && ui.Visibility == Visibility.Collapsed)
            {
                return;
            }
            var label = indent + (element.XName == null ? string.Empty : element.XName + ": ");
            var text = element as TextBlock;
            var box = element as TextBox;
            var radio = element as RadioButton;
            var toggle = element as ToggleSwitch;
            var picker = element as ListPicker;
            var pivot = element as Pivot;
            var map = element as Map;
            var panel = element as StackPanel;
            var list = element as ItemsControl;
            if (text != null)
            {
                if (element.XName != null || !string.IsNullOrEmpty(text.Text))
                {
                    output.WriteLine(label + Text(text));
                }
            }
            else if (box != null)
            {
                output.WriteLine(label + "[" + box.Text + "]");
            }
            else if (radio != null)
            {
                output.WriteLine(label + (radio.IsChecked == true ? "(o) " : "( ) ") + radio.Content);
            }
            else if (toggle != null)
            {
                output.WriteLine(label + toggle.Header + ": " + (toggle.IsChecked == true ? "On" : "Off"));
            }
            else if (picker != null)
            {
                output.WriteLine(label + picker.Header + ": " + picker.TextOf(picker.SelectedItem));
            }
            else if (pivot != null)
            {
                var items = pivot.Items.Cast<PivotItem>().ToList();
                output.WriteLine(label + string.Join(" | ", items.Select((p, i) => i == pivot.SelectedIndex ? "[" + p.Header + "]" : p.Header)));
                Print(items[pivot.SelectedIndex], indent, output);
            }
            else if (map != null)
            {
                output.WriteLine(label + map.Mode.GetType().Name.Replace("Mode", string.Empty) + ", centre " + map.Center + ", zoom " + map.ZoomLevel);
                foreach (var pins in map.Children.OfType<MapItemsControl>())
                {
                    foreach (var pin in pins.Shown.Select(pins.Realize).OfType<Pushpin>())
                    {
                        output.WriteLine(indent + "  pin " + pin.Content + " at " + pin.Location);
                    }
                }
            }
            else if (list != null)
            {
                var items = list.Shown.ToList();
                output.WriteLine(label + items.Count + " items");
                for (var i = 0; i < items.Count; i++)
                {
                    var root = list.Realize(items[i]);
                    var texts = new[] { root }.Concat(root.Descendants()).OfType<TextBlock>()
                        .Where(t => t.Visibility == Visibility.Visible && !string.IsNullOrEmpty(t.Text));
                    output.WriteLine(indent + "  " + (i + 1) + ". " + string.Join(" | ", texts.Select(Text)));
                }
            }
            else
            {
                if (panel != null && panel.XName != null)
                {
                    output.WriteLine(label + panel.Orientation + ", " + panel.HorizontalAlignment);
                    indent += "  ";
                }
                foreach (var child in element.LogicalChildren())
                {
                    Print(child, indent, output);
                }
            }
        }

        private static string Text(TextBlock text)
        {
            return text.Text + (text.Foreground == null ? string.Empty : " (" + text.Foreground + ")");
        }
    }
}
