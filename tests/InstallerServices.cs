/*
 * Supplies view models under test with the installer's utilities. The constructor loads the sample
 * manifest into a PrinterDataUtility, then builds the items manager on the current thread's
 * dispatcher and the download utility from the loaded data, and the getters hand out these same
 * instances. The status, installation, discovery and content-container getters return null.
 */
using System;
using System.IO;
using System.Windows.Threading;
using UniversalInstaller;
using UniversalInstaller.Model.Utility;
using UniversalInstaller.ViewModel;

namespace Tests
{
    /// <summary>
    /// The installer's model utilities on the sample manifest, joined as the installer's manager
    /// joins them, for what runs under Mono (no WPF, PowerShell or WMI): the printer data, queue,
    /// items, state and download utilities.
    /// </summary>
    public class InstallerServices : IViewModelServices
    {
        /// <summary>
        /// Climbs four folders from the test binaries' folder to the installer sources, so it
        /// depends on that folder layout; if the build output moves, the constructor's load no
        /// longer finds the manifest.
        /// </summary>
        public static readonly string Manifest = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "UniversalInstaller", "src", "_Artifacts", "XUIManifest.xml");

        private PrinterDataUtility _printerDataUtility;
        private QueueUtility _queueUtility = new QueueUtility();
        private StateManager _stateManager = new StateManager();
        private PrinterItemsManager _printerItemsManager;
        private DownloadUtility _downloadUtility;

        public InstallerServices()
        {
            _printerDataUtility = new PrinterDataUtility(this);
            // Loaded before the other utilities are built, since the download utility takes this
            // instance and the items manager reaches it through this object.
            _printerDataUtility.InitializeFromFile(Manifest);
            _printerItemsManager = new PrinterItemsManager(this, Dispatcher.CurrentDispatcher);
            _downloadUtility = new DownloadUtility(_printerDataUtility);
        }

        public PrinterItemsManager GetPrinterItemsManager() { return _printerItemsManager; }
        public StatusUtility GetStatusUtility() { return null; }
        public PrinterDataUtility GetPrinterDataUtility() { return _printerDataUtility; }
        public StateManager GetStateManager() { return _stateManager; }
        public InstallationUtility GetInstallationUtility() { return null; }
        public DownloadUtility GetDownloadUtility() { return _downloadUtility; }
        public DiscoveryUtility GetDiscoveryUtility() { return null; }
        public QueueUtility GetQueueUtility() { return _queueUtility; }
        public IContentContainer GetContentContainer() { return null; }
    }
}
