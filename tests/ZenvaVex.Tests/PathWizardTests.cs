/*
 * Checks the wizard's route bookkeeping on a bare PathWizardSession, then drives the real report
 * wizard form by clicking its choice buttons. The session tests add route choices and user inputs
 * keyed by a private enum, step back, and read values back typed, with or without a default. The
 * form test runs in the shared database collection. It switches an office setting on, starts the
 * wizard and follows two choices, then steps the session back one level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZenvaVex.Forms;
using ZenvaVex.Forms.ReportGui;

namespace ZenvaVex.Tests
{
    public class PathWizardSessionTests
    {
        /// <summary>
        /// The session takes these enum values as input keys, so the tests need none of the
        /// program's own keys.
        /// </summary>
        private enum Keys { Date, InvoiceId }

        [Fact]
        public void RouteIsTheChoicesOfAllLevels()
        {
            var session = new PathWizardSession();
            session.AddToRoute(0x70000000);
            session.AddToRoute(0x0A000000);
            // Each choice fills its own level of the route: 0x70000000 then 0x0A000000 combine to
            // 0x7A000000. Each level reads back only its part, and Level3 stays 0 because no third
            // choice was made.
            Assert.Equal(0x7A000000u, session.Route);
            Assert.Equal(0x70000000u, session.Level1);
            Assert.Equal(0x0A000000u, session.Level2);
            Assert.Equal(0u, session.Level3);
        }

        [Fact]
        public void SteppingBackForgetsWhatThatStepEntered()
        {
            var session = new PathWizardSession();
            session.AddToRoute(0x10000000);
            // The first argument ties an input to the route step that entered it; here the date
            // belongs to the first step.
            session.AddUserInput(0x10000000, Keys.Date, new DateTime(2026, 1, 31));
            session.AddToRoute(0x01000000);
            // The same key entered twice under the second step keeps both values, so
            // GetAllValuesTyped returns two.
            session.AddUserInput(0x01000000, Keys.InvoiceId, Guid.Empty);
            session.AddUserInput(0x01000000, Keys.InvoiceId, Guid.Empty);

            Assert.Equal(2, session.GetAllValuesTyped<Guid>(Keys.InvoiceId).Count);
            // Withdrawing the last step drops the inputs registered under it. The invoice ids
            // vanish, the date from the earlier step stays, and the route falls back to the first
            // choice.
            session.WithdrawOneStep();
            Assert.Empty(session.GetAllValuesTyped<Guid>(Keys.InvoiceId));
            Assert.Equal(new DateTime(2026, 1, 31), session.GetTypedValue<DateTime>(Keys.Date));
            Assert.Equal(0x10000000u, session.Route);
        }

        [Fact]
        public void MissingValueGivesTheDefaultOrFails()
        {
            var session = new PathWizardSession();
            // With no value stored for the key, the overload with a default returns that default,
            // while the overload without one throws KeyNotFoundException.
            Assert.Equal(DateTime.Today, session.GetTypedValue(Keys.Date, DateTime.Today));
            Assert.Throws<KeyNotFoundException>(() => session.GetTypedValue<DateTime>(Keys.Date));
            session.AddUserInput(0, Keys.Date, new DateTime(2026, 2, 1));
            // ChangeUserInput replaces the stored value instead of adding one, so the key holds a
            // single value afterwards.
            session.ChangeUserInput(Keys.Date, new DateTime(2026, 3, 1));
            Assert.Equal(new[] { new DateTime(2026, 3, 1) }, session.GetAllValuesTyped<DateTime>(Keys.Date));
        }
    }

    [Collection("Database")]
    public class ReportWizardTests
    {
        public ReportWizardTests(DatabaseFixture db) { }

        /// <summary>
        /// Exposes the wizard's _wizardForm field, which the test cannot reach from outside,
        /// through a public property.
        /// </summary>
        private class OpenReportWizard : ReportWizard
        {
            public PathWizardForm Form => _wizardForm;
        }

        private static void Choose(PathWizardForm form, uint code)
        {
            // Finds the one button on the current panel whose Tag holds the choice code. Single
            // throws, and so fails the test, if no button or more than one carries it. DoEvents
            // lets the click's panel change run before the caller asserts.
            Button button = form.CurrentPanel.Controls.OfType<Button>().Single(b => b.Tag is uint tag && tag == code);
            button.PerformClick();
            Application.DoEvents();
        }

        [Fact]
        public void ExportPathLeadsToThePackagesInvoiceListAndBack()
        {
            // Set before the wizard is created, so the wizard starts with the export module
            // setting on.
            UriosCommon.BusinessLayer.Configuration.Instance.SetOfficeSetting("ModuleExportSnelStart", true);
            var wizard = new OpenReportWizard();
            wizard.StartWizard();
            PathWizardForm form = wizard.Form;
            try
            {
                Application.DoEvents();
                // The first panel has nothing to go back to, so Previous is disabled; after two
                // choices it is enabled.
                Assert.False(form.PreviousButtonEnabled);
                Choose(form, ReportWizardSession.CHOICE1_REPORT_EXPORT);
                Assert.Equal("Declaraties exporteren naar", form.CurrentPanel.Caption);
                Choose(form, ReportWizardSession.CHOICE2_EXPORT_ACCOUNT_VIEW_DECLARATIES);
                Assert.IsType<ExportAccountViewInvoices>(form.CurrentPanel);
                Assert.True(form.PreviousButtonEnabled);

                // Stepping back on the session itself, not through the form, leaves the route at
                // the first choice alone.
                wizard.Session.WithdrawOneStep();
                Assert.Equal(ReportWizardSession.CHOICE1_REPORT_EXPORT, wizard.Session.Route);
            }
            finally
            {
                // Closing in finally keeps a failed assertion from leaving the form open for later
                // tests in the collection.
                form.Close();
            }
        }
    }
}
