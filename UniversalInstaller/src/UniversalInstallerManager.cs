using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Threading;
using UniversalInstaller.Model.Utility;
using UniversalInstaller.View;
using UniversalInstaller.ViewModel;
using UniversalInstaller.ViewModel.Data;
using static UniversalInstaller.ViewModel.StateManager;

namespace UniversalInstaller
{
    /// <summary>
    /// The main window's services and DataContext: owns the utilities, follows the state manager
    /// and shows each state's view with its view model.
    /// </summary>
    public class UniversalInstallerManager : IViewModelServices, IStateChangedListener, IPrinterSelectionChangedListener, INotifyPropertyChanged
    {
        /// <summary>
        /// The registration program, beside the installer.
        /// </summary>
        private const string REGISTRATION_PROGRAM = "daltaza.exe";

        private IContentContainer _contentContainer;
        private Dispatcher _dispatcher;
        private StateManager _stateManager = new StateManager();
        private PrinterDataUtility _printerDataUtility;
        private DownloadUtility _downloadUtility;
        private PrinterItemsManager _printerItemsManager;
        private QueueUtility _queueUtility;
        private StatusUtility _statusUtility;
        private InstallationUtility _installationUtility;
        private DiscoveryUtility _discoveryUtility;
        private Dictionary<UniversalInstallerState, Tuple<IView, IViewModel>> _screens = new Dictionary<UniversalInstallerState, Tuple<IView, IViewModel>>();
        private UniversalInstallerState _shownState;
        private Tuple<IView, IViewModel> _shownScreen;
        private Tuple<UniversalInstallerState, Tuple<IView, IViewModel>> _underAbout;
        private bool _isPrinterSelected = false;

        public UniversalInstallerManager(IContentContainer contentContainer, Dispatcher dispatcher)
        {
            _contentContainer = contentContainer;
            _dispatcher = dispatcher;
            _printerDataUtility = new PrinterDataUtility(this);
            _downloadUtility = new DownloadUtility(_printerDataUtility);
            _printerItemsManager = new PrinterItemsManager(this, dispatcher);
            _printerItemsManager.RegisterPrinterSelectionChangedListener(this);
            _stateManager.RegisterStateChangedListener(this);
        }

        /// <summary>
        /// Loads the printer manifest, starts the utilities and discovery, and shows the licence.
        /// False when the manifest can't be had.
        /// </summary>
        public bool Initialize()
        {
            if (!_downloadUtility.InitializePrinterDefinitions())
                return false;

            _queueUtility = new QueueUtility();
            _installationUtility = new InstallationUtility(this, _dispatcher);
            _statusUtility = new StatusUtility(this);
            _discoveryUtility = new DiscoveryUtility(_printerDataUtility, _printerItemsManager, _dispatcher);
            _discoveryUtility.PrinterDiscoveryComplete += (sender, e) => _dispatcher.BeginInvoke(new Action(ShowDiscoveryFailedIfNoPrinters));
            _stateManager.GoToState(UniversalInstallerState.EULA, true);
            return true;
        }

        public bool IsPrinterSelected
        {
            get { return _isPrinterSelected; }
            private set
            {
                if (_isPrinterSelected != value)
                {
                    _isPrinterSelected = value;
                    OnPropertyChanged("IsPrinterSelected");
                }
            }
        }

        /// <summary>
        /// Agree, OK and Install: the licence leads to printer selection, a selection to its
        /// installation, and a message's OK to the message's own next screen.
        /// </summary>
        public void NextState()
        {
            switch (_stateManager.GetCurrentState())
            {
                case UniversalInstallerState.EULA:
                    _stateManager.GoToState(UniversalInstallerState.PRINTER_SELECTION, true);
                    ShowDiscoveryFailedIfNoPrinters();
                    break;
                case UniversalInstallerState.PRINTER_SELECTION:
                case UniversalInstallerState.INSTALLATION_COMPLETE:
                    if (IsPrinterSelected)
                    {
                        _stateManager.GoToState(UniversalInstallerState.INSTALLING, true);
                        _shownScreen.Item2.Refresh();
                    }
                    break;
                case UniversalInstallerState.ERROR:
                case UniversalInstallerState.DUPLICATE_QUEUE:
                    _shownScreen.Item2.OnClose();
                    break;
                case UniversalInstallerState.ABOUT:
                    _stateManager.GoToPreviousState();
                    break;
            }
        }

        /// <summary>
        /// Previous from the summary leads to the printer list, not back into the finished run.
        /// </summary>
        public void PreviousState()
        {
            if (_stateManager.GetCurrentState() == UniversalInstallerState.INSTALLATION_COMPLETE)
                _stateManager.GoToState(UniversalInstallerState.PRINTER_SELECTION, true);
            else
                _stateManager.GoToPreviousState();
        }

        public void OnAbout()
        {
            if (_stateManager.GetCurrentState() != UniversalInstallerState.ABOUT)
                _stateManager.GoToState(UniversalInstallerState.ABOUT, false);
        }

        /// <summary>
        /// The program may end from the licence and the printer list; elsewhere the screen handles
        /// the close request itself (ProcessCloseRequest), and none is taken while installing.
        /// </summary>
        public bool OkToShutdown()
        {
            UniversalInstallerState state = _stateManager.GetCurrentState();
            return state == UniversalInstallerState.EULA || state == UniversalInstallerState.PRINTER_SELECTION || state == UniversalInstallerState.INSTALLATION_COMPLETE;
        }

        public void ProcessCloseRequest()
        {
            if (_shownScreen != null)
                _shownScreen.Item2.OnClose();
        }

        /// <summary>
        /// Stops discovery and installation and removes the downloads.
        /// </summary>
        public void ProcessShutdownRequest()
        {
            if (_discoveryUtility != null)
                _discoveryUtility.Dispose();
            if (_installationUtility != null)
                _installationUtility.Dispose();
            _downloadUtility.CleanUpAfterInstallation();
        }

        /// <summary>
        /// Starts the registration program for each printer installed in this run that offers
        /// electronic registration.
        /// </summary>
        public void LaunchElectronicRegistration()
        {
            foreach (PrinterItem printer in GetPrintersInstalledInThisRun().Where(p => p.IsElectronicRegistrationEnabled))
                LaunchRegistration("/model=\"" + printer.RegistrationModel + "\"");
        }

        /// <summary>
        /// Writes the printers installed in this run that offer PowerEngage registration to a JSON
        /// file and starts the registration program with it.
        /// </summary>
        public void GenerateJsonFileandLaunchPowerEngageForRegistration()
        {
            List<Dictionary<string, string>> printers = GetPrintersInstalledInThisRun().Where(p => p.IsPowerEngageRegistrationEnabled)
                .Select(p => new Dictionary<string, string>() { { "model", p.RegistrationModel }, { "queue", p.QueueName }, { "address", p.IpAddress } }).ToList();
            if (printers.Count == 0)
                return;

            string jsonFile = Path.Combine(Path.GetTempPath(), "PowerEngageRegistration.json");
            File.WriteAllText(jsonFile, new JavaScriptSerializer().Serialize(printers));
            LaunchRegistration("/printers=\"" + jsonFile + "\"");
        }

        // IStateChangedListener

        /// <summary>
        /// Shows the state's screen and refreshes it. About covers the screen it opens on, and
        /// going back shows that screen as it was. An installation run starts only from Install
        /// (NextState); the summary shows the rows of the run just made, without finished installs
        /// in the selection.
        /// </summary>
        public void OnStateChanged(UniversalInstallerState newState)
        {
            if (newState == UniversalInstallerState.ABOUT)
                _underAbout = Tuple.Create(_shownState, _shownScreen);
            bool backFromAbout = _shownState == UniversalInstallerState.ABOUT && _underAbout.Item1 == newState;
            Tuple<IView, IViewModel> screen = backFromAbout ? _underAbout.Item2 : GetScreen(newState);
            ((System.Windows.FrameworkElement)screen.Item1).DataContext = screen.Item2;
            _contentContainer.SetContent(screen.Item1);
            _shownState = newState;
            _shownScreen = screen;
            if (newState == UniversalInstallerState.INSTALLATION_COMPLETE)
                _printerItemsManager.UpdateSelectedPrinterItems();
            else if (!backFromAbout && newState != UniversalInstallerState.INSTALLING)
                screen.Item2.Refresh();
        }

        // IPrinterSelectionChangedListener

        public void OnPrinterSelectionChanged(ObservableCollection<PrinterItem> selectedPrinterItems)
        {
            IsPrinterSelected = selectedPrinterItems.Count > 0;
        }

        // IViewModelServices

        public PrinterItemsManager GetPrinterItemsManager() { return _printerItemsManager; }
        public StatusUtility GetStatusUtility() { return _statusUtility; }
        public PrinterDataUtility GetPrinterDataUtility() { return _printerDataUtility; }
        public StateManager GetStateManager() { return _stateManager; }
        public InstallationUtility GetInstallationUtility() { return _installationUtility; }
        public DownloadUtility GetDownloadUtility() { return _downloadUtility; }
        public DiscoveryUtility GetDiscoveryUtility() { return _discoveryUtility; }
        public QueueUtility GetQueueUtility() { return _queueUtility; }
        public IContentContainer GetContentContainer() { return _contentContainer; }

        /// <summary>
        /// Each state's view and view model. Screens that register with the utilities are made
        /// once; messages and manual selection are made for their state each time.
        /// </summary>
        private Tuple<IView, IViewModel> GetScreen(UniversalInstallerState state)
        {
            switch (state)
            {
                case UniversalInstallerState.MANUAL_SELECTION:
                case UniversalInstallerState.SEARCH_FAILED:
                case UniversalInstallerState.DISCOVERY_FAILED:
                    ManualSelectionVM manualSelectionVM = new ManualSelectionVM(this, state);
                    return Tuple.Create<IView, IViewModel>(new ManualSelectionUserControl(manualSelectionVM), manualSelectionVM);
                case UniversalInstallerState.ERROR:
                case UniversalInstallerState.DUPLICATE_QUEUE:
                    return Tuple.Create<IView, IViewModel>(new ErrorMessageUserControl(), new ErrorMessageVM(this, state));
            }

            if (state == UniversalInstallerState.INSTALLATION_COMPLETE)
                state = UniversalInstallerState.INSTALLING;
            if (!_screens.ContainsKey(state))
            {
                switch (state)
                {
                    case UniversalInstallerState.EULA:
                        _screens[state] = Tuple.Create<IView, IViewModel>(new EulaUserControl(), new EulaVM(this));
                        break;
                    case UniversalInstallerState.PRINTER_SELECTION:
                        PrinterSelectionVM printerSelectionVM = new PrinterSelectionVM(this);
                        _screens[state] = Tuple.Create<IView, IViewModel>(new PrinterSelectionUserControl(this, printerSelectionVM), printerSelectionVM);
                        break;
                    case UniversalInstallerState.QUEUE_DETAILS:
                        _screens[state] = Tuple.Create<IView, IViewModel>(new QueueDetailsUserControl(), new QueueDetailsVM(this));
                        break;
                    case UniversalInstallerState.INSTALLING:
                        InstallationStatusVM installationStatusVM = new InstallationStatusVM(this);
                        _screens[state] = Tuple.Create<IView, IViewModel>(new InstallationStatusUserControl(installationStatusVM), installationStatusVM);
                        break;
                    case UniversalInstallerState.ABOUT:
                        _screens[state] = Tuple.Create<IView, IViewModel>(new AboutUserControl(), new AboutVM(this));
                        break;
                }
            }
            return _screens[state];
        }

        /// <summary>
        /// Discovery found nothing: the user is offered to add the printer by hand.
        /// </summary>
        private void ShowDiscoveryFailedIfNoPrinters()
        {
            if (_stateManager.GetCurrentState() == UniversalInstallerState.PRINTER_SELECTION && !_discoveryUtility.IsDiscoveringPrinters && _printerItemsManager.GetPrinterItems().Count == 0)
                _stateManager.GoToState(UniversalInstallerState.DISCOVERY_FAILED, true);
        }

        private IEnumerable<PrinterItem> GetPrintersInstalledInThisRun()
        {
            List<InstallationItem> installed = (_installationUtility != null) ? _installationUtility.GetPrintersToInstall() : null;
            if (installed == null)
                return Enumerable.Empty<PrinterItem>();
            return installed.Where(i => i.InstallationState == InstallationItem.State.SUCCESSFULLY_COMPLETED).Select(i => i.PrinterItem);
        }

        private void LaunchRegistration(string arguments)
        {
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, REGISTRATION_PROGRAM);
            if (File.Exists(program))
                Process.Start(program, arguments);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
