/*
 * Fills a template XML subtree from a data source. It scans placeholders into a tree, writes
 * values into the w:t text nodes of each top-level scalar field, and returns the data source names
 * the template never referenced.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CaldeMex.Docx.Data;

namespace CaldeMex.Docx
{
    class FillScanner
    {
        public DocumentGenerationContext Context { get; set; }
        public List<DataItemName> ScanAndFill(XmlNode rootNode, DocumentDataSource dataSource)
        {
            ParameterNodeScanner scanner = new ParameterNodeScanner { DefaultNamespace = dataSource.SourceName, Context = this.Context };
            scanner.Scan(rootNode);
            DataTreeNode root = scanner.Tree;

            // Starts with every supplied name and removes each one the template uses; whatever
            // remains is reported back as unused.
            var notUsedNames = dataSource.InternalSource.Keys.ToList();
            foreach (var tnode in root.ChildNodes.Values)
            {
                if (tnode.NodeType == DataTreeNodeType.Scalar)
                {
                    foreach (var node in tnode.RootNodes)
                    {
                        // Only text nodes are filled; other recorded locations of the field are
                        // skipped.
                        if (node.Name == "w:t") 
                            FillScalarNode(node, (DataItemName)tnode.NodeName, dataSource[(DataItemName)((DataItemName)tnode.NodeName).Name]);
                    }
                }
                // Tables and repeaters are also struck from the unused list here even though this
                // loop fills only scalars.
                notUsedNames.Remove((DataItemName)tnode.NodeName);
            }
            return notUsedNames;
        }

        private void FillScalarNode(XmlNode rootNode, DataItemName name, DataItem data)
        {
            // Placeholders in the node are matched on Name alone, so the same value written with
            // different formats is rendered once per form.
            foreach (var din in DataItemName.ParseLine(rootNode.InnerText, this.Context.RootDataSource).Where(din => din.Name == name.Name).Distinct())
            {
                data.ProcessNode(rootNode, din, this.Context);
            } 
        }
    }
}
