using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.Model.Utility
{
    ///<Summary>Manages all downloading and installing of content needed for the installer to run up to and including the download and install of the desktop app.</Summary>
    ///<remarks>
    /// For desktop app install path will be:
    ///     <manifestPath>/downloads/<DesktopAppDirectory(found in harvester manifest)>/<ExecDir>/<DesktopInstallerName(found in harvester manifest)>
    /// </remarks>
    public class DownloadUtility
    {
        #region Private members

        private PrinterDataUtility _printerDataUtility = null;
        private bool m_is64 = false;

        private string _pathToTempFolder;    //AKA -- %programdata%\Obrefen\UniversalInstaller\temp\
        private string _pathToTestManifestFolder;  // AKA --> <Whatever path is next to the exe>\_Artifacts\

        PowerShell PowerShellConsole = PowerShell.Create();
        private Thread _backgroundGetPrintersThread = null;

        private bool _bLoadingContentFromWeb = false;

        /// <summary>
        /// Item1 is the driver name, Item2 the packed DriverVersion, and Item3 is true for
        /// MajorVersion "4". Only the constructor's thread writes it.
        /// </summary>
        private List<Tuple<string, UInt64, bool>> _installedPrinterDrivers = new List<Tuple<string, UInt64, bool>>();

        #endregion

        #region Public methods

        #region Initialization

        public DownloadUtility(PrinterDataUtility printerDataUtility)
        {
            _printerDataUtility = printerDataUtility;
            // This reflects the operating system, not the process. It picks the x64/x86 folders
            // and the 32-bit flag passed when resolving names.
            m_is64 = Environment.Is64BitOperatingSystem;

            // Get drivers currently on system
            _backgroundGetPrintersThread = new Thread(() =>
            {
                try
                {
                    GetInstalledPrinterDrivers();
                }
                catch
                {
                    // A failed driver query leaves the list as far as it got; NeedToInstallDriver then installs
                }
            });

            _backgroundGetPrintersThread.Start();
        }

        /// <summary>
        /// Main logic sequence inside of utility: followed by any UI rendering normally after this method call completes.
        /// </summary>
        public bool InitializePrinterDefinitions()
        {
            try
            {
                // The trailing backslash matters because callers append file names directly.
                _pathToTempFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obrefen\\UniversalInstaller\\temp\\";
                if (!System.IO.Directory.Exists(_pathToTempFolder))
                {
                    System.IO.Directory.CreateDirectory(_pathToTempFolder);
                }

                string strExecutionPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                _pathToTestManifestFolder = strExecutionPath + "\\_Artifacts\\";
                // A local _Artifacts folder next to the executable takes priority; content is
                // fetched from the web only when it is absent.
                if (!System.IO.Directory.Exists(_pathToTestManifestFolder))
                {
                    _bLoadingContentFromWeb = true;

                    // Reset the artifactFolder to the temp folder in all cases
                    _pathToTestManifestFolder = _pathToTempFolder;

                    // The manifest is saved into the temp folder, which _pathToTestManifestFolder
                    // now names, so the read below finds it there.
                    string sXUIManifest = PrinterDataUtility.GetRootManifestFolderForDownloadFromObrefenDotCom() + "XUIManifest.xml";
                    if (!LoadFileFromObrefenDotCom(sXUIManifest, _pathToTestManifestFolder + "XUIManifest.xml"))
                    {
                        return false; // If install file could not be pulled we need to fatal at this point 
                    }
                }

                _printerDataUtility.InitializeFromFile(_pathToTestManifestFolder + "XUIManifest.xml");

                // Download the images used by the harvester so we can render the UI
                DownloadAllImages();
            }
            catch
            {
                // Any failure, whether creating folders, parsing the manifest or copying images,
                // is reported only as false.
                return false;
            }

            return true;
        }

        #endregion

        #region Getters and Setters

        public string GetUnpackFolder()
        {
            return _pathToTempFolder;
        }

        #endregion

        #region Custom Desktop App Install

        ///<Summary>Checks the registry with major, minor and build version and returns whether an install is required.</Summary>
        public bool NeedToInstallDesktopApplication(XElement modelInfo)
        {
            string strDesktopAppForwardedVersion = GetInstallerVersionRegistryKeyFolderName();
            // Check Reg to see if install is needed
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Obrefen\\" + strDesktopAppForwardedVersion + "\\"))
            {
                if (key != null)
                {
                    object InstalledAppVersion = key.GetValue("InstallerVersion");
                    if (InstalledAppVersion == null)
                    {
                        return true; // install and upgrade for new version install
                    }

                    // The registry value must be a string. Both versions need at least three
                    // parts: for "2.1", Build is -1 and the three-part Version constructor throws.
                    System.Version instVersion = new System.Version((string)InstalledAppVersion);
                    System.Version inputVersion = new System.Version(_printerDataUtility.GetDesktopAppVersionForModel(modelInfo));

                    // Only consider major version downgrade for printer check
                    System.Version InstalledVersion = new System.Version(instVersion.Major, instVersion.Minor, instVersion.Build);
                    System.Version NewVersion = new System.Version(inputVersion.Major, inputVersion.Minor, inputVersion.Build);

                    // downgrade is not allowed, we always force upgrade i.e., we don't check if digit accesses  the limit
                    if (NewVersion.CompareTo(InstalledVersion) > 0)          //1 means version2 is higher than version1 
                    {
                        return true;
                    }
                }
                else
                {
                    return true; // new install
                }
            }

            // Version in winreg is new and complete -> no need to install
            return false;
        }

        public bool GetDesktopApplication(XElement modelInfo, ref string sDesktopAppPath, ref string sDesktopAppFileName)
        {
            // Build the desktop app name and the relative path to the web server
            sDesktopAppFileName = _printerDataUtility.GetDesktopAppNameForModel(modelInfo, !m_is64);
            string sDesktopAppPathInRelationToRootManifestServerLocation = _printerDataUtility.GetBaseDirForDownloading() + sDesktopAppFileName;


            // Check if we are running on the CAG builder to use debug build server if we are
            sDesktopAppPath = _pathToTempFolder;
            string strFullPathWithDownloadedFileName = sDesktopAppPath + sDesktopAppFileName;
            string strCurrDir = System.Environment.CurrentDirectory;
            // From C:\a\b\c this resolves to C:\a\VoyagerDesktopApp\x64\TalriraSetup.msi. The file
            // is copied under the manifest's file name, not its own.
            string strPrintExperianceInstallerFile = System.IO.Directory.GetParent(System.IO.Directory.GetParent(strCurrDir).FullName).FullName
                                                        + "\\VoyagerDesktopApp\\" + (m_is64 ? "x64" : "x86") + "\\TalriraSetup.msi";
            // Look for build locally before looking on the web directly
            if (System.IO.File.Exists(strPrintExperianceInstallerFile))
            {
                // Copy the installer to the location on the temp (if found) and return true without downloading
                System.IO.File.Copy(strPrintExperianceInstallerFile, strFullPathWithDownloadedFileName, true);
                return true;
            }
            else
            {
                // The debug build was not found to be valid, attempt to pull the desktop app down from ObrefenDotCom - proceed through the install normally 
                if (LoadFileFromObrefenDotCom(sDesktopAppPathInRelationToRootManifestServerLocation, strFullPathWithDownloadedFileName))
                {
                    return true;
                }
            }

            // Failed to pull the desktop app from the download location(s)
            return false;
        }
        #endregion

        #region Full driver install

        /// <summary>
        /// The first installed driver whose name matches any manifest driver decides the result:
        /// true if the manifest version is newer, false if equal or older. It also returns true
        /// when nothing matches, when either argument is null, or when anything throws.
        /// </summary>
        public bool NeedToInstallDriver(PrinterItem driverToInstall)
        {
            // Make sure the drivers are retrieved from OS as a thread first
            _backgroundGetPrintersThread.Join();

            if (PowerShellConsole != null && driverToInstall != null)
            {
                try
                {
                    List<Tuple<string, string>> driverNamesDesiredInInstall = new List<Tuple<string, string>>();

                    foreach (XElement driver in driverToInstall.PrinterModelInfoFromManifest.Descendants("Driver"))
                    {
                        driverNamesDesiredInInstall.Add(new Tuple<string, string>(driver.Element("Name").Value, driver.Element("DriverPdl").Value));
                    }

                    foreach (var driverInstalled in _installedPrinterDrivers)
                    {
                        string sInstalledDriverNameToCompare = driverInstalled.Item1;

                        foreach (Tuple<string, string> driverNameInInstall in driverNamesDesiredInInstall)
                        {
                            string sDesiredDriverNameToCompare = driverNameInInstall.Item1;

                            if (sInstalledDriverNameToCompare.CompareTo(sDesiredDriverNameToCompare) == 0)
                            {
                                // Get version from manifest to compare
                                string sDesiredDriverPdL = driverNameInInstall.Item2;
                                System.Version driverVersionInRelatedManifest = new System.Version(_printerDataUtility.GetDriverVersionForModel(driverToInstall.PrinterModelInfoFromManifest, sDesiredDriverPdL));

                                // Get system version drivers to compare
                                byte[] intBytes = BitConverter.GetBytes(driverInstalled.Item2);
                                System.Version driverInstalledVersion = new System.Version(BitConverter.ToUInt16(intBytes, 6).ToString()
                                        + "." + BitConverter.ToUInt16(intBytes, 4).ToString()
                                        + "." + BitConverter.ToUInt16(intBytes, 2).ToString()
                                        + "." + BitConverter.ToUInt16(intBytes, 0).ToString());

                                // Compare drivers and return "installNeeded"
                                if (driverVersionInRelatedManifest.CompareTo(driverInstalledVersion) > 0)   //1 means version2 is higher than version1 
                                {
                                    return true;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // PowerShell error go ahead and just install
                }
            }

            return true;
        }

        public bool GetDriver(UniversalInstaller.ViewModel.Data.InstallationItem driverToInstall, ref string sDriverPath)
        {
            string strCurrDir = System.Environment.CurrentDirectory;
            // Product name: V4Color_CL70/SWA_ADDRESS/SRY_V4
            string sProductName = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(
                                                    _printerDataUtility.GetProductDefinitionFromModelDefinition(driverToInstall.PrinterItem.PrinterModelInfoFromManifest).Element("Internal").Value));
            // Two levels above the current directory: from C:\a\b\c the driver folder is
            // C:\a\V4Driver\x64\<product>.<PDL>.
            string strPrintExperianceInstallerDriver = System.IO.Directory.GetParent(System.IO.Directory.GetParent(strCurrDir).FullName).FullName
                                                        + "\\V4Driver\\" + (m_is64 ? "x64" : "x86") + "\\" + sProductName + "." + driverToInstall.PrinterItem.PrinterOptions.GetSelectedPDLAsString();

            if (System.IO.Directory.Exists(strPrintExperianceInstallerDriver))
            {
                sDriverPath = strPrintExperianceInstallerDriver;
                return true;
            }
            else
            {
                string strRelativePathToRootManifest = "";
                XElement printerDriverDownloadInfo = _printerDataUtility.GetDriverDownloadElementForModel(driverToInstall.PrinterItem.PrinterModelInfoFromManifest, driverToInstall.PrinterItem.PrinterOptions.GetSelectedPDLAsString(), !m_is64);
                if (printerDriverDownloadInfo == null) return false;

                string downloadFilename = printerDriverDownloadInfo.Value;
                // The 'from' attribute is compared in lower case. A match resolves against the
                // root manifest folder; anything else resolves against GetBaseDirForDownloading.
                if (printerDriverDownloadInfo.Attribute("from") != null && printerDriverDownloadInfo.Attribute("from").Value.ToLower() == "xeroxdotcom")
                {
                    strRelativePathToRootManifest = PrinterDataUtility.GetRootManifestFolderForDownloadFromObrefenDotCom() + printerDriverDownloadInfo.Value;
                }
                else
                {
                    strRelativePathToRootManifest = _printerDataUtility.GetBaseDirForDownloading() + printerDriverDownloadInfo.Value;
                }

                if (downloadFilename.Count() == 0) return false;

                // download driver from server && install in temp folder
                String TempDriverPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obrefen\\UniversalInstaller\\temp\\";
                String TempDriverFile = TempDriverPath + downloadFilename;
                // This drops the last four characters, for example "drv.zip" becomes "drv". A name
                // of one to three characters makes Remove throw.
                String TempDriverUnzip = TempDriverPath + downloadFilename.Remove(downloadFilename.Count() - 4);

                if (!System.IO.Directory.Exists(TempDriverPath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(TempDriverPath);
                    }
                    catch
                    {
                        return false;
                    }
                }

                if (LoadFileFromObrefenDotCom(strRelativePathToRootManifest, TempDriverFile))
                {
                    try
                    {
                        // ExtractToDirectory fails if a target file already exists, so any earlier
                        // extraction is removed first.
                        if (System.IO.Directory.Exists(TempDriverUnzip))
                        {
                            System.IO.Directory.Delete(TempDriverUnzip, true);
                        }

                        System.IO.Compression.ZipFile.ExtractToDirectory(TempDriverFile, TempDriverUnzip);
                        sDriverPath = TempDriverUnzip;
                    }
                    catch
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
        }

        public string GetInstallerVersionRegistryKeyFolderName()
        {
            return Constants.PRINT_EXPERIENCE_VERSIONED_NAME;
        }

        #endregion

        /// <summary>
        /// Publically exposed function only called after the overall install has run to completion (or rolled back) and the user is navigating away
        /// from the main app.
        /// </summary>
        public void CleanUpAfterInstallation()
        {
            // Removes everything downloaded or copied: manifest, images, installers and drivers.
            // Errors are swallowed, so part of the folder may remain.
            if (System.IO.Directory.Exists(_pathToTempFolder))
            {
                try
                {
                    System.IO.Directory.Delete(_pathToTempFolder, true);
                }
                catch { }
            }
        }

        /// <summary>
        /// An unknown driver name counts as version 4. Matching here is exact and ordinal, unlike
        /// the CompareTo in NeedToInstallDriver.
        /// </summary>
        public bool IsV4Driver(string sDriverName)
        {
            foreach (var pInstalledDriver in _installedPrinterDrivers)
            {
                if (pInstalledDriver.Item1 == sDriverName) return pInstalledDriver.Item3;
            }

            return true;
        }

        #endregion

        #region Private helper methods

        private void GetInstalledPrinterDrivers()
        {
            PowerShellConsole.AddCommand("Get-PrinterDriver");   //To list all existing drivers in the System.
            Collection<PSObject> PSOutput = PowerShellConsole.Invoke();

            // AddCommand extends the current pipeline, so without this the next command would run
            // after Get-PrinterDriver.
            PowerShellConsole.Commands.Clear(); //Command clears are important for appending commands to this object

            foreach (PSObject outputItem in PSOutput)
            {
                string driverName = outputItem.Members["Name"].Value.ToString();
                object driverObject = outputItem.Members["DriverVersion"].Value;
                string sDriverMajorVersion = outputItem.Members["MajorVersion"].Value.ToString();

                // The unboxing cast only works when DriverVersion is boxed as UInt64; any other
                // type throws inside the constructor's thread and stops the list where it is.
                // MajorVersion is compared as text, so only the exact string "4" marks a driver as
                // version 4.
                _installedPrinterDrivers.Add(new Tuple<string, UInt64, bool>(driverName, (UInt64)driverObject, (sDriverMajorVersion.CompareTo("4") == 0)));
            }
        }

        /// <summary>
        /// Download the specifed file and store it at the given path -- returns true if successful
        /// </summary>
        private bool LoadFileFromObrefenDotCom(String webPageUri, String sFileNameIncludingDownloadPath)
        {
            using System.Net.WebClient webClient = new System.Net.WebClient();

            try
            {
                webClient.DownloadFile(webPageUri, sFileNameIncludingDownloadPath);
            }
            catch { return false; }

            return true;
        }

        private void DownloadAllImages()
        {
            List<string> imageFiles = _printerDataUtility.GetPrinterImageList();
            foreach (string imageFile in imageFiles)
            {
                // In web mode the target folder is the temp folder, so images land there;
                // per-image download failures are ignored.
                if (_bLoadingContentFromWeb)
                {
                    string sFileOnLine = _printerDataUtility.GetBaseDirForDownloading() + imageFile;
                    string sFileLocation = _pathToTestManifestFolder + imageFile;
                    LoadFileFromObrefenDotCom(sFileOnLine, sFileLocation);
                }
                else
                {
                    string sFileLocation = _pathToTestManifestFolder + imageFile;
                    // Local images are copied to the temp folder only when not already there, so
                    // an existing copy is kept.
                    if (System.IO.File.Exists(sFileLocation) && !System.IO.File.Exists(GetUnpackFolder() + imageFile))
                        System.IO.File.Copy(sFileLocation, GetUnpackFolder() + imageFile, true);
                }
            }
        }

        #endregion
    }
}
