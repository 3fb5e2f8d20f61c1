/*
 * Holds the progress of one printer's installation: a State for the stage it is in and a Status
 * for each of its three parts (desktop app, driver, queue). Each of these four setters raises
 * PropertyChanged with the property's name so bound views refresh; InstalledDriver and
 * CreatedQueue raise no notification.
 */
using System.ComponentModel;

namespace UniversalInstaller.ViewModel.Data
{
    /// <summary>
    /// One printer being installed: how far it has got and how each of its parts went.
    /// </summary>
    public class InstallationItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Declared from WAITING through the three per-part stages to the two end values.
        /// </summary>
        public enum State
        {
            WAITING,
            INSTALLING_DESKTOP_APP,
            INSTALLING_DRIVER,
            INSTALLING_QUEUE,
            SUCCESSFULLY_COMPLETED,
            COMPLETED_WITH_ERRORS,
        }

        public enum Status
        {
            SUCCESS,
            FAILURE,
            INSTALLATION_NOT_NECESSARY,
        }

        private State _installationState = State.WAITING;
        /// <summary>
        /// The three statuses start at SUCCESS, the enum's zero value, until a setter changes them.
        /// </summary>
        private Status _desktopAppStatus;
        private Status _driverStatus;
        private Status _queueStatus;

        public InstallationItem(PrinterItem printerItem)
        {
            PrinterItem = printerItem;
        }

        public PrinterItem PrinterItem { get; private set; }

        public State InstallationState
        {
            get { return _installationState; }
            set { _installationState = value; OnPropertyChanged("InstallationState"); }
        }

        public Status DesktopAppStatus
        {
            get { return _desktopAppStatus; }
            set { _desktopAppStatus = value; OnPropertyChanged("DesktopAppStatus"); }
        }

        public Status DriverStatus
        {
            get { return _driverStatus; }
            set { _driverStatus = value; OnPropertyChanged("DriverStatus"); }
        }

        public Status QueueStatus
        {
            get { return _queueStatus; }
            set { _queueStatus = value; OnPropertyChanged("QueueStatus"); }
        }

        public string InstalledDriver { get; set; }

        public string CreatedQueue { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // leave the call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
