/*
 * Drives an SPBusProtocol link for Item6 meter items: group reads of plain or indexed tags, tag
 * writes, archive reads, clock access and device detection. Most requests first call
 * CheckNetworkInfo, which fixes this bus's own address srcNT once per init, and many take a fresh
 * sequence id from GetNextSequenceID; internalInit resets both. Device replies are text, so
 * results are judged by prefixes and by a trailing '?', which marks a value as bad. Item6Comparer
 * orders items so that indexed tags of one channel and ordinal sit together for range reads.
 */
using Galsanor.Comms.Protocols.SPBus;
using Galsanor.Comms;
using Galsanor.Comms.Connections;
using Galsanor.Comms.Protocols;
using Galsanor.Config;
using Galsanor.Meters;
using System;
using System.Collections.Generic;

namespace Galsanor.Core.Runtime
{
    public class Bus6 : Bus
    {
        private SPBusProtocol proto6;
        private static Item6Comparer itemComparer = new Item6Comparer();
        /// <summary>
        /// Stays true until internalInit, so the network lookup in CheckNetworkInfo happens once
        /// per init. A failed lookup leaves it false, and the lookup is tried again on the next
        /// call.
        /// </summary>
        private bool networkParametersDetermined = false;
        private int mSequenceNo;

        internal const int MAX_SYNC_RECORDS = 30;

        internal const int MAX_ASYNC_INTERVAL=604800;

        /// <summary>
        /// Earliest time that archive reads accept: earlier ranges are clipped to it or answered
        /// empty.
        /// </summary>
        DateTime LGK_ERA_START = new DateTime(2001, 1, 1);

        public Bus6(CBus6 bus)
            : base(bus, new SPBusProtocol(bus.AddressLessMode)) {
            proto6 = (SPBusProtocol)protocol;
        }

        public CBus6 cfg6 {
            get {
                return cfgNode as CBus6;
            }
        }

        BusAddress ServerNT { get { return this.cfg6.ServerNT; } }

        internal override IComparer<Item> ItemComparer { get { return itemComparer; } }

        /// <summary>
        /// After more than 60 seconds with nothing received on a connected modem link, one
        /// RequestParamDirect(3) call is sent to keep the modem link active; its reply is ignored.
        /// </summary>
        protected override void ConnectionGuard()  {
            ModemConnection modemConnection = mConnection as ModemConnection;
            if ((DateTime.Now - mConnection.LastRXTime).TotalSeconds > 60) {
                //нет запросов к шине, проверить и поддержать модем
                if (modemConnection != null && Connection.State == Galsanor.Comms.Connections.ConnectionState.CONNECTED) {
                    proto6.RequestParamDirect(3);
                }
            }
        }

        internal override void BeforeAnyRequest(Counter counter) {
        }

       
        /// <summary>
        /// Stays 0 in address-less mode, where CheckNetworkInfo never sets it.
        /// </summary>
        public int srcNT { get; private set; }

        protected void CheckNetworkInfo() {
            if (!networkParametersDetermined && this.cfgBus.AddressLessMode == false) {
                // A configured ServerNT other than -1 is used as is. Otherwise the device's reply
                // to RequestParamDirect(3) supplies two characters at index 5, which are parsed
                // and OR-ed with 128; e.g. "05" gives 5 | 128 = 133. A parse failure throws before
                // the flag is set.
                if ((int)ServerNT != -1) srcNT = (int)ServerNT;
                else {
                    string strNetInfo = proto6.RequestParamDirect(3);
                    srcNT = 128 | (UInt16.Parse(strNetInfo.Substring(5, 2)));
                }
                networkParametersDetermined = true;
            }
        }

        public override void OnAfterConnect() {
            //непонятно для чего, для корректного обнаружения отсутствующего modem:
            System.Threading.Thread.Sleep(100);
            mConnection.PurgeComms(PurgeFlags.TxAbort);
            //winuart can deliver timeout exception as result when no modem exists (cable unplugged)          
        }

        /// <summary>
        /// The reply is lower-cased and trimmed, and empty text means success. The 'не вводится',
        /// 'значение' and 'индекс' prefixes map to bad-rights or range errors, and any other reply
        /// text also returns 0. item must be an Item6 for the Index access.
        /// </summary>
        public override int WriteItem(Item item, string value) {
            CheckNetworkInfo();
            byte dstNT = item.OwnerCounter.dstNT;
            string seqNum = GetNextSequenceID();
            string res = proto6.writeTag(srcNT, dstNT, seqNum, item.Channel, item.Ordinal, (item as Item6).Index, value, false);
            res = res.ToLower().Trim();
            if (!String.IsNullOrEmpty(res)) {
                if (res.StartsWith("не вводится")) {
                    return HRESULTS.OPC_E_BADRIGHTS;
                } else if (res.ToLower().StartsWith("значение") || res.StartsWith("индекс")) {
                    return HRESULTS.OPC_E_RANGE;
                }
            }
            return 0;
        }

        /// <summary>
        /// A start after the end throws, a range wholly before LGK_ERA_START returns an empty list,
        /// and an earlier start is clipped to it. Data records start at index 3, each holding
        /// value, unit and time fields.
        /// </summary>
        public List<VQT> ReadArchive(Item Item, DateTime startTime, DateTime endTime, out string EU, out DateTime Prev, out DateTime Next, out bool maximumPacketReceived) {
            if (startTime > endTime) {
                throw new Exception("startTime > endTime");
            }

            if (endTime < LGK_ERA_START) {
                EU = "";
                Prev = DateTime.MinValue;
                Next = DateTime.MinValue;
                maximumPacketReceived = false;
                return new List<VQT>();
            }
            if (startTime < LGK_ERA_START) {
                startTime = LGK_ERA_START;
            }

            CheckNetworkInfo();
            Counter ctr = Item.OwnerCounter;
            string seqNum = GetNextSequenceID();
            SPBusPacket request = SPBusPacket.BuildReadArchivePacket(srcNT, ctr.dstNT, seqNum, Item.Channel, Item.Ordinal, startTime, endTime);
            SPBusPacket response = proto6.DoRequest(request, false);
            maximumPacketReceived = response.Length > 5500; //words ==5501, bytes==5500*2==11002 

            // Fewer than three records, or a first data record with fewer than three fields,
            // counts as a protocol error.
            int N = response.Records.Count - 3;
            if (N < 0 || (N > 0 && response.Records[3].FieldCount < 3)) {
                throw new ECommException(ExcSeverity.Hardwear, CommError.ProtocolError, "некорректный ответ прибора на запрос архива");
            }
            List<VQT> res = new List<VQT>(MAX_SYNC_RECORDS);
            EU = "";
            Prev = DateTime.MinValue;
            Next = DateTime.MinValue;
            bool g_gap = false;
            for (int i = 0; i < N; i++) {  //считаем что время строго убывает (и не верим)
                string strVal = response.Records[i + 3].Fields[0];
                string strEU = response.Records[i + 3].Fields[1].Trim();
                if (!String.IsNullOrEmpty(strEU)) {
                    EU = strEU;//последняя оказывается верной для массивов
                }
                DateTime reqTime = Galsanor6.TimeStringToDateTime(response.Records[i + 3].Fields[2]);

                // Records outside the window set Prev or Next to the most recently processed such
                // time. A second one on either side sets g_gap, after which each in-range record
                // is logged as out of bounds.
                if (reqTime < startTime || reqTime > endTime) {
                    if (reqTime < startTime) {
                        if (Prev != DateTime.MinValue) g_gap = true;
                        Prev = reqTime;
                    } else if (reqTime > endTime) {
                        if (Next != DateTime.MinValue) g_gap = true;
                        Next = reqTime;
                    }
                } else {   //попадает таки в запрошенный интервал
                    if (g_gap) {
                        DataServer.Instance.Log(CommsLogLevel.Medium, Facilities.Counter, Item.NamePath, "ответ прибора содержит записи вне границ запроса", null);
                    }
                    VQT vqt = new VQT();
                    // A 'нет данных' reply or a trailing '?' stores a null value; other text is
                    // converted to the item's native type.
                    if (strVal.ToLower().StartsWith("нет данных") || strVal.EndsWith("?")) { //178M
                        vqt.Value = null;
                        vqt.Quality = 2359296;
                    } else if (ValidateData(strVal)) {
                        vqt.Quality = 262336;
                        vqt.Value = (Item as Item6).ConvertToNativeDatatype(strVal);
                    } else {
                        vqt.Quality = 262144;
                        vqt.Value = strVal;
                    }
                    vqt.Timestamp = reqTime;
                    if (res.Count > 0) {
                        if (reqTime > res[res.Count - 1].Timestamp) { //не ожидаемое, приходящее от 175к
                            DataServer.Instance.Log(CommsLogLevel.Prohibited, Facilities.Counter, Item.NamePath, "нарушение последовательности датировки записей", null);
                        }
                    }
                    res.Add(vqt);
                }
            }
            // Reply order is taken as newest first, so reversing returns the list oldest first.
            res.Reverse();
            return res;
        }

        /// <summary>
        /// Reads the archive row for atTime. A time before LGK_ERA_START is logged and returns
        /// null, with both out times set to that start. An empty reply also returns null; otherwise
        /// the row's fields become the VQT value, timestamped with recTime.
        /// </summary>
        public VQT ReadRowsArchive(Item item, DateTime atTime, out DateTime recTime, out DateTime prevPtr) { //поддерживает извлечение одной записи через "?"
            prevPtr = DateTime.MinValue;
            if (atTime < LGK_ERA_START) {
                DataServer.Instance.Log(CommsLogLevel.Medium, Facilities.Counter, item.NamePath, String.Format("ignoring request for data earlier than {0}",LGK_ERA_START),null);
                recTime = LGK_ERA_START;
                prevPtr = LGK_ERA_START;
                return null;
            }

            CheckNetworkInfo();
            Counter ctr = item.OwnerCounter;
            string seqNum = GetNextSequenceID();
            DataServer.Instance.Log(CommsLogLevel.Detailed, Facilities.Counter, item.NamePath, String.Format("запрос записи за {0}", atTime), null);
            string[] data = proto6.readArchiveRecord(srcNT, ctr.dstNT, seqNum, item.Ordinal, atTime, out recTime, out prevPtr);
            if (data == null || data.Length == 0) {
                return null;
            }

            return new VQT() {
                Value = data,
                Quality = 262336,
                Timestamp = recTime
            };
        }

        public string ReadRowsArchiveDescriptor(Item item) {
            CheckNetworkInfo();
            Counter ctr = item.OwnerCounter;
            string seqNum = GetNextSequenceID();
            SPBusPacket request = SPBusPacket.BuildReadArchiveDescriptorPacket(srcNT, ctr.dstNT, seqNum, item.Ordinal);
            SPBusPacket response = proto6.DoRequest(request, false);
            // The first record's second field must echo the ordinal. A two-record reply whose
            // second record ends in '?' carries the device's error text.
            if (response.Records.Count == 0 || Convert.ToInt32(response.Records[0].Fields[1]) != item.Ordinal) {
                throw new Exception("Ошибка запроса дескриптора архива: некорректный ответ прибора");
            }
            if (response.Records.Count == 2 && response.Records[1].Fields[0].EndsWith("?")) {
                throw new Exception("Ошибка запроса дескриптора архива: \"" + response.Records[1].Fields[0] + "\"");
            }
            string data = response.DataField;//убрать из него номер тега и что-то для параметров
            // Everything up to and including the first "\t" + ordinal is cut off; e.g. ordinal 65
            // and data "x\t65\tA" give "\tA".
            string st1 = String.Format("\t{0}", item.Ordinal);
            int i = data.IndexOf(st1);
            if (i == -1) {
                throw new Exception("Ошибка чтения дескриптора архива");
            }
            i += st1.Length;
            return data.Substring(i, data.Length - i);
        }


        /// <summary>
        /// Any failure returns the server's local time, so callers cannot tell a device clock from
        /// the fallback.
        /// </summary>
        public override DateTime ReadDeviceRTC(Counter cnt) {
            CheckNetworkInfo();
            try {
                return proto6.GetDeviceClock(cnt.Meter, (byte)srcNT, cnt.dstNT);
            } catch (Exception) {
                //in the case of error, simply return time from the server
                return DateTime.Now;
            }
        }

        public override bool WriteDeviceRTC(Counter cntr, DateTime NewTime) {
            CheckNetworkInfo();
            return proto6.WriteRTC(srcNT, cntr.dstNT, NewTime);
        }

        /// <summary>
        /// returns rdrh from supplier meter
        /// </summary>
        public void Read_RD_RH(Counter cntr, out string RD, out string RH) {
            // Uses the fixed text "rdrh" as sequence id and reads two channel-0 tags. RH comes
            // from ordinal 24's slot and RD from ordinal 25's.
            CheckNetworkInfo();
            string[] data;
            string[] eu;
            proto6.readTags(srcNT, cntr.dstNT, "rdrh", new int[2], new int[] { 24, 25 }, out data, out eu);
            RH = data[0];
            RD = data[1];
        }

        /// <summary>
        /// Ids run "S0" to "S99" and wrap; e.g. at 99 this returns "S99", and the next call returns
        /// "S0".
        /// </summary>
        public string GetNextSequenceID() {
            string s = "S" + Convert.ToString(mSequenceNo);
            mSequenceNo = (mSequenceNo + 1) % 100;
            return s;
        }

        public static bool ValidateData(string Value) { //178 копибумага вдавленная в данные, для определения вычислено ли значение верно
            // Returns false only when the last character is '?'. An empty string throws, because
            // Length - 1 indexes before the start.
            return !(Value[Value.Length - 1] == '?');
        }

        /// <summary>
        /// Items must be non-empty and share the first item's counter. A group is either all plain
        /// tags (Index &lt; 0), read by channel and ordinal lists, or an indexed run read from
        /// first.Index; e.g. indexes 2 to 5 give a count of 4. Reply slot i maps to Items[i], so
        /// indexed runs must be sorted and gap-free.
        /// </summary>
        public override void RefreshItemGroup(Item[] Items) {
            CheckNetworkInfo();
            Counter6 ctr = (Items[0].OwnerCounter as Counter6);  //169fw
            string seqNum = GetNextSequenceID();
            string[] tagData, tagEU;
            Item6 first = (Items[0] as Item6);
            if (first.Index < 0) { //обычные параметры
                int[] chs = new int[Items.Length];
                int[] ords = new int[Items.Length];
                for (int i = 0; i < Items.Length; i++) {
                    chs[i] = Items[i].Channel;
                    ords[i] = Items[i].Ordinal;
                    if ((Items[i] as Item6).Index >= 0) {
                        throw new Exception("internal error: mixed usual and indexed tags in RefreshItemGroup");
                    }
                }
                proto6.readTags(srcNT, ctr.dstNT, seqNum, chs, ords, out tagData, out tagEU);
            } else { //индексные параметры
                int cnt = (Items[Items.Length - 1] as Item6).Index - first.Index + 1;
                proto6.readIndexTags(srcNT, ctr.dstNT, seqNum, first.Channel, first.Ordinal, first.Index, cnt, out tagData, out tagEU);
            }

            for (int i = 0; i < Items.Length; i++) {
                Item6 item = Items[i] as Item6;
                string sdata = tagData[i];
                string seu = tagEU[i];
                // A trailing '?' marks a bad value: its raw text is kept with BAD quality and EU
                // is left unchanged.
                if (ValidateData(sdata)) {
                    item.Value = item.ConvertToNativeDatatype(sdata);
                    item.Quality = OPCQuality.GOOD;
                    item.EU = seu; // специфичное поле для OPC DA Item, 0 строк для архивных item-тегов с рендеред данными
                } else {
                    item.Value = sdata;
                    item.Quality = OPCQuality.BAD;
                }
                item.TimeStamp = DateTime.UtcNow;
            }
        }

        public override void OnBeforeDisconnect() {
            if (Connection is ModemConnection) {
                proto6.HangupModem();
            }
        }

        /// <summary>
        /// Forces CheckNetworkInfo to look up srcNT again and restarts sequence ids at S0.
        /// </summary>
        public override void internalInit() {
            networkParametersDetermined = false;
            mSequenceNo = 0;            
        }

        public Galsanor6 DetectDevice(byte? NT) {
            // With a null NT, CheckNetworkInfo is skipped and -1 is sent as the destination, with
            // srcNT as last set (0 before any lookup).
            if (NT != null) CheckNetworkInfo();
            int dstNT = NT == null ? -1 : (int)NT;
            return proto6.DetectDevice(srcNT, dstNT);
        }

        internal BaudRate MEKHandshake() {
            return (BaudRate)proto6.MEKHandshake();
        }

    }

    /// <summary>
    /// Orders by dstNT, then plain tags before indexed ones, then channel, ordinal and index, so
    /// each indexed run of one channel and ordinal is contiguous and ascending. Both arguments must
    /// be Item6.
    /// </summary>
    public class Item6Comparer : IComparer<Item> {
        public int Compare(Item item1, Item item2) {
            Item6 x = item1 as Item6;
            Item6 y = item2 as Item6;
            if (x.OwnerCounter.dstNT != y.OwnerCounter.dstNT) {
                return x.OwnerCounter.dstNT - y.OwnerCounter.dstNT;
            }
            //indexed tags always after non-indexed    
            if (((x.Index >= 0) != (y.Index >= 0))) {
                // E.g. Index -1 against 3 gives -4, which puts the plain tag first.
                return x.Index - y.Index;
            }
            if (x.Channel != y.Channel) {
                return x.Channel - y.Channel;
            }
            if (x.Ordinal != y.Ordinal) {
                return x.Ordinal - y.Ordinal;
            }
            if (x.Index != y.Index) { //inequality is illegal here, preceeding comparison not detected it 
                return x.Index - y.Index;
            }
            return 0;
        }
    }
}
