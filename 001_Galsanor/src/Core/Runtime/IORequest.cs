/*
 * Models queued meter I/O. IOList is a locked queue with its own cursor. IORequest tracks
 * completion through a nullable result and notifies its batch exactly once. Subclasses carry live
 * tag reads and writes, or historical raw reads. Archive4 serves a raw read over several calls:
 * the first call stores a hda_request_state4 in the request's Tag, later calls scan ring-buffer
 * headers and then read the selected records while reporting progress, and the last call copies
 * the points into the request's Data. Once Tag is set, the read bounds can no longer be
 * overridden.
 */
using System;
using System.Collections.Generic;

namespace Galsanor.Core.Runtime
{
	public class IOList
	{
		/// <summary>
		/// Enumeration cursor for ResetEnum, Next and Current. The value -1 means before the first
		/// element, so Next must run before Current returns anything.
		/// </summary>
		private int qptr = -1;
		public readonly object LockObject = new object();
		private List<IORequest> requests = new List<IORequest>();

		public int Count { get { return requests.Count; } }

		/// <summary>
		/// insert new element at the end of the queue
		/// </summary>
		public void Enqueue(IORequest req)
		{
			lock (LockObject)
			{
				// The request records which list holds it; Remove and Dequeue set this back to
				// null.
				req.OwnerList = this;
				requests.Add(req);
			}
		}

		public void ResetEnum()
		{
			lock (LockObject)
				qptr = -1;
		}

		public IORequest Current()
		{
			lock (LockObject)
			{
				// Returns null both before the first Next and after Next has run past the end.
				if (qptr < 0 || qptr >= Count) return null;
				return requests[qptr];
			}
		}

		public bool Next()
		{
			lock (LockObject)
			{
				// Advances first, then reports whether the new position is valid; for example,
				// with 2 requests, three calls return true, true, false.
				qptr++;
				return qptr < Count;
			}
		}

		/// <summary>
		/// removes an element from the list
		/// </summary>
		public void Remove(IORequest req)
		{
			lock (LockObject)
			{
				// OwnerList is cleared even when req was not in this list.
				requests.Remove(req);
				req.OwnerList = null;
			}
		}


		/// <summary>
		/// get the oldest element in the list
		/// </summary>
		public IORequest First()
		{
			lock (LockObject)
			{
				if (Count == 0) return null;
				return requests[0];
			}
		}

		/// <summary>
		/// returns the oldest element is the list and removes it from the list
		/// </summary>
		public IORequest Dequeue()
		{
			lock (LockObject)
			{
				// First takes the same lock again, which is allowed because a thread may re-enter
				// a lock it already holds.
				IORequest req = First();
				if (req != null)
				{
					req.OwnerList = null;
					requests.RemoveAt(0);
				}
				return req;
			}
		}

		public void Clear()
		{
			lock (LockObject)
			{
				// The cursor returns to before-start, so a new enumeration begins at the first
				// request added afterwards.
				ResetEnum();
				requests.Clear();
			}
		}

		public IORequest[] ToArray()
		{
			lock (LockObject)
			{
				// Returns a copy, so callers can iterate without holding the lock.
				return requests.ToArray();
			}
		}
	}

	public abstract class IORequest
	{
		protected double progress = 0;
		/// <summary>
		/// Null while the request is pending. OnComplete sets it once, and both Completed and
		/// Result read it.
		/// </summary>
		protected int? result = null;
		private IORequestBatch batch = null;		//batch containing this physical request

		public IOList OwnerList;

		public abstract Item Item
		{
			get;
		}

		public virtual int Result
		{
			get
			{
				// Result may be read only after OnComplete; reading it earlier throws.
				if (!result.HasValue)
					throw new Exception("batch is not completed yet");
				return result.Value;
			}
		}

		public IORequestBatch Batch
		{
			get { return batch; }
			set
			{
				// A batch can be assigned only once; a second assignment throws, even with the
				// same batch.
				if (batch == null)
					batch = value;
				else
					throw new Exception("not reassignable");
			}
		}

		/// <summary>
		/// Stores the code and notifies the owning batch, if there is one. A second call throws
		/// unless HDAAdviseRawRequest.Reset has cleared the result.
		/// </summary>
		public void OnComplete(int Result)
		{
			if (!Completed)
			{
				result = Result;
				if (Batch != null)
					Batch.OnRequestComplete(this);
			}
			else
				throw new Exception("OnComplete multiple call");
		}

		public bool Completed
		{
			get { return result != null; }
		}

		public void OnProgress(double progress)
		{
			// Progress is forwarded to the batch together with the request that reports it.
			Batch.reportProgress(this, progress);
		}
	}

	public class IOCompletedRequest : IORequest
	{
		public IOCompletedRequest(int errorCode)
		{
			// Batch is still null during construction, so no batch is notified of this completion.
			this.OnComplete(errorCode);
		}

		public override Item Item
		{
			get { return null; }
		}
	}

	public abstract class DARequest : IORequest
	{
		private Item mItem = null;
		private int handle;
		public DARequest(int Handle)
		{
			handle = Handle;
		}

		public int Handle { get { return handle; } }

		public override Item Item
		{
			get
			{
				// The item is looked up by handle through DataServer on first use and then cached;
				// a null lookup is retried on the next access.
				if (mItem == null)
					mItem = DataServer.Instance.LookupDAHandle(handle);
				return mItem;
			}
		}
	}

	/// <summary>
	/// represents a single physical readItem request
	/// </summary>
	public class ReadTagRequest : DARequest
	{
		

		//readed data
		public object Value;
		public string Units;
		public OPCQuality Quality;
		public DateTime TimeStamp;

		public ReadTagRequest(int Handle)
			: base(Handle)
		{
		}

		public override string ToString()
		{
			// Produces the item's NamePath, followed by its address in square brackets for Item4L
			// items.
			string x = Item.NamePath;
			if (Item is Item4L)
				x += " [" + Convert.ToString((Item as Item4L).Address) + "]";
			return x;
		}
		
	}

	public class WriteTagRequest : DARequest
	{
		public readonly object Value;
		
		public WriteTagRequest(int Handle, object WriteValue)
			: base(Handle)
		{
			Value = WriteValue;
		}
	}

	public class HDADataPoint
	{
		public object Value;
		public int Quality = 0;
		public DateTime TimeStamp;

		public override string ToString()
		{
			// Formats as day.month.year - hours:minutes:seconds, followed by the value or
			// "[null]".
			return TimeStamp.ToString("dd.MM.yyyy - HH:mm:ss") + " - " + (Value == null ? "[null]" : Value.ToString());
		}
	}

	public class HDAReadRawRequest : IORequest
	{
		protected DataServer.HDAHandleInfo handleInfo;

		protected DateTime initialTime;
		/// <summary>
		/// Direct assignment always throws. Bounds change only through OverrideStart and
		/// OverrideEnd, or through the StartTime and EndTime setters of HDAAdviseRawRequest.
		/// </summary>
		public virtual DateTime InitialTime
		{
			get { return initialTime; }
			
			set
			{
				throw new InvalidOperationException("property cannot be modified for this request");
			}
		}

		/// <summary>
		/// Allowed only while Tag is null, that is, before Archive4.ProcessRequest has started on
		/// this request. The change is logged with the old and new dates.
		/// </summary>
		public void OverrideStart(DateTime newStart)
		{
			if (Tag != null)
				throw new Exception("request bounds cannot be modified at this time");
			DataServer.Instance.Log(Comms.CommsLogLevel.Information, Facilities.Counter, handleInfo.item.NamePath, "граница запроса " + initialTime.ToShortDateString() + " заменена на " + newStart.ToShortDateString(), null);
			initialTime = newStart;
		}

		protected DateTime stopTime;
		/// <summary>
		/// when requesting raw data this value is the actual endpoint of the request and CAN be modified from its original value
		/// </summary>
		public virtual DateTime StopTime
		{
			get { return stopTime; }
			set { throw new InvalidOperationException("property cannot be modified for this request"); }
		}

		/// <summary>
		/// Follows the same rule as OverrideStart, applied to the end bound.
		/// </summary>
		public void OverrideEnd(DateTime newEnd)
		{
			if (Tag != null)
				throw new Exception("request bounds cannot be modified at this time");
			DataServer.Instance.Log(Comms.CommsLogLevel.Information, Facilities.Counter, handleInfo.item.NamePath, "граница запроса " + stopTime.ToShortDateString() + " заменена на " + newEnd.ToShortDateString(), null);
			stopTime = newEnd;
		}

		public int ClientID { get { return handleInfo.srvInstance; } }
		public int ClientHandle { get { return handleInfo.clientHandle; } }
		public int ServerHandle { get { return handleInfo.serverHandle; } }

		public readonly bool IncludeBounds;
		public readonly int NumValues;
		internal readonly ReadDir ReadDirection;

		protected object dataLockObject = new object();
		public List<Meters.VQT> Data = new List<Meters.VQT>();
		public object Tag;

		public int seqErrorsCount = 0;

		public HDAReadRawRequest(DataServer.HDAHandleInfo HandleInfo, DateTime start, DateTime end,
			bool includeBounds, int numValues)
		{
			handleInfo = HandleInfo;
			IncludeBounds = includeBounds;
			NumValues = numValues;

			//определим направление чтения
			if ((start != DateTime.MinValue && end != DateTime.MinValue && end < start) ||
				(numValues > 0 && start == DateTime.MinValue && end != DateTime.MinValue))
			{
				//читаем в прошлое
				ReadDirection = ReadDir.ToPast;
				// Two cases read backwards: a start later than the end, or a value count with only
				// an end given. For example, start 10:00 with end 09:00 keeps 10:00 as the initial
				// time and 09:00 as the stop time. With numValues 5, no start and end 12:00, the
				// initial time becomes 12:00 and the stop time becomes MinValue.
				if (NumValues > 0 && start == DateTime.MinValue)
				{
					initialTime = end;
					stopTime = start;
				}
				else
				{
					initialTime = start;
					stopTime = end;
				}
			}
			else
			{
				//читаем в будущее
				ReadDirection = ReadDir.ToFuture;
				// All other combinations read forward from start to end, including an unset start
				// or end.
				initialTime = start;
				stopTime = end;
			}
		}

		public override Item Item
		{
			get { return handleInfo.item; }
		}
	}

	public class HDAAdviseRawRequest : HDAReadRawRequest
	{
		public readonly TimeSpan UpdateInterval;

		public int RetryCount = 0;
		public DateTime nextUpdateTime = DateTime.MinValue;

		/// <summary>
		/// A subscription reads forward from StartTime to DateTime.MaxValue, with no bounds and no
		/// value limit.
		/// </summary>
		public HDAAdviseRawRequest(DataServer.HDAHandleInfo HandleInfo, DateTime StartTime,
			TimeSpan UpdateInterval)
			: base(HandleInfo, StartTime, DateTime.MaxValue, false, 0)
		{
			this.UpdateInterval = UpdateInterval;
		}

		/// <summary>
		/// Unlike InitialTime, these setters move the bounds directly and skip the Tag check in
		/// OverrideStart.
		/// </summary>
		public DateTime StartTime
		{
			get { return initialTime; }
			set { initialTime = value; }
		}

		public DateTime EndTime
		{
			get { return stopTime; }
			set { stopTime = value; }
		}

		/// <summary>
		/// Returns the request to its pending state. Clearing Tag makes the next ProcessRequest
		/// start a fresh scan, and clearing result lets OnComplete run again.
		/// </summary>
		internal void Reset()
		{
			Tag = null;
			RetryCount = 0;
			result = null;
		}

		/// <summary>
		/// Call only after completion, because reading Result earlier throws; AdviseBatch checks
		/// Completed first.
		/// </summary>
		internal void Flush(out Galsanor.Meters.HistoricalSeries series, out int error)
		{
			lock (dataLockObject)
			{
				series = new Meters.HistoricalSeries();
				series.ClientHandle = ClientHandle;
				series.Data = new List<Meters.VQT>();
				// Copies the points, so the series keeps them after Data.Clear below.
				series.Data.AddRange(Data);
				error = Result;
				// A successful read that produced no points is reported with 0x40041002 instead.
				if (HRESULTS.Succeeded(error) && series.Data.Count == 0)
					error = HRESULTS.OPC_S_NODATA;
				Data.Clear();
			}
		}
	}

	/// <summary>
	/// Progress state of one raw read, kept in the request's Tag between ProcessRequest calls.
	/// </summary>
	public class hda_request_state4
	{
		/// <summary>
		/// индекс первого непрочитанного заголовка в кольцевом буфере
		/// </summary>
		public int idx;
		public bool headersRead = false;
		public List<FRBIndex> indexes = new List<FRBIndex>();

		/// <summary>
		/// Passed by ref to the header scan, so a scan that stopped early can resume where it left
		/// off.
		/// </summary>
		public int restartPoint = -1;

		/// <summary>
		/// Sorted working copy of indexes that UpdateData shrinks as records are read; its initial
		/// count is the progress denominator.
		/// </summary>
		public List<FRBIndex> tmp_indexes;
		public int tmp_indexes_initial_count;
	}

	/// <summary>
	/// represents a data archive abstraction
	/// </summary>
	public abstract class Archive4
	{
		public Archive4(Counter4L Counter, int IndexAddr, int HeadersAddr, int HeaderSize, int HeaderCount,
			GetObjectDelegate HeaderTimeGetter, GetObjectDelegate HeaderValueGetter)
		{
			this.Counter = Counter;
			this.headers = new FlashRingBuffer(this, IndexAddr, HeadersAddr,
				HeaderCount, HeaderSize, HeaderTimeGetter, HeaderValueGetter);
		}

		private FlashRingBuffer headers;
		public readonly Counter4L Counter;

		/// <summary>
		/// Initializes the Archive4 object
		/// </summary>
		public void Reset()
		{
			headers.Reset();
		}

		/// <summary>
		/// Progress weights: the header scan fills the first 10 percent and the record reads fill
		/// the remaining 90.
		/// </summary>
		const double PCT_HEADERS = 10D;
		const double PCT_DATA = 90D;

		/// <summary>
		/// process a read raw request and updates request progress
		/// </summary>
		/// <param name="req"></param>
		/// <returns>complete status: 0 = complete, otherwise pending</returns>
		public int ProcessRequest(HDAReadRawRequest req)
		{
			hda_request_state4 state = (hda_request_state4)req.Tag;

			if (req.Tag == null)
			{
				state = new hda_request_state4();
				int[] outdated_indexes;
				// Only SyncArchive4 keeps its header indexes in sorted order.
				bool indexesAreSorted = this is SyncArchive4;
				headers.ManageOutdatedElements(indexesAreSorted, out outdated_indexes, out state.idx);
				InvalidateData(outdated_indexes);
				state.headersRead = false;
				req.Tag = state;
			}

			double pct;
			if (!state.headersRead)
			{
				// Returns true once the scan over the requested range is finished. Until then the
				// request stays pending, and the next call resumes the scan from
				// state.restartPoint.
				if (headers.GetElementIndexesInRange(req.InitialTime, req.StopTime, req.ReadDirection,
					req.NumValues, req.IncludeBounds, state.idx, ref state.restartPoint, state.indexes, out pct))
				{
					state.headersRead = true;
					state.tmp_indexes = new List<FRBIndex>(state.indexes);
					state.tmp_indexes.Sort(FRBIndex.IndexComparer);
					state.tmp_indexes_initial_count = state.tmp_indexes.Count;
				}
				else
				{
					req.OnProgress(PCT_HEADERS * pct / 100D);
					//ожидаем данные
					return -1073479163;
				}
			}

			UpdateData(state.tmp_indexes);
			if (state.tmp_indexes_initial_count > 0)
			{
				// Example: 20 records to read with 5 left gives pct2 = 75, so progress is 10 + 90
				// * 0.75 = 77.5.
				double pct2 = 100D * (state.tmp_indexes_initial_count - state.tmp_indexes.Count) /
					state.tmp_indexes_initial_count;
				req.OnProgress(PCT_HEADERS + PCT_DATA * (pct2 / 100D));
			}
			if (state.tmp_indexes.Count == 0)
			{
				//request completed - update request data
				req.Data.Clear();
				// Points follow the scan order of state.indexes, not the sorted copy. Indexes
				// without a header time are skipped.
				for (int i = 0; i < state.indexes.Count; i++)
				{
					Meters.VQT data = GetDataPoint(req.Item as Item4L, state.indexes[i].idx);
					if (data != null)
						req.Data.Add(data);
				}
				return 0;
			}
			return -1073479163;
		}

		protected virtual Meters.VQT GetDataPoint(Item4L item, int index)
		{
			// Every point gets the same fixed quality; only the time and the value come from the
			// headers.
			int quality = 0x000400C0;
			DateTime? time = headers.Times[index];
			if (time == null)
				return null;
			Meters.VQT point =new Meters.VQT()
			{
				Quality = quality,
				Timestamp = time.Value,
			};
			if (headers.Values != null)
				point.Value = headers.Values[index];
			return point;
		}

		protected virtual void InvalidateData(int[] outdated_indexes)
		{}

		protected abstract void UpdateData(List<FRBIndex> indexesToRead);
	}

	public class AsyncArchive4 : Archive4
	{
		public static object getAsyncRecordTime(Archive4 archive, byte[] buffer, int offset)
		{
			// A record whose first byte is not 16 yields null.
			if (buffer[offset] != 16)
				return null;
			DateTime? result = DateTime.MinValue;
			byte yy = buffer[offset + 1]; // from 2000
			byte MM = buffer[offset + 2]; // from 1
			byte dd = buffer[offset + 3]; // from 1
			byte HH = buffer[offset + 4];
			byte mm = buffer[offset + 5];

			// Out-of-range fields return DateTime.MinValue rather than null. So does a date the
			// calendar rejects, such as month 2 day 30, through the caught constructor exception.
			if (yy == 255 || MM == 0 || MM > 12 || dd == 0 || dd > 31 || HH > 23 || mm > 59)
				return result;
			try
			{
				result = new DateTime(yy + 2000, MM, dd, HH, mm, 0, DateTimeKind.Local);
			}
			catch (Exception)
			{
			}
			return result;
		}

		/// <summary>
		/// Uses a fixed header count of 100, with the record area serving as the header ring.
		/// </summary>
		public AsyncArchive4(Counter4L counter, int IndexAddr, int DataAddr, int RecordSize, GetObjectDelegate ValueGetter):
			base(counter, IndexAddr, DataAddr, RecordSize, 100, getAsyncRecordTime, ValueGetter)
		{}

		protected override void UpdateData(List<FRBIndex> indexes)
		{
			// Points come straight from header times and values. The list is emptied at once, so
			// ProcessRequest completes right after the header scan.
			indexes.Clear();
		}
	}
}
