using System;

namespace ZenvaVex.Forms
{
    /// <summary>
    /// A wizard on a WizardForm that steps through fixed panels; the subclass handles the form's
    /// previous, next and save buttons.
    /// </summary>
    internal abstract class Wizard
    {
        protected readonly WizardForm _wizardForm = new WizardForm();

        protected Wizard()
        {
            _wizardForm.NextClickedEvent += OnWizardNextClicked;
            _wizardForm.PreviousClickedEvent += OnWizardPreviousClicked;
            _wizardForm.SaveClickedEvent += OnWizardSaveClicked;
        }

        public abstract void StartWizard();

        protected abstract void OnWizardNextClicked(object sender, EventArgs args);

        protected abstract void OnWizardPreviousClicked(object sender, EventArgs args);

        protected abstract void OnWizardSaveClicked(object sender, EventArgs e);
    }
}
