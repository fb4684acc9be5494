/*
 * Exposes the alert model held by NorsalorCore for binding, fetching it once at construction.
 */
using Norsalor.Common;
using Norsalor.Common.Model;

namespace Norsalor.Wpf.ViewModel
{
    public class AlertViewModel
    {
        public AlertModel Model { get; private set; }

        public AlertViewModel()
        {
            Model = NorsalorCore.Instance.GetAlertModel();
        }
    }
}
