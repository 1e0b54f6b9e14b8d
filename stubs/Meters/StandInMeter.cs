// Stand-in: a meter on a link. The real meters are devices; this one keeps a clock, counters
// that grow with its clock, the values written to it and a journal of what happened to it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DeviceWork;

namespace Meters
{
    public class StandInMeter
    {
        /// <summary>
        /// Channel of the meter's clock; writing a time to it sets the clock.
        /// </summary>
        public const string ClockChannel = "time";
        /// <summary>
        /// Records a meter gives for one archive request; the reader asks again for the rest.
        /// </summary>
        public const int RecordsPerRequest = 24;
        private static readonly DateTime CountersStart = new DateTime(2020, 1, 1);

        private readonly Dictionary<string, object> written = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, double> counterOffsets = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        private readonly List<ParametrValue> journal = new List<ParametrValue>();
        private TimeSpan clockOffset;

        /// <param name="clockOffset">How far the meter's clock is from this machine's.</param>
        public StandInMeter(TimeSpan clockOffset)
        {
            this.clockOffset = clockOffset;
            Log("Включение");
        }

        public DateTime Clock
        {
            get { lock (this) return DateTime.Now + clockOffset; }
        }

        /// <summary>
        /// A counter grows from 2020 at a rate of its own (1.0 to 1.9 units an hour); a written
        /// number moves it, a written text or other value is kept as it is.
        /// </summary>
        public object Read(string channel, DateTime at)
        {
            lock (this)
            {
                if (string.Equals(channel, ClockChannel, StringComparison.OrdinalIgnoreCase))
                    return Clock;
                if (written.TryGetValue(channel, out object value))
                    return value;
                counterOffsets.TryGetValue(channel, out double offset);
                return Math.Round(Rate(channel) * (at - CountersStart).TotalHours + offset, 3);
            }
        }

        public void Write(string channel, object value)
        {
            lock (this)
            {
                if (string.Equals(channel, ClockChannel, StringComparison.OrdinalIgnoreCase) && value is DateTime time)
                {
                    Log($"Время изменено с {Clock:dd.MM.yyyy HH:mm:ss} на {time:dd.MM.yyyy HH:mm:ss}");
                    clockOffset = time - DateTime.Now;
                    return;
                }
                if (value is double || value is float || value is decimal || value is int || value is long)
                {
                    written.Remove(channel);
                    counterOffsets[channel] = Convert.ToDouble(value) - Rate(channel) * (Clock - CountersStart).TotalHours;
                }
                else
                    written[channel] = value;
                Log($"Записан параметр {channel} = {value}");
            }
        }

        /// <summary>
        /// Records at the archive's boundaries from start to end, at most RecordsPerRequest and
        /// none later than the meter's clock. Types as in ParamValArh.NameP3.
        /// </summary>
        public ArrayList Archive(string channel, int type, DateTime start, DateTime end)
        {
            var records = new ArrayList();
            DateTime end2 = end < Clock ? end : Clock;
            for (DateTime t = Boundary(start, type); t <= end2 && records.Count < RecordsPerRequest; t = Next(t, type))
                if (t >= start)
                    records.Add(new ParametrValue { Time = t, Value = Read(channel, t), Qualit = 192 });
            return records;
        }

        public ArrayList Journal(DateTime start, DateTime end)
        {
            lock (this)
                return new ArrayList(journal.Where(e => e.Time >= start && e.Time <= end).ToList());
        }

        private void Log(string text)
        {
            journal.Add(new ParametrValue { Time = Clock, Value = text, Qualit = 192 });
        }

        private static double Rate(string channel)
        {
            return 1 + channel.Sum(c => c) % 10 / 10.0;
        }

        private static DateTime Boundary(DateTime t, int type)
        {
            switch (type)
            {
                case 2: return t.Date;
                case 3: return new DateTime(t.Year, t.Month, 1);
                case 4: return t.Date.AddMinutes(t.Minute < 30 ? t.Hour * 60 : t.Hour * 60 + 30);
                default: return t.Date.AddHours(t.Hour);
            }
        }

        private static DateTime Next(DateTime t, int type)
        {
            switch (type)
            {
                case 2: return t.AddDays(1);
                case 3: return t.AddMonths(1);
                case 4: return t.AddMinutes(30);
                default: return t.AddHours(1);
            }
        }
    }
}
