/*
 * XML-serializable proxy configuration under a ProxySettings root; the enabled flag is kept as a
 * bool but written and read through a string element.
 */
using System;
using System.Xml.Serialization;

namespace Utility.Model
{
    [Serializable]
    [XmlRoot("ProxySettings")]
    public class ProxySettingsModel
    {
        [XmlElement("ProxyEnabled")]
        public string ProxyEnabledString
        {
            get
            {
                // Writes "True" or "False".
                return ProxyEnabled.ToString();
            }
            // Input is lowercased before parsing, so "TRUE" sets true; an unparseable value such
            // as "yes" leaves ProxyEnabled unchanged.
            set
            {
                bool proxyEnabled = false;

                if (Boolean.TryParse(value.ToLower(), out proxyEnabled))
                {
                    ProxyEnabled = proxyEnabled;
                }
            }
        }

        [XmlIgnore]
        public bool ProxyEnabled { get; set; }

        public string ProxyType { get; set; }
        public string ProxyServer { get; set; }
        public string ProxyPort { get; set; }
    }
}
