// Part of the OPC toolkit stand-in (see Program.cs): the jobs on the "da" endpoint.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Galsanor.Core;

namespace Galsanor.OpcToolkit
{
    static class DaJobs
    {
        const int TOOLKIT_INSTANCE = 1;
        static DaToolkit toolkit = new DaToolkit();
        static IDaServer srv;

        /// <summary>
        /// Connects and registers as the DA toolkit with one client instance, runs the job and
        /// disconnects (without calling the server when it has shut down).
        /// </summary>
        public static void Run(Action job)
        {
            srv = ServerLink.Open<IDaServer>(toolkit, "da");
            srv.DA_RegisterClient();
            srv.DA_ServerInstancesChange(1, TOOLKIT_INSTANCE);
            try
            {
                job();
            }
            finally
            {
                try
                {
                    // after the server's shutdown (cbShutdownDA) there is no one to call
                    if (!toolkit.Shutdown.WaitOne(0))
                    {
                        srv.DA_ServerInstancesChange(2, TOOLKIT_INSTANCE);
                    }
                    ((IClientChannel)srv).Abort();
                }
                catch (Exception ex)
                {
                    Out.Line("отключение: {0}", ex.Message);
                }
            }
        }

        public static void Browse(string branch, bool flat)
        {
            Run(() => Program.Browse(srv, OPCBROWSESPACE.OPC_SPACE_DA, branch, flat));
        }

        /// <summary>
        /// DA_ValidateItems, printed; the handles of the invalid IDs are -1.
        /// </summary>
        static int[] Validate(string[] ids, bool addToToolkit)
        {
            int[] handles, errors;
            int res = srv.DA_ValidateItems(ids, addToToolkit, out handles, out errors);
            Out.Line("DA_ValidateItems -> {0}", Out.Hr(res));
            for (int i = 0; handles != null && i < ids.Length; i++)
            {
                Out.Line("  {0}: h={1} err={2}", ids[i], handles[i], Out.Hr(errors[i]));
            }
            return handles ?? new int[0];
        }

        static int[] Valid(int[] handles)
        {
            return Array.FindAll(handles, h => h != -1);
        }

        public static void ValidateAndProperties(string[] ids)
        {
            Run(() =>
            {
                int[] handles = Validate(ids, false);
                for (int i = 0; i < handles.Length; i++)
                {
                    if (handles[i] == -1)
                    {
                        continue;
                    }
                    int numProp = 0;
                    int[] propIDs = null, errors;
                    string[] names, descr;
                    object[] values;
                    int hr = srv.DA_GetItemProperties(ids[i], true, true, ref numProp, ref propIDs, out names, out descr, out values, out errors);
                    Out.Line("DA_GetItemProperties {0} -> {1}", ids[i], Out.Hr(hr));
                    for (int j = 0; names != null && j < numProp; j++)
                    {
                        Out.Line("  {0} {1} = {2} ({3}) err={4}", propIDs[j], names[j], Out.Value(values[j]), descr[j], Out.Hr(errors[j]));
                    }
                    int[] qIDs;
                    object[] qValues;
                    hr = srv.DA_QueryProperties(handles[i], out numProp, out qIDs, out names, out descr, out qValues);
                    Out.Line("DA_QueryProperties h={0} -> {1}", handles[i], Out.Hr(hr));
                    for (int j = 0; qIDs != null && j < numProp; j++)
                    {
                        object value;
                        int res = srv.DA_GetPropertyValue(handles[i], qIDs[j], out value);
                        Out.Line("  {0} {1} = {2}; DA_GetPropertyValue -> {3} {4}", qIDs[j], names[j], Out.Value(qValues[j]), Out.Hr(res), Out.Value(value));
                    }
                }
            });
        }

        static void Refresh(string[] ids, int[] handles)
        {
            int[] valid = Valid(handles);
            if (valid.Length == 0)
            {
                return;
            }
            object[] values;
            short[] qualities;
            DateTime[] timestamps;
            int[] errors;
            int hr = srv.DA_RefreshItems(valid, out values, out qualities, out timestamps, out errors);
            Out.Line("DA_RefreshItems -> {0}", Out.Hr(hr));
            for (int i = 0; values != null && i < valid.Length; i++)
            {
                Out.Line("  {0}: {1} err={2}", ids[Array.IndexOf(handles, valid[i])], Out.Vqt(values[i], qualities[i], timestamps[i]), Out.Hr(errors[i]));
            }
        }

        public static void Read(string[] ids)
        {
            Run(() => Refresh(ids, Validate(ids, false)));
        }

        public static void Write(string id, string value)
        {
            Run(() =>
            {
                int[] handles = Validate(new[] { id }, false);
                if (handles[0] == -1)
                {
                    return;
                }
                int[] errors;
                int hr = srv.DA_WriteItems(handles, new object[] { value }, out errors);
                Out.Line("DA_WriteItems {0} = {1} -> {2} err={3}", id, value, Out.Hr(hr), errors == null ? "-" : Out.Hr(errors[0]));
                Refresh(new[] { id }, handles);
            });
        }

        /// <summary>
        /// Adds the items to the toolkit and prints what the server's periodic update sends.
        /// </summary>
        public static void PeriodicUpdate(string[] ids, int seconds)
        {
            Run(() =>
            {
                Validate(ids, true);
                if (toolkit.Shutdown.WaitOne(seconds * 1000))
                {
                    Out.Line("сервер остановлен");
                }
            });
        }

        public static void Ping()
        {
            Run(() => Out.Line("DA_Ping -> {0}", Out.Hr(srv.DA_Ping())));
        }
    }
}
