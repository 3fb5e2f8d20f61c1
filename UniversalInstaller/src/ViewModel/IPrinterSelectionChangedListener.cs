using System.Collections.ObjectModel;
using UniversalInstaller.ViewModel;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.ViewModel
{
    /// <summary>
    /// <para>
    /// This interface should be implemented by ViewModels that need to know when the selected printers
    /// have changed. This provides a way to know when the installation should be allowed to begin.
    /// </para>
    /// <para>
    /// Printers that are considered selected should satisfy the following criteria:
    /// </para>
    /// <para>
    ///     1. Printer has a valid queue name
    ///     2. The driver files were successfully downloaded
    ///     3. The destkop app manifest was successfully downloaded, if applicable
    ///     4. The Included drivers don't conflict
    /// </para>
    /// </summary>
    public interface IPrinterSelectionChangedListener
    {
        /// <summary>
        /// Called by the PrinterItemsManager whenever the state of any of the printers changes.
        /// </summary>
        void OnPrinterSelectionChanged(ObservableCollection<PrinterItem> selectedPrinterItems);
    }
}
