/*
 * Drives the installation progress screen. Refresh updates the printer selection, hands the
 * selected items to the installation utility, copies the utility's installation items into the
 * bound PrintersToInstall, and then starts installing. When the utility raises
 * InstallationComplete, the content size is reset and the state manager moves to ERROR if exactly
 * one printer was installed and it ended with errors, or to INSTALLATION_COMPLETE otherwise.
 * Before entering ERROR, the failed item is stored as the utility's ActiveItem.
 */
using System;
using System.Collections.Generic;

using System.Collections.ObjectModel;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.ViewModel
{
    public class InstallationStatusVM : IViewModel
    {
        private IViewModelServices _viewModelServices;
        public InstallationStatusVM(IViewModelServices viewModelServices)
        {
            _viewModelServices = viewModelServices;
            PrintersToInstall = new ObservableCollection<InstallationItem>();
            // Subscribed once here, so every InstallationComplete the utility raises reaches this
            // instance, whichever Refresh started the run.
            _viewModelServices.GetInstallationUtility().InstallationComplete += InstallationComplete;           
        }

        /// <summary>
        /// Bound by the view; replaced only through Clear and Add, so the same collection instance
        /// keeps its binding.
        /// </summary>
        public ObservableCollection<InstallationItem> PrintersToInstall { get; private set; }

        private void InstallationComplete(object sender, EventArgs e)
        {
            _viewModelServices.GetContentContainer().ResetContentSize();
            // A single failed printer goes straight to the error screen. With two printers, even
            // if both failed, the summary screen INSTALLATION_COMPLETE is shown instead.
            if (PrintersToInstall.Count == 1 && PrintersToInstall[0].InstallationState == InstallationItem.State.COMPLETED_WITH_ERRORS)
            {
                // Set before the state change so that ActiveItem already names the failed item
                // when ERROR is entered.
                _viewModelServices.GetInstallationUtility().ActiveItem = PrintersToInstall[0];
                _viewModelServices.GetStateManager().GoToState(StateManager.UniversalInstallerState.ERROR, true);
            }
            else
            {
                _viewModelServices.GetStateManager().GoToState(StateManager.UniversalInstallerState.INSTALLATION_COMPLETE, false);
            }           
        }

        public void OnErrorButtonClick(InstallationItem installationItem)
        {            
            // Same order as the completion handler: the clicked item becomes ActiveItem first,
            // then the ERROR state is entered.
            _viewModelServices.GetInstallationUtility().ActiveItem = installationItem;
            _viewModelServices.GetStateManager().GoToState(StateManager.UniversalInstallerState.ERROR,true);            
        }  

        private void InstallPrinters()
        {           
            _viewModelServices.GetInstallationUtility().InstallPrinters();
        }

        public void Refresh()
        {
            // The selection must be updated before it is read on the next line, and Initialize
            // must run before GetPrintersToInstall so that list reflects the current selection.
            _viewModelServices.GetPrinterItemsManager().UpdateSelectedPrinterItems();
            ObservableCollection<PrinterItem> printersItemList = _viewModelServices.GetPrinterItemsManager().GetSelectedPrinterItems();
			_viewModelServices.GetInstallationUtility().Initialize(printersItemList);
			// Cleared first so a repeated Refresh replaces the earlier list instead of appending
			// to it.
			PrintersToInstall.Clear();            
			List<InstallationItem> installationItemList = _viewModelServices.GetInstallationUtility().GetPrintersToInstall();
            foreach (InstallationItem item in installationItemList)
                PrintersToInstall.Add(item);
            
            // Installation starts only after the bound collection is filled, so each item's
            // progress is already shown.
            InstallPrinters();
        }

        public void OnClose()
        {
           
        }
    }
}
