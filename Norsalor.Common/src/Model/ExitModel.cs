/*
 * Holds what an exit confirmation binds to: a main color set through SetProperty, plus OK and
 * Cancel commands whose setters assign their fields directly.
 */
using System.Windows.Input;

namespace Norsalor.Common.Model
{
    public class ExitModel : ObservableObject
    {
        private string m_mainColor;
        private ICommand m_buttonOkCommand;
        private ICommand m_buttonCancelCommand;

        public string MainColor
        {
            get { return m_mainColor; }
            set { SetProperty(ref m_mainColor, value); }
        }

        public ICommand ButtonOkCommand
        {
            get { return m_buttonOkCommand; }
            set { m_buttonOkCommand = value; }
        }
        public ICommand ButtonCancelCommand
        {
            get { return m_buttonCancelCommand; }
            set { m_buttonCancelCommand = value; }
        }
    }

}
