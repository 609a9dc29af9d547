/*
 * Groups historical advise requests into one batch and delivers their new points through
 * DataServer.Instance.hda_DataChangeCallback. A callback fires when a request completes with at
 * least one point, or when updateTimer elapses. Each callback runs under the inherited batch lock.
 * A callback that succeeds restarts the timer; one that throws cancels the batch.
 */
using System;
using System.Collections.Generic;

namespace Galsanor.Core.Runtime
{
	public class AdviseBatch : IORequestBatch
	{
		private TimeSpan updateInterval;
		public TimeSpan UpdateInterval
		{
			get { return updateInterval; }
		}

		private System.Timers.Timer updateTimer;
		private DateTime lastCallbackTime;

		/// <summary>
		/// Таймер отсчитывает интервал обновления клиента: по нему клиент получает обратный вызов
		/// и тогда, когда новых точек нет; после каждого обратного вызова отсчет начинается заново.
		/// </summary>
		public AdviseBatch(IORequest[] requests, int cltInstanceID, int cltTransactionID, TimeSpan updateInterval)
			: base(requests, cltInstanceID, cltTransactionID)
		{
			this.updateInterval = updateInterval;
			updateTimer = new System.Timers.Timer(updateInterval.TotalMilliseconds) { AutoReset = false };
			updateTimer.Elapsed += updateTimer_Elapsed;
			if (requests.Length > 0)
				updateTimer.Start();
		}
		private void doCallback(bool calledByTimer)
		{
			lock (lockObject)
			{
				int result = 0;
				Galsanor.Meters.HistoricalSeries[] callbackSeries = new Galsanor.Meters.HistoricalSeries[Count];
				int[] callbackErrors = new int[Count];

				for (int i = 0; i < Count; i++)
				{
					if (!(requests[i] is HDAReadRawRequest))
					{
						throw new Exception("internal error");
					}
					else
					{
						HDAAdviseRawRequest req = (HDAAdviseRawRequest)requests[i];
						// Completed requests are flushed, which moves their points out. Pending
						// ones get an empty series with code 0x40041002, so the client receives
						// one entry per request in batch order.
						if (req.Completed)
							req.Flush(out callbackSeries[i], out callbackErrors[i]);
						else
						{
							callbackSeries[i] = new Galsanor.Meters.HistoricalSeries();
							callbackSeries[i].ClientHandle = req.ClientHandle;
							callbackSeries[i].Data = new List<Meters.VQT>();
							callbackErrors[i] = HRESULTS.OPC_S_NODATA;
						}
					}
				}

				if (!cancelled)
					try
					{
						DataServer.Instance.hda_DataChangeCallback(cltInstanceID,
							transactionID, result, callbackSeries, callbackErrors);
						updateTimer.Start();
					}
					catch (Exception)
					{
						this.Cancel();
					}
			}
		}

		private void updateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			doCallback(true);
		}

		public override void Cancel()
		{
			lock (lockObject)
			{
				// Stopping and disposing happen under the same lock as doCallback, so a running
				// callback finishes before the timer goes away.
				updateTimer.Stop();
				updateTimer.Dispose();
			}
			base.Cancel();
		}

		public override void OnRequestComplete(IORequest sender)
		{
			if (((HDAAdviseRawRequest)sender).Data.Count > 0)
				doCallback(false);
		}
	}
}
