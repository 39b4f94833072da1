/*
 * Fills placeholders in a .docx template and extracts the placeholders a template contains.
 * Rendering copies the template into a MemoryStream and opens it as a package. For each part it
 * reads the XML, runs FillScanner with the data source, and writes the result back. Extraction
 * opens the package read-only, runs ParameterNodeScanner, and gathers data from the top-level tree
 * nodes. Both paths process only /word/document.xml.
 */
using System.IO;
using System.Xml;
using System.IO.Packaging;
using System.Collections.Generic;
using CaldeMex.Docx.Data;


namespace CaldeMex.Docx
{
    public static class DocumentRenderer
    {
        public static void ProcessDocument(string fileName, DocumentDataSource parameters)
        {
            using (FileStream docxStream = File.OpenRead(fileName))
            {
                // The cast holds because the stream overload returns a MemoryStream. The whole
                // result is built in memory before the file is touched.
                byte[] content = ((MemoryStream)ProcessDocument(docxStream, parameters)).ToArray();
                // Releases the read handle so WriteAllBytes can reopen and overwrite the same
                // file.
                docxStream.Close();
                File.WriteAllBytes(fileName, content);
            }
        }

        private static byte[] ReadAllStream(Stream stream)
        {
            // Needs a stream that reports Length, and reads from its current position.
            byte[] buffer = new byte[stream.Length];
            int read = 0, count;
            while (read < buffer.Length && (count = stream.Read(buffer, read, buffer.Length - read)) > 0)
                read += count;
            return buffer;
        }
        public static Stream ProcessDocument(Stream docxTemplateStream, DocumentDataSource parameters)
        {
            MemoryStream stream = new MemoryStream();
            byte[] buffer = ReadAllStream(docxTemplateStream);
            stream.Write(buffer, 0, buffer.Length);
            stream.Seek(0, SeekOrigin.Begin);
            stream.Seek(0, SeekOrigin.Begin);
            string newXmlContent = "";
            // Disposing the package at the end of this block writes the changed parts back into
            // the memory stream, so the stream is rewound only afterwards.
            using (Package wordPackage = Package.Open(stream, FileMode.Open, FileAccess.ReadWrite))
            {
                DocumentGenerationContext context = new DocumentGenerationContext()
                {
                    Package = wordPackage,
                    RootDataSource = parameters
                };
                List<string> parts = new List<string>();
                parts.Add("/word/document.xml");
                parts.ForEach 
                    (p => 
                        {
                            // Only the file name is kept, e.g. "document.xml".
                            context.CurrentPart = Path.GetFileName(p);
                            string xmlContent = context.GetDocumentXmlContent(p);
                            newXmlContent = ProcessXmlDocument(xmlContent, parameters, context);
                            // Each part is written back as soon as it is filled.
                            context.SetDocumentXmlContent(p, newXmlContent);
                        }
                    );
            }
            stream.Flush();


            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        public static DocumentDataSource GetDocumentParameters(params string[] filenames)
        {
            Dictionary<DataItemName, DataItem> pars = new Dictionary<DataItemName, DataItem>();
            foreach (string filename in filenames)
            {
                // Each file stream is closed once its parameters have been collected.
                using (FileStream fileStream = File.OpenRead(filename))
                {
                    // When several files hold the same name, the value from the later file wins.
                    DocumentDataSource dds = GetDocumentParameters(fileStream);
                    foreach (KeyValuePair<DataItemName, DataItem> pair in dds.InternalSource)
                        pars[pair.Key] = pair.Value;
                }
            }
            return new DocumentDataSource(pars);
        }
        public static DocumentDataSource GetDocumentParameters(Stream stream)
        {
            DocumentGenerationContext context = new DocumentGenerationContext()
            {
                Package = Package.Open(stream, FileMode.Open, FileAccess.Read),
            };
            List<string> parts = new List<string>();
            parts.Add("/word/document.xml");
            Dictionary<DataItemName, DataItem> pars = new Dictionary<DataItemName, DataItem>();

            foreach (string part in parts)
            {
                var partContent = context.GetDocumentXmlContent(part);

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(partContent);

                ParameterNodeScanner nodescaner = new ParameterNodeScanner();
                nodescaner.Context = context;
                nodescaner.Scan(doc);

                // Only direct children of the tree root are collected; nodes without data are
                // skipped, and a repeated name keeps its last value.
                foreach (KeyValuePair<DataItemName, DataTreeNode> pair in nodescaner.Tree.ChildNodes)
                {
                    if (pair.Value.Data == null)
                    {
                        continue;
                    }
                    else pars[pair.Key] = pair.Value.Data;
                }
            }

            return new DocumentDataSource(pars);
        }

        internal static XmlNamespaceManager GetNameSpaceManager(XmlDocument doc)
        {
            // Binds the w and a prefixes to the WordprocessingML and DrawingML namespaces so XPath
            // queries can use them.
            XmlNamespaceManager nmgr = new XmlNamespaceManager(doc.NameTable);

            nmgr.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            nmgr.AddNamespace("a", "http://schemas.openxmlformats.org/drawingml/2006/main");

            return nmgr;
        }
        private static string ProcessXmlDocument(string wordDocumentXmlContent, DocumentDataSource dataSource,DocumentGenerationContext context)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(wordDocumentXmlContent);

            var fillscaner = new FillScanner();
            fillscaner.Context = context;
            // FillScanner edits the loaded document in place, and its serialized form becomes the
            // new part content.
            fillscaner.ScanAndFill (doc, dataSource);

            return doc.OuterXml;
        }
    }
}
