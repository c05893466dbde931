using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// The module check looks at every process on the machine, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClassroomWinAppService.Tests
{
    /// <summary>
    /// Starts the built program as a user does, with mono in a scratch copy of the build output
    /// and its own Ayarlar.ini, or the hub stand-in on a loopback port; ends each by its id.
    /// </summary>
    public sealed class Running : IDisposable
    {
        static readonly string Scratch = Path.Combine(Path.GetTempPath(), "classroom-");
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));

        public readonly string Folder;
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public Running(string fileName, string arguments, string folder)
        {
            Folder = folder;
            var start = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) =>
            {
                lock (output)
                {
                    output.AppendLine(e.Data);
                }
            };
            process.BeginOutputReadLine();
        }

        public static Running App(string ini)
        {
            string folder = Scratch + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(Path.Combine(Root, "src/bin/Debug/net48")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(folder, "Ayarlar.ini"), ini);
            return new Running("mono", "ClassroomWinAppService.exe", folder);
        }

        public static Running Hub(int port)
        {
            return new Running("dotnet", Path.Combine(Root, "stubs/hub/bin/Debug/net10.0/hub.dll") + " --urls http://127.0.0.1:" + port, Root);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A stored login as LoginInfoPass holds it: Base64 JSON with two characters put in after the third.</summary>
        public static string Login(string userName)
        {
            string json = "{\"SchoolFullName\":\"Örnek Okulu\",\"UserName\":\"" + userName + "\",\"Token\":\"jeton1\"}";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).Insert(3, "xx");
        }

        public string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>The text of a file in the folder, or of a log under Logs\Service; empty while it is missing.</summary>
        public string Read(string name)
        {
            string path = Path.Combine(Folder, name);
            if (!File.Exists(path))
            {
                path = Directory.Exists(Path.Combine(Folder, "Logs")) ? Directory.GetFiles(Path.Combine(Folder, "Logs"), name, SearchOption.AllDirectories).FirstOrDefault() : null;
            }
            return path == null ? "" : File.ReadAllText(path);
        }

        public static bool Until(Func<bool> condition, int seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(250);
            }
            return condition();
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
            if (Folder.StartsWith(Scratch))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
