/*
 * Reads and writes keys in Ayarlar.ini beside the executable through the Windows profile-string
 * functions in kernel32; every setting Form1 uses goes through it.
 */
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ClassroomWinAppService.Tools
{
    public static class IniFile
    {
        public static string filePath = Path.GetDirectoryName(Application.ExecutablePath) + "\\Ayarlar.ini";


        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string bölüm, string başlık, string değer, string dosyayolu);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string bölüm, string başlık, string varsayılan, StringBuilder dönenDeğer, int boyut, string dosyayolu);

        public static void Write(string bölüm, string başlık, string değer)
        {
            WritePrivateProfileString(bölüm, başlık, değer, filePath);
        }

        public static string Read(string bölüm, string başlık)
        {
            // A missing key or file yields the empty default. Values longer than 2254 characters
            // come back truncated, because the buffer holds 2255 characters including the
            // terminating null.
            StringBuilder degeriniAl = new StringBuilder(2255);
            GetPrivateProfileString(bölüm, başlık, "", degeriniAl, degeriniAl.Capacity, filePath);
            return degeriniAl.ToString();
        }
    }
}
