/*
 * Carries the open package, the current part name and the root data source through one render or
 * scan. It also offers helpers that read and write package parts by URI. Package must be set
 * before any helper is called. GetExternalPartsList reads the main document's relationships and
 * collects the header and footer parts they target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Xml;

namespace CaldeMex.Docx
{
    class DocumentGenerationContext
    {
        public DocumentGenerationContext()
        {
            RootDataSource = new DocumentDataSource();
        }
        internal Package Package { get; set; }
        internal string CurrentPart{get;set;}
        internal DocumentDataSource RootDataSource { get; set; }
        internal List<string> GetExternalPartsList()
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the loader from fetching any external DTD or entities.
            doc.XmlResolver = null;
            using (Stream source = Package.GetPart(new Uri("/word/_rels/document.xml.rels", UriKind.Relative)).GetStream())
            {
                doc.Load(source);
                List<string> parts = new List<string>();
                // LastChild is the Relationships root after the XML declaration. A Target of
                // "header1.xml" becomes "/word/header1.xml".
                foreach (XmlNode node in doc.LastChild.ChildNodes)
                {
                    // An entry without a Type attribute throws NullReferenceException here.
                    if (node.Attributes["Type"].Value == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/header" ||
                       node.Attributes["Type"].Value == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/footer")
                        parts.Add("/word/" + node.Attributes["Target"].Value);
                }
                return parts;
            }
        }
        internal string GetDocumentXmlContent(string partName)
        {
            PackagePart wordDocumentPart = Package.GetPart(new Uri(partName, UriKind.Relative));
            string partContent = "";
            using (StreamReader reader = new StreamReader(wordDocumentPart.GetStream()))
            {
                // Reads the whole part as text, letting StreamReader detect the encoding from any
                // byte-order mark.
                partContent = reader.ReadToEnd();
            }
            return partContent;
        }
        internal byte[] GetDocumentXmlByteContent(string partName)
        {
            PackagePart wordDocumentPart = Package.GetPart(new Uri(partName, UriKind.Relative));
            byte[] buffer = null;
            using (Stream readStream = wordDocumentPart.GetStream())
            {
                buffer = new byte[readStream.Length];
                int read = 0, count;
                // Read may return fewer bytes than requested, so it loops until the buffer is full
                // or the stream ends.
                while (read < buffer.Length && (count = readStream.Read(buffer, read, buffer.Length - read)) > 0)
                    read += count;
            }
            return buffer; 
        }
        internal void SetDocumentXmlContent(string partName, string xmlContent)
        {
            PackagePart wordDocumentPart = Package.GetPart(new Uri(partName, UriKind.Relative));
            // The new text is written over the part from position 0.
            using (StreamWriter writer = new StreamWriter(wordDocumentPart.GetStream()) { AutoFlush = true })
            {
                writer.Write(xmlContent);
                // Truncates at the write position so leftover bytes from longer old content are
                // dropped.
                writer.BaseStream.SetLength(writer.BaseStream.Position);
                writer.Flush();
            }
        }
    }
}
