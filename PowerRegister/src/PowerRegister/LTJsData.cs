/*
 * Keeps two string-to-string stores that page script reads and writes through the get, set and
 * delete methods: one per user and one shared by all users of the machine. The constructor fills
 * both dictionaries once from XML files. After that, the dictionaries are the working copy, and
 * any set or delete that changes a store rewrites that store's whole file. GetSettingsFileFullPath
 * builds every file path from two app settings and a special folder. It returns null when either
 * setting is missing, and then loads and saves quietly do nothing. The shared folder also serves
 * as the root for listing config files and reading them as text.
 */
using System;
using System.IO;
using System.Configuration;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace PowerRegister
{
    /// <summary>
    /// Made COM-visible, and every caller in the stack must hold full trust because of the
    /// permission demand.
    /// </summary>
    [ComVisible(true)]
    [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    public class LTJsData
    {
        private Form form;
        private WebBrowser browser;
        /// <summary>
        /// Per-user store, mirrored in a file under the local application data folder.
        /// </summary>
        private Dictionary<string, string> userSettings = new Dictionary<string, string>();
        /// <summary>
        /// Shared store, mirrored in a file under the common application data folder, so every user
        /// of the machine sees the same values.
        /// </summary>
        private Dictionary<string, string> sharedSettings = new Dictionary<string, string>();

        public LTJsData(Form form, WebBrowser browser)
        {
            this.form = form;
            this.browser = browser;
            // Both loads run here, so reads can be answered as soon as the object exists; a
            // missing or unparsable file leaves that store empty instead of throwing.
            userSettings = LoadSettings(userSettings, SettingsType.User);
            sharedSettings = LoadSettings(sharedSettings, SettingsType.Shared);
        }

        // webview_ interface to read and write user specific data
        public string GetUserField(string name)
        {
            // Unknown keys give an empty string, so script cannot tell a missing key from one
            // stored as empty.
            if (userSettings.ContainsKey(name))
            {
                return userSettings[name];
            }
            return String.Empty;
        }

        public void SetUserField(string name, string value)
        {
            // Adds or overwrites the entry, then persists at once; every call rewrites the whole
            // user file, not just this key.
            userSettings[name] = value;
            SaveSettings(userSettings, SettingsType.User);
        }

        public void DeleteUserField(string name)
        {
            // The file is rewritten only when the key was present, so deleting an absent key
            // causes no disk write.
            if (userSettings.ContainsKey(name))
            {
                userSettings.Remove(name);
                SaveSettings(userSettings, SettingsType.User);
            }
        }

        // webview_ interface to read and write shared (company) data
        public string GetSharedField(string name)
        {
            // Unlike the user getter, this turns away a null or empty name before the lookup and
            // answers with an empty string.
            if (!String.IsNullOrEmpty(name) && sharedSettings.ContainsKey(name))
            {
                return sharedSettings[name];
            }
            return String.Empty;
        }

        public void SetSharedField(string name, string value)
        {
            // A null or empty name is ignored, with nothing stored and nothing saved.
            if (String.IsNullOrEmpty(name)) { return; }
            sharedSettings[name] = value;
            SaveSettings(sharedSettings, SettingsType.Shared);
        }

        public void DeleteSharedField(string name)
        {
            if (sharedSettings.ContainsKey(name))
            {
                sharedSettings.Remove(name);
                SaveSettings(sharedSettings, SettingsType.Shared);
            }
        }



        /// <summary>
        /// Resolves the file for a store: the special folder chosen below, then a fixed product
        /// path, then a folder named by APP_MFGR, holding a file named by APP_PROD plus ".aus". For
        /// example, APP_MFGR "Maker" and APP_PROD "App" give ...\Maker\App.aus. Returns null when
        /// either app setting is absent or the folder cannot be created. When
        /// createFolderIfNotExists is false, a missing folder is left alone and the FileInfo is
        /// still returned.
        /// </summary>
        protected FileInfo GetSettingsFileFullPath(SettingsType settingsSource, bool createFolderIfNotExists)
        {
            string settingsFolder = String.Empty;
            string settingsFile = ConfigurationManager.AppSettings["APP_PROD"];
            if (settingsFile == null)
            {
                AppLog.Logger.Trace("Unable to load key APP_PROD from app settings.");
                return null;
            }

            string companyName = ConfigurationManager.AppSettings["APP_MFGR"];
            if (companyName == null)
            {
                AppLog.Logger.Trace("Unable to load key APP_MFGR from app settings.");
                return null;
            }

            // Shared data goes under the machine-wide folder and user data under the per-user
            // local folder, so the two stores never share a file.
            Environment.SpecialFolder folderType = (settingsSource == SettingsType.Shared) ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.LocalApplicationData;

            string productFolder = Path.Combine(Environment.GetFolderPath(folderType), "Talranix\\PowerRegister");
            settingsFolder = Path.Combine(productFolder, companyName);

            if (!Directory.Exists(settingsFolder))
            {
                if (createFolderIfNotExists)
                {
                    try
                    {
                        Directory.CreateDirectory(settingsFolder);
                    }
                    catch (Exception e)
                    {
                        AppLog.Logger.Trace("Unable to create settings folder {0}: {1}", settingsFolder, e.Message);
                        return null;
                    }
                }
            }

            string fullFilename = settingsFile + ".aus"; // Talranix User Settings

            return new FileInfo(Path.Combine(settingsFolder, fullFilename));
        }


        /// <summary>
        /// Merges key/value pairs from the store's file into the dictionary passed in and returns
        /// that same dictionary. Keys found in the file overwrite existing entries, and entries not
        /// in the file are kept. Expects a root data element with resource children whose key
        /// attribute names the entry and whose text is the value; resources without a key attribute
        /// are skipped.
        /// </summary>
        public Dictionary<string, string> LoadSettings(Dictionary<string, string> settings, SettingsType type)
        {
            FileInfo settingsFile = this.GetSettingsFileFullPath(type, true);
            if (settingsFile == null)
            {
                return settings;
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(settingsFile.FullName);
            }
            catch
            {
                // A missing or malformed file is treated as an empty data root, so the selection
                // below finds nothing instead of failing.
                doc.AppendChild(doc.CreateElement("data"));
            }

            try
            {
                XmlNodeList nodes = doc.SelectNodes("data/resource");
                if (nodes != null)
                {
                    foreach (XmlNode node in nodes)
                    {
                        if (node != null && node.Attributes != null && node.Attributes["key"] != null)
                        {
                            // If the file holds the same key twice, the later resource wins.
                            settings[node.Attributes["key"].Value] = node.InnerText;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Entries added before the failure stay in the dictionary; only the rest of the
                // file is lost.
                AppLog.Logger.Trace("Error adding nodes to the dictionary from file {0}. Exception caught {1}", settingsFile.FullName, ex.ToString());
            }

            return settings;
        }

        /// <summary>
        /// Overwrites the store's file with every entry in the data/resource layout that
        /// LoadSettings reads, and returns the dictionary unchanged. Exceptions from creating or
        /// writing the file are not caught here, so they reach the set or delete method that
        /// called.
        /// </summary>
        public Dictionary<string, string> SaveSettings(Dictionary<string, string> settings, SettingsType type)
        {
            FileInfo settingsFile = this.GetSettingsFileFullPath(type, true);

            if (settingsFile == null)
            {
                return settings;
            }

            using (XmlWriter writer = XmlWriter.Create(settingsFile.FullName))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("data");

                foreach (KeyValuePair<string, string> kvp in settings)
                {
                    writer.WriteStartElement("resource");
                    writer.WriteAttributeString("key", kvp.Key);
                    writer.WriteValue(kvp.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            // This check only logs; the method returns normally either way.
            if (!File.Exists(settingsFile.FullName))
            {
                AppLog.Logger.Trace("{0} does not exist. Unable to create file.", settingsFile.FullName);
            }

            return settings;
        }

        /// <summary>
        /// Returns the names of the files in the shared settings folder as one comma-separated
        /// string, capped at the first 100 entries of the directory listing. The folder is not
        /// created here; if it is missing, GetFiles throws, which is logged and gives an empty
        /// result.
        /// </summary>
        public string GetConfigFileList()
        {
            System.Text.StringBuilder returnList = new System.Text.StringBuilder();

            FileInfo mainConfigFile = GetSettingsFileFullPath(SettingsType.Shared, false);

            if (mainConfigFile != null)
            {
                try
                {
                    string[] matchingFiles = Directory.GetFiles(mainConfigFile.DirectoryName);
                    int numberOfFilesInList = matchingFiles.Length;
                    if (numberOfFilesInList > 100)
                    {
                        AppLog.Logger.Trace("Error listing config files. Too many. List will be truncated.");
                        numberOfFilesInList = 100;
                    }

                    for (int i = 0; i < numberOfFilesInList; i++)
                    {
                        string filename = Path.GetFileName(matchingFiles[i]);
                        returnList.Append(filename);
                        returnList.Append(",");
                    }
                }
                catch (Exception e)
                {
                    AppLog.Logger.Trace("Error listing config files {0}.", e.Message);
                }
            }
            else
            {
                AppLog.Logger.Trace("Error listing config files. Unable to resolve config file path.");
            }
            // Trace for files a and b: the builder holds "a,b,", then "a,b,,", and the replace
            // leaves "a,b". With no files, "," is trimmed away to an empty string.
            returnList.Append(",");
            returnList = returnList.Replace(",,", "");
            return returnList.ToString().Trim().TrimEnd(',');
        }

        /// <summary>
        /// Reads a text file from the shared settings folder. It returns an empty string when the
        /// folder path cannot be resolved, the name leads outside the folder, the file is missing
        /// or unreadable, or the text is longer than 32768 characters.
        /// </summary>
        public string ReadConfigFile(string filename)
        {
            string returnContents = "";

            // get the folder in which the primary config file is stored
            FileInfo mainConfigFile = GetSettingsFileFullPath(SettingsType.Shared, false);
            if (mainConfigFile == null)
            {
                AppLog.Logger.Trace("Error reading config file. Unable to resolve config file path.");
                return returnContents;
            }
            // combine the main config file folder with the requested sub-file
            // to make a full path
            string requestedFullFilepath = Path.GetFullPath(Path.Combine(mainConfigFile.DirectoryName, filename));

            // GetFullPath has already collapsed any relative segments, so this compares the real
            // target with the folder plus a separator. The trailing separator stops a sibling such
            // as Maker2 from matching the folder Maker.
            if (!requestedFullFilepath.StartsWith(mainConfigFile.DirectoryName + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                AppLog.Logger.Trace("Error reading config file. File is outside the config folder.");
            }
            else if (!File.Exists(requestedFullFilepath))
            {
                AppLog.Logger.Trace("Error reading config file. File not found.");
            }
            else
            {
                try
                {
                    using (TextReader textfile = File.OpenText(requestedFullFilepath))
                    {
                        returnContents = textfile.ReadToEnd();
                        // The limit is checked after the whole file is read, so it counts
                        // characters returned, not bytes on disk.
                        if (returnContents.Length > 32768)
                        {
                            AppLog.Logger.Trace("Error reading config file. File too big.");
                            returnContents = "";
                        }
                    }
                }
                catch (Exception e)
                {
                    AppLog.Logger.Trace("Error reading config file {0}.", e.Message);
                }
            }

            return returnContents;
        }
    }
}
