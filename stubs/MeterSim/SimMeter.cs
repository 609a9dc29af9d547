// Stand-in for a meter (MeterSim): what every simulated meter has - its model, NT, clock, the
// values written to it, and the archive timeline generated from the clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Galsanor.Meters;

namespace MeterSim
{
    abstract class SimMeter
    {
        protected static readonly DateTime Epoch = new DateTime(2000, 1, 1);

        public readonly Meter Model;
        public readonly byte NT;
        private TimeSpan clockOffset;
        /// <summary> values written by the server, by channel/number/index </summary>
        protected readonly Dictionary<string, string> stored = new Dictionary<string, string>();

        protected SimMeter(Meter model, byte nt)
        {
            Model = model;
            NT = nt;
        }

        /// <summary> "SPT943@1": a meter of that model (Meter.Caption) at that NT </summary>
        public static SimMeter Create(string spec)
        {
            var parts = spec.Split('@');
            var model = Meter.SupportedMeters.First(m => m.Caption == parts[0]);
            byte nt = byte.Parse(parts[1]);
            if (model is Galsanor4L) { return new Meter4L(model, nt); }
            if (model is Galsanor4M) { return new Meter4M(model, nt); }
            return new Meter6(model, nt);
        }

        public override string ToString()
        {
            return Model.Caption + "@" + NT;
        }

        public DateTime Now { get { return DateTime.Now + clockOffset; } }

        public void SetClock(DateTime time)
        {
            clockOffset = time - DateTime.Now;
        }

        /// <summary> write of the date ("ДО", "dd-MM-yy") or time ("ТО", "HH-mm-ss") part of the clock; false: not a date or time </summary>
        protected bool setClock(string name, string text)
        {
            try
            {
                var now = Now;
                SetClock(name == "ДО" ? Galsanor4.CombineDateTime(text, now.ToString("HH-mm-ss")) : Galsanor4.CombineDateTime(now.ToString("dd-MM-yy"), text));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected static string key(int ch, int ord, int index = -1)
        {
            return ch + "/" + ord + "/" + index;
        }

        /// <summary> the stored value, "1" until written </summary>
        protected string storedValue(int ch, int ord, int index = -1)
        {
            string value;
            return stored.TryGetValue(key(ch, ord, index), out value) ? value : "1";
        }

        protected static bool inChannel(ChannelDef def, int ch)
        {
            return ch >= def.Start && ch < def.Start + def.Count;
        }

        protected static bool writable(TagDef tag)
        {
            return tag.Kind == TagKind.DataRW || tag.Kind == TagKind.Correction;
        }

        protected static bool isNumber(Type type, string text)
        {
            double v;
            return !(type.IsPrimitive || type == typeof(decimal)) || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
        }

        /// <summary> the plain value of parameter ord of channel ch at time t: ord + 10 ch + day, then hour and minute as .hhmm </summary>
        protected static double Sample(int ch, int ord, DateTime t)
        {
            return ord % 1000 + 10 * ch + t.Day + t.Hour / 100.0 + t.Minute / 10000.0;
        }

        protected static string Text(double value)
        {
            return value.ToString("0.####", CultureInfo.InvariantCulture);
        }

        #region archive timeline: interval archives have a record per interval, logs an event every 6 hours
        /// <summary> number of the record (interval or event) holding t, counted from 2000-01-01 </summary>
        protected static int Number(ArchiveType type, DateTime t)
        {
            if (type == ArchiveType.Hour) { return (int)(t - Epoch).TotalHours; }
            if (type == ArchiveType.Month) { return (t.Year - 2000) * 12 + t.Month - 1; }
            if (type.IsIntervalArchive) { return (t - Epoch).Days; }
            return (int)((t - Epoch).TotalHours / 6);
        }

        /// <summary> start of the interval holding t (logs: the last event at or before t) </summary>
        protected static DateTime Floor(ArchiveType type, DateTime t)
        {
            if (type == ArchiveType.Hour) { return t.Date.AddHours(t.Hour); }
            if (type == ArchiveType.Month) { return new DateTime(t.Year, t.Month, 1); }
            if (type.IsIntervalArchive) { return t.Date; }
            return Epoch.AddHours(6 * Number(type, t));
        }

        protected static DateTime Step(ArchiveType type, DateTime t, int count)
        {
            if (type == ArchiveType.Hour) { return t.AddHours(count); }
            if (type == ArchiveType.Month) { return t.AddMonths(count); }
            if (type.IsIntervalArchive) { return t.AddDays(count); }
            return t.AddHours(6 * count);
        }

        /// <summary> the newest record: the last complete interval, or the last event </summary>
        protected DateTime Newest(ArchiveType type)
        {
            var t = Floor(type, Now);
            return type.IsIntervalArchive ? Step(type, t, -1) : t;
        }

        /// <summary> the text of log event number no: "НС05+" (errors) or "030=2" (parameter changes) </summary>
        protected static string logText(ArchiveType type, int no)
        {
            return type == ArchiveType.ErrorsLog ? "НС" + (no % 32).ToString("00") + (no % 2 != 0 ? "+" : "-") : "030=" + no % 3;
        }
        #endregion
    }
}
