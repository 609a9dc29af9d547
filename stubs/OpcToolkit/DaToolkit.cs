// Part of the OPC toolkit stand-in (see Program.cs): the DA toolkit's side of the "da" endpoint -
// the items it holds (added by the server through cbAddItem, refreshed through cbSetItemValue) and
// the answers to the server's callbacks.
using System;
using System.Collections.Generic;
using System.Threading;
using Galsanor.Core;

namespace Galsanor.OpcToolkit
{
    class DaToolkit : IDaToolkitCallbacks
    {
        const int OPC_E_INVALIDHANDLE = unchecked((int)0xC0040001);
        const int OPC_E_UNKNOWNITEMID = unchecked((int)0xC0040007);

        class ToolkitItem
        {
            public string ItemId;
            public int AccessRights;
            public object Value;
            public short Quality;
            public DateTime Timestamp;
            public int ScanRate;
            public DateTime Refreshed;
        }

        private Dictionary<int, ToolkitItem> items = new Dictionary<int, ToolkitItem>();
        public readonly ManualResetEvent Shutdown = new ManualResetEvent(false);

        public void cbSetServerState(int newState)
        {
            Out.Line("cbSetServerState {0}", (OpcServerState)newState);
        }

        public int cbAddItem(int AppItemHandle, string ItemId, int AccessRights, object InitValue, short quality, DateTime timestamp, int scanRate)
        {
            lock (items)
            {
                items[AppItemHandle] = new ToolkitItem
                {
                    ItemId = ItemId, AccessRights = AccessRights, Value = InitValue, Quality = quality,
                    Timestamp = timestamp, ScanRate = scanRate, Refreshed = DateTime.UtcNow
                };
            }
            Out.Line("cbAddItem h={0} {1} rights={2} scan={3}ms: {4}", AppItemHandle, ItemId, AccessRights, scanRate, Out.Vqt(InitValue, quality, timestamp));
            return 0;
        }

        public int cbGetItemInfo(string itemID, out int GroupLinkCounter, out int GroupActiveLinkCounter, out int AppHandle, out int ScanRate, out int SamplingRate, out string DataType)
        {
            GroupLinkCounter = GroupActiveLinkCounter = AppHandle = ScanRate = SamplingRate = 0;
            DataType = "";
            lock (items)
            {
                foreach (var kv in items)
                {
                    if (kv.Value.ItemId == itemID)
                    {
                        // the stand-in holds each item in one active group
                        GroupLinkCounter = GroupActiveLinkCounter = 1;
                        AppHandle = kv.Key;
                        ScanRate = SamplingRate = kv.Value.ScanRate;
                        DataType = kv.Value.Value == null ? "" : kv.Value.Value.GetType().Name;
                        return 0;
                    }
                }
            }
            return OPC_E_UNKNOWNITEMID;
        }

        public int cbSetItemValue(int AppItemHandle, object newValue, short quality, DateTime timestamp)
        {
            ToolkitItem item;
            lock (items)
            {
                if (!items.TryGetValue(AppItemHandle, out item))
                {
                    return OPC_E_INVALIDHANDLE;
                }
                item.Value = newValue;
                item.Quality = quality;
                item.Timestamp = timestamp;
                item.Refreshed = DateTime.UtcNow;
            }
            Out.Line("cbSetItemValue h={0} {1}: {2}", AppItemHandle, item.ItemId, Out.Vqt(newValue, quality, timestamp));
            return 0;
        }

        /// <summary>
        /// The items whose value is older than maxAge (ms), or, for a negative maxAge, than their
        /// own scan rate; an item asked for is not asked for again within that time.
        /// </summary>
        public void cbGetRefreshNeed(int maxAge, out int[] hnd)
        {
            var due = new List<int>();
            DateTime now = DateTime.UtcNow;
            lock (items)
            {
                foreach (var kv in items)
                {
                    int age = maxAge >= 0 ? maxAge : kv.Value.ScanRate;
                    if ((now - kv.Value.Refreshed).TotalMilliseconds >= age)
                    {
                        due.Add(kv.Key);
                        kv.Value.Refreshed = now;
                    }
                }
            }
            hnd = due.ToArray();
            if (hnd.Length > 0)
            {
                Out.Line("cbGetRefreshNeed({0}) -> [{1}]", maxAge, string.Join(", ", hnd));
            }
        }

        public void cbShutdownDA(string reason)
        {
            Out.Line("cbShutdownDA: {0}", reason);
            Shutdown.Set();
        }

        public int cbPong()
        {
            Out.Line("cbPong (DA)");
            return 0;
        }
    }
}
