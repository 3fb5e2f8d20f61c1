using System.Windows;

namespace UniversalInstaller
{
	/// <summary>
	/// Interaction logic for UniversalInstallerApp.xaml
	/// </summary>
	public partial class UniversalInstallerApp : Application
	{
	}
}
