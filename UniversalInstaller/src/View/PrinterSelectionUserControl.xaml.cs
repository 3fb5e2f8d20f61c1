/*
 * Code-behind for the discovered-printers list. It binds the list to the view model's
 * DiscoveredPrinters and registers itself with the shared printer items manager as an
 * items-changed listener and a selection-changed listener. List selection is mirrored into each
 * PrinterItem's IsSelected and then pushed to the manager, search text goes to the manager as a
 * filter, and button clicks go to the view model. Manager callbacks come back to select, deselect
 * or scroll to items, and the end of discovery resets the list height on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Threading;
using UniversalInstaller.Model;
using UniversalInstaller.Model.Utility;
using UniversalInstaller.ViewModel;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.View
{
    public partial class PrinterSelectionUserControl : UserControl, IView, IPrinterItemsChangedListener, IPrinterSelectionChangedListener
    {
        private PrinterSelectionVM _viewModel = null;
        private PrinterItemsManager _printerItemsManager = null;

        /// <summary>
        /// Tracks whether the search box is open; both the storyboard toggle and the Return-key
        /// accelerator depend on it.
        /// </summary>
        private bool _isSearchOpen = false;

        public PrinterSelectionUserControl(IViewModelServices viewModelServices, PrinterSelectionVM viewModel)
        {
            InitializeComponent();

            this._viewModel = viewModel;
            this._printerItemsManager = viewModelServices.GetPrinterItemsManager();

            // Setup listeners.
            _printerItemsManager.RegisterPrinterItemsChangedListener(this);
            _printerItemsManager.RegisterPrinterSelectionChangedListener(this);

            // Initialize binding for the list box.
            DiscoveredPrintersList.DataContext = _viewModel.DiscoveredPrinters;

            // On discovery finish, grow list back to full.
            viewModelServices.GetDiscoveryUtility().PrinterDiscoveryComplete += new EventHandler(PrinterDiscoveryComplete);

            // Register search events
            this.SearchTextBox.Search += new RoutedEventHandler(SearchTextBox_Search);
        }

        // IView -------------------------------------------------------------

        public bool IsExpandedView()
        {
            return false;
        }

        public void ResetViewSize() { }

        // Private Methods ---------------------------------------------------

        private void SearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            string filter = this.SearchTextBox.Text;
            _printerItemsManager.FilterPrinterItems(filter);
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (_isSearchOpen && this.SearchTextBox.Text.Length > 0)
                {
                    // When the search box's timer is still running, filtering here makes the list
                    // match the current text before the accelerator is processed; the text is
                    // cleared afterward.
                    if (this.SearchTextBox.IsTimerRunning())
                    {
                        // Searchbox timer is running, filter the list right now.
                        _printerItemsManager.FilterPrinterItems(this.SearchTextBox.Text);
                    }

                    _printerItemsManager.ProcessSearchAccelerator(this.SearchTextBox.Text);
                    this.SearchTextBox.Text = "";

                }
            }
        }

        private void PrinterDiscoveryComplete(object sender, EventArgs e)
        {
            // BeginInvoke queues the resize on this control's dispatcher, so it runs on the UI
            // thread whichever thread raises the discovery event, and at ContextIdle, after
            // pending layout and render work.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate ()
            {
                DiscoveredPrintersList.MaxHeight = 384;
                DiscoveredPrintersList.Height = 384;

            }));
        }

        private void SearchButtonClick(object sender, RoutedEventArgs e)
        {
            // A missing storyboard resource only skips the animation. The flag and the box's
            // IsEnabled still flip, so the box cannot be typed into while closed.
            if (_isSearchOpen)
            {
                Storyboard searchStoryboard = this.Resources["CloseSearchStoryboard"] as Storyboard;
                if (searchStoryboard != null)
                    searchStoryboard.Begin();
                _isSearchOpen = false;
                this.SearchTextBox.IsEnabled = false;
            }
            else
            {
                Storyboard searchStoryboard = this.Resources["OpenSearchStoryboard"] as Storyboard;
                if (searchStoryboard != null)
                    searchStoryboard.Begin();
                _isSearchOpen = true;
                this.SearchTextBox.IsEnabled = true;
            }
        }

        //Printer Selection List Box
        private void DiscoveredPrintersList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ListBox selection is copied into each item's IsSelected, and then the manager is
            // told once, so it sees added and removed items together. SelectedItems changes made
            // in OnPrinterItemsChanged also pass through here.
            foreach (Object addedItem in e.AddedItems)
            {
                PrinterItem item = addedItem as PrinterItem;
                if (item != null)
                {
                    item.IsSelected = true;
                }
            }

            foreach (Object removedItem in e.RemovedItems)
            {
                PrinterItem item = removedItem as PrinterItem;
                if (item != null)
                {
                    item.IsSelected = false;
                }
            }

            _printerItemsManager.UpdateSelectedPrinterItems();
        }

        private void ManualInstallButtonClick(object sender, RoutedEventArgs e)
        {
            _viewModel.OnManualSelection();
        }

        private void EditQueueButtonClick(object sender, RoutedEventArgs e)
        {
            // The button sits in an item template, so its DataContext is the row's PrinterItem;
            // any other context makes the click do nothing.
            PrinterItem item = (sender as Button).DataContext as PrinterItem;
            if (item == null)
                return;

            _viewModel.OnEditQueue(item);
        }

        #region IPrinterItemsChangedListener
        //
        // IPrinterItemsChangedListener --------------------------------------
        //

        public void OnPrinterItemsChanged(PrinterItem item, PrinterItemsChangedReason reason)
        {
            // Adding to SelectedItems raises SelectionChanged, which sets IsSelected and notifies
            // the manager. After a filter change, an item still marked IsSelected is selected
            // again in the list, and a finished install drops the item from the selection. Other
            // reasons change nothing here.
            if (reason == PrinterItemsChangedReason.PRINTER_ADDED_MANUALLY)
            {
                DiscoveredPrintersList.SelectedItems.Add(item);
                DiscoveredPrintersList.ScrollIntoView(item);
            }
            else if ((reason == PrinterItemsChangedReason.FILTER_CHANGED) && (item.IsSelected))
                DiscoveredPrintersList.SelectedItems.Add(item);
            else if ((reason == PrinterItemsChangedReason.INSTALLATION_COMPLETE) && (DiscoveredPrintersList.SelectedItems.Contains(item)))
                DiscoveredPrintersList.SelectedItems.Remove(item);
        }

        public void OnPrinterSelectionChanged(ObservableCollection<PrinterItem> selectedPrinterItems)
        {
            // Scrolls to the last item in the collection; an empty collection leaves the scroll
            // position as it is.
            if (selectedPrinterItems.Count > 0)
                DiscoveredPrintersList.ScrollIntoView(selectedPrinterItems[selectedPrinterItems.Count - 1]);
        }

        #endregion
    }
}
