// Part of the OPC toolkit stand-in (see Program.cs): the HDA toolkit's side of the "hda" endpoint.
// The server's callbacks go to the HDA proxy's CallbackSinkHDA (AppGlobals.cbSink), which routes
// them by instance id to the COpcCallbacks registered for each client instance; each instance is a
// COpcHdaServer stand-in whose client, an HdaInstance, prints what arrives.
using System;
using System.ServiceModel;
using System.Threading;
using Galsanor.Core;
using Galsanor.Meters;

namespace Galsanor.OpcToolkit
{
    unsafe class HdaInstance : IOpcHdaClient
    {
        /// <summary>
        /// Released once for each callback that reaches any instance.
        /// </summary>
        public static readonly SemaphoreSlim Arrived = new SemaphoreSlim(0);
        private static int lastTransaction = 0;

        public readonly int ID;
        public int[] Handles = new int[0];
        private COpcHdaServer* server;

        public static IHdaServer Server
        {
            get { return AppGlobals.HdaServer; }
        }

        public static void Connect()
        {
            AppGlobals.cbSink = new CallbackSinkHDA();
            AppGlobals.HdaServer = ServerLink.Open<IHdaServer>(AppGlobals.cbSink, "hda");
            ((ICommunicationObject)AppGlobals.HdaServer).Faulted += (s, e) => AppGlobals.cbSink.cbShutdownHDA("Связь с сервером прервана.");
            Server.HDA_RegisterClient();
            AppGlobals.wcfKeepaliveTimer = new Timer(o =>
            {
                if (((IClientChannel)Server).State == CommunicationState.Opened)
                {
                    Server.HDA_Ping();
                }
            }, null, 30000, 30000);
        }

        public static void Disconnect()
        {
            AppGlobals.wcfKeepaliveTimer.Dispose();
            ((IClientChannel)Server).Abort();
        }

        /// <summary>
        /// Connects a client instance (HDA_ClientConnect) and registers its callbacks with the sink.
        /// </summary>
        public HdaInstance()
        {
            ID = Server.HDA_ClientConnect();
            server = COpcHdaServer.Create(this);
            AppGlobals.cbSink.RegisterHdaInstance(ID, new COpcCallbacks(server));
            Out.Line("HDA_ClientConnect -> экземпляр {0}", ID);
        }

        public void Close()
        {
            if (Handles.Length > 0)
            {
                int[] errors;
                Server.HDA_ReleaseItemHandles(Handles, out errors);
            }
            Server.HDA_ClientDisconnect(ID);
            AppGlobals.cbSink.UnregisterHdaInstance(ID);
            COpcHdaServer.Destroy(server);
        }

        /// <summary>
        /// Gets server handles for the item IDs (client handles 1..n); Handles keeps the valid ones.
        /// </summary>
        public int[] GetItemHandles(string[] itemIDs)
        {
            int[] clientHandles = new int[itemIDs.Length];
            for (int i = 0; i < itemIDs.Length; i++)
            {
                clientHandles[i] = i + 1;
            }
            int[] handles, errors;
            int hr = Server.HDA_GetItemHandles(ID, itemIDs, clientHandles, out handles, out errors);
            Out.Line("HDA_GetItemHandles [{0}] -> {1}", ID, Out.Hr(hr));
            var valid = new System.Collections.Generic.List<int>();
            for (int i = 0; i < itemIDs.Length; i++)
            {
                Out.Line("  {0}: h={1} err={2}", itemIDs[i], handles[i], Out.Hr(errors[i]));
                if (errors[i] >= 0)
                {
                    valid.Add(handles[i]);
                }
            }
            return Handles = valid.ToArray();
        }

        public static int NextTransaction()
        {
            return Interlocked.Increment(ref lastTransaction);
        }

        /// <summary>
        /// Waits for count callbacks; false when they did not all come within the timeout.
        /// </summary>
        public static bool WaitCallbacks(int count, int timeoutSeconds)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            for (int i = 0; i < count; i++)
            {
                TimeSpan left = until - DateTime.UtcNow;
                if (left < TimeSpan.Zero || !Arrived.Wait(left))
                {
                    Out.Line("ответов получено {0} из {1} за {2} с", i, count, timeoutSeconds);
                    return false;
                }
            }
            return true;
        }

        #region IOpcHdaClient

        public void OnReadComplete(int transactionID, int status, HistoricalSeries[] itemValues, int[] errors)
        {
            Out.Block(string.Format("[экземпляр {0}] OnReadComplete tx={1} status={2}\n", ID, transactionID, Out.Hr(status)) + Out.Series(itemValues, errors));
            Arrived.Release();
        }

        public void OnDataChange(int transactionID, int status, HistoricalSeries[] itemValues, int[] errors)
        {
            Out.Block(string.Format("[экземпляр {0}] OnDataChange tx={1} status={2}\n", ID, transactionID, Out.Hr(status)) + Out.Series(itemValues, errors));
            Arrived.Release();
        }

        public void OnReadAttributeComplete(int transactionID, int status, int clientHandle, OpcHdaAttribute[] attributes, int[] errors)
        {
            Out.Block(string.Format("[экземпляр {0}] OnReadAttributeComplete tx={1} status={2} h={3}\n", ID, transactionID, Out.Hr(status), clientHandle) + Out.Attributes(attributes, errors));
            Arrived.Release();
        }

        public void ShutdownRequest(string reason)
        {
            Out.Line("[экземпляр {0}] ShutdownRequest: {1}", ID, reason);
        }

        #endregion
    }
}
