/*
 * Exposes a flat set of webview_ methods to page script. Each one logs the call, then forwards to
 * one of the helper objects built in the constructor: window, system, data, task, resource and
 * updater. Arguments arrive as strings, so the methods parse numbers, GUIDs and JSON themselves.
 * Numeric and GUID parse failures reach script, except in the message box method. The JSON-taking
 * task and update methods catch every failure and return a neutral value. A few app-setting names
 * are handled here instead of in the resource helper: they read or write machine registry values,
 * hash an input, or read and change the form's border style.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text;


namespace PowerRegister
{
    /// <summary>
    /// Made COM-visible, and every caller in the stack must hold full trust because of the
    /// permission demand.
    /// </summary>
    [ComVisible(true)]
    [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    public class LTJsManager
    {
        #region protectedMembers
        /// <summary>
        /// Each helper below is created once in the constructor and lives as long as this object;
        /// the webview_ methods only forward to them.
        /// </summary>
        protected LTFrame mForm;
        protected WebBrowser mBrowser;
        protected LTJsWindow jsWindow;
        protected LTJsSystem jsSystem;
        protected LTJsData jsData;
        protected LTJsTaskManager jsTaskManager;
        protected TalranixJsResource jsResource;
        protected TalranixJsUpdater jsUpdater;
        #endregion

        public LTJsManager(LTFrame form, WebBrowser browser, TalranixJsBridge bridge)
        {
            mForm = form;
            mBrowser = browser;
            // Docking makes the browser fill the form before the helpers are given it.
            mBrowser.Dock = DockStyle.Fill;
            jsWindow = new LTJsWindow(mForm, mBrowser, bridge);
            jsSystem = new LTJsSystem();
            // Constructing the data helper reads both settings files at once, so they are loaded
            // before any page call arrives.
            jsData = new LTJsData(mForm, mBrowser);
            jsTaskManager = new LTJsTaskManager(mForm, mBrowser);
            jsResource = new TalranixJsResource(mForm, mBrowser);
            jsUpdater = new TalranixJsUpdater(mForm, mBrowser);

            // Form closing and display changes both go to the window helper, the same object the
            // page drives for size and position.
            mForm.FormClosing += jsWindow.onFormClosing;

            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += jsWindow.displaySettingsChangedEvent;
        }

        // webview_ interface to return the current OS Text orientation
        public string webview_gettextorientation()
        {
            AppLog.Logger.Trace("JS called GetTextOrientation()");
            return jsSystem.GetTextOrientation();
        }

        // webview_ interface to read and write user and shared data
        public string webview_getuserfield(string name)
        {
            AppLog.Logger.Trace("JS called GetUserField({0})", name);
            // An unknown key comes back from the data helper as an empty string.
            return jsData.GetUserField(name);
        }

        public object webview_setuserfield(string name, string value)
        {
            AppLog.Logger.Trace("JS called SetField({0},\"{1}\")", name, value);
            // The helper saves synchronously, so the user file is already rewritten when script
            // gets its null back.
            jsData.SetUserField(name, value);
            return null;
        }

        public object webview_deleteuserfield(string name)
        {
            AppLog.Logger.Trace("JS called DeleteUserField({0})", name);
            jsData.DeleteUserField(name);
            return null;
        }

        public string webview_getsharedfield(string name)
        {
            AppLog.Logger.Trace("JS called GetSharedField({0})", name);
            // A null or empty name gives an empty string inside the helper.
            return jsData.GetSharedField(name);
        }

        public object webview_setsharedfield(string name, string value)
        {
            AppLog.Logger.Trace("JS called SetSharedField({0},\"{1}\")", name, value);
            jsData.SetSharedField(name, value);
            return null;
        }

        public object webview_deletesharedfield(string name)
        {
            AppLog.Logger.Trace("JS called DeleteSharedField({0})", name);
            jsData.DeleteSharedField(name);
            return null;
        }

        // webview_ interface to return and change the DPI setting for the system
        public string webview_getdpi()
        {
            AppLog.Logger.Trace("JS called GetDPI()");
            return jsWindow.getDPI();
        }

        // windows interface to get and control the window size and position
        public Dictionary<string, int> webview_getwindowsize()
        {
            AppLog.Logger.Trace("JS called GetWindowSize()");
            Dictionary<string, int> result = jsWindow.getWindowSize();
            AppLog.Logger.Trace("Return from GetWindowSize() is {0}", result.ToString());
            return result;
        }

        public object webview_setwindowsize(string width, string height)
        {
            AppLog.Logger.Trace("JS called SetWindowSize({0},{1})", width, height);
            // int.Parse throws on non-numeric text, uncaught here, so script sees the failure. A
            // size below 1 in either dimension also throws: for example, "0" and "600" are
            // refused.
            int intWidth = int.Parse(width);
            int intHeight = int.Parse(height);
            if ((intWidth < 1) || (intHeight < 1))
            {
                throw new Exception("Invalid size requested.");
            }
            jsWindow.setWindowSize(intWidth, intHeight);
            return null;
        }

        public object webview_setwindowposition(string top, string left)
        {
            AppLog.Logger.Trace("JS called SetWindowPosition({0},{1})", top, left);
            // Top comes first and left second. There is no range check here, so negative
            // coordinates reach the helper unchanged.
            jsWindow.setWindowPosition(int.Parse(top), int.Parse(left));
            return null;
        }

        public Dictionary<string, int> webview_getwindowposition()
        {
            AppLog.Logger.Trace("JS called GetWindowPosition()");
            return jsWindow.getWindowPosition();
        }

        public Dictionary<string, int> webview_getscreensize()
        {
            AppLog.Logger.Trace("JS called GetScreenSize()");
            Dictionary<string, int> result = jsWindow.GetScreenSize();
            AppLog.Logger.Trace("Return from GetScreenSize() is {0}", result.ToString());
            return result;
        }

        public object webview_centerwindow()
        {
            AppLog.Logger.Trace("JS called CenterWindow()");
            jsWindow.centerWindow();
            return null;
        }

        public object webview_reloadpage()
        {
            AppLog.Logger.Trace("JS called reloadPage()");
            jsWindow.reloadPage();
            return null;
        }

        public object webview_hidewindow()
        {
            AppLog.Logger.Trace("JS called hideWindow()");
            jsWindow.hideWindow();
            return null;
        }

        public object webview_showwindow()
        {
            AppLog.Logger.Trace("JS called showWindow()");
            jsWindow.showWindow();
            return null;
        }

        public bool webview_windowvisible()
        {
            AppLog.Logger.Trace("JS called windowVisible()");
            return jsWindow.windowVisible();
        }


        /// <summary>
        /// webview_ interface to display a standard windows system message box
        /// boxType contains an integer value 0=OK; 1=YesNo
        /// </summary>
        /// <param name="msg">Text to display in the message body</param>
        /// <param name="title">Text to display in the title bar</param>
        /// <param name="boxType">0=OK, 1=YesNo</param>
        /// <returns>return value from the standard windows MessageBox call</returns>
        public int webview_messagebox(string msg, string title, string boxType)
        {
            AppLog.Logger.Trace("JS called MessageBox({0},{1},{2})", msg, title, boxType);
            int messageType = 0;
            try
            {
                // Text that does not parse, or that parses to anything other than 0 or 1, falls
                // back to 0 (OK) and is logged; "2" and "yes" both end as 0.
                messageType = int.Parse(boxType);
            }
            catch (Exception) { messageType = -1; }

            if ((messageType < 0) || (messageType > 1))
            {
                AppLog.Logger.Trace("Invalid MessageBox type '{0}' requested.  Defaulting to 0", boxType);
                messageType = 0;
            }

            return jsWindow.MessageBox(msg, title, messageType);
        }



        /// <summary>
        /// webview_ interface for JS to call to open the OS default browser to display a web page.
        /// </summary>
        /// <param name="URL">the URL to open in the standard browser</param>
        /// <returns></returns>
        public object webview_openlinkinbrowser(string URL)
        {
            AppLog.Logger.Trace("JS called openLinkInBrowser({0})", URL);
            jsResource.OpenLinkInBrowser(URL);
            return null;
        }

        /// <summary>
        /// webview_ interface for JS to call to navigate the browser to a specific HTML page.
        /// </summary>
        /// <param name="URL">the URL to navigate to</param>
        /// <returns></returns>
        public object webview_gotourl(string URL)
        {
            AppLog.Logger.Trace("JS called gotoUrl({0})", URL);
            jsResource.GotoUrl(URL);
            return null;
        }

        /// <summary>
        /// webview_ interface for JS to call to retrieve the current window manager title
        /// </summary>
        /// <returns>title string</returns>
        public string webview_getwindowtitle()
        {
            AppLog.Logger.Trace("JS called getWindowTitle()");
            return jsWindow.getWindowTitle();
        }

        /// <summary>
        /// webview_ interface for JS to call to change the window manager title
        /// </summary>
        /// <param name="title">new title to set on the window manager title bar</param>
        /// <returns>null</returns>
        public object webview_setwindowtitle(string title)
        {
            AppLog.Logger.Trace("JS called setWindowTitle({0})", title);
            jsWindow.setWindowTitle(title);
            return null;
        }



        // webview_ interface to manage windows tasks
        public object webview_createtask(string args)
        {
            // The JSON object is deserialized into a dictionary of objects, so nested values keep
            // their JSON shapes for the task helper. A malformed payload or a failure inside
            // CreateTask is only logged, and script always gets null.
            JavaScriptSerializer js = new JavaScriptSerializer();
            Dictionary<string, object> cfg = null;

            try
            {
                cfg = js.Deserialize<Dictionary<string, object>>(args);
                // This runs only after deserialization succeeds, so a malformed payload shows up
                // in the log only as the error line below.
                AppLog.Logger.Trace("JS called createTask({0})", args);
                jsTaskManager.CreateTask(cfg);
            }
            catch (Exception e)
            {
                AppLog.Logger.Trace("Error with Task Creation: {0}", e.Message);
            }
            return null;
        }

        public List<Dictionary<string, string>> webview_listtasks()
        {
            AppLog.Logger.Trace("JS called listTasks()");
            return jsTaskManager.ListTasks();
        }

        public object webview_deletetask(string task)
        {
            AppLog.Logger.Trace("JS called DeleteTask({0})", task);
            jsTaskManager.DeleteTask(task);
            return null;
        }

        /// <summary>
        /// default task name is built based on the EXE name
        /// </summary>
        /// <returns>schtasks name to use for Talranix task maintenance</returns>
        public string webview_getdefaulttaskname()
        {
            AppLog.Logger.Trace("JS called getDefaultTaskName()");
            return jsTaskManager.GetDefaultTaskName();
        }

        public object webview_setnextcheckintime(string timestamp)
        {
            AppLog.Logger.Trace("JS called setNextCheckinTime({0})", timestamp);
            // The timestamp text is passed on without parsing; its format is left to the task
            // helper.
            jsTaskManager.SetNextCheckinTime(timestamp);
            return null;
        }
        /// <summary>
        /// Returns a dictionary containing the command line arguments provided to the program
        /// when built as a .NET GUI application.
        /// </summary>
        /// <returns>generic dictionary combining the command line setting name and value</returns>
        public Dictionary<string, string> webview_getprogramarguments()
        {
            AppLog.Logger.Trace("JS called GetProgramArguments()");
            // A static member of the system helper class, so it needs no instance and is the same
            // for every manager.
            return LTJsSystem.ProgramArguments;
        }


        // webview_ Interface to provide for future logic branching internet presence
        public bool webview_internetavailable()
        {
            AppLog.Logger.Trace("JS called InternetAvailable()");
            return jsSystem.InternetAvailable();
        }

        public string webview_getusercountry()
        {
            AppLog.Logger.Trace("JS called GetUserCountry()");
            return jsSystem.GetUserCountry();
        }


        // webview_ interface to allow the page itself to determine the language to use with installers
        public string webview_getapplocale()
        {
            AppLog.Logger.Trace("JS called GetAppLocale()");
            return jsSystem.GetAppLocale();
        }

        public string webview_getsystemlocale()
        {
            AppLog.Logger.Trace("JS called GetSystemLocale()");
            return jsSystem.GetSystemLocale();
        }

        public List<Dictionary<string, string>> webview_wmiquery(string wql)
        {
            AppLog.Logger.Trace("JS running WMI query >>{0}<<", wql);

            // Each row comes back as a column-name-to-text dictionary, and the row count is logged
            // once the query returns.
            List<Dictionary<string, string>> rows = jsSystem.WmiQuery(wql);
            AppLog.Logger.Trace("WMI query returned {0} rows", rows.Count.ToString());

            return rows;
        }


        public Dictionary<string, string> webview_getusbfulldescription()
        {
            AppLog.Logger.Trace("JS called GetUsbFullDescription()");
            return jsSystem.GetUsbFullDescription();
        }

        public Dictionary<string, List<Dictionary<string, string>>> webview_getdiskfulldescription()
        {
            AppLog.Logger.Trace("JS called GetDiskFullDescription()");
            return jsSystem.GetDiskFullDescription();
        }

        public Dictionary<string, List<Dictionary<string, string>>> webview_getdisplayfulldescription()
        {
            AppLog.Logger.Trace("JS called GetDisplayFullDescription()");
            return jsSystem.GetDisplayFullDescription();
        }

        public Dictionary<string, List<Dictionary<string, string>>> webview_getvideocardfulldescription()
        {
            AppLog.Logger.Trace("JS called GetVideoCardFullDescription()");
            return jsSystem.GetVideoCardFullDescription();
        }

        public bool webview_systemidle(string _minTime, string _maxTime)
        {
            AppLog.Logger.Trace("JS called SystemIdle({0},{1})", _minTime, _maxTime);
            // UInt32.Parse throws on negative or non-numeric text, and the exception is not caught
            // here.
            return jsSystem.SystemIdle(UInt32.Parse(_minTime), UInt32.Parse(_maxTime));
        }

        public bool webview_systemoobehascompleted()
        {
            AppLog.Logger.Trace("JS called SystemOobeHasCompleted()");
            return jsSystem.SystemOobeHasCompleted();
        }

        public List<Dictionary<string, string>> webview_getoobevalues()
        {
            AppLog.Logger.Trace("JS called GetOobeValues()");
            List<Dictionary<string, string>> results = jsSystem.GetOobeValues();
            // A null result is still returned to script as it is; only the log line differs.
            if (results == null)
            {
                AppLog.Logger.Trace("No OOBE values retrieved.");
            }
            else
            {
                AppLog.Logger.Trace("Oobe values are >>{0}<<", results.ToString());
            }
            return results;
        }

        public bool webview_isfirstinstance()
        {
            AppLog.Logger.Trace("JS called IsFirstInstance()");
            return jsSystem.IsFirstInstance();
        }

        /// <summary>
        /// Only logs and returns null; because it is virtual, a derived manager can supply the real
        /// work.
        /// </summary>
        public virtual object webview_uninstallapp()
        {
            AppLog.Logger.Trace("JS called UninstallApp()");
            return null;
        }

        public object webview_quitapp()
        {
            AppLog.Logger.Trace("JS called QuitApp()");
            jsSystem.QuitApp();
            return null;
        }

        public object webview_cancelregistration()
        {
            AppLog.Logger.Trace("JS called CancelRegistration()");
            jsSystem.CancelRegistration();
            return null;
        }


        // ----------------------
        // Logging facilities

        public object webview_setlogfile(string filePath)
        {
            AppLog.Logger.Trace("JS called SetLogFile({0})", filePath);
            jsSystem.SetLogFile(filePath);
            return null;
        }

        public List<string> webview_getlogmessages()
        {
            AppLog.Logger.Trace("JS called GetLogMessages()");
            return AppLog.Logger.LogMessages;
        }

        public object webview_logmessage(string msg)
        {
            // Script text goes in as an argument to a fixed "{0}" format, so braces in the message
            // are not read as format items.
            AppLog.Logger.Trace("{0}", msg);

            return null;
        }

        public Dictionary<string, string> webview_getproperties(string file)
        {
            AppLog.Logger.Trace("JS called GetProperties({0})", file);
            return jsResource.GetProperties(file);
        }

        public object webview_loadlocalfile(string file)
        {
            AppLog.Logger.Trace("JS called LoadLocalFile({0})", file);
            jsResource.LoadLocalFile(file);
            return null;
        }



        /// <summary>
        /// Retrieve the specified resource item from the loaded resource file
        /// </summary>
        /// <param name="key">item key into the resource file</param>
        /// <returns>string item contents from key</returns>
        public string webview_getlocalizedstring(string key)
        {
            AppLog.Logger.Trace("JS called GetLocalizedString({0})", key);
            return jsResource.GetLocalizedString(key);
        }

        /// <summary>
        /// Determine all files in the 'active' configuration settings folder
        /// </summary>
        /// <returns>comma-separated list of config file names</returns>
        public string webview_getconfigfilelist()
        {
            AppLog.Logger.Trace("JS called GetConfigFileList()");
            // This is the folder that holds the shared settings file, so that file's name also
            // appears in the list.
            return jsData.GetConfigFileList();
        }

        /// <summary>
        /// Read a text file from the configuration file folder.  This file is providing
        /// a means for different partner product versions to customize the look and
        /// feel of the application itself.
        /// </summary>
        /// <param name="filename">name of config file</param>
        /// <returns>file contents</returns>
        public string webview_readconfigfile(string filename)
        {
            AppLog.Logger.Trace("JS called ReadConfigFile({0})", filename);
            // Names containing ".." or ":", or rooted names, are refused before the data helper's
            // own containment check, so only plain relative names below the config folder get
            // through. For example, "sub\skin.css" passes, while "..\x" and "C:x" do not.
            if (filename.IndexOf("..") >= 0 || filename.IndexOf(":") >= 0 || System.IO.Path.IsPathRooted(filename))
            {
                AppLog.Logger.Trace("Error: access denied to requested file. ({0})", filename);
                return "";
            }
            return jsData.ReadConfigFile(filename);
        }

        /// <summary>
        /// This method and the hardware queries after it are direct forwards to the system helper,
        /// each returning rows of string maps.
        /// </summary>
        public Dictionary<string, List<Dictionary<string, string>>> webview_getcomputer()
        {
            AppLog.Logger.Trace("JS called getComputer()");
            return jsSystem.getComputer();
        }

        public List<Dictionary<string, string>> webview_getmodel()
        {
            AppLog.Logger.Trace("JS called getModel()");
            return jsSystem.getModel();
        }

        public List<Dictionary<string, string>> webview_getvideocard()
        {
            AppLog.Logger.Trace("JS called getVideoCard()");
            return jsSystem.getVideoCard();
        }

        public List<Dictionary<string, string>> webview_getprocessor()
        {
            AppLog.Logger.Trace("JS called getProcessor()");
            return jsSystem.getProcessor();
        }

        public List<Dictionary<string, string>> webview_getlogicaldisks()
        {
            AppLog.Logger.Trace("JS called getLogicalDisks()");
            return jsSystem.getLogicalDisks();
        }

        public List<Dictionary<string, string>> webview_getphysicalmemory()
        {
            AppLog.Logger.Trace("JS called getPhysicalMemory()");
            return jsSystem.getPhysicalMemory();
        }

        public List<Dictionary<string, string>> webview_getmonitors()
        {
            AppLog.Logger.Trace("JS called getMonitors()");
            return jsSystem.getMonitors();
        }

        public List<Dictionary<string, string>> webview_getcdromdrives()
        {
            AppLog.Logger.Trace("JS called getCDRomDrives()");
            return jsSystem.getCDRomDrives();
        }

        public List<Dictionary<string, string>> webview_getkeyboard()
        {
            AppLog.Logger.Trace("JS called getKeyboard()");
            return jsSystem.getKeyboard();
        }

        public List<Dictionary<string, string>> webview_getmouse()
        {
            AppLog.Logger.Trace("JS called getMouse()");
            return jsSystem.getMouse();
        }

        public List<Dictionary<string, string>> webview_getusbperipherals()
        {
            AppLog.Logger.Trace("JS called getUSBPeripherals()");
            return jsSystem.getUSBPeripherals();
        }

        /// <summary>
        /// 
        /// expects a JSON encoded string
        /// 
        /// url          (mandatory) URL to read from
        /// expectedHash (mandatory) 64-character SHA256 hexidecimal strng describing reference file
        /// 
        /// returns a JSON encoded return value of:
        /// 
        /// jobID  the unique Job identifier (use to check status later)
        /// 
        /// </summary>
        /// <param name="updateInfo"></param>
        /// <returns></returns>
        public Dictionary<string, string> webview_downloadupdate(string updateInfo)
        {
            AppLog.Logger.Trace("JS called DownloadUpdate");

            JavaScriptSerializer js = new JavaScriptSerializer();

            try
            {
                // Both mandatory fields travel in one JSON object; the updater's result is
                // returned directly on success.
                Dictionary<string, string> config = js.Deserialize<Dictionary<string, string>>(updateInfo);

                return jsUpdater.DownloadUpdate(config);
            }
            catch (Exception e)
            {
                AppLog.Logger.Trace("Unable to decode JSON in DownloadUpdate: {0}", e.Message);
            }
            // on error, return an empty dictionary
            return new Dictionary<string, string>() { { "jobID", "" } };
        }

        /// <summary>
        /// expects a guid as base string format
        /// 
        /// xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx
        /// 
        /// </summary>
        /// <param name="jobID"></param>
        /// <returns></returns>
        public string webview_getdownloadstatus(string jobID)
        {
            AppLog.Logger.Trace("JS called GetDownloadStatus({0})", jobID);
            // new Guid throws FormatException on text that is not a GUID, and this is not caught.
            Guid jobGUID = new Guid(jobID);
            return jsUpdater.GetDownloadStatus(jobGUID);
        }

        /// <summary>
        /// Returns the current running version string of this application
        /// using the MAJOR.MINOR.YYMMDD.BUILD numbering convention.
        /// 
        /// Example webview_ call usage in Javascript:
        /// 
        /// var this_vers = talranix.getVersionString();
        /// console.log("My Version is " + this_vers);
        /// </summary>
        /// <returns>version string, if available, of current running Talranix application</returns>
        public string webview_getversionstring()
        {
            AppLog.Logger.Trace("JS called GetVersionString");
            // Static call on the resource class, so it does not depend on the helper built in the
            // constructor.
            return TalranixJsResource.GetVersionString();
        }

        public object webview_cleanpendingdownload(string updateInfo)
        {
            AppLog.Logger.Trace("JS called CleanPendingDownload");

            JavaScriptSerializer js = new JavaScriptSerializer();

            try
            {
                Dictionary<string, string> config = js.Deserialize<Dictionary<string, string>>(updateInfo);

                // Failures are only logged; script receives null whether or not the cleanup
                // worked.
                jsUpdater.CleanPendingDownload(config);
            }
            catch (Exception e)
            {
                AppLog.Logger.Trace("Unable to decode JSON in CleanPendingDownload: {0}", e.Message);
            }
            return null;
        }

        public bool webview_applypendingupdate(string updateInfo)
        {
            AppLog.Logger.Trace("JS called ApplyPendingUpdate");

            JavaScriptSerializer js = new JavaScriptSerializer();

            try
            {
                Dictionary<string, string> config = js.Deserialize<Dictionary<string, string>>(updateInfo);

                // A JSON error or an updater exception falls through to false below, the same
                // value as a refused update.
                return jsUpdater.ApplyPendingUpdate(config);
            }
            catch (Exception e)
            {
                AppLog.Logger.Trace("Unable to decode JSON in ApplyPendingUpdate: {0}", e.Message);
            }

            return false;
        }



        /// <summary>
        /// Reads a value from HKLM\SOFTWARE\&lt;subkey&gt;; if that is missing or blank, it retries
        /// under the Wow6432Node branch. Returns an empty string if neither holds a non-blank value
        /// or the read throws. Doubled backslashes are collapsed, which is why callers can pass a
        /// subkey with a leading backslash: SOFTWARE\ plus \A\B gives SOFTWARE\\A\B, which becomes
        /// SOFTWARE\A\B.
        /// </summary>
        public string getSpecialRegistryValueFromHKLMSoftware(string subkey, string paramname)
        {
            try
            {
                string canonicalSubkey32 = "HKEY_LOCAL_MACHINE\\SOFTWARE\\" + subkey;
                canonicalSubkey32 = canonicalSubkey32.Replace("\\\\", "\\");
                string canonicalSubkey64 = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\" + subkey;
                canonicalSubkey64 = canonicalSubkey64.Replace("\\\\", "\\");

                // trying to read registry values from a few likely locations.
                string readValue = "";
                // Registry.GetValue returns null when the key does not exist, and the supplied
                // empty default when only the value is missing; both leave readValue empty.
                object regResult = Microsoft.Win32.Registry.GetValue(canonicalSubkey32, paramname, "");
                if (regResult != null) { readValue = regResult.ToString(); }
                // A whitespace-only value also counts as missing and triggers the second lookup.
                // If that lookup returns null, the first value is kept.
                if (readValue.Trim().Length == 0)
                {
                    regResult = Microsoft.Win32.Registry.GetValue(canonicalSubkey64, paramname, "");
                    if (regResult != null) { readValue = regResult.ToString(); }
                }
                return readValue;
            }
            catch (Exception e)
            {
                AppLog.Logger.Trace("Error reading registry <{0}>[{1}] ", subkey, e.Message);
            }


            return "";
        }


        /// <summary>
        /// Writes the same string to both the plain and the Wow6432Node branch, each in its own try
        /// so a failure on one does not stop the other. Registry.SetValue creates a missing key.
        /// The method always returns an empty string, so script gets no sign of failure.
        /// </summary>
        public string setSpecialRegistryValueToHKLMSoftware(string subkey, string paramname, string newValue)
        {
            string canonicalSubkey32 = "HKEY_LOCAL_MACHINE\\SOFTWARE\\" + subkey;
            canonicalSubkey32 = canonicalSubkey32.Replace("\\\\", "\\");  // remove any double-backslash sequences
            string canonicalSubkey64 = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\" + subkey;
            canonicalSubkey64 = canonicalSubkey64.Replace("\\\\", "\\");  // remove any double-backslash sequences
            try
            {
                Microsoft.Win32.Registry.SetValue(canonicalSubkey32, paramname, newValue, Microsoft.Win32.RegistryValueKind.String);
            }
            catch (Exception e)
            {
                AppLog.Logger.Trace("Error writing to registry <{0}>[{1}] ", canonicalSubkey32, e.Message);
            }

            try
            {
                Microsoft.Win32.Registry.SetValue(canonicalSubkey64, paramname, newValue, Microsoft.Win32.RegistryValueKind.String);
            }
            catch (Exception e)
            {
                AppLog.Logger.Trace("Error writing to registry <{0}>[{1}] ", canonicalSubkey64, e.Message);
            }
            return "";
        }



        /// <summary>
        /// The name is matched after upper-casing and trimming, so " frame_border" and
        /// "FRAME_BORDER" are the same. A name that matches none of the special cases goes to the
        /// resource helper in its original, uncased form.
        /// </summary>
        public string webview_getappsetting(string setting, string defaultVal)
        {
            AppLog.Logger.Trace("JS called GetAppSetting({0},{1})", setting, defaultVal);

            // ok, some special hack-a-riffic stuff 
            string canSetting = setting.ToUpperInvariant().Trim();

            if (canSetting.Equals("EVRITRA_APP1_FIRSTBOOT"))
            {
                // The first three special names each map to a fixed subkey and value name, read
                // through the plain-then-Wow6432Node fallback.
                return getSpecialRegistryValueFromHKLMSoftware(@"\Lenovo\Registration", "FirstBoot");
            }

            if (canSetting.Equals("EVRITRA_APP1_REGSTATUS"))
            {
                return getSpecialRegistryValueFromHKLMSoftware(@"\Lenovo\Registration", "RegStatus");
            }

            if (canSetting.Equals("EVRITRA_APP1_DESKTOP_ADDITIONS"))
            {
                return getSpecialRegistryValueFromHKLMSoftware(@"\Lenovo\Google Desktop Additions", "PostRegistrationCmdLine");
            }

            if (canSetting.Equals("SN_HASH_SHA256"))
            {
                // For this name, the second argument is the text to hash, not a default. It is
                // trimmed first, so " abc " and "abc" give the same digest.
                string shaHashedString = sha256(defaultVal.Trim());
                AppLog.Logger.Trace("Computing hash for specified value <{0}>[{1}] ", defaultVal, shaHashedString);
                return shaHashedString;
            }

            if (canSetting.Equals("FRAME_BORDER"))
            {
                // Returns the enum name, for example "Sizable", in a spelling that
                // setFrameBorderStyle accepts back.
                return mForm.FormBorderStyle.ToString();
            }



            return jsResource.GetAppSetting(setting, defaultVal);
        }

        /// <summary>
        /// Only three names have an effect; any other name is ignored and, like the handled ones,
        /// returns an empty string. Unlike the getter, there is no fallback to the resource helper.
        /// </summary>
        public string webview_setappsetting(string setting, string newVal)
        {
            AppLog.Logger.Trace("JS called SetAppSetting({0},{1})", setting, newVal);

            string canSetting = setting.ToUpperInvariant().Trim();
            string canNewValue = newVal.ToUpperInvariant().Trim();

            if (canSetting.Equals("EVRITRA_APP1_REGSTATUS"))
            {
                // The original newVal is written, not the upper-cased copy.
                return setSpecialRegistryValueToHKLMSoftware(@"\Lenovo\Registration", "RegStatus", newVal);
            }

            if (canSetting.Equals("WINDOW_BORDER_VISIBLE"))
            {
                bool canNewBool = false;
                // Only "true", in any case and with surrounding spaces, shows the border; anything
                // else, including "1" or "yes", hides it.
                if (canNewValue.Equals("TRUE"))
                {
                    canNewBool = true;
                }
                jsWindow.showWindowBorder(canNewBool);
            }

            if (canSetting.Equals("FRAME_BORDER"))
            {
                this.setFrameBorderStyle(newVal);
            }

            return "";
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input and writes each of the 32 digest bytes as two
        /// lowercase hex digits, giving 64 characters; a byte of 10, for example, becomes "0a".
        /// </summary>
        public string sha256(string string_in)
        {
            StringBuilder Sb = new StringBuilder();
            using (SHA256 hash = SHA256Managed.Create())
            {
                Encoding enc = Encoding.UTF8;
                Byte[] result = hash.ComputeHash(enc.GetBytes(string_in));

                foreach (Byte b in result)
                    Sb.Append(b.ToString("x2"));
            }
            return Sb.ToString();
        }

        public void setFrameBorderStyle(string border_style)
        {
            // Matching is on the upper-cased name, so the FormBorderStyle names are accepted in
            // any case, plus the alternate spelling SIZEABLETOOLWINDOW. An unrecognized name
            // leaves the border unchanged.
            switch(border_style.ToUpper())
            {
                case "FIXED3D":
                    mForm.FormBorderStyle = FormBorderStyle.Fixed3D;
                break;

                case "FIXEDDIALOG":
                    mForm.FormBorderStyle = FormBorderStyle.FixedDialog;
                    break;

                case "FIXEDSINGLE":
                    mForm.FormBorderStyle = FormBorderStyle.FixedSingle;
                    break;

                case "FIXEDTOOLWINDOW":
                    mForm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                    break;

                case "NONE":
                    mForm.FormBorderStyle = FormBorderStyle.None;
                    break;

                case "SIZABLE":
                    mForm.FormBorderStyle = FormBorderStyle.Sizable;
                    break;

                case "SIZEABLETOOLWINDOW":
                case "SIZABLETOOLWINDOW":
                    mForm.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                    break;
            }
        }

        public string getFrameBorderStyle()
        {
            // Gives the same enum-name text as the FRAME_BORDER case of the app-setting getter.
            return mForm.FormBorderStyle.ToString();
        }
    }
}
