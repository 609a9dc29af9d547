/*
 * Shows connection monitor events as rows of a grid bound to eventsTable. Producers hand events to
 * AddEvent, which only queues them under a lock; on the UI thread, timer_Tick drains the queue and
 * turns each event into a row. Consecutive RX chunks with the same type and address are joined
 * through lastHex and lastTxt into one row. Each row keeps the event object itself, which is later
 * used to colour cells, compute time deltas and, on hover or double-click, parse the hex dump back
 * into bytes and describe it as an M4 or Galsanor6 packet.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Galsanor.Comms;
using Galsanor.Utils;
using Galsanor.Meters;
using Galsanor.Comms.Connections;
using Galsanor.Comms.Protocols;
using M4 = Galsanor.Comms.Protocols.M4.Packet;
using Galsanor.WinUtils;

namespace Galsanor.Comms.Win
{
    public partial class MonitorForm : Form
    {
        /// <summary>
        /// Supplies the connection list that the filter drop-down reads its addresses from.
        /// </summary>
        private CommMonitor owner;

        /// <summary>
        /// The grid's columns bind to these columns by DataPropertyName. The evtType column, which
        /// holds the MonitorEvent object, has no grid column, so it stays hidden but can still be
        /// read for colouring and parsing.
        /// </summary>
        private DataTable eventsTable = new DataTable();
        private DataColumn tcEventObj;
        private DataColumn tcTimestamp;
        private DataColumn tcDelta;
        private DataColumn tcAddr;
        private DataColumn tcEventText;
        private DataColumn tcExtra;
        /// <summary>
        /// Hex and text of the current RX run. They grow until flushRxAcc turns them into one row
        /// and empties them.
        /// </summary>
        private StringBuilder lastHex = new StringBuilder();
        private StringBuilder lastTxt = new StringBuilder();
        /// <summary>
        /// Written by AddEvent and drained by timer_Tick. Every access locks the list itself.
        /// </summary>
        private List<Connection.MonitorEvent> incomingEvents = new List<Connection.MonitorEvent>();

        /// <summary>
        /// Foreground colour for each event type, applied only to the event and info cells.
        /// </summary>
        private static Dictionary<Connection.MonitorEventType, Color> eventColors;
        static MonitorForm() {
            eventColors = new Dictionary<Connection.MonitorEventType, Color>();
            eventColors.Add(Connection.MonitorEventType.RX, Color.Blue);
            eventColors.Add(Connection.MonitorEventType.TX, Color.DarkRed);
            eventColors.Add(Connection.MonitorEventType.START, Color.Red);
            eventColors.Add(Connection.MonitorEventType.MSGSTART, Color.Violet);
            eventColors.Add(Connection.MonitorEventType.MSGEND, Color.Violet);
            eventColors.Add(Connection.MonitorEventType.INFO, Color.Green);
        }

        /// <summary>
        /// The first filter entry. Choosing it, or leaving the text blank, clears the row filter.
        /// </summary>
        private const string ALL_ITEMS = "[все]";
        /// <summary>
        /// The previous vertical scroll position, kept so that an upward scroll can be detected.
        /// </summary>
        private int lastScroll = 0;

        /// <summary>
        /// Rebuilds the choices every time the list opens. The HashSet keeps one entry per address,
        /// even when several connections share that address.
        /// </summary>
        private void filterComboBox_DropDown(object sender, EventArgs e) {
            var conns = owner.GetConnections();
            var addrs = new HashSet<string>();
            for (int i = 0; i < conns.Length; i++) {
                if (!addrs.Contains(conns[i].address)) {
                    addrs.Add(conns[i].address);
                }
	        }
            filterComboBox.Items.Clear();
            filterComboBox.Items.Add(ALL_ITEMS);
            filterComboBox.Items.AddRange(addrs.ToArray());
        }

        /// <summary>
        /// Builds a DataView filter expression, doubling single quotes so they stay inside the
        /// literal; for example, O'X becomes address='O''X'. An empty string shows all rows.
        /// </summary>
        private void filterComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            string filter = "";
            if (!string.IsNullOrWhiteSpace(filterComboBox.Text) && filterComboBox.Text != ALL_ITEMS) {
                filter = string.Format("address='{0}'", filterComboBox.Text.Replace("'", "''"));
            }
            (dgv.DataSource as DataTable).DefaultView.RowFilter = filter;
        }

        /// <summary>
        /// Any upward scroll turns auto-scroll off, so the next timer tick will not jump back to
        /// the bottom. Scrolling down never turns it back on.
        /// </summary>
        private void dgv_Scroll(object sender, ScrollEventArgs e) {
            if (e.NewValue < lastScroll) {
                scrollToolStripButton.Checked = false;
            }
            lastScroll = e.NewValue;
        }

        /// <summary>
        /// The column names added here must match the DataPropertyName values set in the designer.
        /// AutoGenerateColumns is turned off before binding, so the object column gets no grid
        /// column.
        /// </summary>
        public MonitorForm(CommMonitor owner) {
            InitializeComponent();
            this.owner = owner;

            tcEventObj = eventsTable.Columns.Add("evtType", typeof(Connection.MonitorEvent));
            tcTimestamp = eventsTable.Columns.Add("timestamp", typeof(DateTime));
            tcDelta = eventsTable.Columns.Add("deltaT", typeof(string));
            tcAddr = eventsTable.Columns.Add("address", typeof(string));
            tcEventText = eventsTable.Columns.Add("eventText", typeof(string));
            tcExtra = eventsTable.Columns.Add("extraInfo", typeof(string));
            dgv.AutoGenerateColumns = false;
            dgv.DataSource = eventsTable;

            // Wrapping plus AllCells row sizing lets multi-line hex and text cells grow to their
            // full height.
            colEvent.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            colInfo.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            dgv.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;

            dgv.Columns[colT.Index].DefaultCellStyle.Format = "HH:mm:ss.fff";
            dgv.ShowCellToolTips = false;
            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToDeleteRows = false;
        }

        /// <summary>
        /// The delta is taken from the last row of the table, not of the filtered view. For
        /// example, a previous row at 12:00:00.100 and this one at 12:00:01.350 give "+1.250". The
        /// first row gets an empty delta. The row values follow the order of the columns added in
        /// the constructor.
        /// </summary>
        private void AppendLine(Connection.MonitorEvent evtObj, string evtText, string info) {
            string devts = "";
            if (eventsTable.Rows.Count > 0) {
                var prevObj = eventsTable.Rows[eventsTable.Rows.Count - 1][tcEventObj] as Connection.MonitorEvent;
                if (prevObj != null) {
                    var dt = (evtObj.timestamp - prevObj.timestamp).TotalSeconds;
                    devts = "+" + dt.ToString("F3");
                }
            }
            eventsTable.Rows.Add(new object[] { evtObj, evtObj.timestamp, devts, evtObj.address, evtText, info });
        }

        /// <summary>
        /// Needs at least one row; it replaces only the two text columns and keeps the timestamp
        /// and delta.
        /// </summary>
        private void OverwriteLastLine(string eventData, string extra) {
            var lastRow = eventsTable.Rows[eventsTable.Rows.Count - 1];
            lastRow[tcEventText] = eventData;
            lastRow[tcExtra] = extra;
        }

        /// <summary>
        /// Inserts a newline after every maxLineWidth characters of the original text, with add
        /// shifting each position past the newlines already inserted. With a 10-character string, a
        /// width of 4 and CRLF, linesCount is 9/4 = 2, and the inserts land at 4 and 10, giving
        /// "abcd", "efgh", "ij".
        /// </summary>
        private string toLines(string str, int maxLineWidth) {
            int linesCount = (str.Length - 1) / maxLineWidth;

            int add = 0;
            for (int i = 0; i < linesCount; i++) {
                str = str.Insert((i + 1) * maxLineWidth + add, Environment.NewLine);
                add += Environment.NewLine.Length;
            }
            return str;
        }

        /// <summary>
        /// BitConverter yields "0A-1B", which becomes "0A 1B". Each byte takes three characters
        /// once a separator follows, so a 72-character line holds 24 bytes, matching DATA_WIDTH.
        /// </summary>
        private string byteArrayToHex(byte[] b, int start, int len) {
            return BitConverter.ToString(b, start, len).Replace('-', ' ');
        }

        /// <summary>
        /// Each step adds the newline length, because every insert pushes the later text to the
        /// right. For "ABCDEFG" with a width of 4, one break goes in at 4, and the next candidate
        /// is 10, which lies past the new length of 9. A string of exactly 8 characters also gets
        /// only one break, with no trailing newline.
        /// </summary>
        private string SplitToLines(string s, int lineLength) {
            var sb = new StringBuilder(s);
            for (int i = lineLength; i < sb.Length; i += Environment.NewLine.Length + lineLength) {
                sb.Insert(i, Environment.NewLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Control bytes below 32 are shown as '.', and the rest are decoded with code page 866.
        /// </summary>
        private string byteArrayToText(byte[] b, int start, int len) {
            var bF = new byte[len];
            for (int i = 0; i < len; i++) {
                bF[i] = (b[i] < 32) ? (byte)'.' : b[i];
            }
            return Encoding.GetEncoding(866).GetString(bF);
        }

        /// <summary>
        /// Starts the current RX run. It is also set to every non-RX event, so an RX arriving after
        /// one always opens a new run.
        /// </summary>
        private Connection.MonitorEvent lastEvt;
        /// <summary>
        /// Bytes per line in the text column.
        /// </summary>
        private const int DATA_WIDTH = 24;

        /// <summary>
        /// Emits the pending RX run as one row, stamped with the event that opened the run. Does
        /// nothing when no RX bytes have been gathered.
        /// </summary>
        private void flushRxAcc() {
            if (lastHex.Length > 0) {
                var lnsHex = SplitToLines(lastHex.ToString(), 72);
                var lnsTxt = SplitToLines(lastTxt.ToString(), DATA_WIDTH);
                AppendLine(lastEvt, lnsHex, lnsTxt);
                lastHex.Clear();
                lastTxt.Clear();
            }
        }

        /// <summary>
        /// A change of type or address closes the previous run before this chunk starts a new one.
        /// For example, 3 bytes then 2 bytes from address A give one 5-byte row, and a later chunk
        /// from B first emits that row. The space after each chunk keeps the hex at three
        /// characters per byte across chunk boundaries.
        /// </summary>
        private void LogRx(Connection.MonitorEvent evt) {
            if (lastEvt == null || lastEvt.evtType != evt.evtType || lastEvt.address != evt.address) {
                flushRxAcc();
                lastEvt = evt;
            }
            lastHex.Append(byteArrayToHex(evt.data, 0, evt.data.Length));
            lastHex.Append(" ");
            lastTxt.Append(byteArrayToText(evt.data, 0, evt.data.Length));
        }

        /// <summary>
        /// Only queues the event; no grid or table work happens here, so the caller's thread never
        /// touches the controls.
        /// </summary>
        internal void AddEvent(Connection.MonitorEvent evt) {
            lock (incomingEvents) {
                incomingEvents.Add(evt);
            }
        }

        /// <summary>
        /// Grid rows follow the filtered DefaultView, so the row is looked up there. The bounds
        /// checks cover painting after the table or filter has changed.
        /// </summary>
        private void dgv_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
            if (e.RowIndex > eventsTable.Rows.Count - 1) return;
            if (e.RowIndex >= eventsTable.DefaultView.Count) return;
            var cachedRow = eventsTable.DefaultView[e.RowIndex];
            if (cachedRow == null) return;

            if (e.ColumnIndex == colEvent.Index || e.ColumnIndex == colInfo.Index) {
                var cachedEvt = cachedRow[tcEventObj.Ordinal] as Connection.MonitorEvent;
                if (cachedEvt != null) {
                    var clr = Color.Black;
                    eventColors.TryGetValue(cachedEvt.evtType, out clr);
                    e.CellStyle.ForeColor = clr;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread every 200 ms. The queue is copied and emptied under the lock, so
        /// producers wait only for that copy.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e) {
            Connection.MonitorEvent[] events;
            lock (incomingEvents) {
                events = incomingEvents.ToArray();
                incomingEvents.Clear();
            }

            // A tick with no new events closes any open RX run. A run therefore keeps merging
            // chunks across busy ticks and becomes a row only after an idle tick or a different
            // event.
            if (events.Length == 0) {
                flushRxAcc();
                return;    // ничего не поменялось - нет смысла делать DataBind
            }

            // Defers change handling until EndLoadData, so a batch is added in one pass.
            eventsTable.BeginLoadData();

            foreach (var evt in events) {
                if (evt.evtType == Connection.MonitorEventType.RX) {
                    LogRx(evt);
                } else {
                    // Flushing first keeps the pending RX row ahead of this event in the table.
                    flushRxAcc();
                    string extra = evt.info;
                    string extraTxt = null;
                    // TX rows put the hex in the event column and the decoded text in the info
                    // column, the same layout as RX rows. Other events show their info string in
                    // the event column and leave info empty.
                    if (evt.evtType == Connection.MonitorEventType.TX) {
                        extra = SplitToLines(byteArrayToHex(evt.data, 0, evt.data.Length), 72);
                        extraTxt = SplitToLines(byteArrayToText(evt.data, 0, evt.data.Length), DATA_WIDTH);
                    }
                    AppendLine(evt, extra, extraTxt);
                    lastEvt = evt;
                }
            }

            eventsTable.EndLoadData();

            // Jumps to the newest row only while auto-scroll is still checked.
            if (scrollToolStripButton.Checked && dgv.RowCount > 0) {
                dgv.FirstDisplayedScrollingRowIndex = dgv.RowCount - 1;
            }
        }

        /// <summary>
        /// Returns null for packets shorter than 6 bytes, or when no layout matches. Galsanor6
        /// needs DLE-SOH, then DLE-STX, then DLE-ETX, in that order.
        /// </summary>
        private BusProtocolType? detectProtocol(byte[] rawPkt) {
            if (rawPkt.Length < 6) return null;

            int hpos = Galsanor.Meters.Galsanor6.Packet.FindMarker(rawPkt, 0, rawPkt.Length, Galsanor6.Packet.DLE, Galsanor6.Packet.SOH);
            int spos = Galsanor.Meters.Galsanor6.Packet.FindMarker(rawPkt, 0, rawPkt.Length, Galsanor6.Packet.DLE, Galsanor6.Packet.STX);
            int epos = Galsanor.Meters.Galsanor6.Packet.FindMarker(rawPkt, 0, rawPkt.Length, Galsanor6.Packet.DLE, Galsanor6.Packet.ETX);
            if (hpos >= 0 && spos > 0 && epos > 0 && hpos < spos && spos < epos) {
                return BusProtocolType.Galsanor6;
            }

            // A short M4 frame is recognised only by its start and end bytes.
            if (rawPkt[0] == M4.START && rawPkt[rawPkt.Length - 1] == M4.END) {
                return BusProtocolType.Galsanor4;
            }

            // An extended M4 frame stores a little-endian length in bytes 5 and 6, and its total
            // length must be the 7 header bytes, plus that length, plus 2 checksum bytes. A length
            // of 3, for example, requires a 12-byte packet.
            if (rawPkt[0] == M4.START && rawPkt[2] == (byte)M4.Opcode.EXT) {
                int dLen = (rawPkt[6] << 8) | rawPkt[5];
                if (7 + dLen + 2 == rawPkt.Length) {
                    return BusProtocolType.Galsanor4;
                }
            }

            return null;
        }

        /// <summary>
        /// Fills title and desc from a packet that detectProtocol accepted as M4. Byte 1 is NT and
        /// byte 2 is the function.
        /// </summary>
        private void describePacket4(byte[] bytes, out string title, out string desc) {
            var sb = new StringBuilder();
            var pkt = new Galsanor.Comms.Protocols.M4.Packet();
            pkt.NT = bytes[1];
            pkt.FunctionCode = (M4.Opcode)bytes[2];
            // In extended frames the length field counts the real function byte at index 7, so the
            // data that starts at 8 is one byte shorter. payloadLen adds that byte back.
            if (pkt.FunctionCode == M4.Opcode.EXT) {
                title = "--- протокол M4 ext (0x90) ---";
                pkt.Extended = true;
                pkt.ID = bytes[3];
                pkt.Attributes = bytes[4];
                int dataLen = (bytes[6] << 8) | bytes[5];
                pkt.FunctionCode = (M4.Opcode)bytes[7];
                pkt.Data = new byte[dataLen - 1];
                Array.Copy(bytes, 8, pkt.Data, 0, dataLen - 1);
            } else {
                // Short frames have 5 bytes of overhead: start, NT, function, checksum and end.
                title = "--- протокол M4 short ---";
                pkt.Data = new byte[bytes.Length - 5];
                Array.Copy(bytes, 3, pkt.Data, 0, pkt.Data.Length);
            }
            sb.AppendFormat("NT=0x{0:X2}" + "\r\n", pkt.NT);
            if (pkt.Extended) {
                sb.AppendFormat("pktID=0x{0:X2}, attr=0x{1:X2}, payloadLen={2}" + "\r\n", pkt.ID, pkt.Attributes, pkt.Data.Length + 1);
            }
            sb.AppendFormat("Функция: 0x{0:X2} - {1}" + "\r\n", (byte)pkt.FunctionCode, pkt.FunctionCode.ToString());
            sb.AppendFormat("Данные: {0} байт(а)" + "\r\n", pkt.Data.Length);
            sb.AppendLine();

            if (pkt.Extended) {
                if (pkt.FunctionCode == M4.Opcode.READ_RSP || pkt.FunctionCode == M4.Opcode.WRITE_RSP) {
                    // ParseM4Tag returns the number of bytes the tag used, and the loop moves on
                    // by exactly that many.
                    for (int i = 0; i < pkt.Data.Length; ) {
                        object parsedObj;
                        byte tag = pkt.Data[i];
                        int tagLen = M4.ParseM4Tag(pkt.Data, i, out parsedObj);
                        string tagTypeDsc = "";
                        string tagVal = "";
                        if (parsedObj == null) {
                            tagTypeDsc = "<null>";
                        } else {
                            switch (tag) {
                                case 0x04: tagTypeDsc = "OCTET STRING"; break;
                                case 0x4A: tagTypeDsc = "PNUM"; break;
                                // The bit count assumes two bytes of tag overhead; for example, a
                                // tagLen of 4 gives FLAGS_16.
                                case 0x4B: tagTypeDsc = "FLAGS_" + ((tagLen - 2) * 8); break;
                                case 0x46: tagTypeDsc = "ACK"; break;
                                case 0x55: tagTypeDsc = "ERR"; break;
                                default: tagTypeDsc = parsedObj.GetType().Name; break;
                            }
                            if (tag == 0x4B) {
                                tagVal = Conversions.ArrayToString((byte[])parsedObj, ",");
                            } else if (parsedObj is byte[]) {
                                int len = ((byte[])parsedObj).Length;
                                // Byte arrays of 256 bytes or more are shown only as their size.
                                if (len < 256) {
                                    tagVal = BitConverter.ToString(parsedObj as byte[]).Replace('-', ' ');
                                } else {
                                    tagVal = "[" + len + " bytes of data]";
                                }
                            } else {
                                tagVal = parsedObj.ToString();
                            }
                        }
                        sb.AppendLine(string.Format("тэг 0x{0:X2}({1}): '{2}'", tag, tagTypeDsc, tagVal));
                        i += tagLen;
                    }
                }

                // сумма в конце сообщения
                ushort pktCs = (ushort)((bytes[bytes.Length - 2] << 8) | bytes[bytes.Length - 1]);
                // The received sum is big-endian in the last two bytes. The CRC covers index 1
                // through the last data byte, that is, the 7 header bytes from NT onward plus the
                // data, leaving out the start byte.
                ushort calcCs = 0;
                Meter.CRC16(ref calcCs, bytes, 1, 7 + pkt.Data.Length);
                string csResult = pktCs == calcCs ? "OK" : string.Format("FAIL (ожидаемое 0x{0:X4})", calcCs);

                sb.AppendLine();
                sb.AppendFormat("CRC16: 0x{0:X4} {1}" + "\r\n", pktCs, csResult);
            } else {
                sb.AppendLine(BitConverter.ToString(pkt.Data).Replace('-', ' '));

                // сумма в конце сообщения
                var pktCs = bytes[bytes.Length - 2];
                // The 8-bit sum covers NT, the function and the data, and is compared with the
                // byte before the end marker.
                var calcCs = Galsanor4.Checksum8(bytes, 1, 2 + pkt.Data.Length);
                var csResult = pktCs == calcCs ? "OK" : string.Format("FAIL (ожидаемое 0x{0:X2})", calcCs);

                sb.AppendLine();
                sb.AppendFormat("CS8: 0x{0:X2} {1}" + "\r\n", bytes[bytes.Length - 2], csResult);
            }

            desc = sb.ToString();
        }

        /// <summary>
        /// Fills title and desc from a packet that detectProtocol accepted as Galsanor6.
        /// </summary>
        private void describePacket6(byte[] bytes, out string title, out string desc) {
            title = "--- магистральный протокол СПСеть ---";
            var pkt = Galsanor.Meters.Galsanor6.Packet.Parse(bytes, 0);
            var sb = new StringBuilder();

            // заголовок
            if (pkt.DAD.HasValue && pkt.SAD.HasValue) {
                // The address line appears only when both source and destination were parsed.
                sb.AppendFormat("src 0x{0:X2} -> dst 0x{1:X2}" + "\r\n", pkt.SAD, pkt.DAD);
            }
            if (!string.IsNullOrEmpty(pkt.DataHead)) {
                sb.AppendFormat("DataHead: '{0}'" + "\r\n", pkt.DataHead);
            }
            sb.AppendFormat("Функция: 0x{0:X2} - {1}" + "\r\n", (byte)(pkt.Func), pkt.Func.ToString());
            sb.AppendLine("---------");            

            // содержимое
            for (int i = 0; i < pkt.Records.Count; i++) {
                // Each record becomes its quoted fields joined by ", "; the trailing separator is
                // cut off when at least one field exists.
                var fieldsDesc = new StringBuilder();
                for (int iField = 0; iField < pkt.Records[i].FieldCount; iField++) {
                    fieldsDesc.AppendFormat("'{0}', ", pkt.Records[i].Fields[iField]);
                }
                if (fieldsDesc.Length > 0) {
                    fieldsDesc.Remove(fieldsDesc.Length - 2, 2);
                }
                sb.AppendFormat("{0}" + "\r\n", fieldsDesc);
            }

            // сумма в конце сообщения
            ushort calcCrc = 0;
            // The CRC is computed over everything except the first two and last two bytes.
            Meter.CRC16(ref calcCrc, bytes, 2, bytes.Length - 4);
            var pktCrc = BitConverter.ToUInt16(bytes, bytes.Length - 2);
            // The received CRC that gets reported is read big-endian from the last two bytes.
            pktCrc = (UInt16)((bytes[bytes.Length - 2] << 8) | bytes[bytes.Length - 1]);
            sb.AppendLine("---------");            
            sb.AppendFormat("CRC16 0x{0:X4} {1}" + "\r\n", pktCrc, (calcCrc == pktCrc) ? "OK" : "FAIL");            

            desc = sb.ToString();
        }

        /// <summary>
        /// Rebuilds raw bytes from the hex dump in the event cell by removing newlines and spaces,
        /// then parsing each pair as hex. An odd trailing character is dropped by the division.
        /// </summary>
        private void interpretPacket(DataRowView row, out string title, out string description) {
            string txt = Convert.ToString(row[tcEventText.Ordinal]).Replace(Environment.NewLine, "").Replace(" ", "");
            int byteCount = txt.Length / 2;            
            byte[] rawPkt = new byte[byteCount];
            for (int i = 0; i < byteCount; i++) {
                rawPkt[i] = Convert.ToByte(txt.Substring(i * 2, 2), 16);
            }
            // An unrecognised protocol leaves both outputs empty, and callers then show no
            // tooltip.
            description = "";
            title = "";
            try {
                var protocol = detectProtocol(rawPkt);
                if (protocol.HasValue && protocol.Value == BusProtocolType.Galsanor6) {
                    describePacket6(rawPkt, out title, out description);
                } else if (protocol.HasValue && protocol.Value == BusProtocolType.Galsanor4) {
                    describePacket4(rawPkt, out title, out description);
                }
            } catch (Exception ex) {
                title = "Ошибка";
                description = ex.GetType().Name + "\r\n" + ex.Message;
            }
        }

        /// <summary>
        /// The tooltip belongs to the whole grid, not to a cell. Any cell without a description
        /// therefore calls RemoveAll, so the previous packet's text does not stay.
        /// </summary>
        private void dgv_CellMouseEnter(object sender, DataGridViewCellEventArgs e) {
            if (e.RowIndex < 0 || e.RowIndex >= eventsTable.DefaultView.Count) {
                return;
            }
            DataRowView row = eventsTable.DefaultView[e.RowIndex];
            var cachedEvt = row[tcEventObj.Ordinal] as Connection.MonitorEvent;
            if (cachedEvt == null) return;

            if (e.ColumnIndex == colEvent.Index) {
                if (cachedEvt.evtType == Connection.MonitorEventType.RX || cachedEvt.evtType == Connection.MonitorEventType.TX) {
                    string description;
                    string title;
                    interpretPacket(row, out title, out description);
                    if (!string.IsNullOrEmpty(description)) {
                        cellToolTip.ToolTipTitle = title;
                        cellToolTip.AutoPopDelay = 30000;
                        cellToolTip.SetToolTip(dgv, description);
                        return;
                    }                    
                }
            }
            cellToolTip.RemoveAll();
        }

        private void dgv_CellMouseLeave(object sender, DataGridViewCellEventArgs e) {
            
        }

        /// <summary>
        /// Shows the hex, the text and the packet description of an RX or TX row together in one
        /// message. Cell values are read through the same row index as the view row.
        /// </summary>
        private void dgv_CellDoubleClick(object sender, DataGridViewCellEventArgs e) {
            if (e.RowIndex < 0 || e.RowIndex >= eventsTable.DefaultView.Count) return;
            DataRowView row = eventsTable.DefaultView[e.RowIndex];
            var cachedEvt = row[tcEventObj.Ordinal] as Connection.MonitorEvent;
            if (cachedEvt == null) return;

            if (e.ColumnIndex == colEvent.Index) {
                if (cachedEvt.evtType == Connection.MonitorEventType.RX || cachedEvt.evtType == Connection.MonitorEventType.TX) {
                    var txtBinCellVal = dgv.Rows[e.RowIndex].Cells[e.ColumnIndex].Value as string;
                    var txtTxtCellVal = dgv.Rows[e.RowIndex].Cells[colInfo.Index].Value as string;
                    string description;
                    string title;
                    interpretPacket(row, out title, out description);
                    var fullTxt =
                        "\r\n================================= HEX =================================\r\n" + txtBinCellVal + "\r\n" +
                        "\r\n================================= Text ================================\r\n" + txtTxtCellVal + "\r\n" +
                        "\r\n================================ Packet ===============================\r\n" + title + "\r\n\r\n" + description;
                    NotepadHelper.ShowMessage(fullTxt, Application.ProductName);
                }
            }
        }

        /// <summary>
        /// Empties only the table. Events still waiting in the queue, and an open RX run, will
        /// still show up on later ticks.
        /// </summary>
        private void clearToolStripButton_Click(object sender, EventArgs e) {
            lock (this.incomingEvents) {
                eventsTable.Clear();
            }
        }
    }
}
