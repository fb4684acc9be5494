/*
 * Borderless activation window that hosts a LoginViewModel and forwards outside requests to
 * refresh its error text and activation key to it. The view model is made in the constructor but
 * bound as data context only once the window has loaded. Its own close button ends the whole
 * application rather than hiding the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Extensions.Logging;
using Rainbow;
using Rainbow.Model;
using Norsalor.Common;
using Norsalor.Common.Model;
using Norsalor.UI;
using Norsalor.Wpf.ViewModel;

namespace Norsalor.Wpf
{
    public partial class LoginWindow : Window
    {
        private LoginViewModel LoginViewModel;

        public LoginWindow()
        {
            InitializeComponent();

            LoginViewModel = new LoginViewModel();

            Icon = Systray.GetBitmapImageFromFile(
                NorsalorCore.Instance.GetCompanyMediumLogoPath(),
                NorsalorCore.Instance.GetCompanyMediumLogoDefault()) as ImageSource;

            ImageLogo.Source = Systray.GetBitmapImageFromFile(
                    NorsalorCore.Instance.GetCompanyMainLogoPath(),
                    NorsalorCore.Instance.GetCompanyMainLogoDefault()) as ImageSource;

            // Caps the size at the screen work area plus 12 units in each dimension, which also
            // bounds how large the borderless window grows when maximized.
            MaxHeight = SystemParameters.WorkArea.Height + 12;
            MaxWidth = SystemParameters.WorkArea.Width + 12;

            Loaded += LoginWindow_Loaded;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            StateChanged += LoginWindow_StateChanged;
            WindowTopPanel.PreviewMouseLeftButtonDown += WindowTopPanel_PreviewMouseLeftButtonDown;

            WindowBtnClose.PreviewMouseLeftButtonUp += WindowBtnClose_PreviewMouseLeftButtonUp;
            WindowBtnMaximize.PreviewMouseLeftButtonUp += WindowBtnMaximize_PreviewMouseLeftButtonUp;
            WindowBtnMinimize.PreviewMouseLeftButtonUp += WindowBtnMinimize_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// Lets outside code ask the view model to refresh its error text; the window keeps no
        /// error state of its own.
        /// </summary>
        public void UpdateErrorMessage()
        {
            LoginViewModel.UpdateErrorMessage();
        }

        public void UpdateActivationKey()
        {
            LoginViewModel.UpdateActivationKey();
        }

        private void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Bindings in the form resolve from this point on, so values the view model holds
            // before loading appear once the window has loaded.
            DataContext = LoginViewModel;
        }


        #region "Events"
        private void LoginWindow_StateChanged(object sender, EventArgs e)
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
            // Shutdown ends the whole application, not only this window.
            App.Current.Shutdown();
        }
        /// <summary>
        /// The transparent middle rectangle acts as the title bar for dragging, because WindowStyle
        /// None removes the system one.
        /// </summary>
        private void WindowTopPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseLeftButtonDown(e);
            DragMove();
        }
        #endregion "Events"
    }
}
