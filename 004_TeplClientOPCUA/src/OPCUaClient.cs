/*
 * Reads historical values of one OPC UA node and returns them as a list of ParametrValue,
 * optionally thinned to daily or monthly points. The constructor fetches the endpoint from the
 * server, regenerates a self-signed application certificate in the LocalMachine "My" store and
 * loads it into the security configuration. Connect must succeed before ReadArhiv or BrowseStruct
 * are used, since both work through m_session. ReadArhiv repeats HistoryRead requests until the
 * server returns no continuation point, then hands the collected values to FilterByTypeArh. A
 * service error during reading disconnects and tries to reconnect, so the same session and
 * connected flag are shared by every public method.
 */
using System;
using System.Collections;
using Opc.Ua;
using System.Net;
using Opc.Ua.Client;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua.Bindings;
using DeviceWork;
using System.Collections.Generic;
using Logging;	

namespace TeplClientOPC_UA
{
    public class OPCUAClient
    {
        /// <summary>
        /// Created in Connect and set back to null by Disconnect or by a failed first Connect.
        /// </summary>
        Session m_session;
        SessionChannel m_channel;
        /// <summary>
        /// Set only by the credentials constructor; otherwise it stays null and is passed to
        /// Session.Open as is.
        /// </summary>
        IUserIdentity m_identity;
        ConfiguredEndpoint m_endpoint;
        BindingFactory m_bindingFactory;
        ConfiguredEndpointCollection m_endpointCache;

        X509Certificate2 m_appCertificate;

        /// <summary>
        /// Used as the certificate subject when removing, creating and finding the certificate, and
        /// inside the application URI.
        /// </summary>
        const string appName = "TeplClientOPC_UA";
        /// <summary>
        /// Becomes true only after Session.Open succeeds and false only in Disconnect.
        /// </summary>
        private bool connected = false;

        public bool Connected
        {
            get { return connected; }
        }

        private ApplicationConfiguration m_configuration;

        public OPCUAClient(string url)
        {
            m_configuration = new ApplicationConfiguration();
            m_configuration.ClientConfiguration = new ClientConfiguration();
            // The session timeout is in milliseconds, so 5000 means five seconds.
            m_configuration.ClientConfiguration.DefaultSessionTimeout = 5000;
            
            m_bindingFactory = new BindingFactory(ServiceMessageContext.GlobalContext);
            // The URL scheme of the endpoint picks the binding: "http" uses SOAP/XML and "opc.tcp"
            // uses the binary TCP transport.
            m_bindingFactory.Add("http", typeof(UaSoapXmlBinding));
            m_bindingFactory.Add("opc.tcp", typeof(UaTcpBinding));
            m_endpointCache = new ConfiguredEndpointCollection();
            m_endpoint = m_endpointCache.Create(url);
            // This contacts the server to fetch its endpoint description, so the server must be
            // reachable when the client is constructed.
            m_endpoint.UpdateFromServer(m_bindingFactory);
            
            // This must run before Find below so that the newly created certificate is the one
            // found; its failures are only logged, so Find may then find no certificate.
            RemoveAndInstallCertificate();
            
            m_configuration.SecurityConfiguration.ApplicationCertificate = new CertificateIdentifier();
            // These point the lookup at the same LocalMachine "My" store that
            // RemoveAndInstallCertificate writes to.
            m_configuration.SecurityConfiguration.ApplicationCertificate.StoreType = "My";
            m_configuration.SecurityConfiguration.ApplicationCertificate.StorePath = "LocalMachine";
            m_configuration.SecurityConfiguration.ApplicationCertificate.SubjectName = appName;
            m_appCertificate = m_configuration.SecurityConfiguration.ApplicationCertificate.Find();
            m_configuration.SecurityConfiguration.ApplicationCertificate.Certificate = m_appCertificate;
            m_configuration.CertificateValidator = new CertificateValidator();
            // The validator is updated only after the application certificate is set, so it sees
            // the final security settings.
            m_configuration.CertificateValidator.Update(m_configuration);
        }

        public OPCUAClient(string url, string username, string password)
            : this(url)
        {
            // Only an empty user name leaves the identity unset.
            if (username != string.Empty)
                m_identity = new UserIdentity(username, password);
        }

        /// <summary>
        /// Errors are swallowed because an exception thrown from a finalizer would end the process.
        /// </summary>
        ~OPCUAClient()
        {
            try
            {
                if (Connected == true)
                {
                    this.Disconnect();
                }
            }
            catch
            {
            }
            
        }

        public bool Connect()
        {
            try
            {
                // The application certificate loaded in the constructor is used to secure the
                // channel.
                m_channel = Opc.Ua.SessionChannel.Create(m_configuration,
                    m_endpoint.Description,
                    m_endpoint.Configuration,
                    m_bindingFactory,
                    m_appCertificate,
                    null);
                m_session = new Session(m_channel, m_configuration, m_endpoint);
                m_session.ReturnDiagnostics = DiagnosticsMasks.All;
                // SessionKeepAlive only logs a bad status; it does not reconnect.
                m_session.KeepAlive += new KeepAliveEventHandler(SessionKeepAlive);
                       
                // Each session gets a new GUID as its name.
                m_session.Open(Guid.NewGuid().ToString(), m_identity);

                connected = true;
                return true;
            }
            catch (Exception e)
            {
                Logger.AddMessage(e);
                // Cleanup runs only while the client is not marked connected.
                if (!connected)
                {
                    if (m_session != null) m_session.Dispose();     // the session disposes its channel
                    else if (m_channel != null) m_channel.Dispose();
                    // Clearing the reference stops Disconnect and later calls from using a
                    // disposed session.
                    m_session = null;
                }
                return false;
            }

        }

        public void CancelAllTasks()
        {
           
        }
        
        /// <summary>
        /// Builds a reference description for the Objects folder from the session's node cache and
        /// takes its display text; a session must already be open, because m_session is used
        /// directly.
        /// </summary>
        public void BrowseStruct()
        {
            Browser browser = new Browser(this.m_session);
            browser.BrowseDirection = BrowseDirection.Forward;
            browser.ReferenceTypeId = null;
            browser.IncludeSubtypes = true;
            browser.NodeClassMask = 0;
            browser.ContinueUntilDone = false;

            NodeId rootId = Objects.ObjectsFolder;
            Opc.Ua.INode result = browser.Session.NodeCache.Find(rootId);
            if (result != null)
            {
                ReferenceDescription rootDescription = new ReferenceDescription();
                rootDescription.ReferenceTypeId = ReferenceTypeIds.References;
                rootDescription.IsForward = true;
                rootDescription.NodeId = result.NodeId;
                rootDescription.NodeClass = result.NodeClass;
                rootDescription.BrowseName = result.BrowseName;
                rootDescription.DisplayName = result.DisplayName;
                rootDescription.TypeDefinition = null;               

                string text = this.GetTargetText(rootDescription);
            }
        }


        public void Disconnect()
        {
            // Both checks are needed, because a failed Connect can leave the flag and the session
            // out of step.
            if (Connected == true && m_session != null)
            {
                m_session.Close();
                m_session.Dispose();
                m_session = null;
                connected = false;
            }                    
        }

        

        private void SessionKeepAlive(Session sender, KeepAliveEventArgs e)
        {
            if (sender == null)
            { Logger.AddMessage("[SessionKeepAlive] sender is NULL"); }
            if (e != null)
            {
                if (!ServiceResult.IsGood(e.Status))
                    Logger.AddMessage("[SessionKeepAlive] e.Status is "+ e.Status.SymbolicId);
            }
        }

        /// <summary>
        /// Prefers the display text and falls back to the browse name; for example, an empty
        /// DisplayName with BrowseName "Objects" gives "Objects", and a null reference gives null.
        /// </summary>
        private string GetTargetText(ReferenceDescription reference)
        {
            if (reference != null)
            {
                if (reference.DisplayName != null)
                {
                    if (!string.IsNullOrEmpty(reference.DisplayName.Text))
                    {
                        return reference.DisplayName.Text;
                    }
                }

                if (reference.BrowseName != null)
                {
                    return reference.BrowseName.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes every certificate in LocalMachine "My" whose subject matches appName, then
        /// creates a new one with key size 1024 and lifetime argument 10; any failure, such as
        /// missing write rights to the store, is logged and construction goes on.
        /// </summary>
        private void RemoveAndInstallCertificate()
        {
            X509Store store = new X509Store("My", StoreLocation.LocalMachine);

            try
            {
                store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

                foreach (X509Certificate2 certificate in
                    store.Certificates.Find(X509FindType.FindBySubjectName, appName, false))
                {
                    store.Remove(certificate);
                }

                // The host name is used both as the certificate's DNS name and in the URI; host
                // "PC1" gives "urn:PC1:TeplClientOPC_UA".
                string hostName = Dns.GetHostName();

                List<string> domainNames = new List<string>();
                domainNames.Add(hostName);

                new Opc.Ua.CertificateFactory().CreateCertificate(
                    StoreLocation.LocalMachine,
                    "My",
                    appName,
                    Utils.Format("urn:{0}:{1}", hostName, appName),
                    domainNames,
                    null,
                    1024,
                    10);
            }

            catch (Exception e)
            {
                Logger.AddMessage(e);
            }

            finally
            {
                // The store is closed even when removal or creation throws.
                store.Close();
            }

       
        }

        /// <summary>
        /// Returns an ArrayList of ParametrValue filtered by typeArh, or null when the client is
        /// not connected or any error occurs.
        /// </summary>
        public object ReadArhiv(string point, DateTime startdate, DateTime enddate, int typeArh)
        {
           ArrayList arrTemp = null;

            try
            {
                if (Connected)
                {
                    NodeId nodeId = new NodeId(point);

                    // Добавление истории
                    HistoryReadValueIdCollection nodesToRead = new HistoryReadValueIdCollection();

                    HistoryReadValueId nodeToRead = new HistoryReadValueId();
                    nodeToRead.NodeId = nodeId;
                    
                    nodesToRead.Add(nodeToRead);

                    HistoryReadResultCollection results;
                    DiagnosticInfoCollection diagnosticInfos;

                    // read history for variable(s).
                    RequestHeader requestHeader = new RequestHeader();
                    requestHeader.ReturnDiagnostics = (uint)DiagnosticsMasks.All;
                    
                    ReadRawModifiedDetails details = new ReadRawModifiedDetails();
                    // With IsReadModified false the server returns raw stored values for the time
                    // range rather than modified ones.
                    details.IsReadModified = false;
                    details.StartTime = startdate;
                    details.EndTime = enddate;

                    ExtensionObject data = new ExtensionObject(NodeId.ToExpandedNodeId(nodeId, m_session.NamespaceUris));
                    data.Body = details;

                    ArrayList arrayArh = new ArrayList();
                    // Each pass sends every node with its current continuation point, so the later
                    // passes ask only for the rest of the period.
                    do
                    {
                       ResponseHeader responseHeader = this.m_session.HistoryRead(
                            requestHeader,
                            data,
                            TimestampsToReturn.Source,
                            false,
                            nodesToRead,
                            out results,
                            out diagnosticInfos);

                        for (int i = 0; i <results.Count; i++)
                        {
                            // A bad result is logged and skipped, but its continuation point is
                            // still copied below.
                            if (StatusCode.IsBad(results[i].StatusCode))
                            {
                                ServiceResult result = ClientBase.GetResult(results[i].StatusCode, i, diagnosticInfos, responseHeader);
                                Logger.AddMessage(String.Format("History Read Failed for {0} Error: {1}", nodesToRead[i].NodeId, result.ToLongString()));
                           
                            }
                            else
                            {
                                HistoryData values = (HistoryData)results[i].HistoryData.Body;

                                Logger.AddMessage("Arhivs for " + nodesToRead[i].NodeId);
                          
                                foreach (DataValue value in values.DataValues)
                                {
                                    if (StatusCode.IsGood(value.StatusCode))
                                    {
                                        // The comparison is strict, so a value stamped exactly at
                                        // startdate is dropped; with a start of 00:00, a value at
                                        // 00:00 is lost and one at 00:01 is kept.
                                        if (value.SourceTimestamp > startdate)
                                        {
                                                ParametrValue arhValue = new ParametrValue();
                                                arhValue.Time = value.SourceTimestamp;
                                                arhValue.Value = value.Value;
                                                // Every value that passes gets the same fixed
                                                // quality of 192.
                                                arhValue.Qualit = 192;

                                                arrayArh.Add(arhValue);
                                            
                                            Logger.AddMessage(String.Format("History Readed Value: {0} | SourceTimestamp: {1} | StatusCode: {2}", value.Value, value.SourceTimestamp, value.StatusCode));
                                        
                                        }
                                    
                                    }
                           
                                }
                            }
                            nodesToRead[i].ContinuationPoint = results[i].ContinuationPoint;   // the server sent part of the period: the rest is read from here
                        }
                    } while (nodesToRead.Exists(n => n.ContinuationPoint?.Length > 0));

                    arrTemp = FilterByTypeArh(arrayArh, typeArh);
                }
            }
            catch (ServiceResultException e)
            {
                Logger.AddMessage("ServiceResultException catched e.StatusCode = " + e.StatusCode);

                // The reconnect only restores the session for later calls; this call still returns
                // null, so the caller has to retry.
                Disconnect();

                if (Connect())
                { Logger.AddMessage("Succesfully reconnected to " + m_session.Endpoint.EndpointUrl); }
                else
                { Logger.AddMessage("FAILED reconnect to " + m_endpoint.EndpointUrl); }
            }
            catch (Exception e)
            {
                Logger.AddMessage(e);
            }

            return arrTemp;

        }

        // отбор данных в архиве
        ArrayList FilterByTypeArh(ArrayList arh, int typeArh)
        { 
            // A null input gives null rather than an empty list.
            if (arh != null)
            {
                ArrayList resArray = new ArrayList();
                foreach (ParametrValue valueArh in arh)
                {
                    switch (typeArh)
                    {
                      // Type 1 and any unknown type keep every value.
                      case 1: resArray.Add(valueArh);
                            break;
                      case 2:
                                // Type 2 keeps values at exactly hour 0 and minute 0; seconds are
                                // not checked, so 00:00:30 is kept and 00:30 is not.
                                if (valueArh.Time.Hour == 0 && valueArh.Time.Minute == 0)
                                {
                                    resArray.Add(valueArh);

                                }
                            break;
                      case 3:
                                // Type 3 keeps only midnight values on the first day of a month; a
                                // value on day 2 at 00:00 is dropped.
                                if ((valueArh.Time.Hour == 0) && (valueArh.Time.Day == 1) && (valueArh.Time.Minute ==0))
                                {
                                    resArray.Add(valueArh);

                                }   
                        
                            break;
                      default: resArray.Add(valueArh);
                            break;

                    }
                }
                return resArray;
            }
            else
            return null;
        }
    }
}
