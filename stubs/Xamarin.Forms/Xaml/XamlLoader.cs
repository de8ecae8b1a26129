// Stand-in for the Xamarin.Forms XAML run-time loader: InitializeComponent() reads the class's embedded
// .xaml and builds its tree on the object: elements, attributes (through plain converters), property
// elements, content properties, x:Arguments, x:Name, events, {StaticResource}, {Binding}, x:Reference,
// x:Static, x:Type, DataTemplate (made lazily), Style/Setter, and attached properties such as Grid.Row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions
    {
        Compile = 2
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The options are dropped, and XAML is always read at run time. Xamarin.Forms keeps them
        /// in the attribute's XamlCompilationOptions property and, with Compile, builds the tree at
        /// compile time.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo xmlInfo = null, Exception innerException = null)
            : base(xmlInfo != null && xmlInfo.HasLineInfo() ? "Position " + xmlInfo.LineNumber + ":" + xmlInfo.LinePosition + ". " + message : message, innerException)
        {
        }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }
    }

    internal sealed class XamlLoader
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        static readonly Dictionary<Assembly, Dictionary<string, string>> XamlByClass = new Dictionary<Assembly, Dictionary<string, string>>();

        readonly object root;
        readonly List<object> ancestors;

        XamlLoader(object root, List<object> ancestors)
        {
            this.root = root;
            this.ancestors = ancestors;
        }

        static bool IsX(XNamespace ns) =>
            ns.NamespaceName == "http://schemas.microsoft.com/winfx/2009/xaml" || ns.NamespaceName == "http://schemas.microsoft.com/winfx/2006/xaml";

        public static void Load(object view, Type callingType)
        {
            var document = XDocument.Parse(FindXaml(callingType), LoadOptions.SetLineInfo);
            var scope = new NameScope();
            if (view is Element element)
                element.NameScope = scope;
            new XamlLoader(view, new List<object>()).Fill(view, document.Root, scope);
        }

        // The embedded .xaml whose x:Class is the calling type.
        static string FindXaml(Type type)
        {
            var assembly = type.Assembly;
            lock (XamlByClass)
            {
                if (!XamlByClass.TryGetValue(assembly, out var byClass))
                {
                    byClass = new Dictionary<string, string>();
                    foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                    {
                        using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                        {
                            string text = reader.ReadToEnd();
                            var classAttribute = XDocument.Parse(text).Root.Attributes().FirstOrDefault(a => IsX(a.Name.Namespace) && a.Name.LocalName == "Class");
                            if (classAttribute != null)
                                byClass[classAttribute.Value.Trim()] = text;
                        }
                    }
                    XamlByClass[assembly] = byClass;
                }
                if (byClass.TryGetValue(type.FullName, out var xaml))
                    return xaml;
            }
            throw new XamlParseException("No embedded XAML resource with x:Class=\"" + type.FullName + "\" in " + assembly.GetName().Name);
        }

        object Create(XElement element, NameScope scope)
        {
            if (IsX(element.Name.Namespace))
                return CreatePrimitive(element);
            var type = ResolveType(element.Name, element);
            if (type == typeof(DataTemplate))
                return CreateTemplate(element, scope);

            object obj;
            var argumentsElement = element.Elements().FirstOrDefault(c => IsX(c.Name.Namespace) && c.Name.LocalName == "Arguments");
            if (argumentsElement != null)
            {
                var arguments = argumentsElement.Elements().Select(a => Create(a, scope)).ToArray();
                var constructor = type.GetConstructors().FirstOrDefault(c =>
                {
                    var parameters = c.GetParameters();
                    return parameters.Length == arguments.Length &&
                           parameters.Select((p, i) => arguments[i] == null || p.ParameterType.IsInstanceOfType(arguments[i])).All(ok => ok);
                });
                if (constructor == null)
                    throw new XamlParseException("No constructor of " + type.Name + " takes these x:Arguments", element);
                obj = constructor.Invoke(arguments);
            }
            else
            {
                obj = Activator.CreateInstance(type);
            }
            Fill(obj, element, scope);
            return obj;
        }

        object CreatePrimitive(XElement element)
        {
            string text = element.Value;
            // Only String, Int32, Double and Boolean are made here. Xamarin.Forms also accepts
            // x:Array and other primitives such as x:Int64, x:Single, x:Char or x:TimeSpan, which
            // fail in this stub.
            switch (element.Name.LocalName)
            {
                case "String": return text;
                case "Int32": return int.Parse(text.Trim(), System.Globalization.CultureInfo.InvariantCulture);
                case "Double": return double.Parse(text.Trim(), System.Globalization.CultureInfo.InvariantCulture);
                case "Boolean": return bool.Parse(text.Trim());
            }
            throw new XamlParseException("Unsupported x:" + element.Name.LocalName, element);
        }

        // <DataTemplate> around one element: each CreateContent() builds that element anew.
        DataTemplate CreateTemplate(XElement element, NameScope scope)
        {
            var content = element.Elements().SingleOrDefault();
            if (content == null)
                throw new XamlParseException("A DataTemplate needs one element inside", element);
            var outerAncestors = new List<object>(ancestors);
            return new DataTemplate(() =>
            {
                var templateScope = new NameScope(scope);
                var created = new XamlLoader(root, new List<object>(outerAncestors)).Create(content, templateScope);
                if (created is Element templateRoot)
                    templateRoot.NameScope = templateScope;
                return created;
            });
        }

        void Fill(object obj, XElement element, NameScope scope)
        {
            ancestors.Add(obj);
            try
            {
                // A Style attribute first, so that the element's own attributes win over its setters.
                foreach (var attribute in element.Attributes().OrderBy(a => a.Name.LocalName == "Style" ? 0 : 1))
                {
                    if (attribute.IsNamespaceDeclaration)
                        continue;
                    var ns = attribute.Name.Namespace;
                    if (IsX(ns))
                    {
                        if (attribute.Name.LocalName == "Name")
                        {
                            scope.Register(attribute.Value, obj);
                            if (obj is Element named)
                                named.StyleId = attribute.Value;
                        }
                        continue;
                    }
                    if (ns != XNamespace.None && ns.NamespaceName != FormsNs)
                        continue; // design-time and ignorable attributes
                    SetAttribute(obj, element, attribute, scope);
                }

                foreach (var child in element.Elements())
                {
                    if (IsX(child.Name.Namespace) && child.Name.LocalName == "Arguments")
                        continue;
                    int dot = child.Name.LocalName.IndexOf('.');
                    if (dot > 0)
                        SetPropertyElement(obj, child, child.Name.LocalName.Substring(dot + 1), scope);
                    else
                        AddContent(obj, Create(child, scope), child);
                }

                if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value) && !(obj is string))
                {
                    var property = ContentProperty(obj.GetType(), element);
                    property.SetValue(obj, XamlConverters.ConvertFromString(element.Value.Trim(), property.PropertyType, property.Name, t => ResolveTypeName(t, element)));
                }
            }
            finally
            {
                ancestors.RemoveAt(ancestors.Count - 1);
            }
        }

        void SetAttribute(object obj, XElement element, XAttribute attribute, NameScope scope)
        {
            string name = attribute.Name.LocalName;
            string text = attribute.Value;

            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                // Attached property, e.g. Grid.Row="1": the owner's static SetRow(element, value).
                var owner = ResolveTypeName(name.Substring(0, dot), element);
                var setter = owner.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                if (setter == null)
                    throw new XamlParseException("No attached property " + name, attribute);
                var parameterType = setter.GetParameters()[1].ParameterType;
                object attachedValue = IsMarkup(text)
                    ? XamlConverters.ConvertValue(ParseMarkup(text, element, scope, attribute), parameterType)
                    : XamlConverters.ConvertFromString(text, parameterType, name, t => ResolveTypeName(t, element));
                setter.Invoke(null, new[] { obj, attachedValue });
                return;
            }

            var type = obj.GetType();
            var eventInfo = type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
            if (eventInfo != null)
            {
                HookEvent(obj, eventInfo, text.Trim(), attribute);
                return;
            }

            var property = XamlConverters.FindProperty(type, name);
            if (property == null)
                throw new XamlParseException("No property, bindable property, or event found for '" + name + "' on " + type.Name, attribute);

            object value;
            try
            {
                if (IsMarkup(text))
                {
                    value = ParseMarkup(text, element, scope, attribute);
                    if (value is Binding binding && !typeof(Binding).IsAssignableFrom(property.PropertyType))
                    {
                        if (!(obj is BindableObject bindable))
                            throw new XamlParseException("{Binding} on " + type.Name + ", which is not a BindableObject", attribute);
                        bindable.SetBinding(property, binding);
                        return;
                    }
                    if (value is ReferenceSource reference)
                        value = reference.Resolve();
                    value = XamlConverters.ConvertValue(value, property.PropertyType);
                }
                else
                {
                    if (text.StartsWith("{}"))
                        text = text.Substring(2);
                    value = XamlConverters.ConvertFromString(text, property.PropertyType, name, t => ResolveTypeName(t, element));
                }
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                throw new XamlParseException("Cannot assign \"" + text + "\" to " + type.Name + "." + name + ": " + ex.Message, attribute, ex);
            }
            if (property.SetMethod == null || !property.SetMethod.IsPublic)
                throw new XamlParseException(type.Name + "." + name + " cannot be set", attribute);
            property.SetValue(obj, value);
        }

        // Event="Handler": the root object's method of that name, whatever its visibility.
        void HookEvent(object obj, EventInfo eventInfo, string methodName, IXmlLineInfo lineInfo)
        {
            for (var type = root.GetType(); type != null; type = type.BaseType)
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name != methodName)
                        continue;
                    var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, root, method, false);
                    if (handler != null)
                    {
                        eventInfo.AddEventHandler(obj, handler);
                        return;
                    }
                }
            throw new XamlParseException("No method " + methodName + " with the signature of " + eventInfo.Name + " found on type " + root.GetType(), lineInfo);
        }

        // <Type.Property>...</Type.Property>: one value to set, or items to add to the property's collection.
        void SetPropertyElement(object obj, XElement propertyElement, string name, NameScope scope)
        {
            var property = XamlConverters.FindProperty(obj.GetType(), name);
            if (property == null)
                throw new XamlParseException("No property " + name + " on " + obj.GetType().Name, propertyElement);

            if (!propertyElement.HasElements)
            {
                property.SetValue(obj, XamlConverters.ConvertFromString(propertyElement.Value.Trim(), property.PropertyType, name, t => ResolveTypeName(t, propertyElement)));
                return;
            }

            if (typeof(ResourceDictionary).IsAssignableFrom(property.PropertyType) &&
                !(propertyElement.Elements().Count() == 1 && ResolveType(propertyElement.Elements().First().Name, propertyElement) == typeof(ResourceDictionary)))
            {
                // Resources listed directly inside the property element.
                var dictionary = (ResourceDictionary)property.GetValue(obj);
                ancestors.Add(dictionary);
                try
                {
                    foreach (var child in propertyElement.Elements())
                        AddToDictionary(dictionary, Create(child, scope), child);
                }
                finally
                {
                    ancestors.RemoveAt(ancestors.Count - 1);
                }
                return;
            }

            var values = propertyElement.Elements().Select(child => Create(child, scope)).ToList();
            if (values.Count == 1 && property.PropertyType.IsInstanceOfType(values[0]) && property.SetMethod != null && property.SetMethod.IsPublic)
            {
                property.SetValue(obj, values[0]);
                return;
            }
            var collection = property.GetValue(obj);
            foreach (var value in values)
                AddToCollection(collection, value, propertyElement);
        }

        void AddContent(object parent, object value, XElement childElement)
        {
            if (parent is ResourceDictionary dictionary)
            {
                AddToDictionary(dictionary, value, childElement);
                return;
            }
            var property = ContentProperty(parent.GetType(), childElement);
            if (property.PropertyType.IsInstanceOfType(value) && property.SetMethod != null && property.SetMethod.IsPublic)
                property.SetValue(parent, value);
            else
                AddToCollection(property.GetValue(parent), value, childElement);
        }

        PropertyInfo ContentProperty(Type type, IXmlLineInfo lineInfo)
        {
            var attribute = type.GetCustomAttribute<ContentPropertyAttribute>(true);
            if (attribute == null)
                throw new XamlParseException(type.Name + " has no content property", lineInfo);
            return XamlConverters.FindProperty(type, attribute.Name);
        }

        static void AddToCollection(object collection, object value, IXmlLineInfo lineInfo)
        {
            if (collection is IList list)
            {
                list.Add(value);
                return;
            }
            var add = collection?.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 &&
                                                                            m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (add == null)
                throw new XamlParseException("Cannot add " + value?.GetType().Name + " here", lineInfo);
            add.Invoke(collection, new[] { value });
        }

        static void AddToDictionary(ResourceDictionary dictionary, object value, XElement element)
        {
            var key = element.Attributes().FirstOrDefault(a => IsX(a.Name.Namespace) && a.Name.LocalName == "Key")?.Value;
            // Every resource here needs an x:Key. Xamarin.Forms also accepts a Style without one
            // and uses it as an implicit style for its TargetType.
            if (key != null)
                dictionary.Add(key, value);
            else
                throw new XamlParseException("Resources need an x:Key", element);
        }

        // Resources of the enclosing elements (innermost first).
        bool FindResource(string key, out object value)
        {
            // Only the objects that enclose this element in its own XAML are searched.
            // Xamarin.Forms then also looks in Application.Current.Resources, so an
            // application-wide resource is not found by this stub.
            for (int i = ancestors.Count - 1; i >= 0; i--)
            {
                var ancestor = ancestors[i];
                if (ancestor is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                    return true;
                if (ancestor is VisualElement visual && visual.HasResources && visual.Resources.TryGetValue(key, out value))
                    return true;
            }
            value = null;
            return false;
        }

        Type ResolveTypeName(string qualifiedName, XElement context)
        {
            int colon = qualifiedName.IndexOf(':');
            XNamespace ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualifiedName.Substring(0, colon));
            if (ns == null)
                throw new XamlParseException("Unknown prefix in " + qualifiedName, context);
            return ResolveType(ns + qualifiedName.Substring(colon + 1), context);
        }

        Type ResolveType(XName name, IXmlLineInfo lineInfo)
        {
            string ns = name.NamespaceName;
            Type type = null;
            if (ns == FormsNs)
            {
                type = typeof(Element).Assembly.GetType("Xamarin.Forms." + name.LocalName);
            }
            else if (IsX(name.Namespace))
            {
                type = Type.GetType("System." + name.LocalName);
            }
            else if (ns.StartsWith("clr-namespace:") || ns.StartsWith("using:"))
            {
                string clrNamespace = ns.Substring(ns.IndexOf(':') + 1);
                string assemblyName = null;
                int semicolon = clrNamespace.IndexOf(';');
                if (semicolon >= 0)
                {
                    string rest = clrNamespace.Substring(semicolon + 1).Trim();
                    if (rest.StartsWith("assembly="))
                        assemblyName = rest.Substring("assembly=".Length).Trim();
                    clrNamespace = clrNamespace.Substring(0, semicolon);
                }
                var assembly = assemblyName == null
                    ? root.GetType().Assembly
                    : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName) ?? Assembly.Load(new AssemblyName(assemblyName));
                type = assembly.GetType(clrNamespace.Trim() + "." + name.LocalName);
            }
            if (type == null)
                throw new XamlParseException("Type " + name.LocalName + " not found in xmlns " + ns, lineInfo);
            return type;
        }

        static bool IsMarkup(string text) => text.StartsWith("{") && !text.StartsWith("{}");

        object ParseMarkup(string text, XElement element, NameScope scope, IXmlLineInfo lineInfo)
        {
            int i = 0;
            try
            {
                return ParseExtension(text, ref i, element, scope);
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                throw new XamlParseException("Cannot read markup " + text + ": " + ex.Message, lineInfo, ex);
            }
        }

        // {Name positional, Key=value, Key={Nested ...}}
        object ParseExtension(string s, ref int i, XElement element, NameScope scope)
        {
            i++; // '{'
            SkipSpace(s, ref i);
            int start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',')
                i++;
            string name = s.Substring(start, i - start);
            var positional = new List<object>();
            var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            while (true)
            {
                SkipSpace(s, ref i);
                if (i >= s.Length)
                    throw new FormatException("missing }");
                if (s[i] == '}')
                {
                    i++;
                    break;
                }
                if (s[i] == ',')
                {
                    i++;
                    continue;
                }
                if (s[i] == '{')
                {
                    positional.Add(ParseExtension(s, ref i, element, scope));
                    continue;
                }
                string token = ReadValue(s, ref i, stopAtEquals: true);
                SkipSpace(s, ref i);
                if (i < s.Length && s[i] == '=')
                {
                    i++;
                    SkipSpace(s, ref i);
                    named[token] = i < s.Length && s[i] == '{' ? ParseExtension(s, ref i, element, scope) : ReadValue(s, ref i, stopAtEquals: false);
                }
                else
                {
                    positional.Add(token);
                }
            }
            return BuildExtension(name, positional, named, element, scope);
        }

        static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
                i++;
        }

        static string ReadValue(string s, ref int i, bool stopAtEquals)
        {
            if (i < s.Length && s[i] == '\'')
            {
                int close = s.IndexOf('\'', i + 1);
                string quoted = s.Substring(i + 1, close - i - 1);
                i = close + 1;
                return quoted;
            }
            int start = i;
            while (i < s.Length && s[i] != ',' && s[i] != '}' && !(stopAtEquals && s[i] == '='))
                i++;
            return s.Substring(start, i - start).Trim();
        }

        object BuildExtension(string name, List<object> positional, Dictionary<string, object> named, XElement element, NameScope scope)
        {
            object Arg(string key) => named.TryGetValue(key, out var v) ? v : positional.Count > 0 ? positional[0] : null;
            string prefix = null;
            int colon = name.IndexOf(':');
            if (colon > 0)
            {
                prefix = name.Substring(0, colon);
                name = name.Substring(colon + 1);
            }
            bool isX = prefix != null && IsX(element.GetNamespaceOfPrefix(prefix) ?? XNamespace.None);

            if (isX)
            {
                switch (name)
                {
                    case "Null":
                    case "NullExtension":
                        return null;
                    case "Type":
                    case "TypeExtension":
                        return ResolveTypeName((string)Arg("TypeName"), element);
                    case "Reference":
                    case "ReferenceExtension":
                        return new ReferenceSource { Name = (string)Arg("Name"), Scope = scope };
                    case "Static":
                    case "StaticExtension":
                    {
                        string member = (string)Arg("Member");
                        int dot = member.LastIndexOf('.');
                        var type = ResolveTypeName(member.Substring(0, dot), element);
                        string memberName = member.Substring(dot + 1);
                        var field = type.GetField(memberName, BindingFlags.Public | BindingFlags.Static);
                        if (field != null)
                            return field.GetValue(null);
                        var property = type.GetProperty(memberName, BindingFlags.Public | BindingFlags.Static);
                        if (property != null)
                            return property.GetValue(null);
                        throw new XamlParseException("No static member " + member, element);
                    }
                }
                throw new XamlParseException("Unsupported markup extension x:" + name, element);
            }

            switch (name)
            {
                case "Binding":
                {
                    // Only Path and Source are read. Other settings such as Mode, Converter,
                    // ConverterParameter or StringFormat are dropped without error, whereas
                    // Xamarin.Forms applies them to the binding.
                    var binding = new Binding { Path = Arg("Path") as string ?? Binding.SelfPath };
                    if (named.TryGetValue("Source", out var source))
                        binding.Source = source;
                    return binding;
                }
                case "StaticResource":
                // A DynamicResource is looked up once, at load, just like a StaticResource. In
                // Xamarin.Forms the property follows later changes to the value stored under that
                // key.
                case "DynamicResource":
                {
                    string key = (string)Arg("Key");
                    if (!FindResource(key, out var value))
                        throw new XamlParseException("StaticResource not found for key " + key, element);
                    return value;
                }
                case "DataTemplate":
                    return new DataTemplate(ResolveTypeName((string)Arg("TypeName"), element));
            }
            // Other extensions, such as {TemplateBinding} or a custom IMarkupExtension, fail here,
            // while Xamarin.Forms provides their values.
            throw new XamlParseException("Unsupported markup extension " + name, element);
        }
    }
}
