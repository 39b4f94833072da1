using System;

namespace ZenvaVex.Forms
{
    /// <summary>
    /// A wizard whose steps follow the choices made: each step's OkClicked (after it added its
    /// choice to the session's route) makes the wizard pick and show the next step.
    /// </summary>
    internal abstract class PathWizard
    {
        protected PathWizardForm _wizardForm = new PathWizardForm();
        protected IPathWizardSession _session;
        protected PathWizardPanel _panel;
        protected readonly EventHandler _okClickedHandler;

        protected PathWizard()
        {
            _okClickedHandler = (sender, e) => SetNextPanel();
        }

        public IPathWizardSession Session
        {
            get => _session;
            set => _session = value;
        }

        public abstract void StartWizard();

        /// <summary>Shows the step that the route so far leads to.</summary>
        protected abstract void SetNextPanel();
    }
}
