using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using NLog;
using Galsanor.Core.Runtime;
using Galsanor.Comms.Protocols.M4;
using Galsanor.Config;

namespace Galsanor.Core.Runtime
{
	public class SyncRecordCache
	{
		private OpcArchiveType archiveType;

		// M4ArchiveRecord  - data available
		// DateTime - last interval without data (till record intrvl mark) 
		private SortedList<DateTime, Object> cache = new SortedList<DateTime, object>();

		public SyncRecordCache(OpcArchiveType aType)
		{            
			this.archiveType = aType;
		}

		private DateTime GetIntervalMark(OpcArchiveType aType, DateTime ts)
		{
			int year = ts.Year;
			int month = ts.Month;
			int day = ts.Day;
			int hour = ts.Hour;          

			switch (aType)
			{
				case OpcArchiveType.hour: return new DateTime(year, month, day, hour, 0, 0, ts.Kind);                
				case OpcArchiveType.day:
				case OpcArchiveType.control: return new DateTime(year, month, day, 0, 0, 0, ts.Kind);
				case OpcArchiveType.month: return new DateTime(year, month, 1, 0, 0, 0, ts.Kind);
				default: throw new NotSupportedException("archive type not supported");
			}
		}

		/// <summary>
		/// Добавляет в кэш новые интервалы, объединяя со существующими при надобности
		/// </summary>
		private void AddSpace(DateTime intvMark)
		{
			// search for an idx of first preceeding actual record (or the rightmost space, if exists)
			bool done = false;
			int pos = CacheBinarySearch(intvMark);
			if (pos != -1)
			{
				Object preRecOrLastPrecedingSpace = cache.Values[pos];

				// record for this interval already set. cehekc and exit
				if (preRecOrLastPrecedingSpace is M4ArchiveRecord)
				{
					M4ArchiveRecord prevRecord = preRecOrLastPrecedingSpace as M4ArchiveRecord;
					if (prevRecord.intervalMark == intvMark)
						throw new Exception("cache error: trying to overwrite data with an empty space");                    
				}
				else
				{
					DateTime curSpaceStart = cache.Keys[pos];
					DateTime curSpaceEnd = (DateTime)preRecOrLastPrecedingSpace;

					// intvMark already inside the space range
					if (intvMark >= curSpaceStart && intvMark <= curSpaceEnd)
						return;

					// prepend preceeding interval to the existing space
					curSpaceEnd = Archive4M.AddInterval(curSpaceEnd, archiveType, +1);
					if (intvMark == curSpaceEnd)
					{
						cache[cache.Keys[pos]] = curSpaceEnd;
						done = true;
					}
				}
			}

			// append to existing space to the right, if present
			if (pos < (cache.Count - 1) && (cache.Values[pos + 1] is DateTime))
			{
				DateTime rightmostSpaceStart = cache.Keys[pos + 1];
				// append following interval to the existing space
				rightmostSpaceStart = Archive4M.AddInterval(rightmostSpaceStart, archiveType, -1);
				if (intvMark == rightmostSpaceStart)
				{
					DateTime rSpEnd = (DateTime)cache.Values[pos + 1];
					cache.RemoveAt(pos + 1);
					cache.Add(rightmostSpaceStart, rSpEnd);

					// if we've attached the second space to the first one,
					// merge it together
					if (done && (DateTime)cache.Values[pos] >= rightmostSpaceStart)
					{                        
						cache[cache.Keys[pos]] = (DateTime)cache.Values[pos + 1];
						cache.RemoveAt(pos + 1);
					}
					return;
				}
			}

			// insert new empty space record if not done previously
			if (!done)
				cache.Add(intvMark, intvMark);
		}

		public void Add(DateTime start, M4ArchiveRecord[] records, DateTime next, DateTime currentDeviceTime)
		{
			DateTime intvMark = GetIntervalMark(archiveType, start);

			DateTime lastIntv;
			if (records.Length > 0)
				lastIntv = records[records.Length - 1].intervalMark;
			else if (next > DateTime.MinValue)
				lastIntv = Archive4M.AddInterval(GetIntervalMark(archiveType, next), archiveType, -1);
			else
				lastIntv = GetIntervalMark(archiveType, currentDeviceTime);

			int i = 0;
			for (; intvMark <= lastIntv; intvMark = Archive4M.AddInterval(intvMark, archiveType, 1))
			{
				M4ArchiveRecord currentRecord = (i < records.Length) ? records[i] : null;
				if (currentRecord != null && currentRecord.intervalMark == intvMark)
				{
					// the interval was cached as empty space (the current one, say): the space gives way to its record
					int pos = CacheBinarySearch(intvMark);
					if (pos != -1 && cache.Values[pos] is DateTime && (DateTime)cache.Values[pos] >= intvMark)
					{
						DateTime spaceStart = cache.Keys[pos], spaceEnd = (DateTime)cache.Values[pos];
						cache.RemoveAt(pos);
						if (spaceStart < intvMark) cache.Add(spaceStart, Archive4M.AddInterval(intvMark, archiveType, -1));
						if (spaceEnd > intvMark) cache.Add(Archive4M.AddInterval(intvMark, archiveType, 1), spaceEnd);
					}
					if (!this.cache.ContainsKey(intvMark))
						this.cache.Add(currentRecord.intervalMark, currentRecord);
					i++;
				}
				else
					this.AddSpace(intvMark);
			}
		}       

		/// <summary>
		/// Returns index of the record with equal int mark ot closest preceeding one (even deprecated) or '-1' if not found.
		/// Returns index of the biggest preceeding empty interval, if its in range. 
		/// </summary>               
		private int CacheBinarySearch(DateTime t)
		{
			if (this.cache.Count == 0) return -1;
			int min = 0, max = this.cache.Count; // [min, max)
			while (max - min > 1)
			{
				int center = (min + max) / 2;
				if (this.cache.Keys[center] == t) return center;
				if (t < this.cache.Keys[center])
				{
					max = center;
				}
				else min = center;
			}

			return (t < this.cache.Keys[min]) ? -1 : min;
		}

		public Boolean Read(ref DateTime sStart, ref DateTime sEnd, Int32 numValues, out M4ArchiveRecord[] records)
		{
			if (sStart == DateTime.MinValue)
				throw new Exception("start should be supplied");

			List<M4ArchiveRecord> vals = new List<M4ArchiveRecord>();
			DateTime intvMark = GetIntervalMark(archiveType, sStart);

			bool readToEnd = false;
			if (this.cache.Count > 0)
			{
				Object recOrLastSpaceInt = cache.Values[cache.Count - 1];
				DateTime cacheLastInt = recOrLastSpaceInt is M4ArchiveRecord ? (recOrLastSpaceInt as M4ArchiveRecord).intervalMark : (DateTime)recOrLastSpaceInt;

				if (intvMark < cache.Keys[0])
				{
					records = new M4ArchiveRecord[0];
					sEnd = Archive4M.AddInterval(cache.Keys[0], this.archiveType, -1);
					return false;
				}
				else if (intvMark > cacheLastInt)
				{
					readToEnd = true;
				}
				else
				{
					for (int i = CacheBinarySearch(intvMark); i < this.cache.Count; i++)
					{
						intvMark = cache.Keys[i];

						// read to overrun -by internal start mark
						if (intvMark > sStart)
						{
							// besides record not found check if interval above can be used
							sEnd = Archive4M.AddInterval(intvMark, this.archiveType, -1);
							break;
						}

						object rOrSpace = cache.Values[i];
						if (rOrSpace is M4ArchiveRecord)
						{
							M4ArchiveRecord rec = rOrSpace as M4ArchiveRecord;
							if (rec.dt >= sStart && (rec.dt <= sEnd || sEnd == DateTime.MinValue))
								vals.Add(rec);
						}
						else // space record
						{
							intvMark = (DateTime)cache.Values[i];// merged spaces                            
						}

						// got enough
						if ((numValues > 0 && vals.Count >= numValues) || (sEnd > DateTime.MinValue && intvMark >= sEnd))
							break;

						// check if this is the end of cache
						if (i == this.cache.Count - 1)
						{
							readToEnd = true;
						}

						sStart = Archive4M.AddInterval(intvMark, this.archiveType, 1);
					}
				}
			}
			else
			{
				readToEnd = false;
			}

			records = vals.ToArray();
			if (records.Length > 0)
				sStart = Archive4M.AddInterval(records[records.Length - 1].intervalMark, this.archiveType, 1);

			return readToEnd;
		}

		internal void Clear()
		{
			this.cache.Clear();
		}
	}
}
