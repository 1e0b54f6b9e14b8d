// Stand-in: a link (COM port, modem line) with a stand-in meter on its other end.
using SerialTepl;

namespace Meters
{
    public class StandInLink : IConnectorSerial
    {
        private readonly object config;

        /// <param name="config">The link's settings, e.g. RS232Info for a COM port.</param>
        public StandInLink(object config, StandInMeter meter)
        {
            this.config = config;
            Meter = meter;
        }

        public StandInMeter Meter { get; }

        public object GetConfig()
        {
            return config;
        }

        public bool RTS { get; set; }

        public bool DTR { get; set; }
    }
}
