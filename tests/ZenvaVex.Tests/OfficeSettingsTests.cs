/*
 * Tests the settings window and its pages on the shared database. It covers the groups of the
 * settings tree and how mouse and keys open pages, and the reminder, e-mail template, role and tag
 * pages storing what is typed. It also covers the licence rules that refuse a new employee beyond
 * the licensed count and a licence file signed with an unknown key. Mouse and key input is fed to
 * the tree as window messages through the protected WndProc. Message boxes raised during a call
 * are closed by a timer and their captions collected, so no test waits on a modal window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using System.Xml;
using Norlania.BusinessLogic;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using Xunit;
using ZenvaVex.Forms.EmployeeGui;
using ZenvaVex.Forms.RoleGui;
using ZenvaVex.Forms.SettingsGui;
using ZenvaVex.Forms.SettingsGui.Documents;
using ZenvaVex.Forms.SettingsGui.OfficeSettings;
using ZenvaVex.Forms.SettingsGui.Reminders;
using ZenvaVex.Forms.TagGui;

namespace ZenvaVex.Tests
{
    [Collection("Database")]
    public class OfficeSettingsTests
    {
        public OfficeSettingsTests(DatabaseFixture db) { }

        /// <summary>
        /// Pages are only given a 900 by 1400 size, not shown, before the tests call
        /// InitializeControls on them.
        /// </summary>
        private static T Shown<T>(T panel) where T : Control
        {
            panel.Size = new System.Drawing.Size(900, 1400);
            return panel;
        }

        /// <summary>Runs an action that may show message boxes; closes them and gives their captions.</summary>
        private static List<string> ClosingMessages(Action action)
        {
            // Every open form is closed on each 50 ms tick, modal or not, and its caption
            // recorded. A modal box runs its own message loop, so ticks keep firing while action()
            // waits on it.
            var captions = new List<string>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        captions.Add(form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return captions;
        }

        [Fact]
        public void SettingsFormOpensFromTheMainMenuWithItsGroups()
        {
            MainForm form = MainForm.Instance;
            form.Employee = null;
            ToolStripMenuItem item = form.MainMenuStrip.Items.OfType<ToolStripMenuItem>()
                .SelectMany(menu => menu.DropDownItems.OfType<ToolStripMenuItem>()).Single(i => i.Text == "&Instellingen...");
            string[] groups = null;
            // The timer reads the settings form while PerformClick is still running and returns
            // until the form exists. It stops before reading, so the node texts are taken once
            // before the form is closed.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    SettingsForm settings = Application.OpenForms.OfType<SettingsForm>().FirstOrDefault();
                    if (settings == null) return;
                    timer.Stop();
                    groups = settings.Controls.OfType<TreeView>().Single().Nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
                    settings.Close();
                };
                timer.Start();
                item.PerformClick();
            }
            // The group captions are expected in tree order, so a group that is added, removed or
            // moved fails the test.
            Assert.Equal(new[] { "Kantoor", "Gebruiksinstellingen", "Relaties", "Dossiers", "Tijdregels", "Verschotten", "Declaraties",
                "Herinnering", "Termijnen & Agenda", "Documentenbeheer", "Managementrapporten", "Koppelingen", "Geavanceerd" }, groups);
        }

        [Fact]
        public void AMouseClickOnAnItemOfTheSettingsTreeOpensItsPage()
        {
            using (var settings = new SettingsForm())
            {
                settings.Show();
                Application.DoEvents();
                TreeView tree = settings.Controls.OfType<TreeView>().Single();
                TreeNode item = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(node => node.Text == "Medewerkers");
                // The left button pressed and let go on the item, as the window system sends it to the tree.
                var at = (IntPtr)(((item.Bounds.Top + 2) << 16) | (item.Bounds.Left + 20));
                // WndProc is protected, so reflection invokes it on the tree; the wParam of 1 on
                // button down is the left-button flag.
                MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
                wndProc.Invoke(tree, new object[] { Message.Create(tree.Handle, 0x201, (IntPtr)1, at) }); // WM_LBUTTONDOWN
                wndProc.Invoke(tree, new object[] { Message.Create(tree.Handle, 0x202, IntPtr.Zero, at) }); // WM_LBUTTONUP
                // Each node's Tag holds the ISettingPanel of its page, which counts as opened when
                // it is parented to the settings form and visible.
                UriosControl page = ((ISettingPanel)item.Tag).Panel;
                Assert.True(page.Parent == settings && page.Visible);
            }
        }

        [Fact]
        public void ArrowKeysInTheSettingsTreeOpenTheNextPages()
        {
            MainForm.Instance.Employee = null;
            using (var settings = new SettingsForm())
            {
                settings.Show();
                Application.DoEvents();
                TreeView tree = settings.Controls.OfType<TreeView>().Single();
                MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
                // Three presses of the down arrow, quicker than the pages paint: the tree goes to the third item of the office group.
                for (int i = 0; i < 3; i++)
                {
                    wndProc.Invoke(tree, new object[] { Message.Create(tree.Handle, 0x100, (IntPtr)0x28, IntPtr.Zero) }); // WM_KEYDOWN, VK_DOWN
                    wndProc.Invoke(tree, new object[] { Message.Create(tree.Handle, 0x101, (IntPtr)0x28, IntPtr.Zero) }); // WM_KEYUP
                }
                // The third child of the first group is the expected end, which holds when the
                // selection starts on the group node: the three downs move to children 0, 1 and 2
                // in turn.
                TreeNode item = tree.Nodes[0].Nodes[2];
                Assert.Same(item, tree.SelectedNode);
                UriosControl page = ((ISettingPanel)item.Tag).Panel;
                Assert.True(page.Parent == settings && page.Visible);
            }
        }

        [Fact]
        public void EmailSubjectTypedOnItsPageOutlivesARepaint()
        {
            var page = new EmailTemplatesSettings();
            // The subject is typed into the private text box; a repaint plus an event pass must
            // leave the typed text unchanged.
            using (Screens.Host(page))
            {
                var subject = Screens.Field<FlatTextBox>(page, "_textSubject");
                subject.Text = "[DOSSIERNUMMER] brief";
                page.Refresh();
                Application.DoEvents();
                Assert.Equal("[DOSSIERNUMMER] brief", subject.Text);
            }
        }

        [Fact]
        public void ReminderTermSavedByItsPageIsReadBackByConfiguration()
        {
            var page = Shown(new ReminderCostsSettings());
            page.InitializeControls();
            // Controls are looked up by the setting name that Configuration reads back below. On a
            // fresh database the days after an invoice show as 14.
            var days = (FlatTextBox)page.FieldControl("ReminderDaysAfterInvoice");
            Assert.Equal("14", days.Text);
            // "12,50" uses a comma as decimal separator and must come back from Configuration as
            // 12.5.
            days.Text = "21";
            ((FlatTextBox)page.FieldControl("ReminderAdministrativeCostsFirst")).Text = "12,50";
            ((CheckBox)page.FieldControl("ReminderLegalInterestLast")).Checked = true;

            // Validate adds its findings to the DataValidation given to it, and the page is saved
            // only after it reports no messages.
            var validation = new DataValidation();
            page.Validate(validation);
            Assert.Equal(0, validation.MessageCount);
            page.Save();

            Assert.Equal(21, Configuration.Instance.GetSettingAsInteger("ReminderDaysAfterInvoice", 14));
            Assert.Equal(12.5m, Configuration.Instance.GetSettingAsDecimal("ReminderAdministrativeCostsFirst"));
            // The checked legal-interest box of the last reminder shows up as AddLegalInterest on
            // the final reminder type, and a setting left untouched reads back as an empty string.
            Assert.True(UriosCommon.DatabaseLayer.ValueTypes.ReminderType.FinalReminder.AddLegalInterest);
            Assert.Equal(string.Empty, Configuration.Instance.GetSetting("ReminderDaysAfterSecondReminder"));
        }

        [Fact]
        public void PageRefusesANumberThatIsNone()
        {
            var page = Shown(new ReminderCostsSettings());
            // Text that is not a number must make the validation an error rather than a warning.
            page.InitializeControls();
            ((FlatTextBox)page.FieldControl("ReminderDaysAfterFirstReminder")).Text = "veertien";
            var validation = new DataValidation();
            page.Validate(validation);
            Assert.Equal(DataValidationEnumeration.Error, validation.Validation);
        }

        [Fact]
        public void LicenceWithoutRoomRefusesANewEmployee()
        {
            // The test database holds no licence, so room is zero. A new employee with only a name
            // in the second text box must get exactly one message, at warning level.
            Assert.Equal(0, LicenseManager.Instance.MaxNumberOfEmployees);
            var panel = new EmployeePanel();
            panel.Controls.OfType<FlatTextBox>().ElementAt(1).Text = "Jan de Boer";
            DataValidation validation = panel.ValidateUserInput();
            Assert.Equal(1, validation.MessageCount);
            Assert.Equal(DataValidationEnumeration.Warning, validation.Validation);
        }

        [Fact]
        public void LicenceFileSignedByAnotherKeyIsRefused()
        {
            // PreserveWhitespace keeps the text as loaded, so the saved file matches what the
            // signature was computed over.
            var xml = new XmlDocument { PreserveWhitespace = true };
            xml.LoadXml("<License><Id>" + Guid.NewGuid() + "</Id><OfficeName>Kantoor</OfficeName><NumberOfFeeEarners>50</NumberOfFeeEarners>"
                        + "<ExpirationDate>2099-12-31</ExpirationDate></License>");
            // A new 2048-bit key signs the whole document with an enveloped signature, using an
            // empty reference URI. The file is well formed and signed, yet not with a key the
            // licence check accepts.
            using (var key = new RSACryptoServiceProvider(2048))
            {
                var signed = new SignedXml(xml) { SigningKey = key };
                var reference = new Reference("");
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signed.AddReference(reference);
                signed.ComputeSignature();
                xml.DocumentElement.AppendChild(xml.ImportNode(signed.GetXml(), true));
            }
            string file = Path.Combine(Path.GetTempPath(), "licentie-" + Guid.NewGuid().ToString("N") + ".xml");
            xml.Save(file);
            try
            {
                bool added = true;
                // added starts true, so a false result shows the check ran and refused; the error
                // box is closed and its caption collected.
                List<string> messages = ClosingMessages(() => added = LicenseSettings.CheckFileAndAddLicense(file));
                Assert.False(added);
                Assert.Contains("Ongeldig licentiebestand", messages);
                // The refused file leaves no valid licence and the employee limit still at zero.
                Assert.Empty(LicenseManager.Instance.GetAllValidLicenses());
                Assert.Equal(0, LicenseManager.Instance.MaxNumberOfEmployees);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void RoleEnteredThroughItsPanelGetsAnOwnNumber()
        {
            // The first text box takes the role's name and the second its code, and Save must
            // report success.
            var panel = new RolePanel();
            FlatTextBox[] boxes = panel.Controls.OfType<FlatTextBox>().ToArray();
            boxes[0].Text = "Getuige";
            boxes[1].Text = "GET";
            Assert.True(panel.Save());

            var roles = new RoleList();
            roles.ReadAll();
            Role role = roles.Single(r => r.Name == "Getuige");
            Assert.Equal("GET", role.Code, ignoreCase: true);
            // The code is compared ignoring case, and the number must be at or above
            // Role.FirstOwnNumber.
            Assert.True(role.Number >= Role.FirstOwnNumber);
        }

        [Fact]
        public void TagEnteredThroughItsPanelKeepsColourAndKinds()
        {
            var panel = new TagPanel();
            FlatTextBox[] boxes = panel.Controls.OfType<FlatTextBox>().ToArray();
            boxes[0].Text = "SPD";
            boxes[1].Text = "Spoed";
            // Only the checkbox whose text ends in "dossiers" is checked, so the tag must be for
            // cases and not for relations. With no colour chosen it is stored as black.
            panel.Controls.OfType<CheckBox>().First(c => c.Text.EndsWith("dossiers")).Checked = true;
            Assert.True(panel.Save());

            var tags = new TagList();
            tags.ReadAll();
            Tag tag = tags.Single(t => t.Code == "SPD");
            Assert.Equal("Spoed", tag.Name);
            Assert.True(tag.AvailableForCases);
            Assert.False(tag.AvailableForRelations);
            Assert.Equal(System.Drawing.Color.Black.ToArgb(), tag.Color);
        }
    }
}
