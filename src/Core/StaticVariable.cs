namespace ClassroomWinAppService.Core
{   
    /// <summary>
    /// Not set in these files; SocketUrl is used as the hub base URL.
    /// </summary>
    public static class StaticVariable
    {
        public static string SocketUrl { get; set; }
        public static string ServerIp { get; set; }
    }
}
