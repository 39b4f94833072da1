/*
 * Represents one node of the tree built from a template's placeholders. Each node carries a type,
 * a name, children keyed by DataItemName, the XML nodes where it was found (RootNodes) and
 * optionally a DataItem. A node keeps the no-name marker until something names it, and unnamed
 * nodes are merged into their parent by lifting their children. ToDataSource turns the direct
 * scalar and image children into a data source.
 */
using System.Collections.Generic;
using System.Xml;

namespace CaldeMex.Docx.Data
{
    class DataTreeNode
    {
        /// <summary>
        /// Sentinel name meaning "not named yet"; IsNameDefined compares against it.
        /// </summary>
        public const string NonameNode = "~NNM~";

        public DataTreeNodeType NodeType { get; set; }

        public DataTreeNode()
        {
            ChildNodes = new Dictionary<DataItemName, DataTreeNode>();
            NodeName = NonameNode;
        }

        public DataTreeNode this[DataItemName name]
        {
            get { return ChildNodes[name]; }
            // Storing a child also renames it, and its data item if any, to the key, so key and
            // NodeName stay in step.
            set
            {
                ChildNodes[name] = value;
                value.NodeName = name.ToString();
                if (value.Data != null)
                    value.Data.Name = name;
            }
        }

        /// <summary>
        /// A node without data counts as a container, whatever NodeType says.
        /// </summary>
        public bool IsTable()
        {
            return (this.Data == null);
        }

        public string NodeName { get; set; }
        public Dictionary<DataItemName, DataTreeNode> ChildNodes { get; set; }
        internal List<XmlNode> RootNodes { get; set; }

        /// <summary>
        /// An unnamed node is dissolved: each of its children is added here, and when a key already
        /// exists only the XML locations are appended, so every occurrence of a repeated field is
        /// still filled.
        /// </summary>
        public void AddChildNode(string name, DataTreeNode node)
        {
            if (!node.IsNameDefined())
            {
                foreach (DataItemName nname in node.ChildNodes.Keys)
                {
                    if (ChildNodes.ContainsKey(nname)) ChildNodes[nname].RootNodes.AddRange(node.ChildNodes[nname].RootNodes);
                    else ChildNodes[nname] = node.ChildNodes[nname];

                }
            }
            else
            {
                // A named node replaces any existing child of that name but first takes over that
                // child's XML locations.
                if (ChildNodes.ContainsKey((DataItemName)name)) node.RootNodes.AddRange(ChildNodes[(DataItemName)name].RootNodes);
                ChildNodes[(DataItemName)name] = node;
            }
        }

        public DataItem Data { get; set; }

        public override string ToString()
        {
            return this.NodeName;
        }

        public bool IsNameDefined()
        {
            return NodeName != NonameNode;
        }

        public static implicit operator DataTreeNode(string text)
        {
            return new DataTreeNode { Data = new ScalarDataItem(text), NodeName = text };
        }

        public static implicit operator DataTreeNode(DataItem item)
        {
            return new DataTreeNode { NodeName = item.Name.ToString(), Data = item };
        }

        public DocumentDataSource ToDataSource()
        {
            var datasource = new DocumentDataSource();

            // Scalar entries get empty values and images keep their data; table and repeater
            // children are left out.
            foreach (var child in this.ChildNodes.Values)
                if (child.NodeType == DataTreeNodeType.Scalar)
                    datasource[(DataItemName)child.NodeName] = "";
                else if (child.NodeType == DataTreeNodeType.Image)
                    datasource[(DataItemName)child.NodeName] = child.Data;

            return datasource;
        }


    }
}
