/*
 * Registration requests from page script reach the app through this class, which is COM-visible so
 * that script can call its public methods. Each webview_ method logs a trace and hands the work to
 * a KickstartOperations instance built with the same form and browser. Arguments that arrive as
 * JSON text are first turned into string dictionaries.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using PowerRegister;

namespace daltaza
{
	[ComVisible(true), PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class KickstartJsManager : LTJsManager
	{
		/// <summary>
		/// Created once in the constructor and shared by every script-callable method below.
		/// </summary>
		KickstartOperations ksOps;

		public KickstartJsManager(LTFrame form, WebBrowser browser, TalranixJsBridge bridge) : base(form, browser, bridge)
		{
			//product registration operations
			this.ksOps = new KickstartOperations(form, browser);
		}
		

		#region JavaScript-callable methods

		/// <summary>
		/// Returns false when EMAL or SRNM is missing or empty, or when the record cannot be
		/// written, and true once the file is saved.
		/// </summary>
		public bool webview_submitofflineregistration(string record)
		{
			AppLog.Logger.Trace("JS called SubmitOfflineRegistration()");

			JavaScriptSerializer serializer = new JavaScriptSerializer();
			Dictionary<string, string> regFields = serializer.Deserialize<Dictionary<string, string>>(record);

			return ksOps.SubmitOfflineRegistration(regFields);
		}

		/// <summary>
		/// Returns null to script when no saved record file exists.
		/// </summary>
		public Dictionary<string, string> webview_getsavedregistration()
		{
			AppLog.Logger.Trace("JS called GetSavedRegistration()");
			return ksOps.ReadSavedRegistration();
		}

		public object webview_deletesavedregistration()
		{
			AppLog.Logger.Trace("JS called DeleteSavedRegistration()");
			ksOps.DeleteSavedRegistration();
			return null;
		}

		public override object webview_uninstallapp()
		{
			AppLog.Logger.Trace("JS called UninstallApp()");
			ksOps.UninstallApplication();
			return null;
		}

		// Generate MD5 checksum of registration fields for verification
		public string webview_getregchecksum(string regFieldJSON)
		{
			AppLog.Logger.Trace("JS called GetRegChecksum()");

			JavaScriptSerializer serializer = new JavaScriptSerializer();
			Dictionary<string, string> regFields = serializer.Deserialize<Dictionary<string, string>>(regFieldJSON);
			// Only checks that the keys exist, so empty values still produce a checksum here,
			// unlike the stricter check on submission.
			if (!regFields.ContainsKey("EMAL") || !regFields.ContainsKey("SRNM"))
			{
				AppLog.Logger.Trace("Required field(s) missing in GetRegChecksum()");
				return "";
			}

			return ksOps.GetRegChecksum(regFields);
		}
		#endregion
	}
}
