using System;
using System.Drawing;
using System.Windows.Forms;
using Norlania.GUI;

namespace ZenvaVex.Forms
{
    /// <summary>
    /// One step of a path wizard. A step mostly offers choices as a column of buttons: each button
    /// carries the id it adds to the session's route, and pressing it raises OkClicked so the
    /// wizard can show the next step.
    /// </summary>
    internal abstract class PathWizardPanel : WizardPanel, IPathWizardPanel
    {
        protected IPathWizardSession _session;

        public event EventHandler OkClicked;

        /// <summary>The caption the wizard shows above this step.</summary>
        public abstract string Caption { get; }

        public IPathWizardSession Session
        {
            get => _session;
            set => _session = value;
        }

        protected void RaiseOkClickedEvent(object sender, EventArgs e)
        {
            OkClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// Adds a choice button (its Tag holds id) at top in parent (this panel when null), indented
        /// by left; returns the top of the next button.
        /// </summary>
        protected int AddMultipleChoiceButton(string text, uint id, EventHandler handler, int top, Control parent = null, int left = 0, bool enabled = true)
        {
            Button button = GuiMethods.CreateButton(text, left, top, _x400, Properties.Resources.arrow_right);
            button.Tag = id;
            button.Enabled = enabled;
            button.Click += handler;
            (parent ?? this).Controls.Add(button);
            if (enabled)
                _enterKeyList.Add(button);
            return button.Bottom + _y5;
        }
    }
}
