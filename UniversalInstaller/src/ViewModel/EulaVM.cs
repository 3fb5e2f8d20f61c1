/*
 * Implements IViewModel with only a stored service reference; Refresh and OnClose do nothing, so
 * the view carries no state or close behavior here.
 */
using System.Windows;

namespace UniversalInstaller.ViewModel
{
    public class EulaVM : IViewModel
    {
        private IViewModelServices _viewModelServices;
        public EulaVM(IViewModelServices viewModelServices)
        {
            _viewModelServices = viewModelServices;
        }

        public void Refresh()
        {

        }   

        public void OnClose()
        {
            
        }
    }
}
