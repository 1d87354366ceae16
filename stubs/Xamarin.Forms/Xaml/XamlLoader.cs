// Stand-in for Xamarin.Forms' XAML loader: builds what a XAML file describes onto its x:Class instance
// (elements, attributes, property elements, content properties, attached properties, x:Name, resources,
// markup extensions, OnPlatform, DataTemplate factories, event handlers on the x:Class instance).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    sealed class XamlLoader
    {
        internal const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        const string DesignNs = "http://xamarin.com/schemas/2014/forms/design";
        const string McNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        static readonly HashSet<string> XNs = new HashSet<string> {
            "http://schemas.microsoft.com/winfx/2009/xaml", "http://schemas.microsoft.com/winfx/2006/xaml" };
        static readonly Dictionary<string, Type> XTypes = new Dictionary<string, Type> {
            { "Object", typeof(object) }, { "String", typeof(string) }, { "Boolean", typeof(bool) }, { "Char", typeof(char) },
            { "Byte", typeof(byte) }, { "Int16", typeof(short) }, { "Int32", typeof(int) }, { "Int64", typeof(long) },
            { "Single", typeof(float) }, { "Double", typeof(double) }, { "Decimal", typeof(decimal) },
            { "TimeSpan", typeof(TimeSpan) }, { "Uri", typeof(Uri) }, { "DateTime", typeof(DateTime) } };
        static readonly string[] Platforms = { "iOS", "Android", "UWP", "WinPhone", "WinRT", "Windows", "macOS", "Tizen", "WPF", "GTK", "Default" };
        static readonly object Skip = new object();   // "assign nothing" (an OnPlatform without a value for this platform)

        readonly object root;
        readonly string file;

        XamlLoader(object root, string file) { this.root = root; this.file = file; }

        // Objects being built, innermost first: where {StaticResource} looks for Resources.
        sealed class Chain
        {
            public readonly object Value; public readonly Chain Up;
            public Chain(object value, Chain up) { Value = value; Up = up; }
        }

        // The name scope names go into (the page's, or a fresh one per DataTemplate instance) and the objects around.
        sealed class Ctx
        {
            public INameScope Names; public Chain Parents;
            public Ctx In(object parent) => new Ctx { Names = Names, Parents = new Chain(parent, Parents) };
        }

        // A settable thing: a CLR property and/or bindable property, an attached property, or an event.
        sealed class Member
        {
            public string Name; public Type Type;
            public PropertyInfo Property; public BindableProperty Bindable; public EventInfo Event;
            public MethodInfo AttachedSetter; public MemberInfo ConverterSource;
        }

        public static void Load(object view, string xaml, string file)
        {
            XDocument doc;
            try { doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo); }
            catch (XmlException e) { throw new XamlParseException(e.Message, file, new LineInfo(e.LineNumber, e.LinePosition), e); }
            var loader = new XamlLoader(view, file);
            var el = doc.Root;
            var names = new NameScope();
            if (view is BindableObject bo) NameScope.SetNameScope(bo, names);
            var ctx = new Ctx { Names = names, Parents = new Chain(view, null) };
            loader.Wrap(el, () =>
            {
                var rootType = loader.ResolveType(el.Name.Namespace, el.Name.LocalName, el, TypeArguments(loader, el));
                if (!rootType.IsInstanceOfType(view))
                    throw new XamlParseException($"the root element <{el.Name.LocalName}> ({rootType.FullName}) does not fit {view.GetType().FullName}", file, el);
                loader.Register(view, el, ctx);
                loader.Fill(view, el, ctx, null);
            });
        }

        static Type[] TypeArguments(XamlLoader l, XElement el)
        {
            var a = el.Attributes().FirstOrDefault(x => XNs.Contains(x.Name.NamespaceName) && x.Name.LocalName == "TypeArguments");
            return a?.Value.Split(',').Select(n => l.ResolveTypeName(n.Trim(), el)).ToArray();
        }

        // Runs an action; any failure that is not yet a XamlParseException becomes one with file and line.
        void Wrap(IXmlLineInfo where, Action action)
        {
            try { action(); }
            catch (XamlParseException) { throw; }
            catch (TargetInvocationException e) when (e.InnerException is XamlParseException) { throw e.InnerException; }
            catch (Exception e)
            {
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                throw new XamlParseException(inner.Message, file, where, inner);
            }
        }

        XamlParseException Error(string message, IXmlLineInfo where) => new XamlParseException(message, file, where);

        // ---------------------------------------------------------------- elements

        // Makes the value an element stands for: a new object filled from its attributes and children, the
        // value of an x: primitive / OnPlatform, a DataTemplate factory, or a markup extension's ProvideValue.
        object Build(XElement el, Ctx ctx)
        {
            object result = null;
            Wrap(el, () => result = BuildCore(el, ctx));
            return result;
        }

        object BuildCore(XElement el, Ctx ctx)
        {
            var ns = el.Name.NamespaceName;
            var local = el.Name.LocalName;
            if (XNs.Contains(ns)) return BuildXElement(el, ctx);
            if (ns == FormsNs && local == "OnPlatform") return BuildOnPlatform(el, ctx);
            var type = ResolveType(el.Name.Namespace, local, el, TypeArguments(this, el));
            if (type == typeof(DataTemplate) && ContentElements(el).Any()) return BuildDataTemplate(el, ctx);
            if (type == typeof(Binding))
            {
                var binding = BuildBindingElement(el, ctx);
                Register(binding, el, ctx);
                return binding;
            }
            if (!el.HasElements && el.Value.Trim().Length > 0 && ContentPropertyName(type) == null && !IsCollectionType(type)
                && !el.Attributes().Any(a => !a.IsNamespaceDeclaration && !XNs.Contains(a.Name.NamespaceName)))
                return XamlConverter.Convert(el.Value.Trim(), type, null, null, n => ResolveTypeName(n, el), null);   // <Color>#FFF</Color>
            var consumed = new HashSet<string>();
            var obj = Create(type, el, ctx, consumed);
            Register(obj, el, ctx);
            Fill(obj, el, ctx.In(obj), consumed);
            if (obj is IMarkupExtension ext)
                return ext.ProvideValue(new XamlServiceProvider());
            return obj;
        }

        object BuildXElement(XElement el, Ctx ctx)
        {
            var local = el.Name.LocalName;
            if (XTypes.TryGetValue(local, out var t))
                return t == typeof(object) ? new object() : XamlConverter.Convert(el.Value, t, null, null, n => ResolveTypeName(n, el), null);
            switch (local)
            {
                case "Null": return null;
                case "Type": return ResolveTypeName(Attr(el, "TypeName"), el);
                case "Static": return ResolveStatic(Attr(el, "Member"), el);
                case "Reference": return FindName(Attr(el, "Name"), ctx, el);
            }
            // x:Array and any other x: element not handled above throws here. Xamarin.Forms builds
            // an array from <x:Array Type="..."> and its child elements.
            throw Error($"x:{local} is not supported as an element", el);
        }

        static string Attr(XElement el, string name) =>
            el.Attribute(name)?.Value ?? throw new XamlParseException($"<{el.Name.LocalName}> needs {name}=\"...\"", null, el);

        static bool IsPropertyElement(XElement el) => el.Name.LocalName.Contains('.');

        bool IsIgnorable(XName name, XElement scope)
        {
            var ns = name.NamespaceName;
            if (ns == DesignNs || ns == McNs || name.Namespace == XNamespace.Xml) return true;
            var ignorable = scope.AncestorsAndSelf().Select(e => e.Attribute(XName.Get("Ignorable", McNs))?.Value).FirstOrDefault(v => v != null);
            if (ignorable == null || ns.Length == 0) return false;
            return ignorable.Split(' ').Any(p => p.Length > 0 && scope.GetNamespaceOfPrefix(p)?.NamespaceName == ns);
        }

        IEnumerable<XElement> ContentElements(XElement el) =>
            el.Elements().Where(c => !IsPropertyElement(c) && !IsIgnorable(c.Name, el));

        object Create(Type type, XElement el, Ctx ctx, HashSet<string> consumed)
        {
            if (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null)
            {
                // A constructor parameter named by an attribute that is no settable member (ListView's CachingStrategy).
                var byAttribute = CtorFromAttributes(type, el, consumed, ctx);
                if (byAttribute != null) return byAttribute;
                return Activator.CreateInstance(type);
            }
            return CtorFromAttributes(type, el, consumed, ctx)
                   ?? throw Error($"{type.FullName} has no public parameterless constructor", el);
        }

        object CtorFromAttributes(Type type, XElement el, HashSet<string> consumed, Ctx ctx)
        {
            var attrs = el.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None && !a.Name.LocalName.Contains('.'))
                          .Where(a => { var m = FindPlain(type, a.Name.LocalName); return m == null || (m.Event == null && !CanWrite(m)); }).ToList();
            if (attrs.Count == 0) return null;
            foreach (var c in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var ps = c.GetParameters();
                if (ps.Length == 0) continue;
                var matched = ps.Select(p => attrs.FirstOrDefault(a => string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase)
                                                                     || p.ParameterType.Name.EndsWith(a.Name.LocalName, StringComparison.Ordinal))).ToList();
                if (matched.Any(m => m == null)) continue;
                var values = ps.Select((p, i) => XamlConverter.Convert(matched[i].Value, p.ParameterType, p.Member, p.Name, n => ResolveTypeName(n, el), null)).ToArray();
                foreach (var m in matched) consumed.Add(m.Name.LocalName);
                return c.Invoke(values);
            }
            return null;
        }

        void Register(object obj, XElement el, Ctx ctx)
        {
            var nameAttr = el.Attributes().FirstOrDefault(a => XNs.Contains(a.Name.NamespaceName) && a.Name.LocalName == "Name");
            if (nameAttr == null) return;
            Wrap(nameAttr, () => ctx.Names.RegisterName(nameAttr.Value, obj));
            if (obj is Element e && e.StyleId == null) e.StyleId = nameAttr.Value;
        }

        // Sets an object's Resources first (so that everything else can use them), then its attributes, then
        // its property elements, then its content.
        void Fill(object obj, XElement el, Ctx ctx, HashSet<string> consumed)
        {
            var resources = el.Elements().Where(c => IsPropertyElement(c) && c.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)).ToList();
            foreach (var r in resources) Wrap(r, () => SetPropertyElement(obj, r, ctx));
            var setter = obj is Setter;   // Value after Property
            foreach (var attr in el.Attributes().OrderBy(a => setter && a.Name.LocalName == "Value" ? 1 : 0))
            {
                if (attr.IsNamespaceDeclaration || IsIgnorable(attr.Name, el)) continue;
                if (consumed != null && attr.Name.Namespace == XNamespace.None && consumed.Contains(attr.Name.LocalName)) continue;
                if (XNs.Contains(attr.Name.NamespaceName))
                {
                    switch (attr.Name.LocalName)
                    {
                        case "Name": case "Key": case "Class": case "FieldModifier": case "ClassModifier": case "TypeArguments":
                        case "DataType": case "Uid": case "Subclass":
                            continue;
                        // x:Arguments, x:FactoryMethod and any other x: attribute not listed above
                        // throw here. Xamarin.Forms uses x:Arguments and x:FactoryMethod to choose
                        // a constructor or a static factory method for the element.
                        default: throw Error($"x:{attr.Name.LocalName} is not supported", attr);
                    }
                }
                Wrap(attr, () => SetAttribute(obj, el, attr, ctx));
            }
            var content = new List<XElement>();
            foreach (var child in el.Elements())
            {
                if (IsIgnorable(child.Name, el) || resources.Contains(child)) continue;
                if (IsPropertyElement(child)) Wrap(child, () => SetPropertyElement(obj, child, ctx));
                else content.Add(child);
            }
            var text = string.Concat(el.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            if (content.Count > 0 || text.Length > 0) SetContent(obj, el, content, text, ctx);
        }

        void SetAttribute(object obj, XElement el, XAttribute attr, Ctx ctx)
        {
            var ns = attr.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace() : attr.Name.Namespace;
            var m = ResolveMember(obj, ns, attr.Name.LocalName, el, attr);
            if (m.Event != null) { ConnectEvent(obj, m.Event, attr.Value, attr); return; }
            var value = Evaluate(attr.Value, el, ctx, obj, m, attr);
            if (value != Skip) Assign(obj, m, value, el, attr);
        }

        // An attribute's text: a markup extension's value, "{}"-escaped text, or the text itself.
        object Evaluate(string text, XElement el, Ctx ctx, object target, Member m, IXmlLineInfo where)
        {
            if (MarkupParser.IsMarkup(text))
            {
                MarkupNode node;
                try { node = MarkupParser.Parse(text); }
                catch (FormatException e) { throw Error($"cannot parse the markup extension {text}: {e.Message}", where); }
                return EvalMarkup(node, el, ctx, target, m, where);
            }
            return text.StartsWith("{}", StringComparison.Ordinal) ? text.Substring(2) : text;
        }

        void SetPropertyElement(object obj, XElement pel, Ctx ctx)
        {
            var m = ResolveMember(obj, pel.Name.Namespace, pel.Name.LocalName, pel, pel);
            if (m.Event != null) throw Error($"{pel.Name.LocalName} is an event, not a property", pel);
            var children = pel.Elements().Where(c => !IsIgnorable(c.Name, pel)).ToList();
            if (children.Count == 0)
            {
                var text = pel.Value.Trim();
                if (text.Length > 0) Assign(obj, m, text, pel, pel);
                return;
            }
            AssignChildren(obj, m, children, ctx);
        }

        void SetContent(object obj, XElement el, List<XElement> content, string text, Ctx ctx)
        {
            var cp = ContentPropertyName(obj.GetType());
            if (cp != null)
            {
                var m = FindPlain(obj.GetType(), cp) ?? throw Error($"{obj.GetType().FullName} has no content property {cp}", el);
                if (content.Count > 0) AssignChildren(obj, m, content, ctx.In(obj));
                else Assign(obj, m, text, el, el);
                return;
            }
            if (content.Count > 0 && IsCollection(obj))
            {
                foreach (var child in content)
                {
                    var value = Build(child, ctx.In(obj));
                    if (value != Skip) Wrap(child, () => AddTo(obj, value, child));
                }
                return;
            }
            throw Error($"cannot set the content of {obj.GetType().FullName}: it has no ContentPropertyAttribute", content.Count > 0 ? (IXmlLineInfo)content[0] : el);
        }

        static string ContentPropertyName(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var a = t.GetCustomAttributes(typeof(ContentPropertyAttribute), false).OfType<ContentPropertyAttribute>().FirstOrDefault();
                if (a != null) return a.Name;
            }
            return null;
        }

        // Child elements of a property element or of the content: set the property, or add to the
        // collection it holds (Children, GestureRecognizers, Spans, Resources, RowDefinitions...).
        void AssignChildren(object obj, Member m, List<XElement> children, Ctx ctx)
        {
            bool collectionType = IsCollectionType(m.Type);
            foreach (var child in children)
            {
                var value = Build(child, ctx);
                if (value == Skip) continue;
                Wrap(child, () =>
                {
                    bool add = collectionType && !(children.Count == 1 && value != null && m.Type.IsInstanceOfType(value) && CanWrite(m)
                                                  && !(value is BindingBase));
                    if (!add) { Assign(obj, m, value, child, child); return; }
                    var current = GetCurrent(obj, m);
                    if (current == null)
                    {
                        if (!CanWrite(m) || m.Type.IsInterface || m.Type.IsAbstract) throw Error($"{m.Name} is null: nothing to add {value?.GetType().Name} to", child);
                        current = Activator.CreateInstance(m.Type);
                        Assign(obj, m, current, child, child);
                    }
                    AddTo(current, value, child);
                });
            }
        }

        static bool CanWrite(Member m) => m.Bindable != null || m.AttachedSetter != null || (m.Property != null && m.Property.CanWrite && m.Property.GetSetMethod() != null);

        static object GetCurrent(object obj, Member m)
        {
            if (m.Property != null) return m.Property.GetValue(obj);
            if (m.Bindable != null && obj is BindableObject bo) return bo.GetValue(m.Bindable);
            return null;
        }

        static bool IsCollectionType(Type t) =>
            t != null && t != typeof(string) && typeof(IEnumerable).IsAssignableFrom(t)
            && (typeof(IDictionary<string, object>).IsAssignableFrom(t) || AddMethods(t).Any());

        static bool IsCollection(object o) => o != null && IsCollectionType(o.GetType());

        static IEnumerable<MethodInfo> AddMethods(Type t)
        {
            var types = t.IsInterface ? new[] { t }.Concat(t.GetInterfaces()) : new[] { t };
            return types.SelectMany(x => x.GetMethods(BindingFlags.Public | BindingFlags.Instance)).Where(x => x.Name == "Add" && x.GetParameters().Length == 1);
        }

        void AddTo(object collection, object value, XElement child)
        {
            if (collection is IDictionary<string, object> dict)
            {
                if (value is IDictionary<string, object> more && !child.Attributes().Any(a => XNs.Contains(a.Name.NamespaceName) && a.Name.LocalName == "Key"))
                {
                    foreach (var kv in more) dict[kv.Key] = kv.Value;   // <X.Resources><ResourceDictionary>..</ResourceDictionary> into a get-only Resources
                    return;
                }
                var key = child.Attributes().FirstOrDefault(a => XNs.Contains(a.Name.NamespaceName) && a.Name.LocalName == "Key")?.Value;
                if (key == null)
                {
                    var add = AddMethods(collection.GetType()).FirstOrDefault(x => x.GetParameters()[0].ParameterType.IsInstanceOfType(value) && x.GetParameters()[0].ParameterType != typeof(KeyValuePair<string, object>));
                    if (add != null) { add.Invoke(collection, new[] { value }); return; }
                    key = (value as Style)?.TargetType.FullName ?? throw Error($"a resource needs x:Key", child);
                }
                dict[key] = value;
                return;
            }
            var method = AddMethods(collection.GetType()).FirstOrDefault(x => value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (method == null) throw Error($"cannot add {value?.GetType().FullName ?? "null"} to {collection.GetType().FullName}", child);
            method.Invoke(collection, new[] { value });
        }

        // ---------------------------------------------------------------- members and assignment

        Member ResolveMember(object target, XNamespace ns, string localName, XElement scope, IXmlLineInfo where)
        {
            var type = target.GetType();
            int dot = localName.LastIndexOf('.');
            if (dot < 0)
                return FindPlain(type, localName) ?? throw Error($"No property, bindable property, or event found for '{localName}' on {type.FullName}", where);
            var ownerName = localName.Substring(0, dot);
            var name = localName.Substring(dot + 1);
            var owner = ResolveType(ns, ownerName, scope, null);
            if (owner.IsInstanceOfType(target))
            {
                var plain = FindPlain(type, name);
                if (plain != null) return plain;
            }
            var field = owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            var getter = owner.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (field != null && typeof(BindableProperty).IsAssignableFrom(field.FieldType) && target is BindableObject)
            {
                var bp = (BindableProperty)field.GetValue(null);
                return new Member { Name = localName, Bindable = bp, Type = getter?.ReturnType ?? bp.ReturnType, ConverterSource = getter };
            }
            var setter = owner.GetMethod("Set" + name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (setter != null && setter.GetParameters().Length == 2)
                return new Member { Name = localName, AttachedSetter = setter, Type = setter.GetParameters()[1].ParameterType, ConverterSource = getter };
            throw Error($"No property, bindable property, or event found for '{localName}'", where);
        }

        static readonly ConcurrentDictionary<(Type, string), Member> members = new ConcurrentDictionary<(Type, string), Member>();

        static Member FindPlain(Type type, string name) => members.GetOrAdd((type, name), key =>
        {
            var (t, n) = key;
            var ev = t.GetEvent(n, BindingFlags.Public | BindingFlags.Instance);
            if (ev != null) return new Member { Name = n, Event = ev };
            PropertyInfo prop = null;
            for (var x = t; x != null && prop == null; x = x.BaseType)
                prop = x.GetProperty(n, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (prop != null && prop.GetIndexParameters().Length > 0) prop = null;
            var field = t.GetField(n + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            var bp = field != null && typeof(BindableProperty).IsAssignableFrom(field.FieldType) && typeof(BindableObject).IsAssignableFrom(t)
                ? (BindableProperty)field.GetValue(null) : null;
            if (prop == null && bp == null) return null;
            return new Member { Name = n, Property = prop, Bindable = bp, Type = prop?.PropertyType ?? bp.ReturnType, ConverterSource = prop };
        });

        void Assign(object obj, Member m, object value, XElement scope, IXmlLineInfo where)
        {
            if (value is BindingBase binding && m.Bindable != null && obj is BindableObject bindable)
            {
                bindable.SetBinding(m.Bindable, binding);
                return;
            }
            var type = m.Type;
            if (value is string s && type != typeof(string))
            {
                MemberInfo source = m.ConverterSource;
                string name = m.Name;
                if (type == typeof(object) && m.Name == "Value" && (obj as Setter)?.Property is BindableProperty setterProperty)
                {
                    // <Setter Property="TextColor" Value="#333333"/>: converted as the property it sets
                    type = setterProperty.ReturnType;
                    name = setterProperty.PropertyName;
                    source = setterProperty.DeclaringType?.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                }
                try { value = XamlConverter.Convert(s, type, source, name, n => ResolveTypeName(n, scope), () => StyleTarget(scope)); }
                catch (Exception e) when (!(e is XamlParseException))
                {
                    var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    throw Error($"cannot convert \"{s}\" into {type.FullName} for {m.Name}: {inner.Message}", where);
                }
            }
            else if (value != null && type != null && !type.IsInstanceOfType(value))
                value = Coerce(value, type, m, where);

            if (m.AttachedSetter != null) { m.AttachedSetter.Invoke(null, new[] { obj, value }); return; }
            if (m.Bindable != null && obj is BindableObject bo) { bo.SetValue(m.Bindable, value); return; }
            if (m.Property != null && m.Property.CanWrite && m.Property.GetSetMethod() != null) { m.Property.SetValue(obj, value); return; }
            var current = m.Property?.GetValue(obj);
            if (current != null && IsCollection(current) && value is IEnumerable items && !(value is string))
            {
                foreach (var item in items) AddTo(current, item, scope);
                return;
            }
            throw Error($"{m.Name} of {obj.GetType().FullName} is read-only", where);
        }

        // A non-string value of another type: an implicit conversion, or a numeric change (x:Int32 -> double), as bindings convert.
        object Coerce(object value, Type type, Member m, IXmlLineInfo where) =>
            BindingConvert.TryConvert(value, type, out var converted) ? converted
                : throw Error($"cannot assign a {value.GetType().FullName} to {m.Name} ({type.FullName})", where);

        Type StyleTarget(XElement scope)
        {
            var style = scope?.AncestorsAndSelf().FirstOrDefault(e => e.Attribute("TargetType") != null);
            var target = style?.Attribute("TargetType").Value;
            if (target == null) return null;
            if (MarkupParser.IsMarkup(target))
            {
                var node = MarkupParser.Parse(target);
                var arg = node.Args.FirstOrDefault().Value as string;
                return arg == null ? null : ResolveTypeName(arg, style);
            }
            return ResolveTypeName(target, style);
        }

        // ---------------------------------------------------------------- events

        void ConnectEvent(object target, EventInfo ev, string handler, IXmlLineInfo where)
        {
            var methods = new List<MethodInfo>();
            for (var t = root.GetType(); t != null; t = t.BaseType)
                methods.AddRange(t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                                  .Where(x => x.Name == handler));
            if (methods.Count == 0)
                throw Error($"No method {handler} found on type {root.GetType().FullName} for event {ev.Name}", where);
            foreach (var mi in methods)
            {
                var del = Delegate.CreateDelegate(ev.EventHandlerType, mi.IsStatic ? null : root, mi, false);
                if (del != null) { ev.AddEventHandler(target, del); return; }
            }
            var invoke = ev.EventHandlerType.GetMethod("Invoke");
            string Sig(MethodInfo x) => $"{x.ReturnType.Name} ({string.Join(", ", x.GetParameters().Select(p => p.ParameterType.Name))})";
            throw Error($"Signature (return type and parameter types) of handler {root.GetType().FullName}.{handler}: {Sig(methods[0])} does not fit event {target.GetType().Name}.{ev.Name}: {Sig(invoke)}", where);
        }

        // ---------------------------------------------------------------- markup extensions

        object EvalMarkup(MarkupNode node, XElement scope, Ctx ctx, object target, Member m, IXmlLineInfo where)
        {
            var ns = node.Prefix.Length == 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(node.Prefix);
            if (ns == null) throw Error($"undeclared xmlns prefix '{node.Prefix}' in {{{node.FullName}}}", where);
            object Arg(string name, bool positional = true)
            {
                var a = node.Args.FirstOrDefault(x => x.Key == name);
                if (a.Value == null && positional) a = node.Args.FirstOrDefault(x => x.Key == null);
                return a.Value is MarkupNode inner ? EvalMarkup(inner, scope, ctx, target, m, where) : a.Value;
            }
            if (XNs.Contains(ns.NamespaceName))
            {
                switch (node.Name)
                {
                    case "Null": return null;
                    case "Static": return ResolveStatic(Arg("Member") as string, scope);
                    case "Type": return ResolveTypeName(Arg("TypeName") as string, scope);
                    case "Reference": return FindName(Arg("Name") as string, ctx, where);
                }
                throw Error($"{{x:{node.Name}}} is not supported", where);
            }
            if (ns.NamespaceName == FormsNs)
            {
                switch (node.Name)
                {
                    case "Binding":
                        return MakeBinding(node.Args.Select(a => new KeyValuePair<string, object>(a.Key ?? "Path",
                            a.Value is MarkupNode inner ? EvalMarkup(inner, scope, ctx, target, m, where) : a.Value)), scope, where);
                    case "StaticResource":
                        return FindResource(Arg("Key") as string, ctx, where);
                }
            }
            var type = TryResolveType(ns, node.Name + "Extension", scope) ?? TryResolveType(ns, node.Name, scope)
                       ?? throw Error($"Type {node.Name} not found in xmlns {ns.NamespaceName} for {{{node.FullName}}}", where);
            if (!typeof(IMarkupExtension).IsAssignableFrom(type))
                throw Error($"{{{node.FullName}}}: {type.FullName} is not a markup extension (it does not implement IMarkupExtension)", where);
            var ext = Activator.CreateInstance(type);
            foreach (var a in node.Args)
            {
                var name = a.Key ?? ContentPropertyName(type) ?? throw Error($"{{{node.FullName}}}: {type.Name} takes no positional argument", where);
                var member = FindPlain(type, name) ?? throw Error($"{type.FullName} has no property {name}", where);
                var value = a.Value is MarkupNode inner ? EvalMarkup(inner, scope, ctx, ext, member, where) : a.Value;
                if (value != Skip) Assign(ext, member, value, scope, where);
            }
            // As with extensions built from elements, the provider here answers every GetService
            // call with null. Xamarin.Forms supplies IProvideValueTarget, IXamlTypeResolver and
            // other services at this point.
            return ((IMarkupExtension)ext).ProvideValue(new XamlServiceProvider());
        }

        // {Binding path, Mode=..., Converter=..., ConverterParameter=..., StringFormat=..., Source=...} or <Binding .../>.
        Binding MakeBinding(IEnumerable<KeyValuePair<string, object>> args, XElement scope, IXmlLineInfo where)
        {
            string path = ".", format = null;
            var mode = BindingMode.Default;
            IValueConverter converter = null;
            object parameter = null, source = null;
            var rest = new List<KeyValuePair<string, object>>();
            foreach (var a in args)
            {
                switch (a.Key)
                {
                    case "Path": path = (string)a.Value; break;
                    case "Mode": mode = a.Value is string ms ? (BindingMode)Enum.Parse(typeof(BindingMode), ms, true) : (BindingMode)a.Value; break;
                    case "Converter":
                        converter = a.Value as IValueConverter
                                    ?? throw Error($"Converter: {a.Value?.GetType().FullName ?? "null"} is not an IValueConverter", where);
                        break;
                    case "ConverterParameter": parameter = a.Value; break;
                    case "StringFormat": format = (string)a.Value; break;
                    case "Source": source = a.Value; break;
                    default: rest.Add(a); break;
                }
            }
            var binding = new Binding(path, mode, converter, parameter, format, source);
            foreach (var a in rest)
            {
                var member = FindPlain(typeof(Binding), a.Key) ?? throw Error($"Binding has no property {a.Key}", where);
                Assign(binding, member, a.Value, scope, where);
            }
            return binding;
        }

        object BuildBindingElement(XElement el, Ctx ctx)
        {
            var args = new List<KeyValuePair<string, object>>();
            foreach (var a in el.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None))
                args.Add(new KeyValuePair<string, object>(a.Name.LocalName, Evaluate(a.Value, el, ctx, null, null, a)));
            foreach (var p in el.Elements().Where(IsPropertyElement))
            {
                var name = p.Name.LocalName.Substring(p.Name.LocalName.LastIndexOf('.') + 1);
                var child = p.Elements().FirstOrDefault();
                args.Add(new KeyValuePair<string, object>(name, child != null ? Build(child, ctx) : p.Value.Trim()));
            }
            if (ContentElements(el).Any()) throw Error("<Binding> takes no content", el);
            return MakeBinding(args, el, el);
        }

        object FindResource(string key, Ctx ctx, IXmlLineInfo where)
        {
            if (key == null) throw Error("{StaticResource} needs a key", where);
            for (var c = ctx.Parents; c != null; c = c.Up)
                if (TryResource(c.Value, key, out var v)) return v;
            for (var e = (root as Element)?.Parent; e != null; e = e.Parent)
                if (TryResource(e, key, out var v)) return v;
            var app = Application.Current;
            if (app != null && TryResource(app, key, out var appValue)) return appValue;
            throw Error($"StaticResource not found for key {key}", where);
        }

        static bool TryResource(object holder, string key, out object value)
        {
            value = null;
            IDictionary<string, object> dict = holder as IDictionary<string, object>;
            if (dict == null && holder is VisualElement ve) dict = ve.Resources;
            if (dict == null && holder is Application app) dict = app.Resources;
            return dict != null && dict.TryGetValue(key, out value);
        }

        object FindName(string name, Ctx ctx, IXmlLineInfo where)
        {
            if (name == null) throw Error("{x:Reference} needs a name", where);
            // Only the current name scope is searched. Inside a DataTemplate that scope is the
            // template's fresh one, so a page-level name such as {x:Reference Page} throws here.
            // Xamarin.Forms also searches the enclosing name scopes, which lets a template refer
            // to the page.
            var found = ctx.Names.FindByName(name);
            if (found != null) return found;
            throw Error($"Can not find the object referenced by `{name}`", where);
        }

        object ResolveStatic(string member, XElement scope)
        {
            if (member == null) throw Error("{x:Static} needs a member", scope);
            int dot = member.LastIndexOf('.');
            if (dot < 0) throw Error($"{{x:Static {member}}}: write Type.Member", scope);
            var type = ResolveTypeName(member.Substring(0, dot), scope);
            var name = member.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var f = type.GetField(name, flags);
            if (f != null) return f.GetValue(null);
            var p = type.GetProperty(name, flags);
            if (p != null) return p.GetValue(null);
            throw Error($"{{x:Static {member}}}: {type.FullName} has no static field or property {name}", scope);
        }

        // ---------------------------------------------------------------- OnPlatform and DataTemplate

        // <OnPlatform x:TypeArguments="Thickness" iOS="0,20,0,0" Android="0"/>, <OnPlatform.Android>..</OnPlatform.Android>
        // or <On Platform="Android, iOS" Value="..."/>: the value for Device.RuntimePlatform (else Default).
        object BuildOnPlatform(XElement el, Ctx ctx)
        {
            var wanted = Device.RuntimePlatform;
            var typeArgs = TypeArguments(this, el);
            var type = typeArgs?.FirstOrDefault();
            object chosen = Skip, fallback = Skip;
            void Offer(string key, Func<object> value)
            {
                if (key == wanted) chosen = value();
                else if (key == "Default" && fallback == Skip) fallback = value();
            }
            foreach (var a in el.Attributes())
            {
                if (a.IsNamespaceDeclaration || XNs.Contains(a.Name.NamespaceName) || IsIgnorable(a.Name, el)) continue;
                if (!Platforms.Contains(a.Name.LocalName))
                    throw Error($"OnPlatform has no platform {a.Name.LocalName}", a);
                Offer(a.Name.LocalName, () => Evaluate(a.Value, el, ctx, null, null, a));
            }
            foreach (var child in el.Elements())
            {
                if (IsPropertyElement(child))
                {
                    var key = child.Name.LocalName.Substring(child.Name.LocalName.IndexOf('.') + 1);
                    Offer(key, () => child.HasElements ? Build(child.Elements().First(), ctx) : child.Value.Trim());
                }
                else if (child.Name.LocalName == "On")
                {
                    var platforms = Attr(child, "Platform").Split(',').Select(p => p.Trim());
                    Func<object> value = () =>
                    {
                        var va = child.Attribute("Value");
                        if (va != null) return Evaluate(va.Value, child, ctx, null, null, va);
                        var pe = child.Elements().FirstOrDefault(x => x.Name.LocalName == "On.Value");
                        var inner = pe?.Elements().FirstOrDefault() ?? child.Elements().FirstOrDefault(x => !IsPropertyElement(x));
                        if (inner != null) return Build(inner, ctx);
                        if (pe != null) return pe.Value.Trim();
                        throw Error("<On> needs a Value", child);
                    };
                    foreach (var p in platforms) Offer(p, value);
                }
                else throw Error($"<{child.Name.LocalName}> is not allowed inside <{el.Name.LocalName}>", child);
            }
            var result = chosen != Skip ? chosen : fallback;
            if (result == Skip) return type == null ? Skip : (type.IsValueType ? Activator.CreateInstance(type) : null);
            if (result is string s && type != null)
                return XamlConverter.Convert(s, type, null, null, n => ResolveTypeName(n, el), null);
            return result;
        }

        // <DataTemplate><ViewCell>...</ViewCell></DataTemplate>: a factory that builds the content anew each
        // time, with its own name scope (x:Name inside belongs to the template, not the page).
        object BuildDataTemplate(XElement el, Ctx ctx)
        {
            var content = ContentElements(el).ToList();
            if (content.Count > 1) throw Error("a DataTemplate holds one element", content[1]);
            var body = content[0];
            var parents = ctx.Parents;
            return new DataTemplate(() =>
            {
                var names = new NameScope();
                var made = Build(body, new Ctx { Names = names, Parents = parents });
                if (made is BindableObject bo) NameScope.SetNameScope(bo, names);
                return made;
            });
        }

        // ---------------------------------------------------------------- types

        static readonly ConcurrentDictionary<string, Type> typeCache = new ConcurrentDictionary<string, Type>();
        static int scannedBaseDirectory;

        Type ResolveType(XNamespace ns, string name, XElement scope, Type[] typeArgs)
        {
            var t = TryResolveType(ns, name, scope, typeArgs) ?? TryResolveType(ns, name + "Extension", scope, typeArgs);
            if (t != null) return t;
            throw Error($"Type {name} not found in xmlns {ns.NamespaceName}", scope);
        }

        Type TryResolveType(XNamespace ns, string name, XElement scope, Type[] typeArgs = null)
        {
            var uri = ns.NamespaceName.Length == 0 ? scope.GetDefaultNamespace().NamespaceName : ns.NamespaceName;
            if (XNs.Contains(uri)) return XTypes.TryGetValue(name, out var xt) ? xt : null;
            string[] clrNamespaces;
            string assembly = null;
            // Only the Forms URI, clr-namespace: and using: namespaces resolve, and any other
            // xmlns URI throws. Xamarin.Forms also maps URIs that assemblies declare with
            // XmlnsDefinitionAttribute.
            if (uri == FormsNs) clrNamespaces = new[] { "Xamarin.Forms", "Xamarin.Forms.Xaml" };
            else if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal) || uri.StartsWith("using:", StringComparison.Ordinal))
            {
                var parts = uri.Substring(uri.IndexOf(':') + 1).Split(';');
                clrNamespaces = new[] { parts[0].Trim() };
                var asm = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly=", StringComparison.Ordinal));
                assembly = asm?.Substring("assembly=".Length);
            }
            else throw Error($"unknown xmlns {uri}", scope);
            var clrName = typeArgs != null && typeArgs.Length > 0 ? name + "`" + typeArgs.Length : name;
            foreach (var n in clrNamespaces)
            {
                var t = FindClrType(n + "." + clrName, assembly);
                if (t != null) return typeArgs != null && typeArgs.Length > 0 ? t.MakeGenericType(typeArgs) : t;
            }
            return null;
        }

        // "Thickness", "x:Double", "local:Foo" -> the type, as in x:TypeArguments / TargetType / x:Static.
        Type ResolveTypeName(string qualified, XElement scope)
        {
            if (string.IsNullOrEmpty(qualified)) throw Error("a type name is missing", scope);
            int colon = qualified.IndexOf(':');
            var ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            if (ns == null) throw Error($"undeclared xmlns prefix in {qualified}", scope);
            return ResolveType(ns, colon < 0 ? qualified : qualified.Substring(colon + 1), scope, null);
        }

        Type FindClrType(string fullName, string assemblyHint)
        {
            if (typeCache.TryGetValue(fullName, out var cached)) return cached;
            Type found = Search(fullName);
            if (found == null && assemblyHint != null)
            {
                try { found = Assembly.Load(new AssemblyName(assemblyHint)).GetType(fullName, false); } catch { }
            }
            if (found == null && System.Threading.Interlocked.Exchange(ref scannedBaseDirectory, 1) == 0)
            {
                var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name), StringComparer.OrdinalIgnoreCase);
                foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    if (loaded.Contains(Path.GetFileNameWithoutExtension(dll))) continue;
                    try { Assembly.Load(AssemblyName.GetAssemblyName(dll)); } catch { }
                }
                found = Search(fullName);
            }
            if (found != null) typeCache[fullName] = found;
            return found;
        }

        Type Search(string fullName)
        {
            var first = root.GetType().Assembly;
            var t = first.GetType(fullName, false);
            if (t != null) return t;
            foreach (var r in first.GetReferencedAssemblies())
            {
                try { t = Assembly.Load(r).GetType(fullName, false); } catch { }
                if (t != null) return t;
            }
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                t = a.GetType(fullName, false);
                if (t != null) return t;
            }
            return null;
        }

        sealed class LineInfo : IXmlLineInfo
        {
            public LineInfo(int line, int position) { LineNumber = line; LinePosition = position; }
            public int LineNumber { get; }
            public int LinePosition { get; }
            public bool HasLineInfo() => true;
        }
    }
}
