// Stand-in: the session of the OPC UA client SDK, over the stand-in's SessionChannel.
using System;
using System.Globalization;

namespace Opc.Ua.Client
{
    public delegate void KeepAliveEventHandler(Session session, KeepAliveEventArgs e);

    public class KeepAliveEventArgs : EventArgs
    {
        public ServiceResult Status;
    }

    public class Session : IDisposable
    {
        private readonly SessionChannel channel;

        public Session(SessionChannel channel, ApplicationConfiguration configuration, ConfiguredEndpoint endpoint)
        {
            this.channel = channel;
            Endpoint = endpoint.Description;
        }

        public DiagnosticsMasks ReturnDiagnostics;
        public event KeepAliveEventHandler KeepAlive;
        public EndpointDescription Endpoint { get; }
        public NamespaceTable NamespaceUris { get; } = new NamespaceTable();
        public NodeCache NodeCache { get; } = new NodeCache();

        /// <summary>Opens the session, anonymous when identity is null.</summary>
        public void Open(string sessionName, IUserIdentity identity)
        {
            var user = identity as UserIdentity;
            channel.Ask(string.Join("\t", "OPEN " + sessionName, user?.UserName ?? "", user?.Password ?? ""));
        }

        /// <summary>
        /// Reads the raw history of each node between the details' start and end times, from the node's
        /// continuation point when it has one. A result that leaves values for another read has the
        /// continuation point to read them from (the ticks of the next value).
        /// </summary>
        public ResponseHeader HistoryRead(RequestHeader requestHeader, ExtensionObject historyReadDetails, TimestampsToReturn timestamps,
            bool releaseContinuationPoints, HistoryReadValueIdCollection nodesToRead, out HistoryReadResultCollection results,
            out DiagnosticInfoCollection diagnosticInfos)
        {
            var details = (ReadRawModifiedDetails)historyReadDetails.Body;
            results = new HistoryReadResultCollection();
            diagnosticInfos = new DiagnosticInfoCollection();
            foreach (HistoryReadValueId node in nodesToRead)
            {
                var result = new HistoryReadResult();
                try
                {
                    long start = node.ContinuationPoint?.Length > 0 ? BitConverter.ToInt64(node.ContinuationPoint, 0) : details.StartTime.Ticks;
                    string[] answer = channel.Ask(string.Join("\t", "HISTORY " + node.NodeId, start, details.EndTime.Ticks)).Split(' ');
                    int count = int.Parse(answer[0]);
                    var data = new HistoryData();
                    for (int i = 0; i < count; i++)
                    {
                        string[] fields = channel.ReadLine().Split('\t');
                        data.DataValues.Add(new DataValue
                        {
                            SourceTimestamp = new DateTime(long.Parse(fields[0])),
                            Value = double.Parse(fields[1], CultureInfo.InvariantCulture),
                            StatusCode = Convert.ToUInt32(fields[2], 16)
                        });
                    }
                    result.HistoryData = new ExtensionObject(null) { Body = data };
                    if (answer.Length > 1) result.ContinuationPoint = BitConverter.GetBytes(long.Parse(answer[1]));
                }
                catch (ServiceResultException ex) when (ex.StatusCode == StatusCodes.BadNodeIdUnknown)
                {
                    result.StatusCode = ex.StatusCode;
                }
                results.Add(result);
            }
            return new ResponseHeader();
        }

        public void Close() => channel.Ask("CLOSE");

        public void Dispose() => channel.Dispose();
    }

    public class NodeCache
    {
        private class Node : INode
        {
            public NodeId NodeId { get; set; }
            public NodeClass NodeClass { get; set; }
            public QualifiedName BrowseName { get; set; }
            public LocalizedText DisplayName { get; set; }
        }

        /// <summary>The objects folder is known; other nodes are not cached.</summary>
        public INode Find(NodeId nodeId) =>
            nodeId == Objects.ObjectsFolder
                ? new Node { NodeId = nodeId, NodeClass = NodeClass.Object, BrowseName = new QualifiedName { Name = "Objects" }, DisplayName = new LocalizedText { Text = "Objects" } }
                : null;
    }

    public class Browser
    {
        public Browser(Session session) => Session = session;

        public Session Session { get; }
        public BrowseDirection BrowseDirection;
        public NodeId ReferenceTypeId;
        public bool IncludeSubtypes;
        public uint NodeClassMask;
        public bool ContinueUntilDone;
    }
}
