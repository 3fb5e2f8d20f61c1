/*
 * Drives each job through Daltaza.Call, which takes a page call's name and string arguments. The
 * untyped form returns the answer's JSON text, so strings come back quoted and absent values come
 * back as null, while Call<T> gives typed values. The tests share one process and its state,
 * including the messages Log reads, the program arguments and the files under stubs/build. That is
 * why parallel runs are turned off, and why D5 removes its locale argument, since D6 expects
 * left-to-right text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using PowerRegister;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One test a job (D1–D12 of shared/JOBS.md), each through the page's call path.
    /// </summary>
    public class PageCallTests
    {
        /// <summary>
        /// Returns the lowercase hex SHA-256 of the bytes, 64 characters long, which is the form
        /// the update and serial-number checks compare against.
        /// </summary>
        private static string Sha256(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(data).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Reads the log messages kept so far. They accumulate across calls, so a check that
        /// something was not logged must come before the call that logs it.
        /// </summary>
        private static List<string> Log()
        {
            return Daltaza.Call<List<string>>("getLogMessages");
        }

        [Fact]
        public void D1_UserAndSharedFieldsAreKeptAndDeleted()
        {
            Daltaza.Call("setUserField", "testName", "Ann");
            Daltaza.Call("setSharedField", "testShared", "Obrefen");
            // The untyped call returns JSON text, hence the quoted value.
            Assert.Equal("\"Ann\"", Daltaza.Call("getUserField", "testName"));
            Assert.Equal("\"Obrefen\"", Daltaza.Call("getSharedField", "testShared"));

            Daltaza.Call("deleteUserField", "testName");
            Daltaza.Call("deleteSharedField", "testShared");
            // A deleted field reads back as an empty string rather than null.
            Assert.Equal("\"\"", Daltaza.Call("getUserField", "testName"));
            Assert.Equal("\"\"", Daltaza.Call("getSharedField", "testShared"));

            // A field with an empty name is expected not to be stored, so reading it still gives
            // an empty string.
            Daltaza.Call("setSharedField", "", "ignored");
            Assert.Equal("\"\"", Daltaza.Call("getSharedField", ""));
        }

        [Fact]
        public void D2_ConfigFilesAreListedAndReadButNotOutsideTheirFolder()
        {
            Daltaza.Call("setSharedField", "testConfig", "1");
            // The config folder sits under the machine-wide application data folder; the file is
            // written there directly so that listing and reading go through the page.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talranix\\PowerRegister", "Obrefen");
            File.WriteAllText(Path.Combine(folder, "partner-test.txt"), "look and feel");

            // The list comes back as one comma-separated string.
            Assert.Contains("partner-test.txt", Daltaza.Call<string>("getConfigFileList").Split(','));
            Assert.Equal("look and feel", Daltaza.Call<string>("readConfigFile", "partner-test.txt"));
            // A relative path that climbs out and comes back, and a full path to the same file,
            // both read as empty, so paths are not honoured even when they lead to the right file.
            Assert.Equal("", Daltaza.Call<string>("readConfigFile", "../Obrefen/partner-test.txt"));
            Assert.Equal("", Daltaza.Call<string>("readConfigFile", folder + "/partner-test.txt"));

            // This file lies one level above the config folder; reading it through LTJsData
            // directly with a relative path is expected to give an empty string as well.
            File.WriteAllText(Path.Combine(folder, "..", "outside.txt"), "not partner's");
            Assert.Equal("", new LTJsData(Daltaza.Frame, null).ReadConfigFile("../outside.txt"));
        }

        [Fact]
        public void D3_WindowSizeTitleAndBorderFollowThePage()
        {
            Daltaza.Call("setWindowSize", "640", "480");
            // A zero width is expected to be ignored, so the size stays 640 by 480.
            Daltaza.Call("setWindowSize", "0", "480");
            Dictionary<string, int> size = Daltaza.Call<Dictionary<string, int>>("getWindowSize");
            Assert.Equal(640, size["width"]);
            Assert.Equal(480, size["height"]);

            // The second argument is the left coordinate: after passing 20 and 30, left reads 30.
            Daltaza.Call("setWindowPosition", "20", "30");
            Assert.Equal(30, Daltaza.Call<Dictionary<string, int>>("getWindowPosition")["left"]);

            Daltaza.Call("setWindowTitle", "Register");
            Assert.Equal("Register", Daltaza.Call<string>("getWindowTitle"));

            Daltaza.Call("setAppSetting", "FRAME_BORDER", "FixedSingle");
            Assert.Equal("FixedSingle", Daltaza.Call<string>("getAppSetting", "FRAME_BORDER", ""));
            // Hiding the window border overrides the frame border setting, which then reads None
            // even though FixedSingle was set just before.
            Daltaza.Call("setAppSetting", "WINDOW_BORDER_VISIBLE", "false");
            Assert.Equal("None", Daltaza.Call<string>("getAppSetting", "FRAME_BORDER", ""));
        }

        [Fact]
        public void D4_ResourcesSettingsVersionAndLinks()
        {
            string properties = Path.GetTempFileName();
            // The comment line is skipped, spaces around the equals sign are trimmed, and only the
            // first equals sign splits, so the url keeps its c=d query.
            File.WriteAllText(properties, "# partner\nbrand = Obrefen\nurl=http://a/b?c=d\n");
            Dictionary<string, string> values = Daltaza.Call<Dictionary<string, string>>("getProperties", properties);
            Assert.Equal("Obrefen", values["brand"]);
            Assert.Equal("http://a/b?c=d", values["url"]);

            Assert.Equal("Close", Daltaza.Call<string>("getLocalizedString", "OBREFEN_BTN_CLOSE"));
            Assert.Equal("daltaza", Daltaza.Call<string>("getAppSetting", "APP_PROD", "none"));
            Assert.Equal("none", Daltaza.Call<string>("getAppSetting", "NO_SUCH_SETTING", "none"));
            // The default argument carries the serial with surrounding spaces, and the answer is
            // the SHA-256 hex of the trimmed text, so " SN123 " hashes as "SN123".
            Assert.Equal(Sha256(Encoding.UTF8.GetBytes("SN123")), Daltaza.Call<string>("getAppSetting", "SN_HASH_SHA256", " SN123 "));
            // The version has four dot-separated numbers, and the third is exactly six digits.
            Assert.Matches(new Regex(@"^\d+\.\d+\.\d{6}\.\d+$"), Daltaza.Call<string>("getVersionString"));

            string address = "https://example.com/register?id=" + Guid.NewGuid();
            Daltaza.Call("openLinkInBrowser", address);
            // The browser log lives under stubs/build, four folders above the test output folder.
            string browserLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "build", "browser.log");
            // Polls up to 50 times at 100 ms, about five seconds, because the log line may be
            // written after the call returns.
            for (int i = 0; i < 50 && !(File.Exists(browserLog) && File.ReadAllText(browserLog).Contains(address)); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(address, File.ReadAllText(browserLog));
        }

        [Fact]
        public void D5_ArgumentsAndLocaleFollowTheCommandLine()
        {
            // Both cultures are saved so that the finally block can restore them after SetLanguage
            // may have changed them.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture, uiCulture = Thread.CurrentThread.CurrentUICulture;
            string oobeInfo = Environment.GetFolderPath(Environment.SpecialFolder.System) + "/OOBE/Info";
            try
            {
                // Arguments are given as /key=value, and the page sees them keyed without the
                // slash, so source maps to oobe.
                LTJsSystem.ParseArguments(new string[] { "/locale=ar-SA", "/source=oobe" });
                LTJsSystem.SetLanguage();
                Dictionary<string, string> arguments = Daltaza.Call<Dictionary<string, string>>("getProgramArguments");
                Assert.Equal("oobe", arguments["source"]);
                Assert.Equal("ar-SA", Daltaza.Call<string>("getAppLocale"));
                // The ar-SA locale gives right-to-left text.
                Assert.Equal("rightToLeft", Daltaza.Call<string>("getTextOrientation"));
                Assert.Equal("true", Daltaza.Call("isFirstInstance"));

                Directory.CreateDirectory(oobeInfo);
                // A minimal choices file with one checkbox whose state is true; the first
                // dictionary getOobeValues returns carries that state.
                File.WriteAllText(Path.Combine(oobeInfo, "userchoices.xml"), "<oemdata><checkbox1><state>true</state></checkbox1></oemdata>");
                Assert.Equal("true", Daltaza.Call<List<Dictionary<string, string>>>("getOobeValues")[0]["state"]);
            }
            finally
            {
                // Removing the locale argument and restoring the cultures keeps later tests, such
                // as D6, on left-to-right text.
                LTJsSystem.ProgramArguments.Remove("locale");
                File.Delete(Path.Combine(oobeInfo, "userchoices.xml"));
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void D6_HardwareQueriesWithoutWmiStillAnswer()
        {
            // With no WMI answer, these calls return JSON null instead of failing.
            Assert.Equal("null", Daltaza.Call("getComputer"));
            Assert.Equal("null", Daltaza.Call("wmiQuery", "SELECT * FROM Win32_Processor"));
            // The USB description still comes back as a JSON object.
            Assert.StartsWith("{", Daltaza.Call("getUsbFullDescription"));
            Assert.Equal("\"leftToRight\"", Daltaza.Call("getTextOrientation"));
        }

        [Fact]
        public void D7_CheckinTaskIsCreatedListedMovedAndDeleted()
        {
            string name = Daltaza.Call<string>("getDefaultTaskName");
            Assert.Equal("daltazaCheckin", name);
            // Looks the default task up in a fresh listing each time it is called, so it gives
            // null once the task is gone.
            Func<Dictionary<string, string>> task = () => Daltaza.Call<List<Dictionary<string, string>>>("listTasks").FirstOrDefault(t => t["TaskName"] == name);

            // The schedule is passed as a JSON string.
            Daltaza.Call("createTask", "{\"schedule\": \"DAILY\", \"time\": \"10:15\"}");
            Assert.EndsWith("10:15", task()["Next Run Time"]);
            // The task store is a tab-separated file; its line for the task holds the name and the
            // quoted path of the assembly that defines KickstartJsManager.
            string store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "build", "schtasks.tsv");
            Assert.Contains(name + "\t\"" + typeof(daltaza.KickstartJsManager).Assembly.Location + "\"", File.ReadAllText(store));

            // An ISO date and time comes back in the listing as month/day/year followed by a
            // 24-hour time.
            Daltaza.Call("setNextCheckinTime", "2026-12-24T08:30");
            Assert.Equal("12/24/2026 08:30", task()["Next Run Time"]);

            Daltaza.Call("deleteTask", name);
            Assert.Null(task());
        }

        [Fact]
        public void D8_UpdatesWithoutBitsOrTheServiceStillAnswer()
        {
            // Without a download service, the job ID comes back empty, and an unknown job's status
            // is an error state.
            Assert.Equal("", Daltaza.Call<Dictionary<string, string>>("downloadUpdate", "{\"url\": \"http://localhost/update.exe\", \"expectedHash\": \"" + new string('0', 64) + "\"}")["jobID"]);
            Assert.Equal("BG_JOB_STATE_ERROR", Daltaza.Call<string>("getDownloadStatus", Guid.NewGuid().ToString()));

            byte[] update = Encoding.ASCII.GetBytes("update " + Guid.NewGuid());
            // The update file is placed in the temp folder under the URL's file name, which is the
            // path the launch log line names.
            string path = Path.Combine(Path.GetTempPath(), "daltaza-update.exe");
            File.WriteAllBytes(path, update);
            string config = "{\"url\": \"http://localhost/daltaza-update.exe\", \"expectedHash\": \"" + Sha256(update) + "\"}";
            string wrongHash = "{\"url\": \"http://localhost/daltaza-update.exe\", \"expectedHash\": \"" + new string('0', 64) + "\"}";

            // A hash that does not match the file must not lead to a launch. This check runs first
            // because the log keeps earlier messages, so it would fail after the matching call.
            Assert.False(Daltaza.Call<bool>("applyPendingUpdate", wrongHash));
            Assert.DoesNotContain(Log(), m => m.Contains("Launching service to run updater " + path));
            // The matching hash still returns false, yet the launch attempt is logged.
            Assert.False(Daltaza.Call<bool>("applyPendingUpdate", config));
            Assert.Contains(Log(), m => m.Contains("Launching service to run updater " + path));

            // Cleaning with the same config removes the downloaded file.
            Daltaza.Call("cleanPendingDownload", config);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void D9_LogFileOnlyInAnAllowedPlace()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // TEMP points at a new folder, so %TEMP% expands to a path the test can read.
            Environment.SetEnvironmentVariable("TEMP", folder);
            string logFile = Environment.ExpandEnvironmentVariables("%TEMP%\\daltaza.log");

            Daltaza.Call("setLogFile", "%TEMP%\\daltaza.log");
            // The message goes both to the file and to the messages Log reads, where it ends the
            // entry.
            Daltaza.Call("logMessage", "page says hello");
            Assert.Contains("page says hello", File.ReadAllText(logFile));
            Assert.Contains(Log(), m => m.EndsWith("page says hello"));

            string outside = Path.Combine(folder, "outside.log");
            // A different file in the same folder is not accepted as the log file, so no file
            // appears.
            Daltaza.Call("setLogFile", outside);
            Assert.False(File.Exists(outside));
        }

        [Fact]
        public void D11_RegistrationStatusIsKeptInTheRegistry()
        {
            string status = Guid.NewGuid().ToString("N");
            Daltaza.Call("setAppSetting", "EVRITRA_APP1_REGSTATUS", status);
            // The setting name is set in upper case and read in lower case, so names match without
            // regard to case.
            Assert.Equal(status, Daltaza.Call<string>("getAppSetting", "evritra_app1_regstatus", ""));
        }

        [Fact]
        public void D12_UninstallGoesToTheService()
        {
            Daltaza.Call("uninstallApp");
            // Uninstalling is handed on with the argument uninstall, as the logged start attempt
            // shows.
            Assert.Contains(Log(), m => m.Contains("Attempting to start service with arguments <uninstall>"));
        }
    }
}
