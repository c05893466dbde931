/*
 * Runs as a hidden form that keeps a classroom module process alive and holds a SignalR connection
 * to a hub. The constructor reads AutoStart and the encoded login from Ayarlar.ini into autoStart
 * and AppVariable.Client, and a file watcher rereads them whenever that file changes. OnLoad
 * builds the hub connection from the login and starts it. tmrReConnectServer then checks every 10
 * seconds and reconnects whenever there is no connection id, building a fresh connection while
 * connectedRetryCount is below 10. Every minute timerSinifModuluKontrol, and also the hub's
 * restartAppWas call, go through ModulStart, which may launch updater.exe when neither Updater nor
 * ClassroomWinApp is running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClassroomWinAppService.Static;
using ClassroomWinAppService.Tools;
using Newtonsoft.Json;
using ClassroomWinAppService.Models;
using System.Text;
using Microsoft.AspNetCore.SignalR.Client;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using ClassroomWinAppService.Core;

namespace ClassroomWinAppService
{   
    /// <summary>
    /// Sent twice on connect: URL-encoded in the classroom query value and as the ClientModel
    /// header. Type and Version keep their defaults, and InitSignalR fills in the rest.
    /// </summary>
    public class ClientModel
    {
        public string Username { get; set; }
        public string SchoolCode { get; set; }
        public string SchoolFullName { get; set; }
        public string DesktopName { get; set; }
        public string Type { get; set; } = "SinifService";
        public string Version { get; set; } = Application.ProductVersion;
    }

    public partial class Form1 : Form
    {
        /// <summary>
        /// Assigned in Program.Main.
        /// </summary>
        public static Mutex sharedMutex;
        /// <summary>
        /// ModulStart reads the file version of this executable and also launches it.
        /// </summary>
        private string updaterPath = Path.GetDirectoryName(Application.ExecutablePath) + "\\updater.exe";
        private bool autoStart = false;
        HubConnection connection;

        /// <summary>
        /// Set when ModulStart launches the updater; while it is set and less than 20 seconds old,
        /// further ModulStart calls return early.
        /// </summary>
        bool sonYirmiSaniyeIcindeCalistiMi = false;
        ClientModel _clientModel = new ClientModel();

        /// <summary>
        /// Counts reconnect attempts. ConnectSignalrServer builds a new connection only while the
        /// count is 0 to 9, because integer division by 10 gives 0 there; once it reaches 10, it
        /// restarts the existing connection instead.
        /// </summary>
        int connectedRetryCount = 1;

        public Form1()
        {
            InitializeComponent();

            // The 5-by-5 minimized size, together with the Hide calls here and in Form1_Shown,
            // keeps the window out of sight.
            Width = 5;
            Height = 5;
            WindowState = FormWindowState.Minimized;

            // Runs the ModulStart check every 60 seconds from construction on, even before any
            // login is loaded.
            timerSinifModuluKontrol.Start();

            #region Ayarlar...

            // An empty value means the key is missing. It is then written as "True", but autoStart
            // stays false until Ayarlar.ini changes after load. bool.Parse accepts only true or
            // false, in any letter case.
            string data = IniFile.Read("LocalSettings", "AutoStart");
            if (!string.IsNullOrWhiteSpace(data))
            {
                autoStart = bool.Parse(data);
            }
            else
            {
                IniFile.Write("LocalSettings", "AutoStart", true.ToString());
            }

            var localSchool = IniFile.Read("LocalSettings", "LoginInfoPass");
            if (!string.IsNullOrWhiteSpace(localSchool))
            {
                // SchoolCode is the text after the first '@' of UserName, so "teacher@1234" gives
                // "1234". A UserName with no '@' throws here.
                var client = JsonConvert.DeserializeObject<LoginClient>(Base64Decode(localSchool));
                client.SchoolCode = client.UserName.Split('@')[1];

                AppVariable.Client = client;
            }

            #endregion
            this.Hide();
        }

        /// <summary>
        /// Removes the two characters at positions 3 and 4 before Base64-decoding, so "abcXYdef"
        /// becomes "abcdef", then reads the resulting bytes as UTF-8. Input shorter than 5
        /// characters throws.
        /// </summary>
        public string Base64Decode(string data)
        {
            var newData = data.Substring(0, 3) + data.Substring(5);

            byte[] b = Convert.FromBase64String(newData);
            return Encoding.UTF8.GetString(b);
        }

        FileSystemWatcher fileDirectoryWatcher = new FileSystemWatcher();
        string path = Application.StartupPath;
        /// <summary>
        /// Watches only *.ini files directly in the startup folder. The handler runs on a
        /// thread-pool thread and updates the same fields the constructor set.
        /// </summary>
        private void BackgroundDirectoryWatcher()
        {
            fileDirectoryWatcher.Path = path;
            fileDirectoryWatcher.InternalBufferSize = 1024;
            fileDirectoryWatcher.IncludeSubdirectories = false;
            fileDirectoryWatcher.Filter = "*.ini";
            fileDirectoryWatcher.EnableRaisingEvents = true;
            fileDirectoryWatcher.Changed += new FileSystemEventHandler((s, evnt) =>
            {
                try
                {

                    // Unlike the constructor, an empty AutoStart here leaves autoStart unchanged
                    // and writes nothing. Any error, such as JSON that cannot be parsed, is
                    // dropped, and the old values stay.
                    if (evnt.Name == "Ayarlar.ini")
                    {
                        string data = IniFile.Read("LocalSettings", "AutoStart");
                        if (!string.IsNullOrWhiteSpace(data))
                        {
                            autoStart = bool.Parse(data);
                        }

                        var localSchool = IniFile.Read("LocalSettings", "LoginInfoPass");
                        if (!string.IsNullOrWhiteSpace(localSchool))
                        {
                            var client = JsonConvert.DeserializeObject<LoginClient>(Base64Decode(localSchool));
                            client.SchoolCode = client.UserName.Split('@')[1];

                            AppVariable.Client = client;
                        }
                    }

                }
                catch (Exception)
                {

                }
            });
        }

        /// <summary>
        /// Time of the last updater launch. It starts at construction, but the guard flag starts
        /// false, so the first ModulStart call is not held back.
        /// </summary>
        DateTime sonCalistirilmaZamani = DateTime.Now;
        /// <summary>
        /// The watcher is started before the hub is built, so a login saved later updates
        /// AppVariable.Client. It does not build a connection, though; only the reconnect timer
        /// does that. A first start that fails leaves the retries to the reconnect timer.
        /// </summary>
        protected override async void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            BackgroundDirectoryWatcher();
            InitSignalR();
            if (!await ConnectSignalrServer() && connection != null)
            {
                tmrReConnectServer.Start();
            }
        }

        /// <summary>
        /// With no saved login this returns early and leaves connection null, so StartAsync in
        /// ConnectSignalrServer then throws and the method returns false.
        /// </summary>
        private void InitSignalR()
        {
            if (AppVariable.Client == null)
            {
                return;
            }

            // The hub receives the stored user name with ":was" appended.
            _clientModel.Username = AppVariable.Client.UserName + ":was";
            _clientModel.DesktopName = Environment.MachineName;
            _clientModel.SchoolCode = AppVariable.Client.SchoolCode;
            _clientModel.SchoolFullName = AppVariable.Client.SchoolFullName;

            string clientCredential = JsonConvert.SerializeObject(_clientModel);
            // The JSON is URL-encoded, so '&', '+' or '#' in the school name stays in the value.
            string url = StaticVariable.SocketUrl + "/prosocket?classroom=" + Uri.EscapeDataString(clientCredential) + "&token=" + AppVariable.Client.Token;
            connection = new HubConnectionBuilder()
                .WithUrl(url, options =>
                {
                    // Non-ASCII letters go as \u escapes, since a header value takes ASCII only.
                    options.Headers.Add("ClientModel", JsonConvert.SerializeObject(_clientModel, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii }));
                })
                .Build();

            // A closed connection restarts the reconnect timer, and its tick then rebuilds or
            // restarts the connection.
            connection.Closed += async (error) =>
            {
                WriteServerStatus("Bağlantı kesildi.");
                tmrReConnectServer.Start();
            };
            connection.Reconnecting += error =>
            {
                WriteServerStatus("Yeniden bağlanıyor. " + connectedRetryCount.ToString());
                return Task.CompletedTask;
            };

            connection.Reconnected += connectionId =>
            {
                WriteServerStatus("Bağlantı kuruldu Reconnected");
                return Task.CompletedTask;
            };

            connection.On<string>("anons", (data) =>
            {

            });

            // A true argument runs ModulStart under the same 20-second guard as the timer; false
            // does nothing.
            connection.On<bool>("restartAppWas", (data) =>
            {
                try
                {
                    if (data)
                    {
                        ModulStart();
                    }
                }
                catch (Exception ex)
                {
                    Log.HataLoguYaz(ex.ToString(), "restartAppWas");
                }
            });

            WriteServerStatus("End Init SignalR");
        }

        private async Task<bool> ConnectSignalrServer()
        {
            try
            {
                // For example, with connectedRetryCount at 4, 4 / 10 is 0, so the old connection
                // is disposed and a new one is built from the current AppVariable.Client. At 10 or
                // more, the existing connection is started again as it is.
                if (connectedRetryCount / 10 == 0)
                {
                    if (connection != null)
                    {
                        await connection.DisposeAsync();
                    }


                    connection = null;
                    InitSignalR();
                }

                await connection.StartAsync();
                // The timer keeps running while connected, so each tick checks the state again.
                tmrReConnectServer.Start();

                WriteServerStatus("Bağlantı kuruldu - " + connection.ConnectionId);
                // Success resets the count to 0, and the tick that made the call then sets it to 1
                // once the state is Connected.
                connectedRetryCount = 0;
                return true;
            }
            catch (Exception)
            {
                // Any failure, including a null connection, ends as false; each caller decides
                // whether to retry.
                Application.DoEvents();
                return false;
            }
        }

        /// <summary>
        /// When autoStart is false, this only writes a line to LogCalisma.txt each minute.
        /// </summary>
        private void timerSinifModuluKontrol_Tick(object sender, EventArgs e)
        {
            try
            {
                if (autoStart)
                {
                    ModulStart();
                }
                else
                {
                    LogYaz("Macadresi algılanamadı !");
                }
            }
            catch (Exception ex)
            {
                Log.HataLoguYaz(ex.ToString(), "timerSinifModuluKontrol_Tick");
            }
        }

        // The timer and the hub's restartAppWas call it from different threads; one at a time,
        // so the 20-second guard holds.
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ModulStart()
        {
            Process[] processes = Process.GetProcesses();

            // The flag clears once more than 20 seconds have passed since the last launch. A
            // launch at t=0 blocks calls until t=20 and lets one at t=21 through.
            if ((DateTime.Now - sonCalistirilmaZamani).TotalSeconds > 20)
            {
                sonYirmiSaniyeIcindeCalistiMi = false;
            }

            if (sonYirmiSaniyeIcindeCalistiMi)
            {
                return;
            }

            // Process names are compared exactly and without the .exe extension.
            if (!processes.Where(t => t.ProcessName == "Updater").Any())
            {
                if (!processes.Where(t => t.ProcessName == "ClassroomWinApp").Any())
                {
                    var updaterVersiyon = new Version("1.0.0.6");
                    // Throws if updater.exe is missing or has no file version; the catches in its
                    // two callers write that to LogError.txt.
                    var updaterDosyaVersiyon = new Version(FileVersionInfo.GetVersionInfo(updaterPath).FileVersion);

                    //Sınıf modülü yoksa ve updater.exe çalışmıyorsa kendi dosya yolundan bulup başlatıyoruz...
                    if (updaterDosyaVersiyon > updaterVersiyon)
                    {
                        // The flag and the time are set before Process.Start, so a launch that
                        // throws still blocks retries for 20 seconds.
                        sonYirmiSaniyeIcindeCalistiMi = true;
                        sonCalistirilmaZamani = DateTime.Now;
                        LogYaz("Sınıf modülü yok çalıştırılıyor..");
                        Process.Start(new ProcessStartInfo
                        {
                            CreateNoWindow = false,
                            UseShellExecute = false,
                            FileName = updaterPath
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Every exception is swallowed, and the finally block restarts the 10-second interval, so
        /// the check keeps repeating even when connection is null.
        /// </summary>
        private async void tmrReConnectServer_Tick(object sender, EventArgs e)
        {
            try
            {
                // An empty ConnectionId means no connection. The timer is stopped first, so the
                // next tick does not enter a slow connect attempt a second time.
                if (string.IsNullOrWhiteSpace(connection.ConnectionId))
                {
                    tmrReConnectServer.Stop();
                    connectedRetryCount++;
                    if (!await ConnectSignalrServer())
                    {
                        WriteServerStatus("Yeniden bağlanıyor. " + connectedRetryCount.ToString());
                    }
                    if (connection.State == HubConnectionState.Connected)
                    {
                        connectedRetryCount = 1;
                    }

                }


                // Runs whether or not a reconnect was just tried, so a failed attempt logs both
                // status lines.
                if (connection.State != HubConnectionState.Connected)
                {
                    WriteServerStatus("Bağlı değil");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                tmrReConnectServer.Stop();
                tmrReConnectServer.Start();
            }
        }

        /// <summary>
        /// Goes to LogCalisma.txt.
        /// </summary>
        private void LogYaz(string text)
        {
            Log.CalismaLogu(text);
        }

        /// <summary>
        /// Goes to Event.txt.
        /// </summary>
        private void WriteServerStatus(string text)
        {
            Log.EventLogu(text);
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            this.Hide();
        }
    }
}
