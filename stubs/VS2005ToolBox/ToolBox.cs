// Stand-in for VS2005ToolBox: a tree view drawn like the Visual Studio 2005 toolbox, with groups as header bars.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VS2005ToolBox
{
    /// <summary>
    /// Top-level nodes are group headers that open and close on a click; their children are the
    /// items, shown with their image. With DrawMode OwnerDrawAll the toolbox draws every node
    /// itself, otherwise the tree view's own drawing is kept.
    /// </summary>
    public class ToolBox : TreeView
    {
        public class VSTreeNode : TreeNode
        {
        }

        public ToolBox()
        {
            ShowLines = false;
            ShowPlusMinus = false;
            ShowRootLines = false;
            FullRowSelect = true;
            HideSelection = false;
            Indent = 0;
        }

        /// <summary>The left button selects the node under the mouse as it goes down, so the node is selected when Click is raised.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            TreeNode node = GetNodeAt(e.Location);
            if (e.Button == MouseButtons.Left && node != null)
            {
                SelectedNode = node;
            }
            base.OnMouseDown(e);
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            if (e.Button == MouseButtons.Left && e.Node.Parent == null && e.Node.Nodes.Count > 0)
            {
                e.Node.Toggle();
            }
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            base.OnDrawNode(e);
            if (DrawMode != TreeViewDrawMode.OwnerDrawAll || e.Bounds.Height <= 0)
            {
                e.DrawDefault = true;
                return;
            }
            var row = new Rectangle(0, e.Bounds.Top, ClientSize.Width, e.Bounds.Height);
            if (e.Node.Parent == null)
            {
                DrawGroup(e.Graphics, e.Node, row);
            }
            else
            {
                DrawItem(e.Graphics, e.Node, row, (e.State & TreeNodeStates.Selected) != 0);
            }
        }

        private void DrawGroup(Graphics g, TreeNode node, Rectangle row)
        {
            using (var brush = new LinearGradientBrush(row, SystemColors.ControlLightLight, SystemColors.ControlDark, LinearGradientMode.Vertical))
            {
                g.FillRectangle(brush, row);
            }
            g.DrawLine(SystemPens.ControlDark, row.Left, row.Bottom - 1, row.Right, row.Bottom - 1);
            int glyph = System.Math.Min(9, row.Height - 4);
            var box = new Rectangle(row.Left + 4, row.Top + (row.Height - glyph) / 2, glyph, glyph);
            g.FillRectangle(SystemBrushes.Window, box);
            g.DrawRectangle(SystemPens.ControlDarkDark, box);
            int middle = box.Top + glyph / 2;
            g.DrawLine(SystemPens.ControlText, box.Left + 2, middle, box.Right - 2, middle);
            if (!node.IsExpanded)
            {
                int center = box.Left + glyph / 2;
                g.DrawLine(SystemPens.ControlText, center, box.Top + 2, center, box.Bottom - 2);
            }
            using (var bold = new Font(Font, FontStyle.Bold))
            {
                TextRenderer.DrawText(g, node.Text, bold, new Rectangle(box.Right + 6, row.Top, row.Width - box.Right - 6, row.Height),
                    SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }

        private void DrawItem(Graphics g, TreeNode node, Rectangle row, bool selected)
        {
            g.FillRectangle(SystemBrushes.Window, row);
            if (selected)
            {
                var highlight = Rectangle.Inflate(row, -2, -1);
                using (var fill = new SolidBrush(Color.FromArgb(60, SystemColors.Highlight)))
                {
                    g.FillRectangle(fill, highlight);
                }
                g.DrawRectangle(SystemPens.Highlight, highlight.X, highlight.Y, highlight.Width - 1, highlight.Height - 1);
            }
            int left = row.Left + 12;
            int index = selected && node.SelectedImageIndex >= 0 ? node.SelectedImageIndex : node.ImageIndex;
            if (ImageList != null && index >= 0 && index < ImageList.Images.Count)
            {
                ImageList.Draw(g, left, row.Top + (row.Height - ImageList.ImageSize.Height) / 2, index);
                left += ImageList.ImageSize.Width + 4;
            }
            TextRenderer.DrawText(g, node.Text, Font, new Rectangle(left, row.Top, row.Right - left, row.Height),
                SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }
}
