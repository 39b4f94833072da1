/*
 * Runs the first-start form's database step against the real server. The connection is typed into
 * the five boxes of the visible panel. Volgende must then create a new database, store its name in
 * LocalConfig and move on to the licence step, with the form still open. For the test LocalConfig
 * points at a config file in a temporary folder; afterwards it is set back to the fixture's file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using UriosCommon;
using Xunit;
using ZenvaVex.Forms.FirstStartGui;

namespace ZenvaVex.Tests
{
    [Collection("Database")]
    public class FirstStartFormTests
    {
        private readonly DatabaseFixture _db;

        public FirstStartFormTests(DatabaseFixture db) { _db = db; }

        /// <summary>The wizard's first step on an empty server: the connection typed in, "Volgende" creates the database and shows the licence step.</summary>
        [Fact]
        public void DatabaseStepCreatesTheDatabaseAndLeadsToTheLicenceStep()
        {
            // A database name of its own, so the database made here is separate from the fixture's
            // and can be dropped in finally.
            string name = "zenvavex_wiz_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = Path.Combine(Path.GetTempPath(), name);
            LocalConfig.Instance.ConfigFile = Path.Combine(folder, "config.xml");
            try
            {
                // With a fresh config file the wizard must not see a ready database before the
                // step runs.
                Assert.False(FirstStartWizard.IsDatabaseReady());
                using (var form = new FirstStartForm(new FirstStartWizard()))
                {
                    form.Show();
                    Application.DoEvents();
                    // The database step is taken to be the visible panel with exactly five text
                    // boxes, filled below in the order host, port, database, user and password.
                    FlatTextBox[] boxes = form.Controls.OfType<Panel>().First(p => p.Visible && p.Controls.OfType<FlatTextBox>().Count() == 5)
                                              .Controls.OfType<FlatTextBox>().ToArray();
                    boxes[0].Text = _db.Host;
                    boxes[1].Text = _db.Port.ToString();
                    boxes[2].Text = name;
                    boxes[3].Text = _db.User;
                    boxes[4].Text = _db.Password;
                    form.Controls.OfType<Button>().Single(b => b.Text.Trim() == "Volgende").PerformClick();
                    Application.DoEvents();

                    Assert.True(FirstStartWizard.IsDatabaseReady());
                    Assert.Equal(name, LocalConfig.Instance.Database);
                    Assert.Contains(form.Controls.OfType<Panel>().Where(p => p.Visible).SelectMany(p => p.Controls.OfType<Label>()), l => l.Text.Contains("licentiebestand"));
                    Assert.Equal(DialogResult.None, form.DialogResult);
                }
            }
            finally
            {
                // Drops this test's database, points LocalConfig back at the fixture's file and
                // reads it in again. Later tests in the collection then use the fixture's database
                // again.
                var server = new DataCommandFactory();
                server.SetMySqlConnectionString(DataCommandFactoryBase.BuildMySqlConnectionString(_db.Host, null, _db.Port, _db.User, _db.Password));
                server.ExecuteCommand("DROP DATABASE IF EXISTS `" + name + "`", false);
                LocalConfig.Instance.ConfigFile = _db.ConfigFile;
                LocalConfig.Instance.Init(DataCommandFactory.Instance);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
