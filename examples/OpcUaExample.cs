using System;
using System.Collections;
using System.Linq;
using DeviceWork;
using TeplClientOPC_UA;

/// <summary>
/// opcua: starts the OPC UA history server stand-in with a heat meter's readings every 6 hours
/// over three months, and reads them back with OPCUAClient for each archive type.
/// </summary>
static class OpcUaExample
{
    public static void Run(string[] args)
    {
        using (var server = new OpcUaServer.HistoryServer(0))
        {
            var start = new DateTime(2026, 9, 1);
            for (int i = 0; i <= 4 * 91; i++)
                server.AddValue("ns=2;s=Heat.Q", start.AddHours(6 * i), Math.Round(1000 + 2.5 * i, 1));
            Console.WriteLine("server {0}: {1} values from {2:d}", server.Url, 4 * 91 + 1, start);

            var client = new OPCUAClient(server.Url);
            Console.WriteLine("connected: {0}", client.Connect());
            foreach (var type in new[] { (1, "all"), (2, "daily"), (3, "monthly") })
            {
                var values = ((ArrayList)client.ReadArhiv("ns=2;s=Heat.Q", start.AddSeconds(-1), start.AddMonths(3), type.Item1)).Cast<ParametrValue>().ToList();
                Console.WriteLine("{0,-8} {1,4} values, first {2:g} = {3}, last {4:g} = {5}", type.Item2, values.Count,
                    values.First().Time, values.First().Value, values.Last().Time, values.Last().Value);
            }
            client.Disconnect();
        }
    }
}
