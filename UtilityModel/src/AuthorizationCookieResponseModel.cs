namespace Utility.Model
{
    /// <summary>
    /// Plug-in ID and cookie data read from the GetCookie response.
    /// </summary>
    public class AuthorizationCookieResponseModel
    {
        string plugInID;
        string cookieData;
        public string PlugInID
        {
            get { return this.plugInID; }
            set { this.plugInID = value; }
        }
        public string CookieData
        {
            get { return this.cookieData; }
            set { this.cookieData = value; }
        }
    }
}
