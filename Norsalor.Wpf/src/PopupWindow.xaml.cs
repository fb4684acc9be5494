/*
 * Shows a two-line warning in a borderless popup that hides itself after a set delay. Each time
 * the window is activated, a shared Windows Forms timer starts with the current PopupTime; its
 * first tick stops it and hides the window. OK raises ExitApplication for the owner to act on,
 * while Cancel, the close button and the timer only hide the window. Clicking the detail line
 * opens the application folder in the shell.
 */
using Microsoft.Extensions.Logging;
using Rainbow;
using Norsalor.Common;
using Norsalor.Common.Model;
using Norsalor.UI;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;
using Forms = System.Windows.Forms;

namespace Norsalor.Wpf
{
    /// <summary>
    /// Interaction logic for PopupWindow.xaml
    /// </summary>
    public partial class PopupWindow : Window
    {
        private static readonly ILogger log = LogFactory.CreateLogger<PopupWindow>();

        /// <summary>
        /// Delay in milliseconds, the unit Forms.Timer.Interval uses; 5000 hides the popup five
        /// seconds after activation.
        /// </summary>
        private static readonly int DEFAULT_POPUP_TIME = 5000;
        private int CurPopupTime = PopupWindow.DEFAULT_POPUP_TIME;

        public ExitModel Model { get; private set; }

        public event EventHandler<EventArgs> ExitApplication;
        /// <summary>
        /// Static, so every PopupWindow shares this one timer; the Tick handler is attached on
        /// activation and detached on the first tick.
        /// </summary>
        private static Forms.Timer TimerWindowDisplay = new Forms.Timer();

        public PopupWindow()
        {
            InitializeComponent();

            CreateModel();

            Icon = Systray.GetBitmapImageFromFile(
                NorsalorCore.Instance.GetCompanyMediumLogoPath(),
                NorsalorCore.Instance.GetCompanyMediumLogoDefault()) as ImageSource;


            ImageLogo.Source = Systray.GetBitmapImageFromFile(
                    NorsalorCore.Instance.GetCompanyMainLogoPath(),
                    NorsalorCore.Instance.GetCompanyMainLogoDefault()) as ImageSource;

            // set main color of windse
            string _main_color = NorsalorCore.Instance.GetCompanyMainColor();
            if (_main_color == null)
                _main_color = "#1C2C5D";

            Model.MainColor = _main_color;

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            StateChanged += Window_StateChanged;
            WindowTopPanel.PreviewMouseLeftButtonDown += WindowTopPanel_PreviewMouseLeftButtonDown;

            WindowBtnClose.PreviewMouseLeftButtonUp += WindowBtnClose_PreviewMouseLeftButtonUp;
            WindowBtnMaximize.PreviewMouseLeftButtonUp += WindowBtnMaximize_PreviewMouseLeftButtonUp;
            WindowBtnMinimize.PreviewMouseLeftButtonUp += WindowBtnMinimize_PreviewMouseLeftButtonUp;

            Activated += new EventHandler(WindowActivated);
        }

        #region "Events"
        private void WindowActivated(object sender, EventArgs e)
        {
            // The interval is read at each activation, so a changed PopupTime applies from the
            // next activation on.
            TimerWindowDisplay.Interval = CurPopupTime;
            TimerWindowDisplay.Tick += TimerWindowDisplay_Tick;
            TimerWindowDisplay.Start();
        }
        private void TimerWindowDisplay_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once; removing the handler undoes the attachment
            // made in WindowActivated.
            TimerWindowDisplay.Stop();
            TimerWindowDisplay.Tick -= TimerWindowDisplay_Tick;
            this.Hide();
        }
        #endregion
        #region "Properties"
        /// <summary>
        /// Milliseconds before the popup hides itself; read only when the window is next activated.
        /// </summary>
        public int PopupTime
        {
            get { return CurPopupTime; }
            set
            {
                CurPopupTime = value;
            }
        }

        public void SetWarningMessage(string mess)
        {
            TbWarningMessage.Text = mess;
        }

        public void SetWarningDetail(string mess)
        {
            TbWarningDetail.Text = mess;
        }
        #endregion


        /// <summary>
        /// The null check means a second call keeps the existing model and data context.
        /// </summary>
        private void CreateModel()
        {
            if (Model == null)
            {
                Model = new ExitModel();
                Model.ButtonOkCommand = new RelayCommand<object>(new Action<object>(OkCommand));
                Model.ButtonCancelCommand = new RelayCommand<object>(new Action<object>(CancelCommand));
                DataContext = Model;
            }
        }


        /// <summary>
        /// Runs on the UI thread through the dispatcher so any thread may call it; showing and
        /// activating the window starts the hide timer through the Activated event.
        /// </summary>
        public void DisplayWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                Show();
                Activate();
            });
        }

        public void OkCommand(object obj)
        {
            // The event args are null; with no subscriber nothing happens and the window stays
            // open.
            ExitApplication?.Invoke(this, null);
        }

        public void CancelCommand(object obj)
        {
            // hide window
            Hide();
        }


        #region "Events"

        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowBtnMaximizeIcon.Kind = VectorIconKind.WindowRestore;
            }
            else if (WindowState == WindowState.Normal)
            {
                WindowBtnMaximizeIcon.Kind = VectorIconKind.WindowMaximize;
            }
        }


        private void WindowBtnMaximize_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (WindowBtnMaximizeIcon.Kind == VectorIconKind.WindowMaximize)
                WindowState = WindowState.Maximized;
            else
                WindowState = WindowState.Normal;
        }
        private void WindowBtnMinimize_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        private void WindowBtnClose_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Hide();
        }
        private void WindowTopPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseLeftButtonDown(e);
            DragMove();
        }

        /// <summary>
        /// Wired from XAML. Shell-executing a folder path with the OPEN verb opens it in the file
        /// explorer; any failure is only logged, so the popup stays usable.
        /// </summary>
        public void TbWarningDetail_MouseUp(object sender, MouseButtonEventArgs e)
        {
            log.LogDebug("Open log folder");
            // display log folder
            try
            {
                ProcessStartInfo pi = new ProcessStartInfo(NorsalorCore.Instance.GetApplicationFolderPath());
                pi.UseShellExecute = true;
                pi.Verb = "OPEN";
                Process.Start(pi);
            }
            catch (Exception ex)
            {
                log.LogError("Opening log folder, exception: [{0}]", Util.SerializeException(ex));
            }
        }
        #endregion "Events"
    }
}
