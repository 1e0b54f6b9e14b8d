// Stand-in: the part of the OPC UA client SDK that TeplClientOPC_UA.OPCUAClient calls. It talks
// to the stand-in server (stubs/OpcUaServer) over TCP with a small line protocol instead of the UA
// binary protocol; certificates are not used, and the certificate calls change nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Opc.Ua.Bindings;

namespace Opc.Ua
{
    public static class Utils
    {
        public static string Format(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
    }

    public class ApplicationConfiguration
    {
        public ClientConfiguration ClientConfiguration;
        public SecurityConfiguration SecurityConfiguration = new SecurityConfiguration();
        public CertificateValidator CertificateValidator;
    }

    public class ClientConfiguration
    {
        public int DefaultSessionTimeout;
    }

    public class ServiceMessageContext
    {
        public static ServiceMessageContext GlobalContext { get; } = new ServiceMessageContext();
    }

    public class CertificateIdentifier
    {
        public CertificateIdentifier() { }
        public CertificateIdentifier(byte[] rawData) { }

        public string StoreType;
        public string StorePath;
        public string SubjectName;
        public X509Certificate2 Certificate;

        /// <summary>No certificate store is used: nothing is found.</summary>
        public X509Certificate2 Find() => null;
    }

    public class CertificateTrustList
    {
        public IList<CertificateIdentifier> TrustedCertificates = new List<CertificateIdentifier>();
    }

    public class SecurityConfiguration
    {
        public CertificateIdentifier ApplicationCertificate;
        public CertificateTrustList TrustedPeerCertificates = new CertificateTrustList();
        public CertificateTrustList TrustedIssuerCertificates = new CertificateTrustList();

        public void AddTrustedPeer(byte[] certificate) => TrustedPeerCertificates.TrustedCertificates.Add(new CertificateIdentifier(certificate));
    }

    public class CertificateValidator
    {
        public void Update(ApplicationConfiguration configuration) { }
    }

    public class CertificateFactory
    {
        /// <summary>Creates no certificate.</summary>
        public void CreateCertificate(StoreLocation location, string storePath, string applicationName, string applicationUri,
            IList<string> domainNames, string subjectName, int keySize, int lifetimeInMonths) { }
    }

    public interface IUserIdentity { }

    public class UserIdentity : IUserIdentity
    {
        public UserIdentity(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public string Password { get; }
    }

    public enum DiagnosticsMasks : uint { None = 0, All = 0x3FF }

    public enum TimestampsToReturn { Source, Server, Both, Neither }

    public enum BrowseDirection { Forward, Inverse, Both }

    public enum NodeClass { Unspecified, Object, Variable }

    public struct StatusCode
    {
        public uint Code;

        public static implicit operator StatusCode(uint code) => new StatusCode { Code = code };
        public static bool IsBad(StatusCode code) => (code.Code & 0x80000000) != 0;
        public static bool IsGood(StatusCode code) => (code.Code & 0xC0000000) == 0;
        public override string ToString() => StatusCodes.Name(Code);
    }

    public static class StatusCodes
    {
        public const uint Good = 0;
        public const uint BadUserAccessDenied = 0x801F0000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadTcpEndpointUrlInvalid = 0x80830000;
        public const uint BadNotConnected = 0x808A0000;

        public static string Name(uint code)
        {
            foreach (var field in typeof(StatusCodes).GetFields())
                if ((uint)field.GetValue(null) == code) return field.Name;
            return "0x" + code.ToString("X8");
        }
    }

    public class ServiceResult
    {
        public ServiceResult(StatusCode code) => StatusCode = code;

        public StatusCode StatusCode { get; }
        public string SymbolicId => StatusCode.ToString();
        public static bool IsGood(ServiceResult result) => result != null && StatusCode.IsGood(result.StatusCode);
        public string ToLongString() => string.Format("[{0}] {1}", SymbolicId, StatusCode.IsGood(StatusCode) ? "Good" : "Bad");
    }

    public class ServiceResultException : Exception
    {
        public ServiceResultException(uint code, string message) : base(message) => StatusCode = code;

        public uint StatusCode { get; }
    }

    public class NamespaceTable { }

    public class NodeId
    {
        private readonly string text;

        public NodeId(string text) => this.text = text;
        public static ExpandedNodeId ToExpandedNodeId(NodeId nodeId, NamespaceTable namespaces) => new ExpandedNodeId(nodeId.text);
        public override string ToString() => text;
    }

    public class ExpandedNodeId
    {
        private readonly string text;

        public ExpandedNodeId(string text) => this.text = text;
        public override string ToString() => text;
    }

    public class QualifiedName
    {
        public string Name;
    }

    public class LocalizedText
    {
        public string Text;
    }

    public interface INode
    {
        NodeId NodeId { get; }
        NodeClass NodeClass { get; }
        QualifiedName BrowseName { get; }
        LocalizedText DisplayName { get; }
    }

    public static class Objects
    {
        public static readonly NodeId ObjectsFolder = new NodeId("i=85");
    }

    public static class ReferenceTypeIds
    {
        public static readonly NodeId References = new NodeId("i=31");
    }

    public class ReferenceDescription
    {
        public NodeId ReferenceTypeId;
        public bool IsForward;
        public NodeId NodeId;
        public NodeClass NodeClass;
        public QualifiedName BrowseName;
        public LocalizedText DisplayName;
        public ExpandedNodeId TypeDefinition;
    }

    public class RequestHeader
    {
        public uint ReturnDiagnostics;
    }

    public class ResponseHeader { }

    public class DiagnosticInfoCollection : List<object> { }

    public class ReadRawModifiedDetails
    {
        public bool IsReadModified;
        public DateTime StartTime;
        public DateTime EndTime;
    }

    public class ExtensionObject
    {
        public ExtensionObject(ExpandedNodeId typeId) => TypeId = typeId;

        public ExpandedNodeId TypeId { get; }
        public object Body;
    }

    public class HistoryReadValueId
    {
        public NodeId NodeId;
        public byte[] ContinuationPoint;
    }

    public class HistoryReadValueIdCollection : List<HistoryReadValueId> { }

    public class HistoryReadResult
    {
        public StatusCode StatusCode;
        public byte[] ContinuationPoint;
        public ExtensionObject HistoryData;
    }

    public class HistoryReadResultCollection : List<HistoryReadResult> { }

    public class DataValue
    {
        public object Value;
        public StatusCode StatusCode;
        public DateTime SourceTimestamp;
    }

    public class DataValueCollection : List<DataValue> { }

    public class HistoryData
    {
        public DataValueCollection DataValues = new DataValueCollection();
    }

    public static class ClientBase
    {
        public static ServiceResult GetResult(StatusCode code, int index, DiagnosticInfoCollection diagnostics, ResponseHeader header) => new ServiceResult(code);
    }

    public class EndpointDescription
    {
        public string EndpointUrl;
        public byte[] ServerCertificate;
    }

    public class EndpointConfiguration { }

    public class ConfiguredEndpoint
    {
        public EndpointDescription Description = new EndpointDescription();
        public EndpointConfiguration Configuration = new EndpointConfiguration();
        public string EndpointUrl => Description.EndpointUrl;

        /// <summary>
        /// Asks the server at the URL whether it serves that endpoint.
        /// </summary>
        public void UpdateFromServer(BindingFactory bindings)
        {
            using (var channel = new SessionChannel(Description.EndpointUrl))
                channel.Ask("HELLO " + new Uri(Description.EndpointUrl).AbsolutePath);
        }
    }

    public class ConfiguredEndpointCollection
    {
        public ConfiguredEndpoint Create(string url) => new ConfiguredEndpoint { Description = { EndpointUrl = url } };
    }

    /// <summary>
    /// A connection to the server: one request line, then its answer lines ("OK …" or
    /// "ERR &lt;status&gt;").
    /// </summary>
    public class SessionChannel : IDisposable
    {
        private readonly TcpClient client = new TcpClient();
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        internal SessionChannel(string url)
        {
            var uri = new Uri(url);
            try
            {
                client.Connect(uri.Host, uri.Port);
            }
            catch (SocketException ex)
            {
                throw new ServiceResultException(StatusCodes.BadNotConnected, ex.Message);
            }
            reader = new StreamReader(client.GetStream());
            writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
        }

        public static SessionChannel Create(ApplicationConfiguration configuration, EndpointDescription description,
            EndpointConfiguration endpointConfiguration, BindingFactory bindings, X509Certificate2 certificate, object callback) =>
            new SessionChannel(description.EndpointUrl);

        /// <summary>Sends a request; returns the answer after "OK", throws on "ERR".</summary>
        internal string Ask(string request)
        {
            writer.WriteLine(request);
            string answer = reader.ReadLine() ?? throw new ServiceResultException(StatusCodes.BadNotConnected, "the server closed the connection");
            if (answer.StartsWith("ERR "))
                throw new ServiceResultException(Convert.ToUInt32(answer.Substring(4), 16), answer);
            return answer.Substring(2).Trim();
        }

        internal string ReadLine() => reader.ReadLine();

        public void Dispose() => client.Close();
    }
}

namespace Opc.Ua.Bindings
{
    public class BindingFactory
    {
        private readonly Dictionary<string, Type> bindings = new Dictionary<string, Type>();

        public BindingFactory(ServiceMessageContext context) { }

        public void Add(string scheme, Type binding) => bindings[scheme] = binding;
    }

    public class UaSoapXmlBinding { }

    public class UaTcpBinding { }
}
