/*
 * Turns printer and installation status enum values into what the WPF views show, and the
 * ConverterParameter string picks which aspect to produce. A PrinterItem.PrinterItemStatus becomes
 * a TextResources status text, a background color string, a Visibility for activity, error, edit
 * or queue-name elements, or an IsEnabled flag. An InstallationItem.State becomes a progress
 * Visibility, a step number or a double size for the current stage. Each call reads only its value
 * and parameter, so no state is kept between calls, and conversion runs one way only.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

using UniversalInstaller.TextResources;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.View.Converters
{
    /// <summary>
    /// Shared by several bindings, each telling it through ConverterParameter which result type it
    /// wants, so the returned object type changes with the parameter.
    /// </summary>
    public class PrinterItemConverter : IValueConverter
    {    
        private const int MAX_INSTALL_STATUS_WIDTH = 800;
        
        /// <summary>
        /// Checks the value's runtime type first and the parameter second. A value that is neither
        /// enum type, including null, falls through to null at the end. When the value is one of
        /// the two enums, parameter.ToString() runs before any match, so a null parameter throws
        /// NullReferenceException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Handles the per-printer status. Text and Background requests go through the big
            // switch, and every other parameter goes through the chain of individual checks in the
            // else branch.
            if (value is PrinterItem.PrinterItemStatus)
            {
                // Groups the three parameters that map each status through one switch, so each
                // case below only has to choose among these three.
                if (parameter.ToString() == "PrinterSelectionStatusString" || parameter.ToString() == "InstallationStatusString" || parameter.ToString() == "Background")
                {
                    switch ((PrinterItem.PrinterItemStatus)value)
                    {
                        case PrinterItem.PrinterItemStatus.INSTALL_COMPLETE:
                            // Most statuses give the same text for both string parameters.
                            // READY_TO_INSTALL and READY_TO_UPDATE are the only ones where the two
                            // differ.
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_INSTALL_COMPLETE;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_INSTALL_COMPLETE;
                            else if (parameter.ToString() == "Background")
                                return "#FF7DBFE6";
                            // A break leaves the switch without returning, and control then falls
                            // to the final return null. Any status and parameter pair with no
                            // matching branch therefore yields null rather than an empty string.
                            break;
                        case PrinterItem.PrinterItemStatus.INSTALL_ERROR:
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_INSTALL_FAILED;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_INSTALL_FAILED;
                            else if (parameter.ToString() == "Background")
                                return "#FFF8961C";                           
                            break;
                        case PrinterItem.PrinterItemStatus.INSTALLING:
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_INSTALLING;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_INSTALLING;
                            else if (parameter.ToString() == "Background")
                                return "#FF7CCF3C";
                            break;
                        // No Background branch here, so NOT_INSTALLED with "Background" breaks out
                        // and returns null. PREVIOUSLY_INSTALLED, READY_TO_UPDATE and
                        // UPDATES_AVAILABLE behave the same way.
                        case PrinterItem.PrinterItemStatus.NOT_INSTALLED:
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_NOT_INSTALLED;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_NOT_INSTALLED;
                            break;
                        case PrinterItem.PrinterItemStatus.PREVIOUSLY_INSTALLED:
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_PREVIOUSLY_INSTALLED;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_PREVIOUSLY_INSTALLED;                            
                            break;
                        // The selection screen shows IDS_READY_TO_INSTALL, but the installation
                        // screen shows IDS_WAITING_TO_INSTALL for the same status, the text
                        // WAITING_TO_INSTALL itself uses.
                        case PrinterItem.PrinterItemStatus.READY_TO_INSTALL:
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_READY_TO_INSTALL;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_WAITING_TO_INSTALL;
                            else if (parameter.ToString() == "Background")
                                return "#FFA5DC5C";
                            break;
                        // Same split as READY_TO_INSTALL: the installation view shows the
                        // waiting-to-update text, and with no Background branch this case gives
                        // null for that parameter.
                        case PrinterItem.PrinterItemStatus.READY_TO_UPDATE:
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_READY_TO_UPDATE;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_WAITING_TO_UPDATE; 
                            break;
                        case PrinterItem.PrinterItemStatus.UPDATE_COMPLETE:
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_UPDATE_COMPLETE;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_UPDATE_COMPLETE;
                            else if (parameter.ToString() == "Background")
                                return "#FF7DBFE6";
                            break;
                        case PrinterItem.PrinterItemStatus.UPDATE_ERROR:
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_UPDATE_FAILED;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_UPDATE_FAILED;
                            else if (parameter.ToString() == "Background")
                                return "#FFF8961C";
                            break;
                        case PrinterItem.PrinterItemStatus.UPDATES_AVAILABLE:
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_UPDATES_AVAILABLE;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_UPDATES_AVAILABLE;                           
                            break;
                        case PrinterItem.PrinterItemStatus.UPDATING:
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_UPDATING;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_UPDATING;
                            else if (parameter.ToString() == "Background")
                                return "#FF7CCF3C";
                            break;
                        case PrinterItem.PrinterItemStatus.WAITING_TO_INSTALL:
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_WAITING_TO_INSTALL;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_WAITING_TO_INSTALL;
                            else if (parameter.ToString() == "Background")
                                return "#FFA5DC5C";
                            break;
                        case PrinterItem.PrinterItemStatus.WAITING_TO_UPDATE:
                            if (parameter.ToString() == "PrinterSelectionStatusString")
                                return TextResources.TextResources.IDS_WAITING_TO_UPDATE;
                            else if (parameter.ToString() == "InstallationStatusString")
                                return TextResources.TextResources.IDS_WAITING_TO_UPDATE;
                            else if (parameter.ToString() == "Background")
                                return "#FFA5DC5C";
                            break;
                        // Reached only for a numeric value outside the named statuses. Unlike a
                        // break case, it returns an empty string for all three parameters.
                        default:
                            return ""; 
                    }
                }
                else
                {
                    // Shown only while a printer is actively installing or updating. Every other
                    // status uses Hidden, which still reserves the element's layout space.
                    if (parameter.ToString() == "ActivityIndicatorVisibility")
                    {
                        PrinterItem.PrinterItemStatus status = (PrinterItem.PrinterItemStatus)value;
                        if (status == PrinterItem.PrinterItemStatus.INSTALLING || status == PrinterItem.PrinterItemStatus.UPDATING)
                            return Visibility.Visible;
                        return Visibility.Hidden;
                    }
                    // Visible only for the two failure statuses, which lets the row's error button
                    // open the error details.
                    if (parameter.ToString() == "ErrorButtonVisibility")
                    {
                        PrinterItem.PrinterItemStatus status = (PrinterItem.PrinterItemStatus)value;
                        if (status == PrinterItem.PrinterItemStatus.INSTALL_ERROR || status == PrinterItem.PrinterItemStatus.UPDATE_ERROR)
                            return Visibility.Visible;
                        return Visibility.Hidden;
                    }
                    // The edit button appears for READY_TO_INSTALL alone; READY_TO_UPDATE and
                    // WAITING_TO_INSTALL keep it hidden.
                    if (parameter.ToString() == "EditButtonVisibility")
                    {
                        PrinterItem.PrinterItemStatus status = (PrinterItem.PrinterItemStatus)value;
                        if (status == PrinterItem.PrinterItemStatus.READY_TO_INSTALL)
                            return Visibility.Visible;
                        return Visibility.Hidden;
                    }
                    // Uses Collapsed, not Hidden, for NOT_INSTALLED, so the queue name takes no
                    // layout space. All other statuses show it.
                    if (parameter.ToString() == "QueueNameVisibility")
                    {
                        PrinterItem.PrinterItemStatus status = (PrinterItem.PrinterItemStatus)value;
                        if (status == PrinterItem.PrinterItemStatus.NOT_INSTALLED)
                            return Visibility.Collapsed;
                        return Visibility.Visible;
                    }
                    // Returns false for the three finished states and true otherwise. For example,
                    // UPDATES_AVAILABLE stays enabled while UPDATE_COMPLETE is disabled.
                    if (parameter.ToString() == "IsEnabled")
                    {
                        PrinterItem.PrinterItemStatus status = (PrinterItem.PrinterItemStatus)value;
                        switch (status)
                        {
                            case PrinterItem.PrinterItemStatus.UPDATE_COMPLETE:
                            case PrinterItem.PrinterItemStatus.INSTALL_COMPLETE:
                            case PrinterItem.PrinterItemStatus.PREVIOUSLY_INSTALLED:
                                return false;                            
                        }
                        return true;
                    }
                    // Returns hex color strings for three statuses but a Brush object by default,
                    // so the bound target must accept either form.
                    if (parameter.ToString() == "PrinterSelectionDefaultBackground")
                    {
                        switch ((PrinterItem.PrinterItemStatus)value)
                        {
                            case PrinterItem.PrinterItemStatus.UPDATES_AVAILABLE:
                                return "#FFF7F9D4";
                            case PrinterItem.PrinterItemStatus.INSTALL_ERROR:
                                return "#FFF8961C";
                            case PrinterItem.PrinterItemStatus.UPDATE_ERROR:
                                return "#FFF8961C";
                            default:
                                // Every status not listed above, such as READY_TO_INSTALL, gets a
                                // transparent background.
                                return Brushes.Transparent;
                        }
                    }
                }
            }
            else if(value is InstallationItem.State)
            {
                // Cast once here, since every parameter in this branch reads the same state.
                InstallationItem.State state = (InstallationItem.State)value;
                // Progress stays Visible for WAITING and the three installing stages and collapses
                // only when installation has finished, successfully or not.
                if (parameter.ToString() == "ProgressVisibility")
                {
                    switch (state)
                    {
                        case InstallationItem.State.SUCCESSFULLY_COMPLETED:
                        case InstallationItem.State.COMPLETED_WITH_ERRORS:
                            return Visibility.Collapsed;                            
                    }
                    return Visibility.Visible;
                }

                // Gives each stage a boxed int step index from 1 to 4, where both completion
                // states share 4. WAITING and any unlisted state return 0.
                if (parameter.ToString() == "InstallationState")
                {
                    switch (state)
                    {
                        case InstallationItem.State.INSTALLING_DESKTOP_APP:
                            return 1;
                        case InstallationItem.State.INSTALLING_DRIVER:
                            return 2;
                        case InstallationItem.State.INSTALLING_QUEUE:
                            return 3;
                        case InstallationItem.State.SUCCESSFULLY_COMPLETED:
                        case InstallationItem.State.COMPLETED_WITH_ERRORS:
                            return 4;                           
                    }
                    return 0;
                }
                // Any other parameter reaches this switch and gets a boxed double for the stage.
                // For example, INSTALLING_DRIVER traces to 400d, while waiting and both completed
                // states give 0d.
                switch (state)
                {
                    case InstallationItem.State.WAITING:
                        return 0d;
                    case InstallationItem.State.COMPLETED_WITH_ERRORS:
                        return 0d;
                    case InstallationItem.State.SUCCESSFULLY_COMPLETED:
                        return 0d;   
                    case InstallationItem.State.INSTALLING_DESKTOP_APP :
                        return 80d;
                    case InstallationItem.State.INSTALLING_DRIVER :
                        return 400d;
                    case InstallationItem.State.INSTALLING_QUEUE :
                        return 560d;
                }
                // Covers State values not named in the switch, keeping the result a double like
                // the cases above.
                return 0d;
            }
            // Only reached when the value is not one of the two enums, or when a status case
            // breaks without a match.
            return null;  
        }

        /// <summary>
        /// Bindings must be one-way into the view, because any binding that writes back through
        /// this converter hits this exception.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {          
            throw new NotImplementedException();
        }
    }
}
