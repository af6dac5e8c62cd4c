/*
 * Holds application settings as public static fields that start from their default constants, and
 * declares the Win32 INI-file functions from Kernel32 together with a default settings file name;
 * no reading or writing of the file happens here.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace PG04Console
{
    static class AppSettings
    {
        public const string DEFAULT_FILENAME = "settings.ini";
        public const bool DEFAULT_VALUE_CONFIRM_DELETING_LINE = false;
        public const int DEFAULT_VALUE_OUTPUT_CALCULATION_PRECISION = 3;

        /// <summary>
        /// GetPrivateProfileString copies the key's value, or sDefault when the key is absent, into
        /// the StringBuilder, truncating it to fit iSize characters.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileString(string sSection, string sKey, string sDefault,
                                                         StringBuilder sString, int iSize, string sFile);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool WritePrivateProfileString(string sSection, string sKey, string sString,
                                                            string sFile);

        /// <summary>
        /// Each starts equal to its DEFAULT_VALUE constant.
        /// </summary>
        public static bool confirmDeletingLine = DEFAULT_VALUE_CONFIRM_DELETING_LINE;
            
        public static int outputCalculationPrecision = DEFAULT_VALUE_OUTPUT_CALCULATION_PRECISION;
        
    }
}
