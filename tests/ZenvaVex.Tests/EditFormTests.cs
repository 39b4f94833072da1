/*
 * Checks EditForm with a small panel that maps one text box to one employee property. When a tab
 * is added, the form fills that panel from the business object. Opslaan writes every tab back into
 * the object and stores it. In wizard mode a tab's edits pass to the next tab when the selection
 * changes, and the delete button closes the form only if its handler reports a deletion. Each test
 * saves its own employee in the shared database.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon.BusinessLayer.Entities;
using Xunit;
using ZenvaVex.Forms;

namespace ZenvaVex.Tests
{
    [Collection("Database")]
    public class EditFormTests
    {
        /// <summary>
        /// The fixture is taken only so that the class runs against the Database collection's
        /// database.
        /// </summary>
        public EditFormTests(DatabaseFixture db) { }

        /// <summary>A page that edits one text of an employee.</summary>
        private class NamePanel : WizardPanel
        {
            /// <summary>
            /// The panel's only control. Its text mirrors FullName, or ShortName when the panel is
            /// built with code set to true.
            /// </summary>
            public readonly TextBox Box = new TextBox();
            /// <summary>
            /// Counts ReadProperties calls. The wizard-mode test expects 2 on the second tab: one
            /// read when it is added and one when it is selected.
            /// </summary>
            public int Reads;
            private readonly bool _code;

            public NamePanel(bool code = false)
            {
                _code = code;
                Controls.Add(Box);
            }

            public override void ReadProperties(IBusinessObject obj)
            {
                Reads++;
                var employee = (Employee)obj;
                Box.Text = _code ? employee.ShortName : employee.FullName;
            }

            public override void WriteProperties(IBusinessObject obj)
            {
                var employee = (Employee)obj;
                if (_code) employee.ShortName = Box.Text; else employee.FullName = Box.Text;
            }
        }

        private static Employee NewEmployee()
        {
            var employee = new Employee { FullName = "Iris Bos", ShortName = "IB" };
            employee.Save();
            return employee;
        }

        [Fact]
        public void SavingWritesEveryTabIntoTheObjectAndStoresIt()
        {
            Employee employee = NewEmployee();
            var name = new NamePanel();
            var code = new NamePanel(true);
            using (var form = new EditForm { BusinessObject = new Employee(employee.Id), Caption = "Medewerker bewerken" })
            {
                form.AddTab("Naam", name);
                form.AddTab("Code", code);
                // Both boxes are already filled before Show, because the form reads the object
                // into each panel as its tab is added.
                Assert.Equal("Iris Bos", name.Box.Text);
                Assert.Equal("IB", code.Box.Text);

                form.Show();
                Application.DoEvents();
                name.Box.Text = "Iris de Bos";
                code.Box.Text = "IDB";
                // Opslaan is found among the buttons of the form's direct child panels by its
                // trimmed text. The click must leave DialogResult set to OK.
                form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single(b => b.Text.Trim() == "Opslaan").PerformClick();

                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            // Reloaded by id, so the check sees what Opslaan stored rather than the edited object.
            var stored = new Employee(employee.Id);
            Assert.Equal("Iris de Bos", stored.FullName);
            Assert.Equal("IDB", stored.ShortName);
        }

        [Fact]
        public void InWizardModeTheTabsHandOnTheirChanges()
        {
            var employee = new Employee(NewEmployee().Id);
            var first = new NamePanel();
            var second = new NamePanel();
            using (var form = new EditForm { BusinessObject = employee, InWizardMode = true })
            {
                form.AddTab("Een", first);
                form.AddTab("Twee", second);
                form.Show();
                Application.DoEvents();

                first.Box.Text = "Iris Bos-Jansen";
                form.Tab.SelectTab(1);
                // Selecting the second tab writes the first tab into the shared employee and reads
                // it into the second tab, which then shows the new name.
                Assert.Equal("Iris Bos-Jansen", employee.FullName);
                Assert.Equal("Iris Bos-Jansen", second.Box.Text);
                Assert.Equal(2, second.Reads);
                form.Close();
            }
            // Closing without Opslaan stores nothing: the database keeps the old name even though
            // the object in memory changed.
            Assert.Equal("Iris Bos", new Employee(employee.Id).FullName);
        }

        [Fact]
        public void DeleteClosesTheFormOnlyWhenTheHandlerDeleted()
        {
            Employee employee = NewEmployee();
            using (var form = new EditForm { BusinessObject = employee, ShowDeleteButton = true, CaptionDeleteButton = "Verwijder medewerker" })
            {
                Guid asked = Guid.Empty;
                bool delete = false;
                // The handler records the id it was asked about and reports the outcome through
                // e.IsDeleted, which the test switches between the two clicks.
                form.DeleteButtonClicked += (sender, e) => { asked = e.Id; e.IsDeleted = delete; };
                form.Show();
                Application.DoEvents();
                Button button = form.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Single(b => b.Text.Trim() == "Verwijder medewerker");

                button.PerformClick();
                Assert.Equal(employee.Id, asked);
                // With IsDeleted false the form stays open and its result stays None. After the
                // second click it must be OK.
                Assert.False(form.IsDisposed);
                Assert.Equal(DialogResult.None, form.DialogResult);

                delete = true;
                button.PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
        }
    }
}
