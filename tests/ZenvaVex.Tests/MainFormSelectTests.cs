/*
 * Checks that MainForm's two tab-selection calls leave the requested tab selected and already
 * holding a list view. Each call gets a case id and a billing state, first for disbursements and
 * then for activities. A saved employee is put on the window, which is shown and pumped before
 * selecting and closed in finally even when an assert fails.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using Xunit;
using ZenvaVex.Tabs;

namespace ZenvaVex.Tests
{
    [Collection("Database")]
    public class MainFormSelectTests
    {
        /// <summary>
        /// The fixture is taken only so that xUnit shares the "Database" collection setup with this
        /// class; the test never reads it.
        /// </summary>
        public MainFormSelectTests(DatabaseFixture db) { }

        /// <summary>A link of a case summary opens the disbursements tab, built at once and filtered on the case.</summary>
        [Fact]
        public void SelectingATabBuildsItForTheCaller()
        {
            var employee = new Employee { FullName = "Hans Wit", ShortName = "HW" };
            employee.Save();
            MainForm form = MainForm.Instance;
            form.Employee = employee;
            try
            {
                form.Show();
                Application.DoEvents();
                form.SelectDisbursementsTab(new CaseGuidAndIsBilled(Guid.NewGuid(), NoPartialYes.No));
                // Single expects exactly one TabControl on the form and throws on none or several;
                // Controls[0] is the content control placed on the selected tab.
                Control selected = form.Controls.OfType<TabControl>().Single().SelectedTab.Controls[0];
                Assert.IsType<DisbursementsTab>(selected);
                Assert.NotEmpty(selected.Controls.OfType<ZenvaVex.GridControls.UriosListView>());

                form.SelectActivitiesTab(new CaseGuidAndIsBilled(Guid.NewGuid(), NoPartialYes.Partial));
                selected = form.Controls.OfType<TabControl>().Single().SelectedTab.Controls[0];
                Assert.IsType<ActivitiesTab>(selected);
                Assert.NotEmpty(selected.Controls.OfType<ZenvaVex.GridControls.UriosListView>());
            }
            finally
            {
                form.Close();
            }
        }
    }
}
