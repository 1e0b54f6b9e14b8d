// Stand-in: the common part of the meter driver stand-ins. The meter protocols are not in the
// project; a stand-in driver reads and writes the stand-in meter on its link instead. On a LoRa
// link the request is queued to the device through the network server, and the stand-in meter
// of that device answers.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using DeviceWork;
using SerialTepl;

namespace Meters
{
    public class StandInDriver : DeviceBase
    {
        private static readonly ConcurrentDictionary<string, StandInMeter> loraMeters = new ConcurrentDictionary<string, StandInMeter>();

        /// <summary>
        /// The stand-in meter that answers a request on this driver's link.
        /// </summary>
        protected StandInMeter Meter(string request)
        {
            switch (ComPort)
            {
                case StandInLink link:
                    return link.Meter;
                case SerialChirpStack lora:
                    if (lora.Send(Encoding.UTF8.GetBytes(request)) < 0)
                        throw new IOException("Сетевой сервер LoRa не принял запрос");
                    return loraMeters.GetOrAdd(lora.Current_EUI, eui => new StandInMeter(TimeSpan.Zero));
                default:
                    throw new IOException("Нет связи с прибором");
            }
        }

        private static string Channel(string NameP1, string NameP2)
        {
            return string.IsNullOrEmpty(NameP2) ? NameP1 : NameP1 + "." + NameP2;
        }

        public override ParametrValue GetCurrPar(string NameP1, string NameP2, string NameP3, string NameP4, string NameP5)
        {
            string channel = Channel(NameP1, NameP2);
            try
            {
                var meter = Meter("GET " + channel);
                return new ParametrValue { Time = meter.Clock, Value = meter.Read(channel, meter.Clock), Qualit = 192 };
            }
            catch (IOException)
            {
                return new ParametrValue { Time = DateTime.Now, Qualit = 12 };
            }
        }

        public override ParametrValue[] NewCurrPars(ParamVal[] PVs)
        {
            return PVs.Select(p =>
            {
                string channel = Channel(p.NameP1, p.NameP2);
                var meter = Meter("SET " + channel + " " + p.val.Value);
                meter.Write(channel, p.val.Value);
                return new ParametrValue { Time = meter.Clock, Value = p.val.Value, Qualit = 192 };
            }).ToArray();
        }

        public override void GetArhPars(ParamValArh[] PVs)
        {
            foreach (ParamValArh p in PVs.Where(p => p.NameP1 != null))
            {
                string channel = Channel(p.NameP1, p.NameP2);
                p.vals = Meter("ARH " + p.NameP3 + " " + channel).Archive(channel, int.Parse(p.NameP3), p.DateStart, p.DateEnd);
            }
        }

        public override void GetJournalData(JournalDataParamsArh journal)
        {
            journal.vals = Meter("JRN " + journal.NameP1).Journal(journal.DateStart, journal.DateEnd);
        }
    }
}
