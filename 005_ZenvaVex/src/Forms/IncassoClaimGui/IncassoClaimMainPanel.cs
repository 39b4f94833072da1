/*
 * Hosts one incasso-claim editing tab inside a tab control and passes reading, validation and
 * cleaning on to that inner panel. Save builds a new IncassoClaim from the panel's input inside a
 * DataCommandFactory transaction, validates it and stores it. It returns false, without storing,
 * when validation shows messages.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.IncassoClaimGui {
    internal class IncassoClaimMainPanel : WizardPanel, IRepetitiveInputPanel {
        private NorlaniaTab _tabs;
        private IncassoClaimPanel _incassoClaimPanel;
        private string _description;
        private Guid _caseId;

        public IncassoClaimMainPanel() {
            _tabs = new NorlaniaTab();
            _tabs.Name = "_tabs";
            _tabs.Top = 0;
            _tabs.Left = 0;
            // The tab control takes the panel's client size at construction and is anchored on all
            // sides, so it keeps filling the panel when the panel is resized.
            _tabs.Height = ClientSize.Height;
            _tabs.Width = ClientSize.Width;
            _tabs.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            _tabs.TabWidth = _x100;
            // Clear runs before the first AddTab, so the control starts out holding only the tabs
            // added here.
            _tabs.Clear();

            _incassoClaimPanel = new IncassoClaimPanel();
            AddTab("Incasso Claim", _incassoClaimPanel);
            Controls.Add(_tabs);
        }

        /// <summary>
        /// Wraps the panel in a TabItem with the given caption; tabs appear in the order AddTab is
        /// called.
        /// </summary>
        public void AddTab(string caption, WizardPanel panel) {
            TabItem tabItem = new TabItem();
            tabItem.Text = caption;
            tabItem.Panel = panel;
            _tabs.AddTab(tabItem);
        }

        public override void ReadProperties(Norlania.BusinessLogic.IBusinessObject obj) {
            _incassoClaimPanel.ReadProperties(obj);
        }
       
        public bool Save() {
            try {
                // The commit sits in finally, so it also runs when validation fails; when Save
                // throws, the transaction is rolled back first.
                DataCommandFactory.Instance.BeginTransaction();

                // A fresh entity is created on every call, so each successful Save stores a new
                // claim rather than updating an earlier one.
                IncassoClaim incassoClaim = new IncassoClaim();
                _incassoClaimPanel.WriteProperties(incassoClaim);

                // When ShowMessages returns false, Save ends with false and incassoClaim.Save is
                // never called.
                if (!incassoClaim.Validate().ShowMessages()) {
                    return false;
                }
                incassoClaim.Save();
            }
            catch {
                DataCommandFactory.Instance.RollbackTransaction();
                // A bare throw passes the original exception and its stack trace on to the caller.
                throw;
            }
            finally {
                DataCommandFactory.Instance.CommitTransaction();
            }

            return true;
        }

        public void Clean() {
            _incassoClaimPanel.Clean();
        }

        public IncassoClaimPanel IncassoClaimPanel {
            get { return _incassoClaimPanel; }
        }

        public override DataValidation ValidateUserInput() {
            return _incassoClaimPanel.ValidateUserInput();
        }

        public string Description {
            set { _description = value; }
        }

        public System.Guid CaseId {
            set { _caseId = value; }
        }
    }
}
