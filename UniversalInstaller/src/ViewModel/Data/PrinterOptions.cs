/*
 * Holds the per-printer install choices (default printer, test page, sharing) and the chosen page
 * description language. The constructor turns on the test page and default printer, and turns on
 * sharing only on a server operating system.
 */
using System;
using UniversalInstaller.Model.Utility;

namespace UniversalInstaller.ViewModel.Data
{
    public class PrinterOptions
    {
        public bool IsSetPrinterAsDefault { get; set; }

        public bool IsPrintTestPage { get; set; }

        public bool IsSharePrinter { get; set; }

        public enum PDL
        {
            PS,
            PCL,
            PCL6,
            XPS,
            PDF,
        };

        public PDL SelectedPDL { get; set; }

        public PrinterOptions()
        {
            IsPrintTestPage = true;
            IsSetPrinterAsDefault = true;

            if (OperatingSystemInfo.IsServerOS())
                IsSharePrinter = true;
            else
                IsSharePrinter = false;
        }

        /// <summary>
        /// Returns the member's own name, such as "PCL6". A value cast from an integer outside the
        /// enum gives an empty string.
        /// </summary>
        public String GetSelectedPDLAsString()
        {
            switch (SelectedPDL)
            {
                case PDL.PCL:
                    return "PCL";
                case PDL.PS:
                    return "PS";
                case PDL.PCL6:
                    return "PCL6";
                case PDL.XPS:
                    return "XPS";
                case PDL.PDF:
                    return "PDF";
                default:
                    return "";
            }
        }
    }
}
