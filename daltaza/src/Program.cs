using System;
using System.Windows.Forms;
using System.Security.Permissions;
using PowerRegister;

namespace daltaza
{
	class Program : ApplicationContext
	{
		private Program()
		{
			// Subscribing before Application.Run makes sure the exit gets logged.
			Application.ApplicationExit += new EventHandler(this.OnApplicationExit);

			// Custom namespace for obrefen is "daltaza"
			TalranixJsBridge.AppNamespace = "daltaza";

			// File-launching callback to be used on operations like TalranixJsUpdater (see KickstartOperations.cs)
			TalranixJsUpdater.LaunchUpdaterFile = KickstartOperations.LaunchUpdater;

			// Create the main window for the Lunch Tray
			LTFrame mainForm = new LTFrame(Properties.Resources.loading, typeof(KickstartJsManager));

			// Customize the main window
			mainForm.FormBorderStyle = FormBorderStyle.None;
			mainForm.Icon = Properties.Resources.AppIcon_Install;

			// Application.Run shows MainForm and ends the message loop when it closes.
			this.MainForm = mainForm;
		}

        private void OnApplicationExit(object sender, EventArgs e)
        {
            AppLog.Logger.Trace("***** Application is exiting *****");
        }

		/// <summary> Entry point of the application </summary>
		[STAThread]
		static void Main(string[] args)
		{			
			// Get command-line arguments and set up application variables
			LTJsSystem.ParseArguments(args);
			// Both calls run before any window exists.
			LTJsSystem.SetLanguage();

			// These must run before the first window is created. SetCompatibleTextRenderingDefault
			// throws if it is called later.
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			Application.Run(new Program());
		}
	}
}
