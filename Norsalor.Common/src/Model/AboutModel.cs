/*
 * Holds what an about view binds to: a main color, a version string, a download-in-progress flag
 * and an OK command. The three data properties are set through SetProperty, while the command
 * setter only assigns its field.
 */
using System.Windows.Input;

namespace Norsalor.Common.Model
{
    public class AboutModel : ObservableObject
    {
        private string m_mainColor;
        private string m_version;
        private bool m_dwlInProgress;
        private ICommand m_buttonOkCommand;

        public string MainColor
        {
            get { return m_mainColor; }
            set { SetProperty(ref m_mainColor, value); }
        }
        public string Version
        {
            get { return m_version; }
            set { SetProperty(ref m_version, value); }
        }
        public bool DwlInProgress
        {
            get { return m_dwlInProgress; }
            set { SetProperty(ref m_dwlInProgress, value); }
        }

        public ICommand ButtonOkCommand
        {
            get { return m_buttonOkCommand; }
            set { m_buttonOkCommand = value; }
        }
    }
}
