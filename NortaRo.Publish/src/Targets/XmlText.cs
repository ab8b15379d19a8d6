using System.Text;
using UTF8Encoding = System.Text.UTF8Encoding;
using XmlWriter = System.Xml.XmlWriter;
using XmlWriterSettings = System.Xml.XmlWriterSettings;

namespace NortaRo.Publish.Targets;

/// <summary>Shared XML serialisation so every manifest ends up identical in shape.</summary>
internal static class XmlText
{
    /// <summary>
    /// Serialises an indented document whose XML declaration names UTF-8, without a
    /// byte-order mark.
    /// </summary>
    public static string ToUtf8Xml(System.Xml.Linq.XDocument doc)
    {
        // A StringWriter reports UTF-16 by default, which would put encoding="utf-16" into the
        // declaration.
        using var sw = new Utf8StringWriter();
        // The setting for no byte-order mark only affects byte streams; the writer's reported
        // encoding decides the declaration text.
        var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false) };
        using (XmlWriter writer = XmlWriter.Create(sw, settings)) doc.Save(writer);
        return sw.ToString();
    }

    private sealed class Utf8StringWriter : System.IO.StringWriter
    {
        // The declaration has to name the encoding the bytes are actually written in.
        public override Encoding Encoding => new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
    }

}
