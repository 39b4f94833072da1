/*
 * Wizard panel with a caption, an OK event and focus on its first control.
 */
using System;

namespace ZenvaVex.Forms
{
    internal interface IPathWizardPanel
    {
        event EventHandler OkClicked;

        string Caption { get; }

        void FocusFirstControl();
    }
}
