// Stand-in for the Xamarin.Forms XamlG build task (not served by any registry here): for each .xaml
// AdditionalFile it emits the x:Name fields and an InitializeComponent() that loads the XAML at run time
// through Xamarin.Forms.Xaml.XamlLoader.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

#pragma warning disable RS2008 // no analyzer release tracking for a build-only stand-in

namespace Xamarin.Forms.XamlGenerator
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        static readonly string[] XNs = { "http://schemas.microsoft.com/winfx/2009/xaml", "http://schemas.microsoft.com/winfx/2006/xaml" };

        static readonly DiagnosticDescriptor Malformed = new DiagnosticDescriptor("XAMLG001", "Malformed XAML",
            "XAML file '{0}' could not be read: {1}", "XamlG", DiagnosticSeverity.Error, true);
        static readonly DiagnosticDescriptor UnknownType = new DiagnosticDescriptor("XAMLG002", "Unknown XAML element type",
            "x:Name '{0}': cannot map element '{1}' to a CLR type; the field is typed object", "XamlG", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor BadName = new DiagnosticDescriptor("XAMLG003", "Invalid or duplicate x:Name",
            "x:Name '{0}' in '{1}' is not a valid, unique C# identifier; no field generated", "XamlG", DiagnosticSeverity.Warning, true);
        static readonly DiagnosticDescriptor Duplicate = new DiagnosticDescriptor("XAMLG004", "Duplicate x:Class",
            "x:Class '{0}' is declared by more than one XAML file; '{1}' is ignored", "XamlG", DiagnosticSeverity.Error, true);

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Where(f => f.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select((f, ct) => Parse(f.Path, f.GetText(ct)?.ToString()));
            context.RegisterSourceOutput(files.Collect(), Emit);
        }

        sealed class XamlFile
        {
            public string Path, Text, Namespace, ClassName, Error;
            public int Line, Column;
            public List<(string Name, string Type, string Element, int Line, int Column)> Fields = new List<(string, string, string, int, int)>();
        }

        static XamlFile Parse(string path, string text)
        {
            var file = new XamlFile { Path = path, Text = text };
            try
            {
                if (text == null)
                {
                    file.Error = "the file could not be read";
                    return file;
                }
                var root = XDocument.Parse(text, LoadOptions.SetLineInfo).Root;
                var cls = root.Attributes().FirstOrDefault(a => IsX(a.Name.NamespaceName) && a.Name.LocalName == "Class")?.Value?.Trim();
                if (string.IsNullOrEmpty(cls))
                    return file; // no code-behind class: nothing to generate
                int dot = cls.LastIndexOf('.');
                file.Namespace = dot < 0 ? null : cls.Substring(0, dot);
                file.ClassName = cls.Substring(dot + 1);
                foreach (var el in root.DescendantsAndSelf())
                {
                    var name = el.Attributes().FirstOrDefault(a => IsX(a.Name.NamespaceName) && a.Name.LocalName == "Name")?.Value;
                    if (name == null || el.Ancestors().Any(a => a.Name.LocalName == "DataTemplate"))
                        continue; // names inside templates belong to each template instance, not to the class
                    var info = (IXmlLineInfo)el;
                    file.Fields.Add((name, TypeOf(el.Name), el.Name.LocalName, info.LineNumber, info.LinePosition));
                }
            }
            catch (XmlException e)
            {
                file.Error = e.Message;
                file.Line = e.LineNumber;
                file.Column = e.LinePosition;
            }
            catch (Exception e)
            {
                file.Error = e.GetType().Name + ": " + e.Message;
            }
            return file;
        }

        static bool IsX(string ns) => Array.IndexOf(XNs, ns) >= 0;

        /// <summary>Maps an element name to a global:: qualified CLR type name, or null when the xmlns is unknown.</summary>
        static string TypeOf(XName name)
        {
            string ns = name.NamespaceName;
            if (ns == FormsNs)
                return "global::Xamarin.Forms." + name.LocalName;
            if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string clr = ns.Substring("clr-namespace:".Length).Split(';')[0].Trim();
                return "global::" + (clr.Length == 0 ? "" : clr + ".") + name.LocalName;
            }
            return null;
        }

        static void Emit(SourceProductionContext context, ImmutableArray<XamlFile> files)
        {
            var seen = new HashSet<string>();
            foreach (var file in files)
            {
                if (file.Error != null)
                {
                    context.ReportDiagnostic(Diagnostic.Create(Malformed, At(file.Path, file.Line, file.Column), file.Path, file.Error));
                    continue;
                }
                if (file.ClassName == null)
                    continue;
                string fullName = file.Namespace == null ? file.ClassName : file.Namespace + "." + file.ClassName;
                if (!seen.Add(fullName))
                {
                    context.ReportDiagnostic(Diagnostic.Create(Duplicate, Location.None, fullName, file.Path));
                    continue;
                }
                context.AddSource(fullName + ".xaml.g.cs", SourceText.From(Generate(context, file), Encoding.UTF8));
            }
        }

        static Location At(string path, int line, int column)
        {
            var pos = new LinePosition(Math.Max(line - 1, 0), Math.Max(column - 1, 0));
            return Location.Create(path, default(TextSpan), new LinePositionSpan(pos, pos));
        }

        static string Generate(SourceProductionContext context, XamlFile file)
        {
            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated>Generated by Xamarin.Forms.XamlGenerator from " + System.IO.Path.GetFileName(file.Path) + "</auto-generated>");
            string indent = "";
            if (file.Namespace != null)
            {
                sb.AppendLine("namespace " + file.Namespace).AppendLine("{");
                indent = "    ";
            }
            sb.AppendLine(indent + "partial class " + file.ClassName).AppendLine(indent + "{");
            var fields = new List<(string Name, string Type)>();
            var names = new HashSet<string>();
            foreach (var (name, type, element, line, column) in file.Fields)
            {
                if (!SyntaxFacts.IsValidIdentifier(name) || !names.Add(name))
                {
                    context.ReportDiagnostic(Diagnostic.Create(BadName, At(file.Path, line, column), name, file.Path));
                    continue;
                }
                if (type == null)
                    context.ReportDiagnostic(Diagnostic.Create(UnknownType, At(file.Path, line, column), name, element));
                fields.Add((name, type ?? "object"));
                sb.AppendLine(indent + "    private " + fields[fields.Count - 1].Type + " " + name + ";");
            }
            sb.AppendLine(indent + "    private void InitializeComponent()").AppendLine(indent + "    {");
            sb.AppendLine(indent + "        global::Xamarin.Forms.Xaml.XamlLoader.Load(this, @\"" + file.Text.Replace("\"", "\"\"") + "\");");
            foreach (var (name, type) in fields)
                sb.AppendLine(indent + "        " + name + " = global::Xamarin.Forms.Xaml.XamlLoader.FindByName<" + type + ">(this, \"" + name + "\");");
            sb.AppendLine(indent + "    }").AppendLine(indent + "}");
            if (file.Namespace != null)
                sb.AppendLine("}");
            return sb.ToString();
        }
    }
}
