using UniversalInstaller.Model.Utility;

namespace UniversalInstaller.ViewModel
{
    /// <summary>
    /// Model services that can be used by the ViewModel classes. 
    /// </summary>
    public interface IViewModelServices
    {
        /// <summary>
        /// Printer items manager keeps track of the printers discovered and selected by the user.
        /// </summary>
        PrinterItemsManager GetPrinterItemsManager();

        /// <summary>
        /// Status utility contains functions to help get the printer status relative to the OS.
        /// </summary>
        UniversalInstaller.Model.Utility.StatusUtility GetStatusUtility();

        /// <summary>
        /// Printer data utility gives access to the printer data (model names, etc) that was downloaded from URF.
        /// </summary>
        PrinterDataUtility GetPrinterDataUtility();

        /// <summary>
        /// Manages the state of the application.
        /// </summary>
        StateManager GetStateManager();

        /// <summary>
        /// Accessor for the installation utility.
        /// </summary>
        InstallationUtility GetInstallationUtility();

        /// <summary>
        /// Accessor for downloading utility.
        /// </summary>
        DownloadUtility GetDownloadUtility();

        /// <summary>
        /// Accessor for discovery utility.
        /// </summary>
        DiscoveryUtility GetDiscoveryUtility();

        /// <summary>
        /// Accessor for queue utility.
        /// </summary>
        QueueUtility GetQueueUtility();

        /// <summary>
        /// Gives ViewModels the main window container, so they can swap content, reset its size or
        /// ask for it to close.
        /// </summary>
        IContentContainer GetContentContainer();
    }
}
