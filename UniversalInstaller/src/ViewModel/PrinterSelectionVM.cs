/*
 * View model for choosing a printer from those found by discovery. The constructor takes the
 * printer item collection from the printer items manager, marks discovery as running and
 * subscribes to the discovery utility's completion event, which clears the flag and raises
 * PropertyChanged so bound views update. User actions go to the services: manual selection and
 * queue editing move the state manager to another state, and Refresh asks the manager to update
 * the selected items.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.ViewModel
{
    public class PrinterSelectionVM : IViewModel , INotifyPropertyChanged
    {
        public PrinterSelectionVM(IViewModelServices viewModelServices)
        {

            _viewModelServices = viewModelServices;

            // The property is assigned only here, so views see later updates only if this returned
            // collection itself changes.
            DiscoveredPrinters = _viewModelServices.GetPrinterItemsManager().GetPrinterItems();

            IsDiscoveringPrinters = true;

            _viewModelServices.GetDiscoveryUtility().PrinterDiscoveryComplete += PrinterDiscoveryComplete;
        }

        private bool _isDiscoveringPrinters = false;

        public bool IsDiscoveringPrinters
        {
            get
            {
                return _isDiscoveringPrinters;
            }
            set
            {
                // The equality check keeps PropertyChanged from firing when the value is
                // unchanged.
                if (_isDiscoveringPrinters != value)
                {
                    _isDiscoveringPrinters = value;
                    OnPropertyChanged("IsDiscoveringPrinters");
                }
            }
        }

        public ObservableCollection<PrinterItem> DiscoveredPrinters { get; private set; }

        // Called when the manual select button is pressed
        public void OnManualSelection()
        {
            _viewModelServices.GetStateManager().GoToState(StateManager.UniversalInstallerState.MANUAL_SELECTION, true);
        }

        // Called when a user wants to edit the queue name param PrinterItem the printer you'd like to edit the queue for
        // E.G OnEditQueue(PrinterSelectionVM.DiscoveredPrinters[0])
        public void OnEditQueue(PrinterItem printerItem)
        {
            // The item is stored before the state switch, so it is already set when the switch
            // happens.
            _viewModelServices.GetPrinterItemsManager().SetPrinterItemToEdit(printerItem);
               
            _viewModelServices.GetStateManager().GoToState(StateManager.UniversalInstallerState.QUEUE_DETAILS, true);
        }

        private void PrinterDiscoveryComplete(object sender, EventArgs e)
        {
            // Only this handler clears the flag, so the flag stays true until discovery completes.
            IsDiscoveringPrinters = false;
        }

        public void Refresh()
        {
            _viewModelServices.GetPrinterItemsManager().UpdateSelectedPrinterItems();
        }

        public void OnClose()
        {

        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {

            // Copying the delegate to a local prevents a null call if the last subscriber detaches
            // between the check and the invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #endregion

        private IViewModelServices _viewModelServices;
    }
}
