/*
 * Runtime model of a Galsanor4M meter on a Bus4: it keeps one archive object per channel and OPC
 * archive type, routes archive read requests to them, and reads the clock, two identifiers and
 * unit settings as numbered tags through ReadTagsM4. Unit translations are cached in euDict, which
 * euReset sets back to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsanor.Config;
using Galsanor.Meters;

namespace Galsanor.Core.Runtime
{
	public class Counter4M : Counter4
	{
		public static int MAX_TAGS_AT_ONCE = 24;
		public struct ArchiveIdent
		{
			public readonly int Channel;
			public readonly OpcArchiveType Type;

			public ArchiveIdent(int channel, OpcArchiveType type)
			{
				Channel = channel;
				Type = type;
			}
		}

		public ushort ArchiveFolder
		{
			get
			{
				return ((CCounter4M)cfgNode).ArchiveFolder;
			}
		}
		//
		// Timestamps
		// 
		internal DateTime LastIOTime;
		internal bool Selected;
		private Dictionary<string, string> euDict;

		protected override void CacheReset()
		{
			foreach (var a in ArchiveDict.Values)
			{
				a.Reset();
			}
		}

		/// <summary>
		/// Lets each archive decide through CheckReset whether its cache must be dropped.
		/// </summary>
		protected override void CacheMaintenance()
		{
			foreach (var a in ArchiveDict.Values)
			{
				a.CheckReset();
			}
		}


		/// <summary>
		/// Keyed by channel and OPC archive type; the constructor fills it once through
		/// CreateArchiveObjects.
		/// </summary>
		private Dictionary<ArchiveIdent, Archive4M> ArchiveDict;


		/// <summary>
		/// Creates one interval or service archive object for each channel of every archive
		/// definition; a repeated channel and type throws from Dictionary.Add.
		/// </summary>
		private void CreateArchiveObjects()
		{
			var srcArchiveDefs = Meter.Archives.Cast<ArchiveDef4M>().ToArray();
			ArchiveDict = new Dictionary<ArchiveIdent, Archive4M>();

			foreach (var arch in srcArchiveDefs)
			{
				OpcArchiveType opcArchive = ReferenceConfig.ConvertArchiveType(arch.ArchiveType);
				Archive4M a = null;
				for (int channel = arch.ChannelDef.Start; channel < arch.ChannelDef.Start + arch.ChannelDef.Count; channel++)
				{
					if (arch.ArchiveType.IsIntervalArchive)
					{
						a = new SyncArchive4M(this, opcArchive);
					}
					else if (arch.ArchiveType.IsServiceArchive)
					{
						a = new AsyncArchive4M(this, opcArchive);
					}
					ArchiveDict.Add(new ArchiveIdent(channel, opcArchive), a);
				}
			}
		}

		public Counter4M(CCounter4M configItem)
		  : base(configItem)
		{
			LastIOTime = DateTime.MinValue;
			Selected = false;
			CreateArchiveObjects();
		}


		protected override int ProcessReadArchiveRequest(HDAReadRawRequest req)
		{
			var archId = new ArchiveIdent(req.Item.Channel, req.Item.ArchiveType);
			Archive4M a;
			if (!ArchiveDict.TryGetValue(archId, out a))
			{
				return unableToDo;
			}
			return a.ProcessRequest(req);
		}


		internal override DateTime GetCurrentDateTime()
		{
			// LGK410 uses the host clock. Other models read tags 1024 and 1025 on channel 0 and
			// pass the value of 1025 first to CombineDateTime.
			if (ReferenceEquals(Meter, Meter.LGK410))
			{
				return DateTime.Now;
			}
			var tagI = new int[2];
			var tagO = new[] { 1024, 1025 };
			var vals = (((Bus4)OwnerBus)).ReadTagsM4(this, tagI, tagO);
			return Galsanor4.CombineDateTime(vals[1].ToString(), vals[0].ToString());
		}

		internal override void internalGetRDRH(out string s_rd, out string s_rh)
		{
			// All ordinals are read on channel 0; the pair of ordinals for s_rd and s_rh depends
			// on the model.
			var tagI = new int[2];
			int[] tagO;
			if (ReferenceEquals(Meter, Meter.SPG742) ||
				ReferenceEquals(Meter, Meter.SPT941_20) ||
				ReferenceEquals(Meter, Meter.SPT940) ||
				ReferenceEquals(Meter, Meter.SPG740))
			{
				tagO = new[] { 6, 7 };
			}
			else if (ReferenceEquals(Meter, Meter.SPT943rev3))
			{
				tagO = new[] { 3, 4 };
			}
			else if (ReferenceEquals(Meter, Meter.SPT944))
			{
				tagO = new[] { 10, 11 };
			}
			else if (ReferenceEquals(Meter, Meter.LGK410))
			{
				s_rd = "01";
				s_rh = "00";
				return;
			}
			else
			{
				throw new NotImplementedException("unsupported device");
			}

			var vals = (((Bus4)OwnerBus)).ReadTagsM4(this, tagI, tagO);
			s_rd = vals[0].ToString();
			s_rh = vals[1].ToString();
		}


		protected override void euReset()
		{
			euDict = null;
		}

		internal override string getTranslatedEU(string euValue)
		{
			return Galsanor4.getEU(euDict, euValue);
		}

		internal override void checkReadEU()
		{
			// Null means not loaded. If the meter lists no EU tags, euDict stays null and the
			// lookup repeats on every call.
			if (euDict == null)
			{

				List<int> tagIs = new List<int>();
				List<int> tagOs = new List<int>();
				DataTag[] euTags;
				if (((Meter)(Meter as Galsanor4M)).GetWellKnownTags().TryGetValue(ImportantTag.EU, out euTags))
				{
					foreach (var tag in euTags)
					{
						// Channel numbers and ordinals are kept in parallel lists, so vals[n]
						// belongs to euTags[n].
						tagIs.Add(tag.Channel.No);
						tagOs.Add(tag.Ordinal);
					}
					var vals = (((Bus4)OwnerBus)).ReadTagsM4(this, tagIs.ToArray(), tagOs.ToArray());
					for (int n = 0; n < euTags.Length; n++)
					{
						euTags[n].Value = vals[n];
						euTags[n].TimeStamp = DateTime.Now;
					}
					euDict = ((Galsanor4)Meter).BuildEUDict(euTags);
				}
			}
		}
	}
}
