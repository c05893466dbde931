/*
 * End-to-end tests that start the service under mono in a scratch folder with its own Ayarlar.ini,
 * and the hub on a free loopback port, then check what the hub prints and which files the service
 * writes. Timing rests on Running.Until polling and fixed sleeps.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ClassroomWinAppService.Tests
{
    public class HubTests
    {
        static string Ini(int port, string login)
        {
            return "[LocalSettings]\nAutoStart=False\nSocketUrl=http://127.0.0.1:" + port + "\nLoginInfoPass=" + login + "\n";
        }

        static bool Connected(Running hub, string userName)
        {
            // The hub prints the classroom query as JSON whose Username is the stored user name
            // followed by ":was", so this matches a connection made with one particular login.
            return hub.Output.Contains("\"Username\":\"" + userName + ":was\"");
        }

        [Fact]
        public void ConnectsOnceTheHubIsUpWithTheClientModel()
        {
            int port = Running.FreePort();
            using (var app = Running.App(Ini(port, Running.Login("sinif1@12345"))))
            {
                // Starting the hub three seconds after the service means the connection it waits
                // for has to come once the hub is already up.
                Thread.Sleep(3000);
                using (var hub = Running.Hub(port))
                {
                    Assert.True(Running.Until(() => hub.Output.Contains("connected "), 40));
                    string client = "{\"Username\":\"sinif1@12345:was\",\"SchoolCode\":\"12345\",\"SchoolFullName\":\"Örnek Okulu\",\"DesktopName\":\"" + Environment.MachineName + "\",\"Type\":\"SinifService\",\"Version\":\"1.0.0\"}";
                    string line = hub.Output.Split('\n').First(l => l.StartsWith("connected "));
                    Assert.Equal("connected " + line.Split(' ')[1] + " classroom=" + client + " token=jeton1 ClientModel=" + client.Replace("Ö", "\\u00d6"), line.TrimEnd());
                    // Read also looks under Logs, where the service records the same connection
                    // id.
                    Assert.True(Running.Until(() => app.Read("Event.txt").Contains("Bağlantı kuruldu - " + line.Split(' ')[1]), 10));
                }
            }
        }

        [Fact]
        public void RestartAppWasTrueLaunchesTheUpdaterOnceIn20Seconds()
        {
            int port = Running.FreePort();
            using (var hub = Running.Hub(port))
            using (var app = Running.App(Ini(port, Running.Login("sinif1@12345"))))
            {
                Assert.True(Running.Until(() => Connected(hub, "sinif1@12345"), 30));
                hub.Send("restartAppWas false");
                Thread.Sleep(3000);
                // A false flag must not launch the updater, so updater.log stays absent and Read
                // returns empty.
                Assert.Equal("", app.Read("updater.log"));

                hub.Send("restartAppWas true");
                Assert.True(Running.Until(() => app.Read("updater.log") != "", 10));
                // A second true soon after the first must not launch again, so the log keeps
                // exactly one line.
                hub.Send("restartAppWas true");
                Thread.Sleep(3000);
                Assert.Single(app.Read("updater.log").Trim().Split('\n'));
            }
        }

        [Fact]
        public void AfterTheHubRestartsTheLoginChangedInAyarlarIniConnects()
        {
            int port = Running.FreePort();
            using (var app = Running.App(Ini(port, Running.Login("sinif1@12345"))))
            {
                using (var hub = Running.Hub(port))
                {
                    Assert.True(Running.Until(() => Connected(hub, "sinif1@12345"), 30));
                    // The new login is written while connected; the check on the next hub shows it
                    // is picked up when the service reconnects.
                    File.WriteAllText(Path.Combine(app.Folder, "Ayarlar.ini"), Ini(port, Running.Login("sinif2@12345")));
                    Thread.Sleep(1000);
                }
                using (var hub = Running.Hub(port))
                {
                    Assert.True(Running.Until(() => Connected(hub, "sinif2@12345"), 30));
                }
            }
        }

        [Fact]
        public void WithNoStoredLoginTheHubSeesNoConnection()
        {
            int port = Running.FreePort();
            using (var hub = Running.Hub(port))
            using (var app = Running.App("[LocalSettings]\nSocketUrl=http://127.0.0.1:" + port + "\n"))
            {
                // AutoStart appearing in the ini shows the service has started and read its
                // settings.
                Assert.True(Running.Until(() => app.Read("Ayarlar.ini").Contains("AutoStart"), 30));
                // Twelve seconds leaves room for connect attempts; with no LoginInfoPass none
                // should reach the hub.
                Thread.Sleep(12000);
                Assert.DoesNotContain("connected ", hub.Output);
            }
        }
    }
}
