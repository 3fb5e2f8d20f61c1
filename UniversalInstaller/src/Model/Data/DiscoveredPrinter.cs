/*
 * Holds one discovered printer's address, reported and model names, system object id, and the
 * discovery method that found it.
 */
using CommInterop;

namespace UniversalInstaller.Model.Data
{
    public class DiscoveredPrinter
    {
        public string IpAddress { get; set; }
        public string DiscoveredName { get; set; }
        public string ModelName { get; set; }
        public string SysObjectId { get; set; }
        public PrintingDeviceClr.DiscoveryTypesClr DiscoveryMethod { get; set; }
    }
}
