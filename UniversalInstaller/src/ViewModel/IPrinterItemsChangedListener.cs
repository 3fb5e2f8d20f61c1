using UniversalInstaller.ViewModel;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.ViewModel
{
    /// <summary>
    /// This interface should be implemented by classes that want to receive an update
    /// from the PrinterItemsManager when a printer gets discovered or its properties change.
    /// </summary>
    public interface IPrinterItemsChangedListener
    {
        /// <summary>
        /// Called when a printer is discovered or added, when the filter changes, or when
        /// installation finishes. The reason tells the listener which one happened.
        /// </summary>
        void OnPrinterItemsChanged(PrinterItem item, PrinterItemsChangedReason reason);
    }

    public enum PrinterItemsChangedReason
    {
        PRINTER_DISCOVERED,
        PRINTER_ADDED_MANUALLY,
        FILTER_CHANGED,
        INSTALLATION_COMPLETE,
    }
}
