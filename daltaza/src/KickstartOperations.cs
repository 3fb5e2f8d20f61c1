/*
 * Stores one offline registration record as JSON in a file, and can read it back or delete it.
 * Every file call rebuilds the path from the APP_MFGR and APP_PROD settings, so saving, reading
 * and deleting all use the same file. It also derives an MD5 hex checksum from EMAL and SRNM, and
 * passes uninstall and updater requests to ServiceHelper.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PowerRegister;

namespace daltaza
{
	class KickstartOperations
	{
		LTFrame form;
		WebBrowser browser;

		public KickstartOperations(LTFrame form, WebBrowser browser)
		{
			this.form = form;
			this.browser = browser;
		}

		/// <summary>
		/// Any existing record is overwritten; write errors are logged and turned into false rather
		/// than thrown.
		/// </summary>
		public bool SubmitOfflineRegistration(Dictionary<string, string> regFields)
		{
			if (!CheckOfflineRegistration(regFields))
			{
				AppLog.Logger.Trace("Offline registration is missing EMAL or SRNM");
				return false;
			}

			try
			{
				File.WriteAllText(GetSavedRegistrationPath(), new JavaScriptSerializer().Serialize(regFields));
				return true;
			}
			catch (Exception ex)
			{
				AppLog.Logger.Trace("Unable to save offline registration: {0}", ex.Message);
			}
			return false;
		}

		public Dictionary<string, string> ReadSavedRegistration()
		{
			string path = GetSavedRegistrationPath();
			if (!File.Exists(path)) return null;
			// Errors from reading or parsing the file are not caught and reach the caller.
			return new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
		}

		public void DeleteSavedRegistration()
		{
			// File.Delete does not throw when the file is already absent, so calling this twice is
			// harmless.
			File.Delete(GetSavedRegistrationPath());
		}

		private string GetSavedRegistrationPath()
		{
			return GetOfflineRegistrationPath(ConfigurationManager.AppSettings["APP_MFGR"], ConfigurationManager.AppSettings["APP_PROD"]);
		}

		public void UninstallApplication()
		{
			ServiceHelper.UninstallApp();
		}

		public string GetRegChecksum(Dictionary<string, string> regFields)
		{
			if (!regFields.ContainsKey("EMAL") || !regFields.ContainsKey("SRNM"))
			{
				return "";
			}

			string secretKey = "REG_SECRET_KEY_PLACEHOLDER";
			string regKey = string.Format("{0}|{1}|{2}", secretKey, regFields["EMAL"].ToUpperInvariant(), regFields["SRNM"].ToUpperInvariant());
			MD5 md5 = MD5.Create();
			// ASCII encoding turns each non-ASCII character into '?', so such characters all hash
			// alike.
			byte[] data = ASCIIEncoding.ASCII.GetBytes(regKey);
			byte[] results = md5.ComputeHash(data);

			StringBuilder sb = new StringBuilder();
			// MD5 yields 16 bytes, written as 32 lowercase hex characters; for example, byte 0x0A
			// becomes "0a".
			for(int i = 0; i < results.Length; i++)
			{
				sb.Append(results[i].ToString("x2"));
			}

			string chksum = sb.ToString();
			AppLog.Logger.Trace("Registration checksum is {0}", chksum);
			return chksum;
		}

		private bool CheckOfflineRegistration(Dictionary<string, string> regFields)
		{
			string value;
			// False for a null dictionary, a missing key, or a null or empty value; value is
			// reused for both lookups.
			return regFields != null
				&& regFields.TryGetValue("EMAL", out value) && !String.IsNullOrEmpty(value)
				&& regFields.TryGetValue("SRNM", out value) && !String.IsNullOrEmpty(value);
		}

		private string GetOfflineRegistrationPath(string mfgr, string prod)
		{
			string path = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				"Aviata\\PowerRegister\\" + mfgr
			);

			// CreateDirectory also creates any missing parent folders, so the first save works on
			// a clean machine.
			if (!Directory.Exists(path)) Directory.CreateDirectory(path);

			// For example, a product setting of "X" gives "X_offlinereg.dat" inside the
			// manufacturer folder.
			return Path.Combine(path, prod + "_offlinereg.dat");
		}


		/* -----------------   TalranixJsUpdater Methods  ---------------- */
		public static bool LaunchUpdater(Dictionary<string, string> updateInfo)
		{
			// Program assigns this as the updater callback; a missing "filename" key throws
			// KeyNotFoundException.
			return ServiceHelper.LaunchUpdater(updateInfo["filename"]);
		}
	}
}
