/*
 * Lets the user tick which disbursements belong on a concept invoice. Loading picks candidate ids
 * from InvoiceLogic based on debit or credit and, for credit, on the company structure. It shows
 * them in a DisbursementGrid and ticks the invoice's DisbursementIds. WriteProperties then adds
 * and removes ids so the invoice matches the ticks. The grid exists only after OnCreateControl,
 * which replays an earlier read and reloads on disbursement change notifications until disposal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.Library;
using Norlania.Library.Converters;
using UriosCommon;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.DataFilters;
using ZenvaVex.GridControls;
using ZenvaVex.Commands;
using Norlania.GUI;

namespace ZenvaVex.Forms.InvoiceGui.Edit {
    internal class DisbursementsPanel : WizardPanel {
        private DisbursementGrid _gridDisbursements;
        private ConceptInvoice _invoice;

        protected override void OnCreateControl() {
            base.OnCreateControl();

            Label lblInfo = GuiMethods.CreateLabel("Vink hieronder aan welke verschotten op deze declaratie moeten worden meegenomen.", 0, 0);
            Controls.Add(lblInfo);

            _gridDisbursements = new DisbursementGrid();
            _gridDisbursements.Name = "InvoiceEditDisbursementsGrid";
            // The grid starts one line below the info label and takes the rest of the panel's
            // height; its anchors keep it sized when the panel is resized.
            _gridDisbursements.Top = _lineHeight;
            _gridDisbursements.Width = Width;
            _gridDisbursements.Height = Height - _lineHeight;
            _gridDisbursements.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            Controls.Add(_gridDisbursements);

            // ReadProperties may have run before the grid existed and returned without loading;
            // replaying it fills the grid now.
            if (_invoice != null) {
                ReadProperties(_invoice);
            }

            // Each notification reloads the grid and resets the ticks to the invoice's stored
            // DisbursementIds, dropping ticks not yet written back.
            Norlania.DataAccess.AbstractClasses.DataChangedEventHandler reload = delegate { LoadDisbursements(); };
            DataChangedEventListener.Instance.DisbursementChanged += reload;
            // The listener is a singleton; a disposed panel must not stay subscribed to it.
            Disposed += (sender, e) => DataChangedEventListener.Instance.DisbursementChanged -= reload;
        }

        public override void ReadProperties(Norlania.BusinessLogic.IBusinessObject obj) {
            // A null obj and an obj of another type both leave _invoice null and raise the same
            // ArgumentNullException.
            _invoice = obj as ConceptInvoice;
            if (_invoice == null) {
                throw new ArgumentNullException("The object to edit is null or not a Invoice.", "obj");
            }

            LoadDisbursements();
        }

        private void LoadDisbursements() {
            if (_invoice == null || _gridDisbursements == null) {
                return;
            }

            ICollection<Guid> disbursements;
            CompanyStructure companyStructure = Configuration.Instance.GetCompanyStructure();
            
            // Debit invoices get billable disbursements for the client, the invoice's case, the
            // company and the employee. The company structure is consulted only for credit
            // invoices.
            if (_invoice.IsDebet) {
                // An empty CaseId passes null instead of a Case built from Guid.Empty.
                Case invoiceCase = _invoice.CaseId == Guid.Empty ? null : new Case(_invoice.CaseId);
                disbursements = InvoiceLogic.GetBillableDisbursements(_invoice.Client, invoiceCase, _invoice.CompanyId, _invoice.EmployeeId);
            }
            else if (companyStructure == CompanyStructure.OnlyCompanies) {
                disbursements = InvoiceLogic.GetNonCreditedInvoicedDisbursementIdsForClientAndCompany(_invoice.ClientId, _invoice.CompanyId);
            }
            else if (companyStructure == CompanyStructure.CompaniesAndLawyers) {
                disbursements = InvoiceLogic.GetNonCreditedInvoicedDisbursementIdsForClientAndLawyer(_invoice.ClientId, _invoice.EmployeeId);
            }
            else {
                disbursements = InvoiceLogic.GetNonCreditedInvoicedDisbursementIdsForClient(_invoice.ClientId);
            }
            
            // The grid loader must match the kind of ids fetched above: open disbursements for
            // debit and invoiced disbursements for credit.
            if (_invoice.IsDebet) {
                _gridDisbursements.LoadDisbursements(disbursements);
            }
            else {
                _gridDisbursements.LoadInvoicedDisbursements(disbursements);
            }
            // Unticking everything first leaves only the invoice's stored DisbursementIds ticked.
            _gridDisbursements.CheckNone();
            _gridDisbursements.CheckRows(_invoice.DisbursementIds);
        }

        public override void WriteProperties(Norlania.BusinessLogic.IBusinessObject obj) {
            if (_invoice == null) {
                return;
            }

            if (_gridDisbursements == null) {
                return;
            }

            // Reference comparison: only the instance given to ReadProperties is accepted.
            if (obj != _invoice) {
                throw new ArgumentException("The object to write to is not the same object we read from.", "obj");
            }

            ICollection<Guid> currentDisbursements = _invoice.DisbursementIds;
            ICollection<Guid> checkedDisbursements = _gridDisbursements.GetCheckedRowIds();

            //remove disbursements.
            foreach (Guid disbursementId in currentDisbursements) {
                if (!checkedDisbursements.Contains(disbursementId)) {
                    _invoice.RemoveDisbursement(disbursementId);
                }
            }

            //add new items
            foreach (Guid disbursementId in checkedDisbursements) {
                if (!currentDisbursements.Contains(disbursementId)) {
                    _invoice.AddDisbursement(disbursementId);
                }
            }
        }
    }
}
