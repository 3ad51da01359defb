// Stand-in for Xamarin.Forms 4.8's run-time XAML loading (not served by any registry here): builds the object
// tree of a .xaml file onto its root instance. Called by the InitializeComponent() that Xamarin.Forms.XamlGenerator emits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public static class XamlLoader
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const BindingFlags Instance = BindingFlags.Public | BindingFlags.Instance;
        const BindingFlags Static = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        static readonly ConditionalWeakTable<object, Dictionary<string, object>> NameScopes = new ConditionalWeakTable<object, Dictionary<string, object>>();
        /// <summary>
        /// These named sizes are fixed numbers in this stub, unlike Xamarin.Forms, which asks the
        /// running platform through Device.GetNamedSize. Font="Large" or FontSize="Large" always
        /// gives 22 here, on every platform.
        /// </summary>
        static readonly Dictionary<string, double> NamedSizes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase)
        {
            { "Default", 14 }, { "Micro", 10 }, { "Small", 14 }, { "Medium", 17 }, { "Large", 22 },
        };

        /// <summary>The object whose methods handle events, and the x:Name scope being filled.</summary>
        sealed class Scope
        {
            public object Root;
            public Dictionary<string, object> Names = new Dictionary<string, object>();
        }

        /// <summary>A parsed {Name arg, Key=Value} markup extension; values are strings or nested Markup.</summary>
        sealed class Markup
        {
            public string Name;
            public List<object> Args = new List<object>();
            public List<KeyValuePair<string, object>> Named = new List<KeyValuePair<string, object>>();

            public object Get(string key, int position = -1) =>
                position >= 0 && position < Args.Count ? Args[position] : Named.FirstOrDefault(kv => kv.Key == key).Value;
        }

        /// <summary>Applies the XAML to <paramref name="root"/>: its attributes, children and x:Name scope.</summary>
        public static void Load(object root, string xaml)
        {
            if (root == null)
                throw new ArgumentNullException(nameof(root));
            XDocument doc;
            try
            {
                doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            }
            catch (XmlException e)
            {
                throw new XamlParseException(e.Message, null, e);
            }
            var scope = new Scope { Root = root };
            NameScopes.AddOrUpdate(root, scope.Names);
            Fill(root, doc.Root, scope);
        }

        /// <summary>The element named <paramref name="name"/> by x:Name in the XAML loaded onto <paramref name="root"/>.</summary>
        public static T FindByName<T>(object root, string name)
        {
            return NameScopes.TryGetValue(root, out var names) && names.TryGetValue(name, out var value) ? (T)value : default(T);
        }

        static bool IsX(string ns) => ns == "http://schemas.microsoft.com/winfx/2009/xaml" || ns == "http://schemas.microsoft.com/winfx/2006/xaml";

        static bool IsMarkup(string value) => value.StartsWith("{", StringComparison.Ordinal) && !value.StartsWith("{}", StringComparison.Ordinal);

        static XamlParseException Error(XObject node, Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            return e as XamlParseException ?? new XamlParseException(e.Message, node, e);
        }

        static void Fill(object target, XElement el, Scope scope, string skipAttribute = null)
        {
            foreach (var attr in el.Attributes())
            {
                if (attr.IsNamespaceDeclaration || attr.Name.LocalName == skipAttribute)
                    continue;
                if (IsX(attr.Name.NamespaceName))
                {
                    if (attr.Name.LocalName == "Name")
                        scope.Names[attr.Value] = target;
                    continue; // x:Key is read by the parent, x:Class by the generator
                }
                try
                {
                    SetAttribute(target, attr, el, scope);
                }
                catch (Exception e)
                {
                    throw Error(attr, e);
                }
            }
            foreach (var child in el.Elements())
            {
                try
                {
                    int dot = child.Name.LocalName.IndexOf('.');
                    if (dot > 0)
                        SetPropertyElement(target, child.Name.LocalName.Substring(dot + 1), child, scope);
                    else
                        AddContent(target, Build(child, scope), child);
                }
                catch (Exception e)
                {
                    throw Error(child, e);
                }
            }
        }

        static object Build(XElement el, Scope scope)
        {
            var type = ResolveType(el.Name.NamespaceName, el.Name.LocalName);
            if (typeof(DataTemplate).IsAssignableFrom(type))
            {
                // Each CreateContent() builds a fresh copy of the template's single child, with its own name scope.
                var content = el.Elements().Single();
                return new DataTemplate(() => Build(content, new Scope { Root = scope.Root }));
            }
            if (typeof(Setter).IsAssignableFrom(type))
                return BuildSetter(el, scope);
            object instance;
            if (typeof(Style).IsAssignableFrom(type))
            {
                instance = Activator.CreateInstance(type, TargetTypeOf(el, scope));
                Fill(instance, el, scope, "TargetType");
                return instance;
            }
            instance = Activator.CreateInstance(type, true);
            Fill(instance, el, scope);
            return instance;
        }

        static Type TargetTypeOf(XElement style, Scope scope)
        {
            string name = (string)style.Attribute("TargetType") ?? throw new InvalidOperationException("Style needs a TargetType");
            return IsMarkup(name) ? (Type)Evaluate(name, style, scope) : ResolveTypeName(name, style);
        }

        static Setter BuildSetter(XElement el, Scope scope)
        {
            var style = el.Ancestors().FirstOrDefault(a => a.Name.LocalName == "Style" && a.Name.NamespaceName == FormsNs);
            string name = (string)el.Attribute("Property") ?? throw new InvalidOperationException("Setter needs a Property");
            int dot = name.LastIndexOf('.');
            var owner = dot > 0 ? ResolveTypeName(name.Substring(0, dot), el) : style != null ? TargetTypeOf(style, scope) : null;
            var property = owner == null ? null : FindBindableProperty(owner, name.Substring(dot + 1));
            if (property == null)
                throw new InvalidOperationException($"No bindable property '{name}' on {owner?.Name ?? "the Style's TargetType"}");
            object value;
            var valueAttr = el.Attribute("Value");
            if (valueAttr != null)
                value = IsMarkup(valueAttr.Value) ? Evaluate(valueAttr.Value, el, scope) : valueAttr.Value;
            else
                value = Build(el.Elements().Single().Elements().Single(), scope); // <Setter.Value><X/></Setter.Value>
            return new Setter { Property = property, Value = Convert(value, property.ReturnType, property.PropertyName) };
        }

        static void SetAttribute(object target, XAttribute attr, XElement el, Scope scope)
        {
            string name = attr.Name.LocalName, text = attr.Value;
            object value = IsMarkup(text) ? Evaluate(text, el, scope) : text.StartsWith("{}", StringComparison.Ordinal) ? text.Substring(2) : text;
            int dot = name.IndexOf('.');
            if (dot < 0)
            {
                SetMember(target, name, value, scope);
                return;
            }
            // Attached property, e.g. Grid.Row="1": the static Set<Prop>(bindable, value), else <Prop>Property.
            string ns = attr.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace().NamespaceName : attr.Name.NamespaceName;
            var owner = ResolveType(ns, name.Substring(0, dot));
            string prop = name.Substring(dot + 1);
            var bp = FindBindableProperty(owner, prop);
            if (value is BindingBase binding && bp != null)
            {
                ((BindableObject)target).SetBinding(bp, binding);
                return;
            }
            var setter = owner.GetMethods(Static).FirstOrDefault(m => m.Name == "Set" + prop && m.GetParameters().Length == 2);
            if (setter != null)
                setter.Invoke(null, new[] { target, Convert(value, setter.GetParameters()[1].ParameterType, prop) });
            else if (bp != null)
                ((BindableObject)target).SetValue(bp, Convert(value, bp.ReturnType, prop));
            else
                throw new InvalidOperationException($"No attached property '{name}'");
        }

        static void SetMember(object target, string name, object value, Scope scope)
        {
            var type = target.GetType();
            if (value is BindingBase binding && target is BindableObject bindable)
            {
                var bp = FindBindableProperty(type, name) ?? throw new InvalidOperationException($"No bindable property '{name}' on {type.Name} to bind");
                bindable.SetBinding(bp, binding);
                return;
            }
            var evt = type.GetEvent(name, Instance);
            if (evt != null && value is string handler)
            {
                AddHandler(target, evt, handler, scope.Root);
                return;
            }
            if (name == "Font" && value is string font)
            {
                SetFont(target, font, scope); // the obsolete Label.Font ("Bold,20")
                return;
            }
            var prop = FindProperty(type, name);
            if (prop != null && prop.SetMethod != null && prop.SetMethod.IsPublic)
            {
                prop.SetValue(target, Convert(value, prop.PropertyType, name));
                return;
            }
            var property = FindBindableProperty(type, name);
            if (property != null && target is BindableObject b)
                b.SetValue(property, Convert(value, property.ReturnType, name));
            else
                throw new InvalidOperationException($"{type.Name} has no settable property or event '{name}'");
        }

        static void SetFont(object target, string font, Scope scope)
        {
            var attributes = new List<string>();
            foreach (var part in font.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                if (NamedSizes.ContainsKey(part) || double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    SetMember(target, "FontSize", part, scope);
                else
                    attributes.Add(part);
            }
            if (attributes.Count > 0)
                SetMember(target, "FontAttributes", string.Join(",", attributes), scope);
        }

        static void AddHandler(object target, EventInfo evt, string handler, object root)
        {
            MethodInfo method = null;
            for (var t = root.GetType(); t != null && method == null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == handler);
            if (method == null)
                throw new InvalidOperationException($"No method '{handler}' on {root.GetType().Name} for event {evt.Name}");
            var del = method.IsStatic ? Delegate.CreateDelegate(evt.EventHandlerType, method) : Delegate.CreateDelegate(evt.EventHandlerType, root, method);
            evt.GetAddMethod(true).Invoke(target, new object[] { del });
        }

        static void SetPropertyElement(object target, string name, XElement propertyElement, Scope scope)
        {
            var children = propertyElement.Elements().ToList();
            var prop = FindProperty(target.GetType(), name);
            if (prop == null)
            {
                SetMember(target, name, Build(children.Single(), scope), scope);
                return;
            }
            bool settable = prop.SetMethod != null && prop.SetMethod.IsPublic;
            foreach (var childElement in children)
            {
                var child = Build(childElement, scope);
                var current = prop.GetValue(target);
                if (settable && children.Count == 1 && (child == null || prop.PropertyType.IsInstanceOfType(child)))
                    prop.SetValue(target, child);
                else if (current is IDictionary<string, object> into && child is IDictionary<string, object> from)
                    foreach (var entry in from)
                        into[entry.Key] = entry.Value;
                else
                    AddContent(current ?? throw new InvalidOperationException($"{name} is null"), child, childElement, collectionOnly: true);
            }
        }

        /// <summary>Adds an implicit child: keyed into a dictionary, into the content property, or to a collection.</summary>
        static void AddContent(object parent, object child, XElement childElement, bool collectionOnly = false)
        {
            string key = childElement.Attributes().FirstOrDefault(a => IsX(a.Name.NamespaceName) && a.Name.LocalName == "Key")?.Value;
            if (key != null && parent is IDictionary<string, object> dictionary)
            {
                dictionary[key] = child;
                return;
            }
            if (!collectionOnly)
            {
                var prop = ContentProperty(parent.GetType());
                if (prop != null)
                {
                    if (prop.SetMethod != null && prop.SetMethod.IsPublic && (child == null || prop.PropertyType.IsInstanceOfType(child)))
                        prop.SetValue(parent, child);
                    else
                        AddContent(prop.GetValue(parent), child, childElement, true);
                    return;
                }
            }
            var add = new[] { parent.GetType() }.Concat(parent.GetType().GetInterfaces())
                .SelectMany(t => t.GetMethods(Instance))
                .FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(child));
            if (add == null)
                throw new InvalidOperationException($"Cannot add {child?.GetType().Name ?? "null"} to {parent.GetType().Name}");
            add.Invoke(parent, new[] { child });
        }

        static PropertyInfo ContentProperty(Type type)
        {
            var attribute = type.GetCustomAttributes(true).FirstOrDefault(a => a.GetType().Name == "ContentPropertyAttribute");
            var name = attribute?.GetType().GetProperty("Name")?.GetValue(attribute) as string;
            if (name != null)
                return FindProperty(type, name);
            return new[] { "Content", "View", "Children", "Setters" }.Select(n => FindProperty(type, n)).FirstOrDefault(p => p != null);
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var prop = t.GetProperty(name, Instance | BindingFlags.DeclaredOnly);
                if (prop != null && prop.GetIndexParameters().Length == 0)
                    return prop;
            }
            return null;
        }

        static BindableProperty FindBindableProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field != null && field.GetValue(null) is BindableProperty bp)
                    return bp;
            }
            return null;
        }

        static Type ResolveTypeName(string qualifiedName, XElement context)
        {
            int colon = qualifiedName.IndexOf(':');
            var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualifiedName.Substring(0, colon).Trim());
            if (ns == null)
                throw new InvalidOperationException($"Undeclared xmlns prefix in '{qualifiedName}'");
            return ResolveType(ns.NamespaceName, qualifiedName.Substring(colon + 1).Trim());
        }

        static Type ResolveType(string ns, string name) =>
            TryResolveType(ns, name) ?? throw new InvalidOperationException($"Type '{name}' not found in xmlns '{ns}'");

        static Type TryResolveType(string ns, string name)
        {
            // Types in the Forms and x: namespaces are looked up only in this stub's own assembly,
            // under Xamarin.Forms and then Xamarin.Forms.Xaml. Xamarin.Forms instead maps its
            // xmlns across its assemblies through XmlnsDefinition attributes.
            if (ns == FormsNs || IsX(ns))
                return typeof(XamlLoader).Assembly.GetType("Xamarin.Forms." + name) ?? typeof(XamlLoader).Assembly.GetType("Xamarin.Forms.Xaml." + name);
            if (!ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
                return null;
            var parts = ns.Substring("clr-namespace:".Length).Split(';');
            string fullName = parts[0].Trim() + "." + name;
            string assemblyName = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly=", StringComparison.Ordinal))?.Substring("assembly=".Length);
            if (assemblyName != null)
            {
                try
                {
                    var type = Assembly.Load(new AssemblyName(assemblyName)).GetType(fullName);
                    if (type != null)
                        return type;
                }
                catch (System.IO.IOException)
                {
                    // not loadable by name: fall back to the assemblies already loaded
                }
            }
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }

        static object Evaluate(string text, XElement el, Scope scope)
        {
            int i = 0;
            var markup = ParseMarkup(text, ref i);
            if (text.Substring(i).Trim().Length > 0)
                throw new FormatException($"Unexpected text after markup extension: {text}");
            return Evaluate(markup, el, scope);
        }

        static object Value(object value, XElement el, Scope scope) => value is Markup m ? Evaluate(m, el, scope) : value;

        static object Evaluate(Markup m, XElement el, Scope scope)
        {
            int colon = m.Name.IndexOf(':');
            string name = m.Name.Substring(colon + 1);
            string ns = (colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(m.Name.Substring(0, colon)))?.NamespaceName
                ?? throw new InvalidOperationException($"Undeclared xmlns prefix in '{m.Name}'");
            if (ns == FormsNs || IsX(ns))
            {
                switch (name)
                {
                    case "Binding":
                        var mode = Value(m.Get("Mode"), el, scope);
                        return new Binding((string)Value(m.Get("Path", 0), el, scope) ?? ".",
                            mode == null ? BindingMode.Default : (BindingMode)Convert(mode, typeof(BindingMode), "Mode"),
                            (IValueConverter)Value(m.Get("Converter"), el, scope),
                            Value(m.Get("ConverterParameter"), el, scope),
                            (string)Value(m.Get("StringFormat"), el, scope),
                            Value(m.Get("Source"), el, scope));
                    case "Static":
                        return StaticMember((string)Value(m.Get("Member", 0), el, scope), el);
                    case "StaticResource":
                        return FindResource((string)Value(m.Get("Key", 0), el, scope), scope);
                    case "Type":
                        return ResolveTypeName((string)Value(m.Get("TypeName", 0), el, scope), el);
                    case "Null":
                        return null;
                }
            }
            // Any other extension: NameExtension, else Name; IMarkupExtension provides the value, else the object itself.
            var type = TryResolveType(ns, name + "Extension") ?? ResolveType(ns, name);
            var instance = Activator.CreateInstance(type);
            foreach (var entry in m.Named)
                SetMember(instance, entry.Key, Value(entry.Value, el, scope), scope);
            // ProvideValue receives null here, unlike Xamarin.Forms, which passes a service
            // provider that can supply the target object and property and a XAML type resolver. An
            // extension that needs any of those services finds nothing in this stub.
            return instance is IMarkupExtension extension ? extension.ProvideValue(null) : instance;
        }

        static Markup ParseMarkup(string s, ref int i)
        {
            int start = ++i; // skip '{'
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',')
                i++;
            var m = new Markup { Name = s.Substring(start, i - start) };
            while (true)
            {
                while (i < s.Length && char.IsWhiteSpace(s[i]))
                    i++;
                if (i >= s.Length)
                    throw new FormatException($"Unterminated markup extension: {s}");
                if (s[i] == '}')
                {
                    i++;
                    return m;
                }
                if (s[i] == ',')
                {
                    i++;
                    continue;
                }
                var value = ReadValue(s, ref i);
                if (i < s.Length && s[i] == '=' && value is string key)
                {
                    i++;
                    while (i < s.Length && char.IsWhiteSpace(s[i]))
                        i++;
                    m.Named.Add(new KeyValuePair<string, object>(key, i < s.Length ? ReadValue(s, ref i) : ""));
                }
                else
                    m.Args.Add(value);
            }
        }

        static object ReadValue(string s, ref int i)
        {
            if (s[i] == '{')
                return ParseMarkup(s, ref i);
            if (s[i] == '\'' || s[i] == '"')
            {
                int end = s.IndexOf(s[i], i + 1);
                if (end < 0)
                    throw new FormatException($"Unterminated quote in markup extension: {s}");
                var quoted = s.Substring(i + 1, end - i - 1);
                i = end + 1;
                while (i < s.Length && char.IsWhiteSpace(s[i]))
                    i++;
                return quoted;
            }
            int start = i;
            while (i < s.Length && s[i] != ',' && s[i] != '}' && s[i] != '=')
                i++;
            return s.Substring(start, i - start).Trim();
        }

        static object StaticMember(string member, XElement el)
        {
            int dot = member.LastIndexOf('.');
            var type = ResolveTypeName(member.Substring(0, dot), el);
            string name = member.Substring(dot + 1);
            var field = type.GetField(name, Static);
            if (field != null)
                return field.GetValue(null);
            var prop = type.GetProperty(name, Static) ?? throw new InvalidOperationException($"No static member '{member}'");
            return prop.GetValue(null);
        }

        static object FindResource(string key, Scope scope)
        {
            // This stub searches only the Resources of the object being loaded and then
            // Application.Current. Xamarin.Forms also walks the Resources of each enclosing
            // element from the reference outward. A key defined on an inner layout or page section
            // is found there but not here.
            foreach (var owner in new[] { scope.Root, Application.Current })
            {
                var resources = owner?.GetType().GetProperty("Resources", Instance)?.GetValue(owner) as IDictionary<string, object>;
                if (resources != null && resources.TryGetValue(key, out var value))
                    return value;
            }
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        /// <summary>Converts an attribute string (or a markup result) to the type a property expects.</summary>
        static object Convert(object value, Type type, string propertyName)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (!(value is string text))
                return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            text = text.Trim();
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(double) && NamedSizes.TryGetValue(text, out var size))
                return size;
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            if (type.FullName == "Xamarin.Forms.Thickness")
                return Construct(type, text.Split(',').Select(n => (object)double.Parse(n, CultureInfo.InvariantCulture)).ToArray());
            if (type.FullName == "Xamarin.Forms.GridLength" && (text.EndsWith("*", StringComparison.Ordinal) || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
            {
                bool star = text.EndsWith("*", StringComparison.Ordinal);
                string number = star ? text.TrimEnd('*') : text;
                double length = number.Length == 0 ? 1 : double.Parse(number, CultureInfo.InvariantCulture);
                var ctor = type.GetConstructors().First(c => c.GetParameters().Length == 2 && c.GetParameters()[1].ParameterType.IsEnum);
                return ctor.Invoke(new[] { length, Enum.Parse(ctor.GetParameters()[1].ParameterType, star ? "Star" : "Absolute") });
            }
            if (type.FullName == "Xamarin.Forms.Color" && text.StartsWith("#", StringComparison.Ordinal))
                return HexColor(type, text.Substring(1));
            if (text.StartsWith(type.Name + ".", StringComparison.Ordinal))
                text = text.Substring(type.Name.Length + 1);
            // Named values: Color.White, LayoutOptions.CenterAndExpand, GridLength.Auto, Keyboard.Numeric, ...
            const BindingFlags named = Static | BindingFlags.IgnoreCase;
            var field = type.GetField(text, named);
            if (field != null && type.IsAssignableFrom(field.FieldType))
                return field.GetValue(null);
            var prop = type.GetProperty(text, named);
            if (prop != null && type.IsAssignableFrom(prop.PropertyType))
                return prop.GetValue(null);
            var method = type.GetMethods(Static).FirstOrDefault(m =>
                (m.Name == "op_Implicit" && type.IsAssignableFrom(m.ReturnType) || m.Name == "Parse" && m.ReturnType == type)
                && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string));
            if (method != null)
                return method.Invoke(null, new object[] { text });
            throw new InvalidOperationException($"Cannot convert '{text}' to {type.Name} for {propertyName}");
        }

        static object Construct(Type type, object[] arguments)
        {
            var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == arguments.Length && c.GetParameters().All(p => p.ParameterType == typeof(double)))
                ?? throw new InvalidOperationException($"{type.Name} has no constructor taking {arguments.Length} numbers");
            return ctor.Invoke(arguments);
        }

        static object HexColor(Type type, string hex)
        {
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2))); // #RGB → #RRGGBB
            if (hex.Length == 6)
                hex = "FF" + hex;
            if (hex.Length != 8)
                throw new FormatException($"Bad colour #{hex}");
            var argb = Enumerable.Range(0, 4).Select(k => (double)int.Parse(hex.Substring(k * 2, 2), NumberStyles.HexNumber) / 255).ToArray();
            var rgba = new object[] { argb[1], argb[2], argb[3], argb[0] };
            var fromRgba = type.GetMethod("FromRgba", new[] { typeof(double), typeof(double), typeof(double), typeof(double) });
            return fromRgba != null ? fromRgba.Invoke(null, rgba) : Construct(type, rgba);
        }
    }
}
