/*
 * Holds the state of activation-key entry: the key, an error message, a waiting flag and whether
 * confirming is allowed. CanConfirm is derived, because every assignment to ActivationKey
 * recomputes it, so it stays in step with the key.
 */
using System.Windows.Input;

namespace Norsalor.Common.Model
{
    public class LoginModel : ObservableObject
    {
        private string m_activationKey;
        private string m_errorMessage;
        private bool m_waiting;
        private bool m_canConfirm;
        private ICommand m_buttonConfirmCommand;

        public string ActivationKey
        {
            get { return m_activationKey; }
            set { 
                SetProperty(ref m_activationKey, value);
                // This runs after SetProperty, so the check sees the new key.
                CanUseConfirm();
            }
        }
        public string ErrorMessage
        {
            get { return m_errorMessage; }
            set { SetProperty(ref m_errorMessage, value); }
        }
        public bool Waiting
        {
            get { return m_waiting; }
            set { SetProperty(ref m_waiting, value); }
        }
        public bool CanConfirm
        {
            get { return m_canConfirm; }
            set { SetProperty(ref m_canConfirm, value); }
        }

        public ICommand ButtonConfirmCommand
        {
            get { return m_buttonConfirmCommand; }
            set { m_buttonConfirmCommand = value; }
        }

        public LoginModel()
        {
            // Starting with an empty key leaves CanConfirm false until a key is typed.
            ActivationKey = "";
            ErrorMessage = "";
            Waiting = false;
        }

        private void CanUseConfirm()
        {
            // A null key or "" gives false, and "A1" gives true. A key made only of spaces counts
            // as non-empty and enables confirming.
            CanConfirm = !string.IsNullOrEmpty(ActivationKey);
        }
    }
}
