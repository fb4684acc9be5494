/*
 * Holds what a history list binds to: a main color and a collection of AlertModel items, both set
 * through SetProperty, plus an OK command. Only replacing the whole Alerts collection goes through
 * SetProperty, while adds and removes are reported by ObservableCollection itself.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Norsalor.Common.Model
{
    public class HistoryModel : ObservableObject
    {
        private string m_mainColor;
        private ObservableCollection<AlertModel> m_alerts;
        private ICommand m_buttonOkCommand;

        public string MainColor
        {
            get { return m_mainColor; }
            set { SetProperty(ref m_mainColor, value); }
        }
        public ObservableCollection<AlertModel> Alerts
        {
            get { return m_alerts; }
            set { SetProperty(ref m_alerts, value); }
        }


        public ICommand ButtonOkCommand
        {
            get { return m_buttonOkCommand; }
            set { m_buttonOkCommand = value; }
        }
    }

}
