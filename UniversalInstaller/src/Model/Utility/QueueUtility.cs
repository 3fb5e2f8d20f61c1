/*
 * Caches the names of the print queues that WMI Win32_Printer reports, and uses them to check and
 * generate queue names. A name counts as taken if it matches, ignoring case, either a cached OS
 * queue or the QueueName of any item in the caller's selected collection. A unique name is built
 * from the discovered name, or the model name when the discovered name is empty, plus a PDL
 * suffix, then numbered until it is free. The cache is filled at construction and only refreshed
 * when UpdateInstalledPrintQueues is called again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management;
using UniversalInstaller.ViewModel.Data;

namespace UniversalInstaller.Model.Utility
{
    public class QueueUtility
    {
        /// <summary>
        /// Snapshot of OS queue names; GetCurrentlyInstalledPrintQueues returns this same list
        /// object, so callers see later refreshes and can modify the cache.
        /// </summary>
        private List<string> _installedPrintQueues = new List<string>();

        public QueueUtility()
        {
            UpdateInstalledPrintQueues();
        }

        public void UpdateInstalledPrintQueues()
        {
            // Clearing first means a failed query leaves the cache empty or partial rather than
            // stale.
            _installedPrintQueues.Clear();

            // Any WMI error is swallowed, so names added before the failure stay and the rest are
            // simply missing.
            try
            {
                using ManagementObjectSearcher printerSearch = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
                using ManagementObjectCollection printerCollection = printerSearch.Get();

                foreach (ManagementObject printer in printerCollection)
                {
                    _installedPrintQueues.Add(printer["name"].ToString());
                }
            }
            catch
            {
            }
        }

        public List<string> GetCurrentlyInstalledPrintQueues()
        {
            return _installedPrintQueues;
        }

        public bool IsQueueNameAlreadyUsed(string queueName, ObservableCollection<PrinterItem> selectedPrinters)
        {
            // OS queues are checked before the pending selection; either match makes the name
            // unusable.
            return IsQueueNameUsedInOS(queueName) || IsQueueNameUsedInPrintersToInstall(queueName, selectedPrinters);
        }

        /// <summary>
        /// Creates a unique queue name for when a user selects Customize Queue.
        /// </summary>
        /// <returns>The new queue name.</returns>
        public string CreateUniqueQueueName(string discoveredName, string printerModel, PrinterOptions.PDL pdlType, ObservableCollection<PrinterItem> selectedPrinters)
        {
            string newName;

            // A null or empty discovered name falls back to the model name, so the generated name
            // still has a readable base.
            if (String.IsNullOrEmpty(discoveredName))
            {
                newName = printerModel + GetPDLString(pdlType);
            }
            else
            {
                newName = discoveredName + GetPDLString(pdlType);
            }

            // The base is kept unchanged so each retry appends a fresh number instead of stacking
            // suffixes.
            string baseQueueName = newName;
            int suffixNumber = 2;
            while (true)
            {
                // Example: if "Office PCL6" is taken, "Office PCL6-2" is tried, then "Office
                // PCL6-3", and so on; the loop only ends once a name is free in both the OS cache
                // and the selected list.
                if (IsQueueNameAlreadyUsed(newName, selectedPrinters))
                    newName = baseQueueName + "-" + suffixNumber++;
                else
                {
                    break;
                }
            }
            return newName;
        }

        /// <summary>
        /// Returns the PDL string that gets appended to the queue name after it is auto generated.
        /// </summary>
        private static string GetPDLString(PrinterOptions.PDL ePDL)
        {
            switch (ePDL)
            {
                case PrinterOptions.PDL.PS:
                    return " PS";
                case PrinterOptions.PDL.PCL:
                    return " PCL5";
                case PrinterOptions.PDL.PCL6:
                    return " PCL6";
                case PrinterOptions.PDL.PDF:
                    return " PDF";
                case PrinterOptions.PDL.XPS:
                // XPS and any unlisted PDL add no suffix, so the name is just the discovered or
                // model name.
                default:
                    return "";
            }
        }

        private bool IsQueueNameUsedInPrintersToInstall(string queueName, ObservableCollection<PrinterItem> selectedPrinters)
        {
            foreach (PrinterItem item in selectedPrinters)
            {
                // Comparison ignores case, as in the OS check, so "Office" and "office" collide.
                if (String.Equals(queueName, item.QueueName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        private bool IsQueueNameUsedInOS(string queueName)
        {
            bool bRet = false;
            foreach (string q in _installedPrintQueues)
            {
                if (String.Equals(queueName, q, StringComparison.OrdinalIgnoreCase))
                {
                    bRet = true;
                    break;

                }
            }

            return bRet;
        }
    }
}
