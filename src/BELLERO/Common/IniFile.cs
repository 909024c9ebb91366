/*
 * Reads and writes one fixed settings file through the Win32 private-profile API. The file path is
 * built once from Comm.AppPath when the class is first used, and every later call targets that
 * file. CheckIniFile only reports whether the file exists.
 */
namespace BELLERO.Common
{
    using System.Text;
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Windows.Forms;

    public class IniFile
    {
        public IniFile()
        {
        }

        private static string m_IniFileName;

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileString(
                            string lpAppName,
                            string lpKeyName,
                            string lpDefault,
                            StringBuilder lpReturnedString,
                            int nSize,
                            string lpFileName);

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WritePrivateProfileString(
                            string lpAppName,
                            string lpKeyName,
                            string lpString,
                            string lpFileName);

        static IniFile()
        {

            // The path is captured once, so a later Comm.SetAppPath does not move the file.
            m_IniFileName = Comm.AppPath() + @"\ini\Talsarel.ini";
        }

        public static bool CheckIniFile()
        {
            if (!File.Exists(m_IniFileName))
                return false;

            return true;
        }

        public static string GetIniString(string AppName, string KeyName, string Default)
        {
            string ret;
            StringBuilder sb = new StringBuilder(256);

            // A missing section or key yields Default. Values longer than the 255 characters the
            // buffer holds are truncated, and the API's returned count is ignored.
            GetPrivateProfileString(AppName, KeyName, Default, sb, sb.Capacity, m_IniFileName);
            ret = sb.ToString();
            return ret;
        }

        public static bool WriteIniString(string AppName, string KeyName, string Key)
        {
            // Returns the Win32 success flag rather than throwing.
            return WritePrivateProfileString(AppName, KeyName, Key, m_IniFileName);
        }
    }
}
