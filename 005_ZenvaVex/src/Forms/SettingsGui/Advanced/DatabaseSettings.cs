/*
 * A settings panel of database maintenance actions, with buttons that recompute derived data,
 * reset the number registrations, recreate indexes, mark every CaseForClient row as not pro deo,
 * and export a Microsoft SQL or MySQL script through ScriptGenerator. Export and the static
 * CreateLocalBackup use the same pattern: a wait cursor, a top-most progress message painted with
 * DoEvents, generation inside try, the innermost exception message shown, and cleanup in finally.
 * CreateLocalBackup runs at most once per 30 minutes, zips both script flavours next to the config
 * file and records when it finished.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library;
using Norlania.Library.DataTypes;
using Norlania.GUI;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.DatabaseLayer;
using UriosCommon.DatabaseLayer.Schema;
using UriosCommon.DatabaseLayer.SchemaUpdater;

namespace ZenvaVex.Forms.SettingsGui.Advanced {
    internal partial class DatabaseSettings : UriosControl, ISettingPanel {
        /// <summary>
        /// Nothing happens at construction; the buttons are built later in OnCreateControl.
        /// </summary>
        public DatabaseSettings() { }

        #region ISettingPanel Members
        /// <summary>
        /// Adds nothing to the validation, so this panel never blocks saving the settings.
        /// </summary>
        public void Validate(DataValidation validation) { }

        /// <summary>
        /// The panel is the control itself, so the settings host embeds this instance directly.
        /// </summary>
        public UriosControl Panel { get { return this; } }

        #endregion

        #region Event Handling
        /// <summary>
        /// Buttons are placed through DpiAwareX and DpiAwareY so the layout scales with display
        /// DPI, in two columns at x 100 and 350 and rows from y 150 to 300.
        /// </summary>
        protected override void OnCreateControl() {
            base.OnCreateControl();

            Button button = new Button {
                Text = "Afgeleide gegevens bijwerken",
                Top = DpiAwareY(150),
                Height = DpiAwareY(40),
                Left = DpiAwareX(100),
                Width = DpiAwareX(200)
            };
            button.Click += OnUpdateConsistencyClick;
            Controls.Add(button);

            Button setAllRelationsToPaid = new Button {
                Text = "Zet alle relaties op betalend",
                Top = DpiAwareY(150),
                Height = DpiAwareY(40),
                Left = DpiAwareX(350),
                Width = DpiAwareX(200)
            };
            setAllRelationsToPaid.Click += OnSetAllClientsNonProDeo;
            Controls.Add(setAllRelationsToPaid);

            Button resetNumbers = new Button {
                Text = "Herstel nummeringtabel",
                Top = DpiAwareY(200),
                Height = DpiAwareY(40),
                Left = DpiAwareX(350),
                Width = DpiAwareX(200)
            };
            resetNumbers.Click += OnResetNumbersClick;
            Controls.Add(resetNumbers);

            Button recreateIndexesOnTableButton = new Button {
                Text = "Herdefinieer indices",
                Top = DpiAwareY(250),
                Height = DpiAwareY(40),
                Left = DpiAwareX(100),
                Width = DpiAwareX(200)
            };
            recreateIndexesOnTableButton.Click += OnRecreateIndexesClick;
            Controls.Add(recreateIndexesOnTableButton);

            var button1 = new Button {
                Text = "Genereer Microsoft SQL script",
                Top = DpiAwareY(300),
                Height = DpiAwareY(40),
                Left = DpiAwareX(100),
                Width = DpiAwareX(200)
            };
            button1.Click += OnGenerateSQLScriptClick;
            Controls.Add(button1);

            var button2 = new Button {
                Text = "Genereer MySQL script",
                Top = DpiAwareY(300),
                Height = DpiAwareY(40),
                Left = DpiAwareX(350),
                Width = DpiAwareX(200)
            };
            button2.Click += OnGenerateMySQLScriptClick;
            Controls.Add(button2);

            // Set only after every button is added; Save returns early until this is true.
            _initialized = true;
        }

        /// <summary>
        /// The whole form is disabled while UpdateAllRecords runs, so no other action can start
        /// meanwhile. The finally block re-enables it and releases the hourglass even when an
        /// exception escapes, but there is no catch, so that exception still propagates and the
        /// success message is skipped.
        /// </summary>
        private void OnUpdateConsistencyClick(object sender, EventArgs e) {
            MainForm.Instance.SetHourglass();

            Form form = FindForm();
            if (form != null) {
                form.Enabled = false;
            }
            try {
                ConsistencyTools.UpdateAllRecords();
                MessageBox.Show("Bijwerken van afgeleide gegevens afgerond.");
            }
            finally {
                if (form != null) {
                    form.Enabled = true;
                }
                MainForm.Instance.ReleaseHourglass();
            }
        }

        /// <summary>
        /// Only ArgumentException is caught and reported as an invalid number pattern; any other
        /// exception propagates to the caller.
        /// </summary>
        private void OnResetNumbersClick(object sender, EventArgs e) {
            try {
                NumberGenerator.Instance.ResetRegisteredNumbers();
                MessageBox.Show("OK");
            }
            catch (ArgumentException) {
                MessageBox.Show("Ongeldig nummerpatroon");
            }
        }

        /// <summary>
        /// Any failure shows only the top-level exception message, without unwrapping inner
        /// exceptions as Export does.
        /// </summary>
        private void OnRecreateIndexesClick(object sender, EventArgs e) {
            try {
                DatabaseUpdater.UpdateIndexes();
                MessageBox.Show("De indexen zijn succesvol bijgewerkt.");
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Any answer other than Yes aborts before the database is touched.
        /// </summary>
        private void OnSetAllClientsNonProDeo(object sender, EventArgs e) {
            if (DialogResult.Yes !=
                MessageBox.Show(
                    "Weet u heel zeker dat u alle relaties op betalend wilt zetten?", "Alle relaties op betalend zetten?",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation)) {
                return;
            }

            // No condition is added to the command, so every CaseForClient row gets
            // CaseForClientProDeo set to Trivalent.Disabled; the using block disposes the command
            // after Execute.
            using (IDbUpdateCommand update = DataCommandFactory.Instance.GetUpdateDataCommand()) {
                update.TableName = "CaseForClient";
                update.AddValue("CaseForClientProDeo", Trivalent.Disabled);
                update.Execute();
            }
        }
        #endregion

        private void OnGenerateSQLScriptClick(object sender, EventArgs e) {
            Export(DataCommandFactoryBase.DatabaseBackend.MicrosoftSQL);
        }

        private void OnGenerateMySQLScriptClick(object sender, EventArgs e) {
            Export(DataCommandFactoryBase.DatabaseBackend.MySQL);
        }

        /// <summary>
        /// Returns false for a null or empty name. An existing file is deleted first, and if that
        /// delete throws, a message is shown and false is returned.
        /// </summary>
        private bool CheckFileName(string fileName) {
            if (string.IsNullOrEmpty(fileName)) {
                return false;
            }
            if (System.IO.File.Exists(fileName)) {
                try {
                    System.IO.File.Delete(fileName);
                }
                catch {
                    MessageBox.Show(
                        "File is in use by another process. Please select another one.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A cancelled save dialog or a path that fails ValidFileNameAndFileNotInUse returns
        /// silently with nothing generated. Generation runs on the UI thread, so DoEvents is called
        /// first to let the progress window paint.
        /// </summary>
        private void Export(DataCommandFactoryBase.DatabaseBackend serverType) {
            (bool ok, var fileName) = Tools.GetFileNameFromSaveFileDialog(this, "SQL-script (*.sql) | *.sql");
            if (!ok) {
                return;
            }
            if (!PathTools.ValidFileNameAndFileNotInUse(fileName)) {
                return;
            }
            Form form = FindForm();
            form.Cursor = Cursors.WaitCursor;
            var progressMessage = new OnTopProgressMessage {Text = "Bezig met genereren van het SQL-script . . ."};
            progressMessage.Show();
            Application.DoEvents();
            try {
                var generator = new ScriptGenerator(fileName, serverType);
                generator.GenerateFile();
            }
            catch (Exception ex) {
                // Walks to the innermost exception so the user sees the root cause rather than a
                // wrapper message.
                while (ex.InnerException != null) {
                    ex = ex.InnerException;
                }
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally {
                progressMessage.Hide();
                progressMessage.Close();
                progressMessage.Dispose();
                form.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Reads the last finish time and returns if the server time is less than 30 minutes later.
        /// For example, a finish at 10:00 with server time 10:20 gives 20 minutes and returns; at
        /// 10:45 it gives 45 and a backup is made.
        /// </summary>
        public static void CreateLocalBackup() {
            var lastFinishTimeText =
				Configuration.Instance.GetSettingAsString("BackupFinishTime ", string.Empty);
            // A missing or unparsable setting falls back to 1 January 2000, so the first backup
            // always passes the 30-minute check.
            if (!DateTools.TryParseIso8601String(lastFinishTimeText, out var lastFinishTime)) {
                lastFinishTime = new DateTime(2000, 1, 1);
            }
            var elapsedTimeBetween = Tools.GetServerTime() - lastFinishTime;
            if (elapsedTimeBetween.TotalMinutes < 30) {
                return;
            }

            // The working folder is the config file's path with "config.xml" removed, so the
            // backup lands beside the configuration.
            string dir = LocalConfig.Instance.DefaultLocation.Replace("config.xml", string
                .Empty);
            // The time format has no colons, which keeps it usable in file names. The zip is named
            // from the current backend and database, such as MySql.<database>.<timeName>.zip, but
            // both script flavours are generated either way.
            string timeName = DateTime.Now.ToString("yyyy-MM-ddTHHmm");
            string tempPath = PathTools.Combine(dir, timeName);
            string backend = DataCommandFactory.Instance.IsMicrosoftSQL ? "MicrosoftSQL." : "MySql.";
            backend += DataCommandFactory.Instance.Database;
            backend += "." + timeName + ".zip";
            string fileName = PathTools.Combine(dir, backend);

            Form mainForm = MainForm.Instance;
            mainForm.Cursor = Cursors.WaitCursor;
            var progressMessage = new OnTopProgressMessage {Text = "Bezig met genereren van het SQL-script . . ."};
            progressMessage.Show();
            Application.DoEvents();
            try {
                if (!System.IO.Directory.Exists(tempPath)) {
                    System.IO.Directory.CreateDirectory(tempPath);
                }

                {
                    var generator = new ScriptGenerator(PathTools.Combine(tempPath, "MicrosoftSQL.sql"),
                        DataCommandFactoryBase.DatabaseBackend
                            .MicrosoftSQL);
                    generator.GenerateFile();
                }
                {
                    var generator = new ScriptGenerator(PathTools.Combine(tempPath, "MySql.sql"),
                        DataCommandFactoryBase.DatabaseBackend
                            .MySQL);
                    generator.GenerateFile();
                }
                // ZipFile.CreateFromDirectory throws if the target zip already exists; that error
                // lands in the catch below.
                System.IO.Compression.ZipFile.CreateFromDirectory(tempPath, fileName);

                // Only the top-level files are deleted before the non-recursive Directory.Delete,
                // which needs an empty folder. The two generators write just those files there.
                var dirInfo = new System.IO.DirectoryInfo(tempPath);
                foreach (var file in dirInfo.GetFiles()) {
                    file.Delete();
                }
                System.IO.Directory.Delete(tempPath);
                // The finish time is stored only after a successful zip and cleanup, so a failed
                // run is retried on the next call.
                Configuration.Instance.SetLocalSetting("BackupFinishTime ", DateTools.ToIso8601String(Tools.GetServerTime()));
            }
            catch (Exception ex) {
                while (ex.InnerException != null) {
                    ex = ex.InnerException;
                }
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally {
                progressMessage.Hide();
                progressMessage.Close();
                progressMessage.Dispose();
                mainForm.Cursor = Cursors.Default;
            }

        }

        /// <summary>
        /// Saves this Setting Page
        /// </summary>
        public void Save() {
            // Until the controls have been created there is nothing to save; even afterwards this
            // panel persists no values.
            if (!_initialized) {
                return;
            }
        }

    }
}
