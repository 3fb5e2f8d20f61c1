using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Bits;

namespace PowerRegister
{
    /// <summary>
    /// Downloads an update in the background through BITS and hands the downloaded file to the
    /// program's LaunchUpdaterFile once its SHA-256 equals the expected hash.
    /// </summary>
    public class TalranixJsUpdater
    {
        /// <summary>
        /// Set by the program: starts the updater for {"filename": path}; true when started.
        /// </summary>
        public static Func<Dictionary<string, string>, bool> LaunchUpdaterFile;

        private Form form;
        private WebBrowser browser;

        public TalranixJsUpdater(Form form, WebBrowser browser)
        {
            this.form = form;
            this.browser = browser;
        }

        /// <summary>
        /// Config: url, expectedHash (64 hex SHA-256). Returns {"jobID": guid}, "" on error.
        /// </summary>
        public Dictionary<string, string> DownloadUpdate(Dictionary<string, string> config)
        {
            string jobID = "";
            try
            {
                if (config["expectedHash"].Length != 64)
                {
                    throw new ArgumentException("expectedHash is not a SHA-256 hash");
                }
                string localPath = GetLocalPath(config);
                IBackgroundCopyManager manager = (IBackgroundCopyManager)new BackgroundCopyManager();
                Guid id;
                IBackgroundCopyJob job;
                manager.CreateJob("Update " + Path.GetFileName(localPath), BG_JOB_TYPE.BG_JOB_TYPE_DOWNLOAD, out id, out job);
                job.AddFile(config["url"], localPath);
                job.Resume();
                jobID = id.ToString();
                AppLog.Logger.Trace("Started download job {0} for {1}", jobID, config["url"]);
            }
            catch (Exception e)
            {
                AppLog.Logger.Trace("Unable to start download: {0}", e.Message);
            }
            return new Dictionary<string, string>() { { "jobID", jobID } };
        }

        /// <summary>
        /// The job's state (e.g. BG_JOB_STATE_TRANSFERRING); a transferred job is completed so that
        /// its file is in place. "BG_JOB_STATE_ERROR" when the job can't be read.
        /// </summary>
        public string GetDownloadStatus(Guid jobID)
        {
            try
            {
                IBackgroundCopyManager manager = (IBackgroundCopyManager)new BackgroundCopyManager();
                IBackgroundCopyJob job;
                BG_JOB_STATE state;
                manager.GetJob(ref jobID, out job);
                job.GetState(out state);
                if (state == BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED)
                {
                    job.Complete();
                    state = BG_JOB_STATE.BG_JOB_STATE_ACKNOWLEDGED;
                }
                return state.ToString();
            }
            catch (Exception e)
            {
                AppLog.Logger.Trace("Unable to read download job {0}: {1}", jobID, e.Message);
            }
            return BG_JOB_STATE.BG_JOB_STATE_ERROR.ToString();
        }

        public void CleanPendingDownload(Dictionary<string, string> config)
        {
            string path = GetLocalPath(config);
            if (File.Exists(path))
            {
                File.Delete(path);
                AppLog.Logger.Trace("Deleted pending download {0}", path);
            }
        }

        /// <summary>
        /// Launches the downloaded file when its SHA-256 equals expectedHash.
        /// </summary>
        public bool ApplyPendingUpdate(Dictionary<string, string> config)
        {
            string path = GetLocalPath(config);
            if (!File.Exists(path))
            {
                AppLog.Logger.Trace("No pending download at {0}", path);
                return false;
            }
            string hash;
            using (SHA256 sha = SHA256.Create())
            using (FileStream file = File.OpenRead(path))
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in sha.ComputeHash(file))
                {
                    sb.Append(b.ToString("x2"));
                }
                hash = sb.ToString();
            }
            if (!String.Equals(hash, config["expectedHash"], StringComparison.OrdinalIgnoreCase))
            {
                AppLog.Logger.Trace("Hash of {0} is {1}, not the expected {2}", path, hash, config["expectedHash"]);
                return false;
            }
            return LaunchUpdaterFile(new Dictionary<string, string>() { { "filename", path } });
        }

        /// <summary>
        /// Where the update named by config["url"] is downloaded to.
        /// </summary>
        private static string GetLocalPath(Dictionary<string, string> config)
        {
            return Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(config["url"]).LocalPath));
        }
    }
}
