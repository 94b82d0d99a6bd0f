// Stand-in for Silverlight's data binding and XAML parser: bindings, converters, sorted collection
// views, and the loader that builds a page from its XAML resource.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.ComponentModel
{
    public struct SortDescription
    {
        public SortDescription(string propertyName, ListSortDirection direction) : this()
        {
            PropertyName = propertyName;
            Direction = direction;
        }

        public string PropertyName { get; private set; }
        public ListSortDirection Direction { get; private set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public enum BindingMode
    {
        OneWay,
        OneTime,
        TwoWay
    }

    public class Binding
    {
        internal static readonly CultureInfo Culture = new CultureInfo("en-US");

        public string Path { get; set; }
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public BindingMode Mode { get; set; }

        private IEnumerable<string> Steps
        {
            get { return (Path ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        private object Start(DependencyObject target, string property)
        {
            var source = Source;
            if (source == null)
            {
                var from = property == "DataContext" ? target.Parent : target;
                source = from == null ? null : from.FindDataContext();
            }
            var view = source as CollectionViewSource;
            return view != null ? view.View : source;
        }

        private static object Step(object source, string name)
        {
            // A path step naming a property that the object lacks makes GetProperty return null,
            // so this throws a NullReferenceException in this stub, unlike Silverlight, where a
            // bad binding path throws nothing and the target just gets no value.
            return source == null ? null : source.GetType().GetProperty(name).GetValue(source);
        }

        internal object Evaluate(DependencyObject target, string property, Type targetType)
        {
            var value = Steps.Aggregate(Start(target, property), Step);
            return Converter == null ? value : Converter.Convert(value, targetType, ConverterParameter, Culture);
        }

        /// <summary>
        /// Writes a TwoWay target's value to the source; a value that does not convert to the
        /// source's type is dropped, as a failed validation is.
        /// </summary>
        internal void Write(DependencyObject target, string property, object value)
        {
            var steps = Steps.ToList();
            var owner = steps.Take(steps.Count - 1).Aggregate(Start(target, property), Step);
            if (Converter != null)
            {
                // ConvertBack always gets typeof(object) as its target type in this stub, whereas
                // Silverlight passes the type of the source property, so a converter that branches
                // on targetType behaves differently here.
                value = Converter.ConvertBack(value, typeof(object), ConverterParameter, Culture);
            }
            if (owner == null)
            {
                return;
            }
            var info = owner.GetType().GetProperty(steps.Last());
            var type = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
            if (value != null && !type.IsInstanceOfType(value))
            {
                try
                {
                    value = System.Convert.ChangeType(value, type, Culture);
                }
                catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
                {
                    return;
                }
            }
            info.SetValue(owner, value);
        }
    }

    public class BindingExpression
    {
        public Binding ParentBinding { get; internal set; }
    }

    /// <summary>
    /// Its View is the Source list sorted by the SortDescriptions, taken anew at every read.
    /// </summary>
    public class CollectionViewSource : DependencyObject
    {
        public object Source
        {
            get { return Get<object>("Source"); }
            set { Set("Source", value); }
        }

        public Collection<ComponentModel.SortDescription> SortDescriptions { get; } = new Collection<ComponentModel.SortDescription>();

        public IEnumerable View
        {
            get
            {
                var items = Source as IEnumerable;
                if (items == null)
                {
                    return null;
                }
                IOrderedEnumerable<object> sorted = null;
                foreach (var sort in SortDescriptions)
                {
                    var property = sort.PropertyName;
                    Func<object, object> key = item => item.GetType().GetProperty(property).GetValue(item);
                    var descending = sort.Direction == ComponentModel.ListSortDirection.Descending;
                    sorted = sorted == null
                                 ? (descending ? items.Cast<object>().OrderByDescending(key) : items.Cast<object>().OrderBy(key))
                                 : (descending ? sorted.ThenByDescending(key) : sorted.ThenBy(key));
                }
                return sorted == null ? items.Cast<object>().ToList() : sorted.ToList();
            }
        }
    }
}

namespace System.Windows
{
    /// <summary>
    /// Holds its XAML and makes a new tree of it for each item.
    /// </summary>
    public class DataTemplate
    {
        private readonly XElement _element;
        private readonly Xaml.XamlContext _context;

        internal DataTemplate(XElement element, Xaml.XamlContext context)
        {
            _element = element;
            _context = context;
        }

        public DependencyObject LoadContent()
        {
            var context = new Xaml.XamlContext(_context.Component, _context.Ancestors);
            return (DependencyObject)Xaml.XamlLoader.Create(_element.Elements().Single(), context);
        }
    }
}

namespace System.Windows.Xaml
{
    internal class XamlContext
    {
        internal XamlContext(object component, IEnumerable<object> ancestors)
        {
            Component = component;
            Ancestors = ancestors.ToList();
        }

        internal readonly object Component;
        internal readonly List<object> Ancestors;
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();
    }

    /// <summary>
    /// Builds objects from XAML: tags by xmlns, attributes converted to the property's type, events
    /// wired to the component's methods, property elements, x:Name, x:Key, StaticResource and Binding.
    /// </summary>
    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] PresentationNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Data" };

        internal static XElement Read(Assembly assembly, string name)
        {
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("No XAML resource " + name + " in " + assembly.GetName().Name);
                }
                return XElement.Load(stream);
            }
        }

        internal static Type ClassOf(XElement root, Assembly assembly)
        {
            return assembly.GetType((string)root.Attribute(X + "Class"), true);
        }

        /// <summary>
        /// Fills an existing object from a resource named like "/Earthquakes;component/MainPage.xaml".
        /// </summary>
        internal static void LoadComponent(object component, Uri uri)
        {
            var parts = uri.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            var context = new XamlContext(component, Enumerable.Empty<object>());
            var element = component as DependencyObject;
            if (element != null)
            {
                element.Names = context.Names;
            }
            Fill(component, Read(Assembly.Load(parts[0]), parts[1]), context);
        }

        internal static object Create(XElement element, XamlContext context)
        {
            if (element.Name == XName.Get("DataTemplate", Presentation))
            {
                return new DataTemplate(element, new XamlContext(context.Component, context.Ancestors));
            }
            var created = Activator.CreateInstance(TypeOf(element.Name, context));
            Fill(created, element, context);
            return created;
        }

        private static Type TypeOf(XName name, XamlContext context)
        {
            var ns = name.NamespaceName;
            // Everything after the first ';' of a clr-namespace, such as its assembly= part, is
            // ignored, and the type is sought only in this stub's assembly and the component's,
            // unlike Silverlight, which loads it from the named assembly.
            var namespaces = ns == Presentation
                                 ? PresentationNamespaces
                                 : new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] };
            var type = namespaces
                .SelectMany(n => new[] { typeof(XamlLoader).Assembly, context.Component.GetType().Assembly }
                                     .Select(a => a.GetType(n + "." + name.LocalName)))
                .FirstOrDefault(t => t != null);
            if (type == null)
            {
                throw new TypeLoadException("XAML: no type for " + name);
            }
            return type;
        }

        private static void Fill(object target, XElement element, XamlContext context)
        {
            context.Ancestors.Add(target);
            var name = (string)element.Attribute(X + "Name");
            if (name != null)
            {
                context.Names[name] = target;
                if (target is DependencyObject)
                {
                    ((DependencyObject)target).XName = name;
                }
            }
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None))
            {
                SetMember(target, attribute.Name.LocalName, attribute.Value, context);
            }
            foreach (var child in element.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    ((DependencyObject)target).AddChild(Create(child, context));
                    continue;
                }
                var property = child.Name.LocalName.Substring(dot + 1);
                var info = target.GetType().GetProperty(property);
                if (info == null)
                {
                    // An attached property, such as GestureService.GestureListener.
                    var owner = TypeOf(child.Name.Namespace + child.Name.LocalName.Substring(0, dot), context);
                    owner.GetMethod("Set" + property).Invoke(null, new[] { target, Create(child.Elements().Single(), context) });
                    continue;
                }
                var current = info.GetValue(target);
                foreach (var item in child.Elements())
                {
                    var value = Create(item, context);
                    if (current is IDictionary)
                    {
                        ((IDictionary)current)[(string)item.Attribute(X + "Key")] = value;
                        (target as DependencyObject)?.Adopt(value);
                    }
                    else if (current is IList)
                    {
                        ((IList)current).Add(value);
                    }
                    else
                    {
                        info.SetValue(target, value);
                    }
                }
            }
            context.Ancestors.RemoveAt(context.Ancestors.Count - 1);
        }

        private static void SetMember(object target, string name, string text, XamlContext context)
        {
            var type = target.GetType();
            var eventInfo = type.GetEvent(name);
            if (eventInfo != null)
            {
                var method = context.Component.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, context.Component, method));
                return;
            }
            var info = type.GetProperty(name);
            if (info == null)
            {
                throw new MissingMemberException(type.Name, name);
            }
            var value = text.StartsWith("{") ? Markup(text, context) : FromString(text, info.PropertyType);
            if (value is Binding)
            {
                ((DependencyObject)target).SetBinding(name, (Binding)value);
            }
            else
            {
                info.SetValue(target, value);
            }
        }

        private static object FromString(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// {StaticResource Key}, or {Binding Path, Source=..., Converter=..., ConverterParameter='...', Mode=TwoWay}.
        /// </summary>
        private static object Markup(string text, XamlContext context)
        {
            text = text.Substring(1, text.Length - 2).Trim();
            var space = text.IndexOf(' ');
            var kind = space < 0 ? text : text.Substring(0, space);
            var arguments = space < 0 ? new List<string>() : Split(text.Substring(space + 1));
            if (kind == "StaticResource")
            {
                return Resource(arguments[0], context);
            }
            // Any markup extension other than StaticResource becomes a Binding in this stub, so
            // {x:Null} or {TemplateBinding ...}, which Silverlight supports, are not recognised,
            // and binding arguments with other names, such as ElementName, are dropped without
            // error.
            var binding = new Binding();
            foreach (var argument in arguments)
            {
                var equals = argument.IndexOf('=');
                if (equals < 0)
                {
                    binding.Path = argument;
                    continue;
                }
                var value = argument.Substring(equals + 1).Trim();
                object parsed = value.StartsWith("'") ? value.Trim('\'') : value.StartsWith("{") ? Markup(value, context) : value;
                switch (argument.Substring(0, equals).Trim())
                {
                    case "Path":
                        binding.Path = (string)parsed;
                        break;
                    case "Source":
                        binding.Source = parsed;
                        break;
                    case "Converter":
                        binding.Converter = (IValueConverter)parsed;
                        break;
                    case "ConverterParameter":
                        binding.ConverterParameter = parsed;
                        break;
                    case "Mode":
                        binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), (string)parsed);
                        break;
                }
            }
            return binding;
        }

        private static List<string> Split(string text)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            var quoted = false;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                else if (!quoted && (c == '{' || c == '}'))
                {
                    depth += c == '{' ? 1 : -1;
                }
                else if (!quoted && depth == 0 && c == ',')
                {
                    parts.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start).Trim());
            return parts;
        }

        /// <summary>
        /// Looks the key up in the resources of the elements being built, innermost first, then in
        /// the application's.
        /// </summary>
        private static object Resource(string key, XamlContext context)
        {
            var scopes = context.Ancestors.AsEnumerable().Reverse()
                .Select(a => a is FrameworkElement ? ((FrameworkElement)a).Resources : a is Application ? ((Application)a).Resources : null)
                .Concat(new[] { Application.Current.Resources });
            foreach (var resources in scopes.Where(r => r != null && r.ContainsKey(key)))
            {
                return resources[key];
            }
            // A missing key throws KeyNotFoundException in this stub, whereas Silverlight reports
            // it as a XamlParseException while the XAML loads.
            throw new KeyNotFoundException("StaticResource " + key);
        }
    }
}
