/*
 * Works out whether a discovered printer already has installed queues on this machine and what
 * status each one should show. At construction it runs the PowerShell Get-Printer command once and
 * keeps the port, queue and driver names of queues whose driver the download utility reports as
 * V4. Update matches a USB printer by the port the installation utility returns for its model. It
 * matches a network printer by comparing its IP address with host addresses from WMI TCP/IP
 * printer ports. Matches are marked as having updates available or as previously installed;
 * whenever nothing was added, a single NOT_INSTALLED item is returned.
 */
using CommInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management;
using System.Management.Automation;
using System.Xml.Linq;
using UniversalInstaller.Model.Data;
using UniversalInstaller.ViewModel;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.Model.Utility
{
    public class StatusUtility
    {
        /// <summary>
        /// Supplies the download and installation utilities used for the port lookup and the driver
        /// and desktop application checks.
        /// </summary>
        private IViewModelServices _viewModelServices;
        /// <summary>
        /// Each tuple is (port name, queue name, driver name) for one installed queue with a V4
        /// driver; it is filled only by the constructor.
        /// </summary>
        private List<Tuple<string, string, string>> _installedPrinterQueues = new List<Tuple<string, string, string>>();
        /// <summary>
        /// Update checks this for null before matching network printers and falls back to a
        /// NOT_INSTALLED item if it is null.
        /// </summary>
        private PowerShell PowerShellConsole = PowerShell.Create();


        public StatusUtility(IViewModelServices viewModelServices)
        {
            _viewModelServices = viewModelServices;
            // GetInstalledPrinterQueues uses _viewModelServices, so the assignment above must come
            // first.
            GetInstalledPrinterQueues();
        }

        public List<PrinterItem> Update(DiscoveredPrinter discoveredPrinter, XElement modelInfo)
        {
            List<PrinterItem> printerItemList = new List<PrinterItem>();

            if (discoveredPrinter.DiscoveryMethod == PrintingDeviceClr.DiscoveryTypesClr.DISCOVERY_TYPE_USB)
            {
                PrinterItem printerItem = new PrinterItem(discoveredPrinter, modelInfo);

                // An empty port string sends the item straight to NOT_INSTALLED without scanning
                // the cached queues.
                string sUSB = _viewModelServices.GetInstallationUtility().GetUSBPort(discoveredPrinter.ModelName);

                if (sUSB != "")
                {
                    foreach (Tuple<string, string, string> tInstalledPQ in _installedPrinterQueues)
                    {
                        // The port comparison is ordinal; every matching queue overwrites
                        // QueueName and Status on the same single item, so the last match wins,
                        // and with no match Status keeps the item's default.
                        if (String.Compare(tInstalledPQ.Item1, sUSB) == 0)
                        {
                            printerItem.QueueName = tInstalledPQ.Item2;

                            // The driver is checked before the desktop application; either need
                            // gives UPDATES_AVAILABLE, and only when both are current is the queue
                            // PREVIOUSLY_INSTALLED.
                            if (_viewModelServices.GetDownloadUtility().NeedToInstallDriver(printerItem))
                            {
                                printerItem.Status = PrinterItem.PrinterItemStatus.UPDATES_AVAILABLE;
                            }
                            else if (_viewModelServices.GetDownloadUtility().NeedToInstallDesktopApplication(printerItem.PrinterModelInfoFromManifest))
                            {
                                printerItem.Status = PrinterItem.PrinterItemStatus.UPDATES_AVAILABLE;
                            }
                            else
                            {
                                printerItem.Status = PrinterItem.PrinterItemStatus.PREVIOUSLY_INSTALLED;
                            }
                        }
                    }
                }
                else
                {
                    printerItem.Status = PrinterItem.PrinterItemStatus.NOT_INSTALLED;
                }

                printerItemList.Add(printerItem);
            }
            else
            {
                // Maps TCP/IP port names to host addresses so installed queues can be tied to the
                // discovered IP.
                Dictionary<string, string> portNameIPTable = new Dictionary<string, string>();

                // For WMI query
                ConnectionOptions options = new ConnectionOptions();
                options.EnablePrivileges = true;

                // For WMI query
                ManagementScope scope = new ManagementScope(@"root\CIMV2", options);
                // Connect runs outside the try below, so an exception here propagates out of
                // Update.
                scope.Connect();

                // For WMI query
                ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_TCPIPPrinterPort");

                // For WMI query
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

                string sPortName, sHostAddress;

                try
                {
                    using ManagementObjectCollection ports = searcher.Get();
                    foreach (ManagementObject current in ports)
                    {
                        sPortName = current["Name"].ToString();
                        sHostAddress = current["HostAddress"].ToString();

                        // Dictionary.Add throws on a duplicate port name, and a null property
                        // throws in ToString; the catch then ends the scan with only the ports
                        // read so far.
                        portNameIPTable.Add(sPortName, sHostAddress);
                    }
                }
                catch
                {

                }

                if (PowerShellConsole != null)
                {
                    try
                    {
                        // Unlike the USB branch, each matching queue gets its own PrinterItem, so
                        // one network printer can produce several entries.
                        foreach (Tuple<string, string, string> tInstalledPQ in _installedPrinterQueues)
                        {
                            if (portNameIPTable.TryGetValue(tInstalledPQ.Item1, out sHostAddress))
                            {
                                if (discoveredPrinter.IpAddress == sHostAddress)
                                {
                                    PrinterItem item = new PrinterItem(discoveredPrinter, modelInfo);
                                    item.QueueName = tInstalledPQ.Item2;
                                    // Name is also set to the queue name here, which the USB
                                    // branch does not do.
                                    item.Name = tInstalledPQ.Item2;

                                    if (_viewModelServices.GetDownloadUtility().NeedToInstallDriver(item))
                                    {
                                        item.Status = PrinterItem.PrinterItemStatus.UPDATES_AVAILABLE;
                                    }
                                    else
                                    {
                                        // Even with no driver install needed, the queue's current
                                        // driver must appear among the manifest's Driver names;
                                        // otherwise it is flagged for update.
                                        bool bFound = false;

                                        foreach (XElement installableDrivers in item.PrinterModelInfoFromManifest.Descendants("Driver"))
                                        {
                                            if (installableDrivers.Element("Name").Value == tInstalledPQ.Item3)
                                                bFound = true;
                                        }

                                        if (!bFound)
                                        {
                                            item.Status = PrinterItem.PrinterItemStatus.UPDATES_AVAILABLE;
                                        }
                                        else if (_viewModelServices.GetDownloadUtility().NeedToInstallDesktopApplication(item.PrinterModelInfoFromManifest))
                                        {
                                            item.Status = PrinterItem.PrinterItemStatus.UPDATES_AVAILABLE;
                                        }
                                        else
                                        {
                                            item.Status = PrinterItem.PrinterItemStatus.PREVIOUSLY_INSTALLED;
                                        }
                                    }
                                    printerItemList.Add(item);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception, such as a Driver element with no Name child, adds this
                        // NOT_INSTALLED item alongside any items added before the failure.
                        PrinterItem item = new PrinterItem(discoveredPrinter, modelInfo);
                        item.Status = PrinterItem.PrinterItemStatus.NOT_INSTALLED;
                        printerItemList.Add(item);
                    }
                }

                else
                {
                    PrinterItem item = new PrinterItem(discoveredPrinter, modelInfo);
                    item.Status = PrinterItem.PrinterItemStatus.NOT_INSTALLED;
                    printerItemList.Add(item);
                }
            }

            // This ensures every successful return holds at least one item.
            if (printerItemList.Count == 0)
            {
                PrinterItem item = new PrinterItem(discoveredPrinter, modelInfo);
                item.Status = PrinterItem.PrinterItemStatus.NOT_INSTALLED;
                printerItemList.Add(item);
            }

            return printerItemList;
        }

        /// <summary>
        /// Lookup is by exact, case-sensitive queue name; it returns empty for unknown queues and
        /// for queues skipped because their driver was not V4.
        /// </summary>
        public string GetDriverForQueue(String sQueueName)
        {
            foreach (Tuple<string, string, string> tInstalledPQ in _installedPrinterQueues)
            {
                if (tInstalledPQ.Item2 == sQueueName)
                    return tInstalledPQ.Item3;
            }
            return String.Empty;
        }

        private void GetInstalledPrinterQueues()
        {
            PowerShellConsole.AddCommand("Get-Printer");

            // Invoke runs synchronously; clearing Commands afterwards leaves the pipeline empty
            // for any later command on the same console.
            Collection<PSObject> results = PowerShellConsole.Invoke();
            PowerShellConsole.Commands.Clear();

            foreach (PSObject outputItem in results)
            {
                string sPortName = outputItem.Members["PortName"].Value.ToString();
                string sQueueName = outputItem.Members["Name"].Value.ToString();
                string sDriverName = outputItem.Members["DriverName"].Value.ToString();

                // Only V4-driver queues are cached, so other queues can never match in Update or
                // GetDriverForQueue.
                if (_viewModelServices.GetDownloadUtility().IsV4Driver(sDriverName))
                    _installedPrinterQueues.Add(new Tuple<string, string, string>(sPortName, sQueueName, sDriverName));
            }
        }
    }
}
