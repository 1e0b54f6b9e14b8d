// Stand-in: the native driver for the models DeviceInitializer hands to DeviceCPPExtract. It
// keeps its state and each request in blocks of the OSAL heap, and asks the stand-in meter on
// its link like the other driver stand-ins.
using System.Text;
using DeviceWork;
using SerialTepl;

namespace nDeviceCPPExtract
{
    public class DeviceCPPExtract : Meters.StandInDriver
    {
        public DeviceCPPExtract(int model, IConnectorSerial port)
        {
            Model = model;
            ComPort = port;
            OSAL.Instance.Alloc(Encoding.ASCII.GetBytes("DeviceCPPExtract model " + model));
        }

        public override ParametrValue GetCurrPar(string NameP1, string NameP2, string NameP3, string NameP4, string NameP5)
        {
            int request = OSAL.Instance.Alloc(Encoding.ASCII.GetBytes("GET " + NameP1 + "." + NameP2));
            try
            {
                return base.GetCurrPar(NameP1, NameP2, NameP3, NameP4, NameP5);
            }
            finally
            {
                OSAL.Instance.Free(request);
            }
        }
    }
}
