/*
 * Supplies the fixed text of the About screen, built once in the constructor from TextResources
 * strings and VersionAndDate constants. OnClose sends the state manager back to the screen shown
 * before this one.
 */
using System;
using UniversalInstaller.TextResources;
using VersionAndDate;

namespace UniversalInstaller.ViewModel
{
    public class AboutVM : IViewModel
    {
		private IViewModelServices _viewModelServices;
        public AboutVM(IViewModelServices viewModelServices)
        {
            _viewModelServices = viewModelServices;
			PrintInstaller = "Print Driver Installer";
            // The resource label and the version constant are joined with a single space.
            Version = TextResources.TextResources.IDS_ABOUT_VERSION + " " + VersionAndDate.VersionAndDate.XABOUT_BOX_VERSION_WO_DATE_STRING;
            Copyright = String.Format(TextResources.TextResources.IDS_OBREFEN_COPYRIGHT, "2012");
            Trademark = TextResources.TextResources.IDS_ABOUTBOXTRADEMARK;

        }

        public string PrintInstaller { get; set; }

        public string Version { get; set; }

        public string Copyright { get; set; }

        public string Trademark { get; set; }

        public void Refresh()
        {

        } 

        public void OnClose()
        {
            // Returns to the previous state rather than a fixed one, so this screen can be opened
            // from anywhere.
            _viewModelServices.GetStateManager().GoToPreviousState();
        }
    }
}
