// Stand-in for Xamarin.Forms' XAML build step (XamlG): the MSBuild task Xamarin.Forms.targets compiles
// inline (RoslynCodeTaskFactory). Not part of Xamarin.Forms.Core (hence .csx, not .cs).
// For each .xaml with x:Class whose class is declared partial by a Compile item that has no
// InitializeComponent of its own, it writes "<x:Class>.xaml.g.cs" (a field per x:Name outside templates and
// InitializeComponent(), which loads the embedded XAML at run time) and returns the .xaml as an
// EmbeddedResource named "<x:Class>.xaml".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class EllavioXamlG : Task
{
    const string FormsNs = "http://xamarin.com/schemas/2014/forms";
    static readonly string[] XNs = { "http://schemas.microsoft.com/winfx/2009/xaml", "http://schemas.microsoft.com/winfx/2006/xaml" };
    static readonly HashSet<string> Keywords = new HashSet<string>(("abstract as base bool break byte case catch char checked class const continue decimal default delegate do double else enum event explicit extern false finally fixed float for foreach goto if implicit in int interface internal is lock long namespace new null object operator out override params private protected public readonly ref return sbyte sealed short sizeof stackalloc static string struct switch this throw true try typeof uint ulong unchecked unsafe ushort using virtual void volatile while").Split(' '));

    [Required] public ITaskItem[] XamlFiles { get; set; }
    public ITaskItem[] CompileFiles { get; set; }
    [Required] public string OutputDirectory { get; set; }
    [Output] public ITaskItem[] GeneratedFiles { get; set; }
    [Output] public ITaskItem[] EmbeddedXaml { get; set; }

    sealed class Source { public string Path, Text; }
    sealed class Candidate { public string Path; public XDocument Doc; public string Class; public List<Source> Declaring; public bool NoBase; }

    public override bool Execute()
    {
        var sources = (CompileFiles ?? new ITaskItem[0]).Select(i => i.GetMetadata("FullPath")).Distinct(StringComparer.Ordinal)
            .Where(File.Exists).Select(p => new Source { Path = p, Text = StripComments(File.ReadAllText(p)) }).ToList();
        var byClass = new Dictionary<string, List<Candidate>>();
        foreach (var item in XamlFiles)
        {
            var path = item.GetMetadata("FullPath");
            XDocument doc;
            try { doc = XDocument.Load(path, LoadOptions.SetLineInfo); }
            catch (XmlException e) { Log.LogError(null, "XAML", null, path, e.LineNumber, e.LinePosition, 0, 0, e.Message); continue; }
            var cls = doc.Root.Attributes().FirstOrDefault(a => XNs.Contains(a.Name.NamespaceName) && a.Name.LocalName == "Class")?.Value;
            if (string.IsNullOrWhiteSpace(cls)) continue;
            int dot = cls.LastIndexOf('.');
            string ns = dot < 0 ? null : cls.Substring(0, dot), name = cls.Substring(dot + 1);
            var decl = new Regex(@"((?:\b(?:public|internal|private|protected|sealed|abstract|static|partial|unsafe|new)\s+)*)class\s+" + Regex.Escape(name) + @"\b");
            var nsDecl = ns == null ? null : new Regex(@"\bnamespace\s+" + Regex.Escape(ns) + @"\s*[{;]");
            var declaring = sources.Where(s => (nsDecl == null || nsDecl.IsMatch(s.Text)) && decl.IsMatch(s.Text)).ToList();
            if (declaring.Count == 0) { Log.LogMessage(MessageImportance.Low, $"XamlG: {path}: no Compile item declares {cls}"); continue; }
            if (declaring.Any(s => decl.Matches(s.Text).Cast<Match>().Any(m => !m.Groups[1].Value.Contains("partial"))))
            { Log.LogMessage(MessageImportance.Low, $"XamlG: {path}: {cls} is not partial"); continue; }
            if (declaring.Any(s => decl.Matches(s.Text).Cast<Match>().Any(m => Regex.IsMatch(Body(s.Text, m.Index + m.Length), @"\bvoid\s+InitializeComponent\s*\("))))
            { Log.LogMessage(MessageImportance.Low, $"XamlG: {path}: {cls} defines InitializeComponent itself"); continue; }
            if (!byClass.TryGetValue(cls, out var list)) byClass[cls] = list = new List<Candidate>();
            // As XamlG does, the generated part names the root element's type as the base when no part names one.
            bool noBase = declaring.All(s => decl.Matches(s.Text).Cast<Match>().All(m => !Regex.IsMatch(s.Text.Substring(m.Index + m.Length), @"^\s*:")));
            list.Add(new Candidate { Path = path, Doc = doc, Class = cls, Declaring = declaring, NoBase = noBase });
        }

        Directory.CreateDirectory(OutputDirectory);
        var generated = new List<ITaskItem>();
        var embedded = new List<ITaskItem>();
        foreach (var list in byClass.Values)
        {
            // Two XAML files for one class: take the one beside its code-behind.
            var c = list.OrderBy(x => x.Declaring.Any(s => s.Path == x.Path + ".cs") ? 0
                                      : x.Declaring.Any(s => Path.GetDirectoryName(s.Path) == Path.GetDirectoryName(x.Path)) ? 1 : 2).First();
            var code = Generate(c);
            if (code == null) continue;
            var outPath = Path.Combine(OutputDirectory, c.Class + ".xaml.g.cs");
            if (!File.Exists(outPath) || File.ReadAllText(outPath) != code) File.WriteAllText(outPath, code);
            generated.Add(new TaskItem(outPath));
            var res = new TaskItem(c.Path);
            res.SetMetadata("LogicalName", c.Class + ".xaml");
            res.SetMetadata("WithCulture", "false");
            res.SetMetadata("Type", "Non-Resx");
            embedded.Add(res);
        }
        GeneratedFiles = generated.ToArray();
        EmbeddedXaml = embedded.ToArray();
        return !Log.HasLoggedErrors;
    }

    string Generate(Candidate c)
    {
        int dot = c.Class.LastIndexOf('.');
        string ns = dot < 0 ? null : c.Class.Substring(0, dot), name = c.Class.Substring(dot + 1);
        var fields = new List<KeyValuePair<string, string>>();
        foreach (var el in Named(c.Doc.Root))
        {
            var xname = el.Attributes().First(a => XNs.Contains(a.Name.NamespaceName) && a.Name.LocalName == "Name").Value;
            var li = (IXmlLineInfo)el;
            if (fields.Any(f => f.Key == xname))
            {
                Log.LogError(null, "XAML", null, c.Path, li.LineNumber, li.LinePosition, 0, 0, $"x:Name \"{xname}\" is used twice in {c.Class}");
                return null;
            }
            fields.Add(new KeyValuePair<string, string>(xname, ClrType(el, el.Name.Namespace, el.Name.LocalName)));
        }
        var sb = new StringBuilder();
        sb.AppendLine("// <auto-generated/> Stand-in for Xamarin.Forms' XAML build step, from " + c.Path);
        sb.AppendLine("#pragma warning disable");
        if (ns != null) sb.AppendLine("namespace " + ns).AppendLine("{");
        sb.AppendLine("    partial class " + name + (c.NoBase ? " : " + ClrType(c.Doc.Root, c.Doc.Root.Name.Namespace, c.Doc.Root.Name.LocalName) : "")).AppendLine("    {");
        foreach (var f in fields) sb.AppendLine($"        private {f.Value} {Identifier(f.Key)};");
        sb.AppendLine("        private void InitializeComponent()").AppendLine("        {");
        sb.AppendLine($"            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof({name}));");
        foreach (var f in fields)
            sb.AppendLine($"            this.{Identifier(f.Key)} = global::Xamarin.Forms.NameScopeExtensions.FindByName<{f.Value}>(this, \"{f.Key}\");");
        sb.AppendLine("        }").AppendLine("    }");
        if (ns != null) sb.AppendLine("}");
        return sb.ToString();
    }

    // Elements with x:Name, not looking inside templates (their names belong to each made copy).
    static IEnumerable<XElement> Named(XElement el)
    {
        if (el.Attributes().Any(a => XNs.Contains(a.Name.NamespaceName) && a.Name.LocalName == "Name")) yield return el;
        if (el.Name.NamespaceName == FormsNs && (el.Name.LocalName == "DataTemplate" || el.Name.LocalName == "ControlTemplate")) yield break;
        foreach (var child in el.Elements())
            foreach (var n in Named(child)) yield return n;
    }

    static string ClrType(XElement scope, XNamespace ns, string local)
    {
        var uri = ns.NamespaceName;
        string clrNs;
        if (uri == FormsNs) clrNs = "Xamarin.Forms";
        else if (XNs.Contains(uri)) return local == "Object" ? "global::System.Object" : "global::System." + local;
        else if (uri.StartsWith("clr-namespace:") || uri.StartsWith("using:")) clrNs = uri.Substring(uri.IndexOf(':') + 1).Split(';')[0].Trim();
        else return "global::System.Object";
        var args = scope.Attributes().FirstOrDefault(a => XNs.Contains(a.Name.NamespaceName) && a.Name.LocalName == "TypeArguments")?.Value;
        var generic = args == null ? "" : "<" + string.Join(", ", args.Split(',').Select(a =>
        {
            var t = a.Trim();
            int colon = t.IndexOf(':');
            var ns = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(t.Substring(0, colon));
            return ClrType(scope, ns ?? XNamespace.None, colon < 0 ? t : t.Substring(colon + 1));
        })) + ">";
        return "global::" + clrNs + "." + local + generic;
    }

    static string Identifier(string name) => Keywords.Contains(name) ? "@" + name : name;

    // Drops comments and the contents of string and char literals, so that commented-out code does not
    // count and braces inside strings do not upset brace matching.
    static string StripComments(string text)
    {
        var sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            char ch = text[i];
            if (ch == '"' || ch == '\'')
            {
                bool verbatim = ch == '"' && i > 0 && (text[i - 1] == '@' || (text[i - 1] == '$' && i > 1 && text[i - 2] == '@'));
                sb.Append(ch);
                for (i++; i < text.Length; i++)
                {
                    if (!verbatim && text[i] == '\\' && i + 1 < text.Length) { i++; continue; }
                    if (text[i] == ch)
                    {
                        if (verbatim && i + 1 < text.Length && text[i + 1] == '"') { i++; continue; }
                        sb.Append(ch);
                        break;
                    }
                    if (text[i] == '\n') { sb.Append('\n'); if (!verbatim) break; }
                }
                continue;
            }
            if (ch == '/' && i + 1 < text.Length && text[i + 1] == '/') { while (i < text.Length && text[i] != '\n') i++; sb.Append('\n'); continue; }
            if (ch == '/' && i + 1 < text.Length && text[i + 1] == '*')
            {
                i += 2;
                while (i + 1 < text.Length && !(text[i] == '*' && text[i + 1] == '/')) { if (text[i] == '\n') sb.Append('\n'); i++; }
                i++;
                continue;
            }
            sb.Append(ch);
        }
        return sb.ToString();
    }

    // The text between the braces of a class declaration that starts at index start.
    static string Body(string text, int start)
    {
        int open = text.IndexOf('{', start);
        if (open < 0) return "";
        int depth = 0;
        for (int i = open; i < text.Length; i++)
        {
            if (text[i] == '{') depth++;
            else if (text[i] == '}' && --depth == 0) return text.Substring(open, i - open + 1);
        }
        return text.Substring(open);
    }
}
