namespace ClassroomWinAppService.Core
{   
    /// <summary>
    /// SocketUrl is set by Program.Main from Ayarlar.ini (LocalSettings, SocketUrl) and used as the
    /// hub base URL.
    /// </summary>
    public static class StaticVariable
    {
        public static string SocketUrl { get; set; }
        public static string ServerIp { get; set; }
    }
}
