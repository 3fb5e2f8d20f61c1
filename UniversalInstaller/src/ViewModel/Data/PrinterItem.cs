/*
 * Holds one printer as the installer's view model sees it, found either by SNMP with a given
 * status or from a discovered printer record, and ties it to that model's manifest entry. Both
 * constructors set identity fields, then run a shared initializer that reads the manifest element
 * and its parent for the model name, supported and recommended PDLs and registration flags.
 * Selecting or clearing the item moves its status between idle and ready states. Property setters
 * raise change notifications so bound views can refresh, and the combined name-and-address label
 * is rebuilt whenever the name or address changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using static CommInterop.PrintingDeviceClr;
using UniversalInstaller.Model.Data;
using UniversalInstaller.Model.Utility;

namespace UniversalInstaller.ViewModel.Data
{
    public class PrinterItem : INotifyPropertyChanged
    {
        public enum PrinterItemStatus
        {
            NOT_INSTALLED,
            PREVIOUSLY_INSTALLED,
            UPDATES_AVAILABLE,
            READY_TO_INSTALL,
            READY_TO_UPDATE,
            INSTALLING,
            UPDATING,
            WAITING_TO_INSTALL,
            WAITING_TO_UPDATE,
            INSTALL_COMPLETE,
            UPDATE_COMPLETE,
            INSTALL_ERROR,
            UPDATE_ERROR,
        };

        /// <summary>
        /// Name is written straight to the field so no event fires, and IpAddress goes through its
        /// setter, which already combines it with that name.
        /// </summary>
        public PrinterItem(String name, String ipAddress, PrinterItemStatus status, XElement modelInfoForDeviceFromManifest)
        {
            _name = name;
            _queueName = String.Empty;
            IpAddress = ipAddress;
            _status = status;
            DiscoveryMethod = DiscoveryTypesClr.DISCOVER_SNMP;

            CommonPrinterItemInitialization(modelInfoForDeviceFromManifest);  
        }

        /// <summary>
        /// Discovered printers always start as NOT_INSTALLED, whatever their real state.
        /// </summary>
        public PrinterItem(DiscoveredPrinter printer, XElement modelInfoForDeviceFromManifest)
        {
            _name = printer.DiscoveredName;
            _queueName = String.Empty;
            IpAddress = printer.IpAddress;
            _status = PrinterItemStatus.NOT_INSTALLED;
            DiscoveryMethod = printer.DiscoveryMethod;
            SysObjectId = printer.SysObjectId;

            CommonPrinterItemInitialization(modelInfoForDeviceFromManifest);
        }

        public String Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                    // Name changes also rebuild the combined label; without this the display would
                    // keep the old name.
                    DeviceNamePlusIP = CombineDeviceNameAndIpAddress();
                    OnPropertyChanged("DeviceNamePlusIP");
                }
            }
        }

        public String QueueName
        {
            get { return _queueName; }
            set
            {
                if (_queueName != value)
                {
                    _queueName = value;
                    OnPropertyChanged("QueueName");
                }
            }
        }

        public PrinterItemStatus Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged("Status");
                }
            }        
        }

        public Boolean IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    // UpdateStatus reads the new _isSelected, so the field must be assigned first.
                    UpdateStatus();
                    OnPropertyChanged("IsSelected");
                }
            }          
        }  
      
        public Int32 InstallationProgress
        {
            get { return _installationProgress; }
            set
            {
                if (_installationProgress != value)
                {
                    _installationProgress = value;
                    OnPropertyChanged("InstallationProgress");
                }
            }
        }

        public PrinterOptions PrinterOptions { get; set; }

        public String IpAddress
        {
            get { return _IpAddress; }
            set
            {
                if(_IpAddress != value)
                {
                    _IpAddress = value;
                    // Recomputed when the address or the name changes.
                    DeviceNamePlusIP = CombineDeviceNameAndIpAddress();
                    OnPropertyChanged("DeviceNamePlusIP");
                }
            }
        }

        public String ModelName { get; set; }

        public String SysObjectId { get; set; }

        public String MimicPath { get; set; }

        public DiscoveryTypesClr DiscoveryMethod { get; set; }

        public String DeviceNamePlusIP { get; set; }

        public Boolean UserUpdatedQueueName { get; set; }

        public Boolean IsElectronicRegistrationEnabled { get; set; }

        public Boolean IsPowerEngageRegistrationEnabled { get; set; }

        public String RegistrationModel { get; set; }

        /// <summary>
        /// Throws if the model element has no Name or RegistrationModel child, or its parent has no
        /// RecommendedPdl or RegistrationEnabled child, or if any PDL text does not match a PDL
        /// member name. The model element must have a parent.
        /// </summary>
        private void CommonPrinterItemInitialization(XElement modelInfoForDeviceFromManifest)
        {
            ModelName = modelInfoForDeviceFromManifest.Element("Name").Value;
            DeviceNamePlusIP = CombineDeviceNameAndIpAddress();
            UserUpdatedQueueName = false;

            PrinterOptions = new PrinterOptions();

            // The placeholder image path is built from the folder of the running assembly.
            String installerPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            MimicPath = installerPath + "\\DefaultPrinterMimic.png";

            this.PrinterModelInfoFromManifest = modelInfoForDeviceFromManifest;
            this.SupportedPDLs = GetPdlsSupportedByModel(modelInfoForDeviceFromManifest);
            // The parent element's RecommendedPdl is the default, and a RecommendedPdlForModel
            // child on the model overrides it when present.
            this.RecommendedPDL = (PrinterOptions.PDL)Enum.Parse(typeof(PrinterOptions.PDL), modelInfoForDeviceFromManifest.Parent.Element("RecommendedPdl").Value);
            if (modelInfoForDeviceFromManifest.Element("RecommendedPdlForModel") != null)
                this.RecommendedPDL = (PrinterOptions.PDL)Enum.Parse(typeof(PrinterOptions.PDL), modelInfoForDeviceFromManifest.Element("RecommendedPdlForModel").Value);

            // The options start on the recommended PDL, so the user sees it preselected.
            this.PrinterOptions.SelectedPDL = this.RecommendedPDL;
            // Comparison ignores case, so "true" or "TRUE" also enable registration and any other
            // text disables it.
            IsElectronicRegistrationEnabled = String.Compare("True", modelInfoForDeviceFromManifest.Parent.Element("RegistrationEnabled").Value, true) == 0;

            // This element is optional in the parent, and the flag defaults to false when it is
            // missing.
            if (modelInfoForDeviceFromManifest.Parent.Element("PowerEngageSupportEnabled") != null)
                IsPowerEngageRegistrationEnabled = String.Compare("True", modelInfoForDeviceFromManifest.Parent.Element("PowerEngageSupportEnabled").Value, true) == 0;
            else
                IsPowerEngageRegistrationEnabled = false;

            this.RegistrationModel = modelInfoForDeviceFromManifest.Element("RegistrationModel").Value;
        }

        /// <summary>
        /// Only four statuses respond to selection: NOT_INSTALLED and UPDATES_AVAILABLE move to
        /// their READY_ states when selected, and each READY_ state moves back when cleared. For
        /// example, NOT_INSTALLED selected gives READY_TO_INSTALL, and clearing it gives
        /// NOT_INSTALLED again. All other statuses, such as INSTALLING or INSTALL_ERROR, stay as
        /// they are. Changes go through the Status setter so a Status notification fires.
        /// </summary>
        private void UpdateStatus()
        {
            switch(_status)
            {
                case PrinterItemStatus.NOT_INSTALLED:
                    if (_isSelected)
                        Status = PrinterItemStatus.READY_TO_INSTALL;
                    break;
                case PrinterItemStatus.READY_TO_INSTALL:
                    if (!_isSelected)
                        Status = PrinterItemStatus.NOT_INSTALLED;
                    break;
                case PrinterItemStatus.UPDATES_AVAILABLE:
                    if (_isSelected)
                        Status = PrinterItemStatus.READY_TO_UPDATE;
                    break;
                case PrinterItemStatus.READY_TO_UPDATE:
                    if (!_isSelected)
                        Status = PrinterItemStatus.UPDATES_AVAILABLE;
                    break;
            }
        }

        /// <summary>
        /// Joins the non-empty parts with a comma and space: name "Lobby" and address "A" give
        /// "Lobby, A", only the address gives "A", and neither gives an empty string.
        /// </summary>
        private String CombineDeviceNameAndIpAddress()
        {
            String devicePlusIP = String.Empty;
            bool writtenName = false;
            if (!String.IsNullOrEmpty(Name))
            {
                devicePlusIP = Name;
                writtenName = true;
            }
            if (!String.IsNullOrEmpty(IpAddress))
            {
                if (writtenName)
                    devicePlusIP += ", ";
                devicePlusIP += IpAddress;
            }
            return devicePlusIP;
        }

        /// <summary>
        /// Searches Driver elements at any depth under the model and keeps their order and any
        /// repeats. The list is empty if there are none, and parsing throws if a DriverPdl is
        /// missing or unknown.
        /// </summary>
        public List<PrinterOptions.PDL> GetPdlsSupportedByModel(XElement modelInfo)
        {
            List<PrinterOptions.PDL> supportedPdls = new List<PrinterOptions.PDL>();

            IEnumerable<XElement> drivers = modelInfo.Descendants("Driver");
            foreach (XElement driver in drivers)
            {
                supportedPdls.Add((PrinterOptions.PDL)Enum.Parse(typeof(PrinterOptions.PDL), driver.Element("DriverPdl").Value));
            }
            return supportedPdls;
        }        

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String propertyName)
        {
            // Copying the delegate to a local keeps it from becoming null between the check and
            // the call if a handler unsubscribes meanwhile.
            PropertyChangedEventHandler propertyChangedEventHandler = this.PropertyChanged;
            if (propertyChangedEventHandler != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                propertyChangedEventHandler(this, args);
            }
        }

        public override String ToString()
        {
            // Falls back to the address when the name is null or empty, which may itself be null.
            return ((Name != null) && (Name.Length > 0)) ? Name : IpAddress;
        }

        private String _name;
        private String _queueName;
        private PrinterItemStatus _status;
        private Boolean _isSelected = false;
        private Int32 _installationProgress = 0;
        private String _IpAddress;
        public List<PrinterOptions.PDL> SupportedPDLs = new List<PrinterOptions.PDL>();
        public PrinterOptions.PDL RecommendedPDL;
        public XElement PrinterModelInfoFromManifest;
    }
}
