/*
 * Shows a control whose background switches to a hover color while the mouse is over it and back
 * on leave. It paints a bold "Openstaand saldo" caption in a band of height _y50 at the top.
 */
using System.Drawing;
using System.Windows.Forms;
using Norlania.GUI;

namespace ZenvaVex.TodayContainers
{
    class BalanceButton : UriosControl
    {
        private Color _backColor = Color.Aquamarine;
        private Color _hoverColor = Color.Aqua;

        public BalanceButton()
        {
            BackColor = _backColor;
        }

        protected override void OnMouseEnter(System.EventArgs e)
        {
            BackColor = _hoverColor;
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(System.EventArgs e)
        {
            BackColor = _backColor;
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            RectangleF rectangleLabel = ClientRectangle;
            // Only the height is cut; the caption keeps the full client width, and DrawString
            // wraps it inside that rectangle.
            rectangleLabel.Height = _y50;
            g.DrawString("Openstaand saldo", _boldFont, Brushes.Black, rectangleLabel);
        }
    }
}
