namespace UniversalInstaller.ViewModel
{
    /// <summary>
    /// View Model classes can implement this interface so that they can be notified when the state
    /// of the app has changed.
    /// </summary>
    public interface IStateChangedListener
    {
        /// <summary>
        /// Receives the state the app has just entered.
        /// </summary>
        void OnStateChanged(StateManager.UniversalInstallerState newState);
    }
}
