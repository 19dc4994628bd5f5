/*
 * Carries the three parts of a SOAP call: the endpoint URL, the action value and the XML body,
 * each a plain string that is null until set.
 */
namespace Utility.Model
{
    public class SoapRequestModel
    {
        string soapUrl;
        string soapAction;
        string soapXml;
        public string SoapUrl
        {
            get { return this.soapUrl; }
            set { this.soapUrl = value; }
        }
        public string SoapAction
        {
            get { return this.soapAction; }
            set { this.soapAction = value; }
        }
        public string SoapXml
        {
            get { return this.soapXml; }
            set { this.soapXml = value; }
        }
    }
}
