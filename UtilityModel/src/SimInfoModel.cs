/*
 * Holds the identity and roaming details of a SIM as plain strings, set through a parameterless
 * constructor and settable properties.
 */
namespace Utility.Model
{
    public class SimInfoModel
    {
        /// <summary>
        /// Every field starts as an empty string, so a property that was never set reads as empty
        /// rather than null; the setters still accept null.
        /// </summary>
        string simICCID = string.Empty;
        string phoneNumber = string.Empty;
        string imei = string.Empty;
        string imsi = string.Empty;
        string roamingStatus = string.Empty;

        public SimInfoModel()
        {

        }

        public string SimICCID
        {
            get { return this.simICCID; }
            set { this.simICCID = value; }
        }

        public string PhoneNumber
        {
            get { return this.phoneNumber; }
            set { this.phoneNumber = value; }
        }

        public string IMEI
        {
            get { return this.imei; }
            set { this.imei = value; }
        }

        public string IMSI
        {
            get { return this.imsi; }
            set { this.imsi = value; }
        }

        public string RoamingStatus
        {
            get { return this.roamingStatus; }
            set { this.roamingStatus = value; }
        }
    }
}
