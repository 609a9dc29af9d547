// Part of the OPC toolkit stand-in (see Program.cs): the jobs on the "hda" endpoint. Each runs on
// the given number of client instances; the results of the async ones come back through
// CallbackSinkHDA and are printed per instance.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Galsanor.Core;
using Galsanor.Meters;

namespace Galsanor.OpcToolkit
{
    static class HdaJobs
    {
        static IHdaServer Server
        {
            get { return HdaInstance.Server; }
        }

        /// <summary>
        /// Connects and registers as the HDA toolkit, runs the job on each of the client instances
        /// it connects (or once, with none, for instances = 0), then the wait, and disconnects.
        /// </summary>
        static void Run(int instances, Action<HdaInstance> job, Action wait = null)
        {
            HdaInstance.Connect();
            var list = new List<HdaInstance>();
            try
            {
                for (int i = 0; i < instances; i++)
                {
                    list.Add(new HdaInstance());
                }
                if (instances == 0)
                {
                    job(null);
                }
                foreach (HdaInstance inst in list)
                {
                    job(inst);
                }
                if (wait != null)
                {
                    wait();
                }
            }
            finally
            {
                try
                {
                    foreach (HdaInstance inst in list)
                    {
                        inst.Close();
                    }
                    HdaInstance.Disconnect();
                }
                catch (Exception ex)
                {
                    Out.Line("отключение: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// A time given as a date is sent as UTC ticks, anything else (NOW-1D, DAY, "") as an
        /// OPC HDA time string.
        /// </summary>
        static OPCHDATIME Time(string s)
        {
            DateTime dt;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dt))
            {
                return new OPCHDATIME { bString = false, ftTicksUTC = dt.ToFileTimeUtc() };
            }
            return new OPCHDATIME { bString = true, szTime = s };
        }

        public static void Browse(string branch, bool flat)
        {
            Run(0, _ => Program.Browse(Server, OPCBROWSESPACE.OPC_SPACE_HDA, branch, flat));
        }

        public static void Status()
        {
            Run(0, _ =>
            {
                OPCHDA_ServerStatus status;
                DateTime current, start;
                ushort major, minor, build;
                uint maxValues;
                string statusString, vendor;
                int hr = Server.HDA_GetStatus(out status, out current, out start, out major, out minor, out build, out maxValues, out statusString, out vendor);
                Out.Line("HDA_GetStatus -> {0}: {1} \"{2}\" сейчас {3}, запущен {4}, версия {5}.{6}.{7}, MaxReturnValues {8}, поставщик \"{9}\"",
                    Out.Hr(hr), status, statusString, Out.Time(current), Out.Time(start), major, minor, build, maxValues, vendor);
                OpcHdaAttributeDef[] attrs;
                hr = Server.HDA_GetSupportedAttributes(out attrs);
                Out.Line("HDA_GetSupportedAttributes -> {0}", Out.Hr(hr));
                foreach (OpcHdaAttributeDef a in attrs ?? new OpcHdaAttributeDef[0])
                {
                    Out.Line("  0x{0:X8} {1} vt=0x{2:X4} \"{3}\"", (uint)a.id, a.name, a.dataType, a.description);
                }
            });
        }

        /// <summary>
        /// The attribute IDs given (comma-separated), else all that the server supports.
        /// </summary>
        static int[] AttributeIDs(string given)
        {
            if (!string.IsNullOrEmpty(given))
            {
                return Array.ConvertAll(given.Split(','), s => s.StartsWith("0x") ? int.Parse(s.Substring(2), NumberStyles.HexNumber) : int.Parse(s));
            }
            OpcHdaAttributeDef[] attrs;
            Server.HDA_GetSupportedAttributes(out attrs);
            return Array.ConvertAll(attrs, a => (int)a.id);
        }

        public static void ReadAttributes(string[] ids, string time, string attrList, bool async, int instances, int timeout)
        {
            int expected = 0;
            Run(instances, inst =>
            {
                int[] attrIDs = AttributeIDs(attrList);
                foreach (int h in inst.GetItemHandles(ids))
                {
                    OpcHdaAttribute[] attrs;
                    int[] errors;
                    int hr;
                    if (!async)
                    {
                        hr = Server.HDA_ReadAttribute(Time(time), Time(""), h, attrIDs, out attrs, out errors);
                        Out.Block(string.Format("HDA_ReadAttribute h={0} -> {1}\n", h, Out.Hr(hr)) + Out.Attributes(attrs, errors));
                        continue;
                    }
                    uint cancelID;
                    int tx = HdaInstance.NextTransaction();
                    hr = Server.HDA_ReadAttributeAsync(inst.ID, tx, Time(time), Time(""), h, attrIDs, out cancelID, out errors);
                    Out.Line("HDA_ReadAttributeAsync [{0}] tx={1} h={2} -> {3} cancelID={4} errors=[{5}]", inst.ID, tx, h, Out.Hr(hr), cancelID, Errors(errors));
                    if (hr >= 0)
                    {
                        expected++;
                    }
                }
            }, () => HdaInstance.WaitCallbacks(expected, timeout));
        }

        public static void ReadRaw(string[] ids, string start, string end, int numValues, bool bounds)
        {
            Run(1, inst =>
            {
                int[] handles = inst.GetItemHandles(ids);
                if (handles.Length == 0)
                {
                    return;
                }
                HistoricalSeries[] series;
                int[] errors;
                int hr = Server.HDA_ReadRaw(Time(start), Time(end), numValues, bounds, handles, out series, out errors);
                Out.Block(string.Format("HDA_ReadRaw {0} .. {1} n={2} bounds={3} -> {4}\n", start, end, numValues, bounds, Out.Hr(hr)) + Out.Series(series, errors));
            });
        }

        delegate int AsyncCall(HdaInstance inst, int tx, int[] handles, out uint cancelID, out int[] errors);

        /// <summary>
        /// Makes the async call (its name and arguments for the printout) on each instance with its
        /// item handles and a new transaction id, prints what it returns and passes the transactions
        /// it started on.
        /// </summary>
        static void RunAsync(string[] ids, int instances, string name, string args, AsyncCall call, Action<HdaInstance, uint> started, Action wait)
        {
            Run(instances, inst =>
            {
                int[] handles = inst.GetItemHandles(ids);
                if (handles.Length == 0)
                {
                    return;
                }
                uint cancelID;
                int[] errors;
                int tx = HdaInstance.NextTransaction();
                int hr = call(inst, tx, handles, out cancelID, out errors);
                Out.Line("{0} [{1}] tx={2} {3} -> {4} cancelID={5} errors=[{6}]", name, inst.ID, tx, args, Out.Hr(hr), cancelID, Errors(errors));
                if (hr >= 0)
                {
                    started(inst, cancelID);
                }
            }, wait);
        }

        static void Cancel(HdaInstance inst, uint cancelID)
        {
            Out.Line("HDA_CancelAsyncRead [{0}] cancelID={1} -> {2}", inst.ID, cancelID, Out.Hr(Server.HDA_CancelAsyncRead(inst.ID, cancelID)));
        }

        /// <summary>
        /// HDA_ReadRawAsync on each instance; cancel then cancels each transaction at once.
        /// </summary>
        public static void ReadRawAsync(string[] ids, string start, string end, int numValues, bool bounds, bool cancel, int instances, int timeout)
        {
            int expected = 0;
            RunAsync(ids, instances, "HDA_ReadRawAsync", string.Format("{0} .. {1} n={2} bounds={3}", start, end, numValues, bounds),
                (HdaInstance inst, int tx, int[] handles, out uint cancelID, out int[] errors) =>
                    Server.HDA_ReadRawAsync(inst.ID, tx, Time(start), Time(end), numValues, bounds, handles, out cancelID, out errors),
                (inst, cancelID) =>
                {
                    expected++;
                    if (cancel)
                    {
                        Cancel(inst, cancelID);
                    }
                },
                () => HdaInstance.WaitCallbacks(expected, timeout));
        }

        /// <summary>
        /// HDA_AdviseRaw on each instance, prints the data changes for the given time and cancels.
        /// </summary>
        public static void Advise(string[] ids, string start, int interval, int seconds, int instances)
        {
            var transactions = new List<KeyValuePair<HdaInstance, uint>>();
            RunAsync(ids, instances, "HDA_AdviseRaw", string.Format("from {0} every {1} s", start, interval),
                (HdaInstance inst, int tx, int[] handles, out uint cancelID, out int[] errors) =>
                    Server.HDA_AdviseRaw(inst.ID, tx, Time(start), TimeSpan.FromSeconds(interval), handles, out cancelID, out errors),
                (inst, cancelID) => transactions.Add(new KeyValuePair<HdaInstance, uint>(inst, cancelID)),
                () =>
                {
                    Thread.Sleep(seconds * 1000);
                    foreach (var t in transactions)
                    {
                        Cancel(t.Key, t.Value);
                    }
                });
        }

        public static void Ping()
        {
            Run(0, _ => Out.Line("HDA_Ping -> {0}", Out.Hr(Server.HDA_Ping())));
        }

        static string Errors(int[] errors)
        {
            return errors == null ? "" : string.Join(", ", Array.ConvertAll(errors, Out.Hr));
        }
    }
}
