/*
 * Lists installation items bound to InstallationStatusVM and passes a clicked item's error button
 * to the view model. It reports itself as expanded, so the main window adds 55 pixels to its row.
 * ResetViewSize later shrinks the scroll viewer by the same amount.
 */
using System.Windows;
using System.Windows.Controls;
using UniversalInstaller.ViewModel;
using System.Windows.Media.Animation;
using UniversalInstaller.ViewModel.Data;
using UniversalInstaller.Model.Utility;

namespace UniversalInstaller.View
{
    /// <summary>
    /// Interaction logic for InstallationStatusUserControl.xaml
    /// </summary>
    public partial class InstallationStatusUserControl : UserControl, IView
    {
        InstallationStatusVM _viewModel;

        public InstallationStatusUserControl(InstallationStatusVM vm)
        {
            _viewModel = vm;
            InitializeComponent();
        }

        private void ErrorButtonClick(object sender, RoutedEventArgs e)
        {
            // Each item's button carries its InstallationItem as DataContext; a click whose
            // DataContext is not an item is ignored.
            InstallationItem installationItem = (sender as System.Windows.Controls.Button).DataContext as InstallationItem;
            if (installationItem == null)
                return;

            _viewModel.OnErrorButtonClick(installationItem);
        }


        #region IView
        public bool IsExpandedView()
        {
            return true;
	}

        public void ResetViewSize()
        {
            // If the ShrinkScrollViewer storyboard is present it performs the shrink; otherwise
            // the height drops directly by 55 to match the window's row animation, for example
            // from 255 to 200.
            Storyboard sb = this.Resources["ShrinkScrollViewer"] as Storyboard;
            if (sb != null)
            {
                sb.Begin();
            }
            else
            {
                this.ItemsScrollViewer.Height = this.ItemsScrollViewer.Height - 55;
            }
        }
        #endregion
    }
}
