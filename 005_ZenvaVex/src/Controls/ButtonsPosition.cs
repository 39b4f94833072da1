/*
 * Choice of placing a control's buttons below or to the right.
 */
namespace ZenvaVex.Controls
{
    enum ButtonsPosition
    {
        ButtonsPositionBelow,
        ButtonsPositionRight
    }
}
