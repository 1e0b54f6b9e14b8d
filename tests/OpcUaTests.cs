using System;
using System.Collections;
using System.Linq;
using DeviceWork;
using Opc.Ua;
using TeplClientOPC_UA;
using Xunit;

/// <summary>
/// OPCUAClient through the OPC UA SDK stand-in, against the history server stand-in started here.
/// </summary>
public class OpcUaTests
{
    [Fact]
    public void ReadsHistoryForEachArchiveType()
    {
        using (var server = new OpcUaServer.HistoryServer(0, "operator", "secret"))
        {
            var start = new DateTime(2026, 1, 1);
            for (int hour = 0; hour <= 24 * 60; hour += 3)             // every 3 hours over 60 days
                server.AddValue("ns=2;s=Flow", start.AddHours(hour), hour);

            var client = new OPCUAClient(server.Url, "operator", "secret");
            Assert.True(client.Connect());
            double[] Read(int type, DateTime from) =>
                ((ArrayList)client.ReadArhiv("ns=2;s=Flow", from, start.AddDays(60), type)).Cast<ParametrValue>().Select(v => (double)v.Value).ToArray();

            Assert.Equal(Enumerable.Range(0, 481).Select(i => i * 3.0), Read(1, start.AddMinutes(-1)));
            Assert.Equal(Enumerable.Range(1, 60).Select(d => d * 24.0), Read(2, start));          // the start itself is not after start
            Assert.Equal(new[] { 0.0, 31 * 24.0, 59 * 24.0 }, Read(3, start.AddMinutes(-1)));     // 1 January, 1 February, 1 March
            Assert.Empty((ArrayList)client.ReadArhiv("ns=2;s=Unknown", start, start.AddDays(1), 1));
            client.Disconnect();
        }
    }

    [Fact]
    public void ConnectFailsForBadLoginOrEndpoint()
    {
        using (var server = new OpcUaServer.HistoryServer(0, "operator", "secret"))
        {
            Assert.False(new OPCUAClient(server.Url, "operator", "wrong").Connect());
            Assert.False(new OPCUAClient(server.Url).Connect());                                 // anonymous
            var error = Assert.Throws<ServiceResultException>(() => new OPCUAClient(server.Url.Replace("/history", "/other")));
            Assert.Equal(StatusCodes.BadTcpEndpointUrlInvalid, error.StatusCode);
        }
    }
}
