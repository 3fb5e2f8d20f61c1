using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Windows;
using System.Globalization;
using System.Xml.Linq;
using CommInterop;
using System.Net;
using UniversalInstaller.Model;
using UniversalInstaller.Model.Data;
using UniversalInstaller.Model.Interfaces;
using UniversalInstaller.TextResources;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.ViewModel
{
    /// <summary>
    /// _filteredPrinterItems always holds the items of _allPrinterItems that match _filter.
    /// _selectedPrinterItems is rebuilt from the items' IsSelected flags.
    /// </summary>
    public class PrinterItemsManager : IDiscoveredPrinterManager
    {
        private IViewModelServices _viewModelServices;
        private Dispatcher _dispatcher;
        private List<PrinterItem> _allPrinterItems = new List<PrinterItem>();
        private ObservableCollection<PrinterItem> _filteredPrinterItems = new ObservableCollection<PrinterItem>();
        private ObservableCollection<PrinterItem> _selectedPrinterItems = new ObservableCollection<PrinterItem>();
        private PrinterItem _printerItemToEdit;
        private string _filter = "";
        private bool _isFilteringItems = false;
        private bool _isRemovingInstalledItems = false;
        private List<IPrinterItemsChangedListener> _printerItemsChangedListeners = new List<IPrinterItemsChangedListener>();
        private List<IPrinterSelectionChangedListener> _printerSelectionChangedListeners = new List<IPrinterSelectionChangedListener>();

        public PrinterItemsManager(IViewModelServices viewModelServices, Dispatcher dispatcher)
        {
            _viewModelServices = viewModelServices;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Registering the same listener twice has no effect; listeners are notified in
        /// registration order.
        /// </summary>
        public void RegisterPrinterItemsChangedListener(IPrinterItemsChangedListener listener)
        {
            if (!_printerItemsChangedListeners.Contains(listener))
                _printerItemsChangedListeners.Add(listener);
        }

        public void RegisterPrinterSelectionChangedListener(IPrinterSelectionChangedListener listener)
        {
            if (!_printerSelectionChangedListeners.Contains(listener))
                _printerSelectionChangedListeners.Add(listener);
        }

        /// <summary>
        /// Duplicates are detected by exact, case-sensitive name only. A duplicate is dropped
        /// without notifying listeners.
        /// </summary>
        public void AddDiscoveredPrinter(PrinterItem discoveredPrinter)
        {
            // Determine if the printer matches an already discovered printer
            Boolean isPrinterAlreadyDiscovered = false;
            foreach (PrinterItem printerItem in _allPrinterItems)
            {
                if (string.Equals(printerItem.Name, discoveredPrinter.Name))
                {
                    isPrinterAlreadyDiscovered = true;
                    break;
                }
            }
            
            // If not, add it to the list
            if (!isPrinterAlreadyDiscovered)
            {
                _allPrinterItems.Add(discoveredPrinter);
                if (DoesPrinterItemMatchFilter(discoveredPrinter))
                    _filteredPrinterItems.Add(discoveredPrinter);
                NotifyPrinterItemsChangedListeners(discoveredPrinter, PrinterItemsChangedReason.PRINTER_DISCOVERED);
            }
        }

        /// <summary>
        /// Items are marked selected here, but _selectedPrinterItems only reflects that after
        /// UpdateSelectedPrinterItems runs. Unlike discovered printers, there is no duplicate
        /// check.
        /// </summary>
        public void AddManualPrinter(String modelName, String ipAddress)
        {
            // Create the item to add to the list
            XElement printerModelDefinition = _viewModelServices.GetPrinterDataUtility().GetPrinterDefinitionForModel(null, modelName);
            DiscoveredPrinter discoveredPrinter = new DiscoveredPrinter { DiscoveredName = modelName, DiscoveryMethod = PrintingDeviceClr.DiscoveryTypesClr.DISCOVERY_TYPE_MANUAL_IP, IpAddress = ipAddress };

            // Get an updated list of selected printers, for creating a queue name
            ObservableCollection<PrinterItem> selectedPrinters = _viewModelServices.GetPrinterItemsManager().GetSelectedPrinterItems();

            // Add the item to the list
            List<PrinterItem> printers = _viewModelServices.GetStatusUtility().Update(discoveredPrinter, printerModelDefinition);
            foreach (PrinterItem printerItem in printers)
            {
                printerItem.IsSelected = true;
                // The folder and the image path are joined by plain concatenation; no separator is
                // inserted.
                printerItem.MimicPath = _viewModelServices.GetDownloadUtility().GetUnpackFolder() + _viewModelServices.GetPrinterDataUtility().GetProductImagePathFromModelDefinition("", modelName);
                // Keeps a queue name the status utility already supplied.
                if (String.IsNullOrWhiteSpace(printerItem.QueueName))
                    printerItem.QueueName = _viewModelServices.GetQueueUtility().CreateUniqueQueueName(modelName, modelName, printerItem.PrinterOptions.SelectedPDL, selectedPrinters);
                
                _allPrinterItems.Add(printerItem);
                if (DoesPrinterItemMatchFilter(printerItem))
                    _filteredPrinterItems.Add(printerItem);
                NotifyPrinterItemsChangedListeners(printerItem, PrinterItemsChangedReason.PRINTER_ADDED_MANUALLY);
            }
        }

        

        public PrinterItem GetPrinterItemToEdit()
        {
            return _printerItemToEdit;
        }

        public void SetPrinterItemToEdit(PrinterItem printerItem)
        {
            _printerItemToEdit = printerItem;
        }

        public ObservableCollection<PrinterItem> GetPrinterItems()
        {
            return _filteredPrinterItems;
        }

        public ObservableCollection<PrinterItem> GetSelectedPrinterItems()
        {
            return _selectedPrinterItems;
        }

        public void UpdateSelectedPrinterItems()
        {
            // Guards against re-entry: setting IsSelected or notifying listeners in the loop below
            // can call back here, and a nested Clear would modify _selectedPrinterItems while it
            // is being enumerated, which throws. During filtering the rebuild is deferred until
            // FilterPrinterItems calls this at the end.
            if (_isFilteringItems || _isRemovingInstalledItems)
                return;

            foreach (PrinterItem printerItem in _selectedPrinterItems)
            {
                if (RemoveSelectionBecauseOfStatus(printerItem))
                {
                    _isRemovingInstalledItems = true;
                    printerItem.IsSelected = false;
                    NotifyPrinterItemsChangedListeners(printerItem, PrinterItemsChangedReason.INSTALLATION_COMPLETE);
                    _isRemovingInstalledItems = false;
                }
            }
            // The list is rebuilt from the IsSelected flags, so a selected item hidden by the
            // current filter drops out of the list but keeps its flag.
            _selectedPrinterItems.Clear();
            
            foreach (PrinterItem printerItem in _allPrinterItems)
            {
                if (printerItem.IsSelected && DoesPrinterItemMatchFilter(printerItem))
                    _selectedPrinterItems.Add(printerItem);
            }

            NotifyPrinterSelectionChangedListeners(_selectedPrinterItems);
        }

        public void ClearSelectedPrinterItems()
        {
            foreach (PrinterItem printerItem in _allPrinterItems)
            {
                printerItem.IsSelected = false;
            }

            _selectedPrinterItems.Clear();
        }

        /// <summary>
        /// The filter must not be null, because DoesPrinterItemMatchFilter reads its Length.
        /// </summary>
        public void FilterPrinterItems(string filter)
        {
            _filter = filter;
            _isFilteringItems = true;
            _filteredPrinterItems.Clear();

            // Set the selected fields to match the "selected" variable in FilteredPrinterItems
            foreach (PrinterItem printerItem in _selectedPrinterItems)
            {
                printerItem.IsSelected = true;
            }

            foreach (PrinterItem printerItem in _allPrinterItems)
            {
                if (DoesPrinterItemMatchFilter(printerItem))
                {
                    _filteredPrinterItems.Add(printerItem);
                    NotifyPrinterItemsChangedListeners(printerItem, PrinterItemsChangedReason.FILTER_CHANGED);
                }
            }

            _isFilteringItems = false;
            UpdateSelectedPrinterItems();
        }
        

        /// <summary>
        /// Matches are case-insensitive whole strings against name, IP address or queue name across
        /// all items, ignoring the filter. A match with status PREVIOUSLY_INSTALLED ends the search
        /// without selecting it and without SEARCH_FAILED.
        /// </summary>
        public void ProcessSearchAccelerator(String device)
        {
            // Look for the printer in the existing list.  If found, select it & update the selected printer items list.
            // NOTE: We select the printer even if it is not in the filtered items list because we don't want to add
            // more filtering for the search box
            foreach (PrinterItem printerItem in _allPrinterItems)
            {
                if (DoStringsMatchExactly(device, printerItem.Name) || DoStringsMatchExactly(device, printerItem.IpAddress) || DoStringsMatchExactly(device, printerItem.QueueName))
                {   
                    if (printerItem.Status != PrinterItem.PrinterItemStatus.PREVIOUSLY_INSTALLED)
                    {
                        printerItem.IsSelected = true;
                        if (!_selectedPrinterItems.Contains(printerItem))
                            _selectedPrinterItems.Add(printerItem);
                        NotifyPrinterSelectionChangedListeners(_selectedPrinterItems);
                    }
                    return;
                }
            }
            // Exit if its an invalid IP Address
            if (IsInvalidIpAddress(device))
                return;

            // If the device was not found, perform a discovery to see if we can find a printer.
            PrintingDeviceClr device_object = new PrintingDeviceClr();
            if (device_object.GetIdentificationClr(device, true, true, true, ""))
            {
                /* The 'device' can be an IP address, or a device name. If it's an IP address,
                 * device_object.GetIPAddress() returns that IP address. But if it's a device
                 * name, the discovery function returns the IP address that corresponds to the
                 * device name. */
                
                // Look for the printer in the existing list.  If found, select it & update the selected printer items list.
                // NOTE: We select the printer even if it is not in the filtered items list because we don't want to add
                // more filtering for the search box
                String IpAddress = device_object.GetIPAddress();
                foreach (PrinterItem printerItem in _allPrinterItems)
                {
                    if (DoStringsMatchExactly(IpAddress, printerItem.IpAddress))
                    {
                        if (printerItem.Status != PrinterItem.PrinterItemStatus.PREVIOUSLY_INSTALLED)
                        {
                            printerItem.IsSelected = true;
                            printerItem.IpAddress = device_object.GetDNSName();
                            _selectedPrinterItems.Add(printerItem);
                            NotifyPrinterSelectionChangedListeners(_selectedPrinterItems);
                        }
                        return;
                    }
                }
                
                // If the printer was not already discovered, make sure it's supported, then create it and add it to the list
                String sysObjectId = device_object.GetSysObjId();
                if (_viewModelServices.GetPrinterDataUtility().CheckSupportedPrinterModels(sysObjectId))
                {
                    PrintingDeviceClr.DiscoveryTypesClr discoveryMethod = device_object.GetMethodOfDiscovery();
                    String ipAddress;
                    // USB printers have no address, so the text "USB" is stored in its place.
                    if (discoveryMethod == PrintingDeviceClr.DiscoveryTypesClr.DISCOVERY_TYPE_USB)
                        ipAddress = "USB";
                    else
                        ipAddress = device_object.GetIPAddress();
                    String discoveredName = device_object.GetName();
                    String modelName = device_object.GetProduct();

                    // Now look in the printer list to see if the printer was previously discovered
                    foreach (PrinterItem printerItem in _allPrinterItems)
                    {
                        if (DoStringsMatchExactly(discoveredName, printerItem.Name))
                        {
                            if (printerItem.Status != PrinterItem.PrinterItemStatus.PREVIOUSLY_INSTALLED)
                            {
                                printerItem.IsSelected = true;
                                printerItem.IpAddress = ipAddress;
                                _selectedPrinterItems.Add(printerItem);
                                NotifyPrinterSelectionChangedListeners(_selectedPrinterItems);
                            }
                            return;
                        }
                    }

                    // At this point, the printer was not previously discovered. Create a new item and add to the list
                    DiscoveredPrinter newPrinter = new DiscoveredPrinter
                    {
                        DiscoveredName = discoveredName,
                        ModelName = modelName,
                        SysObjectId = sysObjectId,
                        IpAddress = ipAddress,
                        DiscoveryMethod = discoveryMethod
                    };
                    // Added with synchronous Invoke so the new item is already in _allPrinterItems
                    // when the loop below searches for it; BeginInvoke would only queue the add
                    // and the loop could miss it.
                    AddDiscoveredPrinter(newPrinter, false); // add it
                    // After the printer is added to the list and updated, it can be found in the list in the PrinterItem useful fields
                    foreach (PrinterItem printerItem in _allPrinterItems)
                    {
                        if (DoStringsMatchExactly(device, printerItem.Name) || DoStringsMatchExactly(device, printerItem.IpAddress) || DoStringsMatchExactly(device, printerItem.QueueName))
                        {
                            printerItem.IsSelected = true;
                            _selectedPrinterItems.Add(printerItem);
                            NotifyPrinterSelectionChangedListeners(_selectedPrinterItems);
                            return;
                        }
                    }
                    return;
                }
                else
                {
                    _viewModelServices.GetStateManager().GoToState(StateManager.UniversalInstallerState.SEARCH_FAILED, true);
                }
            }
            else
            {
                _viewModelServices.GetStateManager().GoToState(StateManager.UniversalInstallerState.SEARCH_FAILED, true);
            }
            // Unable to find existing printer and cannot discover anything, change state to SEARCH_FAILED
            _viewModelServices.GetStateManager().GoToState(StateManager.UniversalInstallerState.SEARCH_FAILED, true);
        }

        /// <summary>
        /// Returns the last text passed to FilterPrinterItems, which is empty until filtering first
        /// happens.
        /// </summary>
        public String GetManualIPAddress()
        {
            return _filter;
        }


        // IDiscoveredPrinterManager
        public void AddDiscoveredPrinter(DiscoveredPrinter printer, Boolean UpdateUiAsynchronously)
        {
            XElement printerModelDefinition = _viewModelServices.GetPrinterDataUtility().GetPrinterDefinitionForModel(printer.SysObjectId, printer.ModelName);
            List<PrinterItem> printers = _viewModelServices.GetStatusUtility().Update(printer, printerModelDefinition);
            foreach (PrinterItem printerItem in printers)
            {
                // Set the mimic path
                printerItem.MimicPath = _viewModelServices.GetDownloadUtility().GetUnpackFolder() + _viewModelServices.GetPrinterDataUtility().GetProductImagePathFromModelDefinition(printerItem.SysObjectId, printerItem.ModelName);
                // Checks only the filtered list, by IP address and model together; an item hidden
                // by the filter is caught later by the name check in the PrinterItem overload,
                // which drops it silently.
                if (!IsPrinterAlreadyInList(printerItem))
                {
                    // If the printer has not yet been installed and we've determined it can be installed, give it a queue name
                    if (printerItem.Status == PrinterItem.PrinterItemStatus.READY_TO_INSTALL || printerItem.Status == PrinterItem.PrinterItemStatus.NOT_INSTALLED)
                    {
                        ObservableCollection<PrinterItem> selectedPrinters = _viewModelServices.GetPrinterItemsManager().GetSelectedPrinterItems();
                        printerItem.QueueName = _viewModelServices.GetQueueUtility().CreateUniqueQueueName(printerItem.Name, printerItem.ModelName, printerItem.PrinterOptions.SelectedPDL, selectedPrinters);
                    }

                    // Add printer to the printer items list.
                    if (UpdateUiAsynchronously)
                    {
                        // Since C# 5 each foreach iteration gets its own printerItem, so each
                        // queued lambda adds its own item rather than the last one.
                        _dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                AddDiscoveredPrinter(printerItem);
                            }));
                    }
                    else
                    {
                        _dispatcher.Invoke(new Action(() =>
                            {
                                AddDiscoveredPrinter(printerItem);
                            }));
                    }
                    
                }
            }
        }

        private void NotifyPrinterItemsChangedListeners(PrinterItem item, PrinterItemsChangedReason reason)
        {
            foreach (IPrinterItemsChangedListener printerItemsChangedListener in _printerItemsChangedListeners)
            {
                printerItemsChangedListener.OnPrinterItemsChanged(item, reason);
            }
        }

        private void NotifyPrinterSelectionChangedListeners(ObservableCollection<PrinterItem> selectedPrinterItems)
        {
            foreach (IPrinterSelectionChangedListener printerSelectionChangedListener in _printerSelectionChangedListeners)
            {
                printerSelectionChangedListener.OnPrinterSelectionChanged(selectedPrinterItems);
            }
        }

        private Boolean IsPrinterAlreadyInList(PrinterItem newPrinter)
        {
            foreach (PrinterItem existingPrinter in _filteredPrinterItems)
            {
                if (existingPrinter.IpAddress == newPrinter.IpAddress && existingPrinter.ModelName == newPrinter.ModelName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// An empty filter shows every item. Otherwise the item matches if any of address, name,
        /// queue name or model contains the filter.
        /// </summary>
        private Boolean DoesPrinterItemMatchFilter(PrinterItem item)
        {
            // if user filter string is empty - do not filter items
            if (_filter.Length == 0)
                return true;

            if (DoesStringMatchFilter(item.IpAddress) || DoesStringMatchFilter(item.Name) || DoesStringMatchFilter(item.QueueName) || DoesStringMatchFilter(item.ModelName))
                return true;

            // if no match is found after checking every field - return false
            return false;
        }

        private Boolean DoesStringMatchFilter(string s)
        {
            return (CultureInfo.CurrentCulture.CompareInfo.IndexOf(s, _filter, CompareOptions.IgnoreCase)) >= 0;
        }

        /// <summary>
        /// Case-insensitive whole-string comparison. Two nulls compare equal, and a null never
        /// equals text, so null fields never throw here.
        /// </summary>
        private Boolean DoStringsMatchExactly(string s1, string s2)
        {
            return string.Compare(s1, s2, true, CultureInfo.CurrentCulture) == 0;
        }

        /// <summary>
        /// True only for a selected item whose install or update has just completed, so that it is
        /// not installed again.
        /// </summary>
        private bool RemoveSelectionBecauseOfStatus(PrinterItem item)
        {
            // Remove the selection from the printer that just finished installation, so it isn't reinstalled. 
            // 1) if it was just updated 
            // 2) it was previously installed
            if (_selectedPrinterItems.Contains(item))
            {
                if (item.Status == PrinterItem.PrinterItemStatus.UPDATE_COMPLETE ||
                    item.Status == PrinterItem.PrinterItemStatus.INSTALL_COMPLETE)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only for text shaped like an address that fails a check; plain host names
        /// return false and go on to discovery. The device text must not be null.
        /// </summary>
        private bool IsInvalidIpAddress(string device)
        {
            bool hasIpAddressSyntax = false;
            bool ipAddressInvalid = false;
            string[] deviceKeywords = device.Split('.');

            if (deviceKeywords.Length == 4)
            {
                hasIpAddressSyntax = true;

                foreach (string deviceKeyword in deviceKeywords)
                {
                    int ipAddressPart;
                    if (!int.TryParse(deviceKeyword, out ipAddressPart))
                    {
                        hasIpAddressSyntax = false;
                        break;
                    }
                }

                int IpAddressFirstPart;
                // The parse results are used only when all four parts parsed, so the default of 0
                // after a failed parse is never acted on.
                int.TryParse(deviceKeywords[0], out IpAddressFirstPart);
                
                int IpAddressLastPart;
                int.TryParse(deviceKeywords[3], out IpAddressLastPart);
                if (hasIpAddressSyntax && (IpAddressFirstPart == 0 || IpAddressLastPart == 0))
                    ipAddressInvalid = true;
            }

            if (device.Contains(":"))
                hasIpAddressSyntax = true;
            /* 'device' may contain the IPv6 separator ':'.
             * if 'device' is 'http://****', TryParse returns false (an IPv6 check needs more logic)
             * if 'device' is '2222::2222:2:250', TryParse returns true.
             */
            if (hasIpAddressSyntax)
            {
                if (ipAddressInvalid)
                {
                    MessageBox.Show(string.Format(TextResources.TextResources.IDS_INVALID_IP_DESC, device),
                        TextResources.TextResources.IDS_INVALID_PORT_VALUE_TITLE,
                        MessageBoxButton.OK);
                    return ipAddressInvalid;
                }
                else
                {
                    IPAddress parsedIpAddress;
                    if (!IPAddress.TryParse(device, out parsedIpAddress))
                    {
                        ipAddressInvalid = true;
                        MessageBox.Show(string.Format(TextResources.TextResources.IDS_INVALID_IP_DESC, device),
                        TextResources.TextResources.IDS_INVALID_PORT_VALUE_TITLE,
                        MessageBoxButton.OK);
                        return ipAddressInvalid;
                    }
                }
            }
            return ipAddressInvalid;
        }
    }
}
