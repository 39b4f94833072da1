/*
 * Builds a DataTreeNode tree from placeholders in Word XML by handling NodeScanner events. A stack
 * of tree nodes tracks nesting: tables and repeater BEGIN markers push a node. Each field is
 * attached to every stack node whose name equals the field's namespace, or to the "global" root
 * when the namespace equals DefaultNamespace. Paragraph handling rewrites each placeholder so its
 * whole text sits in the first w:t node that held part of it. Scan returns a data source of the
 * top-level scalar names and image items, and the full tree stays available through Tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CaldeMex.Docx.Data;

namespace CaldeMex.Docx
{
    class ParameterNodeScanner
    {
        public DocumentGenerationContext Context { get; set; }
        /// <summary>
        /// The root is named "global", which the matching rules treat as the home of
        /// DefaultNamespace fields.
        /// </summary>
        DataTreeNode tree = new DataTreeNode { NodeName = "global" };
        Stack<DataTreeNode> treeNodeStack = new Stack<DataTreeNode>();

        public ParameterNodeScanner()
            : this("")
        {
        }


        public ParameterNodeScanner(string defaultNamespace)
        {
            this.DefaultNamespace = defaultNamespace;
            // A fresh context is created here; FillScanner replaces it through its initializer
            // with the shared one.
            this.Context = new DocumentGenerationContext();
            // The root is pushed first so CurrentNode always has a node to return while scanning.
            treeNodeStack.Push(tree);
        }

        public string DefaultNamespace { get; set; }
        public XmlNamespaceManager XmlNamespaceManager { get; set; }

        public DocumentDataSource Scan(XmlNode rootNode)
        {
            NodeScanner scanner = new NodeScanner();
            scanner.ParameterFound += scanner_ParameterFound;
            scanner.TableFound += scanner_TableFound;
            scanner.ParagraphFound += scanner_ParagraphFound;
            // Images are subscribed to but their handler does nothing, so no image children are
            // added during the scan.
            scanner.ImageFound += nestedScanner_ImageFound;

            scanner.ScanXmlNode(rootNode);

            DocumentDataSource resultDataSource = new DocumentDataSource();
            // Only direct children of the root are listed; each scalar maps to its own name as the
            // value.
            foreach (var child in this.Tree.ChildNodes.Values)
                if (child.NodeType == DataTreeNodeType.Scalar)
                    resultDataSource[(DataItemName)child.NodeName] = child.NodeName;
                else if (child.NodeType == DataTreeNodeType.Image)
                    resultDataSource[(DataItemName)child.NodeName] = child.Data;


            return resultDataSource;
        }

        public DataTreeNode Tree
        {
            get { return tree; }
            set { tree = value; }
        }

        void scanner_TableFound(object sender, ParameterFoundEventArgs e)
        {
            // The table body is scanned below by a nested scanner with the same handlers, so
            // fields inside it land under the pushed table node.
            e.Cancel = true;
            // The table node starts unnamed and takes the namespace of the first namespaced field
            // found inside it.
            DataTreeNode tableNode = new DataTreeNode { NodeType = DataTreeNodeType.Table, RootNodes = new List<XmlNode>(new[] { e.Node }) };
            treeNodeStack.Push(tableNode);

            var nestedScanner = new NodeScanner();
            nestedScanner.TableFound += scanner_TableFound;
            nestedScanner.ParameterFound += scanner_ParameterFound;
            nestedScanner.ParagraphFound += scanner_ParagraphFound;
            nestedScanner.ImageFound += nestedScanner_ImageFound;


            nestedScanner.ScanXmlNode(e.Node);
            var table = CurrentNode;
            // After popping, a named table becomes one child of the enclosing node, while an
            // unnamed table's children are lifted straight into that node.
            treeNodeStack.Pop();
            if (table.IsNameDefined())
                CurrentNode.AddChildNode(table.NodeName, table);
            else
            {
                foreach (var node in table.ChildNodes.Values)
                    CurrentNode.AddChildNode(node.NodeName, node);
            }
        }

        public DataTreeNode CurrentNode
        {
            get { return treeNodeStack.Peek(); }
        }

        void nestedScanner_ImageFound(object sender, ParameterFoundEventArgs e)
        {

        }

        void scanner_ParameterFound(object sender, ParameterFoundEventArgs e)
        {
            e.Cancel = true;

            foreach (var name in DataItemName.ParseLine(e.Node.InnerText, this.Context.RootDataSource))
            {
                if (name.Type == "REPEATER")
                {
                    // BEGIN opens a repeater named after the field's Name; fields met until its
                    // END attach to it.
                    if (name.Format.ToUpper() == "BEGIN")
                        treeNodeStack.Push(new DataTreeNode { NodeName = name.Name, RootNodes = new List<XmlNode> { e.Node }, NodeType = DataTreeNodeType.Repeater });

                    if (name.Format.ToUpper() == "END")
                    {
                        // The stack is walked from the top to the first node matching the
                        // namespace, and the top node is popped and added there under its name;
                        // Add throws if that node already has a child with this name.
                        foreach (var node in treeNodeStack)
                            if (node.NodeName == name.Namespace ||
                                (node.NodeName == "global" && name.Namespace == (this.DefaultNamespace ?? "")))
                            {
                                var poped = treeNodeStack.Pop();
                                node.ChildNodes.Add((DataItemName)name.Name, poped);
                                break;
                            }
                    }
                }
                else
                {
                    // An unnamed table or repeater on top takes its name from the first field that
                    // carries a namespace.
                    if (treeNodeStack.Count != 0)
                        if (!CurrentNode.IsNameDefined() && !string.IsNullOrEmpty(name.Namespace))
                            CurrentNode.NodeName = name.Namespace;
                    bool assignedIndicator = false;
                    // Every matching node on the stack receives the field, not just the innermost
                    // one.
                    foreach (var node in treeNodeStack)
                    {
                        if (node.NodeName == name.Namespace ||
                            (node.NodeName == "global" && name.Namespace == (this.DefaultNamespace ?? "")))
                        {
                            node.AddChildNode(name.ToString(), new DataTreeNode { NodeType = DataTreeNodeType.Scalar, RootNodes = new List<XmlNode> { e.Node }, Data = new ScalarDataItem("") { Name = name }, NodeName = name.ToString() });
                            assignedIndicator = true;
                        }
                    }
                    // A field whose namespace matches nothing on the stack stops the scan with an
                    // exception.
                    if (!assignedIndicator)
                        throw new ApplicationException(string.Format("Cannot assign field {0} to the table :(", name));

                }
            }

        }


        void scanner_ParagraphFound(object sender, ParameterFoundEventArgs e)
        {
            var txt = e.Node.InnerText;
            // The placeholder text used for searching is each name's canonical form, found without
            // regard to case, so the rewrite also normalises its casing.
            var namesFound = DataItemName.ParseLine(txt, this.Context.RootDataSource).ToList();
            var namesPositions = new List<int>();
            int textPlacedCount = 0;
            foreach (var curName in namesFound)
            {
                // Positions are found before any edits, searching after the previous match without
                // regard to case. Each delete and insert keeps the total length, so later
                // positions stay valid.
                var curText = curName.ToString(true, this.Context.RootDataSource);
                var curPosition = txt.IndexOf(curText, textPlacedCount, StringComparison.CurrentCultureIgnoreCase);
                namesPositions.Add(curPosition);
                textPlacedCount = curPosition + curText.Length;
            }

            // A paragraph without placeholders is left untouched.
            if (namesFound.Count() == 0)
                return;

            // Only the text nodes of runs directly inside the paragraph take part in the rewrite.
            var nodes = e.Node.SelectNodes("w:r/w:t", DocumentRenderer.GetNameSpaceManager(e.Node.OwnerDocument));

            for (int i = 0; i < namesPositions.Count; i++)
            {
                // Deleting and reinserting at the same position moves the placeholder into one
                // node. With runs "abXY" and "Zcd" and placeholder "XYZ" at 2, the delete leaves
                // "ab" and "cd" and returns the first node, and the insert then gives "abXYZ" and
                // "cd".
                var nodeToInsertTo = DeleteFromMultiNode(nodes, namesPositions[i], namesFound[i].ToString(true, this.Context.RootDataSource).Length);
                InsertIntoMultiNode(nodes, namesPositions[i], namesFound[i].ToString(true, this.Context.RootDataSource), nodeToInsertTo);
            }
        }

        void InsertIntoMultiNode(XmlNodeList nodes, int position, string text, XmlNode nodeToInsertTo)
        {
            // Summing the lengths of the nodes before the target turns the paragraph-wide position
            // into an offset inside the target; earlier nodes were untouched by the delete, so the
            // sum still matches.
            int charsPassed = 0;
            bool found = false;
            foreach (XmlNode node in nodes)
            {
                if (found) continue;

                if (nodeToInsertTo == node)
                {
                    node.InnerText = node.InnerText.Insert(position - charsPassed, text);
                    break;
                }

                charsPassed += node.InnerText.Length;
            }
        }

        XmlNode DeleteFromMultiNode(XmlNodeList nodes, int deletePosition, int length)
        {
            int charPassed = 0;
            XmlNode result = null;
            foreach (XmlNode node in nodes)
            {
                // This is the number of characters to remove from this node, from zero up to
                // whatever is left of length. It is non-zero only once the position falls inside
                // the node.
                var texLength = Math.Min(Math.Max(node.InnerText.Length - deletePosition, 0), length);
                // The first node that loses characters is the one the placeholder text is put back
                // into.
                if (texLength > 0 && result == null) result = node;
                if (texLength > 0)
                    node.InnerText = node.InnerText.Remove(deletePosition, texLength);

                charPassed += node.InnerText.Length;
                // Subtracting the node's length after removal turns the position into an offset
                // inside the next node. In the example, 2 minus the remaining "ab" gives 0, so "Z"
                // is cut from the start of "Zcd".
                deletePosition -= node.InnerText.Length;
                length -= texLength;
                // A negative position means the deletion is complete and later nodes lie wholly
                // past it.
                if (deletePosition < 0)
                    return result;
                continue;
            }
            return result;
        }
    }
}
