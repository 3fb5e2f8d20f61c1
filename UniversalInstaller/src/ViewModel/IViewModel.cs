namespace UniversalInstaller.ViewModel
{
    /// <summary>
    /// View Models should implement this interface.
    /// </summary>
    public interface IViewModel
    {
        /// <summary>
        /// When a transition to this view model happens, this function gets called.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Called when the window is closed.
        /// </summary>
        void OnClose();
    }
}
