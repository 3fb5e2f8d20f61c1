using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Management;
using UniversalInstaller.ViewModel;
using static UniversalInstaller.ViewModel.StateManager;
using UniversalInstaller.Model;
using UniversalInstaller.Model.Utility;
using UniversalInstaller.View;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows;

namespace UniversalInstaller
{
    public class Constants
    {
        /// <summary>
        /// Built from the unterminated platform version, so the name reads "Obrefen Print
        /// Experience 4.1" with no embedded NUL.
        /// </summary>
        public static String PRINT_EXPERIENCE_VERSIONED_NAME = "Obrefen Print Experience " + VersionAndDate.VersionAndDate.XVERSION_PLATFORM_VERSION_STRING;       
    }
}
