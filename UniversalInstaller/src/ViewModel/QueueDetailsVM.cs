/*
 * Backs the queue details step. Refresh loads the printer picked for editing from the items
 * manager into editable copies of its queue name and language. OnOk checks the name through the
 * queue utility and writes the copies back, while OnClose drops them; both then go to
 * PRINTER_SELECTION with a cleared state stack. A duplicate name instead pushes DUPLICATE_QUEUE on
 * top of this state and keeps _printerItem, which is how Refresh recognises the return. While the
 * user has not edited the name, each language change replaces it with a new unique name built from
 * the printer's name, model and language.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UniversalInstaller.ViewModel.Data;
using static UniversalInstaller.ViewModel.StateManager;

namespace UniversalInstaller.ViewModel
{
    /// <summary>
    /// Queue name and printer language of the printer being edited. A name the user has not
    /// edited follows the language.
    /// </summary>
    public class QueueDetailsVM : IViewModel, INotifyPropertyChanged
    {
        private IViewModelServices _viewModelServices;
        private PrinterItem _printerItem;
        private string _queueName = "";
        private PrinterOptions.PDL _selectedPDL;
        /// <summary>
        /// True once the user has typed a name, either reported through OnUserEditedQueueName or
        /// loaded from the item. It stops OnPDLChange from replacing the name, and OnOk saves it to
        /// the item.
        /// </summary>
        private bool _userEditedQueueName;

        public QueueDetailsVM(IViewModelServices viewModelServices)
        {
            _viewModelServices = viewModelServices;
        }

        public string QueueName
        {
            get { return _queueName; }
            set
            {
                if (_queueName != value)
                {
                    _queueName = value;
                    OnPropertyChanged("QueueName");
                }
            }
        }

        public PrinterOptions.PDL SelectedPDL
        {
            get { return _selectedPDL; }
            set
            {
                if (_selectedPDL != value)
                {
                    _selectedPDL = value;
                    OnPropertyChanged("SelectedPDL");
                }
            }
        }

        public List<PrinterOptions.PDL> SupportedPDLs
        {
            // Before the first Refresh, or after OK or Close, no item is held, so the list is
            // empty.
            get { return _printerItem != null ? _printerItem.SupportedPDLs : new List<PrinterOptions.PDL>(); }
        }

        /// <summary>
        /// Takes the printer to edit from the items manager; coming back from the duplicate name
        /// message keeps what the user entered.
        /// </summary>
        public void Refresh()
        {
            PrinterItem printerItem = _viewModelServices.GetPrinterItemsManager().GetPrinterItemToEdit();
            // The same item comes back after DUPLICATE_QUEUE because OnOk left _printerItem set,
            // and returning here keeps the name and language the user entered. After OK or Close
            // the field is null, so even the same item is loaded again.
            if (printerItem == _printerItem)
                return;

            // The flag comes first: the language radios call OnPDLChange as soon as SelectedPDL
            // changes.
            _printerItem = printerItem;
            _userEditedQueueName = printerItem.UserUpdatedQueueName;
            QueueName = printerItem.QueueName;
            SelectedPDL = printerItem.PrinterOptions.SelectedPDL;
            OnPropertyChanged("SupportedPDLs");
        }

        /// <summary>
        /// A name used by the OS or by another selected printer goes to DUPLICATE_QUEUE; otherwise
        /// the printer takes the name and language.
        /// </summary>
        public void OnOk()
        {
            // The check covers names the OS already uses and the names of the other selected
            // printers. Passing false keeps this state under the message, so going back returns
            // here.
            if (_viewModelServices.GetQueueUtility().IsQueueNameAlreadyUsed(QueueName, GetOtherSelectedPrinters()))
            {
                _viewModelServices.GetStateManager().GoToState(UniversalInstallerState.DUPLICATE_QUEUE, false);
                return;
            }

            _printerItem.QueueName = QueueName;
            _printerItem.PrinterOptions.SelectedPDL = SelectedPDL;
            _printerItem.UserUpdatedQueueName = _userEditedQueueName;
            // Cleared so that the next Refresh reloads the item, even when the same printer is
            // edited again.
            _printerItem = null;
            _viewModelServices.GetStateManager().GoToState(UniversalInstallerState.PRINTER_SELECTION, true);
        }

        public void OnClose()
        {
            // Nothing is written back, so the item keeps its earlier name and language.
            _printerItem = null;
            _viewModelServices.GetStateManager().GoToState(UniversalInstallerState.PRINTER_SELECTION, true);
        }

        public void OnPDLChange()
        {
            if (!_userEditedQueueName && _printerItem != null)
                QueueName = _viewModelServices.GetQueueUtility().CreateUniqueQueueName(_printerItem.Name, _printerItem.ModelName, SelectedPDL, GetOtherSelectedPrinters());
        }

        public void OnUserEditedQueueName(bool edited)
        {
            _userEditedQueueName = edited;
        }

        private ObservableCollection<PrinterItem> GetOtherSelectedPrinters()
        {
            ObservableCollection<PrinterItem> others = new ObservableCollection<PrinterItem>(_viewModelServices.GetPrinterItemsManager().GetSelectedPrinterItems());
            // Without this, the name this printer already has would count as a duplicate of
            // itself.
            others.Remove(_printerItem);
            return others;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
