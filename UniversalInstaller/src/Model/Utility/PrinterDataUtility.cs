/*
 * Answers questions about supported printer models from an XML manifest. InitializeFromFile must
 * run before any other instance member, since they all read the loaded document. Model elements
 * carry a Name, SysObjectIds, an optional ProductGraphic and PrintDrivers/Driver entries keyed by
 * DriverPdl. A model's product is the first Product element with any descendant Name equal to the
 * model's Name, and it supplies desktop application data and a fallback graphic. A discovered
 * printer is resolved by sysObjectId prefix first, then by model name, trying an exact match
 * before a partial one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UniversalInstaller.ViewModel;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.Model.Utility
{
    public class PrinterDataUtility
    {
        IViewModelServices _viewModelServices;

        public PrinterDataUtility(UniversalInstaller.ViewModel.IViewModelServices viewModelServices)
        {
            _viewModelServices = viewModelServices;
        }
        
        /// <summary>
        /// Stays null until InitializeFromFile loads the manifest.
        /// </summary>
        XDocument printerManifestXML = null;
        public void InitializeFromFile(string sFileName)
        {
            printerManifestXML = XDocument.Load(sFileName);
        }

        public XElement GetProductDefinitionFromModelDefinition(XElement modelDef)
        {
            // Matches by Name text anywhere under a Product, not only by direct children. The
            // result is null when no product matches.
            return printerManifestXML.Descendants("Product").
                Where(a => (a.Descendants("Name").Where(b=> b.Value == modelDef.Element("Name").Value)).Count() > 0).FirstOrDefault();
        }

        public string GetDesktopAppVersionForModel(XElement modelDef)
        {
            XElement productDef = GetProductDefinitionFromModelDefinition(modelDef);
            // Throws if the model has no product or the product lacks
            // DriverApplicationLatestVersion.
            return productDef.Element("DriverApplicationLatestVersion").Value;
        }

        /// <summary>
        /// Gets the product image path for a model from the manifest, falling back
        /// to the image of its product when the model has none of its own.
        /// </summary>
        /// <param name="sysObjectId"></param>
        /// <param name="modelName"></param>
        /// <returns></returns>
        public string GetProductImagePathFromModelDefinition(string sysObjectId, string modelName)
        {
            // A graphic on the model itself wins. Otherwise the graphic of the product found by
            // name is used.
            XElement printerDef = GetPrinterDefinitionForModel(sysObjectId, modelName);

            if (printerDef.Element("ProductGraphic") != null)
            {
                return printerDef.Element("ProductGraphic").Value;
            }
            else
            {
                XElement productDefinitionXML = GetProductDefinitionFromModelDefinition(printerDef);
                return productDefinitionXML.Element("ProductGraphic").Value;
            }
        }

        public string GetBaseDirForDownloading()
        {
            // Reads the BaseDir element under the manifest root.
            return printerManifestXML.Root.Element("BaseDir").Value;
        }

        /// <summary>
        /// Returns a fixed download root that does not depend on the loaded manifest.
        /// </summary>
        static public string  GetRootManifestFolderForDownloadFromObrefenDotCom()
        {
            return "http://download.support.example/pub/drivers/V4INSTALLER/drivers/win81/en/";
        }

        public string GetDesktopAppNameForModel(XElement modelDef, Boolean bIs32bit)
        {
            XElement productDef = GetProductDefinitionFromModelDefinition(modelDef);
            // The bitness flag selects DriverApplication32 or DriverApplication64 from the model's
            // product.
            if (bIs32bit)
            {
                return productDef.Element("DriverApplication32").Value;
            }
            else
            {
                return productDef.Element("DriverApplication64").Value;
            }
        }

        /// <summary>
        /// Returns the x86Driver or x64Driver child of the first Driver whose DriverPdl equals
        /// sPdl, or null when no driver matches.
        /// </summary>
        public XElement GetDriverDownloadElementForModel(XElement modelDef, string sPdl, Boolean bIs32bit)
        {
            XElement printDrivers = modelDef.Element("PrintDrivers");
            foreach (XElement driverDef in printDrivers.Descendants("Driver"))
            {
                if (driverDef.Element("DriverPdl").Value == sPdl)
                {
                    return bIs32bit ? driverDef.Element("x86Driver") : driverDef.Element("x64Driver");
                }
            }
            return null; // Should not Happen
        }

        /// <summary>
        /// Unlike the download lookup, this keeps the Version of the last matching Driver. It
        /// returns an empty string when none matches.
        /// </summary>
        public string GetDriverVersionForModel(XElement modelDef, string sPdl)
        {
            string sVersion= "";

            XElement printDrivers = modelDef.Element("PrintDrivers");
            foreach(XElement driverDef in printDrivers.Descendants("Driver"))
            {
                if (driverDef.Element("DriverPdl").Value == sPdl)
                {
                    sVersion = driverDef.Element("Version").Value;
                }
            }

            return sVersion;
        }

        /// <summary>
        /// Get a list of supported printer models apriori to Discovery, these are used to populate the Select Printer Modal screen
        /// </summary>
        /// <returns></returns>
        public List<DeviceData> GetPrinterModelList()
        {
            List<DeviceData> printers = new List<DeviceData>();

            foreach (XElement printerModel in printerManifestXML.Descendants("Model"))
            {
                DeviceData printer = new DeviceData();
                printer.Model = printerModel.Element("Name").Value;
                // The image path is the unpack folder joined directly to the graphic value. A
                // model without its own graphic uses its parent element's ProductGraphic.
                if (printerModel.Element("ProductGraphic") != null)
                    printer.PrinterMimicFilename = _viewModelServices.GetDownloadUtility().GetUnpackFolder() + printerModel.Element("ProductGraphic").Value;
                else
                    printer.PrinterMimicFilename =_viewModelServices.GetDownloadUtility().GetUnpackFolder() + printerModel.Parent.Element("ProductGraphic").Value;


                printers.Add(printer);
            }

            return printers;
        }

        public List<XElement> GetPrinterModelDefinitionList()
        {
            // Lists every Model element in document order.
            return printerManifestXML.Descendants("Model").ToList();
        }
        
        public XElement GetPrinterDefinitionForModel(PrinterItem item)
        {
            return GetPrinterDefinitionForModel(item.SysObjectId, item.ModelName);
        }
        /// <summary>
        /// Tries the sysObjectId first and falls back to the model name. The result is null when
        /// both fail.
        /// </summary>
        public XElement GetPrinterDefinitionForModel(string sysObjectId, string modelName)
        {
            XElement printerDefinition = GetPrinterDataBySysObjectId(sysObjectId);
            if (printerDefinition == null)
                printerDefinition = GetPrinterDataByModelName(modelName);
            return printerDefinition;
        }
        public Boolean CheckSupportedPrinterModels(string sysObjectId)
        {
            List<string> sysObjectIDs = this.GetSupportedSysObjectIds();

            foreach (string supportedObjectId in sysObjectIDs)
            {
                if (supportedObjectId == sysObjectId)
                {
                    return true;
                }
                else if (sysObjectId.StartsWith(supportedObjectId + ".")) //handles loadable sysObjectIds
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Collects the child values of every model's SysObjectIds in manifest order, so duplicates
        /// are kept.
        /// </summary>
        private List<string> GetSupportedSysObjectIds()
        {
            List<string> aSysObjectIds = new List<string>();
            foreach (var printerModel in this.printerManifestXML.Descendants("Model"))
            {
                foreach (var sysObjectElem in printerModel.Element("SysObjectIds").Elements())
                {
                    aSysObjectIds.Add(sysObjectElem.Value);
                }
            }

            return aSysObjectIds;
        }
        /// <summary>
        /// Runs an exact pass first so that a name merely containing, or contained in, another
        /// model's name cannot win over an exact match. The partial pass then returns the first
        /// qualifying model in manifest order.
        /// </summary>
        private XElement GetPrinterDataByModelName(string printerModelName)
        {
            List<DeviceData> printers = GetPrinterModelList();

            // first time through, look for an exact match
            foreach (DeviceData model in printers)
            {
                if (printerModelName.Equals(model.Model))
                {
                    return printerManifestXML.Descendants("Model").Where(a => a.Element("Name").Value == model.Model).FirstOrDefault();
                }
            }


            // if nothing was found, look for the partial match
            foreach (DeviceData model in printers)
            {
                if (printerModelName.Contains(model.Model)||model.Model.Contains( printerModelName))
                {
                    return printerManifestXML.Descendants("Model").Where(a => a.Element("Name").Value == model.Model).FirstOrDefault();
                }
            }
            
            return null;
        }

        private XElement GetPrinterDataBySysObjectId(string printersSysObjectId)
        {
            if (string.IsNullOrEmpty(printersSysObjectId)) return null;

            foreach (var printer in printerManifestXML.Descendants("Model"))
            {
                foreach (var sysObjectElem in printer.Element("SysObjectIds").Elements())
                {
                    Boolean bMatch = true;
                    string[] elemSysObjParts = sysObjectElem.Value.Split('.');
                    string[] printerSysObjParts = printersSysObjectId.Split('.');
                    
                    // for dynamic (loadable) sysobjectids
                    if (printersSysObjectId.Length >= sysObjectElem.Value.Length)
                    {
                        for (int i = 0; i < elemSysObjParts.Length; i++)
                        {
                            if (elemSysObjParts[i] != printerSysObjParts[i])
                            {
                                bMatch = false;
                                break;
                            }
                        }
                    }
                    else
                        bMatch = false;

                    if (bMatch)
                    {
                        return printer;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns each distinct ProductGraphic value found anywhere in the manifest.
        /// </summary>
        internal List<string> GetPrinterImageList()
        {
            return this.printerManifestXML.Descendants("ProductGraphic").Select(a => a.Value).Distinct().ToList();
        }
    }

    /// <summary>
    /// Holds a model name and its image path as produced by GetPrinterModelList.
    /// </summary>
    public class DeviceData
    {
        public string Model { get; set; }
        public string PrinterMimicFilename { get; set; }
    }
}
