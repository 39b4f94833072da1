/*
 * Hosts a two-tab wizard panel for entering a disbursement, with one tab for its fields and one
 * for labels built from DisbursementLogic.DisbursementTags. Loading, clearing and saving go to
 * both child panels. Validation and Enter-key handling come only from the disbursement tab. Save
 * builds, validates and persists a new Disbursement inside one data-command transaction.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.DisbursementGui
{
    internal class DisbursementMainPanel : WizardPanel, IRepetitiveInputPanel
    {
        private NorlaniaTab _tabs;

        private DisbursementPanel _disbursementPanel;

        private LabelPanel _labelsPanel;

        private string _description;
        private Guid _caseId;

        public DisbursementMainPanel()
        {
            // Sized to the current client area and anchored on all sides so the tabs resize with
            // this panel.
            _tabs = new NorlaniaTab();
            _tabs.Name = "_tabs";
            _tabs.Top = 0;
            _tabs.Left = 0;
            _tabs.Height = ClientSize.Height;
            _tabs.Width = ClientSize.Width;
            _tabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom
                                          | AnchorStyles.Left | AnchorStyles.Right;
            _tabs.TabWidth = _x100;
            _tabs.Clear();
            _disbursementPanel = new DisbursementPanel();
            _labelsPanel = new LabelPanel(DisbursementLogic.DisbursementTags);
            AddTab("Verschot", _disbursementPanel);
            AddTab("Label", _labelsPanel);
            // Enter-key navigation for this panel follows the disbursement tab's fields.
            _enterKeyList = _disbursementPanel.EnterKeyList;
            Controls.Add(_tabs);
        }

        public void AddTab(string caption, WizardPanel panel)
        {
            TabItem tabItem = new TabItem();
            tabItem.Text = caption;
            tabItem.Panel = panel;
            _tabs.AddTab(tabItem);
        }

        public override void ReadProperties(IBusinessObject obj)
        {
            _disbursementPanel.ReadProperties(obj);
            _labelsPanel.ReadProperties(obj);
        }

        public bool Save()
        {
            bool saved = false;
            try
            {
                DataCommandFactory.Instance.BeginTransaction();
                // A fresh Disbursement is filled from both tabs on every save, so nothing from an
                // object passed to ReadProperties carries over.
                Disbursement obj = new Disbursement();
                _disbursementPanel.WriteProperties(obj);
                _labelsPanel.WriteProperties(obj);
                DataValidation dataValidation = obj.Validate();
                // Returning false here leaves saved unset, so the finally block rolls the
                // transaction back. An exception thrown before saved is set does the same.
                if (!dataValidation.ShowMessages())
                {
                    return false;
                }
                obj.Save();
                saved = true;
                // Runs only after obj.Save succeeds, so a rejected entry is never stored for
                // repetition.
                _disbursementPanel.StoreRepeatableValues();
            }
            finally
            {
                if (saved)
                {
                    DataCommandFactory.Instance.CommitTransaction();
                }
                else
                {
                    DataCommandFactory.Instance.RollbackTransaction();
                }
            }
            return true;
        }

        public void Clean()
        {
            _disbursementPanel.Clean();
            _labelsPanel.Clean();
        }

        public DisbursementPanel DisbursementPanel
        {
            get
            {
                return this._disbursementPanel;
            }
        }

        public override DataValidation ValidateUserInput()
        {
            // Only the disbursement tab is checked. The labels tab adds nothing to this result.
            return this._disbursementPanel.ValidateUserInput();
        }

        public string Description
        {
            set
            {
                _description = value;
            }
        }

        public Guid CaseId
        {
            set
            {
                _caseId = value;
            }
        }
    }
}
