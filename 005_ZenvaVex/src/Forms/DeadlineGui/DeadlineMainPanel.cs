using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.DeadlineGui
{
    /// <summary>Entering agenda items one after another: a tab with the item and a tab with its labels.</summary>
    internal class DeadlineMainPanel : WizardPanel, IRepetitiveInputPanel
    {
        private readonly NorlaniaTab _tabs = new NorlaniaTab();
        private readonly LabelPanel _labelsPanel = new LabelPanel(DeadlineLogic.DeadlineTags);

        public DeadlineMainPanel()
        {
            _tabs.SetBounds(0, 0, ClientSize.Width, ClientSize.Height);
            _tabs.Anchor = UriosControl.AllAnchorStyles();
            _tabs.TabWidth = _x100;
            DeadlinePanel = new DeadlinePanel();
            _tabs.AddTab(new TabItem("Agenda-item", DeadlinePanel));
            _tabs.AddTab(new TabItem("Label", _labelsPanel));
            _enterKeyList = DeadlinePanel.EnterKeyList;
            Controls.Add(_tabs);
        }

        public DeadlinePanel DeadlinePanel { get; }

        public override DataValidation ValidateUserInput() => DeadlinePanel.ValidateUserInput();

        /// <summary>A new agenda item from both tabs; false (nothing saved) when its validation is not accepted.</summary>
        public bool Save()
        {
            var deadline = new Deadline();
            DeadlinePanel.WriteProperties(deadline);
            if (!deadline.Validate().ShowMessages()) return false;
            deadline.Save();
            _labelsPanel.WriteProperties(deadline);
            DeadlinePanel.StoreRepeatableValues();
            return true;
        }

        public void Clean()
        {
            DeadlinePanel.Clean();
            _labelsPanel.Clean();
        }
    }
}
