using System;
using System.Collections.Generic;
using Galsanor.Config;
using Galsanor.Meters;

namespace Galsanor.Core.Runtime
{
	/// <summary>
	/// Прибор семейства 6 (шина СПСеть). Архив читается через Bus6 по частям, часть за квант шины;
	/// состояние чтения - hda_rr_state6 в req.Tag. Архив значений тега - окнами времени
	/// (Bus6.ReadArchive, окно не больше MaxWindow интервалов архива; на полный ответ прибора окно
	/// вдвое меньше), следующее окно - от соседней записи за окном, о которой сообщил прибор.
	/// Архив записей целиком (асинхронный или тег-массив) - по записи, от поздних к ранним
	/// (Bus6.ReadRowsArchive), названия полей записи - из дескриптора архива. Точки в req.Data: при
	/// чтении в будущее - по возрастанию времени, в прошлое - по убыванию.
	/// </summary>
	public class Counter6 : Counter
	{
		private const int pending = unchecked((int)0xC0040205);

		public Counter6(CCounter6 cfgNode)
			: base(cfgNode)
		{
		}

		private Bus6 bus
		{
			get { return (Bus6)OwnerBus; }
		}

		internal override void internalGetRDRH(out string RD, out string RH)
		{
			bus.Read_RD_RH(this, out RD, out RH);
		}

		protected override void CacheMaintenance()
		{
		}

		protected override void CacheReset()
		{
		}

		protected override void euReset()
		{
		}

		protected override int ProcessReadArchiveRequest(HDAReadRawRequest req)
		{
			bool toPast = req.ReadDirection == ReadDir.ToPast;
			bool rows = req.Item.IsAsyncArchive || req.Item.DataType.IsArray;
			// дальняя граница чтения; без конца запроса в будущее - текущее время прибора
			DateTime bound = (toPast || req.StopTime != DateTime.MinValue) ? req.StopTime : CurrentDeviceTime;
			hda_rr_state6 state = req.Tag as hda_rr_state6;
			if (state == null)
			{
				if (rows && req.Item.ArrayElementsNames.Length == 0)
				{
					req.Item.ArrayElementsNames = bus.ReadRowsArchiveDescriptor(req.Item)
						.Split(new[] { '\t', '\f' }, StringSplitOptions.RemoveEmptyEntries);
				}
				state = new hda_rr_state6();
				state.MaxWindow = state.Window = Bus6.MAX_SYNC_RECORDS;
				// записи читаются от поздних к ранним
				state.timeTag = (rows && !toPast) ? bound : req.InitialTime;
				req.Tag = state;
			}
			bool done = rows ? readRow(req, state, toPast ? bound : req.InitialTime)
				: readWindow(req, state, toPast, bound);
			if (!done)
			{
				if (bound != DateTime.MinValue && bound != req.InitialTime)
				{
					DateTime first = (rows && !toPast) ? bound : req.InitialTime;
					DateTime last = (rows && !toPast) ? req.InitialTime : bound;
					req.OnProgress(100D * (state.timeTag - first).Ticks / (last - first).Ticks);
				}
				return pending;
			}
			if (rows && !toPast)
			{
				req.Data.Reverse();
			}
			if (req.NumValues > 0 && req.Data.Count > req.NumValues)
			{
				req.Data.RemoveRange(req.NumValues, req.Data.Count - req.NumValues);
			}
			req.OnProgress(100D);
			return isGood;
		}

		/// <summary>
		/// Запись на время state.timeTag или ближайшая раньше; true - больше читать нечего.
		/// </summary>
		private bool readRow(HDAReadRawRequest req, hda_rr_state6 state, DateTime earliest)
		{
			DateTime recTime, prevPtr;
			VQT rec = bus.ReadRowsArchive(req.Item, state.timeTag, out recTime, out prevPtr);
			if (rec == null || recTime < earliest)
			{
				return true;
			}
			req.Data.Add(rec);
			state.timeTag = prevPtr;
			return prevPtr == DateTime.MinValue || prevPtr < earliest || prevPtr >= recTime
				|| (req.ReadDirection == ReadDir.ToPast && req.NumValues > 0 && req.Data.Count >= req.NumValues);
		}

		/// <summary>
		/// Окно архива от state.timeTag в сторону чтения, не дальше bound; true - больше читать нечего.
		/// </summary>
		private bool readWindow(HDAReadRawRequest req, hda_rr_state6 state, bool toPast, DateTime bound)
		{
			DateTime from = state.timeTag, to = state.timeTag;
			if (toPast)
			{
				from = Archive4M.AddInterval(to, req.Item.ArchiveType, -state.Window).AddSeconds(1);
				if (from < bound) from = bound;
			}
			else
			{
				to = Archive4M.AddInterval(from, req.Item.ArchiveType, state.Window).AddSeconds(-1);
				if (to > bound) to = bound;
			}
			if (from > to)
			{
				return true;
			}
			string eu;
			DateTime prev, next;
			bool full;
			List<VQT> values = bus.ReadArchive(req.Item, from, to, out eu, out prev, out next, out full);
			if (full && state.Window > 1)
			{
				// ответ мог не вместить все записи окна: то же окно вдвое меньше
				state.Window /= 2;
				return false;
			}
			state.Window = Math.Min(state.Window * 2, state.MaxWindow);
			if (!string.IsNullOrEmpty(eu))
			{
				req.Item.EU = eu;
			}
			if (toPast)
			{
				values.Reverse();
			}
			req.Data.AddRange(values);
			state.timeTag = toPast ? prev : next;
			return state.timeTag == DateTime.MinValue || (toPast ? state.timeTag < bound : state.timeTag > bound)
				|| (req.NumValues > 0 && req.Data.Count >= req.NumValues);
		}
	}
}
