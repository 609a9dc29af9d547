// Stand-in for the OPC DA and HDA toolkits: the host programs (not rebuilt here) that serve the
// server's live values and archives to OPC clients as DA and HDA COM servers and reach the server
// over WCF. It connects to the server's "da" and "hda" endpoints as they do, answers the server's
// callbacks and runs one job per command line, printing what comes back. Its HDA callback object
// is the HDA proxy's (005) CallbackSinkHDA, with one COpcCallbacks over a COpcHdaServer stand-in
// for each client instance it connects.
using System;
using System.Collections.Generic;
using Galsanor.Core;
using Galsanor.DAS;

namespace Galsanor.OpcToolkit
{
    static class Program
    {
        const string Usage = @"OpcToolkit [--host H] [--port N] <задание> [аргументы] [параметры]
  browse [ветвь] [--hda] [--flat]      обзор адресного пространства DA (HDA)
  validate <id>...                     DA_ValidateItems и свойства тегов
  read <id>...                         чтение DA (DA_RefreshItems)
  write <id> <значение>                запись DA и чтение назад
  update <id>... [--seconds 10]        периодическое обновление (cbAddItem, cbSetItemValue)
  status                               HDA_GetStatus, HDA_GetSupportedAttributes
  attr <id>... [--time NOW] [--attrs 1,2,13] [--async]   атрибуты HDA
  readraw <id>... [--start NOW-1D] [--end NOW] [--num 0] [--bounds] [--async]
  advise <id>... [--start NOW-1H] [--interval 10] [--seconds 30]
  cancel <id>... [--start NOW-1D] [--end NOW]     асинхронное чтение и его отмена
  ping                                 DA_Ping и HDA_Ping
Асинхронные задания HDA: [--clients 1] экземпляров клиента, [--timeout 60] ожидание ответов, с.
Время HDA: дата (местное время) или строка OPC HDA (NOW-1D, DAY+2H, пустая - открытый край).";

        static readonly string[] Flags = { "hda", "flat", "bounds", "async" };
        static Dictionary<string, string> options = new Dictionary<string, string>();

        static string Opt(string name, string byDefault)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : byDefault;
        }

        static int Opt(string name, int byDefault)
        {
            return int.Parse(Opt(name, byDefault.ToString()));
        }

        static int Main(string[] args)
        {
            var words = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("--"))
                {
                    string name = args[i].Substring(2);
                    options[name] = Array.IndexOf(Flags, name) >= 0 ? "" : args[++i];
                }
                else
                {
                    words.Add(args[i]);
                }
            }
            if (words.Count == 0)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            Loader.host = Opt("host", Loader.host);
            Loader.port = Opt("port", Loader.port);
            string[] ids = words.GetRange(1, words.Count - 1).ToArray();
            bool async = options.ContainsKey("async");
            int clients = Opt("clients", 1), timeout = Opt("timeout", 60);
            try
            {
                switch (words[0])
                {
                    case "browse":
                        if (options.ContainsKey("hda"))
                        {
                            HdaJobs.Browse(ids.Length > 0 ? ids[0] : "", options.ContainsKey("flat"));
                        }
                        else
                        {
                            DaJobs.Browse(ids.Length > 0 ? ids[0] : "", options.ContainsKey("flat"));
                        }
                        break;
                    case "validate":
                        DaJobs.ValidateAndProperties(ids);
                        break;
                    case "read":
                        DaJobs.Read(ids);
                        break;
                    case "write":
                        DaJobs.Write(ids[0], ids[1]);
                        break;
                    case "update":
                        DaJobs.PeriodicUpdate(ids, Opt("seconds", 10));
                        break;
                    case "status":
                        HdaJobs.Status();
                        break;
                    case "attr":
                        HdaJobs.ReadAttributes(ids, Opt("time", "NOW"), Opt("attrs", null), async, async ? clients : 1, timeout);
                        break;
                    case "readraw":
                        if (async)
                        {
                            HdaJobs.ReadRawAsync(ids, Opt("start", "NOW-1D"), Opt("end", "NOW"), Opt("num", 0), options.ContainsKey("bounds"), false, clients, timeout);
                        }
                        else
                        {
                            HdaJobs.ReadRaw(ids, Opt("start", "NOW-1D"), Opt("end", "NOW"), Opt("num", 0), options.ContainsKey("bounds"));
                        }
                        break;
                    case "advise":
                        HdaJobs.Advise(ids, Opt("start", "NOW-1H"), Opt("interval", 10), Opt("seconds", 30), clients);
                        break;
                    case "cancel":
                        HdaJobs.ReadRawAsync(ids, Opt("start", "NOW-1D"), Opt("end", "NOW"), Opt("num", 0), options.ContainsKey("bounds"), true, clients, Opt("timeout", 5));
                        break;
                    case "ping":
                        DaJobs.Ping();
                        HdaJobs.Ping();
                        break;
                    default:
                        Console.WriteLine(Usage);
                        return 2;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Out.Line("{0}: {1}", ex.GetType().Name, ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Prints the address space under branch as a toolkit browses it: the leaves with their full
        /// item IDs (BrowseGetFullItemID), then each branch (BrowseChangePosition down) in turn;
        /// flat prints the OPC_FLAT list.
        /// </summary>
        public static void Browse(IOpcServer srv, OPCBROWSESPACE space, string branch, bool flat, string indent = "")
        {
            string[] names;
            int hr;
            if (flat)
            {
                hr = srv.BrowseItemIDs(space, OPCBROWSETYPE.OPC_FLAT, null, 0, branch, out names);
                Out.Line("BrowseItemIDs {0} OPC_FLAT \"{1}\" -> {2}", space, branch, Out.Hr(hr));
                foreach (string name in names ?? new string[0])
                {
                    Out.Line("  {0}", name);
                }
                return;
            }
            hr = srv.BrowseItemIDs(space, OPCBROWSETYPE.OPC_LEAF, null, 0, branch, out names);
            if (hr < 0)
            {
                Out.Line("{0}BrowseItemIDs {1} OPC_LEAF \"{2}\" -> {3}", indent, space, branch, Out.Hr(hr));
            }
            foreach (string leaf in names ?? new string[0])
            {
                string full;
                hr = srv.BrowseGetFullItemID(leaf, branch, out full);
                Out.Line("{0}{1}  ->  {2}{3}", indent, leaf, full, hr == 0 ? "" : " " + Out.Hr(hr));
            }
            hr = srv.BrowseItemIDs(space, OPCBROWSETYPE.OPC_BRANCH, null, 0, branch, out names);
            if (hr < 0)
            {
                Out.Line("{0}BrowseItemIDs {1} OPC_BRANCH \"{2}\" -> {3}", indent, space, branch, Out.Hr(hr));
            }
            foreach (string sub in names ?? new string[0])
            {
                string position = branch;
                hr = srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, ref position, sub);
                Out.Line("{0}{1}/{2}", indent, sub, hr == 0 ? "" : " " + Out.Hr(hr));
                if (hr == 0)
                {
                    Browse(srv, space, position, false, indent + "  ");
                }
            }
        }
    }
}
