// Stand-in for Silverlight's XAML reader: builds the element tree of a XAML file at run time, as
// Application.LoadComponent does on the phone. Elements map to types through their xmlns, attributes
// set properties (text converted to the property's type), hook events to the root's methods, and take
// {StaticResource} and {Binding}; layout and look properties that the stand-in does not hold are passed
// over.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] Ignorable = { "http://schemas.microsoft.com/expression/blend/2008", "http://schemas.openxmlformats.org/markup-compatibility/2006" };

        /// <summary>
        /// Layout and look properties: the phone draws with them, the console phone has no use for them.
        /// </summary>
        private static readonly HashSet<string> PassedOver = new HashSet<string>
        {
            "Margin", "Padding", "FontFamily", "FontSize", "FontWeight", "Foreground", "Background", "BorderBrush",
            "BorderThickness", "CornerRadius", "HorizontalAlignment", "VerticalAlignment", "HorizontalContentAlignment",
            "VerticalContentAlignment", "TextAlignment", "TextWrapping", "Stretch", "Opacity", "Orientation",
            "SupportedOrientations", "RowDefinitions", "ColumnDefinitions", "Row", "Column", "RowSpan", "ColumnSpan",
            "ZIndex", "IsVisible", "InputScope", "ExpansionMode", "IconUri", "IsMenuEnabled"
        };

        private static readonly Dictionary<string, Type> PresentationTypes = typeof(XamlLoader).Assembly.GetTypes()
            .Where(t => t.IsPublic && t.Namespace != null && t.Namespace.StartsWith("System.Windows"))
            .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

        private static readonly Dictionary<Assembly, ResourceDictionary> Themes = new Dictionary<Assembly, ResourceDictionary>();

        private readonly Assembly assembly;
        private readonly object root;
        private readonly List<object> scopes;

        private XamlLoader(Assembly assembly, object root, IEnumerable<object> scopes)
        {
            this.assembly = assembly;
            this.root = root;
            this.scopes = new List<object>(scopes);
            Names = new Dictionary<string, object>();
        }

        public Dictionary<string, object> Names { get; private set; }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            var assembly = FindAssembly(parts[0], component.GetType().Assembly);
            var document = ReadXaml(assembly, parts[1]);
            if (document == null)
            {
                throw new XamlParseException("No XAML at " + resourceLocator);
            }
            var loader = new XamlLoader(assembly, component, Enumerable.Empty<object>());
            loader.Fill(component, document.Root);
            var element = component as FrameworkElement;
            if (element != null)
            {
                element.NameScope = loader.Names;
            }
        }

        public static XDocument ReadXaml(Assembly assembly, string path)
        {
            // The XAML is read as a manifest resource stream named by its path, with backslashes
            // turned into slashes, whereas Silverlight reads pages from the assembly's compiled
            // resources.
            var stream = assembly.GetManifestResourceStream(path.Replace('\\', '/'));
            if (stream == null)
            {
                return null;
            }
            using (stream)
            {
                return XDocument.Load(stream);
            }
        }

        public static Assembly FindAssembly(string name, Assembly preferred)
        {
            if (preferred.GetName().Name == name)
            {
                return preferred;
            }
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(name);
        }

        /// <summary>
        /// The default styles of an assembly's controls: its Themes/Generic.xaml.
        /// </summary>
        public static ResourceDictionary Theme(Assembly assembly)
        {
            ResourceDictionary theme;
            if (!Themes.TryGetValue(assembly, out theme))
            {
                var document = ReadXaml(assembly, "Themes/Generic.xaml");
                theme = document == null ? new ResourceDictionary() : (ResourceDictionary)new XamlLoader(assembly, null, Enumerable.Empty<object>()).Create(document.Root);
                Themes[assembly] = theme;
            }
            return theme;
        }

        public static void CheckPassedOver(Type type, string name)
        {
            // Silverlight sets these layout and look properties on the element. Here a name whose
            // last dotted part is listed is dropped with no effect, so Grid.Row is checked as Row,
            // and any other unknown name stops the load.
            if (!PassedOver.Contains(name.Substring(name.LastIndexOf('.') + 1)))
            {
                throw new XamlParseException(string.Format("{0} has no property {1}", type.Name, name));
            }
        }

        /// <summary>
        /// A loader for a template's content: the same assembly, root and resources, its own names.
        /// </summary>
        public XamlLoader ForTemplate()
        {
            return new XamlLoader(assembly, root, scopes);
        }

        public object Create(XElement element)
        {
            var type = ResolveType(element.Name.NamespaceName, element.Name.LocalName);
            var instance = Activator.CreateInstance(type);
            Fill(instance, element);
            return instance;
        }

        private void Fill(object target, XElement element)
        {
            scopes.Add(target);
            try
            {
                foreach (var attribute in element.Attributes())
                {
                    SetAttribute(target, element, attribute);
                }
                var template = target as FrameworkTemplate;
                if (template != null)
                {
                    template.Content = element.Elements().FirstOrDefault();
                    template.Loader = ForTemplate();
                    return;
                }
                foreach (var child in element.Elements().Where(e => !Ignorable.Contains(e.Name.NamespaceName)))
                {
                    if (child.Name.LocalName.Contains('.'))
                    {
                        SetPropertyElement(target, child);
                    }
                    else
                    {
                        var content = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
                        if (content == null && !(target is ResourceDictionary))
                        {
                            throw new XamlParseException(target.GetType().Name + " takes no content");
                        }
                        AddContent(target, content == null ? null : target.GetType().GetProperty(content.Name), child);
                    }
                }
            }
            finally
            {
                scopes.RemoveAt(scopes.Count - 1);
            }
        }

        private void SetAttribute(object target, XElement element, XAttribute attribute)
        {
            var name = attribute.Name;
            if (attribute.IsNamespaceDeclaration || Ignorable.Contains(name.NamespaceName))
            {
                return;
            }
            if (name.NamespaceName == Xaml)
            {
                if (name.LocalName == "Name")
                {
                    Register(target, attribute.Value);
                }
                return;
            }
            if (name.LocalName.Contains('.'))
            {
                var parts = name.LocalName.Split('.');
                var ownerNamespace = name.NamespaceName == "" ? element.GetDefaultNamespace().NamespaceName : name.NamespaceName;
                SetAttached(target, ownerNamespace, parts[0], parts[1], attribute.Value, element);
                return;
            }
            if (name.LocalName == "Name")
            {
                Register(target, attribute.Value);
                return;
            }
            var eventInfo = target.GetType().GetEvent(name.LocalName);
            if (eventInfo != null)
            {
                HookEvent(target, eventInfo, attribute.Value);
                return;
            }
            var property = target.GetType().GetProperty(name.LocalName);
            if (property == null)
            {
                CheckPassedOver(target.GetType(), name.LocalName);
                return;
            }
            SetProperty(target, property, ParseValue(attribute.Value, property.PropertyType, element));
        }

        private void Register(object target, string name)
        {
            Names[name] = target;
            var element = target as FrameworkElement;
            if (element != null)
            {
                element.Name = name;
            }
        }

        private void HookEvent(object target, EventInfo eventInfo, string handlerName)
        {
            var method = root == null ? null : root.GetType().GetMethod(handlerName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                throw new XamlParseException(string.Format("No handler {0} for {1}", handlerName, eventInfo.Name));
            }
            eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, root, method));
        }

        private void SetAttached(object target, string ownerNamespace, string owner, string property, object value, XElement context)
        {
            var ownerType = TryResolveType(ownerNamespace, owner);
            var setter = ownerType == null ? null : ownerType.GetMethod("Set" + property, BindingFlags.Public | BindingFlags.Static);
            if (setter == null)
            {
                CheckPassedOver(target.GetType(), owner + "." + property);
                return;
            }
            var parameterType = setter.GetParameters()[1].ParameterType;
            var text = value as string;
            setter.Invoke(null, new[] { target, text != null ? ParseValue(text, parameterType, context) : value });
        }

        private static void SetProperty(object target, PropertyInfo property, object value)
        {
            var element = target as FrameworkElement;
            if (value is Binding && element != null)
            {
                element.AddBinding(property, (Binding)value);
            }
            else
            {
                property.SetValue(target, value);
            }
        }

        private void SetPropertyElement(object target, XElement propertyElement)
        {
            var parts = propertyElement.Name.LocalName.Split('.');
            var ownerType = TryResolveType(propertyElement.Name.NamespaceName, parts[0]);
            if (ownerType == null || !ownerType.IsInstanceOfType(target))
            {
                var child = propertyElement.Elements().Single();
                SetAttached(target, propertyElement.Name.NamespaceName, parts[0], parts[1], Create(child), propertyElement);
                return;
            }
            var property = target.GetType().GetProperty(parts[1]);
            if (property == null)
            {
                CheckPassedOver(target.GetType(), parts[1]);
                return;
            }
            var existing = property.GetValue(target);
            if (existing is IList || existing is ResourceDictionary)
            {
                foreach (var child in propertyElement.Elements())
                {
                    AddContent(target, property, child);
                }
            }
            else
            {
                SetProperty(target, property, Create(propertyElement.Elements().Single()));
            }
        }

        private void AddContent(object target, PropertyInfo property, XElement child)
        {
            var value = Create(child);
            var collection = property == null ? target : property.GetValue(target);
            var dictionary = collection as ResourceDictionary;
            if (dictionary != null)
            {
                var key = (string)child.Attribute(XName.Get("Key", Xaml)) ?? (string)child.Attribute(XName.Get("Name", Xaml));
                dictionary[key ?? (object)((Style)value).TargetType] = value;
            }
            else if (collection is IList && !(collection is string))
            {
                ((IList)collection).Add(value);
            }
            else
            {
                SetProperty(target, property, value);
            }
        }

        #region values

        private object ParseValue(string text, Type type, XElement context)
        {
            if (text.StartsWith("{") && !text.StartsWith("{}"))
            {
                int position = 0;
                return ParseMarkup(text, ref position, context);
            }
            if (type == typeof(Type))
            {
                var ns = text.Contains(':') ? context.GetNamespaceOfPrefix(text.Split(':')[0]) : context.GetDefaultNamespace();
                return ResolveType(ns.NamespaceName, text.Substring(text.IndexOf(':') + 1));
            }
            return ConvertValue(text, type);
        }

        /// <summary>
        /// Reads "{Name positional, Key=Value, Key={Nested}}" from position, which ends after the "}".
        /// </summary>
        private object ParseMarkup(string text, ref int position, XElement context)
        {
            position++;
            int start = position;
            while (text[position] != ' ' && text[position] != '}')
            {
                position++;
            }
            var name = text.Substring(start, position - start);
            var arguments = new List<KeyValuePair<string, object>>();
            while (text[position] != '}')
            {
                position++;
                while (text[position] == ' ')
                {
                    position++;
                }
                string key = null;
                object value;
                start = position;
                // Single quotes are not read here, so a comma, equals sign or brace inside a
                // quoted value ends the token, unlike Silverlight's markup extension syntax, where
                // a quoted value may hold them.
                while (text[position] != ',' && text[position] != '}' && text[position] != '=' && text[position] != '{')
                {
                    position++;
                }
                if (text[position] == '=')
                {
                    key = text.Substring(start, position - start).Trim();
                    position++;
                    start = position;
                }
                if (text[position] == '{')
                {
                    value = ParseMarkup(text, ref position, context);
                }
                else
                {
                    while (text[position] != ',' && text[position] != '}')
                    {
                        position++;
                    }
                    value = text.Substring(start, position - start).Trim();
                }
                if (key != null || !"".Equals(value))
                {
                    arguments.Add(new KeyValuePair<string, object>(key, value));
                }
            }
            position++;
            return MakeExtension(name, arguments, context);
        }

        private object MakeExtension(string name, List<KeyValuePair<string, object>> arguments, XElement context)
        {
            switch (name)
            {
                case "StaticResource":
                    return FindResource(arguments[0].Value);
                // The extension is matched by its literal text, so only the x prefix gives null
                // here. Silverlight resolves the prefix through the element's namespaces, so
                // another prefix bound to the XAML namespace would also work there.
                case "x:Null":
                    return null;
                case "Binding":
                    var binding = new Binding();
                    foreach (var argument in arguments)
                    {
                        var property = typeof(Binding).GetProperty(argument.Key ?? "Path");
                        property.SetValue(binding, ConvertValue(argument.Value, property.PropertyType));
                    }
                    return binding;
                // Silverlight also reads TemplateBinding and RelativeSource, among others. Here
                // any name besides the three above throws.
                default:
                    throw new XamlParseException("Unknown markup extension " + name);
            }
        }

        private object FindResource(object key)
        {
            for (int i = scopes.Count - 1; i >= 0; i--)
            {
                var dictionary = scopes[i] as ResourceDictionary;
                var element = scopes[i] as FrameworkElement;
                if (element != null && element.HasResources)
                {
                    dictionary = element.Resources;
                }
                if (dictionary != null && dictionary.ContainsKey(key))
                {
                    return dictionary[key];
                }
            }
            var app = Application.Current;
            if (app != null && app.Resources.ContainsKey(key))
            {
                return app.Resources[key];
            }
            if (PhoneTheme.Resources.ContainsKey(key))
            {
                return PhoneTheme.Resources[key];
            }
            throw new XamlParseException("No resource " + key);
        }

        /// <summary>
        /// Converts a value (often XAML text) to the type of the property it goes into.
        /// </summary>
        public static object ConvertValue(object value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            var text = value as string;
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (text == null)
            {
                return type == typeof(string) ? value.ToString() : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(double) && text == "Auto")
            {
                return double.NaN;
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(ImageSource))
            {
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Color))
            {
                return Color.Parse(text);
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        #endregion

        #region types

        private Type ResolveType(string ns, string name)
        {
            var type = TryResolveType(ns, name);
            if (type == null)
            {
                throw new XamlParseException(string.Format("No type {0} in {1}", name, ns));
            }
            return type;
        }

        private Type TryResolveType(string ns, string name)
        {
            Type type;
            if (ns == Presentation)
            {
                return PresentationTypes.TryGetValue(name, out type) ? type : null;
            }
            if (!ns.StartsWith("clr-namespace:"))
            {
                return null;
            }
            var parts = ns.Substring("clr-namespace:".Length).Split(';');
            var fullName = parts[0] + "." + name;
            var candidates = new[] { assembly }.AsEnumerable();
            // The assembly named after the semicolon is not used. Any referenced or loaded
            // assembly that has the type serves, whereas Silverlight looks only in the named
            // assembly.
            if (parts.Length > 1)
            {
                candidates = candidates.Concat(assembly.GetReferencedAssemblies().Select(Assembly.Load)).Concat(AppDomain.CurrentDomain.GetAssemblies());
            }
            return candidates.Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }

        #endregion
    }

    /// <summary>
    /// The phone's theme resources that the project's XAML reads, with plain values.
    /// </summary>
    internal static class PhoneTheme
    {
        /// <summary>
        /// Only these two keys exist here, as styles with no setters, unlike the phone's theme,
        /// which holds many brushes, sizes and styles and whose text styles set font, size, colour
        /// and margin.
        /// </summary>
        public static readonly ResourceDictionary Resources = new ResourceDictionary
        {
            { "PhoneTextNormalStyle", new Style() },
            { "PhoneTextLargeStyle", new Style() },
        };
    }
}
