using UniversalInstaller.ViewModel;

namespace UniversalInstaller
{
    /// <summary>
    /// Interface for MainWindow to communicate with the ViewModels.
    /// </summary>
    public interface IContentContainer
    {
        /// <summary>
        /// Called to set the main window content.
        /// </summary>
        void SetContent(View.IView content);

        /// <summary>
        /// Resets the main window size.
        /// </summary>
        void ResetContentSize();

        /// <summary>
        /// Called if a window wants the main window to close (ie Cancel button was clicked).
        /// </summary>
        void ProcessCloseRequest();
    }
}
