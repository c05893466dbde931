/*
 * Appends timestamped lines to three text files, LogError.txt, LogCalisma.txt and Event.txt, under
 * a date-named Logs\Service folder beside the executable. Each writer first makes sure the folder
 * exists, then opens, writes and closes its file inside one shared lock. This keeps lines from the
 * timer, watcher and hub threads from interleaving.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ClassroomWinAppService.Tools
{   
    public static class Log
    {
        /// <summary>
        /// Computed once, when the class is first used, so a process running past midnight keeps
        /// writing into the first day's folder. The date text follows the current culture's short
        /// date format.
        /// </summary>
        public static string logYolu = Path.GetDirectoryName(Application.ExecutablePath) + "\\Logs\\Service\\" + DateTime.Now.ToShortDateString() + "\\";

        private static readonly object logLock = new object();

        private static void LogKlasoruKontrol()
        {
            if (!Directory.Exists(logYolu))
            {
                Directory.CreateDirectory(logYolu);
            }
        }

        /// <summary>
        /// The line format is time : uuid : method -&gt; message, and the method part is dropped
        /// when it is blank. When uuid is not given it is empty, which leaves two separators side
        /// by side.
        /// </summary>
        public static void HataLoguYaz(string mesaj, string method = "", string uuid = "")
        {
            LogKlasoruKontrol();

            lock (logLock)
            {
                using (StreamWriter w = File.AppendText(logYolu + "LogError.txt"))
                {
                    if (!string.IsNullOrWhiteSpace(method))
                    {
                        w.WriteLine(DateTime.Now + " : " + uuid + " : " + method + " -> " + mesaj);
                    }
                    else
                    {
                        w.WriteLine(DateTime.Now + " : " + uuid + " : " + mesaj);
                    }

                    w.Close();
                }
            }
        }

        public static void CalismaLogu(string mesaj, string method = "", string uuid = "")
        {
            LogKlasoruKontrol();

            lock (logLock)
            {
                using (StreamWriter w = File.AppendText(logYolu + "LogCalisma.txt"))
                {
                    if (!string.IsNullOrWhiteSpace(method))
                    {
                        // Only this log uses a fixed day.month.year time with milliseconds; the
                        // other two use DateTime's default culture format.
                        w.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fff") + " : " + uuid + " : " + method + " -> " + mesaj);
                    }
                    else
                    {
                        w.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fff") + " : " + uuid + " : " + mesaj);
                    }

                    w.Close();
                }
            }
        }

        public static void EventLogu(string mesaj, string method = "", string uuid = "")
        {
            LogKlasoruKontrol();

            lock (logLock)
            {
                using (StreamWriter w = File.AppendText(logYolu + "Event.txt"))
                {
                    if (!string.IsNullOrWhiteSpace(method))
                    {
                        w.WriteLine(DateTime.Now + " : " + uuid + " : " + method + " -> " + mesaj);
                    }
                    else
                    {
                        w.WriteLine(DateTime.Now + " : " + uuid + " : " + mesaj);
                    }

                    w.Close();
                }
            }
        }
    }
}
