// Stand-in: a USPD data concentrator on this machine. It answers the USPD UDP protocol (frames,
// acknowledgements and the commands of UspdController.USPD) from its memory: node values and
// their history, its clock, its files, and the files uploaded to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UspdDevice
{
    public static class Program
    {
        /// <summary>
        /// UspdDevice.exe [port] [struct.xml] [log.txt]: answers on 127.0.0.1 (port 5555 by
        /// default) until killed.
        /// </summary>
        public static void Main(string[] args)
        {
            var device = new Device(args.Length > 0 ? int.Parse(args[0]) : 5555);
            if (args.Length > 1) device.Struct = File.ReadAllBytes(args[1]);
            if (args.Length > 2) device.Log = File.ReadAllBytes(args[2]);
            device.Trace = Console.WriteLine;
            Console.WriteLine("USPD stand-in on 127.0.0.1:{0}", device.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class Device : IDisposable
    {
        private const int BlockSize = 1000;
        private readonly UdpClient socket;
        private readonly Random random = new Random();
        private readonly Dictionary<int, List<KeyValuePair<DateTime, object>>> history = new Dictionary<int, List<KeyValuePair<DateTime, object>>>();
        private readonly Queue<ushort> seenPackets = new Queue<ushort>();
        private IPEndPoint peer;
        private TimeSpan clockOffset;
        private byte[] upload;
        private int uploadType, uploaded;
        private ushort uploadCrc;

        /// <param name="port">0 picks a free port.</param>
        public Device(int port)
        {
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)socket.Client.LocalEndPoint).Port;
        public ushort ConnectionID { get; private set; } = 1;
        public string ConfID = "USPD stand-in";
        public DateTime Clock => DateTime.Now + clockOffset;
        /// <summary>Files the device serves (commands 33 and 34).</summary>
        public byte[] Log = new byte[0], Struct = new byte[0];
        /// <summary>The last firmware uploaded whole with a good CRC.</summary>
        public byte[] Firmware;
        public Action<string> Trace = text => { };

        /// <summary>
        /// Keeps a value of a node at a time; the newest is its current value.
        /// </summary>
        public void Record(int node, DateTime time, object value)
        {
            lock (history)
            {
                if (!history.TryGetValue(node, out var values)) history[node] = values = new List<KeyValuePair<DateTime, object>>();
                values.Add(new KeyValuePair<DateTime, object>(time, value));
                values.Sort((a, b) => a.Key.CompareTo(b.Key));
            }
        }

        /// <summary>
        /// Calls a USPD.Connection that listens on the port (its server mode).
        /// </summary>
        public void CallIn(int port)
        {
            peer = new IPEndPoint(IPAddress.Loopback, port);
            ConnectionID = (ushort)random.Next(1, 65535);
            Send(Command(1));
        }

        public void Dispose() => socket.Close();

        private void Receive()
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] frame;
                try
                {
                    frame = socket.Receive(ref from);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    return;
                }
                if (frame.Length < 7) continue;                      // an acknowledgement of ours
                peer = from;
                ConnectionID = BitConverter.ToUInt16(frame, 0);
                ushort packet = BitConverter.ToUInt16(frame, 2);
                socket.Send(frame.Take(4).Concat(new byte[2]).ToArray(), 6, from);
                if (seenPackets.Contains(packet)) continue;          // a repeat of a recent message
                seenPackets.Enqueue(packet);
                if (seenPackets.Count > 32) seenPackets.Dequeue();
                try
                {
                    var reader = new Reader(frame, 10);
                    while (reader.Index < frame.Length)
                        Execute(reader.UInt16(), reader);
                }
                catch (Exception ex) when (ex is ArgumentException || ex is IndexOutOfRangeException)
                {
                    Trace("bad message: " + ex.Message);
                }
                catch (ObjectDisposedException)
                {
                    return;                                          // closed while answering
                }
            }
        }

        private void Execute(ushort command, Reader r)
        {
            Trace("command " + command);
            switch (command)
            {
                case 1:
                    Send(Command(1));
                    break;
                case 2:
                    Send(Command(3).String(ConfID));
                    break;
                case 6:
                {
                    r.Byte();
                    r.UInt32();
                    int n = r.UInt32();
                    var nodes = r.Many(n);
                    var tasks = r.Many(n);
                    var answer = Command(7).Byte(0).Int(n).Ints(tasks);
                    foreach (int node in nodes)
                    {
                        var last = Values(node).LastOrDefault();
                        answer.Parameter(last.Value == null ? Clock : last.Key, last.Value, (ushort)(last.Value == null ? 0 : 192));
                    }
                    Send(answer);
                    break;
                }
                case 8:
                {
                    int n = r.UInt32();
                    var nodes = r.Many(n);
                    var tasks = r.Many(n);
                    var answer = Command(9).Int(n).Ints(tasks);
                    foreach (int node in nodes)
                        Record(node, Clock, r.Value());
                    for (int i = 0; i < n; i++) answer.UInt16(192);
                    Send(answer);
                    break;
                }
                case 10:
                {
                    int n = r.UInt32();
                    byte type = r.Byte();
                    bool subscribe = r.Byte() != 0;
                    if (subscribe) r.UInt32();
                    DateTime start = r.Date(), end = subscribe ? Clock : r.Date();
                    var nodes = r.Many(n);
                    var tasks = r.Many(n);
                    var answer = Command(11).Int(n).Ints(tasks);
                    foreach (int node in nodes)
                    {
                        var records = Archive(Values(node), type, start, end).ToList();
                        answer.UInt16((ushort)records.Count);
                        foreach (var record in records) answer.Parameter(record.Key, record.Value, 192);
                    }
                    Send(answer);
                    break;
                }
                case 12:
                    clockOffset = r.Date() - DateTime.Now;
                    break;
                case 14:
                    r.Many(r.UInt32());
                    break;
                case 15:
                    uploadType = r.Byte();
                    upload = new byte[r.UInt32()];
                    r.UInt32();
                    r.UInt32();
                    uploadCrc = r.UInt16();
                    uploaded = 0;
                    Send(Command(16).Byte(0).String(""));
                    break;
                case 17:
                    var info = new[] { "USPD stand-in", ConfID, Clock.ToString("dd.MM.yyyy HH:mm:ss"), "nodes " + history.Count };
                    var reply = Command(18).Byte((byte)info.Length);
                    foreach (string line in info) reply.String(line);
                    Send(reply);
                    break;
                case 19:
                    r.Byte();
                    break;
                case 20:
                {
                    int block = r.UInt32();
                    byte[] data = r.Rest();
                    if (upload == null) break;
                    Array.Copy(data, 0, upload, block * BlockSize, data.Length);
                    uploaded += data.Length;
                    if (uploaded < upload.Length) break;
                    if (Crc16(upload) != uploadCrc)
                        Trace("upload CRC error");
                    else if (uploadType == 0)
                        Firmware = upload;
                    else
                        Struct = upload;
                    Trace(string.Format("upload of {0} bytes {1}", upload.Length, Crc16(upload) == uploadCrc ? "kept" : "dropped"));
                    upload = null;
                    break;
                }
                case 33:
                case 34:
                {
                    byte[] file = command == 33 ? Log : Struct;
                    int start = r.UInt32(), length = r.UInt32();
                    byte[] chunk = file.Skip(start).Take(length).ToArray();
                    Send(Command(15).Byte((byte)(command == 33 ? 2 : 1)).Int(chunk.Length).Int(start).Int(BlockSize).UInt16(Crc16(chunk)));
                    for (int i = 0; i * BlockSize < chunk.Length; i++)
                        Send(Command(20).Int(i).Bytes(chunk.Skip(i * BlockSize).Take(BlockSize).ToArray()));
                    break;
                }
                default:                                             // 22 .. 32: settings without an answer here
                    r.Rest();
                    break;
            }
        }

        private List<KeyValuePair<DateTime, object>> Values(int node)
        {
            lock (history)
                return history.TryGetValue(node, out var values) ? values.ToList() : new List<KeyValuePair<DateTime, object>>();
        }

        /// <summary>
        /// The last value kept in each archive interval from start to end, stamped with the
        /// interval's start: type 1 hours, 2 days, 3 months, 4 half hours, 5 minutes.
        /// </summary>
        private static IEnumerable<KeyValuePair<DateTime, object>> Archive(List<KeyValuePair<DateTime, object>> values, int type, DateTime start, DateTime end)
        {
            return values.Where(v => v.Key >= start && v.Key <= end)
                .GroupBy(v => Interval(v.Key, type))
                .Select(g => new KeyValuePair<DateTime, object>(g.Key, g.Last().Value));
        }

        private static DateTime Interval(DateTime t, int type)
        {
            switch (type)
            {
                case 2: return t.Date;
                case 3: return new DateTime(t.Year, t.Month, 1);
                case 4: return t.Date.AddMinutes(t.Hour * 60 + t.Minute / 30 * 30);
                case 5: return t.Date.AddMinutes(t.Hour * 60 + t.Minute);
                default: return t.Date.AddHours(t.Hour);
            }
        }

        private Writer Command(ushort id) => new Writer().UInt16(id);

        private void Send(Writer payload)
        {
            byte[] body = payload.ToArray();
            var frame = new Writer().UInt16(ConnectionID).UInt16((ushort)random.Next(1, 65534)).UInt16(0)
                .UInt16((ushort)body.Length).UInt16((ushort)body.Length).Bytes(body).ToArray();
            socket.Send(frame, frame.Length, peer);
        }

        /// <summary>CRC16 as the protocol carries it: start 0xFFFF, reflected polynomial 0xA001.</summary>
        public static ushort Crc16(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>Reads the little-endian fields of a command.</summary>
        private sealed class Reader
        {
            private readonly byte[] data;
            public int Index;

            public Reader(byte[] data, int index)
            {
                this.data = data;
                Index = index;
            }

            public byte Byte() => data[Index++];
            public ushort UInt16() { Index += 2; return BitConverter.ToUInt16(data, Index - 2); }
            public int UInt32() { Index += 4; return BitConverter.ToInt32(data, Index - 4); }
            public int[] Many(int n) => Enumerable.Range(0, n).Select(i => UInt32()).ToArray();
            public DateTime Date() { Index += 6; return new DateTime(2000 + data[Index - 6], data[Index - 5], data[Index - 4], data[Index - 3], data[Index - 2], data[Index - 1]); }
            public byte[] Rest() { byte[] rest = data.Skip(Index).ToArray(); Index = data.Length; return rest; }

            /// <summary>A typed value: its type byte, then the value.</summary>
            public object Value()
            {
                switch (Byte())
                {
                    case 3: return Byte() != 0;
                    case 6: return Byte();
                    case 7: return (short)UInt16();
                    case 8: return UInt16();
                    case 9: return UInt32();
                    case 10: return (uint)UInt32();
                    case 11: Index += 8; return BitConverter.ToInt64(data, Index - 8);
                    case 12: Index += 8; return BitConverter.ToUInt64(data, Index - 8);
                    case 13: Index += 4; return BitConverter.ToSingle(data, Index - 4);
                    case 14: Index += 8; return BitConverter.ToDouble(data, Index - 8);
                    case 16: return Date();
                    case 18: int length = UInt16(); Index += length; return Encoding.ASCII.GetString(data, Index - length, length);
                    default: return null;
                }
            }
        }

        /// <summary>Writes the little-endian fields of a command.</summary>
        private sealed class Writer
        {
            private readonly List<byte> data = new List<byte>();

            public Writer Byte(byte value) { data.Add(value); return this; }
            public Writer UInt16(ushort value) => Bytes(BitConverter.GetBytes(value));
            public Writer Int(int value) => Bytes(BitConverter.GetBytes(value));
            public Writer Ints(int[] values) { foreach (int v in values) Int(v); return this; }
            public Writer Bytes(byte[] bytes) { data.AddRange(bytes); return this; }
            public Writer String(string text) { byte[] b = Encoding.ASCII.GetBytes(text); return UInt16((ushort)b.Length).Bytes(b); }
            public Writer Date(DateTime t) => Bytes(new[] { (byte)(t.Year - 2000), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second });

            /// <summary>A parameter: date, typed value, quality.</summary>
            public Writer Parameter(DateTime date, object value, ushort quality)
            {
                Date(date);
                switch (value)
                {
                    case null: Byte(0); break;
                    case bool b: Byte(3).Byte((byte)(b ? 1 : 0)); break;
                    case byte b: Byte(6).Byte(b); break;
                    case short s: Byte(7).Bytes(BitConverter.GetBytes(s)); break;
                    case ushort u: Byte(8).UInt16(u); break;
                    case int i: Byte(9).Int(i); break;
                    case uint u: Byte(10).Bytes(BitConverter.GetBytes(u)); break;
                    case long l: Byte(11).Bytes(BitConverter.GetBytes(l)); break;
                    case ulong u: Byte(12).Bytes(BitConverter.GetBytes(u)); break;
                    case float f: Byte(13).Bytes(BitConverter.GetBytes(f)); break;
                    case double d: Byte(14).Bytes(BitConverter.GetBytes(d)); break;
                    case DateTime t: Byte(16).Date(t); break;
                    default: Byte(18).String(value.ToString()); break;
                }
                return UInt16(quality);
            }

            public byte[] ToArray() => data.ToArray();
        }
    }
}
