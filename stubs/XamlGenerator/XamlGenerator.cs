// Stand-in for MAUI's XAML compiler (XamlC). For each .xaml file with an x:Class it writes the partial class:
// the base type of the root element, a field for each x:Name (the root's name is `this`), and an
// InitializeComponent() that creates the elements, hangs them in the page's tree, applies the plain
// {Binding Path} attributes (and those whose Source is an x:Reference to a named element), image sources
// (an AppThemeBinding gives its Light value), an EventTrigger's actions with their text properties, and wires
// the event attributes. Nothing else in the XAML is interpreted; an Application's merged resource
// dictionaries get their keyed colours, brushes and styles.
// It also stands in for the Android build's Resource class, giving each drawable an id.
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Text;

namespace XamlGenerator
{
    [Generator]
    public sealed class XamlClassGenerator : IIncrementalGenerator
    {
        private const string Maui = "http://schemas.microsoft.com/dotnet/2021/maui";
        private const string Telerik = "http://schemas.telerik.com/2022/xaml/maui";
        private const string Toolkit = "http://schemas.microsoft.com/dotnet/2022/maui/toolkit";
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider
                .Select((file, token) => (Path: file.Path.Replace('\\', '/'), Text: file.Path.EndsWith(".xaml") ? file.GetText(token)?.ToString() : null))
                .Collect();
            var rootNamespace = context.AnalyzerConfigOptionsProvider
                .Select((options, _) => options.GlobalOptions.TryGetValue("build_property.RootNamespace", out var ns) ? ns : "App");
            context.RegisterSourceOutput(files.Combine(context.CompilationProvider).Combine(rootNamespace), (spc, input) =>
            {
                var all = input.Left.Left;
                var compilation = input.Left.Right;
                foreach (var file in all.Where(f => f.Path.EndsWith(".xaml") && f.Text != null))
                {
                    var source = new Page(file.Path, file.Text, all, compilation).Generate();
                    if (source != null)
                    {
                        spc.AddSource(Path.GetFileNameWithoutExtension(file.Path) + "." + System.Math.Abs(file.Path.GetHashCode()) + ".g.cs", SourceText.From(source, Encoding.UTF8));
                    }
                }
                var drawables = all.Where(f => f.Path.Contains("/Resources/drawable/")).Select(f => Path.GetFileNameWithoutExtension(f.Path)).Distinct().OrderBy(n => n).ToList();
                if (drawables.Count > 0)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine($"namespace {input.Right}\n{{\n    public partial class Resource\n    {{\n        public partial class Drawable\n        {{");
                    for (int i = 0; i < drawables.Count; i++)
                    {
                        sb.AppendLine($"            public const int {drawables[i]} = 0x{0x7F080000 + i:X8};");
                    }
                    sb.AppendLine("        }\n    }\n}");
                    spc.AddSource("Resource.Designer.g.cs", SourceText.From(sb.ToString(), Encoding.UTF8));
                }
            });
        }

        private sealed class Page
        {
            private readonly string _Path;
            private readonly string _Text;
            private readonly ImmutableArray<(string Path, string Text)> _All;
            private readonly Compilation _Compilation;
            private readonly StringBuilder _Fields = new StringBuilder();
            private readonly StringBuilder _Body = new StringBuilder();
            private readonly StringBuilder _References = new StringBuilder();
            private int _Count;

            public Page(string path, string text, ImmutableArray<(string Path, string Text)> all, Compilation compilation)
            {
                _Path = path;
                _Text = text;
                _All = all;
                _Compilation = compilation;
            }

            public string Generate()
            {
                var root = XDocument.Parse(_Text).Root;
                var className = (string)root.Attribute(X + "Class");
                if (className == null)
                {
                    return null;
                }
                var baseType = Resolve(root);
                var ns = className.Substring(0, className.LastIndexOf('.'));
                var name = className.Substring(className.LastIndexOf('.') + 1);
                var rootName = (string)root.Attribute(X + "Name");
                if (rootName != null)
                {
                    _Fields.AppendLine($"        private global::{className} {rootName};");
                    _Body.AppendLine($"            {rootName} = this;");
                }
                if (baseType != null && baseType.ToDisplayString() == "Microsoft.Maui.Controls.Application")
                {
                    Resources(root);
                }
                Members("this", baseType, root);
                foreach (var child in root.Elements())
                {
                    Visit(child, "this", true);
                }
                return $@"// <auto-generated>made by the XAML stand-in from {Path.GetFileName(_Path)}</auto-generated>
#pragma warning disable
namespace {ns}
{{
    partial class {name}{(baseType != null ? " : global::" + baseType.ToDisplayString() : "")}
    {{
{_Fields}
        private void InitializeComponent()
        {{
{_Body}{_References}        }}
    }}
}}
";
            }

            private string Visit(XElement element, string parent, bool attach)
            {
                if (element.Name.Namespace == X)
                {
                    return null;
                }
                var local = element.Name.LocalName;
                if (local == "EventTrigger")
                {
                    foreach (var child in element.Elements())
                    {
                        var action = Visit(child, parent, false);
                        _Body.AppendLine($"            global::Microsoft.Maui.Controls.Xaml.XamlTree.AddTrigger({parent}, \"{(string)element.Attribute("Event")}\", {action});");
                    }
                    return null;
                }
                if (local == "DataTemplate" || local.EndsWith("Template"))
                {
                    return null;
                }
                if (local.Contains("."))
                {
                    var content = local.EndsWith(".Content") || local.EndsWith(".GestureRecognizers");
                    foreach (var child in element.Elements())
                    {
                        Visit(child, parent, attach && content);
                    }
                    return null;
                }
                var type = Resolve(element);
                var xName = (string)element.Attribute(X + "Name");
                var variable = parent;
                var childrenAttach = type == null && attach;
                if (type != null && !type.IsAbstract && (attach || xName != null || element.Parent?.Name.LocalName == "EventTrigger"))
                {
                    variable = "e" + _Count++;
                    childrenAttach = true;
                    _Body.AppendLine($"            var {variable} = new global::{type.ToDisplayString()}();");
                    if (xName != null)
                    {
                        _Fields.AppendLine($"        private global::{type.ToDisplayString()} {xName};");
                        _Body.AppendLine($"            {xName} = {variable};");
                    }
                    if (attach)
                    {
                        _Body.AppendLine($"            global::Microsoft.Maui.Controls.Xaml.XamlTree.AddChild({parent}, {variable});");
                    }
                    Members(variable, type, element);
                }
                foreach (var child in element.Elements())
                {
                    Visit(child, variable, childrenAttach);
                }
                return variable;
            }

            private void Members(string variable, INamedTypeSymbol type, XElement element)
            {
                if (type == null)
                {
                    return;
                }
                foreach (var attribute in element.Attributes().Where(a => a.Name.Namespace == XNamespace.None && !a.Name.LocalName.Contains(".")))
                {
                    var member = attribute.Name.LocalName;
                    var value = attribute.Value.Trim();
                    if (Find<IEventSymbol>(type, member) != null && !value.StartsWith("{"))
                    {
                        _Body.AppendLine($"            {variable}.{member} += {value};");
                    }
                    else if (value.StartsWith("{Binding") && (!value.Contains("Source=") || value.Contains("Source={x:Reference")))
                    {
                        var property = Find<IFieldSymbol>(type, member + "Property");
                        var parts = value.Substring(8).TrimEnd('}').Split(',').Select(p => p.Trim().TrimEnd('}')).Where(p => p.Length > 0).ToList();
                        var path = parts.FirstOrDefault(p => !p.Contains("=")) ?? parts.FirstOrDefault(p => p.StartsWith("Path="))?.Substring(5) ?? "";
                        var mode = parts.FirstOrDefault(p => p.StartsWith("Mode="))?.Substring(5) ?? "Default";
                        var source = parts.FirstOrDefault(p => p.StartsWith("Source={x:Reference "))?.Substring(20).Trim() ?? "null";
                        if (property != null && property.IsStatic && !parts.Any(p => p.StartsWith("Converter")))
                        {
                            // a referenced element may stand later in the file: those bindings are applied once all exist
                            (source == "null" ? _Body : _References).AppendLine($"            {variable}.SetBinding(global::{property.ContainingType.ToDisplayString()}.{property.Name}, new global::Microsoft.Maui.Controls.Binding(\"{path}\", global::Microsoft.Maui.Controls.BindingMode.{mode}, source: {source}));");
                        }
                    }
                    else if (Find<IPropertySymbol>(type, member) is IPropertySymbol literal
                        && (literal.Type.Name == "ImageSource" || (literal.Type.SpecialType == SpecialType.System_String && IsTriggerAction(type))))
                    {
                        var text = value.StartsWith("{AppThemeBinding") ? value.Split(',', ' ', '{', '}').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("Light="))?.Substring(6) : value;
                        if (!string.IsNullOrEmpty(text) && !text.StartsWith("{"))
                        {
                            _Body.AppendLine($"            {variable}.{member} = \"{text}\";");
                        }
                    }
                }
            }

            private static bool IsTriggerAction(INamedTypeSymbol type) => type.BaseType != null && (type.BaseType.Name == "TriggerAction" || IsTriggerAction(type.BaseType));

            private static T Find<T>(INamedTypeSymbol type, string name) where T : class, ISymbol
            {
                for (var t = type; t != null; t = t.BaseType)
                {
                    var member = t.GetMembers(name).OfType<T>().FirstOrDefault();
                    if (member != null)
                    {
                        return member;
                    }
                }
                return null;
            }

            private INamedTypeSymbol Resolve(XElement element) => Resolve(element.Name.NamespaceName, element.Name.LocalName);

            private INamedTypeSymbol Resolve(string xmlns, string name)
            {
                IEnumerable<string> namespaces;
                if (xmlns == Maui)
                {
                    namespaces = new[] { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Controls.Maps" };
                }
                else if (xmlns == Telerik)
                {
                    namespaces = new[] { "Telerik.Maui.Controls" };
                }
                else if (xmlns == Toolkit)
                {
                    namespaces = new[] { "CommunityToolkit.Maui.Views" };
                }
                else if (xmlns.StartsWith("clr-namespace:"))
                {
                    namespaces = new[] { xmlns.Substring(14).Split(';')[0] };
                }
                else
                {
                    return null;
                }
                return namespaces.Select(n => _Compilation.GetTypeByMetadataName(n + "." + name)).FirstOrDefault(t => t != null);
            }

            /// <summary>An Application's resources: each merged dictionary's keyed colours, brushes and styles.</summary>
            private void Resources(XElement root)
            {
                var dir = Path.GetDirectoryName(_Path).Replace('\\', '/');
                foreach (var dictionary in root.Descendants().Where(e => e.Name.LocalName == "ResourceDictionary" && e.Attribute("Source") != null))
                {
                    var source = ((string)dictionary.Attribute("Source")).TrimStart('/');
                    var file = _All.FirstOrDefault(f => f.Path == dir + "/" + source);
                    if (file.Text == null)
                    {
                        file = _All.FirstOrDefault(f => f.Path.EndsWith("/" + source));
                    }
                    if (file.Text == null)
                    {
                        continue;
                    }
                    var variable = "d" + _Count++;
                    _Body.AppendLine($"            var {variable} = new global::Microsoft.Maui.Controls.ResourceDictionary();");
                    _Body.AppendLine($"            Resources.MergedDictionaries.Add({variable});");
                    foreach (var entry in XDocument.Parse(file.Text).Root.Elements().Where(e => e.Attribute(X + "Key") != null))
                    {
                        var key = (string)entry.Attribute(X + "Key");
                        string value = null;
                        switch (entry.Name.LocalName)
                        {
                            case "Color":
                                value = Color(entry.Value.Trim());
                                break;
                            case "SolidColorBrush":
                                value = $"new global::Microsoft.Maui.Controls.SolidColorBrush({Color((string)entry.Attribute("Color"))})";
                                break;
                            case "Style":
                                var target = ((string)entry.Attribute("TargetType") ?? "").Split(':');
                                var type = target.Length == 2 ? Resolve(entry.GetNamespaceOfPrefix(target[0])?.NamespaceName ?? "", target[1]) : Resolve(Maui, target[0]);
                                value = $"new global::Microsoft.Maui.Controls.Style(typeof(global::{type?.ToDisplayString() ?? "System.Object"}))";
                                break;
                        }
                        if (value != null)
                        {
                            _Body.AppendLine($"            {variable}[\"{key}\"] = {value};");
                        }
                    }
                }
            }

            private static string Color(string value)
            {
                if (value.StartsWith("{StaticResource"))
                {
                    return $"(global::Microsoft.Maui.Graphics.Color)Resources[\"{value.Substring(15).TrimEnd('}').Trim()}\"]";
                }
                return $"global::Microsoft.Maui.Controls.Xaml.XamlTree.ParseColor(\"{value}\")";
            }
        }
    }
}
