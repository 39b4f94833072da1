/*
 * Hosts the relations and cases tabs in their own windows and works them through private fields
 * and handlers reached by reflection. The constructor saves an employee with all rights and sets
 * it on the main form, with read-only mode off, so each test starts with a user who may change
 * data. Grid lines are selected through the grid's inner list view, and filter links are set by
 * their state strings. A filter's drop-down menu is opened and read from within its own message
 * loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Ixmemex.DataModels.CaseModels;
using Ixmemex.DataModels.RelationModels;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Xunit;
using ZenvaVex.Controls.Filter;
using ZenvaVex.GridControls;
using ZenvaVex.Tabs;
using static ZenvaVex.Tests.Screens;

namespace ZenvaVex.Tests
{
    /// <summary>The relations and cases tabs of the main window: their lists, filters and case phase tasks, on the database.</summary>
    [Collection("Database")]
    public class RelationsAndCasesTabsTests
    {
        private readonly Employee _employee;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test saves its own employee.
        /// </summary>
        public RelationsAndCasesTabsTests(DatabaseFixture db)
        {
            _employee = new Employee { FullName = "Kees Smit", ShortName = "KS", UserRights = LawyerPermission.AllRights };
            _employee.Save();
            MainForm.Instance.Employee = _employee;
            MainForm.Instance.ReadOnlyMode = false;
        }

        /// <summary>Selects a line of the grid as a click would (SelectObject of the grid's list view).</summary>
        private static void Select(UriosListView grid, object line)
        {
            // The grid's inner list view is read as object, so its SelectObject is found by
            // reflection. DoEvents lets the selection events reach the tab before the caller acts
            // on the selection.
            object listView = Field<object>(grid, "_listView");
            listView.GetType().GetMethod("SelectObject", new[] { typeof(object) }).Invoke(listView, new[] { line });
            Application.DoEvents();
        }

        [Fact]
        public void TheRelationsTabListsRelationsAndFiltersThemByKind()
        {
            var person = new Client { Type = ClientType.PrivatePerson, Surname = "Tabpersoon" };
            person.Save();
            var organisation = new Client { Type = ClientType.ManyContactPersons, CompanyName = "Tabvereniging" };
            organisation.Save();

            var tab = new ClientsTab();
            using (Host(tab))
            {
                var grid = Field<UriosListView>(tab, "_newGrid");
                // Only lines the grid currently shows are taken, so the filter change below is
                // seen by the same call.
                var ids = grid.GetVisibleLines<RelationGridLineDataModel>().Select(line => line.Id).ToList();
                Assert.Contains(person.Id, ids);
                Assert.Contains(organisation.Id, ids);

                // The filter state is the ClientType's integer as a string; with the organisation
                // kind set, the private person drops out of the grid.
                All(tab).OfType<TypeOfOrganizationFilterLink>().Single().SetFilterState(((int)ClientType.ManyContactPersons).ToString());
                ids = grid.GetVisibleLines<RelationGridLineDataModel>().Select(line => line.Id).ToList();
                Assert.Contains(organisation.Id, ids);
                Assert.DoesNotContain(person.Id, ids);
            }
        }

        /// <summary>Opens the filter's list as a click on the link does and gives the texts of its items (read and closed from the list's own message loop).</summary>
        private static List<string> OpenList(LinkLabel filter)
        {
            // Opening the link shows a menu that runs its own message loop and does not return
            // until the menu is closed. So the read-and-close action is queued with BeginInvoke
            // first, and it runs inside that loop.
            var items = new List<string>();
            Action close = () =>
            {
                // The form's non-public ActiveTracker holds the open menu, and the items of its
                // TopMenu are the filter's choices.
                object tracker = typeof(Control).GetProperty("ActiveTracker", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(filter.FindForm());
                items.AddRange(((Menu)tracker.GetType().GetField("TopMenu").GetValue(tracker)).MenuItems.Cast<MenuItem>().Select(item => item.Text));
                // Deactivate closes the menu, which ends its loop and lets the OnLinkClicked call
                // below return.
                tracker.GetType().GetMethod("Deactivate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tracker, null);
            };
            filter.BeginInvoke(close);
            // OnLinkClicked is invoked directly, as a click would, with the link's first Link.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(filter, new object[] { new LinkLabelLinkClickedEventArgs(filter.Links[0]) });
            return items;
        }

        [Fact]
        public void ACategoryAddedWhileTheRelationsTabIsOpenIsOfferedInItsCategoryFilter()
        {
            new ClientCategory { Code = "PART", Name = "Particulier" }.Save();
            var tab = new ClientsTab();
            using (Host(tab))
            {
                var filter = All(tab).OfType<ClientCategoryFilterLink>().Single();
                Assert.Contains("PART - Particulier", OpenList(filter));
                // The second category is saved while the tab stays open, so the second list proves
                // the filter reads categories again when opened, not only when the tab is built.
                new ClientCategory { Code = "ZAKE", Name = "Zakelijk" }.Save();
                Assert.Contains("ZAKE - Zakelijk", OpenList(filter));
            }
        }

        [Fact]
        public void TheCasesTabClosesAndReopensTheSelectedCase()
        {
            // A random eight-character number keeps the case number unique among tests sharing the
            // database.
            var c = new Case { Name = "Tabdossier", Number = Guid.NewGuid().ToString("N").Substring(0, 8), EmployeeId = _employee.Id };
            c.Save();

            var tab = new CasesTab();
            using (Host(tab))
            {
                var grid = Field<UriosListView>(tab, "_newGrid");
                CaseGridLineDataModel line = grid.GetVisibleLines<CaseGridLineDataModel>().Single(l => l.Id == c.Id);
                Select(grid, line);

                // The private close handler is called with no sender and acts on the line selected
                // above.
                typeof(CasesTab).GetMethod("OnLinkCloseCaseClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tab, new object[] { null, EventArgs.Empty });
                // A new Case read by id checks the stored phase, not the tab's copy.
                Assert.Equal((int)CasePhase.OnHold, (int)new Case(c.Id).CasePhase);

                // Setting the phase filter to its default state refreshes the grid. The case's
                // line is then looked up and selected again before reopening.
                All(tab).OfType<CasePhaseFilter>().Single().SetFilterState(CasePhaseFilter.DEFAULT_STATE);
                Select(grid, grid.GetVisibleLines<CaseGridLineDataModel>().Single(l => l.Id == c.Id));
                typeof(CasesTab).GetMethod("OnLinkReopenCaseClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tab, new object[] { null, EventArgs.Empty });
                Assert.Equal((int)CasePhase.Active, (int)new Case(c.Id).CasePhase);
            }
        }
    }
}
