/*
 * Wraps a driver used over a SerialChirpStack connection so that each parameter name can carry the
 * device EUI. A request splits NameP1 at the first EUI_separator, sets the EUI on the connection,
 * and passes the remaining name to the wrapped driver. Other members forward as they are, and
 * ComPort and Model read and write the wrapped driver's values.
 */
using System;
using SerialTepl;
using DeviceWork;

namespace DeviceTools
{
    public class LoraWanWrapper: DeviceBase
    {
        public static string EUI_separator = ".";

        private DeviceBase _dev;

        /// <summary>
        /// Casts the wrapped driver's connector; a connector of another type throws
        /// InvalidCastException on first use.
        /// </summary>
        private SerialChirpStack ChirpConnect { get { return (SerialChirpStack)(this.ComPort); } }
        public LoraWanWrapper(DeviceBase dev)
        {
            _dev = dev;
        }

        public override ParametrValue GetCurrPar(string NameP1, string NameP2, string NameP3, string NameP4, string NameP5)
        {
            // The first separator splits the name, so "P1.0A0B" reads parameter "P1" on EUI
            // "0A0B". The name part cannot contain a dot, but the EUI can. A name with no
            // separator gets quality 4 and the current time without any device call.
            int indexOf_eui = NameP1.IndexOf(EUI_separator);
            if (indexOf_eui < 0)
                return new ParametrValue() { Time = DateTime.Now, Qualit = 4 };
            ChirpConnect.Current_EUI = NameP1.Substring(indexOf_eui + 1);
            NameP1 = NameP1.Substring(0, indexOf_eui);
            return _dev.GetCurrPar(NameP1, NameP2, NameP3, NameP4, NameP5);
        }

        public override void GetCurrPars(ParamVal[] PVs)
        {
            // Only the first parameter's EUI and separator position are used for the whole batch.
            // Every NameP1 is cut at that same index, so all entries must share the same prefix
            // length. The caller's names are given back after the read.
            int indexOf_eui = PVs[0].NameP1.IndexOf(EUI_separator);
            if (indexOf_eui < 0)
            {
                // One ParametrValue instance is shared by every entry of the batch.
                ParametrValue pv = new ParametrValue() { Time = DateTime.Now, Qualit = 4 };
                foreach (ParamVal p in PVs)
                    p.val = pv;
                return;
            }
            // PVs must hold at least one entry, because PVs[0] is read before anything else.
            ChirpConnect.Current_EUI = PVs[0].NameP1.Substring(indexOf_eui + 1);
            string[] names = Array.ConvertAll(PVs, p => p.NameP1);
            foreach (ParamVal p in PVs)
                p.NameP1 = p.NameP1.Substring(0, indexOf_eui);
            // The finally block puts the original names back even when the wrapped read throws.
            try
            {
                _dev.GetCurrPars(PVs);
            }
            finally
            {
                for (int i = 0; i < PVs.Length; i++)
                    PVs[i].NameP1 = names[i];
            }
        }

        public override int FindE(string sbIn, string sbOut)
        {
            return _dev.FindE(sbIn, sbOut);
        }

        public override IConnectorSerial ComPort
        {
            get
            {
                return _dev.ComPort;
            }
            set
            {
                _dev.ComPort = value;
            }
        }

        public override string GetInfo(DeviceWork.DeviceBase.DeviceInfo di)
        {
            return _dev.GetInfo(di);
        }

        public override int Model
        {
            get
            {
                return _dev.Model;
            }
            set
            {
                _dev.Model = value;
            }
        }

        public override ParametrsValuesRecieved ParsePacket(ref byte[] bs)
        {
            return _dev.ParsePacket(ref bs);
        }

        public override string ToString()
        {
            return _dev.ToString();
        }
    }
}
