/*
 * Code-behind for a view where the user picks an item from a list of supported models and types
 * into an address text box. The constructor binds the list to the view model's SupportedModels.
 * The selection, OK and close handlers look up the control's own DataContext as a
 * ManualSelectionVM and forward to it, and they do nothing when it is another type. The other
 * handlers manage focus, the caret and an edit icon for the address box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using UniversalInstaller.Model.Utility;
using UniversalInstaller.ViewModel;

namespace UniversalInstaller.View
{
    public partial class ManualSelectionUserControl : UserControl, IView
    {
        public ManualSelectionUserControl(ManualSelectionVM viewModel)
        {
            InitializeComponent();
            if (viewModel != null)
                DriverSelectionListBox.DataContext = viewModel.SupportedModels;
        }

        #region IView

        public bool IsExpandedView()
        {
            return false;
        }

        public void ResetViewSize() { }

        //Driver Selection List Box
        private void DriverSelectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ManualSelectionVM viewModel = DataContext as ManualSelectionVM;
            if (viewModel == null)
                return;

            // Null is reported first, so a change that only removes items leaves the view model
            // with no selection. Then the Model of each added DeviceData is reported in order, and
            // items of other types are skipped.
            viewModel.OnPrinterSelectionChanged(null);
            foreach (object addedItem in e.AddedItems)
            {
                DeviceData driver = addedItem as DeviceData;
                if (driver != null)
                {
                    viewModel.OnPrinterSelectionChanged(driver.Model);
                }
            }
        }

        #endregion

        private void OnClose(object sender, System.Windows.RoutedEventArgs e)
        {
            ManualSelectionVM viewModel = DataContext as ManualSelectionVM;
            if (viewModel == null)
                return;

            viewModel.OnClose();
        }

        private void OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            ManualSelectionVM viewModel = DataContext as ManualSelectionVM;
            if (viewModel == null)
                return;

            viewModel.OnOk();
        }

        private void OnEditIcon_Click(object sender, RoutedEventArgs e)
        {
            IpOrHostName.Focus();
        }

        private void IpOrHostName_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Queued at ContextIdle so the focus call runs after the dispatcher's pending
                // layout and render work for the newly shown box, not inside the visibility change
                // itself.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate ()
                {
                    IpOrHostName.Focus();
                }));

            }
        }

        private void IpOrHostName_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Preview focus events fire as focus moves, so the edit icon is visible only while the
            // address box holds keyboard focus and hides again when it loses it.
            EditIcon.Visibility = Visibility.Visible;
        }

        private void IpOrHostName_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            EditIcon.Visibility = Visibility.Collapsed;
        }

        private void IpOrHostName_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IpOrHostName.CaretIndex = IpOrHostName.Text.Length; //Setting Focus on TextBox sets the cursor before the first char and causes inadequate display for the text
        }
    }
}
