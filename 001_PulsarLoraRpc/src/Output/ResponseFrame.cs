/*
 * Data contracts for a device frame message read over a WebSocket, shaped so that Newtonsoft.Json
 * can map it field by field. ResponseFrame wraps a result that holds an uplink and a downlink
 * frame, both of type Response_uplinkFrame; each frame carries transmit info, a list of receive
 * infos and its PHY payload as a JSON string. Get_phyPayloadJSON parses the downlink's string into
 * the nested Response_phyPayloadJSON tree of header, MAC payload and MIC. Every ToString
 * serializes its object back to JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Pulsar.LoraRpc.Output
{
    #region Data contracts

    public class Response_Frame_result
    {
        /// <summary>
        /// Either member stays null when the message has no such key; Get_phyPayloadJSON checks
        /// downlinkFrame for that.
        /// </summary>
        public Response_uplinkFrame uplinkFrame;
        public Response_uplinkFrame downlinkFrame;

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }


    /// <summary>
    /// One shape serves both directions, since downlinkFrame uses it as well.
    /// </summary>
    public class Response_uplinkFrame
    {
        public class Response_txInfo
        {
            public int frequency;
            public string modulation;

            public class Response_loRaModulationInfo
            {
                public int bandwidth;
                public int spreadingFactor;
                public string codeRate;
                public bool polarizationInversion;

                public override string ToString()
                {
                    return JsonConvert.SerializeObject(this);
                }
            }

            public Response_loRaModulationInfo loRaModulationInfo;

            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }

        public class Response_rxInfo
        {
            public string gatewayID;
            public string time;
            public string timeSinceGPSEpoch;
            public int rssi;
            public double loRaSNR;
            public int channel;
            public int rfChain;
            public int board;
            public int antenna;

            public class Response_location
            {
                public double latitude;
                public double longitude;
                public double altitude;
                public string source;
                public int accuracy;

                public override string ToString()
                {
                    return JsonConvert.SerializeObject(this);
                }
            }

            public Response_location location;
            public string fineTimestampType;
            public string context;
            public string uplinkID;

            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }

        public Response_txInfo txInfo;
        public List<Response_rxInfo> rxInfo;
        /// <summary>
        /// Holds raw JSON text, not an object; it is parsed separately into
        /// Response_phyPayloadJSON.
        /// </summary>
        public string phyPayloadJSON;

        /// <summary>
        /// Target type for the text in phyPayloadJSON; the outer deserialization never fills it.
        /// </summary>
        public class Response_phyPayloadJSON
        {
            public class Response_mhdr
            {
                public string mType;
                public string major;

                public override string ToString()
                {
                    return JsonConvert.SerializeObject(this);
                }
            }

            public class Response_macPayload
            {
                public class Response_fhdr
                {
                    public string devAddr;
                    public int fCnt;
                    public string fOpts;

                    public class Response_fCtrl
                    {
                        public bool adr;
                        public bool adrAckReq;
                        public bool ack;
                        public bool fPending;
                        public bool classB;

                        public override string ToString()
                        {
                            return JsonConvert.SerializeObject(this);
                        }
                    }

                    public Response_fCtrl fCtrl;

                    public override string ToString()
                    {
                        return JsonConvert.SerializeObject(this);
                    }
                }

                public Response_fhdr fhdr;

                public class Response_frmPayload
                {
                    /// <summary>
                    /// Payload bytes kept as the string the server sent; nothing here decodes them.
                    /// </summary>
                    public string bytes;

                    public override string ToString()
                    {
                        return JsonConvert.SerializeObject(this);
                    }
                }

                public List<Response_frmPayload> frmPayload;
                public int fPort;

                public override string ToString()
                {
                    return JsonConvert.SerializeObject(this);
                }
            }

            public Response_mhdr mhdr;
            public Response_macPayload macPayload;
            public string mic;

            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }
    }

    public class ResponseFrame
    {
        public Response_Frame_result result;

        /// <summary>
        /// Returns null only for JsonSerializationException; malformed JSON raises
        /// JsonReaderException, which Getframes catches.
        /// </summary>
        public static ResponseFrame DeserializeJSON(string data_json)
        {
            try
            {
                return JsonConvert.DeserializeObject<ResponseFrame>(data_json);
            }
            catch (JsonSerializationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads only the downlink frame; r and r.result have to be non-null, or a
        /// NullReferenceException follows.
        /// </summary>
        public static Response_uplinkFrame.Response_phyPayloadJSON Get_phyPayloadJSON(ResponseFrame r)
        {       
            if (r.result.downlinkFrame == null)
            {
                return null;
            }

            // Swaps the first and last characters of the string for braces before parsing, so
            // "{\"mic\":\"ab\"}" comes out unchanged; a string shorter than two characters makes
            // Substring throw, and a null string throws NullReferenceException.
            return JsonConvert.DeserializeObject<Response_uplinkFrame.Response_phyPayloadJSON>("{" + r.result.downlinkFrame.phyPayloadJSON.Substring(1, r.result.downlinkFrame.phyPayloadJSON.Length - 2) + "}");
        }


        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    #endregion
}
