using System;
using System.IO;

namespace ClassroomWinAppService.Stubs.Updater
{
    /// <summary>
    /// Stand-in for the product's updater.exe, which starts the classroom module: each start
    /// appends the time to updater.log beside this file, then ends.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            // Mono hands on the path as the caller spelled it, where a '\' stands for '/'.
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/'));
            File.AppendAllText(Path.Combine(folder, "updater.log"), DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fff") + Environment.NewLine);
        }
    }
}
