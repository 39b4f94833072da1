/*
 * A WPF window that binds to itself and lets callers add tabs at runtime, each holding a
 * scrollable panel. Subclasses override HeaderText and BackgroundImage, the latter built by
 * GetImageUri as a resource URI. RefreshAllBindedControls makes bindings re-read every property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;


namespace WPFExtensions
{
    /// <summary>
    /// Interaction logic for EditWindow.xaml
    /// </summary>
    public partial class EditWindow : Window, INotifyPropertyChanged
    {
        #region -- Properties ---------------------------
        #endregion

        #region -- Publics -----------------------------
        public EditWindow()
        {
            InitializeComponent();
            // Binding to itself lets the markup read HeaderText and BackgroundImage; clearing
            // drops any tabs declared in markup, so only AddTab content appears.
            DataContext = this;

            _tab.Items.Clear();
        }

        public void AddTab(string tabHead, UIElement panel)
        {
            TabItem item = new TabItem() { Header = tabHead };

            // The ScrollViewer lets panels larger than the tab area scroll.
            item.Content = new ScrollViewer() { Content = panel };
            _tab.Items.Add(item);
        }


        public virtual string HeaderText
        {
            get { return "EditWindow.HeaderText"; }
        }

        public virtual Uri BackgroundImage
        {
            get { return GetImageUri("bg_purple.jpg"); }
        }
        #endregion

        #region -- Protected ---------------------------
        protected Uri GetImageUri(string fileName)
        {
            // For example "bg_purple.jpg" yields
            // "/WPFExtensions;component/Resources/bg_purple.jpg", a relative pack path into this
            // assembly's resources.
            return new Uri("/WPFExtensions;component/Resources/" + fileName, UriKind.Relative);
        }
        #endregion

        #region  -- INotifyPropertyChanged Members ------
        public event PropertyChangedEventHandler PropertyChanged;
        public void RefreshAllBindedControls()
        {
            // An empty property name tells WPF that every bound property has changed.
            PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
        }
        #endregion

        #region -- Buttons and Hotkeys -----------------

        void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

    }
}
