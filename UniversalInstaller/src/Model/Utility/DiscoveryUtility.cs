using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using CommInterop;
using UniversalInstaller.Model.Data;
using UniversalInstaller.Model.Interfaces;

namespace UniversalInstaller.Model.Utility
{
    /// <summary>
    /// This class handles the auto discovery of devices using the CommInterop library and exposes a user-defined callback delegate for
    /// firing to the UI only when a new device is discovered
    /// </summary>
    public class DiscoveryUtility : IDisposable
    {
        private PrinterDataUtility _printerDataUtility = null;
        private IDiscoveredPrinterManager _discoveredPrinterManager = null;
        private DeviceDiscoveryClr _deviceDiscoveryClr = new DeviceDiscoveryClr();
        private DispatcherTimer _dispatcherTimer = new DispatcherTimer();
        private Thread _discoveryThread = null;
        private Dispatcher _dispatcher = null;

        /// <summary>
        /// Public main constructor -- hooks up the callback delegates and immediately initializes the full USB/Fax/IP scan
        /// Also fires off the timer for managing the non-USB/fax auto-discovery feedback to the UI
        /// </summary>
        public DiscoveryUtility(PrinterDataUtility dataUtility, IDiscoveredPrinterManager discoveredPrinterManager, Dispatcher dispatcher)
        {
            _printerDataUtility = dataUtility;
            _discoveredPrinterManager = discoveredPrinterManager;
            _dispatcher = dispatcher;

            // Discovery starts inside the constructor, so nothing raised before it returns can
            // reach a subscriber. Handlers can only be attached afterwards.
            DiscoverPrinters();
        }

        /// <summary>
        /// Public property summarizing the current auto-discovery operation status
        /// </summary>
        public bool IsDiscoveringPrinters { get; private set; }

        /// <summary>
        /// Event::Public - external UI hooks onto this to know when discovery is done
        /// </summary>
        public event EventHandler DiscoveryComplete;

        /// <summary>
        /// Delegate - This function is hooked onto the CommInterop's DiscoveryCallback so it knows what to do when a callback is fired
        ///     either from a device found or simply a query telling us we are done with auto discovery loop.
        /// </summary>
        public void DiscoveryCallback(DeviceDiscoveryClr.DiscoveryCallbackTypeClr eType, PrintingDeviceClr oDeviceFound, System.IntPtr pVoid)
        {
            // A search-done callback carries no device, so it is handled before oDeviceFound is
            // read. Any other callback with a null device is ignored.
            if (eType == DeviceDiscoveryClr.DiscoveryCallbackTypeClr.CLR_SEARCH_DONE)
            {
                IsDiscoveringPrinters = false;
                PrinterDiscoveryComplete?.Invoke(this, EventArgs.Empty); // fire this event to alert external UI
            }

            //A new or updated device was discovered - add or update the data model
            else if (oDeviceFound.IsNotNull())
            {
                //Extract out the standard fields from the discovery structure to be handed to the UI layer
                PrintingDeviceClr.DiscoveryTypesClr eDiscoveryType = oDeviceFound.GetMethodOfDiscovery();
                // USB devices have no network address, so IpAddress holds either an address or the
                // literal "USB".
                string sDiscoveredLocation = (eDiscoveryType == PrintingDeviceClr.DiscoveryTypesClr.DISCOVERY_TYPE_USB) ? "USB" : oDeviceFound.GetIPAddress();
                string sDiscoveredFriendlyName = oDeviceFound.GetName();
                string sModelName = oDeviceFound.GetProduct();
                string sDiscoveredSysObjId = oDeviceFound.GetSysObjId();

                DiscoveredPrinter tempDiscoveredPrinter = new DiscoveredPrinter()
                {
                    DiscoveredName = sDiscoveredFriendlyName,
                    ModelName = sModelName,
                    SysObjectId = sDiscoveredSysObjId,
                    IpAddress = sDiscoveredLocation,
                    DiscoveryMethod = eDiscoveryType
                };
                _discoveredPrinterManager.AddDiscoveredPrinter(tempDiscoveredPrinter, true); //ignore redundant adds
            }
        }

        /// <summary>
        /// Event::Public - external UI hooks onto this to know when the discovery search has finished
        /// </summary>
        public event EventHandler PrinterDiscoveryComplete;

        private void DiscoverPrinters()
        {
            //Build up list of desired discovery types
            List<PrintingDeviceClr.DiscoveryTypesClr> discoveryMethods = new List<PrintingDeviceClr.DiscoveryTypesClr>();
            List<XElement> modelDefList = _printerDataUtility.GetPrinterModelDefinitionList();

            //Add discovery methods we accept - ordering doesn't affect ultimate discovery type - its more about the order we receive complete global reqeust for device
            discoveryMethods.Add(PrintingDeviceClr.DiscoveryTypesClr.DISCOVERY_TYPE_LPD);
            discoveryMethods.Add(PrintingDeviceClr.DiscoveryTypesClr.DISCOVERY_TYPE_USB);
            discoveryMethods.Add(PrintingDeviceClr.DiscoveryTypesClr.DISCOVERY_TYPE_WIA);

            //Build up our list of ModelClass/SysOID(s) we want to search for
            ModelsToDiscoverClr modelsToDiscover = new ModelsToDiscoverClr();
            // Each model definition needs SysObjectIds, Name, USBProductId, USBPnpId and USBVendor
            // elements; a missing one throws here and construction fails.
            foreach (var modelDef in modelDefList)
            {
                //From each model definition, get all of the sysObjectIds as candidates for discovery
                foreach (var sysObjectId in modelDef.Element("SysObjectIds").Elements())
                {
                    //Add candidate to our discover list
                    // CommInterop should allow at the minimum for the SNMP, LPD, WIA, or USB Discoveries
                    ModelToDiscoverClr tempToDiscover = new ModelToDiscoverClr();
                    // One entry is added per SysObjectId, repeating the model's name and USB ids.
                    // A model with no SysObjectIds children is never searched for.
                    tempToDiscover.m_sModelName = modelDef.Element("Name").Value;
                    tempToDiscover.m_SysObjId = sysObjectId.Value;
                    tempToDiscover.m_sUsbProductId = modelDef.Element("USBProductId").Value;
                    tempToDiscover.m_sUsbPnpId = modelDef.Element("USBPnpId").Value;
                    tempToDiscover.m_sUsbVendorId = modelDef.Element("USBVendor").Value;
                    modelsToDiscover.Add(tempToDiscover);
                }
            }

            //Initialize
            const string sSNMPPublicCommunityName = "public";
            PrintingDeviceClr.PDLsClr ePDL = PrintingDeviceClr.PDLsClr.PACS_GDI; //this only drives what output we load imaging
            // The callback is registered before any search starts, so no result arrives without a
            // handler.
            _deviceDiscoveryClr.InitializeClr(DiscoveryCallback, discoveryMethods, modelsToDiscover, sSNMPPublicCommunityName, ePDL);

            //Store state before the search can report that it is done
            IsDiscoveringPrinters = true;

            //Start the initial search, which will search the local cable then fire the call back handler function for each detected printer
            _deviceDiscoveryClr.DiscoverLocalDevicesClr();

            //Start our long running worker thread
            _discoveryThread = new Thread(() =>
            {
                // This call runs for the length of the extended search, hence its own thread. It
                // is a foreground thread, so the process stays alive until the call returns.
                _deviceDiscoveryClr.ExtendSearchAutomaticallyClr();
            });
            _discoveryThread.Start();

            //Start a timer that periodically notifies the UI about the ongoing search
            _dispatcherTimer.Tick += OnDispatcherTimerTick;
            const int nCountdownTimeInSeconds = 60;
            // 60 seconds; the first Tick comes a full interval after Start, not immediately.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, nCountdownTimeInSeconds); //one minute between notifications
            _dispatcherTimer.Start();
        }

        private void OnDispatcherTimerTick(object source, EventArgs e)
        {
            //Dispatcher tick happens on the UI thread by default, so ok for us to update UI here
            _dispatcherTimer.Stop();
            _dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Raised on every tick for as long as the timer runs, independent of
                // IsDiscoveringPrinters. PrinterDiscoveryComplete is the one tied to the
                // search-done callback.
                DiscoveryComplete?.Invoke(this, EventArgs.Empty);
            })); //use begin invoke so timer is restarted right away
            // Raising is only queued above, so the next 60-second interval starts before any
            // handler runs.
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Make sure to shut down our helper class so it stops calling our callback - otherwise boom (and a crash)!
        /// </summary>
        public void Dispose()
        {
            // The timer is stopped and unhooked first, so no tick can fire while the interop shuts
            // down.
            _dispatcherTimer.Stop();
            _dispatcherTimer.Tick -= OnDispatcherTimerTick;
            if (_deviceDiscoveryClr != null)
            {
                _deviceDiscoveryClr.ShutDownClr();
            }
        }
    }
}
