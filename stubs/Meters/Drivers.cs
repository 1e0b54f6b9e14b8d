// Stand-ins: the meter drivers DeviceInitializer names. Their meters' protocols are not in the
// project; each driver reads and writes the stand-in meter on its link (StandInDriver).
namespace PulsarWork
{
    public class Pulsar : Meters.StandInDriver { }
    public class PulsarM : Meters.StandInDriver { }
    public class Pulsar256_M : Meters.StandInDriver { }
    public class Pulsar_2_8_NS : Meters.StandInDriver { }
    public class PulsarRadioUSB : Meters.StandInDriver { }
    public class NarrowbandReceiver : Meters.StandInDriver { }

    public class NarrowbandTransmitter : Meters.StandInDriver
    {
        public NarrowbandTransmitter(int model)
        {
            Model = model;
        }
    }
}

namespace Set561Work
{
    public class Set561 : Meters.StandInDriver { }
}

namespace SE3
{
    public class SE3 : Meters.StandInDriver { }
}

namespace VisTWork
{
    public class VisT : Meters.StandInDriver { }
}

namespace Multical
{
    public class Multical601 : Meters.StandInDriver { }
}

namespace Multical66
{
    public class Multical66 : Meters.StandInDriver { }
}

namespace Gamma
{
    public class Gamma : Meters.StandInDriver { }
}

namespace DeviceWork
{
    public class DemoDevice : Meters.StandInDriver { }
    public class ModemPulsar4K : Meters.StandInDriver { }
}

namespace DeviceWork.Drivers.BacNet
{
    public class BacNetDevice : Meters.StandInDriver { }
}
