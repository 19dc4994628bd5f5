/*
 * Models saved Wi-Fi networks for XML: each WifiConfigurationModel holds one network's SSID, user
 * name, password, security type and two connection flags, and WifiModel collects them under a
 * WifiDetails root. The public constructor fills every field at once, while XmlSerializer builds
 * instances through the parameterless constructor and then the property setters.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Utility.Enums;

namespace Utility.Model
{
    public class WifiConfigurationModel
    {
        string ssid;
        string userName;
        WifiSecurityType securityType;
        string password;
        /// <summary>
        /// Both flags are false unless set, including when a WifiDetail element leaves them out
        /// during XML reading.
        /// </summary>
        bool autoConnect;
        bool hiddenNetwork;
        /// <summary>
        /// For XmlSerializer only, which needs a parameterless constructor to read WifiDetails.
        /// </summary>
        private WifiConfigurationModel()
        {
        }

        /// <summary>
        /// The arguments run ssid, userName, password, securityType, so positional callers must
        /// pass the password third even though the security type field is declared before it.
        /// </summary>
        public WifiConfigurationModel(string ssid, string userName, string password, WifiSecurityType securityType, bool autoConnect, bool hiddenNetwork)
        {
            this.SSID = ssid;
            this.UserName = userName;
            this.Password = password;
            this.SecurityType = securityType;
            this.AutoConnect = autoConnect;
            this.HiddenNetwork = hiddenNetwork;
        }

        public string SSID
        {
            get
            {
                return this.ssid;
            }
            set
            {
                this.ssid = value;
            }
        }
        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }
        public WifiSecurityType SecurityType
        {
            get
            {
                return this.securityType;
            }
            set
            {
                this.securityType = value;
            }
        }
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }
        public bool AutoConnect
        {
            get
            {
                return this.autoConnect;
            }
            set
            {
                this.autoConnect = value;
            }
        }
        public bool HiddenNetwork
        {
            get
            {
                return this.hiddenNetwork;
            }
            set
            {
                this.hiddenNetwork = value;
            }
        }
    }

    /// <summary>
    /// XmlRoot names the document element WifiDetails, the element the private constructor's
    /// comment says the serializer reads.
    /// </summary>
    [XmlRoot("WifiDetails")]
    public class WifiModel
    {
        List<WifiConfigurationModel> wifiConfigurations;

        /// <summary>
        /// XmlElement on a list writes each entry as a repeated WifiDetail element directly under
        /// the root, with no wrapping element for the list itself.
        /// </summary>
        [XmlElement("WifiDetail")]
        public List<WifiConfigurationModel> wifiSettingsModel
        {
            get
            {
                return this.wifiConfigurations;
            }
            set
            {
                this.wifiConfigurations = value;
            }
        }
    }
}
