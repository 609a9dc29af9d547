// Stand-in for the SP-bus meters (MeterSim): family 6, answering the frames of Galsanor6.Packet as
// SPBusProtocol describes them (parameters, index parameters, interval and row archives, clock).
using System;
using System.Collections.Generic;
using System.Linq;
using Galsanor.Comms.Protocols.SPBus;
using Galsanor.Meters;
using Function = Galsanor.Meters.Galsanor6.Function;

namespace MeterSim
{
    class Meter6 : SimMeter
    {
        public Meter6(Meter model, byte nt) : base(model, nt) { }

        /// <summary> the records of the reply to a request </summary>
        public List<string[]> Answer(Galsanor6.Packet request)
        {
            var r = request.Records.Select(x => x.Fields).ToList();
            var res = new List<string[]>();
            Func<int, int, int> n = (record, field) => int.Parse(r[record][field]);
            Func<int, DateTime> time = record => Galsanor6.TimeStringToDateTime(r[record][0]);
            switch (request.Func)
            {
                case Function.ReadParams:
                    res.AddRange(r.Select((f, i) => value(n(i, 0), n(i, 1), -1)));
                    break;
                case Function.ReadIndexParams:
                    res.AddRange(Enumerable.Range(n(0, 2), n(0, 3)).Select(i => value(n(0, 0), n(0, 1), i)));
                    break;
                case Function.WriteParam:
                    res.Add(new[] { write(n(0, 0), n(0, 1), n(0, 2), r[0][3]) });
                    break;
                case Function.ReadArchive:
                    res.AddRange(r.Take(3));
                    res.AddRange(intervalRows(n(0, 0), n(0, 1), time(1), time(2)));
                    break;
                case Function.ReadArchiveDescriptor:
                    res.Add(r[0]);
                    res.Add(descriptor(n(0, 1)));
                    break;
                case Function.ReadArchiveRecord:
                    res.Add(r[0]);
                    res.AddRange(row(n(0, 1), time(1)));
                    break;
                case Function.ReadClock:
                    res.Add(SPBusPacket.Fields(Now));
                    break;
                case Function.WriteClock:
                    SetClock(time(0));
                    res.Add(new[] { "" });
                    break;
                case Function.Identify:
                    res.Add(new[] { Model.Caption });
                    break;
            }
            return res;
        }

        // a variable or a structure member (index); else an array head for an element
        private DataTagDef6 find(int ch, int ord, int index)
        {
            var tags = Model.Tags.All.OfType<DataTagDef6>().Where(t => t.Ordinal == ord && inChannel(t.ChannelDef, ch)).ToList();
            return tags.FirstOrDefault(t => t.NodeType == Tag6NodeType.Var && (t.Index ?? -1) == index)
                ?? tags.FirstOrDefault(t => t.NodeType == Tag6NodeType.Array && index >= 0);
        }

        /// <summary> [value, units]; an archive field read by index gives its records, 0 the newest </summary>
        private string[] value(int ch, int ord, int index)
        {
            var tag = find(ch, ord, index);
            if (tag != null && (tag.NodeType == Tag6NodeType.Var || index < tag.Count))
            {
                return new[] { writable(tag) ? storedValue(ch, ord, index) : Text(Sample(ch, ord, Now)), tag.Units };
            }
            var field = Model.ArchiveFields.OfType<ArchiveFieldDef6>().FirstOrDefault(f => f.Ordinal == ord && inChannel(f.ChannelDef, ch));
            if (field != null && index >= 0)
            {
                return new[] { Text(Sample(ch, ord, Step(field.ArchiveType, Newest(field.ArchiveType), -index))), "" };
            }
            return new[] { "нет параметра?", "" };
        }

        private string write(int ch, int ord, int index, string text)
        {
            var tag = find(ch, ord, index);
            if (tag == null || !writable(tag)) { return "не вводится"; }
            if (tag.NodeType == Tag6NodeType.Array && index >= tag.Count) { return "индекс вне диапазона"; }
            if (!isNumber(tag.ElementType, text)) { return "значение недопустимо"; }
            stored[key(ch, ord, index)] = text;
            return "";
        }

        /// <summary> [value, units, time] from newest to oldest over [start, end], with one neighbour past each end </summary>
        private IEnumerable<string[]> intervalRows(int ch, int ord, DateTime start, DateTime end)
        {
            var field = Model.ArchiveFields.OfType<ArchiveFieldDef6>().FirstOrDefault(f => f.Ordinal == ord && inChannel(f.ChannelDef, ch));
            var def = field == null ? null : Model.Archives.FirstOrDefault(a => a.ArchiveType == field.ArchiveType && a.ChannelDef == field.ChannelDef);
            if (def == null) { yield break; }
            var type = def.ArchiveType;
            var newest = Newest(type);
            var oldest = Step(type, newest, 1 - def.Capacity);
            for (var t = end >= newest ? newest : Step(type, Floor(type, end), 1); t >= oldest; t = Step(type, t, -1))
            {
                yield return SPBusPacket.Fields(Text(Sample(ch, ord, t)), "", t);
                if (t < start) { yield break; }
            }
        }

        // a row archive: the archive with that number, or the part of a multipart one
        private ArchiveDef rowArchive(int ord, out string[] columns)
        {
            var rows = Model.Archives.OfType<ArchiveDef6>().FirstOrDefault(a => a.Ordinal == ord);
            var parts = Model.Archives.OfType<MultipartArchiveDef6>().FirstOrDefault(a => a.Ordinals.Contains(ord));
            columns = rows != null
                ? Model.ArchiveFields.OfType<ArchiveFieldDef6>().Where(f => f.ChannelDef == rows.ChannelDef && f.ArchiveType == rows.ArchiveType).Select(f => f.Name).ToArray()
                : parts != null ? new[] { "НС" + (Array.IndexOf(parts.Ordinals, ord) + 1) } : null;
            return (ArchiveDef)rows ?? parts;
        }

        private string[] descriptor(int ord)
        {
            string[] columns;
            return rowArchive(ord, out columns) == null ? new[] { "архив отсутствует?" } : new[] { "время" }.Concat(columns).ToArray();
        }

        /// <summary> [time, previous time], [time, values...] of the record at or before at; none past the capacity </summary>
        private IEnumerable<string[]> row(int ord, DateTime at)
        {
            string[] columns;
            var def = rowArchive(ord, out columns);
            if (def == null) { yield break; }
            var type = def.ArchiveType;
            var newest = Newest(type);
            var oldest = Step(type, newest, 1 - def.Capacity);
            var t = at >= newest ? newest : Floor(type, at);
            if (t < oldest) { yield break; }
            var prev = Step(type, t, -1);
            yield return new[] { SPBusPacket.Fields(t)[0], prev >= oldest ? SPBusPacket.Fields(prev)[0] : "" };
            var fields = def is MultipartArchiveDef6
                ? new object[] { logText(type, Number(type, t)) }
                : Model.ArchiveFields.OfType<ArchiveFieldDef6>().Where(f => columns.Contains(f.Name)).Select(f => (object)Text(Sample(def.ChannelDef.Start, f.Ordinal, t))).ToArray();
            yield return SPBusPacket.Fields(new object[] { t }.Concat(fields).ToArray());
        }
    }
}
