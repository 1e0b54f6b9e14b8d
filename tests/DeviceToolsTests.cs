using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using DeviceTools;
using DeviceWork;
using Meters;
using nDeviceCPPExtract;
using Pulsar.LoraRpc;
using SerialTepl;
using Xunit;

/// <summary>
/// Meters are stand-ins on stand-in links; the drivers come from DeviceInitializer and run
/// through ThreadRead as the library joins them. One class: the native heap is shared.
/// </summary>
public class DeviceToolsTests
{
    readonly StandInMeter meter = new StandInMeter(TimeSpan.FromMinutes(-17));
    readonly StandInLink link;

    public DeviceToolsTests() => link = new StandInLink(new RS232Info(), meter);

    /// <summary>
    /// Starts one ThreadRead operation and returns the events it reports.
    /// </summary>
    static BlockingCollection<EventReadArg> Run(Action<ThreadRead> start)
    {
        var events = new BlockingCollection<EventReadArg>();
        var reader = new ThreadRead { TimeSleep = 0 };
        reader.OnReadedCurrent = reader.OnWriteCurrent = reader.OnReadArhiv = reader.OnReadJournal = (s, e) => events.Add((EventReadArg)e);
        start(reader);
        return events;
    }

    static EventReadArg Next(BlockingCollection<EventReadArg> events)
    {
        Assert.True(events.TryTake(out var e, 10000));
        return e;
    }

    [Fact]
    public void InitAppliesModelRules()
    {
        Assert.IsType<PulsarWork.PulsarM>(DeviceInitializer.Init(14, link));
        Assert.False(link.RTS);
        Assert.True(link.DTR);
        Assert.IsType<DeviceCPPExtract>(DeviceInitializer.Init(177, link));
        Assert.True(link.RTS);
        Assert.False(link.DTR);
        Assert.Equal(999, Assert.IsType<DeviceCPPExtract>(DeviceInitializer.Init(999, link)).Model);
        Assert.Null(DeviceInitializer.Init(18, link));

        var tcp = new StandInLink("tcp 10.0.0.1:4001", meter);     // not RS232: lines untouched
        DeviceInitializer.Init(177, tcp);
        Assert.False(tcp.RTS);
        Assert.False(tcp.DTR);
    }

    [Fact]
    public void LoRaLinkWrapsDriverAndKeepsNames()
    {
        var lora = new SerialChirpStack(new LoraClient("127.0.0.1:1"));   // no network server there
        var dev = Assert.IsType<LoraWanWrapper>(DeviceInitializer.Init(14, lora));

        var pvs = new[] { new ParamVal { NameP1 = "energy.0102030405060708" } };
        dev.GetCurrPars(pvs);
        Assert.Equal("0102030405060708", lora.Current_EUI);
        Assert.Equal(12, pvs[0].val.Qualit);                 // the request was not taken
        Assert.Equal("energy.0102030405060708", pvs[0].NameP1);

        pvs[0].NameP1 = "energy";                            // no EUI in the name
        dev.GetCurrPars(pvs);
        Assert.Equal(4, pvs[0].val.Qualit);
    }

    [Fact]
    public void ReadsCurrentValues()
    {
        var pvs = new[] { new ParamVal { NameP1 = StandInMeter.ClockChannel }, new ParamVal { NameP1 = "energy", NameP2 = "T1" } };
        var e = Next(Run(r => r.StartRead(link, pvs, 14)));

        Assert.Equal(0, e.ErrorCode);
        Assert.All(pvs, p => Assert.Equal(192, p.val.Qualit));
        Assert.InRange((DateTime)pvs[0].val.Value, meter.Clock.AddSeconds(-5), meter.Clock);
        Assert.Equal(meter.Read("energy.T1", pvs[1].val.Time), pvs[1].val.Value);
    }

    [Fact]
    public void WritesAreKeptAndJournalled()
    {
        var dev = DeviceInitializer.Init(14, link);
        var pvs = new[] { new ParamVal { NameP1 = "energy", val = new ParametrValue { Value = 500.0 } } };
        Assert.Equal(0, Next(Run(r => r.StartWrite(link, pvs, dev))).ErrorCode);
        Assert.Equal(192, pvs[0].val.Qualit);
        Assert.InRange((double)meter.Read("energy", meter.Clock), 500, 500.01);

        var journal = new[] { new JournalDataParamsArh { NameP1 = "events", DateStart = DateTime.Today.AddDays(-1), DateEnd = DateTime.Now } };
        Assert.Equal(0, Next(Run(r => r.StartReadJournal(link, journal, dev))).ErrorCode);
        Assert.Contains(((ArrayList)journal[0].vals).Cast<ParametrValue>(), v => ((string)v.Value).Contains("energy = 500"));
    }

    [Fact]
    public void ArchiveIsReadPastOneRequest()
    {
        var dev = DeviceInitializer.Init(14, link);
        var arh = new[] { new ParamValArh { NameP1 = "energy", NameP3 = "1", DateStart = meter.Clock.AddDays(-2), DateEnd = DateTime.Now } };
        Assert.Equal(0, Next(Run(r => r.StartReadArhiv(link, arh, dev))).ErrorCode);

        var times = ((ArrayList)arh[0].vals).Cast<ParametrValue>().Select(v => v.Time).ToList();
        Assert.InRange(times.Count, 47, 48);                 // more than StandInMeter.RecordsPerRequest
        Assert.All(times.Zip(times.Skip(1), (a, b) => b - a), step => Assert.Equal(TimeSpan.FromHours(1), step));
    }

    [Fact]
    public void CorrectTimeSetsMeterClock()
    {
        var dev = DeviceInitializer.Init(14, link);
        var clock = new[] { new ParamVal { NameP1 = StandInMeter.ClockChannel, val = new ParametrValue() } };
        var events = Run(r => { r.StartTimeCorrect = DateTime.Now.AddHours(-2); r.StartCorrectTime(link, clock, dev); });

        var writes = new System.Collections.Generic.List<EventReadArg>();
        while (events.TryTake(out var e, 2000))
            writes.Add(e);
        Assert.Equal(4, writes.Count(e => e.ErrorCode == 0));   // -2 h, -1 h, the start, then now
        Assert.InRange(meter.Clock, DateTime.Now.AddSeconds(-5), DateTime.Now);
    }

    [Fact]
    public void CorrectTimeStopsAtFailedWrite()
    {
        var dev = DeviceInitializer.Init(14, link);
        var clock = new[] { new ParamVal { NameP1 = StandInMeter.ClockChannel, val = new ParametrValue() } };
        var events = Run(r =>
        {
            r.OnWriteCurrent += (s, e) => dev.ComPort = null;     // the link drops after the first write
            r.StartTimeCorrect = DateTime.Now.AddHours(-3);
            r.StartCorrectTime(link, clock, dev);
        });

        var codes = new System.Collections.Generic.List<int>();
        while (events.TryTake(out var e, 2000))
            codes.Add(e.ErrorCode);
        Assert.Equal(new[] { 0, 1, 1 }, codes);                 // -3 h, the failed -2 h, then now
    }

    [Fact]
    public void ErrorCodeReportsModelWithoutDriver()
    {
        var e = Next(Run(r => r.StartRead(link, new[] { new ParamVal { NameP1 = "energy" } }, 18)));
        Assert.Equal(1, e.ErrorCode);
        Assert.False(e.IsAborted);
    }

    [Fact]
    public void NativeMemoryInfoShowsHeap()
    {
        OSAL.Instance.ReinitializeMemory(false);
        NativeMemoryInfo.StartSpy();
        var dev = DeviceInitializer.Init(163, link);
        dev.GetCurrPars(new[] { new ParamVal { NameP1 = "energy" } });

        var info = new NativeMemoryInfo();
        Assert.Equal("DeviceCPPExtract model 163".Length, (int)info.Allocated);
        Assert.Equal(info.TotalSize - info.Allocated, info.Free);
        Assert.Contains("DeviceCPPExtract", NativeMemoryInfo.PrintAllocatedDump());
        Assert.Single(NativeMemoryInfo.PrintSpyDump().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));

        NativeMemoryInfo.StopSpy();
        Assert.Throws<InvalidOperationException>(() => NativeMemoryInfo.PrintSpyDump());
        NativeMemoryInfo.ReinitializeMemory(true);
        Assert.Equal(0ul, new NativeMemoryInfo().Allocated);
    }

    [Fact]
    public void ResolverLoadsFromBitnessFolder()
    {
        // the resolver adds its path to the base directory as it is
        string separator = AppDomain.CurrentDomain.BaseDirectory.EndsWith("/") ? "" : "/";
        string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory + separator + "natives", Environment.Is64BitProcess ? "x64" : "x86");
        Directory.CreateDirectory(dir);
        var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("NativeProbe"), AssemblyBuilderAccess.Save, dir);
        builder.DefineDynamicModule("NativeProbe", "NativeProbe.dll");
        builder.Save("NativeProbe.dll");

        NativeAssemlyResolver.Activate(separator + "natives\\");
        NativeAssemlyResolver.AddAssembly("NativeProbe");
        var loaded = Assembly.Load("NativeProbe, Version=0.0.0.0");
        Assert.EndsWith("natives/" + Path.GetFileName(dir) + "/NativeProbe.dll", loaded.CodeBase.Replace('\\', '/'));
    }
}
