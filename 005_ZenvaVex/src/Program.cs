/*
 * Starts the desktop application. Main parses the command line, records the chosen config file in
 * the per-user registry, runs a first-start wizard, builds an Autofac container and checks the
 * license, then runs either a lone activity-entry form or the main form. The license status
 * decides read-only mode. Only in writable mode are consistency updates run and a five-minute
 * timer armed that launches a payment download once a configured time of day has passed. Starts
 * that do not take the activity path also launch a database keep-alive worker on Microsoft SQL.
 * Errors are reported by the catch blocks in Main and by the thread and app-domain handlers, which
 * list the inner-exception chain with the version.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.Modules;
using Autofac;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using System.ComponentModel;
using LicenseManager = UriosCommon.LicenseManager;
using System.Threading;
using Ixmemex.DataControllers.FileControllers;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.Forms.FirstStartGui;
using Norlania.GUI;
using ZenvaVex.Forms.ActivityGui;
using UriosCommon.DatabaseLayer;
using System.Runtime.InteropServices;
using UriosCommon.DatabaseLayer.SchemaUpdater;
using Norlania.Library;
using ZenvaVex.Forms.EmployeeGui;
using System.IO;
using System.Reflection;

namespace ZenvaVex
{
    static class Program
    {
        /// <summary>
        /// Shared by Main, which configures and starts it, and DownloadPaymentsFromYuki, which
        /// stops it and may restart it on each tick.
        /// </summary>
        private static System.Timers.Timer _readYukiPaymentsTimer = new System.Timers.Timer();

        /// <summary>
        /// Win32 call that marks the process as DPI-aware so Windows does not bitmap-scale its
        /// windows; it has an effect only if made before any window is created.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool SetProcessDPIAware();

        //  GUI THREAD
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] arguments)
        {
            try
            {
                SetProcessDPIAware();

                // Both calls must come before the first window is created;
                // SetCompatibleTextRenderingDefault throws an InvalidOperationException once a
                // window exists.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                #region Command line arg parsing 
                // Handlers are attached before any form runs so that exceptions from the UI thread
                // and other threads reach ShowUnhandledException.
                Application.ThreadException += OnApplicationThreadException;
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

                string licenseFileName = string.Empty;
                Guid caseGuid = Guid.Empty;
                string description = string.Empty;
                bool newActivity = false;

                // Each option that takes a value reads the next argument only when one exists, so
                // a trailing "/case" or "/description" is ignored. If an option repeats, the later
                // one wins.
                for (int i = 0; i < arguments.Length; i++)
                {
                    if ("/config".Equals(arguments[i]) && i + 1 < arguments.Length)
                        LocalConfig.Instance.ConfigFile = arguments[i + 1];

                    if ("/case".Equals(arguments[i]) && i + 1 < arguments.Length)
                    {
                        try
                        {
                            // The Guid constructor throws on malformed text; the warning is shown
                            // and caseGuid stays Guid.Empty.
                            caseGuid = new Guid(arguments[i + 1]);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(string.Format("Argument '{0}' kan niet worden omgezet in een GUID.", arguments[i + 1]),
                                                          "Waarschuwing", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }

                    if ("/description".Equals(arguments[i]) && i + 1 < arguments.Length)
                        description = arguments[i + 1];
                    if ("/newActivity".Equals(arguments[i]))
                        newActivity = true;

                    // Any argument ending in the license extension is taken as the license file,
                    // whatever its position; with several, the last one is used.
                    if (arguments[i].EndsWith(".urioslicense"))
                        licenseFileName = arguments[i];
                }

                // The check is an exact element match, so the default location is applied only
                // when no argument equals "/config".
                if (!arguments.Contains("/config"))
                    LocalConfig.Instance.ConfigFile = LocalConfig.Instance.DefaultLocation;

                // Opens the subkey for writing, or creates it if absent, then stores the effective
                // config path under ConfigLocation.
                Microsoft.Win32.RegistryKey swKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Urios", true)
                                                 ?? Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Urios");
                swKey.SetValue("ConfigLocation", LocalConfig.Instance.ConfigFile);

                // Runs only after ConfigFile has its final value, so the settings are read from
                // the file just recorded.
                LocalConfig.Instance.Init(DataCommandFactory.Instance);
                #endregion

                // Returns false when the wizard is cancelled, and Main then exits before anything
                // else is built.
                if (!CheckStartConditions(licenseFileName)) return;
                
                // Registers the two existing configuration singletons plus a single shared
                // FileController; the built container is published through GlobalMethods for use
                // elsewhere.
                ContainerBuilder builder = new ContainerBuilder();
                builder.RegisterInstance(LocalConfig.Instance);
                builder.RegisterInstance(Configuration.Instance);
                builder.RegisterType<FileController>().SingleInstance().AsSelf();
                GlobalMethods.AutofacContainer = builder.Build();

                // A database name other than the two standard ones is appended to the main window
                // title, e.g. "Test" gives "<title> Test".
                if (!LocalConfig.Instance.Database.Equals("Urios2") &&
                    !LocalConfig.Instance.Database.Equals("Urios"))
                    MainForm.Instance.Text += " " + LocalConfig.Instance.Database;

                // START IS OK AT THIS POINT. IF IT IS NOT IS WILL EXIT THE APPLICATION
                LicenseStatus status = LicenseManager.Instance.CheckLicense();
                // An invalid license ends the program here with no message from this method.
                if (status == LicenseStatus.InvalidLicense)
                    return;

                if (status == LicenseStatus.ExpiredProgramVersion)
                {
                    DialogResult res = MessageBox.Show("Uw licentie is verlopen. Wilt u Urios in alleen-lezen modus starten?", "Licentie is verlopen", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (res == DialogResult.No)
                        return;

                    MainForm.Instance.Text += " (Alleen-lezen modus - Licentie is verlopen)";
                }

                // Only ExpiredProgramVersion gives read-only mode. EndDatePassed and the other
                // statuses run writable, with EndDatePassed adding the warning below.
                MainForm.Instance.ReadOnlyMode = status == LicenseStatus.ExpiredProgramVersion;

                if (MainForm.Instance.ReadOnlyMode == false)
                {
                    OnTopProgressMessage progressMessage = new OnTopProgressMessage();
                    progressMessage.Text = "Bezig met database updates voor consistentie . . .";
                    progressMessage.Show();
                    progressMessage.Refresh();

                    // AutoReset keeps the timer ticking every 300000 ms until
                    // DownloadPaymentsFromYuki stops it.
                    _readYukiPaymentsTimer.AutoReset = true;
                    _readYukiPaymentsTimer.Interval = 300000; // 5 minutes
                    _readYukiPaymentsTimer.Elapsed += new System.Timers.ElapsedEventHandler(DownloadPaymentsFromYuki);
                    _readYukiPaymentsTimer.Start();

                    // Try/Finally to ensure OnTheTopProgressMessage.Close() is called
                    try
                    {
                        // Writes progress into the on-top message while it updates the database;
                        // it runs on the GUI thread before any form is shown.
                        DatabaseUpdater.UpdateValues(progressMessage);
                    }
                    finally
                    {
                        progressMessage.Close();
                    }

                    if (status == LicenseStatus.EndDatePassed)
                    {
                        // Shows the official end date and the later strict end date, then marks
                        // the window title.
                        MessageBox.Show("Uw licentiebestand is " + DateTools.ToLongDutchDate(LicenseManager.Instance.OfficialEndDate, false) + " verlopen." + Environment.NewLine +
                                        Environment.NewLine +
                                        "Mocht u reeds klant zijn, dan heeft u een factuur van ons ontvangen. Na ontvangst van uw betaling ontvangt u een nieuw licentiebestand. Mocht u geen factuur of licentiebestand hebben ontvangen, neem dan contact met ons op." + Environment.NewLine +
                                        Environment.NewLine +
                                        "Mocht u werken met een demonstratielicentie, en tot aanschaf van Urios willen overgaan, dan vragen wij u om ons bestelformulier van de website te downloaden, in te vullen en ondertekend aan ons te retourneren. Na ontvangst van het bestelformulier ontvangt u van ons een nieuw licentiebestand, alsmede een factuur voor het eerste abonnementsjaar." + Environment.NewLine +
                                        Environment.NewLine +
                                        "U kunt Urios nog gebruiken tot uiterlijk " + DateTools.ToLongDutchDate(LicenseManager.Instance.StrictEndDate, false) + ". Met ingang van die datum zal Urios niet meer starten." + Environment.NewLine +
                                        Environment.NewLine +
                                        "Mocht u nog vragen hebben, neem dan contact met ons op:" + Environment.NewLine +
                                        "    E-mail:  info@helpdesk.example" + Environment.NewLine +
                                        "    Telefoon:  (000) 123 45 67",
                                        "Licentiebestand is verlopen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        MainForm.Instance.Text += " (Licentiebestand is verlopen)";
                    }
                }

                // The default employee setting falls back to Guid.Empty when it is not set.
                Guid definedEmployeeGuid = Configuration.Instance.GetSettingAsGUID("DefEmployee", Guid.Empty);

                // With "/newActivity", only the activity-entry form runs, pre-filled with the
                // case, description and default employee. The token reset, keep-alive worker,
                // printer check and login below are all skipped.
                if (newActivity)
                {
                    EnterActivities enterActivities = new EnterActivities();
                    enterActivities.SetCase(caseGuid);
                    enterActivities.SetDescription(description);
                    enterActivities.SetEmployee(definedEmployeeGuid);
                    Application.Run(enterActivities.InputForm);

                    return;
                }
                // These three local settings are emptied on every start that reaches this point.
                Configuration.Instance.SetLocalSetting("ExactOnlineAccessToken", "");
                Configuration.Instance.SetLocalSetting("ExactOnlineRefreshToken", "");
                Configuration.Instance.SetLocalSetting("ExactOnlineCode", "");

                CreateKeepAliveWorker();

                PrinterTools.CheckAllLocalPrinterSettings();

                // The login dialog is shown only when the data protection module is on and no
                // license file was passed; cancelling it exits. Otherwise a configured default
                // employee, if any, is used without a login.
                if (Configuration.Instance.ModuleDataProtection && string.IsNullOrEmpty(licenseFileName))
                {
                    LoginEmployeeForm loginEmployeeForm = new LoginEmployeeForm();
                    if (loginEmployeeForm.ShowDialog() == DialogResult.Cancel)
                        return;

                    MainForm.Instance.Employee = loginEmployeeForm.Employee;
                }
                else if (definedEmployeeGuid != Guid.Empty)
                    MainForm.Instance.Employee = new Employee(definedEmployeeGuid);

                // When a license file was passed, the main form is not run and the process ends
                // after the wizard and setup above.
                if (string.IsNullOrEmpty(licenseFileName))
                    Application.Run(MainForm.Instance);                

            }
            catch (DllNotFoundException dllNotFoundException)
            {
                // Shows the folder of the executing assembly together with the loader's message
                // naming the missing DLL.
                MessageBox.Show(string.Format("Kan een DLL-bestand niet vinden. Installeer Urios opnieuw of controleer of ondergenoemde DLL-bestand zich in de map '{0}' bevindt." + Environment.NewLine + "{1}", AppPath, dllNotFoundException.Message), 
                                              "Ontbrekend DLL-bestand", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception exc)
            {
                // Matches an InvalidOperationException whose stack trace passes through
                // ExitInternal, the path taken by Application.Exit, and ends quietly.
                if (exc is InvalidOperationException && exc.StackTrace.Contains(".ExitInternal"))
                {
                    // ExitInternal through Application.Exit
                    // Foreseen behaviour. No errors are occured
                    return;
                }

                // After this framework-version dialog no return follows, so the generic error
                // dialog below is shown as well.
                if (exc is TypeLoadException && exc.Message.Contains("CompilerServices.ExtensionAttribute"))
                {
                    string msg = "Er is een verouderde versie van Microsoft .Net Framework op uw computer gedetecteerd. Om Urios te kunnen starten heeft u minimaal versie 4.5.2 nodig. " + Environment.NewLine +
                                 "Bij het updaten van Urios wordt ook het Microsoft .Net Framework geupdate. Blijkbaar is deze update niet gelukt. Vraag uw systeembeheerder om Microsoft .Net Framework te updaten." + Environment.NewLine +
                                 "Augustus 2014 heeft Microsoft aangekondigd versies 4.0, 4.5, en 4.5.1 per januari 2016 niet meer te ondersteunen en alle klanten opgeroepen voor januari 2016 de nieuwste versie te installeren.";
                    MessageBox.Show(msg, "Microsoft .Net Framework verouderd", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                string msgTxt = "Er is een onverwachte fout opgetreden. Maak aub een print screen van dit scherm en stuur het naar info@helpdesk.example." + Environment.NewLine + Environment.NewLine;
                msgTxt += "Versie: " + AppVersion.ToString() + Environment.NewLine;
                msgTxt += exc.GetType().Name + ": " + exc.Message + Environment.NewLine;
                // Walks the inner-exception chain, adding one line per level, and leaves exc on
                // the innermost exception. Only inner exceptions are tested for
                // PlatformNotSupportedException; on a match, the whole text is replaced by the
                // compatibility-mode instructions and the method returns.
                while (exc.InnerException != null)
                {
                    msgTxt += exc.InnerException.GetType().Name + ": " + exc.InnerException.Message + Environment.NewLine;
                    exc = exc.InnerException;
                    if (exc is PlatformNotSupportedException)
                    {
                        msgTxt = "U dient minimaal Windows Vista Service Pack 2 te gebruiken. Mogelijk probeerde u Urios in compatibiliteitsmodus te starten. Schakel de compatibiliteitsmodus als volgt uit:" + Environment.NewLine +
                                 "  1. Klik met de rechtermuisknop op het Urios pictogram waarmee u Urios start. Bijvoorbeeld op het bureaublad of het Start-menu." + Environment.NewLine +
                                 "  2. Kies in het menu voor \"Eigenschappen\"." + Environment.NewLine +
                                 "  3. Ga naar het tabblad \"Compatibiliteit\"." + Environment.NewLine +
                                 "  4. Schakel het vinkje voor \"Dit programma uitvoeren in compatibiliteitsmodus voor:\" uit.";
                        MessageBox.Show(msgTxt, "Besturingssysteem niet ondersteund", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }

                // The stack trace appended is that of the innermost exception, because exc was
                // reassigned in the loop.
                msgTxt += Environment.NewLine + exc.StackTrace;

                MessageBox.Show(msgTxt, "Onverwachte fout", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread on each tick. The timer is stopped first so no tick
        /// overlaps this check.
        /// </summary>
        private static void DownloadPaymentsFromYuki(Object source, System.Timers.ElapsedEventArgs e)
        {
            _readYukiPaymentsTimer.Stop();
            // The setting is parsed as a time of day, with a default of "11:00"; a value
            // TimeSpan.Parse cannot read throws here. At 10:30 the timer is restarted and the
            // check repeats five minutes later. At 11:02 the download worker starts and the timer
            // stays stopped, so the download starts at most once per run.
            TimeSpan readTimespan = TimeSpan.Parse(Configuration.Instance.GetSettingAsString("YukiReadingPaymentsTime", "11:00"));
            if (DateTime.Now.TimeOfDay > readTimespan)
                YukiService.StartDownloadPaymentsFromYukiBackgroundWorker();
            else
                _readYukiPaymentsTimer.Start();
        }

        /// <summary>
        /// Opens the FirstStartWizard if its the first time this Urios is started.
        /// Then it will start the license updater if that is currently active.
        /// </summary>
        /// <param name="licenseFileName">The license file that probably needs to be imported</param>
        /// <returns>Returns <see langword="true"/> if Urios may start; <see langword="false"/> when the setup is cancelled</returns>
        private static bool CheckStartConditions(string licenseFileName)
        {
            FirstStartWizard firstStartWizard = new FirstStartWizard { LicenseFileName = licenseFileName };

            firstStartWizard.StartWizard();

            return firstStartWizard.StartUrios;
        }

        /// <summary>
        /// For unknown reasons the Database connection will broken after 8 hours. To prevent the
        /// users from having to restart Urios this background worker will periodically call a
        /// stored procedure on the database.
        /// </summary>
        private static void CreateKeepAliveWorker()
        {
            // The worker is started only when the data layer reports Microsoft SQL; for other
            // databases no keep-alive runs.
            if (DataCommandFactory.Instance.IsMicrosoftSQL)
            {
                BackgroundWorker bwKeepAlive = new BackgroundWorker();
                bwKeepAlive.DoWork += OnKeepAliveWorkerDoWork;
                bwKeepAlive.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Thread that will call the KeepAlive stored procedure periodically
        /// </summary>
        private static void OnKeepAliveWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Loops until the process ends, waiting five minutes before each call to the
                // sp_KeepAlive procedure.
                while (true)
                {
                    // Cant call MainForm.Instance from within the thread
                    Thread.Sleep(300000); // 5 minutes

                    using (IDbExecuteCommand keepAliveCommand = DataCommandFactory.Instance.GetExecuteCommand())
                    {
                        keepAliveCommand.ProcedureName = "sp_KeepAlive";
                        keepAliveCommand.Execute(); // No output checking. We dont care.
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception ends the loop for good, and no further keep-alive calls are made.
                // The message box is shown from the worker thread.
                MessageBox.Show(exc.GetType().ToString() + ": " + exc.Message);
            }
        }

        #region Exception Handlers
        private static void OnApplicationThreadException(object sender, ThreadExceptionEventArgs args)
        {
            ShowUnhandledException(args.Exception);
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            ShowUnhandledException((Exception)args.ExceptionObject);
        }

        private static void ShowUnhandledException(Exception exc)
        {
            // Matches by type-name text and message text, so no compile-time reference to the
            // MySQL client type is needed. On a match the user is told to log in again and the
            // application exits.
            if (exc.GetType().ToString().Contains("MySqlClient.MySqlException") &&
                exc.Message.Contains("Access denied for user"))
            {
                MessageBox.Show("De inloggegevens voor uw database zijn gewijzigd. U moet opnieuw inloggen. Waarschijnlijk heeft een collega zojuist het wachtwoord van de database gewijzigd. Vraag hem/haar om de nieuwe inloggegevens.", "U moet opnieuw inloggen");
                Application.Exit();
                return;
            }

            string msgTxt = "Er is een onverwachte fout opgetreden. Maak aub een print screen van dit scherm en stuur het naar info@helpdesk.example." + Environment.NewLine + Environment.NewLine;
            msgTxt += "Versie: " + AppVersion.ToString() + Environment.NewLine;
            msgTxt += exc.GetType().Name + ": " + exc.Message + Environment.NewLine;
            // Same chain walk as in Main: one line per inner exception, and the final stack trace
            // comes from the innermost one.
            while (exc.InnerException != null)
            {
                msgTxt += exc.InnerException.GetType().Name + ": " + exc.InnerException.Message + Environment.NewLine;
                exc = exc.InnerException;
            }

            msgTxt += Environment.NewLine + exc.StackTrace;
            MessageBox.Show(msgTxt, "Onverwachte fout", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion // Exception Handlers

        #region Properties
        /// <summary>
        /// Returns the path where the application resides
        /// </summary>
        public static string AppPath => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Version of the Urios application
        /// </summary>
        public static Version AppVersion => Assembly.GetExecutingAssembly().GetName().Version;
        #endregion
    }
}
