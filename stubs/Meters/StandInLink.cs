// Stand-in: a link (COM port, modem line, network line) with stand-in meters on its other end:
// the given one, or one a device address (serial number) when the reader addresses a device.
using System.Collections.Concurrent;
using SerialTepl;

namespace Meters
{
    public class StandInLink : IConnectorSerial
    {
        private readonly object config;
        private readonly StandInMeter meter;
        private readonly ConcurrentDictionary<string, StandInMeter> meters = new ConcurrentDictionary<string, StandInMeter>();

        /// <param name="config">The link's settings, e.g. RS232Info for a COM port.</param>
        public StandInLink(object config, StandInMeter meter)
        {
            this.config = config;
            this.meter = meter;
        }

        /// <summary>
        /// The address of the device the link talks to now; null for the given meter.
        /// </summary>
        public string Address { get; set; }

        public StandInMeter Meter => Address == null ? meter : meters.GetOrAdd(Address, address => new StandInMeter(System.TimeSpan.Zero));

        public object GetConfig()
        {
            return config;
        }

        public bool RTS { get; set; }

        public bool DTR { get; set; }
    }
}
