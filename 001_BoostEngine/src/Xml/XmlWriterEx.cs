/*
 * Shared writer settings: two-space indent, no XML declaration, and closing the writer closes its
 * output.
 */
using System.Xml ;
using System.Xml.Serialization ;

namespace Boost.Engine.Xml
{
    public static class XmlWriterEx
    {
        public static readonly XmlWriterSettings Settings = new XmlWriterSettings
        {
            Indent = true,
            IndentChars = "  ",
            OmitXmlDeclaration = true,
            CloseOutput = true,
        };
    }
}
