/*
 * Gathers the identities of updates the Windows Update agent reports for this device, then on a
 * background thread asks Microsoft's update web service for each update's metadata and writes the
 * result as JSON through ResultWriter. Identities go out in batches of 100, and each batch runs a
 * full SOAP exchange. GetConfiguration yields a plug-in ID and a reporting URL, GetCookie at that
 * URL yields an authorization cookie, RefreshCookie turns it into an encrypted cookie, and
 * SyncUpdates with that cookie returns the update XML. Each step has a request builder, a response
 * parser and a wrapper that posts through SoapClient, logs any exception and returns null, so a
 * failed step drops that batch. Parsed updates are tagged with a status from the local lists and
 * deduplicated by GUID before writing.
 */
using LoggerdotNET;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Utility;
using Utility.Enums;
using Utility.Model;

/// <summary>
/// Stateless: every member is static, and the only data shared between steps are the values passed
/// from one call to the next.
/// </summary>
public sealed class UpdateCatalogFetcher
{
    /// <summary>
    /// Tags each fetched metadata entry with a status string according to which local list holds
    /// its GUID. It modifies the entries it receives and returns all of them.
    /// </summary>
    private static IEnumerable<MetadataInfoModel> MergeMetadataInfo(UpdateMetaDataModel updateMetaDataModel,
        List<UpdateIdentityModel> updateMetadataListOnDevice, List<UpdateIdentityModel> updateListonDeviceServicing, List<UpdateIdentityModel> updateIdentityModels, List<UpdateIdentityModel> updateHistoryModels)
    {
        // These projections are deferred, so each Contains call below runs the Select again and
        // scans its list from the start.
        var updateGuidsOnDevice = updateMetadataListOnDevice.Select(utm => utm.UpdateGuid);
        var updateOnServicingList = updateListonDeviceServicing.Select(ulds => ulds.UpdateGuid);
        var updatesThatWillBeInstalled = updateIdentityModels.Select(utm => utm.UpdateGuid);
        var updatesThatWereAlreadyInstalled = updateHistoryModels.Select(uhm => uhm.UpdateGuid);
        // Where is deferred, so the status assignments only happen when the caller enumerates the
        // result. The checks run in order and a later match overwrites an earlier one. A GUID
        // found in both the servicing list and the history list ends up as historyupdates. A GUID
        // in none of the lists keeps whatever status it already had.
        return updateMetaDataModel.UpdateMetadataList.Where(metadata =>
        {
            if (updateGuidsOnDevice.Contains(metadata.UpdateGuid))
            {
                metadata.UpdateStatus = UpdateStatusEnum.availableupdates.ToString();
            }

            if (updateOnServicingList.Contains(metadata.UpdateGuid))
            {
                metadata.UpdateStatus = UpdateStatusEnum.servicingupdates.ToString();
            }

            if (updatesThatWillBeInstalled.Contains(metadata.UpdateGuid))
            {
                metadata.UpdateStatus = UpdateStatusEnum.installableupdates.ToString();
            }

            if (updatesThatWereAlreadyInstalled.Contains(metadata.UpdateGuid))
            {
                metadata.UpdateStatus = UpdateStatusEnum.historyupdates.ToString();
            }

            // The predicate is used only for its side effect. Returning true keeps every entry,
            // including those in no list.
            return true;
        });
    }

    /// <summary>
    /// Returns as soon as the local lists are loaded and the worker thread is started. The fetch,
    /// merge and file write all happen later on that thread.
    /// </summary>
    public static void StartUpdateScan()
    {
        try
        {
            // On any other OS the method does nothing: no thread is started and no file is
            // written.
            if (!UtilityClass.IsWindows10()) return;

            // Order of the combined list: downloaded, available, servicing, history. This order
            // decides which identities share a batch, and the same GUID may appear more than once.
            List<UpdateIdentityModel> listofUpdatesinDevice = new List<UpdateIdentityModel>();
            var downloadedUpdates = LoadUpdateList(UpdateStatusEnum.downloadedupdates);
            var updatesOnDevice = LoadUpdateList(UpdateStatusEnum.availableupdates);
            var updatesServicing = LoadUpdateList(UpdateStatusEnum.servicingupdates);
            var updateHistoryModels = LoadUpdateList(UpdateStatusEnum.historyupdates);
            listofUpdatesinDevice.AddRange(downloadedUpdates);
            listofUpdatesinDevice.AddRange(updatesOnDevice);
            listofUpdatesinDevice.AddRange(updatesServicing);
            listofUpdatesinDevice.AddRange(updateHistoryModels);

            // The lambda captures the four lists and the combined list. None of them is changed
            // after this point, so the thread reads them without locking.
            new Thread(() =>
            {
                // Pairs each item with its position and groups by position / 100. For example, 250
                // items give batches of 100, 100 and 50, in list order.
                var updateBatches = listofUpdatesinDevice.Select((item, index) => new
                {
                    update = item,
                    index
                })
                .GroupBy(a => a.index / 100)
                .Select(g => g.Select(y => y.update));

                var metadataCollection = new UpdateMetaDataModel();
                metadataCollection.UpdateMetadataList = new List<MetadataInfoModel>();
                // updateBatches is a deferred query, so Count and ElementAt each run the
                // index-and-group pipeline over the whole list again.
                for (int counter = 0; counter < (updateBatches.Count()); counter++)
                {
                    // Every batch performs the whole four-request exchange again, including
                    // fetching configuration and cookies, rather than reusing them between
                    // batches.
                    var res = GetMicrosoftUpdateMetaDataFromSoapService(updateBatches.ElementAt(counter));
                    // A null result means some step for this batch failed and was already logged.
                    // The batch contributes nothing and the loop moves on.
                    if (res != null && res.UpdateMetadataList != null)
                        metadataCollection.UpdateMetadataList.AddRange(res.UpdateMetadataList);
                }

                if (metadataCollection != null)
                {
                    // The argument order maps each list to a status. The downloaded
                    // (succeeded-history) list fills the installable slot, so its GUIDs are tagged
                    // installableupdates unless they also appear in the failed-history list.
                    var metaDataList = MergeMetadataInfo(metadataCollection,
                   updatesOnDevice,
                   updatesServicing,
                   downloadedUpdates,
                   updateHistoryModels);

                    // Enumerating here is what applies the statuses. GroupBy on UpdateGuid keeps
                    // the first entry per GUID in batch order, so duplicates from overlapping
                    // lists are written once. Entries without a GUID all share the null key and
                    // collapse into one.
                    ResultWriter.WriteDataToFile(JsonConvert.SerializeObject(metaDataList.GroupBy(u => u.UpdateGuid).Select(grp => grp.FirstOrDefault())));
                }
            }).Start();
        }
        catch (Exception e)
        {
            // Only exceptions raised while loading the lists or starting the thread reach this
            // handler.
            Logger.LogException(e);
        }
    }

    /// <summary>
    /// Maps a status to a Windows Update search criterion. Only availableupdates and
    /// servicingupdates get a query string. Every other status leaves it empty, which only the
    /// history-based statuses can use.
    /// </summary>
    private static List<UpdateIdentityModel> LoadUpdateList(UpdateStatusEnum updateStatus)
    {
        var identifier = string.Empty;
        switch (updateStatus)
        {
            case UpdateStatusEnum.availableupdates:
                identifier = "{59DCE67E-3919-4608-950A-8284BCA2CE4B}"; break;
            case UpdateStatusEnum.servicingupdates:
                identifier = "{41723DB7-02F5-4943-AEAC-19FDA4299B75}"; break;
        }
        // With an empty query and a status other than history or downloaded, the callee returns an
        // empty list.
        return GetListOfUpdatesInstalledOrInstallableOnDevice(identifier, updateStatus);
    }


    /// <summary>
    /// Builds identity records (GUID plus revision) either from the update history or from a search
    /// query. Which source is used depends on status, not on queryString.
    /// </summary>
    private static List<UpdateIdentityModel> GetListOfUpdatesInstalledOrInstallableOnDevice(string queryString, UpdateStatusEnum status)
    {
        IUpdateSearcher updateSearcher = null;
        var updatesToReturn = new List<UpdateIdentityModel>();
        try
        {
            updateSearcher = CreateUpdateSearcherObject();
            // Both history-based statuses read the same history and differ only in which result
            // code they keep.
            if (status == UpdateStatusEnum.historyupdates || status == UpdateStatusEnum.downloadedupdates)
            {
                var historyCount = updateSearcher.GetTotalHistoryCount();
                // Queries the entire history from index 0. The loop below relies on the returned
                // collection holding historyCount entries.
                var historyEntries = updateSearcher.QueryHistory(0, historyCount);
                for (int historyIndex = 0; historyIndex < historyCount; historyIndex++)
                {
                    var historyEntry = historyEntries[historyIndex];
                    // historyupdates keeps only failed entries from the last three months. For
                    // example, an entry dated 1 January is kept until 1 April, measured against
                    // local time.
                    if (historyEntry.ResultCode == UpdateState.orcFailed && status == UpdateStatusEnum.historyupdates)
                    {
                        if (historyEntry.Date.AddMonths(3) > DateTime.Now)
                        {
                            var guidInfo = new UpdateIdentityModel
                            {
                                UpdateGuid = historyEntry.UpdateIdentity.UpdateID,
                                RevisionNumber = historyEntry.UpdateIdentity.RevisionNumber
                            };

                            updatesToReturn.Add(guidInfo);
                        }
                    }
                    else
                    {
                        // downloadedupdates keeps succeeded entries. Failed entries fall through
                        // to this branch too, but the result-code check drops them.
                        if (historyEntry.ResultCode == UpdateState.orcSucceeded &&
                            status == UpdateStatusEnum.downloadedupdates)
                        {
                            var guidInfo = new UpdateIdentityModel
                            {
                                UpdateGuid = historyEntry.UpdateIdentity.UpdateID,
                                RevisionNumber = historyEntry.UpdateIdentity.RevisionNumber
                            };
                            // Succeeded entries whose GUID is listed in
                            // ApplicationConstants.OSUpdates are left out of the downloaded list.
                            if (!ApplicationConstants.OSUpdates.Contains(guidInfo.UpdateGuid))
                            {
                                updatesToReturn.Add(guidInfo);
                            }
                        }
                    }
                }
            }
            else if (!string.IsNullOrWhiteSpace(queryString))
            {
                // Each search hit contributes its identity's GUID and revision. No deduplication
                // is done here.
                foreach (SearchResultItem update in updateSearcher.Search(queryString).Updates)
                {
                    var guidInfo = new UpdateIdentityModel
                    {
                        UpdateGuid = update.Identity.UpdateID,
                        RevisionNumber = update.Identity.RevisionNumber
                    };
                    updatesToReturn.Add(guidInfo);
                }
            }
        }
        catch (Exception e)
        {
            // An exception anywhere in the search or history read is logged, and the entries
            // collected before it are still returned.
            Logger.LogException(e);
        }

        return updatesToReturn;
    }

    /// <summary>
    /// A new session and searcher are created on every call. Each of the four list loads uses its
    /// own.
    /// </summary>
    private static IUpdateSearcher CreateUpdateSearcherObject()
    {
        var wuSession = new UpdateSession();
        return wuSession.CreateUpdateSearcher();
    }

    /// <summary>
    /// Runs the four requests in order for one batch, since each needs the previous response.
    /// Returns null as soon as any step yields null; otherwise returns whatever the SyncUpdates
    /// parse produced, which may itself be null.
    /// </summary>
    private static UpdateMetaDataModel GetMicrosoftUpdateMetaDataFromSoapService(IEnumerable<UpdateIdentityModel> updateBatch)
    {
        var configureWSUSOperation = GetConfiguration();

        if (configureWSUSOperation == null)
            return null;

        var authorizationCookieModel = GetAuthorizationCookie(configureWSUSOperation);
        if (authorizationCookieModel == null)
            return null;

        var cookieModel = GetCookieFromAuthorizationCookie(authorizationCookieModel);
        if (cookieModel == null)
            return null;

        var metadataInfo = GetMetadataInfoModelsbyUpdateId(cookieModel, updateBatch);

        return metadataInfo;
    }

    /// <summary>
    /// Builds the GetConfiguration envelope. Its body carries no parameters, so the request is the
    /// same on every call.
    /// </summary>
    private static SoapRequestModel GetConfigurationXmlContent()
    {
        var getConfigurationModel = new SoapRequestModel
        {
            SoapUrl = "https://fe2.update.microsoft.com/ClientWebService/client.asmx",
            SoapAction = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService/GetConfiguration"
        };

        var content = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
        content.AppendLine();
        content
            .AppendLine(
                "<s:Envelope xmlns:a=\"http://www.w3.org/2005/08/addressing\"  xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\">")
            .AppendLine("<s:Body><GetConfiguration xmlns=\"http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService\"></GetConfiguration>")
            .AppendLine("</s:Body>")
            .AppendLine("</s:Envelope>");

        getConfigurationModel.SoapXml = content.ToString();
        return getConfigurationModel;
    }

    /// <summary>
    /// Reads the plug-in ID and reporting URL from each namespaced return element. If there are
    /// several, the last one wins; if there are none, both stay as empty strings.
    /// </summary>
    private static GetConfigResponseModel GetConfigurationXmlResponse(string soapResponse)
    {
        var pluginId = string.Empty;
        var serviceUrl = string.Empty;
        var xDoc = new XmlDocument();
        xDoc.LoadXml(soapResponse);
        var nsMgr = new XmlNamespaceManager(xDoc.NameTable);
        nsMgr.AddNamespace("content", "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService");
        var nodeList = xDoc.SelectNodes("//content:return", nsMgr);
        foreach (XmlNode node in nodeList)
        {
            // Contains is a substring test on the inner XML. If the name occurs only deeper than a
            // direct child, the indexer returns null, this line throws, and GetConfiguration
            // returns null.
            pluginId = node.InnerXml.Contains("AuthPlugInIDs") ? node["AuthPlugInIDs"].InnerText : null;
            serviceUrl = node.InnerXml.Contains("ReportingUrl") ? node["ReportingUrl"].InnerText : null;
        }

        return new GetConfigResponseModel { PlugInID = pluginId, ServiceUrl = serviceUrl };
    }

    /// <summary>
    /// Builds the GetCookie request, posted to the reporting URL taken from the configuration
    /// response. The WS-Addressing header repeats that URL and the action.
    /// </summary>
    private static SoapRequestModel GetAuthorizationCookieXmlContent(GetConfigResponseModel model)
    {
        var cookieXmlContent = new SoapRequestModel();
        // The service URL comes from the configuration response. If it is null, the post throws;
        // GetAuthorizationCookie catches that and returns null.
        cookieXmlContent.SoapUrl = model.ServiceUrl;
        cookieXmlContent.SoapAction = "http://www.microsoft.com/SoftwareDistribution/Server/ServerSyncWebService/ServerSyncWebService/GetCookie";

        var content = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
        content.AppendLine();
        content
            .AppendLine(
                "<s:Envelope xmlns:a=\"http://www.w3.org/2005/08/addressing\"  xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\">");

        content.AppendLine(string.Format("<s:Header><a:Action>{0}</a:Action><a:To>{1}</a:To></s:Header>", cookieXmlContent.SoapAction, model.ServiceUrl));
        content.AppendLine("<s:Body><GetCookie xmlns=\"http://www.microsoft.com/SoftwareDistribution/Server/ServerSyncWebService/ServerSyncWebService\">");
        // oldCookie is sent as xsi:nil, so a new authorization cookie is requested instead of
        // renewing an existing one.
        content.AppendLine("<request><oldCookie i:nil='true' xmlns:i='http://www.w3.org/2001/XMLSchema-instance'/></request>");
        content.AppendLine("</GetCookie>");
        content.AppendLine("</s:Body>");
        content.AppendLine("</s:Envelope>");

        cookieXmlContent.SoapXml = content.ToString();
        return cookieXmlContent;
    }

    /// <summary>
    /// Extracts PlugInId and CookieData from each AuthorizationCookie element, with the last one
    /// winning. A child that is named but not direct throws, and GetAuthorizationCookie returns
    /// null.
    /// </summary>
    private static AuthorizationCookieResponseModel GetAuthorizationCookieResponse(string soapResponse)
    {
        var cookie = string.Empty;
        var pluginId = string.Empty;
        var xDoc = new XmlDocument();
        xDoc.LoadXml(soapResponse);
        var nsMgr = new XmlNamespaceManager(xDoc.NameTable);
        nsMgr.AddNamespace("content", "http://www.microsoft.com/SoftwareDistribution/Server/ServerSyncWebService/ServerSyncWebService");
        var nodeList = xDoc.SelectNodes("//content:AuthorizationCookie", nsMgr);
        foreach (XmlNode node in nodeList)
        {
            pluginId = node.InnerXml.Contains("PlugInId") ? node["PlugInId"].InnerText : null;
            cookie = node.InnerXml.Contains("CookieData") ? node["CookieData"].InnerText : null;
        }

        return new AuthorizationCookieResponseModel { PlugInID = pluginId, CookieData = cookie };
    }

    /// <summary>
    /// Builds the RefreshCookie request that turns the authorization cookie into the encrypted
    /// cookie SyncUpdates needs. It is posted to the client web service, not the reporting URL.
    /// </summary>
    private static SoapRequestModel GetCookieXmlContent(AuthorizationCookieResponseModel model)
    {
        var cookieXmlContent = new SoapRequestModel { SoapUrl = "https://fe2.update.microsoft.com/ClientWebService/client.asmx", SoapAction = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService/RefreshCookie" };
        var content = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
        content.AppendLine();
        content
            .AppendLine(
                "<s:Envelope xmlns:a=\"http://www.w3.org/2005/08/addressing\"  xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\">");
        content.AppendLine("<s:Body><RefreshCookie xmlns=\"http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService\">");
        content.AppendLine("<authCookies>");
        content.AppendLine("<AuthorizationCookie xmlns:b='http://schemas.datacontract.org/2004/07/Microsoft.SoftwareDistribution.Server.DataContracts.SimpleClasses' xmlns:i='http://www.w3.org/2001/XMLSchema-instance'>");
        // The plug-in ID and cookie data are formatted into the XML as received, with no escaping.
        // A null value yields an empty element.
        content.AppendLine(string.Format("<b:PlugInId>{0}</b:PlugInId>", model.PlugInID));
        content.AppendLine(string.Format("<b:CookieData>{0}</b:CookieData>", model.CookieData));
        content.AppendLine("</AuthorizationCookie>");
        content.AppendLine("</authCookies>");
        content.AppendLine("<oldCookie i:nil='true' xmlns:i='http://www.w3.org/2001/XMLSchema-instance'/>");
        content.AppendLine("</RefreshCookie>");
        content.AppendLine("</s:Body>");
        content.AppendLine("</s:Envelope>");

        cookieXmlContent.SoapXml = content.ToString();
        return cookieXmlContent;
    }

    /// <summary>
    /// Reads Expiration and EncryptedData from each encryptedData element in the client web service
    /// namespace. XPath names are case-sensitive, so only that exact element name matches.
    /// </summary>
    private static CookieResponseModel GetCookieResponse(string soapResponse)
    {
        var cookie = string.Empty;
        var expiration = string.Empty;
        var xDoc = new XmlDocument();
        xDoc.LoadXml(soapResponse);
        var nsMgr = new XmlNamespaceManager(xDoc.NameTable);
        nsMgr.AddNamespace("content", "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService");
        var nodeList = xDoc.SelectNodes("//content:encryptedData", nsMgr);
        foreach (XmlNode node in nodeList)
        {
            expiration = node.InnerXml.Contains("Expiration") ? node["Expiration"].InnerText : null;
            cookie = node.InnerXml.Contains("EncryptedData") ? node["EncryptedData"].InnerText : null;
        }

        return new CookieResponseModel { Expiration = expiration, EncryptedData = cookie };
    }

    /// <summary>
    /// Builds the SyncUpdates request listing the batch's identities under
    /// InstalledNonLeafUpdateIDs, with ExpressQuery set to false, and includes the refreshed
    /// cookie.
    /// </summary>
    private static SoapRequestModel SyncUpdatesXmlContent(CookieResponseModel model, IEnumerable<UpdateIdentityModel> updateBatch)
    {
        var soapRequestModel = new SoapRequestModel();
        soapRequestModel.SoapUrl = "https://fe2.update.microsoft.com/ClientWebService/client.asmx";
        soapRequestModel.SoapAction = "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService/SyncUpdates";

        var xmlContent = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
        xmlContent.AppendLine();
        xmlContent
            .AppendLine(
                "<s:Envelope xmlns:a=\"http://www.w3.org/2005/08/addressing\"  xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\">");
        xmlContent.AppendLine("<s:Body><SyncUpdates xmlns=\"http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService\">");
        xmlContent.AppendLine("<cookie>");
        xmlContent.AppendLine(string.Format("<Expiration xmlns='http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService'>{0}</Expiration>", model.Expiration));
        xmlContent.AppendLine(string.Format("<EncryptedData xmlns='http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService'>{0}</EncryptedData>", model.EncryptedData));
        xmlContent.AppendLine("</cookie>");
        xmlContent.AppendLine("<parameters><ExpressQuery>false</ExpressQuery><InstalledNonLeafUpdateIDs xmlns:d='http://schemas.microsoft.com/2003/10/Serialization/Arrays'>");
        // updateBatch is a deferred query over a group, so Count and each ElementAt call enumerate
        // it again from the start.
        for (int counter = 0; counter < updateBatch.Count(); counter++)
        {
            // Skips identities whose revision number has fewer than three characters as text. A
            // revision of 200 is sent, while 99 or -5 is skipped. A batch where all are skipped
            // still sends an empty list.
            if (updateBatch.ElementAt(counter).RevisionNumber.ToString().Length < 3)
                continue;

            xmlContent.AppendLine("<d:int>");
            // Each identity becomes a d:int element holding two int children, first the update
            // GUID and then the revision number.
            xmlContent.AppendLine(string.Format("<int xmlns='http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService'>{0}</int>", updateBatch.ElementAt(counter).UpdateGuid));
            xmlContent.AppendLine(string.Format("<int xmlns='http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService'>{0}</int>", updateBatch.ElementAt(counter).RevisionNumber));
            xmlContent.AppendLine("</d:int>");
        }
        xmlContent.AppendLine("</InstalledNonLeafUpdateIDs></parameters>");
        xmlContent.AppendLine("</SyncUpdates>");
        xmlContent.AppendLine("</s:Body>");
        xmlContent.AppendLine("</s:Envelope>");
        soapRequestModel.SoapXml = xmlContent.ToString();
        return soapRequestModel;
    }

    /// <summary>
    /// Parses the SyncUpdates response into one metadata entry per NewUpdate element. Returns null
    /// if anything throws, which discards the whole batch rather than just the faulty update.
    /// </summary>
    private static UpdateMetaDataModel GetUpdateMetaDataModel(string soapResponse)
    {
        var updateInfo = new MetadataInfoModel();
        UpdateMetaDataModel updateMetaDataModel = new UpdateMetaDataModel();
        updateMetaDataModel.UpdateMetadataList = new List<MetadataInfoModel>();
        UpdateMetaDataModel result = null;
        try
        {
            // Remove encoding of xml data to allow for parsing
            soapResponse = soapResponse.Replace("&lt;", "<");
            // Only &lt; and &gt; are unescaped. This turns the embedded update XML into real
            // elements; other entities such as &amp; are left as they are.
            soapResponse = soapResponse.Replace("&gt;", ">");

            var xDoc = new XmlDocument();
            xDoc.LoadXml(soapResponse);
            var nsMgr = new XmlNamespaceManager(xDoc.NameTable);
            nsMgr.AddNamespace("content", "http://www.microsoft.com/SoftwareDistribution/Server/ClientWebService");

            // An unprefixed name in XPath matches only elements in no namespace, so this finds
            // NewUpdate only where no default namespace applies after unescaping.
            var nodeList = xDoc.SelectNodes("//NewUpdate", nsMgr);
            foreach (XmlNode node in nodeList)
            {
                // A fresh entry is created for every NewUpdate. One with blank text is still
                // added, with only an empty CategoryGuid list and no GUID.
                updateInfo = new MetadataInfoModel();
                updateInfo.CategoryGuid = new List<string>();
                if (!string.IsNullOrWhiteSpace(node.InnerText))
                {
                    var updateInfoXml = node.InnerXml;
                    var updateXmlDoc = new XmlDocument();
                    // The inner XML may hold several sibling elements. Wrapping it in a single
                    // root element makes it loadable as one document.
                    var xmlSb = new StringBuilder("<root>");
                    xmlSb.Append(updateInfoXml);
                    xmlSb.Append(@"</root>");
                    updateXmlDoc.LoadXml(xmlSb.ToString());

                    // If no UpdateInfo element is found, the InnerText access throws and the whole
                    // parse returns null.
                    var updateInfoNode = updateXmlDoc.SelectSingleNode("//UpdateInfo", nsMgr);
                    if (!string.IsNullOrWhiteSpace(updateInfoNode.InnerText))
                    {
                        updateInfo.UpdateGuid = updateInfoNode["ID"].InnerText;
                    }

                    var namespaceManager = new XmlNamespaceManager(xDoc.NameTable);
                    namespaceManager.AddNamespace("un", "http://www.microsoft.com/msus/2002/12/UpdateHandler");

                    var updateInformationNode = updateXmlDoc.SelectSingleNode("//un:UpdateInformation", namespaceManager);

                    // Missing IsLeaf or CreationDate attributes make the indexer return null and
                    // this line throw, so each UpdateInformation element must carry both.
                    updateInfo.UpdateType = updateInformationNode.Attributes != null ? updateInformationNode.Attributes["IsLeaf"].Value : null;
                    updateInfo.PublishedDate = updateInformationNode.Attributes != null ? updateInformationNode.Attributes["CreationDate"].Value : null;

                    updateInfo.KbArticleId = updateInformationNode.InnerXml.Contains("KBArticleID") ? updateInformationNode["KBArticleID"].InnerText : null;
                    var localizedPropertiesNodes = updateXmlDoc.SelectNodes("//un:LocalizedProperties", namespaceManager);
                    if (localizedPropertiesNodes.Count != 0)
                    {
                        foreach (XmlNode localizedProperties in localizedPropertiesNodes)
                        {
                            if (string.IsNullOrWhiteSpace(localizedProperties.InnerText)) continue;
                            var language = localizedProperties.InnerXml.Contains("Language") ? localizedProperties["Language"].InnerText : null;
                            // Only the first LocalizedProperties block with non-blank text and
                            // Language exactly "en" supplies the title, description and link.
                            // Without such a block, these stay unset.
                            if (language != "en") continue;

                            updateInfo.Title = localizedProperties.InnerXml.Contains("Title") ? localizedProperties["Title"].InnerText : null;
                            updateInfo.Description = localizedProperties.InnerXml.Contains("Description") ? localizedProperties["Description"].InnerText : null;
                            updateInfo.MoreInfoUrl = localizedProperties.InnerXml.Contains("MoreInfoUrl") ? localizedProperties["MoreInfoUrl"].InnerText : null;
                            break;
                        }
                    }

                    var categoryNodeList = updateXmlDoc.SelectNodes("//un:Category", namespaceManager);
                    if (categoryNodeList.Count != 0)
                    {
                        foreach (XmlNode nodeCategory in categoryNodeList)
                        {
                            if (string.IsNullOrWhiteSpace(nodeCategory.InnerXml)) continue;
                            // Keeps only categories whose Type attribute equals Classification,
                            // ignoring case. An element without attributes is skipped, but one
                            // with attributes and no Type throws.
                            if (nodeCategory.Attributes.Count == 0 || !nodeCategory.Attributes["Type"].Value.Equals(
                                "Classification", StringComparison.InvariantCultureIgnoreCase)) continue;
                            // The classification ID is taken from the ID attribute of the nested
                            // Category child element.
                            var classificationId = nodeCategory["Category"].Attributes["ID"].Value;
                            updateInfo.CategoryGuid.Add(classificationId);
                        }
                    }

                    // The collected classification IDs are also stored as a single string built by
                    // ListHelper.ToCommaSeparatedString. When none were found, the list passed in
                    // is empty.
                    updateInfo.ClassificationGUID = ListHelper.ToCommaSeparatedString(updateInfo.CategoryGuid);
                }

                updateMetaDataModel.UpdateMetadataList.Add(updateInfo);
            }

            result = updateMetaDataModel;
        }
        catch (Exception ex)
        {
            // Logging here is the only trace of the failure. The caller sees just the null result
            // and skips the batch.
            Logger.LogException(ex);
        }

        return result;
    }

    /// <summary>
    /// Posts the configuration request and parses the reply. A network or parse failure is logged
    /// and yields null, which stops the batch.
    /// </summary>
    private static GetConfigResponseModel GetConfiguration()
    {
        GetConfigResponseModel res = null;
        try
        {
            res = GetConfigurationXmlResponse(SoapClient.PostUrl(GetConfigurationXmlContent()));
        }
        catch (Exception e)
        {
            Logger.LogException(e);
        }
        return res;
    }

    /// <summary>
    /// A null reporting URL, a failed post or an unexpected reply all end up here as a logged
    /// exception and a null result.
    /// </summary>
    private static AuthorizationCookieResponseModel GetAuthorizationCookie(GetConfigResponseModel model)
    {
        AuthorizationCookieResponseModel res = null;
        try
        {
            res = GetAuthorizationCookieResponse(SoapClient.PostUrl(GetAuthorizationCookieXmlContent(model)));
        }
        catch (Exception e)
        {
            Logger.LogException(e);
        }
        return res;
    }

    /// <summary>
    /// Exchanges the authorization cookie for the encrypted cookie. Failures yield null, which
    /// GetMicrosoftUpdateMetaDataFromSoapService treats as the end of the batch.
    /// </summary>
    private static CookieResponseModel GetCookieFromAuthorizationCookie(AuthorizationCookieResponseModel model)
    {
        CookieResponseModel res = null;
        try
        {
            res = GetCookieResponse(SoapClient.PostUrl(GetCookieXmlContent(model)));
        }
        catch (Exception e)
        {
            Logger.LogException(e);
        }
        return res;
    }

    /// <summary>
    /// Sends one SyncUpdates request per batch and parses it. Returns null on a failed post, as
    /// well as whenever GetUpdateMetaDataModel itself returns null.
    /// </summary>
    private static UpdateMetaDataModel GetMetadataInfoModelsbyUpdateId(CookieResponseModel cookieResponseModel, IEnumerable<UpdateIdentityModel> identityModels)
    {
        UpdateMetaDataModel res = null;

        // Get Syncupdate/Client update per request
        try
        {
            res = GetUpdateMetaDataModel(SoapClient.PostUrl(SyncUpdatesXmlContent(cookieResponseModel, identityModels)));
        }
        catch (Exception e)
        {
            Logger.LogException(e);
        }
        return res;
    }
}
