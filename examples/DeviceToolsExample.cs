using System;
using System.Collections;
using System.Threading;
using DeviceTools;
using DeviceWork;
using Meters;
using SerialTepl;

/// <summary>
/// devicetools [model]: a driver (by default the native model 163) on a stand-in COM link,
/// current values and an hourly archive read through ThreadRead, the meter's clock corrected,
/// then the native heap's statistics.
/// </summary>
static class DeviceToolsExample
{
    public static void Run(string[] args)
    {
        int model = args.Length > 1 ? int.Parse(args[1]) : 163;
        var meter = new StandInMeter(TimeSpan.FromMinutes(-17));
        var link = new StandInLink(new RS232Info(), meter);
        DeviceBase dev = DeviceInitializer.Init(model, link);
        Console.WriteLine("model {0}: {1}, RTS {2}, DTR {3}", model, dev == null ? "no driver" : dev.GetType().FullName, link.RTS, link.DTR);

        var done = new AutoResetEvent(false);
        var reader = new ThreadRead();
        int error = 0;
        reader.OnReadedCurrent = reader.OnReadArhiv = (sender, e) => { error = ((EventReadArg)e).ErrorCode; done.Set(); };

        var current = new[] { new ParamVal { NameP1 = StandInMeter.ClockChannel }, new ParamVal { NameP1 = "energy", NameP2 = "T1" } };
        reader.StartRead(link, current, dev);
        done.WaitOne();
        if (error != 0)
        {
            Console.WriteLine("current values: read failed, ErrorCode {0}", error);
            return;
        }
        foreach (var p in current)
            Console.WriteLine("  {0} {1} = {2} (quality {3})", p.NameP1, p.NameP2, p.val.Value, p.val.Qualit);

        var archive = new[] { new ParamValArh { NameP1 = "energy", NameP2 = "T1", NameP3 = "1", DateStart = DateTime.Now.AddDays(-2), DateEnd = DateTime.Now } };
        reader.StartReadArhiv(link, archive, dev);
        done.WaitOne();
        if (error != 0)
        {
            Console.WriteLine("hourly archive: read failed, ErrorCode {0}", error);
            return;
        }
        var records = (ArrayList)archive[0].vals;
        Console.WriteLine("hourly archive: {0} records, {1:g} = {2} … {3:g} = {4}", records.Count,
            ((ParametrValue)records[0]).Time, ((ParametrValue)records[0]).Value,
            ((ParametrValue)records[records.Count - 1]).Time, ((ParametrValue)records[records.Count - 1]).Value);

        // the last write of a correction sets the clock to now
        reader.OnWriteCurrent = (sender, e) =>
        {
            if (Math.Abs(((DateTime)current[0].val.Value - DateTime.Now).TotalSeconds) < 5) done.Set();
        };
        reader.StartTimeCorrect = meter.Clock;
        reader.StepTime = 0;
        reader.StartCorrectTime(link, new[] { current[0] }, dev);
        done.WaitOne();
        Console.WriteLine("clock corrected: meter {0:HH:mm:ss}, here {1:HH:mm:ss}", meter.Clock, DateTime.Now);

        var memory = new NativeMemoryInfo();
        Console.WriteLine("native heap: {0} of {1} bytes allocated, {2} free ({3})", memory.Allocated, memory.TotalSize, memory.Free, memory.Description);
    }
}
