using System;
using System.ComponentModel;
using System.Windows;
using UniversalInstaller.Model.Utility;
using UniversalInstaller.ViewModel.Data;

using static UniversalInstaller.ViewModel.StateManager;
using UniversalInstaller.TextResources;

namespace UniversalInstaller.ViewModel
{
    /// <summary>
    /// This Class contains all the interaction logic for the ErrorMessageUserControl.xaml UI
    /// </summary>
    public class ErrorMessageVM : IViewModel, INotifyPropertyChanged
    {
        #region ------------ Private Variables --------------
        /// <summary>
        /// Object of the View Model Services which allows us to have the services provided by the Universal Installer
        /// </summary>
        private IViewModelServices _viewModelServices;

        /// <summary>
        /// Enum State of the current state of the application.
        /// </summary>
        private UniversalInstallerState _state;

        /// <summary>
        /// These texts stay on screen only when UpdateStrings meets a state other than ERROR or
        /// DUPLICATE_QUEUE, since that branch sets neither property.
        /// </summary>
        private string _title = "Temp Title";
        private string _message = "Temp Message";
        #endregion

        public ErrorMessageVM(IViewModelServices viewModelServices, UniversalInstallerState state)
        {
            _viewModelServices = viewModelServices;
            _state = state;

            // Runs in the constructor so Title and Message are filled before the view first reads
            // them.
            UpdateStrings();
        }

        #region --------- Public Bindings ----------------
        /// <summary>
        /// String binding for the title of the error message
        /// </summary>
        public String Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// String binding for the content of the error message.
        /// </summary>
        public String Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
        }
        #endregion

        #region ------------ Private Methods ----------------

        /// <summary>
        /// We will update strings based on the state of the UI.
        /// we also need to handle the correct message if this is a general install failure.
        /// </summary>
        private void UpdateStrings()
        {
            switch (_state)
            {
                case UniversalInstallerState.ERROR:
                    Title = TextResources.TextResources.IDS_INSTALLATION_FAILED;
                    // The ERROR state requires the installation utility to have an ActiveItem with
                    // a PrinterItem. Its model name is the first format argument of
                    // IDS_INSTALL_FAILURE.
                    Message = String.Format(TextResources.TextResources.IDS_INSTALL_FAILURE, _viewModelServices.GetInstallationUtility().ActiveItem.PrinterItem.ModelName);
                    // Each append goes through the setter, so PropertyChanged fires once per step.
                    // The final text is the failure line, the reported header, the failed parts,
                    // then the reboot advice.
                    Message += Environment.NewLine;
                    Message += TextResources.TextResources.IDS_REPORTED_MESSAGE_SPACE;
                    Message += Environment.NewLine;
                    Message += GetInstallationErrorMessage();
                    Message += Environment.NewLine;
                    Message += TextResources.TextResources.IDS_PLEASE_TRY_REBOOTING;
                    break;
                case UniversalInstallerState.DUPLICATE_QUEUE:
                    Title = TextResources.TextResources.IDS_DUPLICATE_QUEUE_NAME;
                    Message = TextResources.TextResources.IDS_QUEUE_NAME_IN_USE;
                    break;
                default:
                    // Title and Message keep their previous values here, and the box is shown
                    // again on every Refresh.
                    MessageBox.Show("Unhandled state: " + _state + " in UpdateStrings()", "Not Implemented Error");
                    break;
            }
        }

        /// <summary>
        /// This function solely populates the strings that shows
        /// what exactly is incorrect with your installation if it fails.
        /// </summary>
        /// <returns></returns>
        private String GetInstallationErrorMessage()
        {
            // Stays empty when no status is FAILURE, leaving a blank line between the header and
            // the reboot advice.
            String result = "";
            InstallationItem activeItem = _viewModelServices.GetInstallationUtility().ActiveItem;
            if (activeItem.DesktopAppStatus== InstallationItem.Status.FAILURE)
            {
                result += "\t" + TextResources.TextResources.IDS_FAILED_TO_INSTALL_DESKTOP_APPS;
            }
            if (activeItem.DriverStatus == InstallationItem.Status.FAILURE)
            {
                // The newline only goes between entries, so the list has no leading or trailing
                // break. Each entry is tab-indented.
                if (result.Length>0)
                  result += Environment.NewLine;
                result += "\t" + TextResources.TextResources.IDS_FAILED_TO_INSTALL_DRIVER;
            }
            if (activeItem.QueueStatus == InstallationItem.Status.FAILURE)
            {
                if (result.Length > 0)
                    result += Environment.NewLine;
                result += "\t" + TextResources.TextResources.IDS_FAILED_TO_CREATE_QUEUE;
            }
            


            return result;
        }
        #endregion
        #region ----------- Public Methods / Commands ---------------

        /// <summary>
        /// This function will do the refresh on the UI. We will update the strings currently.
        /// </summary>
        public void Refresh()
        {
            // Uses the state fixed at construction but reads the ActiveItem statuses again.
            UpdateStrings();
        }

        /// <summary>
        /// This function will handle what happens when we hit Okay on the UI.
        /// </summary>
        public void OnClose()
        {
            // INSTALLATION_COMPLETE with the stack cleared is only used by the default branch.
            UniversalInstallerState stateToGoTo = UniversalInstallerState.INSTALLATION_COMPLETE;
            bool deleteStack = true;
            switch (_state)
            {
                case UniversalInstallerState.ERROR:
                    stateToGoTo = UniversalInstallerState.INSTALLATION_COMPLETE;
                    // Both handled states keep the state stack.
                    deleteStack = false;
                    break;
                case UniversalInstallerState.DUPLICATE_QUEUE:
                    // Goes back to the queue details so a different queue name can be entered.
                    stateToGoTo = UniversalInstallerState.QUEUE_DETAILS;
                    deleteStack = false;
                    break;
                default:
                    MessageBox.Show("Unhandled state: " + _state + " in OnClose()", "Not Implemented Error");
                    break;
            }
            _viewModelServices.GetStateManager().GoToState(stateToGoTo, deleteStack);
        }

        #endregion

        #region ------------- Property Events ---------------

        /// <summary>
        /// This event is used so the View will reflect the changes we want on the UI
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This function raises the event for a changed property.
        /// You give it the name of the property that's changed then WPF will update based on the binding for it.
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot cause a null dereference.
            var handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #endregion

    }
}
