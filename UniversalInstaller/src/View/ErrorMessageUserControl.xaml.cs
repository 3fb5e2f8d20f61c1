using System.Windows.Controls;

namespace UniversalInstaller.View
{
    /// <summary>
    /// The error and duplicate queue name screen (ErrorMessageVM); OK is the main window's button.
    /// </summary>
    public partial class ErrorMessageUserControl : UserControl, IView
    {
        public ErrorMessageUserControl()
        {
            InitializeComponent();
        }

        public bool IsExpandedView()
        {
            return false;
        }

        public void ResetViewSize() { }
    }
}
