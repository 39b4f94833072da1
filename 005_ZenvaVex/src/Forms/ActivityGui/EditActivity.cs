/*
 * Wraps an EditForm for one activity with three tabs: the activity itself, a memo panel and the
 * labels available for "Activity". For a billed activity the delete button is hidden and an edit
 * warning is shown. Otherwise the delete handler deletes the activity only after its delete
 * validation passes, and it reports the deletion back through e.IsDeleted. SetMemoTab can open the
 * form on the memo before Show.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms.ActivityGui
{
    /// <summary>Editing one activity: the activity, its memo and its labels; "Verwijder tijdregel" deletes it when its validation allows.</summary>
    internal class EditActivity
    {
        private readonly EditForm _editForm;
        private readonly MemoPanel _memoPanel = new MemoPanel();

        public EditActivity(Guid id) : this(new Activity(id))
        {
        }

        public EditActivity(Activity activity)
        {
            _editForm = new EditForm();
            // The form gets 100 DPI-scaled pixels of extra height.
            _editForm.Height += _editForm.DpiAwareY(100);
            _editForm.Caption = "Tijdregel bewerken";
            _editForm.CaptionColor = Global.ActivityDarkColor;
            _editForm.CaptionDeleteButton = "Verwijder tijdregel";
            _editForm.ShowDeleteButton = !activity.IsBilled;
            _editForm.BusinessObject = activity;
            _editForm.DeleteButtonClicked += (sender, e) =>
            {
                // When ShowMessages returns false, the handler stops, so nothing is deleted and
                // e.IsDeleted stays unset.
                if (!activity.DeleteValidation().ShowMessages()) return;
                activity.Delete();
                // This flag tells the edit form that the object has been deleted.
                e.IsDeleted = true;
            };
            _editForm.AddTab("Tijdregel", new ActivityPanel());
            _editForm.AddTab("Memo", _memoPanel);
            _editForm.AddTab("Label", new LabelPanel(TagList.GetAvailableTagsForObject("Activity")));
            if (activity.IsBilled)
                _editForm.AddEditWarning("Deze tijdregel is (gedeeltelijk) gedeclareerd.");
        }

        /// <summary>Opens the form on the memo.</summary>
        public void SetMemoTab() => _editForm.Tab.SelectTab(_memoPanel);

        public void Show() => GuiMethods.ShowForm(_editForm);

        /// <summary>The memo of the activity.</summary>
        private class MemoPanel : WizardPanel
        {
            private readonly FlatTextBox _textMemo;

            public MemoPanel()
            {
                _textMemo = GuiMethods.CreateTextBox(0, 0);
                _textMemo.Type = FlatTextBoxType.Memo;
                _textMemo.Dock = System.Windows.Forms.DockStyle.Fill;
                Controls.Add(_textMemo);
            }

            public override void ReadProperties(IBusinessObject obj)
            {
                // Any business object other than an Activity is ignored, both here and in
                // WriteProperties.
                if (obj is Activity activity) _textMemo.Text = activity.Memo;
            }

            public override void WriteProperties(IBusinessObject obj)
            {
                if (obj is Activity activity) activity.Memo = _textMemo.Text;
            }

            /// <summary>
            /// The memo is free text, so the validation never contains messages.
            /// </summary>
            public override DataValidation ValidateUserInput() => new DataValidation();
        }
    }
}
