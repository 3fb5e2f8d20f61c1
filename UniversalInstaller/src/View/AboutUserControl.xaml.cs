/*
 * Shows the About panel and gives keyboard focus to its Title element once it loads. It reports
 * itself as not expanded, so SetContent leaves the row height unchanged, and its ResetViewSize
 * does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using UniversalInstaller.ViewModel;

namespace UniversalInstaller.View
{
    public partial class AboutUserControl : UserControl, IView

    {
        public AboutUserControl()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(AboutUserControl_Loaded);
        }

        private void AboutUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Title.Focus();
        }

        public bool IsExpandedView()
        {
            return false;
        }

        public void ResetViewSize()
        {
        }
    }
}
