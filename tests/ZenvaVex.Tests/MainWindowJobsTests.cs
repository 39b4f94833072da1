using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using ZenvaVex.Tabs;

namespace ZenvaVex.Tests
{
    /// <summary>Jobs of the main window's tabs and input forms as a user starts them, on the database.</summary>
    [Collection("Database")]
    public class MainWindowJobsTests
    {
        private readonly Employee _employee;

        public MainWindowJobsTests(DatabaseFixture db)
        {
            _employee = new Employee { FullName = "Noor Vos", ShortName = "NV", UserRights = LawyerPermission.AllRights };
            _employee.Save();
            MainForm.Instance.Employee = _employee;
            MainForm.Instance.ReadOnlyMode = false;
        }

        private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        [Fact]
        public void TheTaskBoxStaysInTheSidePanelOfTheRelationsActivitiesAndDisbursementsTabs()
        {
            foreach (Control tab in new Control[] { new ClientsTab(), new ActivitiesTab(), new DisbursementsTab() })
            {
                using (var form = new Form { Width = 1200, Height = 800 })
                {
                    tab.Dock = DockStyle.Fill;
                    form.Controls.Add(tab);
                    form.Show();
                    tab.Refresh();
                    Application.DoEvents();

                    TaskBox tasks = All(tab).OfType<TaskBox>().Single(box => box.Caption == "Taken");
                    TaskBox selection = All(tab).OfType<TaskBox>().Single(box => box.Caption == "Selectie");
                    Assert.Same(selection.Parent, tasks.Parent);
                    Assert.True(tasks.Bottom <= selection.Top, tab.GetType().Name);
                }
            }
        }
    }
}
