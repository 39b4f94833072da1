/*
 * Shows a small window at the bottom-right of the work area listing the cases of the clients who
 * own the phone number passed as the single command-line argument. The constructor builds the
 * view, then looks up clients and their cases, optionally narrowed to lawyer ids read from
 * configuration. When the argument, the clients or the cases are missing, it shuts the application
 * down. Otherwise it starts a timer that ends the process after a configured number of seconds and
 * binds a view model and one CaseDto per case.
 */
namespace WPFExtensions.Forms.PhoneHelperWindow
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Norlania.BusinessLogic;
    using Norlania.Library.DataTypes;
    using UriosCommon.BusinessLayer;
    using UriosCommon.BusinessLayer.Entities;
    using UriosCommon.BusinessLayer.Entities.Lists;
    using UriosCommon.DatabaseLayer.DataFilters;
    using WPFExtensions.Infrastructure;
    using WPFExtensions.ViewModels;

    public partial class PhoneHelperWindow : Window
    {
        System.Timers.Timer _shutdownTimer = new System.Timers.Timer();

        public PhoneHelperWindow()
        {
            // Manual placement lets the Loaded handler set Left and Top without the startup
            // location overriding them.
            WindowStartupLocation = WindowStartupLocation.Manual;

            InitializeComponent();

            PrepareView();

            PrepareAndBindViewModels();

            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(GetImageUri("phone.ico"));
        }

        void PrepareView()
        {
            Loaded += (s, a) =>
            {
                // With a work area whose right edge is 1920 and a window 400 wide, Left becomes
                // 1520, flush against the right edge; Top works the same way against the bottom.
                Rect workArea = SystemParameters.WorkArea;

                this.Left = workArea.Right - this.Width;
                this.Top = workArea.Bottom - this.Height;
            };

            var imageBrush = new ImageBrush
            {
                ImageSource = new System.Windows.Media.Imaging.BitmapImage(this.BackgroundImage),
                TileMode = TileMode.Tile,
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top,
                ViewportUnits = BrushMappingMode.Absolute
            };

            try
            {
                // Only the viewport sizing is guarded; if it throws, the brush keeps its default
                // viewport.
                imageBrush.Viewport = new Rect(0, 0, imageBrush.ImageSource.Width, imageBrush.ImageSource.Height);
            }
            catch (Exception)
            {

            }

            TopPanel.Background = imageBrush;
        }

        void PrepareAndBindViewModels()
        {
            String phoneNumber = GetPhoneNumberFromArguments();
            
            // Shutdown does not stop this method, so each early exit returns to skip the rest of
            // the setup.
            if (phoneNumber == null)
            {
                Application.Current.Shutdown();

                return;
            }

            List<Client> clients = ClientLogic.GetClientsByPhoneNumber(phoneNumber);

            if (!clients.Any())
            {
                Application.Current.Shutdown();
                return;
            }

            CaseList cases = new CaseList();

            var filter = new CaseFilter
            {
                ClientIds = clients.Select(client => client.Id)
            };

            List<Guid> listOfLawyerIds = null;

            // When no lawyer limit applies, the filter selects cases by client ids alone.
            if (LimitToSelectedLawyers(out listOfLawyerIds))
            {
                filter.EmployeeIds = listOfLawyerIds;
            }

            cases.ReadList(filter);

            if (!cases.Any())
            {
                Application.Current.Shutdown();
                return;
            }

            // The timer starts only after at least one case was found.
            ShutdownAfterDefinedTime();

            // Select is deferred, so the CaseDto objects are created when the binding enumerates
            // them.
            var caseData = cases.Select(c =>
                new CaseDto
                {
                    Name = c.Name,
                    Number = c.Number,
                    CasePhase = c.CasePhase,
                    PhoneNumber = phoneNumber,
                    CaseId = c.Id
                });

            var viewModel = new PhoneHelperViewModel
            {
                ClientName = StringTools.JoinSkipEmpty(clients.Select(client => client.CompanyOrPersonFullName), ", "),
                ClientPhoneNumber = phoneNumber
            };

            this.DataContext = viewModel;
            ItemsControl.DataContext = caseData;
        }

        void ShutdownAfterDefinedTime()
        {
            // Defaults to 120 seconds, giving an interval of 120000 ms; zero or a negative value
            // leaves the window open with no timer.
            int seconds = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsInteger("IxmemexPhoneHelperCloseAfterXSeconds", 120);

            if (seconds <= 0)
            {
                return;
            }

            // The timer ends the whole process, not just this window.
            _shutdownTimer.Elapsed += (a, b) => { Environment.Exit(0); };
            _shutdownTimer.Interval = 1000 * seconds;
            _shutdownTimer.Start();
        }

        bool LimitToSelectedLawyers(out List<Guid> listOfLawyerIds)
        {
            listOfLawyerIds = new List<Guid>();

            try
            {
                string lawyerIdsAsString = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsString("IxmemexPhoneHelperShowForLawyers", "ALL");

                // The comparison with ALL is case-sensitive; a blank value also means no limit.
                if (string.IsNullOrWhiteSpace(lawyerIdsAsString) || lawyerIdsAsString == "ALL")
                {
                    return false;
                }

                // Ids are separated by semicolons and empty entries are dropped, so a value with
                // two ids and a doubled separator still yields two ids.
                string[] arrayWithLawyerIdStrings = lawyerIdsAsString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                listOfLawyerIds = arrayWithLawyerIdStrings.Select(idString => new Guid(idString)).ToList();

                return true;
            }
            catch
            {
            }

            // Reached when any id fails to parse as a Guid; the caller then applies no lawyer
            // filter.
            return false;
        }

        String GetPhoneNumberFromArguments()
        {
            List<String> arguments = Environment.GetCommandLineArgs().ToList();

            // Element 0 is the executable path, so exactly one user argument is required, and zero
            // or several arguments yield null.
            if (arguments.Count == 2)
                return arguments[1];
            return null;
        }

        public virtual Uri BackgroundImage
        {
            get
            {
                return GetImageUri("bg_yellow.jpg");
            }
        }

        protected Uri GetImageUri(string fileName)
        {
            return new Uri("pack://application:,,,/WPFExtensions;component/Resources/" + fileName, UriKind.Absolute);
        }
    }
}
