/*
 * Backs the login form. Its model is seeded from NorsalorCore's stored activation key and login
 * error message, and confirming sends the entered key to NorsalorCore on a background task.
 * Waiting is set on confirm and cleared only in UpdateErrorMessage.
 */
using Norsalor.Common;
using Norsalor.Common.Model;
using System.Threading.Tasks;
using System.Windows;

namespace Norsalor.Wpf.ViewModel
{
    public class LoginViewModel
    {
        public LoginModel Model { get; private set; }

        public LoginViewModel()
        {
            Model = new LoginModel
            {
                ActivationKey = NorsalorCore.Instance.GetNorsalorActivationKey(),
                ErrorMessage = NorsalorCore.Instance.GetLoginFormErrorMessage(),
                ButtonConfirmCommand = new RelayCommand<object>(ConfirmCommand, ConfirmCommandCanExecute)
            };
        }

        public void UpdateActivationKey()
        {
            Model.ActivationKey = NorsalorCore.Instance.GetNorsalorActivationKey();
        }

        public void UpdateErrorMessage()
        {
            Model.Waiting = false;
            var errMsg = NorsalorCore.Instance.GetLoginFormErrorMessage();
            Model.ErrorMessage = errMsg;
        }

        #region Commands

        public void ConfirmCommand(object obj)
        {
            Model.Waiting = true;
            // The key is submitted on a thread-pool task so the UI thread is not blocked while
            // NorsalorCore processes it.
            Task t = new Task(() =>
            {
                NorsalorCore.Instance.SetLoginFormNorsalorActivationKey(Model.ActivationKey);
            });
            t.Start();
        }

        public bool ConfirmCommandCanExecute(object obj)
        {
            // Button enablement follows Model.CanConfirm.
            return Model.CanConfirm;
        }

        #endregion
    }
}
