using System;
using System.Collections.Generic;

/// <summary>
/// Runs the example for one library: Examples.exe &lt;name&gt; [arguments].
/// </summary>
static class Program
{
    static readonly Dictionary<string, Action<string[]>> examples = new Dictionary<string, Action<string[]>>
    {
        { "loraorion", LoraOrionExample.Run },
        { "office", OfficeExample.Run },
        { "devicetools", DeviceToolsExample.Run },
        { "lorarpc", LoraRpcExample.Run },
        { "uspd", UspdExample.Run },
        { "opcua", OpcUaExample.Run },
    };

    static int Main(string[] args)
    {
        if (args.Length == 0 || !examples.ContainsKey(args[0]))
        {
            Console.WriteLine("usage: Examples.exe <" + string.Join("|", examples.Keys) + "> [arguments]");
            return 1;
        }
        examples[args[0]](args);
        return 0;
    }
}
