using System.Windows.Controls;

namespace UniversalInstaller.View
{
    /// <summary>
    /// The licence screen (EulaVM); Agree and Disagree are the main window's buttons.
    /// </summary>
    public partial class EulaUserControl : UserControl, IView
    {
        public EulaUserControl()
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
