// Small working replacement of the update web service that the update scan calls: a console
// program on HttpListener at http://127.0.0.1:PORT/ (arguments: PORT CATALOG.json). It checks that
// each request's action names its call, answers GetConfiguration with its own address, issues a
// cookie on GetCookie, checks it and issues an encrypted cookie on RefreshCookie, checks that on
// SyncUpdates, and returns one NewUpdate for each requested update ID found in the catalog (see
// sample-catalog.json), its XML escaped in the element's text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Xml;

public class CatalogUpdate
{
    public string UpdateID { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string MoreInfoUrl { get; set; }
    public string KBArticleID { get; set; }
    public bool IsLeaf { get; set; }
    public string CreationDate { get; set; }
    public string Classification { get; set; }
}

public class UpdateService
{
    const string SoapNs = "http://www.w3.org/2003/05/soap-envelope";
    const string ClientNs = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService";
    const string ServerSyncNs = "http://www.microsoft.com/SoftwareDistribution/Server/ServerSyncWebService/ServerSyncWebService";
    const string ArraysNs = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
    const string UpdateHandlerNs = "http://www.microsoft.com/msus/2002/12/UpdateHandler";
    const string PlugInId = "LocalAuth";

    readonly string address;
    readonly Dictionary<string, CatalogUpdate> catalog;
    readonly HashSet<string> authorizationCookies = new HashSet<string>();
    readonly Dictionary<string, DateTime> encryptedCookies = new Dictionary<string, DateTime>();

    public static void Main(string[] args)
    {
        var listener = Start(int.Parse(args[0]), args[1]);
        Console.WriteLine("Listening on " + listener.Prefixes.First());
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Starts answering on a background thread; stop the returned listener to end it.
    /// </summary>
    public static HttpListener Start(int port, string catalogFile)
    {
        var service = new UpdateService(string.Format("http://127.0.0.1:{0}/", port), catalogFile);
        var listener = new HttpListener();
        listener.Prefixes.Add(service.address);
        listener.Start();
        new Thread(() => service.Serve(listener)) { IsBackground = true }.Start();
        return listener;
    }

    UpdateService(string address, string catalogFile)
    {
        this.address = address;
        this.catalog = JsonSerializer.Deserialize<List<CatalogUpdate>>(File.ReadAllText(catalogFile)).ToDictionary(u => u.UpdateID);
    }

    void Serve(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }

            var status = 200;
            string answer;
            try
            {
                answer = Answer(new StreamReader(context.Request.InputStream).ReadToEnd(), context.Request.ContentType);
            }
            catch (Exception e)
            {
                status = 500;
                answer = Envelope(string.Format("<s:Fault><s:Code><s:Value>s:Sender</s:Value></s:Code><s:Reason><s:Text xml:lang=\"en\">{0}</s:Text></s:Reason></s:Fault>", Escape(e.Message)));
            }

            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/soap+xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    /// <summary>
    /// Tells the four calls apart by the first element in the envelope's body, whose namespace and
    /// name the request's action must give.
    /// </summary>
    string Answer(string request, string contentType)
    {
        var doc = new XmlDocument();
        doc.LoadXml(request);
        if (doc.DocumentElement.ChildNodes.OfType<XmlText>().Any())
            throw new InvalidOperationException("Text outside the envelope's header and body.");
        var call = doc.GetElementsByTagName("Body", SoapNs)[0].ChildNodes.OfType<XmlElement>().First();
        if (!contentType.Contains("action=\"" + call.NamespaceURI + "/" + call.LocalName + "\""))
            throw new InvalidOperationException("The action does not name the call " + call.LocalName + ".");
        switch (call.LocalName)
        {
            case "GetConfiguration":
                // Only the plug-in ID and reporting address are returned here; the real
                // GetConfiguration answer carries more configuration than this.
                return Envelope(string.Format("<GetConfigurationResponse xmlns=\"{0}\"><return><AuthPlugInIDs>{1}</AuthPlugInIDs><ReportingUrl>{2}</ReportingUrl></return></GetConfigurationResponse>",
                    ClientNs, PlugInId, this.address));
            case "GetCookie":
                var cookieData = Guid.NewGuid().ToString("N");
                this.authorizationCookies.Add(cookieData);
                return Envelope(string.Format("<GetCookieResponse xmlns=\"{0}\"><AuthorizationCookie><PlugInId>{1}</PlugInId><CookieData>{2}</CookieData></AuthorizationCookie></GetCookieResponse>",
                    ServerSyncNs, PlugInId, cookieData));
            case "RefreshCookie":
                if (!this.authorizationCookies.Contains(Text(call, "CookieData")))
                    throw new InvalidOperationException("Unknown authorization cookie.");
                // The cookie is base64 of a random GUID, checked against this process's memory,
                // where the real service hands back encrypted data.
                var encryptedData = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                var expiration = DateTime.UtcNow.AddHours(1);
                this.encryptedCookies[encryptedData] = expiration;
                return Envelope(string.Format("<RefreshCookieResponse xmlns=\"{0}\"><encryptedData><Expiration>{1:o}</Expiration><EncryptedData>{2}</EncryptedData></encryptedData></RefreshCookieResponse>",
                    ClientNs, expiration, encryptedData));
            case "SyncUpdates":
                DateTime issuedExpiration;
                if (!this.encryptedCookies.TryGetValue(Text(call, "EncryptedData"), out issuedExpiration) || issuedExpiration < DateTime.UtcNow)
                    throw new InvalidOperationException("Unknown or expired cookie.");
                var newUpdates = new StringBuilder();
                foreach (XmlElement pair in call.GetElementsByTagName("int", ArraysNs))
                {
                    CatalogUpdate update;
                    if (this.catalog.TryGetValue(pair.GetElementsByTagName("int", ClientNs)[0].InnerText, out update))
                        newUpdates.Append("<NewUpdate>").Append(Escape(UpdateXml(update))).Append("</NewUpdate>");
                }
                return Envelope(string.Format("<SyncUpdatesResponse xmlns=\"{0}\"><SyncUpdatesResult><NewUpdates xmlns=\"\">{1}</NewUpdates></SyncUpdatesResult></SyncUpdatesResponse>",
                    ClientNs, newUpdates));
            default:
                throw new InvalidOperationException("Unknown call " + call.LocalName + ".");
        }
    }

    static string UpdateXml(CatalogUpdate update)
    {
        return string.Format("<UpdateInfo><ID>{0}</ID><Xml><UpdateInformation xmlns=\"{1}\" IsLeaf=\"{2}\" CreationDate=\"{3}\"><KBArticleID>{4}</KBArticleID>" +
            "<LocalizedProperties><Language>en</Language><Title>{5}</Title><Description>{6}</Description><MoreInfoUrl>{7}</MoreInfoUrl></LocalizedProperties>" +
            "<Categories><Category Type=\"Classification\"><Category ID=\"{8}\" /></Category></Categories></UpdateInformation></Xml></UpdateInfo>",
            Escape(update.UpdateID), UpdateHandlerNs, update.IsLeaf ? "true" : "false", Escape(update.CreationDate), Escape(update.KBArticleID),
            Escape(update.Title), Escape(update.Description), Escape(update.MoreInfoUrl), Escape(update.Classification));
    }

    static string Text(XmlElement call, string localName)
    {
        var found = call.SelectSingleNode(string.Format("//*[local-name()='{0}']", localName));
        return found == null ? null : found.InnerText;
    }

    static string Envelope(string body)
    {
        return string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"{0}\"><s:Body>{1}</s:Body></s:Envelope>", SoapNs, body);
    }

    static string Escape(string text)
    {
        return (text ?? string.Empty).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
    }
}
