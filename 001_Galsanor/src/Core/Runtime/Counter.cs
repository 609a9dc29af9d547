using System;
using System.Collections.Generic;
using System.Linq;

namespace Galsanor.Core.Runtime
{
  public abstract class Counter : RuntimeNode
  {
		#region consts
    /// <summary>
    /// Limit on consecutive exceptions: SequentialCommErrorCount applies it to DA exchanges and
    /// seqErrorsCount to each HDA read. Below the limit the work is retried; reaching it fails the
    /// work. For example, the first two failures are retried and the third aborts.
    /// </summary>
    public const int SEQUENTIAL_COMM_ERRORS_BEFORE_FAIL = 3;
    // итоги ProcessReadArchiveRequest: запрос выполнен; архива нет
    protected const int isGood = HRESULTS.S_OK;
    protected const int unableToDo = HRESULTS.E_FAIL;
		#endregion

		/// <summary>
		/// Passed to TimeQuantum. With BusNotConnected set, the processors fail or drop pending
		/// work instead of talking to the device.
		/// </summary>
		[Flags]
    public enum TimeQuantumFlags
    {
      None = 0,
      Empty = None,
      BusNotConnected = 1,
      Custom1 = 2
    }
		#region fields
    /// <summary>
    /// FIFO of pending DA read and write requests. ProcessDaRequests and Reset only touch it under
    /// its LockObject.
    /// </summary>
    internal IOList daRequests = new IOList();
    internal System.Object daUpdateRequestsLock = new System.Object();
    /// <summary>
    /// Items waiting to be refreshed with server callbacks. Null means empty: ProcessDAUpdates sets
    /// it to null once drained, so every reader checks for null under daUpdateRequestsLock.
    /// </summary>
    internal Queue<Item> daUpdateRequests;
    /// <summary>
    /// Incremented by ProcessDaRequests on every failed exchange, compared with
    /// SEQUENTIAL_COMM_ERRORS_BEFORE_FAIL, and zeroed by Reset.
    /// </summary>
    internal int SequentialCommErrorCount;
    /// <summary>
    /// The subclass supplies the raw settlement day and hour strings read from the device. ReadRDRH
    /// parses and range-checks them.
    /// </summary>
    internal abstract void internalGetRDRH(out string RD, out string RH);
    /// <summary>
    /// Read requests served round-robin by ProcessHDAReads. The enumerator position persists
    /// between calls.
    /// </summary>
    internal IOList hdaRequestList = new IOList();
    /// <summary>
    /// Subscriptions served round-robin by ProcessHDAAdvises. Each entry is polled again once its
    /// nextUpdateTime has passed.
    /// </summary>
    internal IOList hdaAdviseList = new IOList();
    public string Model;
    /// <summary>
    /// Device clock minus server clock. CheckAndUpdateTimeDiff refreshes it when TimeDiffLastUpdate
    /// is 12 hours or more old; setting TimeDiffLastUpdate to MinValue forces the next read.
    /// </summary>
    TimeSpan timeDiff;
    DateTime TimeDiffLastUpdate;
    /// <summary>
    /// -1 marks "not read yet", so RD and RH throw until ReadRDRH has run.
    /// </summary>
    int rd = -1;
    int rh = -1;
    DateTime mLastTimeSync; //время последней коррекции
    /// <summary>
    /// Ensures the large-drift warning in PreRequest is logged only once per instance.
    /// </summary>
    bool WarnTimeDiff;
    /// <summary>
    /// The meter type is checked against the protocol before the first request, and again after
    /// Reset clears this flag.
    /// </summary>
    bool mtrTypeChecked = false;
    #endregion
    #region properties
    /// <summary>
    /// This property and the next two cast cfgNode to Config.CCounter, so they throw
    /// InvalidCastException for any other config node type.
    /// </summary>
    public byte dstNT { get { return ((Config.CCounter)this.cfgNode).NT; } }
    public bool TimeSync {	get { return ((Config.CCounter)this.cfgNode).TimeSync; }   }
    /// <summary>
    /// Null when the parent's runtime element is not a Bus. Every device exchange below goes
    /// through it.
    /// </summary>
    public Bus OwnerBus { get { return this.cfgNode.Parent.RuntimeElement as Bus; } }
    public Meters.Meter Meter { get { return ((Config.CCounter)cfgNode).Meter; } }
    public int RD //расчетные сутки
    {
      get
      {
        // Values are 1..28 once ReadRDRH has run.
        if (rd < 0) throw new Exception("расчетные сутки не определены");
        return rd;
      }
    }
    public int RH
    {
      get
      {
        // Values are 0..23 once ReadRDRH has run.
        if (rh < 0) throw new Exception("расчетный час не определен");
        return rh;
      }
    }
    public TimeSpan TimeDiff
    {
      // Reading this property can cause device I/O (settlement values and RTC) when the cached
      // offset has expired.
      get { CheckAndUpdateTimeDiff(); return timeDiff; }
    }
    #endregion

    /// <summary>
    /// The MinValue timestamps make the first CheckAndUpdateTimeDiff and the first daily clock
    /// correction in PreRequest both happen on the first request.
    /// </summary>
    public Counter(Config.CNode cfgNode)
      : base(cfgNode)
    {
      timeDiff = new TimeSpan(0);
      TimeDiffLastUpdate = DateTime.MinValue;
      WarnTimeDiff = true;
      mLastTimeSync = DateTime.MinValue;
    }
    /// <summary>
    /// An invalid day is clamped rather than replaced. If the conversion fails, rd keeps its
    /// previous value before clamping: "31" gives 28, while "abc" on first use leaves -1 and
    /// becomes 1. A bad hour always becomes 0.
    /// </summary>
    public void ReadRDRH()
    {
      string srd, srh;
      internalGetRDRH(out srd, out srh);
      try
      {
        rd = Convert.ToInt32(srd);
        // The thrown exception only routes an out-of-range value into the clamping branch.
        if (RD < 1 || RD > 28) throw new Exception();
      }
      catch (Exception)
      {
        if (rd < 1) rd = 1;
        if (rd > 28) rd = 28;
        DataServer.Instance.Log(Comms.CommsLogLevel.Warning, Facilities.Counter, NamePath, string.Format("недопустимое значение расчетных суток в приборе, будет использовано значение по умолчанию {0}", RD));

      }
      try
      {
        rh = Convert.ToInt32(srh);

        if (RH < 0 || RH> 23) throw new Exception();
      }
      catch (Exception)
      {
        rh = 0;
        DataServer.Instance.Log(Comms.CommsLogLevel.Warning, Facilities.Counter, NamePath, string.Format("недопустимое значение расчетного часа в приборе, будет использовано значение по умолчанию {0}", RH));
      }
    }
    /// <summary>
    /// Server local time shifted by the cached offset. It may trigger device reads through
    /// TimeDiff.
    /// </summary>
    public DateTime CurrentDeviceTime
    {
      get { return DateTime.Now + TimeDiff; }
    }
    /// <summary>
    /// Runs before every device exchange, in this order: the SPG741 SP read if missing, the daily
    /// clock correction, refresh of the clock offset, the one-time drift warning, the one-time
    /// meter type check, then the bus's own pre-request hook.
    /// </summary>
    private void PreRequest()
    {
      if(this.Meter == Meters.Meter.SPG741)
      {
        // This cast throws if an SPG741-configured counter is not a Counter4L.
        var c = (Counter4L)this;
        if (!c.SP.HasValue) c.read741sp();
      }

        var now = DateTime.Now;
      if (TimeSync)
      {
        //коррекция времени от реала
        if ((now - this.mLastTimeSync).TotalHours >= 24)
        {
          //time is about to wrap, wait and correct later
          DateTime ct = this.CurrentDeviceTime;
          // Near an hour rollover, mLastTimeSync is backdated so the 24-hour test passes again
          // just after the rollover. With a device second of 50, now-24h+12s makes the correction
          // retry 12 seconds later.
          if (ct.Minute == 59 && ct.Second > 40)
          {
            this.mLastTimeSync = now.AddHours(-24).AddSeconds(60 - ct.Second + 2);
          }
          else
          {
            DateTime sourceTime = DateTime.Now;
            if (OwnerBus.WriteDeviceRTC(this, sourceTime))
            {
              DataServer.Instance.Log(Comms.CommsLogLevel.Info, Facilities.Counter, NamePath, string.Format("часы прибора установлены по времени сервера"));
              mLastTimeSync = sourceTime;
              this.TimeDiffLastUpdate = DateTime.MinValue; //will reread RTC
            }
            else
            {
              DataServer.Instance.Log(Comms.CommsLogLevel.Warning, Facilities.Counter, NamePath, string.Format("ошибка при коррекции часов прибора"));
            }
          }
        }
      }
      // The TimeDiff getter below calls this again. The first call has just refreshed the
      // timestamp, so the second does no I/O.
      CheckAndUpdateTimeDiff();
      if (WarnTimeDiff)
      {
        TimeSpan td = this.TimeDiff;
        // The threshold is 120 seconds. For example, td = -150 s logs "отстают от времени" with
        // the magnitude formatted as 0д 00:02:30.0.
        if (Math.Abs(td.TotalSeconds) > 120d)
        {
          var msg = string.Format("часы прибора {0} сервера на {1:d\\д\\ hh\\:mm\\:ss\\.f}",
        (td.Ticks < 0) ? "отстают от времени" : "опережают время",
        new TimeSpan(Math.Abs(td.Ticks)));
          DataServer.Instance.Log(Comms.CommsLogLevel.Warning, Facilities.Counter, NamePath, msg);
          WarnTimeDiff = false;
        }
      }
      if (!mtrTypeChecked)
      {
        // A source NT is passed only when the owner bus is a Bus6; otherwise null is passed.
        OwnerBus.protocol.CheckMeterType(this.OwnerBus is Bus6 ? (byte?)((Bus6)this.OwnerBus).srcNT : null, dstNT, Meter);
        mtrTypeChecked = true;
      }
      OwnerBus.BeforeAnyRequest(this);
    }
    /// <summary>
    /// True when any DA or HDA read queue holds work or some advise is due. Advises that are not
    /// yet due do not count.
    /// </summary>
    internal bool NeedTimeQuantum()
    {
      return !((daRequests.Count == 0) &&
        ((daUpdateRequests == null) || (daUpdateRequests.Count == 0)) && 
        (hdaRequestList.Count == 0) && !needAdviseProcessing());
    }
    /// <summary>
    /// One scheduling step. The non-short-circuit | makes both DA processors run and then both HDA
    /// processors run. Cache maintenance runs only when neither HDA processor did anything. An
    /// exception from any processor skips the ones after it and propagates.
    /// </summary>
    public bool TimeQuantum(TimeQuantumFlags flags = TimeQuantumFlags.None)
    {
      bool result = false;
      bool hdaBusy = false;

      result |= this.ProcessDaRequests(flags) | this.ProcessDAUpdates(flags);

      hdaBusy = this.ProcessHDAReads(flags) | this.ProcessHDAAdvises(flags);
      if (!hdaBusy) this.CacheMaintenance();
      
      return result || hdaBusy;

    }
    /// <summary>
    /// Every 12 hours this rereads the settlement values and the RTC. The offset is taken against
    /// the midpoint of the round trip: with t0 10:00:00, t1 10:00:02 and device 10:00:31, timeDiff
    /// is 30 s.
    /// </summary>
    private void CheckAndUpdateTimeDiff()
    {
      if ((DateTime.Now - TimeDiffLastUpdate).TotalHours >= 12d)
      {
        ReadRDRH();
        DateTime t0 = DateTime.Now;
        DateTime deviceTime = OwnerBus.ReadDeviceRTC(this);
        DateTime t1 = DateTime.Now;
        timeDiff = deviceTime - (t0.AddSeconds((t1 - t0).TotalSeconds / 2));
        TimeDiffLastUpdate = t1;
      }
    }
    /// <summary>
    /// If PreRequest or the bus read fails, items that were GOOD or LAST_KNOWN keep their values
    /// but become LAST_KNOWN, and the rest become COMM_FAILURE. Callbacks are still pushed when
    /// requested, and then the exception is rethrown. An empty array throws.
    /// </summary>
    private void RefreshItems(Item[] Items, bool doServerCallbacks)
    {
      if (Items.Length == 0) throw new Exception("request to refresh empty list");
      Exception ex = null;
      try
      {
        PreRequest();
        OwnerBus.RefreshItemGroup(Items);
        DataServer.Instance.Log(Comms.CommsLogLevel.Debug, Facilities.Counter, NamePath,
          string.Format("refreshed {0} DA tags", Items.Length),
          string.Format("doCallbacks={0}", doServerCallbacks));
      }
      catch (Exception e)
      {
        ex = e;
      }

      for (int i = 0; i < Items.Length; i++)
      {
        Item ti = Items[i];
        if (ex != null)
        {
          if (ti.Quality == OPCQuality.GOOD || ti.Quality == OPCQuality.LAST_KNOWN)
          {
            //пропустили - сохраняем старые значения, но помечаем как протухшие
          ti.Quality = OPCQuality.LAST_KNOWN;
          }
          else
          {
            //не получилось - ошибка
            ti.Quality = OPCQuality.COMM_FAILURE;
          }
        }
        if (doServerCallbacks)
        {
          DataServer.Instance.DAsrv_SetItemValue(ti.daHandle, ti.Value, (short)ti.Quality, ti.TimeStamp);
        }
      }
      if (ex != null) throw ex;
    }
    /// <summary>
    /// Builds the text sent to the device. Strings are only validated against the item type and are
    /// passed through unchanged. Floats use invariant "G" and other values use ToString. Returns
    /// E_BADTYPE or 0; for example, "1,5" for a double item fails because NumberStyles.Float does
    /// not allow thousands separators.
    /// </summary>
    private int convertWriteValue(WriteTagRequest wReq, out string sValue)
    {
      sValue = "?";
      if (wReq.Value is string)
      {
        //проверим правильность
        sValue = (string)wReq.Value;
        if(wReq.Item.DataType == typeof(double) || wReq.Item.DataType == typeof(float))
        {
          double vD = 0d;
          if (!double.TryParse(sValue, 
            System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture,
            out vD)) return HRESULTS.E_BADTYPE;
        }
        else if(wReq.Item.DataType == typeof(sbyte) ||
          wReq.Item.DataType == typeof(byte) ||
          wReq.Item.DataType == typeof(short) ||
          wReq.Item.DataType == typeof(ushort) ||
          wReq.Item.DataType == typeof(int) ||
          wReq.Item.DataType == typeof(uint))
        {
          int vI = 0;
          if (!int.TryParse(sValue,
            System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture,
            out vI)) return HRESULTS.E_BADTYPE;
        }
      }
      else if (wReq.Value is float || wReq.Value is double)
      {
        double v = Convert.ToDouble(wReq.Value);
        sValue =  v.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
      }
      else if(wReq.Value is long ||
        wReq.Value is ulong ||
        wReq.Value is int ||
        wReq.Value is uint ||
        wReq.Value is short ||
        wReq.Value is ushort ||
        wReq.Value is sbyte ||
        wReq.Value is byte)
      {
        sValue = wReq.Value.ToString();
      }
      else
      {
        sValue = wReq.Value.ToString();
      }
      return 0;
    }
    /// <summary>
    /// Takes one batch from the head of the queue: either a single write or a run of consecutive
    /// reads that can be combined. It executes the batch, completes the requests, and returns false
    /// only when nothing was taken.
    /// </summary>
    private bool ProcessDaRequests(TimeQuantumFlags flags)
    {
      List<IORequest> irList = new List<IORequest>();
      List<Item> rItems = new List<Item>();
      //retreive
      lock (this.daRequests.LockObject)
      while (this.daRequests.Count != 0)
      {
        DARequest tr = daRequests.First() as DARequest;
        // When the bus is down, incomplete head requests are failed and dropped. A completed
        // request falls through to the type checks instead.
        if (!tr.Completed && flags.HasFlag(TimeQuantumFlags.BusNotConnected))
        {
          tr.OnComplete(HRESULTS.E_FAIL);
          daRequests.Dequeue();
        }
        else
        {
          if (tr is WriteTagRequest)
          {
            // Writes are always sent alone. If reads were already gathered, the write stays queued
            // and heads the next batch.
            if (irList.Count != 0) break;
            irList.Add(daRequests.Dequeue() as WriteTagRequest);
            break;
          }
          else if (tr is ReadTagRequest)
          {
            // The first read whose item cannot join the batch stays queued for the next call.
            if (!tr.Item.IsAppendableTo(rItems)) break;
            var rt = daRequests.Dequeue() as ReadTagRequest;
            rItems.Add(rt.Item);
            irList.Add(rt);
            continue;
          }
        }

      }
      if (irList.Count == 0) return false;
      Exception exception = null;
      bool needAbortQueue = false;
      int writeResult = HRESULTS.E_FAIL;
      try
      {
        if (irList[0] is ReadTagRequest)
        {
          var nList = new List<Item>();
          foreach (var r in irList)
          {
            nList.Add(r.Item);
          }
          RefreshItems(nList.ToArray(), false);
        }
        else if (irList[0] is WriteTagRequest)
        {
          WriteTagRequest wr = irList[0] as WriteTagRequest;
          string svalue;
          writeResult = convertWriteValue(wr, out svalue);
          if (HRESULTS.Succeeded(writeResult))
          {
            PreRequest();
            writeResult = OwnerBus.WriteItem(wr.Item, svalue);
          }
        }
      }
      catch (Exception e)
      {
        exception = e;
        // Below the limit, the batch is appended back at the tail of the queue, behind anything
        // queued meanwhile, and the exception propagates. At the limit, the batch is completed as
        // failed and the whole queue is flushed.
        if (++this.SequentialCommErrorCount >= SEQUENTIAL_COMM_ERRORS_BEFORE_FAIL)
        {
          needAbortQueue = true;
        }
        else
        {
          lock (this.daRequests.LockObject)
          foreach (var re in irList)
          {
            daRequests.Enqueue(re);
          }
          throw exception;
        }
      }

      // Reads copy the item's value, quality and timestamp into the request. Writes receive
      // writeResult, which stays E_FAIL if an exception hit before the write returned.
      foreach(var rq in irList)
      {
        if(rq is ReadTagRequest)
        {
          ReadTagRequest trd = rq as ReadTagRequest;
          if (trd.Item != null)
          {
            trd.Value = trd.Item.Value;
            trd.Quality = trd.Item.Quality;
            trd.TimeStamp = trd.Item.TimeStamp;
          }
          trd.OnComplete(needAbortQueue ? HRESULTS.E_FAIL : 0);
        }
        else if (rq is WriteTagRequest)
        {
          rq.OnComplete(writeResult);
        }
      }
      if (needAbortQueue)
      {
        lock (this.daRequests.LockObject)
        while (daRequests.Count > 0)
        {
          var r = daRequests.Dequeue();
          r.OnComplete(HRESULTS.E_FAIL);
        }
      }
      if (exception != null) throw exception;
      return true;
    }
    /// <summary>
    /// Dequeues the leading run of combinable items under the lock, then refreshes them with server
    /// callbacks outside it. With the bus down, all queued updates are discarded without callbacks.
    /// </summary>
    protected bool ProcessDAUpdates(TimeQuantumFlags flags)
    {
      List<Item> dArr = null;
      lock (daUpdateRequestsLock)
      {
        if (daUpdateRequests != null && daUpdateRequests.Count > 0)
        {
          if (flags.HasFlag(TimeQuantumFlags.BusNotConnected))
          {
            daUpdateRequests.Clear();
            daUpdateRequests = null;
            return false;
          }
          dArr = new List<Item>(32);
          while (daUpdateRequests.Count > 0)
          {
            if (!daUpdateRequests.Peek().IsAppendableTo(dArr)) break;
            dArr.Add(daUpdateRequests.Dequeue());
          }

          if (daUpdateRequests.Count == 0)
            daUpdateRequests = null;
        }
      } //lock daUpdateRequestsLock
      if (dArr != null && dArr.Count > 0)
      {
        RefreshItems(dArr.ToArray(), doServerCallbacks: true);
        return true;
      }
      else return false;
    }
    /// <summary>
    /// Advances to the next request, wrapping to the start, so successive calls rotate through the
    /// list. It either executes the request or takes the Result already stored on it, then adjusts
    /// and completes it.
    /// </summary>
    private bool ProcessHDAReads(TimeQuantumFlags flags)
    {
      HDAReadRawRequest req = null;
      lock (this.hdaRequestList.LockObject)
      {
        if (!this.hdaRequestList.Next())
        {
          this.hdaRequestList.ResetEnum();
          this.hdaRequestList.Next();
        }
        req = (HDAReadRawRequest)this.hdaRequestList.Current();
        if (req == null) return false;
        if (!req.Completed && flags.HasFlag(TimeQuantumFlags.BusNotConnected))
        {
          req.OnComplete(HRESULTS.E_FAIL);
          this.hdaRequestList.Remove(req);
          return false;
        }
      }

      int reqResult;
      Exception exception = null;
      // A request already marked Completed is not re-read; its stored Result is post-processed
      // instead.
      if (!req.Completed)
      {
        try
        {
          PreRequest();
          reqResult = ProcessReadArchiveRequest(req);
        }
        catch (Exception e)
        {
          exception = e;
          // Below the limit, the request stays in the list and is retried on a later pass.
          if (++req.seqErrorsCount >= SEQUENTIAL_COMM_ERRORS_BEFORE_FAIL)
          {
            reqResult = HRESULTS.E_FAIL;
          }
          else throw;
        }
      }
      else
      {
        reqResult = req.Result;
      }
      // For this result code the request is neither completed nor removed and is visited again
      // later.
      if (reqResult != unchecked((int)0xC0040205))
      {
        if (reqResult == HRESULTS.S_OK)
        {
          if (req.Data.Count == 0)
          {
            reqResult = HRESULTS.OPC_S_NODATA; //no data
          }

          else if (!req.IncludeBounds && req.StopTime != DateTime.MinValue
            && req.StopTime != req.InitialTime)
          {
            // With bounds excluded, only the last row is dropped when it reaches StopTime in the
            // read direction. For example, with ToFuture, StopTime 12:00 and a last row at 12:00,
            // that row is removed.
            if (req.ReadDirection == ReadDir.ToFuture
              && req.Data[req.Data.Count - 1].Timestamp >= req.StopTime)
            {
              req.Data.RemoveAt(req.Data.Count - 1);
            }
            else if (req.ReadDirection == ReadDir.ToPast
              && req.Data[req.Data.Count - 1].Timestamp <= req.StopTime)
            {
              req.Data.RemoveAt(req.Data.Count - 1);
            }
          }

        }
        req.OnComplete(reqResult);
        // The server is told the batch is complete only for batches that have both a client
        // instance and a transaction id other than -1.
        if (req.Batch.Completed && req.Batch.cltInstanceID != -1 && req.Batch.transactionID != -1)
        {
          int[] errors;
          DataServer.Instance.HDA_OnReadBatchComplete(req.Batch, out errors, true);
        }
        this.hdaRequestList.Remove(req);
      }
      // After a request is failed at the limit, the exception still reaches the caller.
      if (exception != null) throw exception;
      return true;
    }
    /// <summary>
    /// check existing advise list and return YES when one of them has expired
    /// </summary>
    /// <returns></returns>
    internal bool needAdviseProcessing()
    {
      foreach (IORequest ap in this.hdaAdviseList.ToArray())
      {
        // A nextUpdateTime of MinValue is always in the past, so new advises count as due.
        if (ap is HDAAdviseRawRequest && DateTime.Now > (ap as HDAAdviseRawRequest).nextUpdateTime) return true;
      }
      return false;
    }
    /// <summary>
    /// Everything from selection to completion runs under the advise list lock, including the
    /// device I/O. Nothing is done while the bus is down.
    /// </summary>
    private bool ProcessHDAAdvises(TimeQuantumFlags flags)
    {
      if (flags.HasFlag(TimeQuantumFlags.BusNotConnected)) return false;
      lock (this.hdaAdviseList.LockObject)
      {
        if (!this.hdaAdviseList.Next())
        {
          this.hdaAdviseList.ResetEnum();
          this.hdaAdviseList.Next();
        }
        var areq = (HDAAdviseRawRequest)this.hdaAdviseList.Current();
        if (areq == null) return false;
        if(DataServer.Instance.LookupHDAHandle(areq.ServerHandle) ==  null )
        {
          //was Disposed by client, remove from list of adviseable
          //be tidy though
          this.hdaAdviseList.Remove(areq);
          return false;
        }
        
        if (areq.nextUpdateTime == DateTime.MinValue)
        {
          areq.nextUpdateTime = DateTime.Now;
        }
        if (DateTime.Now < areq.nextUpdateTime)
        {
          return false;
        }

        Exception exception = null;
        int reqResult;
        try
        {
          PreRequest();
          // MaxValue marks an open end. It is capped to the earlier of device time and server time
          // for this read only.
          if (areq.EndTime == DateTime.MaxValue)
          {
            //check counter time
            DateTime counterTime = areq.Item.OwnerCounter.CurrentDeviceTime;
            areq.EndTime = (counterTime > DateTime.Now) ? DateTime.Now : counterTime;
          }
          reqResult = ProcessReadArchiveRequest(areq);
        }
        catch (Exception e)
        {
          exception = e;
          reqResult = HRESULTS.E_FAIL;
        }
        // Here nextUpdateTime, EndTime and the request state are left untouched, and the request
        // is not completed.
        if(reqResult == unchecked((int)0xC0040205))
        {
          //async read
          return true;
        }
        //calc next update time
        areq.nextUpdateTime = DateTime.Now + areq.UpdateInterval;

        if (reqResult == HRESULTS.S_OK && areq.Data.Count > 0)
        {
          // The next poll starts one second after the last returned record: a last record at
          // 10:15:00 gives a StartTime of 10:15:01.
          areq.StartTime = areq.Data[areq.Data.Count - 1].Timestamp.AddSeconds(1);
        }
        //reset (always) EndTime !!!
        areq.EndTime = DateTime.MaxValue;
        if (reqResult == HRESULTS.S_OK)
        {
          DataServer.Instance.Log(Comms.CommsLogLevel.Debug, Facilities.Counter, areq.Item.NamePath,
            string.Format("returning {0} records", areq.Data.Count),
            string.Format("next update: {0}", areq.nextUpdateTime)
            );
        }
        areq.OnComplete(reqResult);
        // Reset runs after OnComplete to prepare the request for the next cycle. A caught
        // exception is rethrown only after both.
        areq.Reset();

        if (exception != null) throw exception;
        return true;
      }
    }
    /// <summary>
    /// Fails pending DA requests that are not completed and every queued HDA read. It drops DA
    /// updates and advises without callbacks, clears the subclass caches, forces an RTC and
    /// settlement reread plus a meter type recheck, and zeroes the DA error counter.
    /// </summary>
    public void Reset()
    {
      mtrTypeChecked = false;
      lock (daRequests.LockObject)
      {
        daRequests.ResetEnum();
        while (daRequests.Next())
        {
          var r = daRequests.Current();
          if (!r.Completed) r.OnComplete(HRESULTS.E_FAIL);
        }
        daRequests.Clear();
      }
      lock (daUpdateRequestsLock)
      {
        if (daUpdateRequests != null) daUpdateRequests.Clear();
      }
      lock (hdaRequestList.LockObject)
      {
        this.hdaRequestList.ResetEnum();
        while (hdaRequestList.Next())
        {
          var r = hdaRequestList.Current() as HDAReadRawRequest;
          if (r != null) r.OnComplete(HRESULTS.E_FAIL);
        }
        this.hdaRequestList.Clear();
      }
      lock (hdaAdviseList.LockObject)
      {
        this.hdaAdviseList.Clear();
      }
      this.CacheReset();
      this.euReset();
      this.TimeDiffLastUpdate = DateTime.MinValue;
      SequentialCommErrorCount = 0;
    }

    /// <summary>
    /// Reads archive rows into req.Data and returns an HRESULT such as isGood or unableToDo. Advise
    /// requests are also passed here, through their HDAReadRawRequest base.
    /// </summary>
    protected abstract int ProcessReadArchiveRequest(HDAReadRawRequest req);
    /// <summary>
    /// Called from TimeQuantum only when neither HDA processor did any work.
    /// </summary>
    protected abstract void CacheMaintenance();
    protected abstract void CacheReset();
    protected abstract void euReset();

  } //class Counter

  /// <summary>
  /// Adds three device-specific hooks and implements none of Counter's abstract members.
  /// </summary>
  public abstract class Counter4 : Counter
  {
    public Counter4(Config.CCounter cfgNode)
      : base(cfgNode)
    { }
		internal abstract DateTime GetCurrentDateTime();
		internal abstract string getTranslatedEU(string euValue);
		internal abstract void checkReadEU();
  } //class Counter4
} //namespace
