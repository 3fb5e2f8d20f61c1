/*
 * Runs the installer's only window and routes user input to UniversalInstallerManager. The
 * constructor exits early on an unsupported OS or a process-bitness mismatch, then loads the XAML
 * and subscribes to the manager's property changes and the window's Loaded event. On Loaded the
 * window drops its system menu, initializes the manager and wires the buttons and the Escape key.
 * Through IContentContainer, SetContent swaps in one view at a time, and ResetContentSize animates
 * the row back from the 55-pixel expansion that SetContent adds. Escape, Close and Disagree all go
 * through OnCloseRequest.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using UniversalInstaller.ViewModel;
using UniversalInstaller.View;
using static UniversalInstaller.ViewModel.StateManager;
using UniversalInstaller.Model.Utility;
using System.Globalization;
using UniversalInstaller.TextResources;
using System.Xaml;
using System.ComponentModel;
using VersionAndDate;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows.Automation.Peers;
using System.Windows.Interop;

namespace UniversalInstaller
{
	/// <summary>
	/// Interaction logic for UniversalInstallerMainWindow.xaml
	/// </summary>
	public partial class UniversalInstallerMainWindow : Window, IContentContainer
	{
		[DllImport("user32.dll", SetLastError = true)]
		static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("user32.dll")]
		static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		/// <summary>
		/// GWL_STYLE selects the window-style word; clearing the WS_SYSMENU bit removes the
		/// title-bar system menu and its close button.
		/// </summary>
		private const int GWL_STYLE = -16;
		private const int WS_SYSMENU = 0x80000;

		private UniversalInstallerManager _installerManager;
		/// <summary>
		/// Captured once in the Loaded handler and stays 0 until then; both the +55 expansion and
		/// its shrink animation are measured from it.
		/// </summary>
		private double _contentControlHeight;
		private UniversalInstaller.View.IView _currentView;

		public UniversalInstallerMainWindow()
		{
            if (CultureInfo.CurrentCulture.TextInfo.IsRightToLeft)
            {
                FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }

			// The process exits only if the dialog returns OK, so the rest of construction is
			// skipped on an unsupported OS.
			if (!IsSupportedOperatingSystem())
			{
				if (MessageBox.Show(TextResources.TextResources.IDS_UNSUPPORTED_OS,
					TextResources.TextResources.IDS_UNSUPPORTED_OS_TITLE,
					MessageBoxButton.OK) == MessageBoxResult.OK)
				{
					System.Environment.Exit(0);
				}
			}

            try
            {
                // A BadImageFormatException here means the manager's dependencies have the wrong
                // bitness; on a 64-bit OS the 32-bit-app message is shown, otherwise the 64-bit
                // one.
                _installerManager = new UniversalInstallerManager(this, Dispatcher);
            }
            catch (BadImageFormatException)
            {
                string title = TextResources.TextResources.IDS_OBREFEN_PRINTER_INSTALLER;
                if (Environment.Is64BitOperatingSystem)
                {
                    MessageBox.Show(TextResources.TextResources.IDS_ERROR_32_APP_ON_64_OS, title, MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show(TextResources.TextResources.IDS_ERROR_64_APP_ON_32_OS, title, MessageBoxButton.OK);
                }
                System.Environment.Exit(0);
            }

			try
			{
				InitializeComponent();
			}
			catch (Exception)
			{
				System.Environment.Exit(0);
			}

			// Both subscriptions depend on _installerManager, so they have to follow its
			// successful creation above.
			_installerManager.PropertyChanged += new PropertyChangedEventHandler(_installerManager_PropertyChanged);
			this.Loaded += new RoutedEventHandler(UniversalInstallerMainWindow_Loaded);
		}

		private void UniversalInstallerMainWindow_Loaded(object sender, RoutedEventArgs e)
		{
            Mouse.OverrideCursor = Cursors.Wait;
			IntPtr hwnd = new WindowInteropHelper(this).Handle;
			// The handle exists only once the window is loaded; the AND-NOT clears just the
			// system-menu bit and keeps every other style bit.
			SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
			// When Initialize fails it has already called Shutdown, and Exit then ends the process
			// without resetting the wait cursor.
			if (!Initialize())
				System.Environment.Exit(0);

			// Read after layout so ActualHeight holds the rendered height rather than 0.
			_contentControlHeight = ContentContainer.ActualHeight;
            Mouse.OverrideCursor = null;
		}

		public void SetContent(UniversalInstaller.View.IView content)
		{
			// The container holds at most one view; the old one is removed before the new one is
			// added.
			ContentContainer.Children.Clear();
			ContentContainer.Children.Add(content as UserControl);
			if (content.IsExpandedView())
			{
				// Drops the height a finished ResetContentSize animation still holds.
				ContentRow.BeginAnimation(RowDefinition.HeightProperty, null);
				// Example: a content height of 300 makes the row 355 pixels for an expanded view.
				ContentRow.Height = new GridLength(_contentControlHeight + 55);
			}
			_currentView = content;
		}

		public void ResetContentSize()
		{
			// Queued on the dispatcher; animates the row from height+55 back to height over 1000
			// ms, then has the current view shrink its own content to match.
			Dispatcher.BeginInvoke(new Action(() =>
				{
					GridLengthAnimation ani = new GridLengthAnimation();
					ani.From = new GridLength(_contentControlHeight + 55);
					ani.To = new GridLength(_contentControlHeight);
					ani.UnitType = GridUnitType.Pixel;
					ani.Duration = new TimeSpan(0, 0, 0, 0, 1000);
					ContentRow.BeginAnimation(RowDefinition.HeightProperty, ani);
					_currentView.ResetViewSize();
				})
			);
		}

		public void ProcessCloseRequest()
		{
			OnCloseRequest();
		}

		public void SlideInInstallButton()
		{
			Storyboard sb = this.Resources["SlideInInstallButton"] as Storyboard;
			if (sb != null) sb.Begin(this);

			// Keeps keyboard tab order in step with the button's visibility; the storyboard is
			// skipped if the resource is missing, but the tab stop still changes.
			InstallButton.IsTabStop = true;
		}

		public void SlideOutInstallButton()
		{
			Storyboard sb = this.Resources["SlideOutInstallButton"] as Storyboard;
			if (sb != null) sb.Begin(this);

			InstallButton.IsTabStop = false;
		}

		private void _installerManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsPrinterSelected")
			{
				if (_installerManager.IsPrinterSelected)
				{
					SlideInInstallButton();
				}
				else
				{
					SlideOutInstallButton();
				}
			}
		}

		private bool Initialize()
		{
			// Set before the manager initializes so that the XAML bindings resolve against it.
			this.DataContext = _installerManager;
			if (!_installerManager.Initialize())
			{
				Application.Current.Shutdown();
				return false;
			}

			// Agree and OK both advance the state; Disagree behaves like Close.
			AgreeButton.Click += new RoutedEventHandler(OkButton_Click);
			DisagreeButton.Click += new RoutedEventHandler(CloseButton_Click);
			OkButton.Click += new RoutedEventHandler(OkButton_Click);
			InstallButton.Click += new RoutedEventHandler(InstallButton_Click);
			CloseButton.Click += new RoutedEventHandler(CloseButton_Click);
			PreviousButton.Click += new RoutedEventHandler(PreviousButton_Click);
			AboutButton.Click += new RoutedEventHandler(AboutButton_Click);
			this.PreviewKeyDown += new KeyEventHandler(OnPreviewKeyDown);

			return true;
		}

		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				OnCloseRequest();
		}

		private void PreviousButton_Click(object sender, RoutedEventArgs e)
		{
			_installerManager.PreviousState();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			OnCloseRequest();
		}

		private void InstallButton_Click(object sender, RoutedEventArgs e)
		{
			_installerManager.NextState();
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			_installerManager.NextState();
		}

		private void OnCloseRequest()
		{
            // If shutdown is allowed, the registration launches run before the manager's shutdown
            // handling and the application shutdown; otherwise the manager decides how to handle
            // the close.
            if (_installerManager.OkToShutdown())
            {
                _installerManager.LaunchElectronicRegistration();
                _installerManager.GenerateJsonFileandLaunchPowerEngageForRegistration();
                _installerManager.ProcessShutdownRequest();
                Application.Current.Shutdown();
            }
            else
            {
                _installerManager.ProcessCloseRequest();
            }
		}

		private void AboutButton_Click(object sender, RoutedEventArgs e)
		{
			_installerManager.OnAbout();
		}

		private bool IsSupportedOperatingSystem()
		{
			return OperatingSystemInfo.IsOSSupported();
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// A left click dismisses the About view only while the current state is ABOUT.
			if (_installerManager.GetStateManager().GetCurrentState() == UniversalInstallerState.ABOUT)
				_installerManager.GetStateManager().GoToPreviousState();
		}
	}
}
