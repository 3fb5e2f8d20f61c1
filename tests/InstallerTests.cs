/*
 * Checks the installer's model and view-model code against the sample manifest. xUnit makes a new
 * class instance for each test, so each gets fresh services and an empty list of recorded states.
 * Tests build PrinterItems from manifest definitions and check queue naming, manifest lookups,
 * selection statuses, filtering, driver download, the state stack and the queue details screen;
 * the class also listens to the state manager so the stack test can compare the notified states.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Linq;
using UniversalInstaller.Model.Data;
using UniversalInstaller.Model.Utility;
using UniversalInstaller.ViewModel;
using UniversalInstaller.ViewModel.Data;
using Xunit;
using static CommInterop.PrintingDeviceClr;
using static UniversalInstaller.ViewModel.StateManager;

namespace Tests
{
    /// <summary>
    /// The installer's start and model rules (U1–U4 of shared/JOBS.md) on the sample manifest,
    /// under Mono.
    /// </summary>
    public class InstallerTests : IStateChangedListener
    {
        private InstallerServices services = new InstallerServices();
        private List<UniversalInstallerState> states = new List<UniversalInstallerState>();

        /// <summary>
        /// Records every state the manager announces, in order.
        /// </summary>
        void IStateChangedListener.OnStateChanged(UniversalInstallerState newState)
        {
            states.Add(newState);
        }

        /// <summary>
        /// Builds a printer as an SNMP discovery would report it, with its manifest definition
        /// looked up by model name alone, without a sysObjectId.
        /// </summary>
        private PrinterItem Printer(string name, string ipAddress, string model = "Obrefen Sample 100")
        {
            XElement definition = services.GetPrinterDataUtility().GetPrinterDefinitionForModel(null, model);
            return new PrinterItem(new DiscoveredPrinter { DiscoveredName = name, IpAddress = ipAddress, DiscoveryMethod = DiscoveryTypesClr.DISCOVER_SNMP }, definition);
        }

        [Fact]
        public void StartupUriFindsTheMainWindowsPageAndEachButtonHasItsText()
        {
            // Two folders up from the manifest is the installer's src folder, which holds the XAML
            // sources.
            string source = Path.GetDirectoryName(Path.GetDirectoryName(InstallerServices.Manifest));
            string startupUri = XDocument.Load(Path.Combine(source, "UniversalInstallerApp.xaml")).Root.Attribute("StartupUri").Value;
            using (ResourceReader pages = new ResourceReader(typeof(StateManager).Assembly.GetManifestResourceStream("UniversalInstaller.g.resources")))
            {
                // WPF stores compiled pages in the g.resources stream under lower-case .baml keys,
                // so the StartupUri is converted the same way before the lookup.
                Assert.Contains(Path.ChangeExtension(startupUri, ".baml").ToLowerInvariant(), pages.Cast<DictionaryEntry>().Select(page => (string)page.Key));
            }

            XNamespace presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            List<XElement> buttons = XDocument.Load(Path.Combine(source, "UniversalInstallerMainWindow.xaml")).Descendants(presentation + "Button").ToList();
            // Adding or removing a button in the main window's XAML must change this count.
            Assert.Equal(7, buttons.Count);
            foreach (XElement button in buttons)
            {
                string content = (string)button.Attribute("Content") ?? "";
                Assert.StartsWith("{x:Static tr:TextResources.IDS_", content);
                // Splits a value such as {x:Static tr:TextResources.IDS_X} at its dot and drops
                // the brace, giving the key IDS_X, whose text must be non-empty.
                Assert.NotEmpty(UniversalInstaller.TextResources.TextResources.ResourceManager.GetString(content.Split('.')[1].TrimEnd('}')));
            }
        }

        [Fact]
        public void QueueNamesAreMadeUniqueWithACounter()
        {
            QueueUtility queues = services.GetQueueUtility();
            PrinterItem lobby = Printer("Lobby", "10.0.0.5");
            ObservableCollection<PrinterItem> selected = new ObservableCollection<PrinterItem>() { lobby };

            lobby.QueueName = "lobby ps";
            // The existing 'lobby ps' takes the base name despite its case, so the counter starts
            // at -2.
            Assert.Equal("Lobby PS-2", queues.CreateUniqueQueueName("Lobby", "Obrefen Sample 100", PrinterOptions.PDL.PS, selected));
            lobby.QueueName = "Lobby PS-2";
            selected.Add(Printer("Hall", "10.0.0.6"));
            selected[1].QueueName = "Lobby PS";
            // With Lobby PS and Lobby PS-2 both taken, the next free counter is 3.
            Assert.Equal("Lobby PS-3", queues.CreateUniqueQueueName("Lobby", "Obrefen Sample 100", PrinterOptions.PDL.PS, selected));
            // An empty location falls back to the model name followed by the PDL.
            Assert.Equal("Obrefen Sample 100 PCL6", queues.CreateUniqueQueueName("", "Obrefen Sample 100", PrinterOptions.PDL.PCL6, selected));
            // For XPS the expected name is the bare location with no PDL suffix.
            Assert.Equal("Lobby", queues.CreateUniqueQueueName("Lobby", "Obrefen Sample 100", PrinterOptions.PDL.XPS, selected));
        }

        [Fact]
        public void ManifestLookupsBySysObjectIdPrefixThenExactThenPartialModelName()
        {
            PrinterDataUtility data = services.GetPrinterDataUtility();
            // The sysObjectId picks the second model's definition although the given name matches
            // the first, so the prefix is tried before the name.
            Assert.Equal("Obrefen Sample 100 Plus", data.GetPrinterDefinitionForModel("1.3.6.1.4.1.99999.1.101.7", "Obrefen Sample 100").Element("Name").Value);
            Assert.Equal("Obrefen Sample 100 Plus", data.GetPrinterDefinitionForModel("1.3.6.1.4.1.12345", "Obrefen Sample 100 Plus").Element("Name").Value);
            // A name that merely contains a manifest model's name still finds it; an unknown name
            // gives null.
            Assert.Equal("Obrefen Sample 100", data.GetPrinterDefinitionForModel(null, "Obrefen Sample 100 MFP").Element("Name").Value);
            Assert.Null(data.GetPrinterDefinitionForModel(null, "Other 9"));
            // Support is decided by sysObjectId: one under a manifest prefix passes, an unrelated
            // one does not.
            Assert.True(data.CheckSupportedPrinterModels("1.3.6.1.4.1.99999.1.100.2"));
            Assert.False(data.CheckSupportedPrinterModels("1.3.6.1.4.1.12345"));
        }

        [Fact]
        public void SelectionMovesOnlyInstallableStatuses()
        {
            PrinterItem printer = Printer("Lobby", "10.0.0.5");
            printer.IsSelected = true;
            // Selecting moves NOT_INSTALLED to READY_TO_INSTALL, and deselecting moves it back.
            Assert.Equal(PrinterItem.PrinterItemStatus.READY_TO_INSTALL, printer.Status);
            printer.IsSelected = false;
            Assert.Equal(PrinterItem.PrinterItemStatus.NOT_INSTALLED, printer.Status);

            printer.Status = PrinterItem.PrinterItemStatus.UPDATES_AVAILABLE;
            printer.IsSelected = true;
            Assert.Equal(PrinterItem.PrinterItemStatus.READY_TO_UPDATE, printer.Status);

            PrinterItem installed = Printer("Hall", "10.0.0.6");
            installed.Status = PrinterItem.PrinterItemStatus.PREVIOUSLY_INSTALLED;
            installed.IsSelected = true;
            // A previously installed printer keeps its status when selected.
            Assert.Equal(PrinterItem.PrinterItemStatus.PREVIOUSLY_INSTALLED, installed.Status);
        }

        [Fact]
        public void FilterSearchAcceleratorAndFinishedInstallsInTheItemsManager()
        {
            PrinterItemsManager items = services.GetPrinterItemsManager();
            PrinterItem lobby = Printer("Lobby", "10.0.0.5");
            PrinterItem hall = Printer("Hall", "10.0.0.6", "Obrefen Sample 100 Plus");
            PrinterItem old = Printer("Old", "10.0.0.7");
            old.Status = PrinterItem.PrinterItemStatus.PREVIOUSLY_INSTALLED;
            items.AddDiscoveredPrinter(lobby);
            items.AddDiscoveredPrinter(hall);
            items.AddDiscoveredPrinter(old);
            // Four printers are added, yet the unfiltered list is expected to hold three.
            items.AddDiscoveredPrinter(Printer("Lobby", "10.0.0.9"));

            // Matches 'plus' in the model name regardless of case.
            items.FilterPrinterItems("plus");
            Assert.Equal(new[] { hall }, items.GetPrinterItems());
            items.FilterPrinterItems("");
            Assert.Equal(3, items.GetPrinterItems().Count);

            // The accelerator selects by address; 'old' names the previously installed printer,
            // which stays unselected.
            items.ProcessSearchAccelerator("10.0.0.5");
            items.ProcessSearchAccelerator("old");
            Assert.Equal(new[] { lobby }, items.GetSelectedPrinterItems());
            Assert.False(old.IsSelected);

            lobby.Status = PrinterItem.PrinterItemStatus.INSTALL_COMPLETE;
            // Once a printer's install is complete, updating the selection deselects it and drops
            // it from the selected list.
            items.UpdateSelectedPrinterItems();
            Assert.False(lobby.IsSelected);
            Assert.Empty(items.GetSelectedPrinterItems());
        }

        [Fact]
        public void DriverThatCannotBeDownloadedIsNotGivenToTheInstall()
        {
            PrinterItem lobby = Printer("Lobby", "10.0.0.5");
            string driverPath = null;
            Assert.True(services.GetDownloadUtility().NeedToInstallDriver(lobby));
            // The test expects GetDriver to report failure and leave the ref path null, so no path
            // reaches the installation.
            Assert.False(services.GetDownloadUtility().GetDriver(new InstallationItem(lobby), ref driverPath));
            Assert.Null(driverPath);
        }

        [Fact]
        public void StateStackGoesBackUntilItWasCleared()
        {
            StateManager manager = services.GetStateManager();
            manager.RegisterStateChangedListener(this);
            // Clearing starts a new stack; ABOUT goes on top of it, and going back returns to
            // PRINTER_SELECTION and announces it again.
            manager.GoToState(UniversalInstallerState.PRINTER_SELECTION, true);
            manager.GoToState(UniversalInstallerState.ABOUT, false);
            manager.GoToPreviousState();
            Assert.Equal(UniversalInstallerState.PRINTER_SELECTION, manager.GetCurrentState());

            manager.GoToState(UniversalInstallerState.QUEUE_DETAILS, true);
            // QUEUE_DETAILS was entered with clearStack, so it is alone on the stack, and going
            // back neither moves nor notifies.
            manager.GoToPreviousState();
            Assert.Equal(UniversalInstallerState.QUEUE_DETAILS, manager.GetCurrentState());
            // Four notifications: two entries, the return and the cleared entry; the refused back
            // step adds none.
            Assert.Equal(new[] { UniversalInstallerState.PRINTER_SELECTION, UniversalInstallerState.ABOUT, UniversalInstallerState.PRINTER_SELECTION, UniversalInstallerState.QUEUE_DETAILS }, states.ToArray());
        }

        [Fact]
        public void QueueDetailsRefuseAUsedNameAndFollowThePdlUntilEdited()
        {
            PrinterItemsManager items = services.GetPrinterItemsManager();
            PrinterItem lobby = Printer("Lobby", "10.0.0.5");
            PrinterItem hall = Printer("Hall", "10.0.0.6");
            lobby.QueueName = "Lobby PCL6";
            hall.QueueName = "Hall PCL6";
            items.AddDiscoveredPrinter(lobby);
            items.AddDiscoveredPrinter(hall);
            items.ProcessSearchAccelerator("Lobby");
            items.ProcessSearchAccelerator("Hall");
            items.SetPrinterItemToEdit(lobby);

            QueueDetailsVM details = new QueueDetailsVM(services);
            details.Refresh();
            details.SelectedPDL = PrinterOptions.PDL.PS;
            // Until the name is edited, a PDL change rebuilds it from location and PDL, giving
            // Lobby PS here.
            details.OnPDLChange();
            Assert.Equal("Lobby PS", details.QueueName);

            details.QueueName = "hall pcl6";
            details.OnUserEditedQueueName(true);
            // Hall's queue name, in another case, is taken: OK goes to DUPLICATE_QUEUE and Lobby
            // keeps its old name.
            details.OnOk();
            Assert.Equal(UniversalInstallerState.DUPLICATE_QUEUE, services.GetStateManager().GetCurrentState());
            Assert.Equal("Lobby PCL6", lobby.QueueName);

            details.Refresh();
            details.QueueName = "Front desk";
            // 'Front desk' is expected to survive this PDL change and be saved with PS as Lobby's
            // language on OK, which returns to PRINTER_SELECTION.
            details.OnPDLChange();
            details.OnOk();
            Assert.Equal("Front desk", lobby.QueueName);
            Assert.Equal(PrinterOptions.PDL.PS, lobby.PrinterOptions.SelectedPDL);
            Assert.Equal(UniversalInstallerState.PRINTER_SELECTION, services.GetStateManager().GetCurrentState());

            // The language radios call OnPDLChange as soon as SelectedPDL changes: the typed name
            // survives opening the details after another printer's.
            details.PropertyChanged += (sender, e) => { if (e.PropertyName == "SelectedPDL") details.OnPDLChange(); };
            // Refreshing for Hall and closing without OK, then refreshing for Lobby, must show
            // Lobby's saved name again.
            items.SetPrinterItemToEdit(hall);
            details.Refresh();
            details.OnClose();
            items.SetPrinterItemToEdit(lobby);
            details.Refresh();
            Assert.Equal("Front desk", details.QueueName);
        }
    }
}
