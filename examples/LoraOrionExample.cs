using System;
using System.IO;
using LoraOrion;

/// <summary>
/// loraorion [get_data reply file] [connected reply file]: builds a get_data request and parses
/// the two replies (by default the files in data/).
/// </summary>
static class LoraOrionExample
{
    public static void Run(string[] args)
    {
        string dataFile = args.Length > 1 ? args[1] : "data/get_data_resp.json";
        string connectedFile = args.Length > 2 ? args[2] : "data/connected.json";

        var request = new LoraOrion_GetData(DateTime.Today.AddDays(-1), DateTime.Today) { limit = 10 };
        Console.WriteLine("request: " + request);

        var data = LoraOrion_Base.DeserializeJSON<LoraOrion_DataResponse>(File.ReadAllText(dataFile));
        if (data == null)
            Console.WriteLine("get_data: {0} could not be read", dataFile);
        else
        {
            Console.WriteLine("get_data: status {0}, {1} item(s)", (LoraOrion_DataResponse.status_DataResponse)data.status, data.dataCount);
            foreach (var item in data.dataList)
                Console.WriteLine("  {0} fcnt {1} rssi {2} data {3}", item.devEui, item.fcnt, item.rssi, item.data);
        }

        var connected = LoraOrion_Base.DeserializeJSON<LoraOrion_Response_connected>(File.ReadAllText(connectedFile));
        if (connected == null)
            Console.WriteLine("connected: {0} could not be read", connectedFile);
        else
            Console.WriteLine("connected: status {0}, clients {1}, consumers {2}",
                (LoraOrion_Response_connected.Response_ErrorStatus)connected.status, connected.clients_count, connected.consumer_count);
    }
}
