/*
 * Tests MainForm as start-up leaves it and how it follows the employee set on it. The tests cover
 * the title, tab captions and menu, the permissions and invoice senders worked out from the
 * employee and the office structure, the nested wait cursor, and the password check of the login
 * form. Each test saves its own employees through NewEmployee into the shared database. The
 * invoice-sender test puts the office structure back to one company and clears the employee in
 * finally.
 */
using System.Linq;
using System.Windows.Forms;
using Norlania.DataAccess.DataCommands;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using ZenvaVex.Forms.EmployeeGui;

namespace ZenvaVex.Tests
{
    [Collection("Database")]
    public class MainFormTests
    {
        private readonly DatabaseFixture _db;

        public MainFormTests(DatabaseFixture db) { _db = db; }

        /// <summary>
        /// The short name is the first two letters upper-cased, so a name shorter than two
        /// characters makes Substring throw. A password is set only when one is given, with an
        /// empty string as the old password, and the employee is saved before it is returned.
        /// </summary>
        private static Employee NewEmployee(string name, LawyerPermission rights, string password = null)
        {
            var employee = new Employee { FullName = name, ShortName = name.Substring(0, 2).ToUpper(), UserRights = rights };
            if (password != null) employee.SetNewPassword(string.Empty, password);
            employee.Save();
            return employee;
        }

        /// <summary>What Main does once the licence check has let start-up go on.</summary>
        [Fact]
        public void MainFormOpensOnAFreshDatabaseWithItsTabs()
        {
            Employee employee = NewEmployee("Anna de Vries", LawyerPermission.AllRights);
            Configuration.Instance.SetOfficeSetting("DefEmployee", employee.Id);

            MainForm form = MainForm.Instance;
            form.Text += " " + LocalConfig.Instance.Database;
            form.ReadOnlyMode = false;
            // The employee is loaded by the id stored in the DefEmployee office setting, so the
            // setting must round-trip. Guid.Empty is the fallback when the setting is absent.
            form.Employee = new Employee(Configuration.Instance.GetSettingAsGUID("DefEmployee", System.Guid.Empty));
            try
            {
                form.Show();
                Application.DoEvents();

                Assert.EndsWith(_db.DatabaseName, form.Text);
                Assert.Equal("Anna de Vries", form.Employee.FullName);
                // The cockpit first, then every list tab with its ITabItem caption.
                string[] captions = form.TabCaptions.ToArray();
                Assert.Equal("Cockpit", captions[0]);
                // Tab 0 is skipped on both sides, and the remaining captions must equal, in order,
                // the Text of each tab item cast to ITabItem.
                Assert.Equal(captions.Skip(1), form.TabItems.Skip(1).Cast<ZenvaVex.Tabs.ITabItem>().Select(tab => tab.Text));
                var menuItems = form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(menu => menu.DropDownItems.OfType<ToolStripItem>());
                Assert.Contains(menuItems, item => item.Text.StartsWith("&Rapportages"));
            }
            finally
            {
                form.Close();
            }
            // After Close the form is disposed and MainForm.Instance hands out a different object,
            // so later tests get a new window.
            Assert.True(form.IsDisposed);
            Assert.NotSame(form, MainForm.Instance);
        }

        [Fact]
        public void RightsFollowTheEmployee()
        {
            MainForm form = MainForm.Instance;
            form.Employee = NewEmployee("Bert Jansen", LawyerPermission.AllPermissionOwnInvoicesReminders);
            Assert.Equal(LawyerPermission.AllPermissionOwnInvoicesReminders, form.CurrentUserPermissions);
            // The own-invoices permission makes the form limit financial information to the
            // employee's own, while OnlyActivities does not. With no employee at all, the
            // permissions read as AllRights.
            Assert.True(form.OnlyOwnFinancialInformation);

            form.Employee = NewEmployee("Carla Smit", LawyerPermission.OnlyActivities);
            Assert.False(form.OnlyOwnFinancialInformation);
            form.Employee = null;
            Assert.Equal(LawyerPermission.AllRights, form.CurrentUserPermissions);
        }

        [Fact]
        public void InvoiceSendersFollowTheOfficeStructure()
        {
            MainForm form = MainForm.Instance;
            Employee own = NewEmployee("Eva Mulder", LawyerPermission.AllRights);
            Employee other = NewEmployee("Frank Visser", LawyerPermission.AllRights);
            try
            {
                Configuration.Instance.SetOfficeSetting("OfficeStructure", (byte)Configuration.CompanyStructure.OneCompany);
                // With one company there is a single sender, and its id is empty.
                Assert.Equal(new[] { System.Guid.Empty }, form.GetInvoiceSenders().Select(sender => sender.Id));

                Configuration.Instance.SetOfficeSetting("OfficeStructure", (byte)Configuration.CompanyStructure.OfficePerLawyer);
                form.Employee = own;
                var senders = form.GetInvoiceSenders();
                Assert.Contains(senders, sender => sender.Id == own.Id && sender.FullName == "Eva Mulder");
                Assert.Contains(senders, sender => sender.Id == other.Id);

                // The same object gets new rights and is assigned again; the sender list must then
                // shrink to the employee's own id, where before it also held the other employee.
                own.UserRights = LawyerPermission.AllPermissionOwnInvoicesReminders;
                form.Employee = own;
                Assert.Equal(new[] { own.Id }, form.GetInvoiceSenders().Select(sender => sender.Id));
            }
            finally
            {
                Configuration.Instance.SetOfficeSetting("OfficeStructure", (byte)Configuration.CompanyStructure.OneCompany);
                form.Employee = null;
            }
        }

        [Fact]
        public void HourglassStaysUntilEverySetIsReleased()
        {
            MainForm form = MainForm.Instance;
            // Set and release nest: two sets need two releases before the cursor goes off. Trace:
            // set, set; release leaves it on; release turns it off; an extra release changes
            // nothing visible, and the next single set turns it on again.
            form.SetHourglass();
            form.SetHourglass();
            form.ReleaseHourglass();
            Assert.True(form.UseWaitCursor);
            form.ReleaseHourglass();
            Assert.False(form.UseWaitCursor);
            form.ReleaseHourglass();
            form.SetHourglass();
            Assert.True(form.UseWaitCursor);
            form.ReleaseHourglass();
        }

        [Fact]
        public void LoginNeedsTheEmployeesPassword()
        {
            Employee employee = NewEmployee("Daan Bakker", LawyerPermission.AllRights, "geheim");
            using (var login = new LoginEmployeeForm())
            {
                // A wrong password fails and leaves Employee null, and a null employee fails even
                // with the right password. A new instance loaded by id succeeds, sets DialogResult
                // to OK and exposes that employee.
                Assert.False(login.TryLogin(employee, "fout"));
                Assert.Null(login.Employee);
                Assert.False(login.TryLogin(null, "geheim"));
                Assert.True(login.TryLogin(new Employee(employee.Id), "geheim"));
                Assert.Equal(DialogResult.OK, login.DialogResult);
                Assert.Equal(employee.Id, login.Employee.Id);
            }
        }
    }
}
