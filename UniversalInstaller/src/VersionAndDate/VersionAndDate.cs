using System;

namespace VersionAndDate
{
    public class VersionAndDate
    {
        public static String XVERSION_NUM_STRING { get { return "7, 48, 32, 0" + "\0"; } }
        public static String XVERSION_COMPANY_NAME { get { return "Obrefen Corporation" + "\0"; } }
        public static String XPRINTER_DRIVER_STRING { get { return "Obrefen V4 Print Driver" + "\0"; } }
        public static String XVERSION_COPYRIGHT { get { return "" + "\0"; } }
        public static String XVERSION_COPYRIGHT_STRING { get { return "Copyright (c) 2000-2018 Obrefen Corporation" + "\0"; } }
        public static String XVERSION_TRADEMARK_STRING { get { return "" + "\0"; } }
        public static String XREGISTRY_DATA_VER_NAME { get { return "V7.0"; } }
        public static String XABOUT_BOX_COPYRIGHT_CURRENT_YEAR_STRING { get { return "2018"; } }
        public static String XABOUT_BOX_COPYRIGHT_YEARS_STRING { get { return "2000-2018"; } }
        /// <summary>
        /// Joins the version and its build label with no separator between them.
        /// </summary>
        public static String XABOUT_BOX_VERSION_STRING { get { return "7.48.32.0" + "V 2018.11.28"; } }
        public static String XABOUT_BOX_VERSION_WO_DATE_STRING { get { return "7.48.32.0"; } }
        /// <summary>
        /// The _RES variant carries the trailing NUL; the property below returns the same version
        /// without it, for use inside composed strings.
        /// </summary>
        public static String XVERSION_PLATFORM_VERSION_STRING_RES { get { return "4.1" + "\0"; } }
        public static String XVERSION_PLATFORM_VERSION_STRING { get { return "4.1"; } }
        public static String XVERSION_GM_BUILD { get { return "1"; } }
    }
}
