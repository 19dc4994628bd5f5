namespace Utility.Model
{
    /// <summary>
    /// Plug-in ID and service address read from the GetConfiguration response.
    /// </summary>
    public class GetConfigResponseModel
    {
        string plugInID;
        string serviceUrl;
        public string PlugInID
        {
            get { return this.plugInID; }
            set { this.plugInID = value; }
        }
        public string ServiceUrl
        {
            get { return this.serviceUrl; }
            set { this.serviceUrl = value; }
        }
    }
}
