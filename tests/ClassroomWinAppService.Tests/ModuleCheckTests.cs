using System.IO;
using System.Threading;
using Xunit;

namespace ClassroomWinAppService.Tests
{
    public class ModuleCheckTests
    {
        /// <summary>
        /// The first check comes 60 s after start. The check that finds the module running ticks
        /// first; the process named ClassroomWinApp ends before the check that must launch.
        /// </summary>
        [Fact]
        public void FirstCheckLaunchesTheUpdaterOnlyWhenAutoStartAndNothingRuns()
        {
            string module = Path.Combine(Path.GetTempPath(), "ClassroomWinApp");
            File.Copy("/bin/sleep", module, true);
            using (var running = new Running(module, "300", Path.GetTempPath()))
            using (var moduleRuns = Running.App("[LocalSettings]\nAutoStart=True\n"))
            using (var off = Running.App("[LocalSettings]\nAutoStart=False\n"))
            {
                Thread.Sleep(10000);
                using (var launches = Running.App("[LocalSettings]\nAutoStart=True\n"))
                {
                    Assert.True(Running.Until(() => off.Read("LogCalisma.txt").Contains("Macadresi algılanamadı !"), 90));
                    Thread.Sleep(3000);
                    running.Dispose();

                    Assert.True(Running.Until(() => launches.Read("updater.log") != "", 30));
                    Assert.Contains("Sınıf modülü yok çalıştırılıyor..", launches.Read("LogCalisma.txt"));
                    Assert.Equal("", moduleRuns.Read("updater.log"));
                    Assert.Equal("", off.Read("updater.log"));
                }
            }
        }
    }
}
