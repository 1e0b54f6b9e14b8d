using System;
using LoraOrion;
using Newtonsoft.Json.Linq;
using Xunit;

public class LoraOrionTests
{
    [Fact]
    public void GetDataRequestSerialises()
    {
        var json = JObject.Parse(new LoraOrion_GetData(new DateTime(2024, 3, 1, 10, 0, 0), new DateTime(2024, 3, 2, 0, 0, 0)).ToString());

        Assert.Equal("get_data_req", (string)json["cmd"]);
        Assert.Equal("Pulsar_Lora", (string)json["operation_id"]);
        Assert.StartsWith("2024-03-01 10:00:00 ", (string)json["date_from"]);
        Assert.Equal(5, (int)json["limit"]);
        Assert.False((bool)json["descending"]);
    }

    [Fact]
    public void RepliesParseIntoTheirClasses()
    {
        var data = LoraOrion_Base.DeserializeJSON<LoraOrion_DataResponse>(
            "{\"cmd\":\"get_data_resp\",\"operation_id\":\"Pulsar_Lora\",\"status\":3,\"dataCount\":1," +
            "\"dataList\":[{\"devEui\":\"0102030405060708\",\"fcnt\":7,\"rssi\":-87,\"data\":\"AQID\"}]}");
        Assert.Equal((byte)LoraOrion_DataResponse.status_DataResponse.SUCCESS, data.status);
        Assert.Equal("0102030405060708", data.dataList[0].devEui);
        Assert.Equal((sbyte)-87, data.dataList[0].rssi);
        Assert.Null(data.dataList[0].ack);
        Assert.Equal(-131, LoraOrion_Base.DeserializeJSON<LoraOrion_DataResponse>("{\"dataList\":[{\"rssi\":-131}]}").dataList[0].rssi.Value);

        var connected = LoraOrion_Base.DeserializeJSON<LoraOrion_Response_connected>(
            "{\"status\":2,\"error_code\":2,\"clients_count\":4,\"consumer_count\":1}");
        Assert.Equal((byte)LoraOrion_Response_connected.Response_error_code.Clients_limit, connected.error_code);
        Assert.Equal(4, connected.clients_count);

        Assert.Null(LoraOrion_Base.DeserializeJSON<LoraOrion_Response_connected>("{\"status\":"));
    }
}
