using System;
using System.Threading;
using System.Windows.Forms;
using ClassroomWinAppService.Core;
using ClassroomWinAppService.Tools;

namespace ClassroomWinAppService
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // The mutex is held for the life of the process; a second copy finds it taken and ends.
            Form1.sharedMutex = new Mutex(true, "ClassroomWinAppService", out bool ilkKopya);
            if (!ilkKopya)
            {
                return;
            }

            StaticVariable.SocketUrl = IniFile.Read("LocalSettings", "SocketUrl");
            Application.Run(new Form1());
        }
    }
}
