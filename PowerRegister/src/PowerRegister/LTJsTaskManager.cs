/*
 * Creates, lists, changes and deletes Windows scheduled tasks by running schtasks with built
 * argument strings and reading its text output. Every operation goes through RunSchtasks, which
 * logs the command and any non-zero exit code. The constructor takes the program path from the
 * manager type's assembly, and that path is used for both the command a created task starts and
 * the default task name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace PowerRegister
{
    /// <summary>
    /// Scheduled check-ins through Windows' schtasks command.
    /// </summary>
    public class LTJsTaskManager
    {
        private LTFrame form;
        private WebBrowser browser;
        private string programPath; // the manager type's assembly, as LTFrame.ManagerType says

        public LTJsTaskManager(LTFrame form, WebBrowser browser)
        {
            this.form = form;
            this.browser = browser;
            // Read once here; CreateTask and GetDefaultTaskName both depend on it.
            programPath = form.ManagerType.Assembly.Location;
        }

        /// <summary>
        /// Creates (or replaces) a task that starts this program. Config: name (default task name),
        /// schedule (schtasks /SC, default DAILY), time (HH:mm, default 09:00), arguments.
        /// </summary>
        public void CreateTask(Dictionary<string, object> config)
        {
            string name = GetConfigValue(config, "name", GetDefaultTaskName());
            // The path is quoted so spaces in it survive. The trailing space left when there are
            // no arguments is trimmed below.
            string command = "\"" + programPath + "\" " + GetConfigValue(config, "arguments", "");
            // /F replaces an existing task of the same name. Inner quotes become \" so the whole
            // command fits inside /TR's own quotes. For example, C:\p\x.exe with no arguments
            // gives /TR "\"C:\p\x.exe\"".
            RunSchtasks(String.Format("/Create /F /TN \"{0}\" /TR \"{1}\" /SC {2} /ST {3}",
                name, command.Trim().Replace("\"", "\\\""), GetConfigValue(config, "schedule", "DAILY"), GetConfigValue(config, "time", "09:00")));
        }

        /// <summary>
        /// Lists the scheduled tasks, one dictionary a task keyed by schtasks' CSV column names.
        /// </summary>
        public List<Dictionary<string, string>> ListTasks()
        {
            List<Dictionary<string, string>> tasks = new List<Dictionary<string, string>>();
            // Blank lines are dropped. The first remaining line is taken as the CSV header.
            string[] lines = RunSchtasks("/Query /FO CSV").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
            {
                return tasks;
            }
            string[] header = SplitCsvLine(lines[0]);
            for (int i = 1; i < lines.Length; i++)
            {
                string[] fields = SplitCsvLine(lines[i]);
                // Lines equal to the header are skipped, so a repeated header never becomes a
                // task. Rows whose field count differs from the header's are also skipped.
                if (lines[i] == lines[0] || fields.Length != header.Length)
                {
                    continue;
                }
                Dictionary<string, string> task = new Dictionary<string, string>();
                for (int j = 0; j < header.Length; j++)
                {
                    task[header[j]] = fields[j];
                }
                tasks.Add(task);
            }
            return tasks;
        }

        public void DeleteTask(string name)
        {
            RunSchtasks(String.Format("/Delete /F /TN \"{0}\"", name));
        }

        /// <summary>
        /// The program's EXE name followed by "Checkin".
        /// </summary>
        public string GetDefaultTaskName()
        {
            return Path.GetFileNameWithoutExtension(programPath) + "Checkin";
        }

        /// <summary>
        /// Moves the default task's next run to the given local date and time (e.g. 2026-12-24T08:30).
        /// </summary>
        public void SetNextCheckinTime(string timestamp)
        {
            // Parsing uses the invariant culture and throws on text it can't read, before schtasks
            // is run.
            DateTime next = DateTime.Parse(timestamp, CultureInfo.InvariantCulture);
            // /SD takes month/day/year and /ST takes 24-hour hours:minutes, so 8:30 in the evening
            // becomes 20:30.
            RunSchtasks(String.Format("/Change /TN \"{0}\" /SD {1} /ST {2}", GetDefaultTaskName(),
                next.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), next.ToString("HH:mm", CultureInfo.InvariantCulture)));
        }

        private static string GetConfigValue(Dictionary<string, object> config, string key, string defaultValue)
        {
            object value;
            // A missing key and a null value both give the default. Other values are converted
            // with the invariant culture, so the number 9 becomes "9".
            return (config.TryGetValue(key, out value) && value != null) ? Convert.ToString(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        private static string[] SplitCsvLine(string line)
        {
            // The outer quotes are stripped and the line is split on "," between fields, so
            // "A","B" gives A and B.
            return line.Trim().Trim('"').Split(new string[] { "\",\"" }, StringSplitOptions.None);
        }

        private static string RunSchtasks(string arguments)
        {
            AppLog.Logger.Trace("Running schtasks {0}", arguments);
            ProcessStartInfo startInfo = new ProcessStartInfo("schtasks", arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // A failing exit code is only logged. The caller still gets whatever standard
                // output was produced, possibly empty.
                if (process.ExitCode != 0)
                {
                    AppLog.Logger.Trace("schtasks failed ({0}): {1}", process.ExitCode, error.Trim());
                }
                return output;
            }
        }
    }
}
