using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using ZenvaVex.Controls;
using ZenvaVex.Controls.Filter;
using ZenvaVex.Forms.ReportGui;
using ZenvaVex.GridControls;
using ZenvaVex.Properties;
using UriosCommon;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;

namespace ZenvaVex.Forms.InvoiceGui
{
    // ----------------------------------------------------------------------------
    /// <summary>
    /// iui panel waarmee geregistreerde concept declaraties kunnen worden geopend
    /// </summary>
    internal class ConceptPanel : InvoicePanel
    {
        /// <summary>
        /// Route level this panel pushes on the session when concepts are opened; the same value
        /// keys every user input stored below, so both must stay equal.
        /// </summary>
        private const uint LevelInvoiceMaint = 50331648u;

        public ConceptPanel()
        {
        }

        // ------------------------------------------------------------------------
        public override string Caption
        {
            get
            {
                return "Concept declaraties beheren";
            }
        }

        //--------------------------------------------------------------------
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            CreateSearchBox();
            _gridConceptInvoices = new ConceptInvoiceGrid();
            _gridConceptInvoices.Name = "ConceptInvoiceGrid";
            // The grid sits under the search box, so CreateSearchBox must run first or
            // _searchGroup is still null here.
            _gridConceptInvoices.Top = _searchGroup.Bottom + _y5;
            _gridConceptInvoices.Width = Width;
            // Leaves room at the bottom for the OK and delete buttons and the link labels, which
            // are placed relative to the grid's bottom.
            _gridConceptInvoices.Height = Height - _gridConceptInvoices.Top - DpiAwareY(50);
            _gridConceptInvoices.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(_gridConceptInvoices);

            Button buttonOk = GuiMethods.CreateButton("OK", Width - _x200, _gridConceptInvoices.Bottom + _y5, _x200,
                                                       Resources.arrow_right);
            buttonOk.BackColor = NorlaniaColors.OkGreen;
            buttonOk.Click += OnNextClick;
            buttonOk.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            Controls.Add(buttonOk);

            Button deleteButton = GuiMethods.CreateButton("Verwijderen", buttonOk.Left - DpiAwareX(115),
                                                           _gridConceptInvoices.Bottom + _y5, DpiAwareY(120), Resources.delete);
            deleteButton.Click += OnDeleteClick;
            deleteButton.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
            Controls.Add(deleteButton);

            LinkLabel checkAllButton = new LinkLabel();
            checkAllButton.AutoSize = true;
            checkAllButton.Text = @"alles aanvinken";
            checkAllButton.Top = _gridConceptInvoices.Bottom + _y5;
            checkAllButton.Click += OnCheckAllClick;
            checkAllButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(checkAllButton);

            LinkLabel checkNoneButton = new LinkLabel();
            checkNoneButton.AutoSize = true;
            checkNoneButton.Text = @"alles uitvinken";
            checkNoneButton.Top = checkAllButton.Bottom;
            checkNoneButton.Click += OnCheckNoneClick;
            checkNoneButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            Controls.Add(checkNoneButton);

            // The Excel export link is only offered when the license includes this module.
            if (LicenseManager.Instance.ModuleHuisAdvocaat)
            {
                var exportToExcelLink = new LinkLabel();
                exportToExcelLink.AutoSize = true;
                exportToExcelLink.Text = @"Exporteer naar Excel";
                exportToExcelLink.Top = checkNoneButton.Top;
                exportToExcelLink.Left = checkAllButton.Right;
                exportToExcelLink.Click += OnExportToExcel;
                exportToExcelLink.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                Controls.Add(exportToExcelLink);
            }

            var cs = Configuration.Instance.GetCompanyStructure();
            LinkLabel employeeFilterControl = null;

            // An employee filter is shown only to users with GEBRUIKER permission in an
            // AdvocatenkantoorBinnenInternal setup; an Onderneming setup gets a company filter
            // instead, and any other structure gets no filter.
            if (cs == CompanyStructure.AdvocatenkantoorBinnenInternal &&
                MainForm.Instance.CurrentUserPermissions == LawyerPermission.GEBRUIKER)
            {
                employeeFilterControl = CreateEmployeeFilter();
            }
            else if (cs == CompanyStructure.Onderneming)
            {
                employeeFilterControl = CreateCompanyFilter();
            }
            if (employeeFilterControl != null)
            {
                // The filter shares the row of the "alles aanvinken" link, to its right; when the
                // export link is also present it sits on the next row at the same left.
                employeeFilterControl.Top = checkAllButton.Top;
                employeeFilterControl.Left = checkAllButton.Right;
                employeeFilterControl.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                Controls.Add(employeeFilterControl);
            }
        }

        // --------------------------------------------------------------
        private void OnDeleteClick(object sender, EventArgs e)
        {
            // Deletion works on the selected (highlighted) rows, while opening and exporting work
            // on the checked rows, so the two sets can differ.
            ICollection<Guid> selectedIds = _gridConceptInvoices.GetSelectedRowIds();
            if (selectedIds.Count == 0)
            {
                MessageBox.Show("Er is geen enkel concept geselecteerd.");
                return;
            }

            string message;
            string caption;
            if (selectedIds.Count == 1)
            {
                caption = "Concept verwijderen?";
                message = "Weet u zeker dat u het geselecteerde (blauw gemaakte) concept wilt verwijderen?";
            }
            else
            {
                caption = selectedIds.Count + " concepten verwijderen?";
                message = "Weet u zeker dat u de " + selectedIds.Count +
                               " geselecteerde (blauw gemaakte) concepten wilt verwijderen?";
            }
            if (DialogResult.No == MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
            {
                return;
            }

            // Each id is deleted one by one; this method does not requery the grid afterwards.
            foreach (Guid id in selectedIds)
            {
                Invoice.Delete(id);
            }
        }

        // --------------------------------------------------------------
        protected override void OnNextClick(object sender, EventArgs e)
        {
            // Only checked rows are opened; an empty set stops here before anything is written to
            // the session.
            ICollection<Guid> conceptInvoicesIds = _gridConceptInvoices.GetCheckedRowIds();
            if (conceptInvoicesIds.Count == 0)
            {
                MessageBox.Show("U heeft geen enkel concept aangevinkt. Vink een of meer concepten die u wilt openen aan.");
                return;
            }
            // Refuses to continue when any checked concept has no owner for the current company
            // structure, so no route or input is added for a partial set.
            if (!CheckOwnerIds(conceptInvoicesIds))
            {
                return;
            }
            
            // The route level must be added before the user inputs that are keyed by it.
            _session.AddToRoute(LevelInvoiceMaint);

            // zet de te gebruiken invoicedate. Dit is de datum van vandaag
            _session.AddUserInput(LevelInvoiceMaint, InvoiceWizardSession.SessionKeys.InvoiceDate,
                                  DateTime.Today);

            // Every checked invoice id is added under the same key, so the next step receives all
            // of them, in the collection's order.
            foreach (Guid invoiceId in conceptInvoicesIds)
            {
                _session.AddUserInput(LevelInvoiceMaint,
                                       InvoiceWizardSession.SessionKeys.InvoiceId, invoiceId);
            }

            RaiseOkClickedEvent(sender, e);
        }

        // --------------------------------------------------------------
        private bool CheckOwnerIds(ICollection<Guid> conceptInvoicesIds)
        {
            string message = string.Empty;
            // Which owner column must be filled depends on the company structure read when the
            // panel was built: the company for Onderneming, the employee for
            // AdvocatenkantoorBinnenInternal; for any other structure nothing is checked and the
            // method returns true.
            var checkCompany = _companyStructure == CompanyStructure.Onderneming;
            var checkEmployee = _companyStructure == CompanyStructure.AdvocatenkantoorBinnenInternal;

            if (checkCompany || checkEmployee)
            {
                // controleer eerst of er nog geldige koppelingen zijn bij concepten.
                // Waarschijnlijk zijn dit oude concepten van toen Rechtsvorm anders was ingesteld.
                using (var command = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    command.TableName = "Invoices";
                    command.AddField("InvoicesCompanyGUID");
                    command.AddField("InvoicesEmployeeGUID");
                    command.AddField("InvoicesConcerning");
                    command.AddField("InvoicesDate");
                    command.Where.AddWhere("InvoicesGUID", conceptInvoicesIds);
                    command.Execute();
                    while (command.Read())
                    {
                        if ((checkCompany && command.GetGuid("InvoicesCompanyGUID") == Guid.Empty) ||
                            (checkEmployee && command.GetGuid("InvoicesEmployeeGUID") == Guid.Empty))
                        {
                            // Collects one line per concept without an owner, holding its date and
                            // subject, so the user can find the concepts to delete.
                            message += DateTools.ToShortDutchDate(command.GetDateTime("InvoicesDate")) + " " +
                                       command.GetString("InvoicesConcerning") + Environment.NewLine;
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(message))
            {
                MessageBox.Show("De onderstaande concepten zijn gemaakt toen Rechtsvorm anders was ingesteld. " +
                    "Derhalve is van deze concepten niet bekend bij welke afzender (advocaat of onderneming) deze horen. " +
                    "Verwijder deze concepten en maak deze opnieuw." + Environment.NewLine + message);
                return false;
            }
            return true;
        }

        //------------------------------------------------------------
        private void OnCheckAllClick(object sender, EventArgs e)
        {
            // The link labels exist only after OnCreateControl, but the grid is checked anyway so
            // a click before creation does nothing.
            if (_gridConceptInvoices == null)
            {
                return;
            }
            _gridConceptInvoices.CheckAll();
        }

        //------------------------------------------------------------
        private void OnCheckNoneClick(object sender, EventArgs e)
        {
            if (_gridConceptInvoices == null)
            {
                return;
            }
            _gridConceptInvoices.CheckNone();
        }

        private void OnExportToExcel(object sender, EventArgs e)
        {
            if (_gridConceptInvoices == null)
            {
                return;
            }

            ICollection<Guid> conceptInvoicesIds = _gridConceptInvoices.GetCheckedRowIds();
            if (conceptInvoicesIds.Count == 0)
            {
                MessageBox.Show("Er is geen enkel concept aangevinkt.");
                return;
            }

            // When the user cancels the save dialog, nothing is exported.
            var (isFileName, fileName) = Tools.GetCSVFileNameFromSaveFileDialog(this);
            if (isFileName is false)
            {
                return;
            }

            try
            {
                var form = new ExportConceptInvoices(conceptInvoicesIds, fileName);
                form.CreateAndSaveExcelFile();

                if (DialogResult.Yes == MessageBox.Show(
                    "De aangevinkte declaraties zijn opgeslagen in bestand " + fileName + "." + Environment.NewLine +
                    "Wilt u dit bestand nu openen? ", "Klaar met exporteren", MessageBoxButtons.YesNo))
                {
                    // Opens the file with whatever program the shell associates with its
                    // extension.
                    Process.Start(fileName);
                }
            }
            catch (IOException)
            {
                MessageBox.Show("Het bestand " + fileName + " is op het moment in gebruik en kan dus niet worden overschreven.");
            }
        }

        // -----------------------------
        private void CreateSearchBox()
        {
            _searchGroup = new SearchBox();
            _searchGroup.ButtonsPosition = ButtonsPosition.ButtonsPositionRight;
            _searchGroup.Clear += OnSearchClear;
            _searchGroup.Search += OnSearch;
            _searchGroup.Width = Width;
            _searchGroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(_searchGroup);
        }

        // ----------------------------------------------------------------
        private void OnSearchClear(object sender, EventArgs e)
        {
            _gridConceptInvoices.ClearSearch();
        }

        // ----------------------------------------------------------------
        private void OnSearch(object sender, SearchBox.SearchEventArgs e)
        {
            _gridConceptInvoices.Search(e.SearchString);
        }

        // ------------------------------------------------
        private LinkLabel CreateEmployeeFilter()
        {
            var linkEmployeeFilter = new EmployeeFilterLink(null);
            linkEmployeeFilter.FilterChanged += delegate
            {
                // A filter change writes the chosen employee into the grid filter and then
                // requeries; without the requery the grid keeps showing the old rows.
                _gridConceptInvoices.Filter.EmployeeId = linkEmployeeFilter.EmployeeId;
                _gridConceptInvoices.Requery();
            };
            return linkEmployeeFilter;
        }

        // ------------------------------------------------
        private LinkLabel CreateCompanyFilter()
        {
            var linkCompnayFilter = new CompanyFilterLink();
            linkCompnayFilter.FilterChanged += delegate
            {
                _gridConceptInvoices.Filter.CompanyId = linkCompnayFilter.CompanyId;
                _gridConceptInvoices.Requery();
            };
            return linkCompnayFilter;
        }

        private ConceptInvoiceGrid _gridConceptInvoices;
        private SearchBox _searchGroup;
        /// <summary>
        /// Read once when the panel is constructed; a later change to the company structure is not
        /// seen by CheckOwnerIds.
        /// </summary>
        private readonly CompanyStructure _companyStructure = Configuration.Instance.GetCompanyStructure();
    }
}
