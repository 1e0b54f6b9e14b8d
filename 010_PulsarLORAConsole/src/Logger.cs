using Pulsar.LORA.Utils.Interfaces;
using System;

namespace Pulsar.LORA.Console
{
    internal class Logger : ILogger
    {
        public void Commit(string message)
        {
            System.Console.WriteLine(message);
        }
    }
}
