using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace PowerRegister
{
    /// <summary>
    /// Pages, links, local files, the program's strings and settings, and its version.
    /// </summary>
    public class TalranixJsResource
    {
        private static Assembly programAssembly = Assembly.GetEntryAssembly();
        private LTFrame form;
        private WebBrowser browser;
        private ResourceManager strings;

        public TalranixJsResource(LTFrame form, WebBrowser browser)
        {
            this.form = form;
            this.browser = browser;
            programAssembly = form.ManagerType.Assembly;
            strings = new ResourceManager(programAssembly.GetName().Name + ".Resources.Strings", programAssembly);
        }

        /// <summary>
        /// Opens the address in the system's default browser, through the URL protocol handler.
        /// </summary>
        public void OpenLinkInBrowser(string URL)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("rundll32", "url.dll,FileProtocolHandler \"" + URL + "\"");
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }

        public void GotoUrl(string URL)
        {
            browser.Navigate(URL);
        }

        /// <summary>
        /// Shows a file that lies beside the program.
        /// </summary>
        public void LoadLocalFile(string file)
        {
            browser.Navigate(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
        }

        /// <summary>
        /// Reads a file of key=value lines (beside the program unless the path is rooted); lines
        /// without '=' and lines starting with '#' are skipped.
        /// </summary>
        public Dictionary<string, string> GetProperties(string file)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)))
            {
                int equals = line.IndexOf('=');
                if (equals > 0 && !line.TrimStart().StartsWith("#"))
                {
                    properties[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            return properties;
        }

        /// <summary>
        /// Reads the program's Resources/Strings table in the current UI culture.
        /// </summary>
        public string GetLocalizedString(string key)
        {
            return strings.GetString(key, Thread.CurrentThread.CurrentUICulture);
        }

        public string GetAppSetting(string setting, string defaultVal)
        {
            return ConfigurationManager.AppSettings[setting] ?? defaultVal;
        }

        /// <summary>
        /// The running program's MAJOR.MINOR.YYMMDD.BUILD version, its informational version.
        /// </summary>
        public static string GetVersionString()
        {
            AssemblyInformationalVersionAttribute version = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(programAssembly, typeof(AssemblyInformationalVersionAttribute));
            return (version != null) ? version.InformationalVersion : programAssembly.GetName().Version.ToString();
        }
    }
}
