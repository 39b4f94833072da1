/*
 * Runs the reminder wizard and its shortcuts. Each route step is a uint id, and SetNextPanel
 * switches on the first level: with no choice it shows StartPanel; the client choice shows
 * ClientPanel until that panel adds its own level-two id; the due-reminder choices and the
 * shortcuts fill the session with today's date and the invoices that ReminderLogic finds due; the
 * draft choice shows the concept grid. Every input is stored under the id of the step that made
 * it, so "Vorige" (WithdrawOneStep) also forgets it. ShowPreview then closes the wizard, generates
 * the reminders from the session and opens a PrintPreviewForm whose print, edit and save events
 * this class handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.ValueTypes;
using ZenvaVex.Commands;
using ZenvaVex.GridControls;
using ZenvaVex.Forms.PrintPreviewGui;

namespace ZenvaVex.Forms.ReminderGui
{
    /// <summary>
    /// Makes reminders: for one relation (its unpaid invoices, chosen on a step) or for every
    /// invoice that is due for a first, second or final reminder, then shows them to be made final
    /// (printed, saved or sent) or saved as concepts. The draft choice opens the concept reminders.
    /// </summary>
    internal class NewReminderWizard : PathWizard
    {
        /// <summary>
        /// These are the level-one route ids that SetNextPanel switches on. ClientPanel adds its
        /// own 0x01000000 as level two, so a finished client route ORs to 0x11000000.
        /// </summary>
        private const uint ClientPage = 0x10000000u, FirstReminderPage = 0x20000000u, SecondReminderPage = 0x30000000u,
            FinalReminderPage = 0x40000000u, DraftPage = 0x50000000u;
        /// <summary>
        /// Set by ShowPreview and used afterwards by the print and edit handlers.
        /// </summary>
        private PrintPreviewForm _previewForm;
        /// <summary>
        /// The reminders currently in the preview; ShowPreview replaces this list.
        /// </summary>
        private IList<Reminder> _reminders;

        public NewReminderWizard()
        {
            _session = new ReminderWizardSession();
        }

        /// <summary>The sender (company or lawyer, by the office structure) whose invoices are reminded; Guid.Empty for the office.</summary>
        public Guid CheckSenderId { get; set; }

        public override void StartWizard()
        {
            // If the template check fails, the wizard is never shown.
            if (!ReminderCommands.CheckTemplateFiles())
                return;
            _wizardForm.Caption = "Nieuwe herinnering(en) maken";
            _wizardForm.CaptionColor = Global.InvoiceDarkColor;
            // Going back drops the last route id, together with its inputs, and then recomputes
            // the step from what remains.
            _wizardForm.PreviousClicked += (sender, e) =>
            {
                _session.WithdrawOneStep();
                SetNextPanel();
            };
            // The first step is placed before the form is shown.
            SetNextPanel();
            GuiMethods.ShowForm(_wizardForm);
        }

        public void CreateFirstReminders() => CreateDueReminders(FirstReminderPage, ReminderType.FirstReminder);
        public void CreateSecondReminders() => CreateDueReminders(SecondReminderPage, ReminderType.SecondReminder);
        public void CreateLastReminders() => CreateDueReminders(FinalReminderPage, ReminderType.FinalReminder);

        /// <summary>Reminds, without wizard steps, every invoice of the sender that is due for type today.</summary>
        private void CreateDueReminders(uint page, ReminderType type)
        {
            if (!ReminderCommands.CheckTemplateFiles())
                return;
            // This builds the same route and inputs a start-panel choice would, keyed by page, and
            // then skips straight to the preview.
            _session.AddToRoute(page);
            _session.AddUserInput(page, ReminderWizardSession.SessionKeys.ReminderType, type);
            _session.AddUserInput(page, ReminderWizardSession.SessionKeys.ReminderDate, DateTime.Today);
            var logic = new ReminderLogic(LetterSender.For(CheckSenderId, CheckSenderId), DateTime.Today);
            foreach (FinalInvoice invoice in logic.GetInvoicesToRemind(type))
                _session.AddUserInput(page, ReminderWizardSession.SessionKeys.InvoiceId, invoice.Id);
            ShowPreview();
        }

        protected override void SetNextPanel()
        {
            // Unhooks the old step so that only the panel now shown can advance the wizard.
            if (_panel != null)
                _panel.OkClicked -= _okClickedHandler;
            // "Vorige" is enabled only once a level-one choice exists.
            _wizardForm.PreviousButtonEnabled = _session.Level1 != 0;
            switch (_session.Level1)
            {
                case 0:
                    _panel = new StartPanel();
                    break;
                case ClientPage:
                    // Level2 becomes non-zero only after ClientPanel's OnNextClick has added its
                    // route id.
                    if (_session.Level2 == 0)
                        _panel = new ClientPanel();
                    else
                        ShowPreview();
                    break;
                case FirstReminderPage:
                case SecondReminderPage:
                case FinalReminderPage:
                    // This requires a ReminderType input already in the session; without one,
                    // GetTypedValue throws KeyNotFoundException.
                    var type = _session.GetTypedValue<ReminderType>(ReminderWizardSession.SessionKeys.ReminderType);
                    // The date and the invoice ids are stored under the level-one id, so
                    // withdrawing that step removes them as well.
                    _session.AddUserInput(_session.Level1, ReminderWizardSession.SessionKeys.ReminderDate, DateTime.Today);
                    var logic = new ReminderLogic(LetterSender.For(CheckSenderId, CheckSenderId), DateTime.Today);
                    foreach (FinalInvoice invoice in logic.GetInvoicesToRemind(type))
                        _session.AddUserInput(_session.Level1, ReminderWizardSession.SessionKeys.InvoiceId, invoice.Id);
                    ShowPreview();
                    break;
                case DraftPage:
                    _panel = new ConceptsPanel();
                    break;
            }
            // This guards the preview paths: once ShowPreview has closed the wizard and the form
            // is disposed, no panel is put back on it.
            if (_wizardForm.IsDisposed)
                return;
            _panel.Session = _session;
            _wizardForm.CurrentPanel = _panel;
            // This is subscribed after the panel is shown; the panel's OkClicked calls
            // SetNextPanel again.
            _panel.OkClicked += _okClickedHandler;
        }

        private void ShowPreview()
        {
            if (!_wizardForm.IsDisposed)
                _wizardForm.Close();
            // GetAllValues is non-generic, so it is cast before Any(). Without any invoice ids, no
            // generator runs and the list is empty; for example, CreateFirstReminders with nothing
            // due ends in the message below, and no preview opens.
            _reminders = _session.GetAllValues(ReminderWizardSession.SessionKeys.InvoiceId).Cast<object>().Any()
                ? new ReminderGenerator(_session).CreateReminders().ToList() : new List<Reminder>();
            if (_reminders.Count == 0)
            {
                MessageBox.Show("Er zijn geen declaraties om te herinneren.");
                return;
            }
            _previewForm = new PrintPreviewForm(ReminderCommands.GeneratePrintableReminders(_reminders))
            {
                IsInvoiceNumberVisible = false,
                IsSpecificationCheckVisible = false,
                IsShowMemoButtonVisible = false,
                IsDeleteDocumentVisible = false
            };
            // Both print buttons share one handler; each button's Tag decides whether it makes
            // final or only prints.
            _previewForm.PrintFinalVersionClicked += OnPrintClicked;
            _previewForm.PrintClicked += OnPrintClicked;
            _previewForm.EditDocumentClicked += (sender, e) =>
            {
                // The reminder is found from the page shown, by matching its source id to the
                // reminder id; if no reminder matches, nothing happens.
                Reminder reminder = _reminders.FirstOrDefault(r => r.Id == _previewForm.CurrentSourceId);
                if (reminder == null) return;
                new Edit.EditReminder { Reminder = reminder }.Show();
                // The pages are rebuilt from the same reminder objects, and RefreshPreview keeps
                // the page index inside the new page count.
                _previewForm.SetPrintableDocuments(ReminderCommands.GeneratePrintableReminders(_reminders));
                _previewForm.RefreshPreview();
            };
            _previewForm.SaveAsConceptClicked += (sender, e) =>
            {
                foreach (Reminder reminder in _reminders)
                    reminder.Save();
                // Every reminder is saved, and the message is singular or plural by count.
                MessageBox.Show(_reminders.Count == 1 ? "De herinnering is opgeslagen als concept." : "De herinneringen zijn opgeslagen als concept.");
            };
            GuiMethods.ShowForm(_previewForm);
        }

        private void OnPrintClicked(object sender, EventArgs e)
        {
            // The sender must be one of the preview's print buttons; its bool Tag is the "final"
            // flag.
            bool final = (bool)((Button)sender).Tag;
            var dialog = new MakingFinalForm(final, true, final ? "Definitief maken" : "Concept afdrukken", false);
            // Cancelling the dialog prints nothing.
            if (dialog.ShowDialog() != DialogResult.Cancel)
                ReminderCommands.PrintReminders(final, dialog, _reminders, _previewForm);
        }

        /// <summary>Step "Concepten openen / bewerken": the concept reminders, to show (and make final), edit or delete.</summary>
        private class ConceptsPanel : PathWizardPanel
        {
            private ConceptReminderGrid _grid;

            public override string Caption => "Conceptherinneringen";

            /// <summary>
            /// The controls are built here, not in the constructor, so they are sized from the
            /// bounds the wizard form has already given the panel.
            /// </summary>
            protected override void OnCreateControl()
            {
                base.OnCreateControl();
                _grid = new ConceptReminderGrid { Top = 0, Width = ClientSize.Width, Height = ClientSize.Height - _y50 };
                _grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                Controls.Add(_grid);
                int left = 0;
                // Three buttons in a row along the bottom, at x = 0, _x100 + _x10 and 2 × (_x100 +
                // _x10); each one acts on the grid's selected reminder ids.
                foreach (var (text, action) in new (string, Action<List<Guid>>)[]
                {
                    ("Tonen", ids => ReminderCommands.ShowReminders(ids)),
                    ("Bewerken", ids => { foreach (Guid id in ids) new Edit.EditReminder { Reminder = new Reminder(id) }.Show(); }),
                    ("Verwijderen", ids => ReminderCommands.DeleteReminders(ids))
                })
                {
                    Button button = GuiMethods.CreateButton(text, left, ClientSize.Height - _y25, _x100);
                    button.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
                    button.Click += (sender, e) =>
                    {
                        List<Guid> ids = _grid.GetSelectedRowIds();
                        // With nothing selected, only a message is shown and the action is not
                        // run.
                        if (ids.Count == 0)
                            MessageBox.Show("U heeft geen herinnering geselecteerd.");
                        else
                            action(ids);
                    };
                    Controls.Add(button);
                    left += _x100 + _x10;
                }
            }
        }

        /// <summary>Step for one relation: the date and the relation's unpaid invoices to put on the reminder.</summary>
        private class ClientPanel : PathWizardPanel
        {
            /// <summary>
            /// This is the level-two route id, and also the step id under which this panel's inputs
            /// are stored.
            /// </summary>
            private const uint Route = 0x01000000u;
            private Norlania.GUI.FlatTextBox _textDate, _textClient;
            private CoupleData _searchClient;
            private Edit.InvoiceGrid _grid;

            public override string Caption => "Herinnering aan één relatie";

            protected override void OnCreateControl()
            {
                base.OnCreateControl();
                int y = _lineHeight;
                _textDate = GuiMethods.CreateTextBox(_x100, y, _x200);
                _textDate.Type = Norlania.GUI.FlatTextBoxType.Date;
                _textDate.DateValue = DateTime.Today;
                Controls.Add(GuiMethods.CreateLabel("Datum", 0, y));
                Controls.Add(_textDate);
                y += _lineHeight;
                _textClient = GuiMethods.CreateTextBox(_x100, y, _x300);
                var clients = new ClientList();
                clients.ReadList(new ClientFilter());
                // The list is read with an empty ClientFilter; the CoupleData object links it to
                // the client text box.
                _searchClient = new CoupleData(clients) { InputBox = _textClient, InputForm = FindForm() };
                // The invoices are reloaded when the chosen client changes and when the client box
                // loses focus; changing only the date does not reload them.
                _searchClient.SelectionChanged += (sender, e) => ReadInvoices();
                _textClient.Leave += (sender, e) => ReadInvoices();
                Controls.Add(GuiMethods.CreateLabel("Relatie", 0, y));
                Controls.Add(_textClient);
                y += 2 * _lineHeight;
                // The grid fills the panel below the two input lines and leaves _y50 for the
                // "Volgende" button.
                _grid = new Edit.InvoiceGrid { Top = y, Width = ClientSize.Width, Height = ClientSize.Height - y - _y50 };
                _grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                Controls.Add(_grid);
                Button next = GuiMethods.CreateButton("Volgende", ClientSize.Width - _x200, ClientSize.Height - _y25, _x200, Properties.Resources.arrow_right);
                next.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                next.Click += OnNextClick;
                Controls.Add(next);
            }

            private void ReadInvoices()
            {
                // Without a chosen client, the grid keeps its current rows.
                if (_searchClient.GetId() == Guid.Empty) return;
                _grid.Refresh(new ReminderLogic(LetterSender.Office, _textDate.DateValue).GetInvoicesForClient(_searchClient.GetId()));
                // Every unpaid invoice starts checked, so by default the reminder covers them all.
                _grid.CheckAll();
            }

            private void OnNextClick(object sender, EventArgs e)
            {
                var invoiceIds = _grid.GetCheckedRowIds();
                // Nothing is recorded until there is a client and at least one checked invoice.
                if (_searchClient.GetId() == Guid.Empty || invoiceIds.Count == 0)
                {
                    MessageBox.Show("Kies een relatie en ten minste één declaratie.");
                    return;
                }
                // The route id, client, date and invoice ids are all recorded under Route before
                // OkClicked, because SetNextPanel then sees Level2 != 0 and goes straight to the
                // preview.
                _session.AddToRoute(Route);
                _session.AddUserInput(Route, ReminderWizardSession.SessionKeys.ClientId, _searchClient.GetId());
                _session.AddUserInput(Route, ReminderWizardSession.SessionKeys.ReminderDate, _textDate.DateValue);
                foreach (Guid invoiceId in invoiceIds)
                    _session.AddUserInput(Route, ReminderWizardSession.SessionKeys.InvoiceId, invoiceId);
                RaiseOkClickedEvent(sender, e);
            }
        }
    }
}
