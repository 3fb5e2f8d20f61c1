using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

// Stand-in for CommInterop, the maker's native printer-discovery library, which can't be had.
// Printers are devices: its search finds no device and reports CLR_SEARCH_DONE, and a device
// named by the user is identified through the name service only.
namespace CommInterop
{
    public class PrintingDeviceClr
    {
        public enum DiscoveryTypesClr
        {
            DISCOVER_SNMP,
            DISCOVERY_TYPE_LPD,
            DISCOVERY_TYPE_USB,
            DISCOVERY_TYPE_WIA,
            DISCOVERY_TYPE_MANUAL_IP,
        }

        public enum PDLsClr
        {
            PACS_GDI,
        }

        private string name = "";
        private string ipAddress = "";
        private string dnsName = "";

        /// <summary>
        /// Looks the device (an address or a host name) up in the name service; true when found.
        /// </summary>
        public bool GetIdentificationClr(string device, bool bSnmp, bool bLpd, bool bWsd, string sCommunity)
        {
            try
            {
                IPAddress address = Dns.GetHostAddresses(device).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                if (address == null)
                {
                    return false;
                }
                name = device;
                ipAddress = address.ToString();
                dnsName = Dns.GetHostEntry(address).HostName;
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public string GetIPAddress() { return ipAddress; }
        public string GetDNSName() { return dnsName; }
        /// <summary>No SNMP here, so no device reports a sysObjectId.</summary>
        public string GetSysObjId() { return ""; }
        public DiscoveryTypesClr GetMethodOfDiscovery() { return DiscoveryTypesClr.DISCOVER_SNMP; }
        public string GetName() { return name; }
        public string GetProduct() { return ""; }
        public bool IsNotNull() { return ipAddress.Length > 0; }
    }

    public class DeviceDiscoveryClr
    {
        public enum DiscoveryCallbackTypeClr
        {
            CLR_DEVICE_FOUND,
            CLR_SEARCH_DONE,
        }

        public delegate void DiscoveryCallbackClr(DiscoveryCallbackTypeClr eType, PrintingDeviceClr oDeviceFound, IntPtr pVoid);

        private DiscoveryCallbackClr callback;

        public void InitializeClr(DiscoveryCallbackClr callback, List<PrintingDeviceClr.DiscoveryTypesClr> discoveryMethods, ModelsToDiscoverClr modelsToDiscover, string sCommunityName, PrintingDeviceClr.PDLsClr ePDL)
        {
            this.callback = callback;
        }

        /// <summary>No device is on the local cable.</summary>
        public void DiscoverLocalDevicesClr()
        {
        }

        /// <summary>The search finds nothing and reports that it is done.</summary>
        public void ExtendSearchAutomaticallyClr()
        {
            DiscoveryCallbackClr done = callback;
            if (done != null)
            {
                done(DiscoveryCallbackTypeClr.CLR_SEARCH_DONE, new PrintingDeviceClr(), IntPtr.Zero);
            }
        }

        public void ShutDownClr()
        {
            callback = null;
        }
    }

    public class ModelToDiscoverClr
    {
        public string m_sModelName;
        public string m_SysObjId;
        public string m_sUsbProductId;
        public string m_sUsbPnpId;
        public string m_sUsbVendorId;
    }

    public class ModelsToDiscoverClr : List<ModelToDiscoverClr>
    {
    }
}
