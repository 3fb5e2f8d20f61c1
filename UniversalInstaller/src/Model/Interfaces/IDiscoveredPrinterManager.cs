/*
 * Declares the single method through which a discovered printer is handed on, with a boolean flag
 * that defaults to true.
 */
using UniversalInstaller.Model.Data;
using UniversalInstaller.ViewModel;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.Model.Interfaces
{
    public interface IDiscoveredPrinterManager
    {
        void AddDiscoveredPrinter(DiscoveredPrinter printer, bool UpdateUiAsynchronously = true);
    }
}
