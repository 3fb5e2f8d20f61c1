/*
 * Installs or updates a batch of selected printers on a worker thread. Each printer goes through a
 * desktop application step, a driver step, and then either queue creation or a driver switch on
 * its existing queue, with progress recorded on the item's state and status. Initialize must run
 * before InstallPrinters, which marks ready items as waiting and starts the thread; the worker
 * reads those marks to choose install or update mode. Drivers are staged with pnputil, while
 * drivers, ports and queues go through one shared PowerShell instance, and test page, default and
 * sharing go through WMI Win32_Printer. A volatile flag set by AbortInstallation or Dispose is
 * checked between phases, and InstallationComplete is raised on the dispatcher once the loop ends
 * unless Dispose has run.
 */
using CommInterop;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using UniversalInstaller.ViewModel;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.Model.Utility
{
    /// <summary>
    /// Owns the PowerShell instance below and releases it in Dispose, so one instance serves one
    /// batch run for its lifetime.
    /// </summary>
    public class InstallationUtility : IDisposable
    {
        /// <summary>
        /// Supplies the download, status and queue helpers that decide what each phase must do and
        /// that fetch driver and application packages.
        /// </summary>
        private IViewModelServices _viewModelServices;
        /// <summary>
        /// Used only to raise InstallationComplete on the dispatcher's thread rather than on the
        /// worker thread.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// Set by Dispose so that the worker finishes without raising InstallationComplete.
        /// </summary>
        private Boolean _isDisposing = false;
        /// <summary>
        /// Stays null until Initialize runs. Later calls clear and refill the same list object, so
        /// any reference obtained from GetPrintersToInstall stays current.
        /// </summary>
        private List<InstallationItem> _printersToInstall;
        private Thread _backgroundInstallationThread;//to avoid UI hang use background thread for installation

        /// <summary>
        /// Volatile because it is written on the caller's thread and read on the worker thread. It
        /// is checked only before each printer and after its desktop and driver phases, so a
        /// running step always completes first.
        /// </summary>
        private volatile Boolean _isRequestingExit = false; //required to stop installation

        /// <summary>
        /// A single pipeline shared by every command here. AddCommand appends to it, so each
        /// invocation must go through InvokeCurrentPowerShellCommand, which empties it afterwards.
        /// </summary>
        PowerShell PowerShellConsole = PowerShell.Create();

        /// <summary>
        /// Raised through the dispatcher after the worker loop ends, whether it finished normally
        /// or was aborted.
        /// </summary>
        public event EventHandler InstallationComplete;

        public InstallationUtility(UniversalInstaller.ViewModel.IViewModelServices viewModelServices,
                                System.Windows.Threading.Dispatcher dispatcher)
        {
            _viewModelServices = viewModelServices;
            _dispatcher = dispatcher;
        }

        public InstallationItem ActiveItem { get; set; }

        /// <summary>
        /// Wraps each selected PrinterItem in a new InstallationItem, keeping selection order. An
        /// empty selection leaves an empty list, so a later run only raises the completion event.
        /// </summary>
        public void Initialize(ObservableCollection<PrinterItem> selectedPrinters)
        {
            if (null == _printersToInstall)
            {
                _printersToInstall = new List<InstallationItem>();
            }
            else
            {
                _printersToInstall.Clear();
            }

            foreach (PrinterItem item in selectedPrinters)
            {
                InstallationItem printer = new InstallationItem(item);
                _printersToInstall.Add(printer);
            }
        }

        /// <summary>
        /// Returns the live internal list rather than a copy, and null if Initialize has not run
        /// yet.
        /// </summary>
        public List<InstallationItem> GetPrintersToInstall()
        {
            return _printersToInstall;
        }

        /// <summary>
        /// Requires Initialize first. Statuses other than the two ready values are left as they
        /// are. The method returns as soon as the thread has started, without waiting for any
        /// printer.
        /// </summary>
        public void InstallPrinters()
        {

            foreach (var printerItem in _printersToInstall)
            {
                // This unbraced if governs only the single assignment below it. The same holds for
                // the next if.
                if (printerItem.PrinterItem.Status ==
                           PrinterItem.PrinterItemStatus.READY_TO_INSTALL)

                    printerItem.PrinterItem.Status = PrinterItem.PrinterItemStatus.WAITING_TO_INSTALL;
                if (printerItem.PrinterItem.Status ==
                          PrinterItem.PrinterItemStatus.READY_TO_UPDATE)

                    printerItem.PrinterItem.Status = PrinterItem.PrinterItemStatus.WAITING_TO_UPDATE;


            }

            // The worker reads the waiting statuses set above, so they must be assigned before the
            // thread starts.
            _backgroundInstallationThread = new Thread(() =>
            {
                this.InstallPrintersOnBackgroundThread();
            });
            _backgroundInstallationThread.Start();
        }

        /// <summary>
        /// Only raises the flag. The worker stops at its next check, and nothing here waits for it.
        /// </summary>
        public void AbortInstallation()
        {
            _isRequestingExit = true;
        }

        /// <summary>
        /// Runs on the worker thread. It processes printers in list order, and a failure in one
        /// printer does not stop the next.
        /// </summary>
        private void InstallPrintersOnBackgroundThread()
        {
            foreach (var printerItem in _printersToInstall)
            {
                if (_isRequestingExit)
                {
                    break;
                }

                // Cleared by any failed phase. It then selects the COMPLETED_WITH_ERRORS state and
                // the error status at the end of this printer.
                Boolean bDeviceInstallCompleteSuccessfully = true;

                // Update mode applies only to items marked WAITING_TO_UPDATE. Every other status,
                // including WAITING_TO_INSTALL, takes the install path.
                Boolean bForUpdateScreen = printerItem.PrinterItem.Status ==
                    PrinterItem.PrinterItemStatus.WAITING_TO_UPDATE;

                SetPrinterItemStatus(printerItem, bForUpdateScreen ? PrinterItem.PrinterItemStatus.UPDATING : PrinterItem.PrinterItemStatus.INSTALLING);

                // A failed desktop application install marks the item as failed, but the driver
                // and queue phases are still attempted.
                if (_viewModelServices.GetDownloadUtility().NeedToInstallDesktopApplication(printerItem.PrinterItem.PrinterModelInfoFromManifest))
                {
                    this.SetPrinterItemState(printerItem, InstallationItem.State.INSTALLING_DESKTOP_APP);

                    if (this.InstallDesktopApplication(printerItem.PrinterItem.PrinterModelInfoFromManifest))
                        printerItem.DesktopAppStatus = InstallationItem.Status.SUCCESS;
                    else
                    {
                        printerItem.DesktopAppStatus = InstallationItem.Status.FAILURE;
                         bDeviceInstallCompleteSuccessfully = false;
                    }

                }
                else
                {
                    printerItem.DesktopAppStatus = InstallationItem.Status.INSTALLATION_NOT_NECESSARY;
                }      

                //----------------------------------------
                if (_isRequestingExit)
                {
                    break;
                }
                //----------------------------------------

                this.SetPrinterItemState(printerItem, InstallationItem.State.INSTALLING_DRIVER);
                Boolean isDriverinstallSuccess = true;

                // In update mode the PDL is derived from the queue's current driver name. For
                // example, a driver named "Model PCL6" maps to PCL6. That PDL is kept if the
                // printer supports it; otherwise the recommended PDL is used. The manifest driver
                // name for the chosen PDL then becomes InstalledDriver.
                if (bForUpdateScreen == true)
                {
                    string driverName = _viewModelServices.GetStatusUtility().GetDriverForQueue(printerItem.PrinterItem.QueueName);
                    PrinterOptions.PDL type = GetPDLForDriver(driverName);

                    if (printerItem.PrinterItem.SupportedPDLs.Contains(type))
                        printerItem.PrinterItem.PrinterOptions.SelectedPDL = type;
                    else
                        printerItem.PrinterItem.PrinterOptions.SelectedPDL = printerItem.PrinterItem.RecommendedPDL;
                    printerItem.InstalledDriver = GetElementValueForPdl(printerItem, "Name");
                }
                else
               {
                    // InstalledDriver must be set here because InstallDriver passes it to
                    // Add-PrinterDriver.
                    printerItem.InstalledDriver = GetElementValueForPdl(printerItem, "Name");
               }

                // When no driver install is needed, isDriverinstallSuccess stays true, so the
                // queue step still runs.
                if (_viewModelServices.GetDownloadUtility().NeedToInstallDriver(printerItem.PrinterItem))
                {

                    isDriverinstallSuccess = this.InstallDriver(printerItem);
                    if (isDriverinstallSuccess)
                        printerItem.DriverStatus = InstallationItem.Status.SUCCESS;
                    else
                        printerItem.DriverStatus = InstallationItem.Status.FAILURE;
                }
                else
                {
                    printerItem.DriverStatus = InstallationItem.Status.INSTALLATION_NOT_NECESSARY;
                }

                //----------------------------------------
                if (_isRequestingExit)
                {
                    break;
                }
                //----------------------------------------

                if (isDriverinstallSuccess)
                {
                    if (bForUpdateScreen == false)
                    {

                        //Continue (not abort) installation if driver install was successful
                        this.SetPrinterItemState(printerItem, InstallationItem.State.INSTALLING_QUEUE);

                        // The test page, default and share options run only after the queue was
                        // added. Their results never change the success flag.
                        if (this.InstallPrintQueue(printerItem))
                        {
                            printerItem.QueueStatus = InstallationItem.Status.SUCCESS;
                            if (printerItem.PrinterItem.PrinterOptions.IsPrintTestPage)
                            {
                                PrintTestPage(printerItem);
                            }
                            if (printerItem.PrinterItem.PrinterOptions.IsSetPrinterAsDefault)
                            {
                                SetPrinterAsDefault(printerItem);
                            }
                            if (printerItem.PrinterItem.PrinterOptions.IsSharePrinter)
                            {
                                SharePrinter(printerItem);
                            }

                        }
                        else
                        {
                            printerItem.QueueStatus = InstallationItem.Status.FAILURE;
                            bDeviceInstallCompleteSuccessfully = false;
                        }
                    }
                    else //for update screen
                    {
                        // The update path switches the driver on the existing queue. It creates no
                        // new queue and applies none of the post-install options.
                        if (this.UpdatePrintQueueDriver(printerItem))
                        {
                            printerItem.QueueStatus = InstallationItem.Status.SUCCESS;
                        }
                        else
                        {
                            printerItem.QueueStatus = InstallationItem.Status.FAILURE;
                            bDeviceInstallCompleteSuccessfully = false;
                        }
                    }
                }
                else
                {
                    //if driver install failed
                    bDeviceInstallCompleteSuccessfully = false;
                }

                if (bDeviceInstallCompleteSuccessfully)
                {
                    SetPrinterItemState(printerItem, InstallationItem.State.SUCCESSFULLY_COMPLETED);
                    SetPrinterItemStatus(printerItem, bForUpdateScreen ? PrinterItem.PrinterItemStatus.UPDATE_COMPLETE : PrinterItem.PrinterItemStatus.INSTALL_COMPLETE);
                }
                else
                {
                    SetPrinterItemState(printerItem, InstallationItem.State.COMPLETED_WITH_ERRORS);
                    SetPrinterItemStatus(printerItem, bForUpdateScreen ? PrinterItem.PrinterItemStatus.UPDATE_ERROR : PrinterItem.PrinterItemStatus.INSTALL_ERROR);
                }
            }

            // Reached after the last printer or after an abort break. After Dispose, no event is
            // raised.
            if (_isDisposing)
            {
                return;
            } 
            else
            {
                // BeginInvoke queues the event on the dispatcher thread without blocking the
                // worker, which then exits.
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    if (InstallationComplete != null)
                        InstallationComplete(this, EventArgs.Empty);
                }));
            }
               
        }

        /// <summary>
        /// Scans every Win32_Printer instance for a name exactly equal to CreatedQueue and calls
        /// its WMI PrintTestPage method on the first match. If no name matches, nothing happens.
        /// </summary>
        private void PrintTestPage(InstallationItem printerItem)
        { 
            using ManagementObjectSearcher printersSearcher = new ManagementObjectSearcher
          ("SELECT * FROM Win32_Printer");

            using ManagementObjectCollection searchCollection = printersSearcher.Get();

            foreach (ManagementObject printer in searchCollection)
            {
                if (printer["name"].ToString()
                        == printerItem.CreatedQueue)
                {
                    object[] args = new Object[] { printerItem.CreatedQueue };

                    printer.InvokeMethod("PrintTestPage", args);//returns a Void object.
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same exact-name lookup as PrintTestPage and calls SetDefaultPrinter on the
        /// first match.
        /// </summary>
        private void SetPrinterAsDefault(InstallationItem printerItem)
        {
            using ManagementObjectSearcher printersSearcher = new ManagementObjectSearcher
          ("SELECT * FROM Win32_Printer");

            using ManagementObjectCollection searchCollection = printersSearcher.Get();

            foreach (ManagementObject printer in searchCollection)
            {
                if (printer["name"].ToString()
                        == printerItem.CreatedQueue)
                {
                    object[] args = new Object[] { printerItem.CreatedQueue };

                    printer.InvokeMethod("SetDefaultPrinter", args); // returns an Integer object.
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same exact-name lookup, sets the sharing properties on the WMI instance, and
        /// writes them back with Put.
        /// </summary>
        private void SharePrinter(InstallationItem printerItem)
        {
            using ManagementObjectSearcher printersSearcher = new ManagementObjectSearcher
          ("SELECT * FROM Win32_Printer");

            using ManagementObjectCollection searchCollection = printersSearcher.Get();

            foreach (ManagementObject printer in searchCollection)
            {
                if (printer["name"].ToString()
                        == printerItem.CreatedQueue)
                {

                    printer["Shared"] = true;
                    // The share name is the queue name itself, so a queue named "Office" is shared
                    // as "Office".
                    printer["ShareName"] = printerItem.CreatedQueue;
                    PutOptions po = new PutOptions();
                    po.Type = PutType.UpdateOrCreate;
                    printer.Put(po);
                    break;
                }
            }
        }

/// <summary>
/// Update the driver and name of the print queue
/// </summary>
/// <param name="printerItem"></param>
/// <returns></returns>
        private bool UpdatePrintQueueDriver(InstallationItem printerItem)
        {
            // Starts true. A failure in either the driver switch or the rename sets it to false
            // without skipping the remaining steps.
            bool bResult = true;
            try
            {
                // Set-Printer switches the existing queue named QueueName to the manifest driver
                // chosen for the selected PDL.
                PowerShellConsole.AddCommand("Set-Printer");
                PowerShellConsole.AddParameter("Name", printerItem.PrinterItem.QueueName);
                PowerShellConsole.AddParameter("DriverName", printerItem.InstalledDriver);
                InvokeCurrentPowerShellCommand();
            }
            catch (Exception e)
            {
                bResult = false;
            }

            // This listing is outside any try, so an exception from it propagates to the caller.
            PowerShellConsole.AddCommand("Get-Printer");
            Collection<PSObject> results = InvokeCurrentPowerShellCommand();

            for (int i = 0; i < results.Count; i++)
            {
                string portName = results[i].Members["PortName"].Value.ToString();
                // Only a queue named QueueName on a port whose name contains "USB" is renamed, and
                // its new name becomes the driver name. For example, queue "Office" on port USB001
                // with driver "Model PCL6" becomes "Model PCL6".
                if (portName.Contains("USB") && results[i].Members["Name"].Value.ToString() == printerItem.PrinterItem.QueueName)
                {
                    try
                    {
                        PowerShellConsole.AddCommand("Rename-Printer");
                        PowerShellConsole.AddParameter("Name", printerItem.PrinterItem.QueueName);
                        PowerShellConsole.AddParameter("NewName", printerItem.InstalledDriver);
                        InvokeCurrentPowerShellCommand();
                    }
                    catch (Exception e)
                    {
                        bResult = false;
                    }
                }
            }

            return bResult;
        }

        private Boolean InstallPrintQueue(InstallationItem printerItem)
        {
            Boolean bResult = true;
            // A USB printer gets the first matching USB port from GetUSBPort, which may be empty.
            // A network printer gets a named TCP/IP port.
            string port = "";
            if (printerItem.PrinterItem.DiscoveryMethod == CommInterop.PrintingDeviceClr.DiscoveryTypesClr.DISCOVERY_TYPE_USB)
            {
                port = GetUSBPort(printerItem.PrinterItem.ModelName);
            }
            else
            {//we need to add a TCP/IP port to associate the printer with
                port = "X_" + printerItem.PrinterItem.IpAddress;
                port = port.Replace('.', '_');

                Boolean addPort = true;

                try
                {
                    PowerShellConsole.AddCommand("get-printerport");
                    PowerShellConsole.AddParameter("Name", port);
                    // SilentlyContinue turns a missing port into an empty result instead of an
                    // error, so Count == 0 means the port must be created.
                    PowerShellConsole.AddParameter("ErrorAction", "SilentlyContinue");
                    Collection<PSObject> results = InvokeCurrentPowerShellCommand();
                    if (results.Count > 0)
                    {//port already exists, do not create
                        addPort = false;
                    }
                }
                catch (Exception e)
                {
                    // If the existence check throws, addPort remains true, so port creation is
                    // still attempted, but the queue is already reported as failed.
                    bResult = false;
                }

                if (addPort)
                {
                    try
                    {
                        // Creates a standard TCP/IP port for the printer's address, with SNMP
                        // enabled using community "public" and device index 1.
                        PowerShellConsole.AddCommand("Add-PrinterPort");
                        PowerShellConsole.AddParameter("Name", port);
                        PowerShellConsole.AddParameter("PrinterHostAddress", printerItem.PrinterItem.IpAddress);
                        PowerShellConsole.AddParameter("SNMPCommunity", "public");
                        PowerShellConsole.AddParameter("SNMP", 1);
                        InvokeCurrentPowerShellCommand();
                    }
                    catch (Exception e)
                    {
                        bResult = false;
                    }
                }
            }

            string sQueueName = printerItem.PrinterItem.QueueName;

            // Check if the queue name is unique or not

            ObservableCollection<PrinterItem> printersToCheck = new ObservableCollection<PrinterItem>();
            foreach (InstallationItem item in _printersToInstall) printersToCheck.Add(item.PrinterItem);
            printersToCheck.Remove(printerItem.PrinterItem);

            if (_viewModelServices.GetQueueUtility().IsQueueNameAlreadyUsed(printerItem.PrinterItem.QueueName, printersToCheck))
            {
                // The replacement name is built from the printer name, the manifest model name and
                // the selected PDL.
                sQueueName = _viewModelServices.GetQueueUtility().CreateUniqueQueueName(printerItem.PrinterItem.Name,
                                                                               printerItem.PrinterItem.PrinterModelInfoFromManifest.Element("Name").Value,
                                                                               printerItem.PrinterItem.PrinterOptions.SelectedPDL,
                                                                               printersToCheck);
            }

            try
            {
                // Re-reads the driver name for the currently selected PDL so that Add-Printer uses
                // the same driver that was installed.
                printerItem.InstalledDriver = GetElementValueForPdl(printerItem, "Name");
                PowerShellConsole.AddCommand("Add-Printer");
                PowerShellConsole.AddParameter("Name", sQueueName);
                PowerShellConsole.AddParameter("DriverName", printerItem.InstalledDriver);
                PowerShellConsole.AddParameter("PortName", port);          
                InvokeCurrentPowerShellCommand();
            }
            catch (Exception e)
            {
                bResult = false;
            }

            // Recorded even when Add-Printer failed. The post-install options only run on success,
            // however.
            printerItem.CreatedQueue = sQueueName;

            return bResult;
        }

        /// <summary>
        /// Returns false on a failed download, a nonzero pnputil exit code, or any error from
        /// Add-PrinterDriver. Returns true only when all three steps succeed.
        /// </summary>
        private Boolean InstallDriver(InstallationItem printerItem)
        {
            string sFileDownloadLocation = "";

            if (this._viewModelServices.GetDownloadUtility().GetDriver(printerItem, ref sFileDownloadLocation) == false)
                return false;

            string file = sFileDownloadLocation;
            // The INF path is the download folder, a backslash, and the InfFile value of the
            // manifest driver for the selected PDL.
            file += "\\" + GetElementValueForPdl(printerItem, "InfFile");

            using Process p = new Process();
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.CreateNoWindow = true;
            // pnputil -a adds the INF's driver package to the driver store. Add-PrinterDriver can
            // then install the printer driver from that store.
            p.StartInfo.Arguments = "-a \"" + file + "\"";
            p.StartInfo.FileName = "pnputil";
            p.Start();
            p.WaitForExit();

            // After WaitForExit returns, HasExited is true, so the exit code check always runs.
            if (p.HasExited)
            {
                if (p.ExitCode != 0)
                {
                    return false;
                }
            }


            try
            {
                PowerShellConsole.AddCommand("Add-PrinterDriver");   // Command to Add Printer Driver
                PowerShellConsole.AddParameter("Name", printerItem.InstalledDriver);   // Parameter to add the printer driver name.
                // Stop turns non-terminating errors into exceptions, so a driver that cannot be
                // added reaches the catch and yields false.
                PowerShellConsole.AddParameter("ErrorAction", "Stop");
                InvokeCurrentPowerShellCommand();
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a driver name to a PDL by its suffix. " PCL6" does not match the " PCL" test, so "X
        /// PCL6" still reaches PCL6. A name with no known suffix yields XPS.
        /// </summary>
        private PrinterOptions.PDL GetPDLForDriver(string sDriverName)
        {
            if (sDriverName.EndsWith(" PS")) return PrinterOptions.PDL.PS;
            else if (sDriverName.EndsWith(" PCL")) return PrinterOptions.PDL.PCL;
            else if (sDriverName.EndsWith(" PCL6")) return PrinterOptions.PDL.PCL6;
            else if (sDriverName.EndsWith(" PDF")) return PrinterOptions.PDL.PDF;
            else return PrinterOptions.PDL.XPS;
        }

        /// <summary>
        /// Takes the first manifest Driver element whose DriverPdl equals the selected PDL's string
        /// and returns the named child's value. First throws when no driver has that PDL.
        /// </summary>
        private string GetElementValueForPdl(InstallationItem printerItem, string element)
        {
            return printerItem.PrinterItem.PrinterModelInfoFromManifest.Descendants("Driver").Where(a => a.Element("DriverPdl").Value == printerItem.PrinterItem.PrinterOptions.GetSelectedPDLAsString()).First().Element(element).Value;
        }

        private void SetPrinterItemState(InstallationItem printerItem,
                                         InstallationItem.State state)
        {
            printerItem.InstallationState = state;
        }

        private void SetPrinterItemStatus(InstallationItem printerItem,
                                          PrinterItem.PrinterItemStatus status)
        {
            printerItem.PrinterItem.Status = status;
        }

        /// <summary>
        /// Fetches the installer through the download utility, runs it from its own folder with
        /// /qn, and accepts exit code 0 or 3010 as success.
        /// </summary>
        private Boolean InstallDesktopApplication(XElement modelInfo)
        {
            string sPath = "";
            string sFileName = "";

            var success = this._viewModelServices.GetDownloadUtility().GetDesktopApplication(modelInfo, ref sPath, ref sFileName);
            if (success == false)
                return false;

            using Process p = new Process();
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.FileName = sFileName;
            p.StartInfo.Arguments = "/qn";
            p.StartInfo.WorkingDirectory = sPath;
            p.Start();
            p.WaitForExit();

			if (p.HasExited)
            {
                //3010 is a return code indicating that the app installed correctly, but a reboot is required 
				if (p.ExitCode == 0 || p.ExitCode==3010)
		            return true;
                else
                    return false;
            }
			// Reached only when the process has not exited after WaitForExit.
			return false;
        }


        /// <summary>
        /// The finally block empties the shared command list even when Invoke throws, so the next
        /// AddCommand starts a fresh pipeline. The exception itself still reaches the caller.
        /// </summary>
        private Collection<PSObject> InvokeCurrentPowerShellCommand()
        {
            try
            {
                // assign Powershell Commands Output into Collection of type PSObject
                return PowerShellConsole.Invoke();
            }
            finally
            {
                // Clear Commands, also after a command that throws
                PowerShellConsole.Commands.Clear();
            }
        }
        

        /// <summary>
        /// Returns the port of the first installed printer whose name and the model name contain
        /// one another, in either direction, and whose port name contains "USB". For example, model
        /// "Alpha 500" and printer "Alpha 500 Series" on USB001 give "USB001".
        /// </summary>
        public string GetUSBPort(string printerModel)
        {
            string port = "";
            try
            {
                PowerShellConsole.AddCommand("Get-Printer");   // Command for selecting the installed printers only.
                Collection<PSObject> results = InvokeCurrentPowerShellCommand();
                for (int i = 0; i < results.Count; i++)
                {
                    string deviceName = results[i].Members["Name"].Value.ToString();
                    string deviceDriverName = results[i].Members["DriverName"].Value.ToString();
                    port = results[i].Members["PortName"].Value.ToString();
                    if ((printerModel.Contains(deviceName) || deviceName.Contains(printerModel)) &&
                        port.Contains("USB"))
                    {// printer is found and now using USB port
                        break;
                    }
                    else
                    {
                        // Resetting after each non-match means the loop ends with an empty string
                        // when no printer qualifies.
                        port = "";
                    }
                }
            }
            catch (Exception e)
            {
            }
            return port;
        }

        /// <summary>
        /// Removes the named queue through Remove-Printer, returning false if the command throws.
        /// </summary>
        private Boolean RemovePrintQueue(string sQueueName)
        { 
            Boolean bResult = true;
            try
            {
                PowerShellConsole.AddCommand("Remove-Printer");
                PowerShellConsole.AddParameter("Name", sQueueName);
                InvokeCurrentPowerShellCommand();
            }
            catch (Exception e)
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Stops the worker at its next flag check and suppresses the completion event. The shared
        /// PowerShell instance is disposed at once, without waiting for the worker thread.
        /// </summary>
        public void Dispose()
        {
            _isDisposing = true;
            _isRequestingExit = true;
            PowerShellConsole.Dispose();
        }
    }

}
