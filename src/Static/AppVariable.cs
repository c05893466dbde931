/*
 * Holds process-wide values: the executable folder and the login that Form1 loads from
 * Ayarlar.ini, which stays null until one is read.
 */
using ClassroomWinAppService.Models;
using System.Windows.Forms;
using System.IO;

namespace ClassroomWinAppService.Static
{   
    public static class AppVariable
    {
        public static string AppPath = Path.GetDirectoryName(Application.ExecutablePath);

        public static bool ThereIsMistake { get; set; } = false;

        public static LoginClient Client {get;set;}
    }
}
