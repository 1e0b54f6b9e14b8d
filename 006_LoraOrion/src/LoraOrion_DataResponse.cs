/*
 * Models the reply to a data request: the constructor fixes cmd to the reply name, and the fields
 * hold the status, error code, record count and a list of per-message records read from JSON.
 */
using System;
using System.Collections.Generic;

namespace LoraOrion
{
    public class LoraOrion_DataResponse : LoraOrion_Base
    {       
        /// <summary>
        /// Numeric codes for error_code; the field is a plain byte, so values are cast to and from
        /// this enum.
        /// </summary>
        public enum error_DataResponse
        {
            Date_parse_error = 1,
            Unauthorized_request = 2,
            Invalid_date_range = 3
        }

        public enum status_DataResponse
        {
            Accepted = 1,
            ERROR = 2,
            SUCCESS = 3
        }

        public LoraOrion_DataResponse()
        {
            cmd = "get_data_resp";
        }

        public string operation_id;
        /// <summary>
        /// Holds a status_DataResponse value as a byte, for example 3 for SUCCESS.
        /// </summary>
        public byte status;
        public byte error_code;
        public uint dataCount;
        public List <LoraOrion_DataResposeItem> dataList;

        /// <summary>
        /// Nullable members stay null when the JSON item omits them, so a missing value can be told
        /// apart from zero.
        /// </summary>
        public class LoraOrion_DataResposeItem
        {
            public string devEui;        
            public string devAddr;
            public string gatewayEui;
            public bool?  adr;
            public uint?  fcnt;
            public bool?  ack;
            public string time;
            public byte?    datr;
            public byte?    mtype;
            public string   fopts;
            public float?   lsnr;
            public UInt32?  gatewayId;
            /// <summary>
            /// Signal strength in dBm, stored as Int16 so that values weaker than -128 fit.
            /// </summary>
            public Int16?   rssi;           
            public float?   freq;           
            public string   data;           
            public UInt64?  id;
            public Int16?   size;
            public bool?    output_ack;
            public string   output_ack_time;
        }
    }
}
