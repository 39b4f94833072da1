using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ixmemex.DataModels.RelationModels;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using Norlania.GUI;
using ZenvaVex.Forms;
using ZenvaVex.Forms.ClientGui;
using ZenvaVex.GridControls;
using ZenvaVex.Tabs;

namespace ZenvaVex.Tests
{
    /// <summary>The screens that list data show what was just saved, changed or deleted, on the database.</summary>
    [Collection("Database")]
    public class ChangedDataTests
    {
        private readonly Employee _employee;

        public ChangedDataTests(DatabaseFixture db)
        {
            _employee = new Employee { FullName = "Anna de Wit", ShortName = "AW", UserRights = LawyerPermission.AllRights };
            _employee.Save();
            MainForm.Instance.Employee = _employee;
            MainForm.Instance.ReadOnlyMode = false;
        }

        private static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(name);
        }

        private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>Shows the control in a window of its own, so it builds itself on its first paint.</summary>
        private static Form Host(Control control)
        {
            var form = new Form { Width = 1200, Height = 800 };
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            control.Refresh();
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void TheRelationsTabShowsANewAndARenamedRelationAtOnce()
        {
            var tab = new ClientsTab();
            using (Host(tab))
            {
                var grid = Field<UriosListView>(tab, "_newGrid");
                Func<List<string>> names = () => grid.GetVisibleLines<RelationGridLineDataModel>().Select(line => line.Name).ToList();

                // Saved, read again and renamed early in one second: the rename is in the same second as the read.
                while (DateTime.Now.Millisecond > 100)
                    Thread.Sleep(10);
                var client = new Client { Type = ClientType.PrivatePerson, Surname = "Nieuwkomer" };
                client.Save();
                Application.DoEvents();
                Assert.Contains(names(), name => name.Contains("Nieuwkomer"));

                client.Surname = "Hernoemer";
                client.Save();
                Application.DoEvents();
                Assert.Contains(names(), name => name.Contains("Hernoemer"));
                Assert.DoesNotContain(names(), name => name.Contains("Nieuwkomer"));
            }
        }

        [Fact]
        public void TheRelationScreenListsAContactPersonAddedThroughItsWizard()
        {
            var organisation = new Client { Type = ClientType.ManyContactPersons, CompanyName = "Stichting Lijst" };
            organisation.Save();

            var edit = new EditClient(organisation.Id);
            try
            {
                edit.Show();
                Application.DoEvents();
                var persons = All(edit.Form).OfType<ContactPersonsPanel>().Single();
                Assert.Equal(0, persons.PersonCount);

                LinkLabel link = All(persons).OfType<LinkLabel>().Single(l => l.Text == "Nieuwe contactpersoon");
                typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(link, new object[] { EventArgs.Empty });
                WizardForm wizard = Application.OpenForms.OfType<WizardForm>().Single();
                Application.DoEvents();
                Field<FlatTextBox>(wizard.CurrentPanel, "_textSurname").Text = "Verhoef";
                All(wizard).OfType<Button>().Single(b => b.Text.Trim() == "Opslaan").PerformClick();
                Application.DoEvents();

                Assert.True(wizard.IsDisposed);
                Assert.Equal(1, persons.PersonCount);
            }
            finally
            {
                edit.Form.Dispose();
            }
        }
    }
}
