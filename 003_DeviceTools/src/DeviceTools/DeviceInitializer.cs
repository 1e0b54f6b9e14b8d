/*
 * Maps a numeric device model to a DeviceBase driver and prepares the serial line for it. The
 * static constructor registers the DeviceCPPExtract library with NativeAssemlyResolver and creates
 * an OSAL instance before Init or Load can run. Init then sets RTS and DTR on an RS-232 connection
 * according to the model, picks a driver in a switch, and wraps that driver in a LoraWanWrapper
 * when the connection is a SerialChirpStack. Any model not listed goes to DeviceCPPExtract with
 * its own model number and the connection.
 */
using System;
using nDeviceCPPExtract;
using SerialTepl;
using PulsarWork;
using VisTWork;
using Multical66;
using DeviceWork;
using DeviceWork.Drivers.BacNet;
using Multical;
using Set561Work;
using SE3;
using Gamma;

namespace DeviceTools
{
    /// <summary>
    /// Класс предоставляющий возможность инициализировать любой из поддерживаемых приборов не зная о классах его обслуживающих
    /// </summary>
    public static class DeviceInitializer
    {
        /// <summary>
        /// Models that get DTR switched off in Init; every other model on an RS-232 line gets DTR
        /// switched on.
        /// </summary>
        private static int[] DISABLE_DTR = new int[] { 177, 116 };
        /// <summary>
        /// Models that get RTS switched on in Init; every other model on an RS-232 line gets RTS
        /// switched off. Model 177 is in both lists, so it gets RTS on and DTR off, while model 1
        /// gets RTS off and DTR on.
        /// </summary>
        private static int[] ENABLE_RTS = new int[] { 177, 116 };

        /// <summary>
        /// Runs once, before the first use of any member, so the library name is registered before
        /// anything can need it. AddAssembly with only a name leaves the x86 and x64 paths empty.
        /// When the resolver is active, it then looks for x64\DeviceCPPExtract.dll or
        /// x86\DeviceCPPExtract.dll under its base path, choosing by process bitness.
        /// </summary>
        static DeviceInitializer()
        {
            DeviceWork.NativeAssemlyResolver.AddAssembly("DeviceCPPExtract");
            // OSAL is created in a separate method, so its type is needed only when that method is
            // compiled and run, which happens after the registration above.
            _OSAL_LazyLoad();
        }

        /// <summary>
        /// Задерживаем загрузку класса OSAL, если экземпляр класса DeviceInitializer не сделан, потому что он статический, использовать его не обязательно
        /// Заодно, это позволит избежать ошибок при UNIT-тестах
        /// </summary>
        private static void _OSAL_LazyLoad()
        {
            new OSAL();
        }

        /// <summary>
        /// Метод, вызывая который возможно "провести" обычный приварок нативных dll библиотек, который производит DeviceInitializer
        /// при первом своем вызове, это может быть полезным, если до использования класса DeviceInitializer необходима загрузка dll,
        /// которые лежат в подпапках x64\x86
        /// </summary>
        public static void Load()
        {
            // Calling any static member forces the static constructor to run. This call alone
            // therefore registers the native library and creates OSAL, and later calls do nothing
            // more.
            return;
        }
        /// <summary>
        /// Инизиализация объекта, обслуживающего интересующий прибор. 
        /// </summary>
        /// <param name="Model">Тип интересующего прибора</param>
        /// <returns>Объект, обслуживающий интересующий прибор</returns>
        public static DeviceBase Init(int Model, IConnectorSerial Iserial)
        {
            DeviceBase d;
            // Line setup happens only when the connector's configuration object is exactly
            // RS232Info. A subclass, another config type, a null config or a null connector leaves
            // RTS and DTR untouched.
            if (Iserial != null)
            {
                Object obj = Iserial.GetConfig();
                if (obj != null)
                {
                    Type t = obj.GetType();
                    if (t == typeof(RS232Info))
                    {
                        bool if_rts = false;
                        foreach (int i in ENABLE_RTS)
                        {
                            if (i == Model)
                            {
                                if_rts = true;
                                break;
                            }
                        }
                        Iserial.RTS = if_rts;
                        // The flag is reused for DTR with the opposite default: DTR is on unless
                        // the model is in DISABLE_DTR.
                        if_rts = true;
                        foreach (int i in DISABLE_DTR)
                        {
                            if (i == Model)
                            {
                                if_rts = false;
                                break;
                            }
                        }
                        Iserial.DTR = if_rts;
                    }
                }
            }
            d = null;
            // Several model numbers share one driver class. Among the drivers built here, only
            // DeviceCPPExtract and NarrowbandTransmitter receive a model number.
            switch (Model)
            {
                case -309:
                    d = new PulsarWork.NarrowbandReceiver();
                    break;
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    d = new PulsarWork.Pulsar();
                    break;
                case 12:
                case 14:
                    d = new PulsarM();
                    break;
                case 98:
                case 99:
                case 100:
                case 101:
                case 102:
                case 103:
                    d = new PulsarM();
                    break;
                case 112:
                    d = new Pulsar256_M();
                    break;
                case 114:
                case 120:
                    d = new PulsarM();
                    break;
                case 9:
                    d = new Set561();
                    break;
                case 17:
                    d = new SE3.SE3();
                    break;
                case 18:
                    // Model 18 returns null at once, so no driver is created and the ChirpStack
                    // wrapping below is skipped.
                    return null;
                case 121:
                    d = new VisT();
                    break;
                case 131:
                    d = new Multical601();
                    break;
                case 132:
                case 145:
                case 148:
                case 153:
                case 154:
                case 166:
                case 171:
                case 172:
                case 179:
                case 180:
                case 192:
                case 197:
                case 198:
                case 205:
                case 226:
                case 227:
                case 252:
                case 260:
                case 264:
                case 266:
                case 271:
                case 272:
                case 275:
                case 279:
                case 280:
                case 289:
                case 290:
                case 295:
                case 297:
                case 299:
                case 308:
                case 311:
                case 313:
                case 317:
                    d = new PulsarM();
                    break;
                case 150:
                    d = new Multical66.Multical66();
                    break;
                case 156:
                    d = new DemoDevice();
                    break;
                case 163:
                case 185:
                    // Both 163 and 185 build DeviceCPPExtract with 163, so model 185 is passed as
                    // 163. Likewise, 230 is built as 136, and 188 and 189 are built as 184.
                    d = new DeviceCPPExtract(163, Iserial);
                    break;
                case 35:
                case 173:
                    d = new Gamma.Gamma();
                    break;
                case 136:
                case 230:
                    d = new DeviceCPPExtract(136, Iserial);
                    break;
                case 184:
                case 188:
                case 189:
                    d = new DeviceCPPExtract(184, Iserial);
                    break;
                case 187:
                    d = new PulsarWork.Pulsar_2_8_NS();
                    break;
                case 196:
                    d = new PulsarWork.PulsarRadioUSB();
                    break;
                case 228:
                    d = new DeviceWork.ModemPulsar4K();
                    break;
                case 298:
                    d = new DeviceCPPExtract(298, Iserial);
                    break;
                case 300:
                    d = new DeviceCPPExtract(300, Iserial);
                    break;
                case 304:
                    d = new DeviceCPPExtract(304, Iserial);
                    break;
                case 305:
                    d = new DeviceCPPExtract(305, Iserial);
                    break;
                case 312:
                    d = new PulsarWork.NarrowbandTransmitter(Model);
                    break;
                case 457:
                    d = new DeviceWork.Drivers.BacNet.BacNetDevice();
                    break;
                default:
                    // Any model without its own case gets the generic DeviceCPPExtract driver for
                    // that number, including negative numbers other than -309.
                    d = new DeviceCPPExtract(Model, Iserial);
                    break;
            }
            // The wrapper receives the connector through its ComPort setter, which forwards it to
            // the wrapped driver, so both see the same SerialChirpStack.
            if (Iserial is SerialChirpStack)
                return new LoraWanWrapper(d) { ComPort = Iserial };
            return d;
        }
    }
}
