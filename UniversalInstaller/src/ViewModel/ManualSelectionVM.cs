using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UniversalInstaller.Model.Utility;
using static UniversalInstaller.ViewModel.StateManager;
using UniversalInstaller.TextResources;

namespace UniversalInstaller.ViewModel
{
    /// <summary>
    /// Manual Selection Using IP Address / Host Name UI.
    /// This will be shown if your printer is not detected on the network
    /// </summary>
    public class ManualSelectionVM : IViewModel, INotifyPropertyChanged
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

        private String _message = "";
        private String _ipAddress = "";
        /// <summary>
        /// Only EnableOkButton changes this after construction.
        /// </summary>
        private bool _okButtonEnabled = false;
        #endregion

        /// <summary>
        /// Constructor to setup the initial state of the set up UI
        /// </summary>
        /// <param name="viewModelServices"></param>
        /// <param name="state"></param>
        public ManualSelectionVM(IViewModelServices viewModelServices, UniversalInstallerState state)
        {
            _viewModelServices = viewModelServices;
            _state = state;

            // ResetUI assigns IPAddress through its setter, which runs EnableOkButton.
            // SelectedPrinter is still null at that point, so OK starts disabled.
            ResetUI();
        }

        #region --------- Public Bindings ----------------
        /// <summary>
        /// String binding for the message shown on the UI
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

        /// <summary>
        /// this string will represent the IP we have entered, if any.
        /// </summary>
        public String IPAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                if (_ipAddress != value)
                {
                    _ipAddress = value;
                    // Runs after _ipAddress is stored so the button state reflects the new value.
                    // IPAddress must not be set to null, because EnableOkButton and OnOk read its
                    // Length.
                    EnableOkButton();
                    OnPropertyChanged("IPAddress");
                }
            }
        }

        /// <summary>
        /// this bool binding will show whether or not the ok Button is enabled
        /// </summary>
        public bool OkButtonEnabled
        {
            get
            {
                return _okButtonEnabled;
            }
            set
            {
                if (_okButtonEnabled != value)
                {
                    _okButtonEnabled = value;
                    OnPropertyChanged("OkButtonEnabled");
                }
            }
        }

        /// <summary>
        /// Observable Collection of the supported printer models, sorted by model name.
        /// </summary>
        public ObservableCollection<DeviceData> SupportedModels { get; private set; }

        /// <summary>
        /// This string holds the printer selected in the combo box.
        /// If this string is null we don't currently have anything selected.
        /// we must have a selection and an IP address to do anything beside go back.
        /// </summary>
        public String SelectedPrinter { get; set; } = null;

        #endregion

        /// <summary>
        /// this function will store the selection then enable the ok button
        /// or disable it.
        /// </summary>
        /// <param name="printerSelected"></param>
        public void OnPrinterSelectionChanged(String printerSelected)
        {
            // Assigning SelectedPrinter directly would not update OkButtonEnabled. This method
            // does both, so selection changes should come through here.
            SelectedPrinter = printerSelected;
            EnableOkButton();
        }


        /// <summary>
        /// This is where we make sure that we have everything filled out correctly before moving on
        /// this does NOT verify that the IP address is correct however.
        /// </summary>
        public void OnOk()
        {
            // Repeats the EnableOkButton rule, so a call without a model or with an empty address
            // does nothing. Any non-empty text is accepted as an address.
            if (SelectedPrinter == null || IPAddress.Length == 0)
                return;

            _viewModelServices.GetPrinterItemsManager().AddManualPrinter(SelectedPrinter, IPAddress);
            // The state stack is cleared after the manual printer is added.
            _viewModelServices.GetStateManager().GoToState(UniversalInstallerState.PRINTER_SELECTION, true);
        }


        #region ------------ Private Methods ----------------

        /// <summary>
        /// We will update strings based on the state of the UI.
        /// Sometimes we need to populate the same fields, and sometimes we need to clear them.
        /// </summary>
        private void ResetUI()
        {
            // Any other state leaves Message unchanged.
            switch (_state)
            {
                case UniversalInstallerState.MANUAL_SELECTION:
                    Message = TextResources.TextResources.IDS_OFFLINE_IP_OR_HOST_NAME;
                    break;
                case UniversalInstallerState.SEARCH_FAILED:
                    // The manual address held by the items manager is the format argument of the
                    // search-failure text.
                    Message = String.Format(TextResources.TextResources.IDS_SEARCH_NO_VALID_RESULTS, _viewModelServices.GetPrinterItemsManager().GetManualIPAddress());
                    break;
                case UniversalInstallerState.DISCOVERY_FAILED:
                    Message = TextResources.TextResources.IDS_NO_PRINTERS_DISCOVERED_MESSAGE;
                    break;
            }

            List<DeviceData> printers = _viewModelServices.GetPrinterDataUtility().GetPrinterModelList();
            // Ascending by Model, so the combo box lists models alphabetically rather than in the
            // order the utility returned them.
            printers.Sort((s1, s2) => s1.Model.CompareTo(s2.Model));
            SupportedModels = new ObservableCollection<DeviceData>(printers);


            // This check reads the state manager's current state, not _state. The address kept
            // therefore depends on where the manager is when Refresh runs.
            if (_viewModelServices.GetStateManager().GetCurrentState() == UniversalInstallerState.SEARCH_FAILED)
            {
                // save any ip address we may have
                IPAddress = _viewModelServices.GetPrinterItemsManager().GetManualIPAddress();
            }
            else
            {
                // Clearing goes through the setter, so OK is disabled again.
                IPAddress = String.Empty;
            }
        }

        /// <summary>
        /// This function will determine when we have potentially enough information enabled to click the
        /// Ok button. This is not a perfect function though.
        /// </summary>
        private void EnableOkButton()
        {
            // Only presence is checked. The text is not validated as an IP address or host name.
            if (SelectedPrinter!= null && IPAddress.Length != 0)
                OkButtonEnabled = true;
            else
                OkButtonEnabled = false;
        }
        #endregion
        #region ----------- Public Methods / Commands ---------------

        /// <summary>
        /// This function will do the refresh on the UI. We will update the strings currently.
        /// </summary>
        public void Refresh()
        {
            ResetUI();
        }

        /// <summary>
        /// This function will handle what happens when we close the UI.
        /// </summary>
        public void OnClose()
        {
            // Closing returns to printer selection and clears the stack without adding a printer.
            _viewModelServices.GetStateManager().GoToState(UniversalInstallerState.PRINTER_SELECTION, true);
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
