using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace Norlania.Library.Printing
{
    /// <summary>
    /// An XML letter template in millimetres. Sections: ReportHead (first page), PageHead (other
    /// pages), Page (every page), Table (rows that flow over pages) and ReportFoot (after the
    /// table). Elements: Text (content with [%key%] fields), Line and Image (Source relative to
    /// the template). Attributes not given take the defaults of the Template element.
    /// </summary>
    /// <example><![CDATA[
    /// <Template FontName="Arial" FontSize="10">
    ///   <ReportHead><Text X="20" Y="50" Width="90" Height="30">[%letter.address%]</Text></ReportHead>
    ///   <Page><Text X="20" Y="285" Width="170" Height="5" Align="Right">Pagina [%page.number%] van [%page.count%]</Text></Page>
    ///   <Table Source="invoice.lines" X="20" Y="110" Bottom="260" ContinueY="40" RowHeight="5">
    ///     <Column Width="30" Header="Datum">[%line.date%]</Column>
    ///   </Table>
    ///   <ReportFoot Height="20"><Text X="120" Y="5" Width="50" Height="5" Bold="true">[%invoice.total%]</Text></ReportFoot>
    /// </Template>]]></example>
    public class DocumentTemplate
    {
        /// <summary>Loads the template; throws IOException for a missing file and XmlException for bad XML.</summary>
        public DocumentTemplate(string fileName)
        {
            var xml = new XmlDocument { XmlResolver = null };
            xml.Load(fileName);
            FileName = fileName;
            Root = xml.DocumentElement ?? throw new XmlException("Het sjabloon is leeg.");
            FontName = Root.GetAttribute("FontName") is string font && font.Length > 0 ? font : "Arial";
            FontSize = Number(Root, "FontSize", 10);
            Landscape = Root.GetAttribute("Landscape") == "true";
        }

        public string FileName { get; }
        public string FontName { get; }
        public float FontSize { get; }
        public bool Landscape { get; }
        internal XmlElement Root { get; }

        internal IEnumerable<XmlElement> Section(string name)
        {
            return Root.ChildNodes.OfType<XmlElement>().Where(e => e.Name == name).SelectMany(e => e.ChildNodes.OfType<XmlElement>());
        }

        internal XmlElement Element(string name)
        {
            return Root.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == name);
        }

        internal static float Number(XmlElement element, string attribute, float defaultValue)
        {
            string text = element?.GetAttribute(attribute);
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : defaultValue;
        }

        /// <summary>Image bytes for a Source attribute, or null when the file is not there.</summary>
        internal byte[] LoadImage(string source)
        {
            if (string.IsNullOrEmpty(source)) return null;
            string path = Path.IsPathRooted(source) ? source : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FileName)) ?? string.Empty, source);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }

    /// <summary>Supplies the values for the [%key%] fields of a template, and the rows of its tables.</summary>
    public interface ITemplateBody
    {
        /// <summary>The text for a field such as "invoice.number", or null when the key is unknown.</summary>
        string GetValue(string key);

        /// <summary>The rows of a table; each row supplies the fields of the columns.</summary>
        IEnumerable<ITemplateBody> GetRows(string source);
    }
}
