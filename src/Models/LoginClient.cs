/*
 * Login record deserialized from the decoded LoginInfoPass value. Form1 overwrites SchoolCode from
 * UserName and sends UserName, SchoolCode, SchoolFullName and Token to the hub.
 */
namespace ClassroomWinAppService.Models
{   
    public class LoginClient
    {
        public int Id { get; set; }
        public string SchoolCode { get; set; }
        public string SchoolFullName { get; set; }
        public string ClientType { get; set; }
        public string ClassroomIds { get; set; }
        public string LocationDescription { get; set; }
        public string DisplayName { get; set; }
        public string SettingJson { get; set; }
        public string UserName { get; set; }
        public string Token { get; set; }
        public string RefreshToken { get; set; }
    }
}
