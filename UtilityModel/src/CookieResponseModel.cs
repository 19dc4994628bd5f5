namespace Utility.Model
{
    /// <summary>
    /// Expiration and encrypted data of the cookie read from the RefreshCookie response; both are
    /// sent back in SyncUpdates.
    /// </summary>
    public class CookieResponseModel
    {
        string expiration;
        string encryptedData;
        public string Expiration
        {
            get { return this.expiration; }
            set { this.expiration = value; }
        }
        public string EncryptedData
        {
            get { return this.encryptedData; }
            set { this.encryptedData = value; }
        }
    }
}
