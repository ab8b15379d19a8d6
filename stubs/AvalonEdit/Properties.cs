// Stand-in for AvalonEdit: maps the library's XAML namespace onto the stand-in's namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]
