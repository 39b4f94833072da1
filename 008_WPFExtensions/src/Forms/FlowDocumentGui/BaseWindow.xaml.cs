/*
 * Provides a window shell with tiled background panels and print, save, copy and cancel handlers,
 * plus a ViewDocumentWindow that places a document viewer inside it to show a report. The base
 * window is its own DataContext, and it raises PropertyChanged with an empty name so that every
 * binding, such as HeaderText, is read again. Subclasses override HeaderText, BackgroundImage and
 * the click hooks. ViewDocumentWindow takes a report and loads it into the viewer when the
 * viewer's Loaded event fires, and ShowReport refreshes the bindings before showing the window
 * maximized.
 */
namespace WPFExtensions.Forms.FlowDocumentGui
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Norlania.Library;

    public partial class BaseWindow : Window, INotifyPropertyChanged
    {
        public BaseWindow()
        {
            InitializeComponent();

            // Bindings in the window's markup resolve against this object's properties, such as
            // HeaderText.
            DataContext = this;

            // Any failure while loading or measuring the image is swallowed, and the panels keep
            // their default background.
            try
            {
                var imageBrush = new System.Windows.Media.ImageBrush();
                // BackgroundImage is virtual and is read here in the base constructor, so an
                // override runs before the subclass constructor body has set any fields.
                imageBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(this.BackgroundImage);
                imageBrush.TileMode = TileMode.Tile;
                imageBrush.Stretch = Stretch.None;
                imageBrush.AlignmentX = AlignmentX.Left;
                imageBrush.AlignmentY = AlignmentY.Top;
                imageBrush.ViewportUnits = BrushMappingMode.Absolute;
                // The viewport is sized to the image's own size in absolute units, so the image
                // repeats at its natural size from the top-left corner.
                imageBrush.Viewport = new System.Windows.Rect(0, 0, imageBrush.ImageSource.Width, imageBrush.ImageSource.Height);
                bottomPanel.Background = imageBrush;
                topPanel.Background = imageBrush;
            }
            catch (Exception)
            {

            }
        }

        public virtual String HeaderText
        {
            get
            {
                return "BaseWindow.HeaderText";
            }
        }

        /// <summary>
        /// Subclasses may return a different resource image; the base constructor uses this value
        /// for both panels.
        /// </summary>
        public virtual Uri BackgroundImage
        {
            get
            {
                return GetImageUri("bg_lightpink.jpg");
            }
        }

        /// <summary>
        /// Resolves a bare file name to a pack URI under the Resources folder of the WPFExtensions
        /// assembly.
        /// </summary>
        protected Uri GetImageUri(string fileName)
        {
            return new Uri("pack://application:,,,/WPFExtensions;component/Resources/" + fileName, UriKind.Absolute);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RefreshAllBindedControls()
        {
            // An empty property name tells WPF bindings that all properties of the source changed.
            this.PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// These click hooks are empty in the base window, and subclasses override them to act on
        /// their content.
        /// </summary>
        protected virtual void OnPrintClick(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void OnSaveClick(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void OnCopyClick(object sender, RoutedEventArgs e)
        {
        }
    }

    public class ViewDocumentWindow : BaseWindow
    {
        BaseDocumentViewer _xpsViewer;
        IxdeRel.Reports.BaseReport _report;

        /// <summary>
        /// Only the report constructor is public, and it chains here so that the viewer is created
        /// and added to the grid before the report is stored.
        /// </summary>
        private ViewDocumentWindow()
        {
            _xpsViewer = new BaseDocumentViewer();
            _xpsViewer.Loaded += OnXpsViewerLoad;
            _xpsViewer.OnSave += OnXpsViewerSave;
            _xpsViewer.IsFindEnabled = false;
            grid.Children.Add(_xpsViewer);
        }

        public override String HeaderText
        {
            get
            {
                // A missing report or a blank title falls back to a fixed caption.
                if (_report == null || string.IsNullOrWhiteSpace(_report.Title))
                {
                    return "Rapport";
                }
                else
                {
                    return _report.Title;
                }
            }
        }

        public ViewDocumentWindow(IxdeRel.Reports.BaseReport report)
            : this()
        {
            _report = report;
        }

        public void ShowReport()
        {
            // The refresh runs after the report is set, so the bound header shows the report title
            // instead of the value read during construction.
            this.RefreshAllBindedControls();
            this.WindowState = System.Windows.WindowState.Maximized;
            this.Show();
        }

        void OnXpsViewerSave(Object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.RestoreDirectory = false;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.Filter = "XPS voor bekijken in Microsoft XPS-viewer|*.xps"
                + "|" + "RTF voor bewerken in Microsoft Word|*.rtf"
                + "|" + "XAML voor bekijken in Internet Explorer|*.xaml"
                + "|" + "PDF voor bekijken in Adobe Reader|*.pdf"
                + "|" + "XLSX voor bewerken in Microsoft Excel|*.xlsx";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.DefaultExt = ".xps";
            // The default name is the current date in year-month-day form, a hyphen and the header
            // text, passed through PathTools.ReplaceInvalidFileNameChars before use.
            saveFileDialog.FileName = PathTools.ReplaceInvalidFileNameChars(string.Format("{0}-{1}", DateTime.Now.ToString("yyyy-MM-dd"), this.HeaderText));

            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            // Every branch of the switch below overwrites this initial value.
            BaseDocumentViewer.EnumFormatFile fileFormat = BaseDocumentViewer.EnumFormatFile.Rtf;

            // FilterIndex is 1-based and follows the order of the Filter entries: 1 is XPS, 2 RTF,
            // 3 XAML, 4 PDF and 5 XLSX; any other value falls back to XPS.
            switch (saveFileDialog.FilterIndex)
            {
                case 1:
                    fileFormat = BaseDocumentViewer.EnumFormatFile.Xps;
                    break;
                case 2:
                    fileFormat = BaseDocumentViewer.EnumFormatFile.Rtf;
                    break;
                case 3:
                    fileFormat = BaseDocumentViewer.EnumFormatFile.Xaml;
                    break;
                case 4:
                    fileFormat = BaseDocumentViewer.EnumFormatFile.Pdf;
                    break;
                case 5:
                    fileFormat = BaseDocumentViewer.EnumFormatFile.Xlsx;
                    break;
                default:
                    fileFormat = BaseDocumentViewer.EnumFormatFile.Xps;
                    break;
            }

            _xpsViewer.SaveFile(saveFileDialog.FileName, fileFormat);
        }

        void OnXpsViewerLoad(Object sender, EventArgs e)
        {
            // A progress message stays on screen while the report data is gathered and opened in
            // the viewer.
            var messageForm = new Norlania.GUI.OnTopProgressMessage();

            try
            {
                messageForm.Show();
                messageForm.Text = "Bezig met verzamelen van data...";
                _xpsViewer.OpenReport(_report);
                _xpsViewer.UpdateLayout();
            }
            finally
            {
                // Runs even when OpenReport throws, so the message is always hidden, closed and
                // disposed before the exception propagates.
                messageForm.Hide();
                messageForm.Close();
                messageForm.Dispose();
            }
        }

        protected override void OnPrintClick(object sender, RoutedEventArgs e)
        {
            _xpsViewer.Print();
        }

        protected override void OnSaveClick(object sender, RoutedEventArgs e)
        {
            _xpsViewer.SaveAs();
        }

        protected override void OnCopyClick(object sender, RoutedEventArgs e)
        {
            // The selection is captured before any select-all, so the code can tell whether the
            // user had selected anything.
            System.Windows.Documents.TextSelection selection = _xpsViewer.Selection;

            //behavior is different from copyall button: 
            //if text is selected already next time when clicked on the button it will copy all document
            bool wasSelectedAllDocument = false;
            if (selection == null || selection.IsEmpty)
            {
                //nothing is selected so select all text in document
                if (ApplicationCommands.SelectAll.CanExecute(null, _xpsViewer.Document))
                {
                    ApplicationCommands.SelectAll.Execute(null, _xpsViewer.Document);
                    wasSelectedAllDocument = true;
                }
            }

            if (ApplicationCommands.Copy.CanExecute(null, _xpsViewer.Document))
            {
                ApplicationCommands.Copy.Execute(null, _xpsViewer.Document);
            }

            // Collapsing the selection to an empty range at the start clears the highlight left by
            // the select-all; a later click again finds nothing selected.
            if (wasSelectedAllDocument && selection != null)
            {
                //de-select all text in document
                selection.Select(_xpsViewer.Document.ContentStart, _xpsViewer.Document.ContentStart);
            }

            // Focus returns to the viewer after the command executes.
            _xpsViewer.Focus();
        }
    }
}
