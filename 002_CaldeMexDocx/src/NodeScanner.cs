/*
 * Walks an XML tree depth-first and raises events for tables (w:tbl), paragraphs (w:p), text
 * elements (w:t) and pictures (pic:pic). Callers attach handlers and then pass the starting node
 * to ScanXmlNode. A table, text or picture handler can set Cancel to skip that node's descendants.
 * The paragraph event's Cancel is never read. The root passed in is not reported itself; only its
 * descendants are.
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace CaldeMex.Docx
{
    class ParameterFoundEventArgs : EventArgs
    {
        public XmlNode Node { get; set; }
        public bool Cancel { get; set; }
    }
    class NodeScanner
    {
        Stack<string> nodeStack = new Stack<string>();

        public event EventHandler<ParameterFoundEventArgs> TableFound;
        public event EventHandler<ParameterFoundEventArgs> ParameterFound;
        public event EventHandler<ParameterFoundEventArgs> ParagraphFound;
        public event EventHandler<ParameterFoundEventArgs> ImageFound;


        public void ScanXmlNode(XmlNode rootNode)
        {
            foreach (XmlNode node in rootNode.ChildNodes)
            {
                // The cancel flag starts false for each child, so skipping one node never affects
                // its siblings.
                bool cancel = false;
                if (node.Name == "w:tbl")
                {
                    if (TableFound != null)
                    {
                        ParameterFoundEventArgs eventArgs = new ParameterFoundEventArgs() { Cancel = false, Node = node };
                        TableFound(this, eventArgs);
                        cancel = eventArgs.Cancel;
                    }
                }
                if (node.Name == "w:p")
                {
                    // The event args are discarded, so a paragraph's children are always scanned.
                    if (ParagraphFound != null)
                        ParagraphFound(this, new ParameterFoundEventArgs() { Cancel = false, Node = node });
                }
                if (node.Name == "w:t")
                {
                    if (ParameterFound != null)
                    {
                        ParameterFoundEventArgs eventArgs = new ParameterFoundEventArgs() { Cancel = false, Node = node };
                        ParameterFound(this, eventArgs);
                        cancel = eventArgs.Cancel;
                    }
                }
                if (node.Name == "pic:pic")
                {
                    if (ImageFound != null)
                    {
                        ParameterFoundEventArgs  eventArgs = new ParameterFoundEventArgs() { Cancel = false, Node = node };
                        ImageFound(this, eventArgs);
                        cancel = eventArgs.Cancel;
                    }
                }
                // Recurses into the node's children unless a handler cancelled, e.g. a table
                // handler that has already filled the table.
                if (!cancel)
                    ScanXmlNode(node);
            }
        }
    }
}
