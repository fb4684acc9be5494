/*
 * Shows an update prompt that stays on top and cannot be closed, and lets the user either launch
 * the update or postpone it a limited number of times. The constructor builds the bound model and
 * applies the company logos and main color, falling back to defaults when they are absent. It also
 * wires custom title-bar buttons, since the normal close is cancelled. DisplayWindow marshals onto
 * the UI dispatcher, picks the message and the postpone-button visibility from the remaining
 * postpone count, then shows the window. OK only raises LaunchUpdate for a subscriber, while
 * postponing decrements the count, notifies NorsalorUpdate and hides the same instance so it can
 * be shown again.
 */
using Norsalor.Common;
using Norsalor.Common.Model;
using Norsalor.UI;
using Microsoft.Extensions.Logging;
using System;
using System.Windows;
using System.Windows.Input;
using TextBox = System.Windows.Controls.TextBox;

namespace Norsalor.Wpf
{
    /// <summary>
    /// Logique d'interaction pour UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Window
    {
        /// <summary>
        /// Remaining postpones. It is seeded by the constructor and decremented by PostPoneCommand,
        /// never below zero, and DisplayWindow hides the postpone button once it reaches 0.
        /// </summary>
        private int nbPostponeAvailable;
        public UpdateModel Model { get; private set; }
        public event EventHandler<EventArgs> LaunchUpdate;

        /// <summary>
        /// nbUpdatePostpone is how many more postpones the user may take; 0 or a negative value
        /// makes the next DisplayWindow show the mandatory-update message.
        /// </summary>
        public UpdateWindow(int nbUpdatePostpone)
        {
            InitializeComponent();
            // Must run before Model is used below; until CreateModel assigns it, Model is null.
            CreateModel();

            nbPostponeAvailable = nbUpdatePostpone;

            Topmost = true;

            Icon = Systray.GetBitmapImageFromFile(NorsalorCore.Instance.GetCompanyMediumLogoPath(),
                NorsalorCore.Instance.GetCompanyMediumLogoDefault());
            ImageLogo.Source = Systray.GetBitmapImageFromFile(NorsalorCore.Instance.GetCompanyMainLogoPath(),
                defaultResource: NorsalorCore.Instance.GetCompanyMainLogoDefault());
            var mainColor = NorsalorCore.Instance.GetCompanyMainColor();
            // Company color is optional, so a fixed hex color is used when none is configured.
            if (mainColor is null)
            {
                mainColor = "#1C2C5D";
            }

            Model.MainColor = mainColor;
            // The postpone button stays hidden with empty text until DisplayWindow decides its
            // visibility and label.
            Model.ButtonPostPoneVisible = false;
            Model.ButtonPostPoneText = "";

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Manual close process
            Closing += UpdateWindow_Closing;

            // Custom window control buttons functions
            StateChanged += Window_StateChanged;
            // The custom top panel and buttons replace the system title bar, so dragging,
            // maximize, minimize and close are all handled here.
            WindowTopPanel.PreviewMouseLeftButtonDown += WindowTopPanel_PreviewMouseLeftButtonDown;
            WindowBtnClose.PreviewMouseLeftButtonUp += WindowBtnClose_PreviewMouseLeftButtonUp;
            WindowBtnMaximize.PreviewMouseLeftButtonUp += WindowBtnMaximize_PreviewMouseLeftButtonUp;
            WindowBtnMinimize.PreviewMouseLeftButtonUp += WindowBtnMinimize_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// Every close request is cancelled, so the window is never destroyed; it is only hidden
        /// and reshown by DisplayWindow.
        /// </summary>
        private void UpdateWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // Prevent window to close
            e.Cancel = true;
        }

        /// <summary>
        /// The null check keeps repeated calls from replacing the model and commands already bound
        /// as DataContext.
        /// </summary>
        private void CreateModel()
        {
            if (Model is null)
            {
                Model = new UpdateModel();
                Model.ButtonOkCommand = new RelayCommand<object>(OkCommand);
                Model.ButtonPostPoneCommand = new RelayCommand<object>(PostPoneCommand);
                DataContext = Model;
            }
        }


        #region public

        public void DisplayWindow()
        {
            // Dispatch to UI thread (this method could be called from another thread)
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Example: created with 2, the first two displays offer Postpone; after two
                // postpones the count is 0 and the third display hides the button.
                if (nbPostponeAvailable > 0)
                {
                    Model.TextToDisplay =
                        "A new version of Norsalor Notifier is now available.\r\n\r\nPlease update now to ensure you continue receiving alerts.";
                    Model.ButtonPostPoneVisible = true;
                }
                else
                {
                    Model.TextToDisplay =
                        "A new version of Norsalor Notifier is now available.\r\n\r\nYou have postponed the maximum number of times and must update now to continue receiving alerts.";
                    Model.ButtonPostPoneVisible = false;
                }

                Model.ButtonPostPoneText = "Postpone";
                Show();
                Activate();
            });
        }



        public void OkCommand(object obj)
        {
            // Raised with null args; the window stays visible and the subscriber is responsible
            // for running the update.
            LaunchUpdate?.Invoke(this, null);
        }

        public void PostPoneCommand(object obj)
        {
            if (nbPostponeAvailable > 0)
            {
                nbPostponeAvailable--;
            }

            // The postpone is reported to NorsalorUpdate on every click, before the window is
            // hidden for later reuse.
            NorsalorUpdate.Instance.PostponePerformed();
            Hide();
        }

        #endregion

        #region Window management

        /// <summary>
        /// Keeps the maximize button's glyph in sync with the state; minimizing leaves the glyph
        /// unchanged.
        /// </summary>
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
            // The action is chosen from the current glyph rather than WindowState, relying on
            // Window_StateChanged having updated the glyph.
            if (WindowBtnMaximizeIcon.Kind == VectorIconKind.WindowMaximize)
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

        private void WindowBtnClose_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hides instead of closing, consistent with Closing always being cancelled.
            Hide();
        }

        private void WindowTopPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseLeftButtonDown(e);
            // DragMove lets the custom top panel act as a title bar; it only works while the left
            // button is down, which is why this runs on button-down.
            DragMove();
        }

        #endregion
    }
}
