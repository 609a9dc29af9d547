/*
 * Reads and writes meter items over one M4Protocol link, handling two item families: Item4M items
 * use tag-list calls, while Item4L items are read as one RAM or flash block and decoded by address
 * offset. RefreshItemGroup and WriteItem choose the family from the item type, so a group must
 * hold one kind for one counter. Device error codes become HRESULT values, with 0 meaning success.
 * The protocol's internal state is reset on init and after communication errors.
 */
using Galsanor;
using Galsanor.Comms;
using Galsanor.Comms.Protocols;
using Galsanor.Comms.Protocols.M4;
using Galsanor.Config;
using Galsanor.Meters;
using System;
using System.Collections.Generic;

namespace Galsanor.Core.Runtime
{
    public class Bus4 : Bus
    {
        static Item4Sorter itemComparer = new Item4Sorter();
        bool broadcastMode;
        M4Protocol proto4;

        /// <summary>
        /// The CBus4 cast means any other config type throws. resetInternalBusState runs before
        /// proto4 is set, so its null guard makes that first call a no-op.
        /// </summary>
        public Bus4(CBus cfgBus) : base(cfgBus, new M4Protocol(((CBus4)cfgBus).TargetBaudRate)) {
            resetInternalBusState();
            broadcastMode = cfgBus.AddressLessMode;
            proto4 = (M4Protocol)protocol;
        }

        internal override IComparer<Item> ItemComparer { get { return itemComparer;} }
   

        protected override void RestoreFromCommError() {
            base.RestoreFromCommError();
            proto4.ResetInternalBusState();
        }

        protected override void ConnectionGuard() {

        }

        public override void OnAfterConnect() {
           
        }

        public override void internalInit() {
            resetInternalBusState();
        }

        public void resetInternalBusState() {
            if (proto4 != null) proto4.ResetInternalBusState();
        }

        /// <summary>
        /// Sorts ascending by AddonAddress; the int difference gives the sign the sort needs.
        /// </summary>
        private static int compareItemsByAddonAddr(Item4L x, Item4L y) {
            return x.AddonAddress - y.AddonAddress;
        }

        /// <summary>
        /// Every item must be an Item4M of the counter of Items[0]. One readTagsM4 call takes the
        /// parallel channel and ordinal arrays, and slot i goes back to Items[i]. Slots flagged in
        /// notFilled get BAD quality, and all items share one timestamp.
        /// </summary>
        internal void internalRefreshItemGroupM4(Item[] Items) {
            int[] channels = new int[Items.Length];
            int[] ordinals = new int[Items.Length];
            for (int i = 0; i < Items.Length; i++) {
                Item4M item4M = Items[i] as Item4M;
                channels[i] = item4M.Channel;
                ordinals[i] = item4M.Ordinal;
            }

            Counter4M ctr = Items[0].OwnerCounter as Counter4M;
            bool[] notFilled;
            object[] newValues = proto4.readTagsM4((Galsanor4M)ctr.Meter, ctr.dstNT, channels, ordinals, out notFilled);
            DateTime timeStamp = DateTime.UtcNow;
            for (int i = 0; i < Items.Length; i++) {
                Item4M item4M = Items[i] as Item4M;
                item4M.TimeStamp = timeStamp;
                item4M.Value = newValues[i];
                item4M.Quality = notFilled[i] ? OPCQuality.BAD : OPCQuality.GOOD;
            }
        }

        /// <summary>
        /// For L4 items one read spans from first.Address to the end of the last item; e.g. first
        /// at 100 and last at 120 with a 4-byte type gives 124 - 100 = 24 bytes. The first item's
        /// InRAM picks RAM or flash for the whole block.
        /// </summary>
        public override void RefreshItemGroup(Item[] Items) {
            if (Items.Length == 0) return;
            if (Items[0] is Item4M) {
                internalRefreshItemGroupM4(Items);
                return;
            }
            // Only SPG741 groups are sorted here; other groups must arrive in ascending address
            // order, since size and every offset are measured from Items[0].
            if (Items[0].OwnerCounter.Meter == Meter.SPG741) {
                Array.Sort(Items, itemComparer);
            }
            Item4L first = Items[0] as Item4L;
            Item4L last = Items[Items.Length - 1] as Item4L;
            Counter4L ctr = Items[0].OwnerCounter as Counter4L;
            byte[] bytes = null;
            int size = (last.Address + Galsanor4L.SizeOf(last.internalDataType)) - first.Address;

            bool exceedsInRAM = false;
            if (first.InRAM) {
                bytes = proto4.ReadRAM((Galsanor4L)ctr.Meter, ctr.dstNT, first.Address, size);
            } else {
                bytes = proto4.ReadFlashBytes((Galsanor4L)ctr.Meter, ctr.dstNT, first.Address, size);
            }

            DateTime timeStamp = DateTime.UtcNow;

            //выбрать элементы с типом с добавлением из ОЗУ
            List<Item4L> items = new List<Item4L>();
            // Addon-type items with a real AddonAddress (not -1) add a 4-byte RAM value to their
            // main value. Sorting them lets one span cover all of them.
            foreach (Item4L item in Items) {
                if (item.internalDataType == Galsanor4L.BinaryType._UnsignedLongWithRAMAddon && item.AddonAddress != -1) {
                    items.Add(item);
                }
            }
            items.Sort(compareItemsByAddonAddr);
            if (items.Count > 0) {
                //построить пакеты запроса ОЗУ  и сразу прочитать/обработать ответ
                int firstAddonAddr = items[0].AddonAddress;
                // Addons at 200 and 208 give 208 + 4 - 200 = 12 bytes. A span over
                // MAX_RAM_REQUEST_LENGTH leaves addonBytes null, and each addon is then read on
                // its own.
                int numBytes = items[items.Count - 1].AddonAddress + 4 - firstAddonAddr;
                byte[] addonBytes = null;
                if (numBytes <= Counter4L.MAX_RAM_REQUEST_LENGTH) {
                    Counter4L cntr = items[0].OwnerCounter as Counter4L;
                    addonBytes = proto4.ReadRAM(cntr.Meter as Meters.Galsanor4L, ctr.dstNT, firstAddonAddr, numBytes);
                }
                for (int i = 0; i < items.Count; i++) {
                    if (addonBytes != null) {
                        items[i].addonValue = (float)Galsanor4L.GetValue(Galsanor4L.BinaryType.FormattedLong, addonBytes, items[i].AddonAddress - firstAddonAddr);
                    } else {
                        Counter4L cntr = items[i].OwnerCounter as Counter4L;
                        byte[] b = proto4.ReadRAM(cntr.Meter as Galsanor4L, cntr.dstNT, items[i].AddonAddress, 4);
                        items[i].addonValue = (float)Galsanor4L.GetValue(Galsanor4L.BinaryType.FormattedLong, b, 0);
                    }
                }
            }

            // Addon-type items with AddonAddress -1 were skipped above, so they add whatever
            // addonValue they already hold.
            foreach (Item4L item in Items) {
                int offsetInBuf = item.Address - first.Address;
                object newValue = Galsanor4L.GetValue(item.internalDataType, bytes, offsetInBuf);
                if (item.internalDataType == Galsanor4L.BinaryType._UnsignedLongWithRAMAddon) {
                    // GetValue must return a boxed double for this type, or the unboxing cast
                    // throws.
                    newValue = (double)newValue + item.addonValue;
                }
                item.Value = newValue;
                item.TimeStamp = timeStamp;
                // This path has no per-item failure flag, so each decoded item is marked GOOD.
                item.Quality = OPCQuality.GOOD;
            }


        }

        /// <summary>
        /// A trailing '*' or '#' is stripped and sets oper to true or false; otherwise oper stays
        /// null. E.g. "12.5*" writes "12.5" with oper true. For M4, values over 127 characters are
        /// cut to 127.
        /// </summary>
        public override int WriteItem(Item item, string value) {
            Counter4 ctr = item.OwnerCounter as Counter4;

            bool? oper = null;
            char lastChar = (value.Length < 1) ? ' ' : value[value.Length - 1];
            if (lastChar == '*' || lastChar == '#') {
                oper = lastChar == '*';
                value = value.Substring(0, value.Length - 1);
            }

            if (item is Item4M) {
                #region RS7M write
                TagWriteData d = new TagWriteData();
                Item4M m = item as Item4M;
                d.channel = m.Channel;
                d.ordinal = m.Ordinal;

                if (value.Length > 127) value = value.Substring(0, 127);
                d.value = value;
                d.oper = oper;
                byte?[] zb = proto4.WriteParamsM4((Galsanor4M)ctr.Meter, ctr.dstNT, new TagWriteData[] { d });
                // One nullable code comes back per tag; null means the write was accepted, and
                // unlisted codes map to E_FAIL.
                if (zb[0] != null) {
                    switch (zb[0]) {
                        case (byte)ErrorCode.InvalidOrdinalOrOverflow:
                            return HRESULTS.E_FAIL;
                        case (byte)ErrorCode.NotSettable:
                            return HRESULTS.OPC_E_BADRIGHTS;
                        case (byte)ErrorCode.WrongValue:
                            return HRESULTS.OPC_E_RANGE;
                        default:
                            return HRESULTS.E_FAIL;
                    }
                }
                #endregion
            } else {
                int ordinal = item.Ordinal;
                // TSPG741 ordinals 200 to 299 are remapped using the item key and the counter's
                // current SP. With no mapping, the method returns 0 without writing.
                if ((ctr.Meter is TSPG741) && (ordinal >= 200) && (ordinal < 300)) {
                    //замаппить параметры БД П для СПГ741Т
                    int? ordinalMapped = TSPG741.GetMappedDBParamOrdinal(item.cfgNode.Key, ((ctr as Counter4L).SP.Value));
                    if (ordinalMapped == null) return 0;
                    ordinal = (int)ordinalMapped;
                }
                ErrorCode? wr = proto4.WriteParameterL4((Galsanor4L)ctr.Meter, ctr.dstNT, (byte)item.Channel, ordinal, value, oper);
                // A successful write of the SPG741 "СП" item is cached in the counter's SP for
                // later remaps. Convert.ToByte throws if the stripped value is not a byte number.
                if (wr == null && ctr.Meter == Meter.SPG741 && item.cfgNode.Key == "СП") {
                    (ctr as Counter4L).SP = Convert.ToByte(value);
                }
                if (wr != null) {
                    switch (wr.Value) {
                        case ErrorCode.NotSettable:
                            return HRESULTS.OPC_E_BADRIGHTS;
                        case ErrorCode.WrongValue:
                            return HRESULTS.OPC_E_RANGE;
                        default:
                            return HRESULTS.E_FAIL;
                    }
                }
            }
            return 0;
        }

        public override DateTime ReadDeviceRTC(Counter dev) {
            return (dev as Counter4).GetCurrentDateTime();
        }

        /// <summary>
        /// Looks up the ordinals of the counter's ОБЩ.ДО and ОБЩ.ТО config items, then writes them
        /// on channel 0 as dd-MM-yy and HH-mm-ss text; e.g. 14:07:09 becomes "14-07-09".
        /// </summary>
        public override bool WriteDeviceRTC(Counter counter, DateTime dateTime) {
            string name = counter.cfgNode.Key;
            string qfdn_month = string.Format("config.RSbus.{0}.ОБЩ.ДО", name);
            string qfdn_time = string.Format("config.RSbus.{0}.ОБЩ.ТО", name);
            int d = (ReferenceConfig.Items[qfdn_month] as CItem).Ordinal;
            int t = (ReferenceConfig.Items[qfdn_time] as CItem).Ordinal;
            string date = dateTime.ToString("dd-MM-yy");
            string time = dateTime.ToString("HH-mm-ss");
            // Both start non-null, so a counter of neither type returns false; a true result needs
            // both writes to report null.
            byte? opRC1 = 0;
            byte? opRC2 = 0;
            if (counter is Counter4L) {
                Counter4L ctr = counter as Counter4L;
                opRC1 = (byte?)proto4.WriteParameterL4((Galsanor4L)ctr.Meter, ctr.dstNT, 0, d, date, null);
                opRC2 = (byte?)proto4.WriteParameterL4((Galsanor4L)ctr.Meter, ctr.dstNT, 0, t, time, null);

            } else if (counter is Counter4M) {
                Counter4M ctr = counter as Counter4M;
                TagWriteData[] tagWD = new TagWriteData[] { 
                    new TagWriteData() { channel = 0, ordinal = (ushort)d, value = date},
                    new TagWriteData() { channel = 0, ordinal = (ushort)t, value = time}
                };
                byte?[] results = proto4.WriteParamsM4((Galsanor4M)ctr.Meter, ctr.dstNT, tagWD);
                opRC1 = results[0];
                opRC2 = results[1];
            }

            return (opRC1 == null && opRC2 == null);
        }

        public override void OnBeforeDisconnect() {
        }

        /// <summary>
        /// Selects the device with a null channel and returns the reply bytes.
        /// </summary>
        internal byte[] getMeterSelfIdent(Counter4 ctr) {
            byte? chNo = null;
            return proto4.SelectDeviceAndChannel((Galsanor4)ctr.Meter, ctr.dstNT, chNo);
        }

        /// <summary>
        /// A TSPT942 with no Model gets one from a single flash byte at address 48, read only once.
        /// checkReadEU runs before every request.
        /// </summary>
        internal override void  BeforeAnyRequest(Counter ctr) {
            if (ctr.Meter is TSPT942 && String.IsNullOrEmpty(ctr.Model)) {
                byte[] flashChar = ReadFLASHBytes(ctr as Counter4L, 48, 1);
                ctr.Model = new string((char)flashChar[0], 1);
            }

            (ctr as Counter4).checkReadEU();
        }

        internal void ReadArchiveM4(Counter4M ctr, byte channel, M4ArchiveId archiveId, DateTime startTime, DateTime endTime, int nPoints, out M4ArchiveRecord[] recs, out DateTime next) {
            CCounter4M cfg = (ctr.cfgNode as CCounter4M);

            proto4.readArchiveM4(
                (Galsanor4M)ctr.Meter, ctr.dstNT, 
                0, cfg.ArchiveFolder, channel, 
                archiveId, startTime, endTime, 
                nPoints, 
                out recs, out next );
        }

        /// <summary>
        /// notFilled is dropped, so callers cannot tell unfilled slots apart.
        /// </summary>
        internal object[] ReadTagsM4(Counter4M ctr, int[] channels, int[] ordinals) {
            bool[] notFilled;
            return proto4.readTagsM4((Galsanor4M)ctr.Meter, ctr.dstNT, channels, ordinals, out notFilled);
        }

        /// <summary>
        /// Each wrapper casts Meter to Galsanor4L and forwards the call with the counter's dstNT.
        /// </summary>
        internal byte[] ReadRAM(Counter4L ctr, int startAddr, int numBytes) {
            return proto4.ReadRAM((Galsanor4L)ctr.Meter, ctr.dstNT, startAddr, numBytes);
        }

        internal byte[] ReadFLASHBytes(Counter4L ctr, int startAddr, int numBytes) {
            return proto4.ReadFlashBytes((Galsanor4L)ctr.Meter, ctr.dstNT, startAddr, numBytes);
        }

        internal byte[] ReadFlashPages(Counter4L ctr, int startPageIndex, int pageCount) {
            return proto4.ReadFlashPages((Galsanor4L)ctr.Meter, ctr.dstNT, startPageIndex, pageCount);
        }
    }
}
