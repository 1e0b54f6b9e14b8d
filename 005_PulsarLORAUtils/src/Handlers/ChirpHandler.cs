/*
 * Receives JSON POST bodies over HTTP and answers each with status 200 before processing it. The
 * body is turned into a packet that a derived class consumes through ProcessLoraData, and the
 * message's fPort value chooses which packet format is built.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SerialTepl.Handlers;
using System;
using System.Net;

namespace Pulsar.LORA.Utils.Handlers
{
    public abstract class ChirpHandler : RequestHandler
    {
        protected abstract void ProcessLoraData(byte[] data);

        protected ChirpHandler(HttpListenerContext context) : base(context)
        {
        }

        public override void Post()
        {
            lock(this)
            {
                var reader = new System.IO.StreamReader(Request.InputStream, Request.ContentEncoding);

                // Only the media type before any ';' parameters counts, compared
                // case-insensitively; other bodies are acknowledged and ignored.
                if (Request.ContentType == null || !Request.ContentType.Split(';')[0].Trim().ToUpper().Equals("application/json".ToUpper()))
                {
                    base.Finish(200);
                    return;
                }
                var json = JsonConvert.DeserializeObject(reader.ReadToEnd()) as JObject;
                // The reply goes out before conversion, so the sender gets 200 even when the
                // message is dropped afterwards.
                base.Finish(200);
                
                int fPort = 11;


                try
                {
                    // A missing or non-numeric fPort, or a body that is not a JSON object so that
                    // json is null, falls back to 11.
                    fPort = int.Parse(json["fPort"].ToString());
                }
                catch
                {
                    fPort = 11;
                }



                byte[] pkt = null;
                // Ports 11 and 22 pick a header variant; any other port, or a conversion that
                // returns null, drops the message without notice.
                switch (fPort)
                {
                    case 11: pkt = Converter.FromJsonObject(json); break;
                    case 22: pkt = Converter.FromJsonObject22(json); break;
                    default: pkt = null; break;
                }
                if (pkt == null)
                    return;
                ProcessLoraData(pkt);
            }
        }
    }
}
