using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Management;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using System.Text;
using System.Xml;
using System.Linq;


namespace PowerRegister
{
	/// <summary>
    /// This class gathers information about a JSON notification from the system.
	/// </summary>
    public class LTJsonNotify
    {
        /// <summary>
        /// Constructor.  Parses a JSON notification and fills members.
        /// </summary>
        /// <param name="JSON">The raw JSON notification.</param>
        public LTJsonNotify(string JSON)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            Dictionary<string, object> map = null;
            try
            {
                // Malformed JSON is logged and rethrown to the caller.
                map = ser.Deserialize<Dictionary<string, object>>(JSON);
            }
            catch (Exception e)
            {
                AppLog.Logger.Trace("Unable to deserialize JSON: {0}", e.Message);
                throw;
            }

            // The JSON object must contain "function" and a "params" array. The serializer turns
            // the array into an ArrayList, so any other type fails the cast.
            FunctionName = Convert.ToString(map["function"]);
            ArrayList array = (ArrayList)map["params"];
            Parameters = array.ToArray();
        }

        /// <summary>
        /// The name of the function to be called in response to this notification.
        /// </summary>
        public string FunctionName { get; set; }

        /// <summary>
        /// An array of parameters to pass to the function.
        /// </summary>
        public object[] Parameters { get; set; }
    }

    /// <summary>
    /// This class is used to expose information about the system to Javascript.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class LTJsSystem
    {
        /// <summary>
        /// Determines whether reading order of the system is left-to-right or
        /// right-to-left.  Needed to style the interface appropriately for Arabic and
        /// Hebrew locales.  Scripts don't inherently know whether the system is
        /// configured for right-to-left or left-to-right, so we're exposing it here.
        /// </summary>
        /// <returns>"rightToLeft" or "leftToRight"</returns>
        public string GetTextOrientation()
        {
            // This follows the thread's current culture, so a /locale override applied in
            // SetLanguage changes the result.
            return CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ?
                "rightToLeft" : "leftToRight";
        }

        /// <summary>
        /// A place holder for system-wide parameters that are passed in to the
        /// application when it is launched.
        /// </summary>
        private static Dictionary<string, string> systemParams = new Dictionary<string, string>();
        public static Dictionary<string, string> ProgramArguments
        {
            get { return systemParams; }
        }

        /// <summary>
        /// Place holder for application mutex.  Stored here so it doesn't go out of
        /// scope and close.
        /// </summary>
        private static Mutex appMutex = null;

        /// <summary>
        /// Parses command line arguments into key/value pairs.  Any words prefixed with
        /// a slash (/) are considered to be parameter names.  If the parameter name is
        /// followed by an equal sign (=), the value afterwards is placed in the
        /// dictionary under that name.  Otherwise, just the parameter name is added to
        /// the dictionary with a blank string as its value.
        /// </summary>
        /// <param name="args">An array of command-line arguments, as obtained 
        /// from the command line.</param>
        public static void ParseArguments(string[] args)
        {
            AppLog.Logger.Trace("Application was launched with arguments {0}", String.Join(" ", args));

            foreach (string arg in args)
            {
                if (arg.Contains("="))
                {
                    // The count of 2 keeps later '=' signs in the value, so "/url=a=b" gives key
                    // "url" and value "a=b". Every '/' in the name is removed, not just the
                    // leading one, so "/a/b=1" is stored under "ab". A repeated name overwrites
                    // the earlier value.
                    string[] param = arg.Split(new char[] { '=' }, 2);
                    systemParams[param[0].Replace("/", "")] = param[1];
                }
                else
                {
                    // An argument with no slash is still stored as a name. The last occurrence of
                    // a name wins.
                    systemParams[arg.Replace("/", "")] = "";
                }
            }
        }

        /// <summary>
        /// Attempts to change the application locale based on the /locale argument
        /// passed in on the command line.
        /// </summary>
        public static void SetLanguage()
        {
            AppLog.Logger.Trace("Application locale is {0}", Thread.CurrentThread.CurrentUICulture.Name);

            // ParseArguments must run before this for /locale to be seen.
            Dictionary<string, string> args = ProgramArguments;
            if (args.ContainsKey("locale"))
            {
                AppLog.Logger.Trace("Attempting to change locale to {0} based on /locale argument", args["locale"]);

                try
                {
                    // If the name is not a valid culture, the constructor throws and both cultures
                    // stay as they were. Culture and UI culture are always set together.
                    CultureInfo ci = new CultureInfo(args["locale"]);
                    Thread.CurrentThread.CurrentCulture = ci;
                    Thread.CurrentThread.CurrentUICulture = ci;
                }
                catch (Exception e)
                {
                    AppLog.Logger.Trace("Unable to override locale: {0}", e.Message);
                }

                AppLog.Logger.Trace("Application locale is now {0}", Thread.CurrentThread.CurrentUICulture.Name);
            }
        }

        /// <summary>
        /// Determines whether the system is online.
        /// </summary>
        /// <returns>Whether or not the system has an active Internet collection.</returns>
        public bool InternetAvailable()
        {
            AppLog.Logger.Trace("Checking Internet connection status");

            int Flags = 0;
            // Flags is filled in by the call and is only examined when it reports a connection.
            bool Is_Connected = NativeMethods.InternetGetConnectedState(ref Flags, 0);

            if (!Is_Connected)
            {
                AppLog.Logger.Trace("System has no active Internet connection.");
                return false;
            }

            // A connection can be reported while the system is set to work offline, so that flag
            // is treated as offline.
            if ((Flags & NativeMethods.INTERNET_CONNECTION_OFFLINE) == NativeMethods.INTERNET_CONNECTION_OFFLINE)
            {
                // In global offline mode
                AppLog.Logger.Trace("System is in global offline mode.");
                return false;
            }

            AppLog.Logger.Trace("System appears to have an active Internet connection.");
            AppLog.Logger.Trace("System is online.");
            return true;
        }

        /// <summary>
        /// Determine whether the system is sufficiently idle to allow an update to occur.
        /// </summary>
        /// <param name="minTime">The lower bound of the idle time window.</param>
        /// <param name="maxTime">The upper bound of the idle time window.</param>
        /// <returns>True if the system is idle.</returns>
        public bool SystemIdle(uint minTime, uint maxTime)
        {
            uint idleTime = GetIdleTime();

            // Check for full screen
            bool fullScreen = FullscreenProcess();

            bool desktopShowing = NativeMethods.IsShowingDesktop();

            // Both bounds are exclusive. With minTime 60000 and maxTime 600000, an idle time of
            // exactly 60000 ms is not idle. A fullscreen foreground window or a hidden desktop
            // makes this return true whatever the idle time is.
            return (idleTime > minTime && idleTime < maxTime) || fullScreen || !desktopShowing;
        }

        /// <summary>
        /// Get the full description of the current USB device
        /// </summary>
        /// <returns>A dictionary of the server, usb host id, usb device id, manufacturer, model
        /// version, serialnumber, productname, vendorname.</returns>
        public Dictionary<string,string> GetUsbFullDescription()
        {
            Dictionary<string, string> usbFullDescription = new Dictionary<string, string>();

            IntPtr usbDataPointer;
            string str = "";
            byte data = 0;
            int offset = 0;

            try
            {
                usbDataPointer = NativeMethods.GetUsbData();

                // Bytes are read up to the first zero byte, and each byte becomes one char. The
                // text is expected as "key:value,key:value".
                while ((data = System.Runtime.InteropServices.Marshal.ReadByte(usbDataPointer, offset++)) != 0)
                {
                    str += Convert.ToChar(data);
                }
                string[] usbFields = str.Split(new char[] { ',' });
                foreach (string usbField in usbFields)
                {
                    // Only the first two ':' parts are used, so a value that contains ':' is cut
                    // short. A field with no ':' throws, and the catch below then returns whatever
                    // was added so far.
                    string[] keyValuePair = usbField.Split(new char[] { ':' });
                    usbFullDescription[keyValuePair[0]] = keyValuePair[1];
                }
                
            }
            catch (Exception e)
            {
                AppLog.Logger.Trace("Unable to get USB Information: " + e.Message);
            }

            return usbFullDescription;
        }

        /// <summary>
        /// Get the full description of all logical Disk Drives on the system
        /// </summary>
        /// <returns>A dictionary of the server, host id, device id, model, SerialNumber, LogicalBlockSize
        /// LogicalSize, FirmwareRevision</returns>
        public Dictionary<string, List<Dictionary<string, string>>> GetDiskFullDescription()
        {
            Dictionary<string, List<Dictionary<string, string>>> diskDrivesFullDescription = new Dictionary<string, List<Dictionary<string, string>>>();
            diskDrivesFullDescription["diskDrive"] = WmiQuery("SELECT * FROM Win32_DiskDrive");
            diskDrivesFullDescription["physicalMedia"] = WmiQuery("SELECT * FROM Win32_PhysicalMedia");
            diskDrivesFullDescription["cdromDrive"] = WmiQuery("SELECT * FROM Win32_CDROMDrive");

            return diskDrivesFullDescription;
        }

        /// <summary>
        /// Get the full description of all Displays on the system
        /// </summary>
        /// <returns>A dictionary with Manufacterer, ProductCodeID,  SerialNumberID,
        /// UserFriendlyName</returns>
        public Dictionary<string, List<Dictionary<string, string>>> GetDisplayFullDescription()
        {
            Dictionary<string, List<Dictionary<string, string>>> displayFullDescription = new Dictionary<string, List<Dictionary<string, string>>>();
            displayFullDescription["settings"] = WmiQuery("SELECT * FROM Win32_DesktopMonitor");

            int i = 0;
            foreach (var setting in displayFullDescription["settings"])
            { 
                string DeviceID =  setting["PNPDeviceID"] ?? "";
                // This keeps the part after the last backslash (the whole ID when it has none), so
                // "DISPLAY\DEL4026\5&ABC&0&UID1" becomes "5&ABC&0&UID1". The LIKE pattern matches
                // every PnP entity whose PNPDeviceID contains that text; a monitor without one has none.
                string PartialSignature = DeviceID.Substring(DeviceID.LastIndexOf('\\') + 1);

                // Keys run "hardware_0", "hardware_1" and so on, in the same order as the
                // "settings" list.
                displayFullDescription["hardware_"+i.ToString()] = PartialSignature.Length == 0 ? new List<Dictionary<string, string>>() : WmiQuery("SELECT * FROM Win32_PnPEntity where PNPDeviceID like '%" + PartialSignature + "%'");
                 i++;
            }
            
            return displayFullDescription;
        }

         /// <summary>
        /// Get the full description of all Video cards  on the system
        /// </summary>
        /// <returns>A dictionary with  driverVersion, VideoCardDescription</returns>
        public Dictionary<string, List<Dictionary<string, string>>> GetVideoCardFullDescription()
        {
            Dictionary<string, List<Dictionary<string, string>>> videoCardFullDescription = new Dictionary<string, List<Dictionary<string, string>>>();
            videoCardFullDescription["settings"] = WmiQuery("SELECT * FROM Win32_VideoController");

            int i = 0;
            foreach (var setting in videoCardFullDescription["settings"])
            {
                string DeviceID = setting["PNPDeviceID"] ?? "";
                // Same suffix extraction as for monitors, using the video controller's
                // PNPDeviceID.
                string PartialSignature = DeviceID.Substring(DeviceID.LastIndexOf('\\') + 1);

                videoCardFullDescription["hardware_" + i.ToString()] = PartialSignature.Length == 0 ? new List<Dictionary<string, string>>() : WmiQuery("SELECT * FROM Win32_PnPEntity where PNPDeviceID like '%" + PartialSignature + "%'");
                i++;
            }
            return videoCardFullDescription;
        }
        
        /// <summary>
        /// Issues a query to the WMI service.
        /// </summary>
        /// <param name="queryStr">The query to issue.</param>
        /// <returns>A list of dictionaries, one for each item associated with the
        /// WBEM class that was queried.  Properties of the item are the keys.</returns>
        public List<Dictionary<string, string>> WmiQuery(string queryStr)
        {
            ObjectQuery query = new ObjectQuery(queryStr);
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            using ManagementObjectCollection collection = searcher.Get();

            // Reading Count runs the query, and the foreach enumerates the results again.
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>(collection.Count);
            foreach (ManagementObject mo in collection)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>(mo.Properties.Count);
                foreach (var prop in mo.Properties)
                {
                    if (prop.Value != null)
                    {
                        properties[prop.Name] = prop.Value.ToString();
                    }
                    else
                    {
                        properties[prop.Name] = null;
                    }
                }
                result.Add(properties);
            }

            return result;
        }

        /// <summary>
        /// Uninstall the program.
        /// </summary>
        public void UninstallApp()
        {
            
        }

        /// <summary>
        /// Quit the program.
        /// </summary>
        public void QuitApp()
        {
            Application.Exit();
        }

        /// <summary>
        /// Cancel registration: the program ends without registering.
        /// </summary>
        public void CancelRegistration()
        {
            Application.Exit();
        }

        /// <summary>
        /// Get the user's country code.
        /// </summary>
        /// <returns>The user's 2-letter country code.</returns>
        public string GetUserCountry()
        {
            int geoID = NativeMethods.GetUserGeoID(NativeMethods.GEOCLASS_NATION);

            if (geoID == NativeMethods.GEOID_NOT_AVAILABLE)
            {
                // This isn't necessarily the same thing as the user's geoID, but
                // probably on par for validation purposes.
                AppLog.Logger.Trace("GetUserGeoID() returned GEOID_NOT_AVAILABLE.  Retrieving from RegionInfo instead.");
                // RegionInfo reflects the current culture's region, which may differ from the
                // user's configured location.
                geoID = RegionInfo.CurrentRegion.GeoId;
            }

            // The buffer holds 10 chars. GetGeoInfo returns 0 on failure, and then the current
            // region's two-letter name is used instead.
            StringBuilder sb = new StringBuilder(10);
            int i = NativeMethods.GetGeoInfo(geoID, NativeMethods.GEO_ISO2, sb, sb.Capacity, 0);
            if (i == 0)
            {
                AppLog.Logger.Trace("Unable to determine ISO code for GEOID {0}: {1}", geoID, NativeMethods.GetLastError());
                return RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Get the language the app was launched under.
        /// </summary>
        /// <returns>The locale code of the language the app was launched under.</returns>
        public string GetAppLocale()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// Get the system's default UI language.
        /// </summary>
        /// <returns>The locale code of the system's default UI language.</returns>
        public string GetSystemLocale()
        {
            // A return of 0 means failure, and the app locale is used instead.
            StringBuilder sb = new StringBuilder(NativeMethods.LOCALE_NAME_MAX_LENGTH);
            int retVal = NativeMethods.GetUserDefaultLocaleName(sb, sb.Capacity);
            if (retVal > 0)
            {
                return sb.ToString();
            }

            AppLog.Logger.Trace("Failed to retrieve system locale.  Using app locale instead.");
            return GetAppLocale();
        }

        /// <summary>
        /// Gets the desktop window handle
        /// </summary>
        private static readonly IntPtr DesktopHandle = NativeMethods.GetDesktopWindow();

        /// <summary>
        /// Gets the shell window handle
        /// </summary>
        private static readonly IntPtr ShellHandle = NativeMethods.GetShellWindow();

        /// <summary>
        /// Gets the time since last input.
        /// </summary>
        /// <returns>The number of milliseconds since the user last used keyboard or mouse.</returns>
        private static UInt32 GetIdleTime()
        {
            // Both values are cast to uint so the subtraction wraps correctly when TickCount rolls
            // over. For example, 5 - 4294967290 as uint gives 11 ms, not a negative number.
            return ((UInt32)Environment.TickCount - (UInt32)GetLastInputTime());
        }

        /// <summary>
        /// Gets the time of the last input event.
        /// </summary>
        /// <returns>The tick count at the last input event.</returns>
        private static long GetLastInputTime()
        {
            LASTINPUTINFO lastInPut = new LASTINPUTINFO();
            lastInPut.cbSize = (uint)Marshal.SizeOf(lastInPut);
            if (!NativeMethods.GetLastInputInfo(ref lastInPut))
            {
                // This exception is not caught in GetIdleTime or SystemIdle, so it reaches the
                // script caller.
                throw new Exception(NativeMethods.GetLastError().ToString());
            }

            return lastInPut.dwTime;
        }

        /// <summary>
        /// Determine whether a fullscreen process is running in the foreground.
        /// </summary>
        /// <returns>True if there is a full screen process running in the foreground.</returns>
        private static bool FullscreenProcess()
        {
            bool isFullScreen = false;
            try
            {
                IntPtr hWnd = NativeMethods.GetForegroundWindow();
                // If the handle is valid and is not the Desktop or Shell then
                // try to detect if it is Fullscreen
                if (hWnd != IntPtr.Zero && !hWnd.Equals(DesktopHandle) && !hWnd.Equals(ShellHandle))
                {
                    RECT appBounds;
                    NativeMethods.GetWindowRect(hWnd, out appBounds);

                    // Determine which monitor the window lies within
                    Screen CurrentScreen = Screen.FromHandle(hWnd);
                    // Only width and height are compared, not position. A window the size of its
                    // monitor counts as fullscreen.
                    isFullScreen = ((appBounds.bottom - appBounds.top == CurrentScreen.Bounds.Height) && (appBounds.right - appBounds.left == CurrentScreen.Bounds.Width));
                }
            }
            catch (Exception)
            {
                // Won't really matter, it will just try again later if isFullScreen doesn't set
                isFullScreen = false;
            }

            return isFullScreen;
        }

        /// <summary>
        /// Causes the application to begin logging to a new log file.
        /// </summary>
        /// <param name="filePath">The full path of the new log file.</param>
        public void SetLogFile(string filePath)
        {
            // All of these checks run on the unexpanded text. The allowed locations must therefore
            // be written as literal variable tokens, such as "%TEMP%\reg.log", and are only
            // expanded afterwards.
            if (filePath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                throw new Exception("New log file path contains invalid path characters");
            }
            if (filePath.Contains(".."))
            {
                throw new Exception("New log file path cannot contain ..");
            }
            if (!filePath.StartsWith(@"%APPDATA%\Aviata") && !filePath.StartsWith(@"%LOCALAPPDATA%\Aviata") && !filePath.StartsWith(@"%ALLUSERSPROFILE%\Aviata") && !filePath.StartsWith(@"%PUBLIC%\Documents") && !filePath.StartsWith(@"%TEMP"))
            {
                throw new Exception("New log file path is not in an allowed location");
            }
            // EndsWith is case-sensitive here, so ".LOG" is rejected.
            if ((! filePath.EndsWith(".log")) && (!filePath.EndsWith(".txt")))
            {
                throw new Exception("New log file path does not have an allowed extension");
            }

            // Need to clear out any environmental variables
            string expandedPath = Environment.ExpandEnvironmentVariables(filePath);

            // The attempt to write to a new log file will throw its own exceptions.
            AppLog.Logger.OpenLogFile(expandedPath);
        }

        /// <summary>
        /// Determines whether the system's first boot experience has completed.
        /// Applies to both Vista and XP.
        /// </summary>
        /// <returns>Whether or not the system's first boot experience is complete.</returns>
        public bool SystemOobeHasCompleted()
        {
            AppLog.Logger.Trace("Checking Vista OOBE key");
            // Registry.GetValue returns null only when the State key itself is missing. It returns
            // the "" default when the key exists but has no ImageState value. So "" counts as
            // "present but not complete" and returns false below. Only a missing key falls through
            // to the XP check.
            string imageState = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Setup\\State", "ImageState", "");
            if (imageState == "IMAGE_STATE_COMPLETE")
            {
                AppLog.Logger.Trace("System OOBE is complete.");
                return true;
            }
            
            // If ImageState is present but it's not complete, that means OOBE is in
            // progress.  Don't check XP-style OOBE in this case.
            if (imageState != null)
            {
                AppLog.Logger.Trace("ImageState is '{0}', so OOBE is not complete.", imageState);
                return false;
            }

            AppLog.Logger.Trace("Checking XP OOBE key");
            // Same rule as above: null means the OOBE key is absent, and "" means the key exists
            // without RunWelcomeProcess. That "" case lands on the final "not complete" branch.
            string RunWelcomeProcess = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Setup\\OOBE", "RunWelcomeProcess", "");
            if (RunWelcomeProcess == null)
            {
                AppLog.Logger.Trace("No XP key found.  Assuming OOBE is incomplete.");
                return false;
            }
            if (RunWelcomeProcess == "0")
            {
                // Even with RunWelcomeProcess at 0, a remaining %WINDIR%\sysprep directory is
                // taken to mean first boot has not finished.
                string sysprepDir = Environment.ExpandEnvironmentVariables("%WINDIR%\\sysprep");
                AppLog.Logger.Trace("RunWelcomeProcess is 0.  Checking for {0}", sysprepDir);
                if (Directory.Exists(sysprepDir))
                {
                    AppLog.Logger.Trace("Sysprep directory {0} exists, so OOBE has not completed.", sysprepDir);
                    return false;
                }
                AppLog.Logger.Trace("RunWelcomeProcess is 0 and no sysprep directory exists, so system OOBE is complete.");
                return true;
            }

            AppLog.Logger.Trace("Value of RunWelcomeProcess is '{0}', so OOBE is not complete.", RunWelcomeProcess);
            return false;
        }

        /// <summary>
        /// Get system data stored by the OOBE Completion Powerpack as a
        /// series of key=value pairs.
        /// </summary>
        /// <returns>A list of dictionaries of key/value pairs from OOBE Info.</returns>
        public List<Dictionary<string,string>> GetOobeValues()
        {
            List<Dictionary<string, string>> result = new List<Dictionary<string, string>>();
            int maxNumResults = 4;
            try
            {
                // GetOobeValues returns null on any read or parse error, but returns an empty list
                // when the file loads without a checkbox1 node.
                string oobeInfoDir = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\OOBE\\Info";
                string oobeInfoFile = oobeInfoDir + "\\userchoices.xml";
                AppLog.Logger.Trace("Attempting to read OOBE userchoices.xml from {0}", oobeInfoFile);

                XmlDocument doc = new XmlDocument();
                doc.Load(oobeInfoFile);

                // The data is stored as an array of numbered keys.  We want to iterate
                // through starting with 1 until we run out of keys, capping our max
                // number of results at the maxNumResults variable.
                for (int xx = 1; xx <= maxNumResults; xx++)
                {
                    string nodeName = string.Format("checkbox{0}", xx.ToString());
                    XmlNode node = doc.SelectSingleNode("//oemdata/" + nodeName);
                    if (node == null) { break; }
                    AppLog.Logger.Trace("Reading values from {0}", nodeName);

                    // The extra slot is for "name". A child element that is itself called "name"
                    // overwrites that entry.
                    Dictionary<string, string> dict = new Dictionary<string,string>(node.ChildNodes.Count + 1);
                    dict["name"] = nodeName;
                    for (int yy = 0; yy < node.ChildNodes.Count; yy++)
                    {
                        XmlNode item = node.ChildNodes[yy];
                        dict[item.Name] = item.InnerText;
                    }
                    result.Add(dict);
                }
            }
            catch (Exception e)
            {
                AppLog.Logger.Trace("Unable to read userchoices.xml: {0}", e.Message);
                return null;
            }

            return result;
        }

        /// <summary>
        /// Determines whether this instance is the first instance of the application
        /// to run, based on the presence of a globally unique mutex.  The mutex GUID is
        /// defined as INSTANCE_GUID in the application settings.
        /// </summary>
        /// <returns>True if this is the first instance of the application.</returns>
        public bool IsFirstInstance()
        {
            // Bail out of we have already established that this is the first instance.
            if (appMutex != null)
            {
                return true;
            }

            string appGuid = ConfigurationManager.AppSettings["INSTANCE_GUID"];
            // An empty or missing setting turns off the single-instance check entirely.
            if ((appGuid == null) || (appGuid.Length == 0))
            {
                AppLog.Logger.Trace("No INSTANCE_GUID found.  Assuming this is the first instance.");
                return true;
            }

            bool isFirstInstance;
            // The mutex is created as initially owned. Only the first instance keeps a reference
            // to it in appMutex, which holds it for the life of the process.
            Mutex mutex = new Mutex(true, appGuid, out isFirstInstance);
            if (isFirstInstance)
            {
                AppLog.Logger.Trace("Created new mutex {0}.  This app is the first instance.", appGuid);
                appMutex = mutex;
            }
            else
            {
                AppLog.Logger.Trace("Unable to create mutex {0}.  This app is not the first instance.", appGuid);
            }

            return isFirstInstance;
        }

        public Dictionary<string, List<Dictionary<string,string>>> getComputer()
        {
            return new Dictionary<string, List<Dictionary<string, string>>>
            {
                {"Model", getModel()},
                {"VideoCard", getVideoCard()},
                {"Processor", getProcessor()},
                {"LogicalDisks", getLogicalDisks()},
                {"PhysicalMemory", getPhysicalMemory()},
                {"Monitors", getMonitors()},
                {"CDRomDrives", getCDRomDrives()},
                {"Keyboards", getKeyboard()},
                {"Mice", getMouse()},
                {"USBPeripherals", getUSBPeripherals()}
            };
        }

        public List<Dictionary<string, string>> getModel()
        {
            var query = "SELECT Manufacturer, Model from Win32_ComputerSystem";
            using var searcher = new ManagementObjectSearcher(query);
            using var collection = searcher.Get();
            return getDictionaryFromCollection(collection);
        }

        public List<Dictionary<string, string>> getVideoCard()
        {
            var query = "SELECT Name from Win32_VideoController";
            using var searcher = new ManagementObjectSearcher(query);
            using var collection = searcher.Get();
            return getDictionaryFromCollection(collection);
        }

        public List<Dictionary<string, string>> getProcessor()
        {
            var query = "SELECT Name from Win32_Processor";
            using var searcher = new ManagementObjectSearcher(query);
            using var collection = searcher.Get();
            return getDictionaryFromCollection(collection);
        }

        public List<Dictionary<string, string>> getLogicalDisks()
        {
            var query = "SELECT Caption, Size, FreeSpace from Win32_LogicalDisk where DriveType=3";
            using var searcher = new ManagementObjectSearcher(query);
            using var collection = searcher.Get();
            var result = getDictionaryFromCollection(collection);
            foreach (var item in result)
            {
                // Bytes are converted to MiB. For example, 500107862016 / 1048576 gives 476940. A
                // null value converts to 0. Convert.ToInt32 throws above 2147483647 MiB.
                var FreeSpace = Convert.ToInt32(Convert.ToInt64(item["FreeSpace"]) / (1024 * 1024));
                var Size = Convert.ToInt32(Convert.ToInt64(item["Size"]) / (1024 * 1024));
                item["FreeSpace"] = FreeSpace.ToString();
                item["Size"] = Size.ToString();
            }

            return result;
        }

        public List<Dictionary<string, string>> getPhysicalMemory()
        {
            var query = "SELECT Capacity from Win32_PhysicalMemory";
            using var searcher = new ManagementObjectSearcher(query);
            using var collection = searcher.Get();
            var result = getDictionaryFromCollection(collection);
            foreach (var item in result)
            {
                // Bytes are converted to MiB, so 8589934592 gives 8192.
                var Capacity = Convert.ToInt32(Convert.ToInt64(item["Capacity"]) / (1024 * 1024));
                item["Capacity"] = Capacity.ToString();
            }
            return result;
        }

        public List<Dictionary<string, string>> getMonitors()
        {
            var query = "SELECT MonitorManufacturer, MonitorType from Win32_DesktopMonitor";
            using var searcher = new ManagementObjectSearcher(query);
            using var collection = searcher.Get();
            return getDictionaryFromCollection(collection);
        }

        public List<Dictionary<string, string>> getCDRomDrives()
        {
            var query = "SELECT MediaType from Win32_CDROMDrive";
            using var searcher = new ManagementObjectSearcher(query);
            using var collection = searcher.Get();
            return getDictionaryFromCollection(collection);
        }

        public List<Dictionary<string, string>> getKeyboard()
        {
            var query = "SELECT Caption, DeviceID, Description, PnPDeviceID from Win32_Keyboard";
            using var searcher = new ManagementObjectSearcher(query);
            using var collection = searcher.Get();
            var result = getDictionaryFromCollection(collection);
            foreach (var item in result)
            {
                // Backslashes are doubled because WQL string literals treat '\' as an escape
                // character. Without this, a DeviceID like "HID\VID_..." would not match.
                var query1 = $"select Manufacturer from Win32_PnPEntity where DeviceID='{item["DeviceID"].Replace("\\", "\\\\")}'";
                using var searcher1 = new ManagementObjectSearcher(query1);
                var pnpEntity = searcher1.First();
                var result1 = getDictionaryFromObject(pnpEntity);
                item.Add("Manufacturer", result1["Manufacturer"]);

                // Win32_PnPSignedDriver is matched on the same escaped DeviceID to get the device
                // class.
                var query2 = $"select DeviceClass from Win32_PnPSignedDriver where DeviceID='{item["DeviceID"].Replace("\\", "\\\\")}'";
                using var searcher2 = new ManagementObjectSearcher(query2);
                var signedDriver = searcher2.First();
                var result2 = getDictionaryFromObject(signedDriver);
                item.Add("DeviceClass", result2["DeviceClass"]);
            }
            return result;
        }

        public List<Dictionary<string, string>> getMouse()
        {
            var query = "SELECT Name, Caption, DeviceID, Description, PnPDeviceID from Win32_PointingDevice";
            using var searcher = new ManagementObjectSearcher(query);
            using var collection = searcher.Get();
            var result = getDictionaryFromCollection(collection);
            foreach (var item in result)
            {
                var query1 = $"select Manufacturer from Win32_PnPEntity where DeviceID='{item["DeviceID"].Replace("\\", "\\\\")}'";
                using var searcher1 = new ManagementObjectSearcher(query1);
                var pnpEntity = searcher1.First();
                var result1 = getDictionaryFromObject(pnpEntity);
                item.Add("Manufacturer", result1["Manufacturer"]);

                var query2 = $"select DeviceClass from Win32_PnPSignedDriver where DeviceID='{item["DeviceID"].Replace("\\", "\\\\")}'";
                using var searcher2 = new ManagementObjectSearcher(query2);
                var signedDriver = searcher2.First();
                var result2 = getDictionaryFromObject(signedDriver);
                item.Add("DeviceClass", result2["DeviceClass"]);
            }
            return result;
        }

        public List<Dictionary<string, string>> getUSBPeripherals()
        {
            var queryString = "SELECT Dependent from Win32_USBControllerDevice";
            using var searcher = new ManagementObjectSearcher(queryString);
            using var collection = searcher.Get();
            var result = getDictionaryFromCollection(collection);

            foreach (var item in result)
            {
                // Dependent is a WMI object path of the form
                // ...Win32_PnPEntity.DeviceID="USB\\VID_...". The text after the first '=' is the
                // quoted DeviceID, with its backslashes already doubled. The quotes are turned
                // into spaces and trimmed away, and the remaining text is used as-is in the query.
                var param = item["Dependent"].Split('=');
                param[1] = param[1].Replace('"', ' ').Trim();
                var query1 = $"select Name, Caption, DeviceID, Description, PNPDeviceID, Manufacturer, Service from Win32_PnPEntity where DeviceID='{param[1]}'";
                using var searcher1 = new ManagementObjectSearcher(query1);
                ManagementObject pnpEntity = searcher1.First();
                if (pnpEntity != null && pnpEntity["Name"] != null)
                {
                    // && binds tighter than ||. So the "(Standard keyboards)" test only qualifies
                    // "HID Keyboard Device", while the other tests each stand alone. The name
                    // tests ignore case using the current culture.
                    if (pnpEntity["Name"].ToString() == "USB Printing Support" ||
                        pnpEntity["Name"].ToString() == "USB Input Device" ||
                        pnpEntity["Name"].ToString() == "USB Root Hub" ||
                        pnpEntity["Name"].ToString() == "USB Composite Device" ||
                        pnpEntity["Name"].ToString() == "HID-compliant mouse" ||
                        pnpEntity["Name"].ToString() == "Generic USB Hub" ||
                        pnpEntity["Name"].ToString() == "HID Keyboard Device" && pnpEntity["Manufacturer"] != null && pnpEntity["Manufacturer"].ToString() == "(Standard keyboards)" ||
                        pnpEntity["Manufacturer"] != null && pnpEntity["Manufacturer"].ToString() == "(Standard disk drives)" ||
                        pnpEntity["Service"] != null && pnpEntity["Service"].ToString() == "mouhid" ||
                        pnpEntity["Name"].ToString().IndexOf("mouse", StringComparison.CurrentCultureIgnoreCase) != -1 ||
                        pnpEntity["Name"].ToString().IndexOf("keyboard", StringComparison.CurrentCultureIgnoreCase) != -1 ||
                        pnpEntity["Name"].ToString().IndexOf("scanner", StringComparison.CurrentCultureIgnoreCase) != -1 ||
                        pnpEntity["Name"].ToString().IndexOf("camera", StringComparison.CurrentCultureIgnoreCase) != -1 ||
                        pnpEntity["Name"].ToString().IndexOf("webcam", StringComparison.CurrentCultureIgnoreCase) != -1)
                    {

                        var result1 = getDictionaryFromObject(pnpEntity);
                        // Only matching devices receive these extra keys. Any other entry keeps
                        // just "Dependent" and is removed below.
                        item.Add("Name", result1["Name"]);
                        item.Add("Caption", result1["Caption"]);
                        item.Add("DeviceID", result1["DeviceID"]);
                        item.Add("Description", result1["Description"]);
                        item.Add("PNPDeviceID", result1["PNPDeviceID"]);
                        item.Add("Manufacturer", result1["Manufacturer"]);

                        var query2 = $"select DeviceClass from Win32_PnPSignedDriver where DeviceID='{item["DeviceID"].Replace("\\", "\\\\")}'";
                        using var searcher2 = new ManagementObjectSearcher(query2);
                        var signedDriver = searcher2.First();
                        var result2 = getDictionaryFromObject(signedDriver);
                        item.Add("DeviceClass", result2["DeviceClass"]);
                    }
                }
            }


            // ToList iterates over a copy, so entries can be removed from result during the loop.
            // An entry with a count of 1 is one that only has "Dependent".
            foreach (var item in result.ToList())
            {
                if (item.Count == 1)
                {
                    result.Remove(item);
                }
            }

            return result;

        }

        public static List<Dictionary<string, string>> getDictionaryFromCollection(ManagementObjectCollection moc)
        {
            // Every property is copied as a string. Null WMI values are kept as null keys rather
            // than being dropped.
            var result = new List<Dictionary<string, string>>(moc.Count);
            foreach (var mo in moc)
            {
                var dictO = new Dictionary<string, string>(mo.Properties.Count);
                foreach (var prop in mo.Properties)
                {
                    if (prop.Value != null)
                    {
                        dictO[prop.Name] = prop.Value.ToString();
                    }
                    else
                    {
                        dictO[prop.Name] = null;
                    }
                }
                result.Add(dictO);
            }

            return result;
        }

        public static Dictionary<string, string> getDictionaryFromObject(ManagementObject mo)
        {
            var dictO = new Dictionary<string, string>(mo.Properties.Count);
            foreach (var prop in mo.Properties)
            {
                // Same conversion as getDictionaryFromCollection, applied to a single object.
                if (prop.Value != null)
                {
                    dictO[prop.Name] = prop.Value.ToString();
                }
                else
                {
                    dictO[prop.Name] = null;
                }
            }
            return dictO;
        }
    }

    public static class WmiExtensions
    {
        /// <summary>
        /// This returns the first result, or null when the query matches nothing. Enumeration stops
        /// after the first item.
        /// </summary>
        public static ManagementObject First(this ManagementObjectSearcher searcher)
        {
            ManagementObject result = null;
            foreach (var item in searcher.Get())
            {
                result = (ManagementObject)item;
                break;
            }
            return result;
        }
    }
}
