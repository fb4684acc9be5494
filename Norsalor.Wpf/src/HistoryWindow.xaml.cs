/*
 * Shows recent alerts as an HTML table in an embedded browser, inside a borderless window with its
 * own title bar. The constructor reads the HTML template once, binds the history model as data
 * context and wires the custom caption buttons. DisplayWindow then rebuilds the page from the
 * model's current alerts each time it is called. Closing and OK only hide the window, so the same
 * instance is shown again later.
 */
using Microsoft.Extensions.Logging;
using NLog;
using Rainbow;
using Norsalor.Common;
using Norsalor.Common.Model;
using Norsalor.UI;
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;

namespace Norsalor.Wpf
{
    /// <summary>
    /// Interaction logic for HistoryWindow.xaml
    /// </summary>
    public partial class HistoryWindow : Window
    {
        readonly string HTML_RESOURCE = "AlertsHistory.html";
        /// <summary>
        /// Placeholder in the template that CreateHistoryInHTML replaces with either the no-history
        /// text or the whole table; a template without it shows no history at all.
        /// </summary>
        readonly string HTML_TAG = "<alertshistory/>";
        readonly string TEXT_NO_HISTORY = "There are no recent alerts.";
        readonly string HISTORY_CONTENT_HEADER = "<table><tr><th>Date</th><th>Alert</th><th>Expired / Closed</th></tr>";
        readonly string HISTORY_CONTENT_FOOTER = "</table>";
        public HistoryModel Model { get; private set; }

        /// <summary>
        /// Read once in the constructor; every render starts again from this text, so output from
        /// one render never carries into the next.
        /// </summary>
        private readonly string HtmlResourceContent;


        public HistoryWindow()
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
            // With no configured company colour a fixed default is used, so the title bar
            // background bound to MainColor always gets a value.
            if (_main_color == null)
                _main_color = "#1C2C5D";

            Model.MainColor = _main_color;

            // get html template from embedded resource
            Stream stream = Systray.GetStreamFromResource(HTML_RESOURCE);
            using (StreamReader sr = new StreamReader(stream))
            {
                HtmlResourceContent = sr.ReadToEnd();
            }
            stream.Dispose();

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            StateChanged += Window_StateChanged;
            WindowTopPanel.PreviewMouseLeftButtonDown += WindowTopPanel_PreviewMouseLeftButtonDown;

            WindowBtnClose.PreviewMouseLeftButtonUp += WindowBtnClose_PreviewMouseLeftButtonUp;
            WindowBtnMaximize.PreviewMouseLeftButtonUp += WindowBtnMaximize_PreviewMouseLeftButtonUp;
            WindowBtnMinimize.PreviewMouseLeftButtonUp += WindowBtnMinimize_PreviewMouseLeftButtonUp;
        }

        private void CreateModel()
        {
            Model = NorsalorCore.Instance.GetHistoryModel();
            Model.ButtonOkCommand = new RelayCommand<object>(new Action<object>(OkCommand));
            DataContext = Model;
        }


        public void DisplayWindow()
        {
            // Marshals onto the UI thread so any thread may call this; Invoke blocks until the
            // page is set and the window is shown.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // set display content from HTML template in resources
                string newContent = CreateHistoryInHTML();
                FrameHTML.NavigateToString(newContent);

                Show();
                Activate();
            });
        }


        private string CreateHistoryInHTML()
        {
            // copy html template from embedded resource
            string newContent = HtmlResourceContent;

            string historyContent;
            // An empty list yields plain text in place of the table, so no header row is drawn.
            if (Model.Alerts.Count == 0)
            {
                historyContent = TEXT_NO_HISTORY;
            }
            else
            {
                historyContent = HISTORY_CONTENT_HEADER;
                foreach (AlertModel am in Model.Alerts)
                {
                    // DateTime.MinValue marks an alert not yet closed, which renders as a
                    // non-breaking space so the third cell keeps its place. Dates are turned to
                    // local time and formatted with the invariant "f" pattern, full date with
                    // short time and English day and month names whatever the user's culture.
                    string closedDate = (am.ClosedDate != DateTime.MinValue ? am.ClosedDate.ToLocalTime().ToString("f", CultureInfo.InvariantCulture) : "&nbsp;") ;

                    // The title is HTML-encoded so any markup in it shows as text.
                    historyContent += $"<tr><td>{am.Sent.ToLocalTime().ToString("f", CultureInfo.InvariantCulture)}" +
                        $"</td><td>{WebUtility.HtmlEncode(am.AlertTitle)}" +
                        $"</td><td>{closedDate}";
                }
                historyContent += HISTORY_CONTENT_FOOTER;
            }

            // set up history table content on template
            newContent = newContent.Replace(HTML_TAG, historyContent);

            return newContent;
        }


        /// <summary>
        /// Reached through ButtonOkCommand from the OK button; it hides rather than closes so
        /// DisplayWindow can show the window again.
        /// </summary>
        public void OkCommand(object obj)
        {
            // hide window
            Application.Current.Dispatcher.Invoke(() =>
            {
                Hide();
            });
        }

        /// <summary>
        /// Keeps the maximize icon matched to the real state, including changes not made by the
        /// caption button; a minimized state leaves the icon as it was.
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


        /// <summary>
        /// The target state is chosen from the icon, which Window_StateChanged keeps in step with
        /// WindowState.
        /// </summary>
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
        /// <summary>
        /// The transparent rectangle serves as the title bar that WindowStyle None removes;
        /// DragMove needs the left button held down, which this Preview handler guarantees.
        /// </summary>
        private void WindowTopPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseLeftButtonDown(e);
            DragMove();
        }
    }
}
