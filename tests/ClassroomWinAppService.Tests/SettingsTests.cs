/*
 * Checks that a missing AutoStart is added as True right after the last key of [LocalSettings],
 * leaving the blank line and the [Other] section as they were.
 */
using Xunit;

namespace ClassroomWinAppService.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void MissingAutoStartIsWrittenAsTrueKeepingTheOtherLines()
        {
            using (var app = Running.App("[LocalSettings]\nSocketUrl=http://127.0.0.1:1\n\n[Other]\nKey=Value\n"))
            {
                Assert.True(Running.Until(() => app.Read("Ayarlar.ini").Contains("AutoStart"), 30));
                Assert.Equal("[LocalSettings]\nSocketUrl=http://127.0.0.1:1\nAutoStart=True\n\n[Other]\nKey=Value\n", app.Read("Ayarlar.ini"));
            }
        }
    }
}
