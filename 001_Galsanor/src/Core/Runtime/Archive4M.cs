/*
 * Answers historical raw-read requests for an M4 meter archive by combining a local cache of
 * records already downloaded with batch reads from the device. ProcessRequest keeps a resume time
 * in the request's Tag and does one step per call. First it takes what ReadCache can give, then it
 * asks the bus for the next batch, fills in missing day and month timestamps, and stores the batch
 * through CacheRecords. It then appends in-range records to the request and moves the resume time
 * to the device's next-record pointer. SyncArchive4M supplies the cache, a reset that clears it
 * one archive interval after the first write, and a one-minute window after the device reports no
 * further data.
 */
using System;
using Galsanor.Comms;
using Galsanor.Comms.Connections;
using Galsanor.Config;
using Galsanor.Comms.Protocols;
using Galsanor.Comms.Protocols.M4;
using Galsanor.Meters;
namespace Galsanor.Core.Runtime
{
    /// <summary>
    /// Subclasses decide how records are cached and looked up, how a record becomes a value and
    /// when the cache is reset; this base only drives the request loop.
    /// </summary>
    public abstract class Archive4M
    {
        protected Counter4M owner;
        protected OpcArchiveType archiveType;
        /// <summary>
        /// Fixed in the constructor from archiveType and passed to every device read; Day and Month
        /// also switch on timestamp rebuilding in ProcessRequest.
        /// </summary>
        protected readonly M4ArchiveId devArcID;

        protected abstract void CacheRecords(DateTime Start, M4ArchiveRecord[] Records, DateTime nextData);
        /// <summary>
        /// An implementation may move sStart forward past records it returns, or set it to MinValue
        /// to mean nothing more should be read, which ends the request at the check that follows in
        /// ProcessRequest.
        /// </summary>
        protected abstract void ReadCache(ref DateTime sStart, ref DateTime sEnd, int nValues, out M4ArchiveRecord[] records);
        protected abstract VQT hdpFromRecord(M4ArchiveRecord rec, Item4M item);

        public abstract void Reset();
        internal abstract void CheckReset();
        
        /// <summary>
        /// Only the six listed archive types can be constructed; any other type throws, so devArcID
        /// is set for every instance.
        /// </summary>
        public Archive4M(Counter4M owner, OpcArchiveType type)
        {
            this.owner = owner;
            this.archiveType = type;
            switch(type)
            {
                case OpcArchiveType.hour:
                    devArcID = M4ArchiveId.Hour;
                    break;
                case OpcArchiveType.day:
                    devArcID = M4ArchiveId.Day;
                    break;
                case OpcArchiveType.month:
                    devArcID = M4ArchiveId.Month;
                    break;
                case OpcArchiveType.control:
                    devArcID = M4ArchiveId.Control;
                    break;
                case OpcArchiveType.async_error_log:
                    devArcID = M4ArchiveId.ErrorLogEvents;
                    break;
                case OpcArchiveType.async_param_chg:
                    devArcID = M4ArchiveId.ParamChgLog;
                    break;
                default:
                    throw new Exception("unsupported archive type for M4 archive");
            }
        }
        /// <summary>
        /// MinValue is the "unset" marker throughout this class, so stepping it is refused. The
        /// control archive steps by days and the two event logs step by milliseconds, so for them
        /// one step from a record time is 1 ms later. Example: hour archive, 10:00 with count 1
        /// gives 11:00.
        /// </summary>
        public static DateTime AddInterval(DateTime datetime, OpcArchiveType intervalType, int count)
        {
            if (datetime == DateTime.MinValue) { throw new Exception("increasing non-initialized datetime"); }
            switch (intervalType)
            {
                case OpcArchiveType.hour:
                    return datetime.AddHours(count);
                case OpcArchiveType.day:
                case OpcArchiveType.control:
                    return datetime.AddDays(count);
                case OpcArchiveType.month:
                    return datetime.AddMonths(count);
                case OpcArchiveType.async_error_log:
                case OpcArchiveType.async_param_chg:
                    return datetime.AddMilliseconds(count);
                default:
                    throw new NotSupportedException("unsupported interval type");
            }
        }
        /// <summary>
        /// Keeps req.Data strictly ascending and inside the request window: a record is added only
        /// if dt is at least InitialTime, is within StopTime when StopTime is set, and is later
        /// than the last value already added. Example: with 10:00 last in the list, records 09:00,
        /// 10:00 and 11:00 add only 11:00, which drops the overlap between cache and device
        /// batches.
        /// </summary>
        private void PushReqData(HDAReadRawRequest req, M4ArchiveRecord[] recs)
        {
            DateTime prev = DateTime.MinValue;
            foreach (M4ArchiveRecord rec in recs)
            {
                // Re-read on every record so that values added earlier in this same loop count as
                // the new lower bound.
                prev = (req.Data.Count > 0) ? req.Data[req.Data.Count-1].Timestamp : DateTime.MinValue;
                if (rec.dt >= req.InitialTime)
                {
                    if (req.StopTime == DateTime.MinValue || rec.dt <= req.StopTime)
                    {
                        if (!(req.Data.Count > 0 && rec.dt <= prev))
                        {
                            req.Data.Add(hdpFromRecord(rec, req.Item as Item4M));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Performs one step of a forward raw read. It returns 0 when the request is complete and
        /// E_NOTIMPL for reads toward the past. Otherwise it returns the fixed non-zero code after
        /// one device batch, and cont.start holds the time the next call resumes from.
        /// </summary>
        internal int ProcessRequest(HDAReadRawRequest req)
        {
            int numValues;
            DateTime start, stop, nextData = DateTime.MinValue, recTime;
            M4ArchiveRecord[] records;
            ArchiveMContInfo cont = req.Tag as ArchiveMContInfo;
            // The first call creates the resume state at InitialTime and stores it in the request,
            // so later calls pick up where the previous batch ended.
            if (req.Tag == null) { cont = new ArchiveMContInfo(req.InitialTime); req.Tag = cont; }
            if (req.ReadDirection == ReadDir.ToPast) { return HRESULTS.E_NOTIMPL; }
            // The request is finished if the resume time was cleared, has passed StopTime, or the
            // NumValues limit is already met.
            if (cont.start == DateTime.MinValue || (req.StopTime != DateTime.MinValue && cont.start > req.StopTime)
                || (req.NumValues > 0 && req.Data.Count >= req.NumValues)) { return 0; }

            // This is the number of values still wanted, with 0 meaning no limit. Example:
            // NumValues 100 with 40 values held gives 60.
            start = cont.start; stop = req.StopTime; numValues = req.NumValues > 0 ? req.NumValues - req.Data.Count : 0;
            ReadCache(ref start, ref stop, numValues, out records);
            
            if (records.Length > 0) { 
                PushReqData(req, records);
                // Recomputed because the cache may have supplied part of the remaining count.
                numValues = (req.NumValues > 0) ? (req.NumValues - req.Data.Count) : 0;
            }

            // Same completion test, now against the start that ReadCache may have moved or
            // cleared.
            if (start == DateTime.MinValue || (req.StopTime != DateTime.MinValue && start > req.StopTime) ||
                (req.NumValues > 0 && req.Data.Count >= req.NumValues)) { return 0; }

            // Reaching here with a value of 0 or less means NumValues sets no limit, so the device
            // is asked for batches of 255.
            if (numValues <= 0) { numValues = 255; }
            DataServer.Instance.Log(CommsLogLevel.Verbose, Facilities.Counter, req.Item.NamePath, string.Format("requesting {0} records", numValues),
                string.Format("{0:dd.MM.yy HH:mm:ss.fff} .. {1:dd.MM.yy HH:mm:ss.fff}", start, stop));
            (owner.OwnerBus as Bus4).ReadArchiveM4(owner, (byte)req.Item.Channel, devArcID, start, stop, 
                numValues, out records, out nextData);
            // Day and month records that come back without a timestamp get one built from
            // intervalMark. The hour is replaced by owner.RH and, for months, the day by owner.RD.
            // Example: an intervalMark on the 15th at 00:00 with RH 8 becomes the 15th at 08:00; a
            // month record with RD 1 becomes the 1st at 08:00.
            if (devArcID == M4ArchiveId.Day || devArcID==M4ArchiveId.Month) {
                foreach (M4ArchiveRecord archRec in records)
                {
                    if (archRec.dt == DateTime.MinValue) { 
                        archRec.dt = archRec.intervalMark;
                        archRec.dt = archRec.dt.AddHours(-archRec.dt.Hour + owner.RH);
                        if (devArcID == M4ArchiveId.Month) {
                            archRec.dt = archRec.dt.AddDays(-archRec.dt.Day + owner.RD);
                        }
                    }
                }
            }
            // The batch is cached under the start time it was requested from, before filtering, so
            // later requests with other windows can reuse it.
            CacheRecords(start, records, nextData);
            DataServer.Instance.Log(CommsLogLevel.Verbose, Facilities.Counter, req.Item.NamePath, string.Format("{0} records read", records.Length),
                (nextData==DateTime.MinValue)? "next: ---" : string.Format("next: {0:dd.MM.yy HH:mm:ss.fff}", nextData));
            PushReqData(req, records);
                        
            recTime = (req.Data.Count>0)? req.Data[req.Data.Count-1].Timestamp : DateTime.MinValue;
            if (req.Data.Count>0) {
                DateTime t0 = req.Data[0].Timestamp;
                // Progress is the share of the time span covered so far, measured up to StopTime
                // or, when there is none, the device's current time. Example: first value at
                // 00:00, last at 06:00 and stop at 12:00 gives 50.
                req.OnProgress(100 * (recTime - t0).TotalSeconds / ((req.StopTime != DateTime.MinValue ? req.StopTime : owner.CurrentDeviceTime) - t0).TotalSeconds);
            }
            if (nextData != DateTime.MinValue) {
                // A next pointer that does not move beyond the resume time or the last value
                // returned would make the next call repeat the same batch. It is replaced by one
                // interval after the last value, or the read stops if no value has been returned
                // yet. Example: hour archive, last value 10:00, pointer 09:00, which becomes
                // 11:00.
                if (nextData <= cont.start || (recTime != DateTime.MinValue && nextData <= recTime))
                {
                    string message;
                    if (recTime != DateTime.MinValue)
                    {
                        nextData = AddInterval(recTime, archiveType, 1);
                        message = string.Format("замещен значением {0:dd.MM.yyyy HH:mm:ss.fff}", nextData);
                    }
                    else
                    {
                        nextData = DateTime.MinValue;
                        message = "чтение остановлено";
                    }
                    DataServer.Instance.Log(CommsLogLevel.Warning, Facilities.Counter, req.Item.NamePath,
                        "некорректный указатель на следующую запись", message);
                }
            }
            // A MinValue here makes the next call return 0 at the first completion check.
            cont.start = nextData;

            return unchecked((int)0xC0040205);
        }
    }

    /// <summary>
    /// The record store lives in memory in SyncRecordCache and is dropped on reset.
    /// </summary>
    public class SyncArchive4M : Archive4M
    {
        /// <summary>
        /// MinValue means no reset is pending. It is set on the first cache write after a reset,
        /// and CheckReset clears the cache once this local time has passed.
        /// </summary>
        private DateTime ResetScheduleTime = DateTime.MinValue;
        private SyncRecordCache src; // кеш данных, закачанных с прибора
        private DateTime CacheSealTime; // время закрытия записей для кеша (его записи статические, иначе тысячи копий)

        public SyncArchive4M(Counter4M parent, OpcArchiveType type)
         : base(parent, type)
        {
            src = new SyncRecordCache(type);
        }

        protected override void CacheRecords(DateTime RangeStart, M4ArchiveRecord[] Records, DateTime nextData)
        {
            // The current device time is passed to the cache along with the batch and its next
            // pointer.
            src.Add(RangeStart, Records, nextData, owner.CurrentDeviceTime);
            // если больше данных нет, то считаем это время последним
            if (nextData == DateTime.MinValue) { 
                CacheSealTime = DateTime.UtcNow;
            }
            if (ResetScheduleTime == DateTime.MinValue)
            { 
                // Scheduled only if none is pending, so the cache lives at most one archive
                // interval from its first write; it uses local time, matching the comparison in
                // CheckReset.
                ResetScheduleTime = AddInterval(DateTime.Now, archiveType, 1);
            }
        }
        public override void Reset()
        {
            // Clearing the schedule lets the next CacheRecords call start a fresh interval.
            src.Clear();
            ResetScheduleTime = DateTime.MinValue;
        }
        internal override void CheckReset()
        {
            if (ResetScheduleTime != DateTime.MinValue && ResetScheduleTime <= DateTime.Now)
            {
                Reset();
            }
        }

        /// <summary>
        /// If src.Read reports true while the seal time is set, a seal younger than one minute
        /// clears sStart, so the request ends from cache without a device read. An older seal is
        /// dropped instead, and later calls go back to the device.
        /// </summary>
        protected override void ReadCache(ref DateTime sStart, ref DateTime sEnd, int numValues, out M4ArchiveRecord[] records)
        {
            if (src.Read(ref sStart, ref sEnd, numValues, out records) && CacheSealTime!=DateTime.MinValue)
            {                
                if ((DateTime.UtcNow - CacheSealTime).TotalMinutes < 1) { sStart = DateTime.MinValue; }
                else CacheSealTime = DateTime.MinValue;
            }
        }
        protected override VQT hdpFromRecord(M4ArchiveRecord rec, Item4M item)
        {
            VQT hdp = new VQT();
            hdp.Timestamp = rec.dt;
            hdp.Quality = 0x400C0; // OPCHDA_RAW | OPC_QUALITY_GOOD
            // For array-typed items every field of the record is copied into a new array, so the
            // value handed out is not the cached record's own array.
            if (item.DataType == typeof(object[]) && item.ArrayElementsTypes != null && item.ArrayElementsTypes.Length > 0) {
                object[] arrVal = new object[((object[])rec.values).Length];
                for (int i = 0; i < ((object[])rec.values).Length; i++) { arrVal[i] = ((object[])rec.values)[i]; }
                hdp.Value = arrVal;
            } else {
                // For a single-field item, the field position comes from the item's archive field
                // definition and selects one element of the record values.
                int ix = (((CItem)item.cfgNode).itemDef as ArchiveFieldDef4M).FieldIndex;
                hdp.Value = ((object[])rec.values)[ix];
            }
            
            return hdp;
        }
    }
}
