namespace UniversalInstaller.View
{
    /// <summary>
    /// Views should implement this interface.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Returns true if the view opens in an expanded state.
        /// </summary>
        bool IsExpandedView();

        /// <summary>
        /// Sets the width and height of the control back to the original.
        /// </summary>
        void ResetViewSize();
    }
}
