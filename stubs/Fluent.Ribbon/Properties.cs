// Stand-in for Fluent.Ribbon: maps the library's XAML namespace onto the stand-in's namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]
[assembly: XmlnsPrefix("urn:fluent-ribbon", "Fluent")]
