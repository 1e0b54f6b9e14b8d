/*
 * Builds a framed binary packet from a JSON uplink message. The base64 "data" payload sits between
 * a fixed two-byte header and a trailer that holds a checksum, the strongest signal reading and
 * fixed bytes. The two methods differ only in the header's second byte, and both return null when
 * the payload cannot be read.
 */
using Newtonsoft.Json.Linq;
using PulsarWork;
using System;
using System.Linq;

namespace Pulsar.LORA.Utils
{
    public class Converter
    {
        public static byte[] FromJsonObject(JObject json)
        {
            try
            {
                var data = Convert.FromBase64String(json["data"].ToString());
                byte rssi = 0;
                try
                {
                    // Takes the highest rssi among all rxInfo entries as a signed byte and keeps
                    // its bit pattern, so -57 becomes 199. A missing rxInfo, an empty list or an
                    // unparseable value leaves 0.
                    rssi = (byte)json["rxInfo"].Select(j => sbyte.Parse(j["rssi"].ToString())).Max();
                }
                catch
                {
                    rssi = 0;
                }
                // Layout: header, payload, the checksum bytes computed over the whole payload,
                // rssi, a zero byte, then two fixed closing bytes.
                return new byte[] { 0xAA, 0xBB }
                .Concat(data)
                .Concat(PulsarM2.Checksum(data, data.Length, 0))
                .Concat(new byte[] { rssi, 0x00, 0xCC, 0xDD })
                .ToArray();
            }
            catch
            {
                return null;
            }
        }
        public static byte[] FromJsonObject22(JObject json)
        {
            try
            {
                var data = Convert.FromBase64String(json["data"].ToString());
                byte rssi = 0;
                try
                {
                    rssi = (byte)json["rxInfo"].Select(j => sbyte.Parse(j["rssi"].ToString())).Max();
                }
                catch
                {
                    rssi = 0;
                }
                return new byte[] { 0xAA, 0xEE }
                .Concat(data)
                .Concat(PulsarM2.Checksum(data, data.Length, 0))
                .Concat(new byte[] { rssi, 0x00, 0xCC, 0xDD })
                .ToArray();
            }
            catch
            {
                return null;
            }
        }
    }
}
