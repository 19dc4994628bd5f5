/*
 * Holds user identity fields plus customer and device identifiers as settable strings, with no
 * logic of its own.
 */
namespace Utility.Model
{
    public class OAuthModel
    {
        #region "Public Property"

        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }

        public string CustomerID { get; set; }
        public string DeviceID { get; set; }

        #endregion "Public Property"
    }
}
