// Part of the OPC toolkit stand-in (see Program.cs): how it prints what comes back - values,
// qualities, timestamps, HRESULTs as hex, series and attributes - one whole line or block at a time.
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Galsanor.Core;
using Galsanor.Meters;

namespace Galsanor.OpcToolkit
{
    static class Out
    {
        public static void Line(string format, params object[] args)
        {
            Block(string.Format(format, args));
        }

        public static void Block(string text)
        {
            lock (Console.Out)
            {
                Console.WriteLine(text.TrimEnd());
            }
        }

        public static string Hr(int hr)
        {
            return string.Format("0x{0:X8}", hr);
        }

        public static string Time(DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + (t.Kind == DateTimeKind.Utc ? "Z" : "");
        }

        public static string Value(object v)
        {
            if (v == null)
            {
                return "null";
            }
            if (v is DateTime)
            {
                return Time((DateTime)v);
            }
            if (v is IEnumerable && !(v is string))
            {
                var parts = new StringBuilder("[");
                foreach (object e in (IEnumerable)v)
                {
                    parts.Append(parts.Length > 1 ? ", " : "").Append(Value(e));
                }
                return parts.Append("]").ToString();
            }
            return Convert.ToString(v, CultureInfo.InvariantCulture) + " (" + v.GetType().Name + ")";
        }

        public static string Vqt(object value, short quality, DateTime timestamp)
        {
            OPCQuality q = (OPCQuality)quality;
            return string.Format("{0} q=0x{1:X2}{2} {3}", Value(value), quality,
                Enum.IsDefined(typeof(OPCQuality), q) ? " " + q : "", Time(timestamp));
        }

        public static string Series(HistoricalSeries[] series, int[] errors)
        {
            var sb = new StringBuilder();
            int n = Math.Max(series == null ? 0 : series.Length, errors == null ? 0 : errors.Length);
            for (int i = 0; i < n; i++)
            {
                HistoricalSeries s = series != null && i < series.Length ? series[i] : null;
                sb.AppendFormat("  [{0}] err={1}", i, errors != null && i < errors.Length ? Hr(errors[i]) : "-");
                if (s == null)
                {
                    sb.AppendLine(" нет ряда");
                    continue;
                }
                sb.AppendFormat(" h={0} точек: {1}", s.ClientHandle, s.Data == null ? 0 : s.Data.Count).AppendLine();
                if (s.Data != null)
                {
                    foreach (VQT p in s.Data)
                    {
                        sb.AppendFormat("      {0}  {1}  q=0x{2:X8}", Time(p.Timestamp), Value(p.Value), p.Quality).AppendLine();
                    }
                }
            }
            return sb.ToString();
        }

        public static string Attributes(OpcHdaAttribute[] attributes, int[] errors)
        {
            var sb = new StringBuilder();
            int n = Math.Max(attributes == null ? 0 : attributes.Length, errors == null ? 0 : errors.Length);
            for (int i = 0; i < n; i++)
            {
                OpcHdaAttribute a = attributes != null && i < attributes.Length ? attributes[i] : null;
                sb.AppendFormat("  [{0}] err={1}", i, errors != null && i < errors.Length ? Hr(errors[i]) : "-");
                if (a != null)
                {
                    sb.AppendFormat(" {0} h={1}:", a.AttributeID, a.ClientHandle);
                    for (int j = 0; a.Values != null && j < a.Values.Length; j++)
                    {
                        sb.AppendFormat(" {0} @ {1};", Value(a.Values[j]), a.TimeStamps != null && j < a.TimeStamps.Length ? Time(a.TimeStamps[j]) : "-");
                    }
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
