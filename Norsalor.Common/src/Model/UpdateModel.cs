/*
 * Holds the display text, main color, postpone-button state and two button commands for an update
 * prompt, and exposes each as a property for a view to read.
 */
using System.Windows.Input;

namespace Norsalor.Common.Model
{
    public class UpdateModel : ObservableObject
    {
        /// <summary>
        /// The color is stored as a plain string, so this class does not parse or check it.
        /// </summary>
        private string m_mainColor;
        private bool m_buttonPostPoneVisible;
        private string m_buttonPostPoneText;
        private string m_textToDisplay;
        private ICommand m_buttonOkCommand;
        private ICommand m_buttonPostPoneCommand;

        public string MainColor
        {
            get { return m_mainColor; }
            set { SetProperty(ref m_mainColor, value); }
        }

        public string TextToDisplay
        {
            get { return m_textToDisplay; }
            set { SetProperty(ref m_textToDisplay, value); }
        }

        /// <summary>
        /// The postpone button's visibility, text and command are three separate properties, and
        /// setting one does not change the others.
        /// </summary>
        public bool ButtonPostPoneVisible
        {
            get { return m_buttonPostPoneVisible; }
            set { SetProperty(ref m_buttonPostPoneVisible, value); }
        }

        public string ButtonPostPoneText
        {
            get { return m_buttonPostPoneText; }
            set { SetProperty(ref m_buttonPostPoneText, value); }
        }

        /// <summary>
        /// Unlike the four properties above, both command setters assign the field directly and
        /// never call SetProperty.
        /// </summary>
        public ICommand ButtonOkCommand
        {
            get => m_buttonOkCommand;
            set { m_buttonOkCommand = value; }
        }

        public ICommand ButtonPostPoneCommand
        {
            get => m_buttonPostPoneCommand;
            set { m_buttonPostPoneCommand = value; }
        }
    }
}
