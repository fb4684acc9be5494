/*
 * Shows an about dialog whose bound model callers fill in: SetVersion sets the version text, and
 * NorsalorUpdate's download event toggles DwlInProgress on the UI thread. The window draws its own
 * title bar, so the top panel and the close, maximize and minimize handlers take the place of
 * system chrome. The close button and the OK command hide the window instead of closing it, so the
 * same instance can be shown again through DisplayWindow.
 */
using Microsoft.Extensions.Logging;
using Norsalor.Common;
using Norsalor.Common.Model;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Norsalor.Wpf
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// Created once by CreateModel and used as the DataContext, so every binding in the view
        /// reads from this instance.
        /// </summary>
        public AboutModel Model { get; private set; }

        public AboutWindow()
        {
            InitializeComponent();

            // CreateModel has to run before Model.MainColor is assigned below, because Model is
            // null until then.
            CreateModel();
            Icon = (ImageSource)Systray.GetBitmapImageFromFile(NorsalorCore.Instance.GetCompanyMediumLogoPath(), NorsalorCore.Instance.GetCompanyMediumLogoDefault());
            ImageLogo.Source = (ImageSource)Systray.GetBitmapImageFromFile(NorsalorCore.Instance.GetCompanyMainLogoPath(), NorsalorCore.Instance.GetCompanyMainLogoDefault());

            var color = NorsalorCore.Instance.GetCompanyMainColor();
            // Fallback colour, used when the company settings supply none.
            color ??= "#1C2C5D";

            Model.MainColor = color;

            NorsalorUpdate.Instance.DownloadStatusChanged += Instance_DownloadStatusChanged;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.StateChanged += Window_StateChanged;
            this.WindowTopPanel.PreviewMouseLeftButtonDown += WindowTopPanel_PreviewMouseLeftButtonDown;
            this.WindowBtnClose.PreviewMouseLeftButtonUp += WindowBtnClose_PreviewMouseLeftButtonUp;
            this.WindowBtnMaximize.PreviewMouseLeftButtonUp += WindowBtnMaximize_PreviewMouseLeftButtonUp;
            this.WindowBtnMinimize.PreviewMouseLeftButtonUp += WindowBtnMinimize_PreviewMouseLeftButtonUp;

        }

        private void Instance_DownloadStatusChanged(object sender, EventArgs e)
        {
            // Marshals to the UI dispatcher so the bound model is changed on the thread that owns
            // the window, whichever thread raises the event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Any status other than IN_PROGRESS clears the flag, so an idle, finished or failed
                // download all show as not in progress.
                if (NorsalorUpdate.Instance.GetDownloadStatus() == NorsalorUpdate.DownloadStatus.IN_PROGRESS)
                {
                    Model.DwlInProgress = true;
                }
                else
                {
                    Model.DwlInProgress = false;
                }
            });
        }

        public void SetVersion(string version)
        {
            Model.Version = version;
        }

        private void CreateModel()
        {
            // The guard keeps one model per window, so a second call cannot replace the bound
            // instance or its command.
            if (Model == null)
            {
                Model = new AboutModel();

                Model.DwlInProgress = false;
                Model.ButtonOkCommand = new RelayCommand<object>(OkCommand);
                DataContext = Model;
            }
        }

        public void DisplayWindow()
        {
            // Dispatcher.Invoke lets callers on any thread show the window, and Activate brings a
            // window that is already visible to the front.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Show();
                Activate();
            });
        }

        /// <summary>
        /// Hides instead of closing, so DisplayWindow can show the same window again later.
        /// </summary>
        public void OkCommand(object obj)
        {
            Hide();
        }


        private void Window_StateChanged(object sender, EventArgs e)
        {
            // The icon mirrors the state: a maximized window offers restore. A minimized window
            // leaves the icon unchanged.
            if (WindowState == WindowState.Maximized)
            {
                WindowBtnMaximizeIcon.Kind = UI.VectorIconKind.WindowRestore;
            }
            else if (WindowState == WindowState.Normal)
            {
                WindowBtnMaximizeIcon.Kind = UI.VectorIconKind.WindowMaximize;
            }
        }

        private void WindowBtnMaximize_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Picks the target state from the icon rather than from WindowState, so it depends on
            // Window_StateChanged keeping the icon in step.
            if (WindowBtnMaximizeIcon.Kind == UI.VectorIconKind.WindowMaximize)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }
        }

        private void WindowBtnMinimize_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void WindowBtnClose_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// DragMove lets the custom top panel move the window like a title bar. It is only valid
        /// while the left button is down, which this button-down handler ensures.
        /// </summary>
        private void WindowTopPanel_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnMouseLeftButtonDown(e);
            DragMove();
        }
    }
}
