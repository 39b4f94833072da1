/*
 * Runs the program's entry point and the new-activity form against the shared test database. The
 * first test finds the non-public Main by reflection and runs it on its own STA background thread
 * with the fixture's config file. It then checks the container, config and licence state that Main
 * leaves behind. The second test builds the activity form for a case and description and reads its
 * text boxes back.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using ZenvaVex.Forms.ActivityGui;

namespace ZenvaVex.Tests
{
    [Collection("Database")]
    public class ProgramTests
    {
        private readonly DatabaseFixture _db;

        public ProgramTests(DatabaseFixture db) { _db = db; }

        /// <summary>Main with the fresh database's config file: no first-start questions, container built, and start ends at the licence check.</summary>
        [Fact]
        public void StartOnTheDatabaseEndsAtTheLicenceCheck()
        {
            // Program is looked up by name in MainForm's assembly, and Main is searched among
            // non-public static methods.
            MethodInfo main = typeof(MainForm).Assembly.GetType("ZenvaVex.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            Exception error = null;
            var thread = new Thread(() =>
            {
                // Exceptions are caught on the worker thread and kept, because an exception there
                // would not fail the test by itself. Invoke wraps Main's own exception in a
                // TargetInvocationException.
                try { main.Invoke(null, new object[] { new[] { "/config", _db.ConfigFile, "/newActivity" } }); }
                catch (Exception exc) { error = exc; }
            }) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment, and the apartment must be set
            // before Start.
            thread.SetApartmentState(ApartmentState.STA);
            // Cleared first, so the later NotNull check proves that Main built the container
            // itself and did not find one left by an earlier test.
            GlobalMethods.AutofacContainer = null;
            thread.Start();

            // The timeout keeps a hung Main from blocking the run, and the background flag lets
            // the process exit even then.
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "Main did not return.");
            Assert.Null(error);
            Assert.NotNull(GlobalMethods.AutofacContainer);
            Assert.Equal(_db.ConfigFile, LocalConfig.Instance.ConfigFile);
            Assert.Equal(LicenseStatus.InvalidLicense, LicenseManager.Instance.CheckLicense());
            // The main window is left hidden, and it is disposed so it does not outlive the test.
            Assert.False(MainForm.Instance.Visible);
            MainForm.Instance.Dispose();
        }

        /// <summary>The activity form as Main opens it for /newActivity /case GUID /description TEXT.</summary>
        [Fact]
        public void NewActivityFormOpensOnTheCaseWithTheDescription()
        {
            var employee = new Employee { FullName = "Gert Kok", ShortName = "GK" };
            employee.Save();
            var c = new Case { Name = "Kok tegen Bakker", Number = "2026-017", EmployeeId = employee.Id };
            c.Save();
            Configuration.Instance.SetOfficeSetting("DefEmployee", employee.Id);
            // The finally block resets the main form's employee, so later tests do not inherit it.
            MainForm.Instance.Employee = employee;

            var enterActivities = new EnterActivities();
            enterActivities.SetCase(c.Id);
            enterActivities.SetDescription("Telefoonnotitie");
            enterActivities.SetEmployee(Configuration.Instance.GetSettingAsGUID("DefEmployee", Guid.Empty));
            Form form = enterActivities.InputForm;
            try
            {
                form.Show();
                Application.DoEvents();
                FlatTextBox[] boxes = Descendants(form).OfType<FlatTextBox>().ToArray();
                Assert.Equal("Tijdregels invoeren", form.Text);
                Assert.Contains(boxes, box => box.Text == "Telefoonnotitie");
                // The case box is recognised by its Tag holding the case id, not by its text.
                Assert.Contains(boxes, box => box.Tag is Guid id && id == c.Id);
            }
            finally
            {
                form.Close();
                MainForm.Instance.Employee = null;
            }
        }

        /// <summary>
        /// Lists every control below the given one in pre-order (each child, then its own
        /// descendants), leaving out the control itself.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control control) =>
            control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));
    }
}
