/*
 * Asks a Windows service to do privileged work by starting it with command arguments, either
 * "uninstall" or "update-app" followed by a file path. RunService logs each step and reports any
 * exception as false. True only means that Start returned without error, not that the service
 * finished its task.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Security.Cryptography;
using PowerRegister;

namespace daltaza
{
	class ServiceHelper
	{
		static string SERVICE_NAME = "ObrefenProdRegManager";

		public static bool UpdateOOBEFiles(string checkbox2)
		{
			if (checkbox2 != "true") { checkbox2 = "false"; }
			return false;
		}

		public static void UninstallApp()
		{
			string[] serviceArgs = { "uninstall" };
			RunService(serviceArgs);
		}

		public static bool LaunchUpdater(string filePath)
		{
			AppLog.Logger.Trace("Launching service to run updater {0}", filePath);
			// The service receives these as its start arguments, in this order.
			string[] serviceArgs = { "update-app", filePath };
			return RunService(serviceArgs);
		}

		// Run the service and return results
		private static bool RunService(string[] serviceArgs)
		{
			try
			{
				AppLog.Logger.Trace("Getting an instance of service {0}", SERVICE_NAME);
				using ServiceController svcCntrl = new ServiceController(SERVICE_NAME);

				AppLog.Logger.Trace("Attempting to start service with arguments <{0}>",
					string.Join(",", serviceArgs)
				);

				// Start throws if the service is missing or already running; the catch below then
				// returns false.
				svcCntrl.Start(serviceArgs);
				// Status is read right after Start returns and may still show a pending state.
				AppLog.Logger.Trace("Service was started with status {0}",
					svcCntrl.Status.ToString()
				);

				return true;
			}
			catch (Exception ex)
			{
				AppLog.Logger.Trace("Caught exception starting service: {0}",
					ex.Message
				);
			}

			return false;
		}
	}
}
