using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ActivityGui
{
    /// <summary>
    /// Entering time lines one after another: a repetitive input form around the activity panel.
    /// After each save the panel keeps the repeatable values (date, case, employee...) that the
    /// Up key or Ctrl+Tab bring back.
    /// </summary>
    internal class EnterActivities
    {
        private readonly RepetitiveInputForm _inputForm;
        private readonly ActivityInputPanel _panel = new ActivityInputPanel();

        public EnterActivities()
        {
            _inputForm = new RepetitiveInputForm();
            _inputForm.Height += _inputForm.DpiAwareY(100);
            _inputForm.Panel = _panel;
            _inputForm.Caption = "Tijdregels invoeren";
            _inputForm.CaptionColor = Global.ActivityDarkColor;
        }

        /// <summary>The form itself, e.g. to run it as the only window for /newActivity.</summary>
        public Form InputForm => _inputForm;

        public void SetCase(Guid id) => _panel.ActivityPanel.SetCase(id);

        public void SetDescription(string description) => _panel.ActivityPanel.SetDescription(description);

        public void SetEmployee(Guid id) => _panel.ActivityPanel.SetEmployee(id);

        public void SetDuration(int minutes) => _panel.ActivityPanel.SetDuration(minutes);

        public void Show() => GuiMethods.ShowForm(_inputForm);

        /// <summary>The activity panel as a repetitive input: each save stores a new activity.</summary>
        private class ActivityInputPanel : WizardPanel, IRepetitiveInputPanel
        {
            public ActivityInputPanel()
            {
                ActivityPanel = new ActivityPanel { Dock = DockStyle.Fill };
                Controls.Add(ActivityPanel);
            }

            public ActivityPanel ActivityPanel { get; }

            public override DataValidation ValidateUserInput() => ActivityPanel.ValidateUserInput();

            public bool Save()
            {
                var activity = new Activity();
                ActivityPanel.WriteProperties(activity);
                if (!activity.Validate().ShowMessages()) return false;
                activity.Save();
                ActivityPanel.StoreRepeatableValues();
                return true;
            }

            public void Clean() => ActivityPanel.Clean();

            public new void FocusFirstControl() => ActivityPanel.FocusFirstControl();

            public new void AddToEnterControlList(Control control) => ActivityPanel.EnterKeyList.Add(control);
        }
    }
}
