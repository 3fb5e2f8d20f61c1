/*
 * Code-behind for a queue details view. Its OK, close and PDL radio button events are forwarded to
 * the control's DataContext as a QueueDetailsVM and do nothing when it is another type. It also
 * tracks keyboard focus on the queue name box, so only text changes made while the box is focused
 * count as user edits, and it shows an edit icon during that focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using UniversalInstaller.ViewModel;

namespace UniversalInstaller.View
{
    public partial class QueueDetailsUserControl : UserControl, IView
    {
        private Boolean _queueNameTextBoxHasFocus = false;

        public QueueDetailsUserControl()
        {
            InitializeComponent();
        }

        // IView

        public bool IsExpandedView()
        {
            return false;
        }

        public void ResetViewSize() { }

        //
        // Private methods
        //
        private void OnClose(object sender, global::System.Windows.RoutedEventArgs e)
        {
            QueueDetailsVM viewModel = DataContext as QueueDetailsVM;
            if (viewModel == null)
                return;

            viewModel.OnClose();
        }

        private void OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            QueueDetailsVM viewModel = DataContext as QueueDetailsVM;
            if (viewModel == null)
                return;

            viewModel.OnOk();
        }

        private void PDLRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            QueueDetailsVM viewModel = DataContext as QueueDetailsVM;
            if (viewModel == null)
                return;
            viewModel.OnPDLChange();
        }

        private void QueueName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text changes made while the box lacks focus, such as text set from code, are not
            // reported; only changes made with the box focused call OnUserEditedQueueName.
            if (_queueNameTextBoxHasFocus)
            {
                QueueDetailsVM viewModel = DataContext as QueueDetailsVM;
                if (viewModel == null)
                    return;
                viewModel.OnUserEditedQueueName(true);
            }
        }

        private void QueueName_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _queueNameTextBoxHasFocus = true;
            EditIcon.Visibility = Visibility.Visible;
        }

        private void QueueName_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _queueNameTextBoxHasFocus = false;
            EditIcon.Visibility = Visibility.Collapsed;
        }

        private void OnEditIcon_Click(object sender, RoutedEventArgs e)
        {
            // Focusing the box first fires the preview handler, which sets the flag and shows the
            // icon; then GotKeyboardFocus moves the caret to the end.
            QueueNameTextBox.Focus();
        }

        private void QueueNameTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            QueueNameTextBox.CaretIndex = QueueNameTextBox.Text.Length; //Setting Focus on TextBox sets the cursor before the first char and causes inadequate display for the text
        }
    }
}
