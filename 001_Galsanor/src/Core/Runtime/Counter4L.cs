/*
 * Runtime model of a Galsanor4L meter on a Bus4: it builds one archive object per channel and OPC
 * archive type, routes archive read requests to them, and reads the clock, two identifiers and
 * unit settings straight from device RAM or FLASH. Addresses and decoding depend on which shared
 * meter instance Meter is, compared by reference. Unit translations are cached in euDictionary
 * until euReset clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsanor.Config;
using Galsanor.Meters;

namespace Galsanor.Core.Runtime
{
	using CArchiveType = Galsanor.Meters.ArchiveType;




	public sealed class Counter4L : Counter4
	{
		/// <summary>
		/// Archive key; as a struct it compares by both channel and type, so equal pairs find the
		/// same archive.
		/// </summary>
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

		/// <summary>
		/// Page size for the SPG741 unit read: a FLASH address splits into a page (address / 64)
		/// and an offset (address % 64).
		/// </summary>
		public const int MAX_RAM_REQUEST_LENGTH = 64;
		/// <summary>
		/// Channel id that stands for channel 2 of SPT942 models 4 and 6 when archives are stored
		/// and looked up.
		/// </summary>
		private const int SPT942_MOD46_TV2_CHID = 102;

		#region StateVars
		private Dictionary<string, string> euDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<ArchiveIdent, Archive4> ArchiveDict;

		//
		// helper fields
		//
		public byte? SP;
		internal DateTime LastIOTime;
		internal bool Selected;
		#endregion

		#region ctor, init
		public Counter4L(CCounter4L cfgNode)
		  : base(cfgNode)
		{
			if (!(this.Meter is Galsanor.Meters.Galsanor4L))
				throw new Exception("cannot create instance of unsupported type");
			LastIOTime = DateTime.MinValue;
			Selected = false;
			CreateArchiveObjects();
		}


		#endregion

		protected override void euReset()
		{
			euDictionary.Clear();
		}

		internal override string getTranslatedEU(string euValue)
		{
			// Unknown placeholders pass through unchanged, and so do all placeholders before
			// checkReadEU has run.
			if (euDictionary.ContainsKey(euValue))
			{
				return euDictionary[euValue];
			}
			return euValue;
		}

		protected override void CacheReset()
		{
			foreach (var a in ArchiveDict.Values)
			{
				a.Reset();
			}
		}

		internal void read741sp()
		{
			// Reads a serialnumber-sized value at FLASH address 512 and keeps it as a byte in SP;
			// a value that cannot convert to a byte throws.
			var b = ((Bus4)OwnerBus).ReadFLASHBytes(this, 512, Galsanor4L.SizeOf(Galsanor4L.BinaryType.serialnumber));
			SP = Convert.ToByte(Galsanor4L.GetValue(Galsanor4L.BinaryType.serialnumber, b, 0));
		}

		protected override void CacheMaintenance()
		{
			return;
		}


		private object getNS(Archive4 a, byte[] buffer, int offset)
		{
			return Galsanor4L.GetValue(Galsanor4L.BinaryType.ServiceArchiveType, buffer, offset);
		}

		private object getIZM(Archive4 a, byte[] buffer, int offset)
		{
			return Galsanor4L.GetValue(Galsanor4L.BinaryType.modification, buffer, offset);
		}

		/// <summary>
		/// The day-archive field layout is collected first and handed to every interval archive.
		/// Decade archives are skipped. Interval channels 0 and 1 use the primary addresses,
		/// channel 2 uses the second set, and any other channel throws. A repeated channel and type
		/// throws from Dictionary.Add.
		/// </summary>
		private void CreateArchiveObjects()
		{
			var srcArchiveDefs = Meter.Archives.Cast<ArchiveDef4L>().ToArray();
			ArchiveDict = new Dictionary<ArchiveIdent, Archive4>();

			// предварительно подготавливаем схему для архива СПТ9хх, так как требуется прочитать его из прибора.
			var indexListSPT9xx = new List<Galsanor4L.SyncRecordField>();
			var archiveDefDaySPT9xx = srcArchiveDefs.FirstOrDefault(x => x.ArchiveType == CArchiveType.Day);
			foreach (ArchiveFieldDef4L item in Meter.ArchiveFields.Where(x => x.ArchiveType == CArchiveType.Day))
			{
				indexListSPT9xx.Add(new Galsanor4L.SyncRecordField {offset = item.FieldOffset, binType = item.InternalType});
			}

			foreach (var arch in srcArchiveDefs)
			{
				if (arch.ArchiveType == CArchiveType.Decade)
				{
					continue;
				}
				OpcArchiveType opcArchive = ReferenceConfig.ConvertArchiveType(arch.ArchiveType);

				Archive4 a = null;
				for (int channel = arch.ChannelDef.Start; channel < arch.ChannelDef.Start + arch.ChannelDef.Count; channel++)
				{
					if (arch.ArchiveType.IsIntervalArchive)
					{
						if (arch.poorMans942)
						{
							// poorMans942 definitions use the second address set and are stored
							// under SPT942_MOD46_TV2_CHID instead of the loop channel.
							a = new SyncArchive4(this, opcArchive, arch.IndexAddr2.Value, arch.HeadersAddr2.Value, arch.RecordsAddr2.Value, arch.Capacity, arch.RecordSize, indexListSPT9xx.ToArray());
							channel = SPT942_MOD46_TV2_CHID;
						}
						else if (channel == 0 || channel == 1)
						{
							a = new SyncArchive4(this, opcArchive, arch.IndexAddr, arch.HeadersAddr.Value, arch.RecordsAddr, arch.Capacity, arch.RecordSize, indexListSPT9xx.ToArray());
						}
						else if (channel == 2)
						{
							a = new SyncArchive4(this, opcArchive, arch.IndexAddr2.Value, arch.HeadersAddr2.Value, arch.RecordsAddr2.Value, arch.Capacity, arch.RecordSize, indexListSPT9xx.ToArray());
						}
						else
						{
							throw new Exception("Counter4L:incorrect channel");
						}
					}
					else if (arch.ArchiveType.IsServiceArchive)
					{
						// The error-log archive decodes records with getNS (ServiceArchiveType);
						// other service archives use getIZM (modification).
						GetObjectDelegate gettr = opcArchive == OpcArchiveType.async_error_log ? new GetObjectDelegate(getNS) : new GetObjectDelegate(getIZM);
						a = new AsyncArchive4(this, arch.IndexAddr, arch.RecordsAddr, arch.RecordSize, gettr);
					}
					ArchiveDict.Add(new ArchiveIdent(channel, opcArchive), a);
				}
			}
		}

		protected override int ProcessReadArchiveRequest(HDAReadRawRequest req)
		{
			if (ArchiveDict == null)
			{
				CreateArchiveObjects();
			}

			var archId = new ArchiveIdent(req.Item.Channel, req.Item.ArchiveType);
			if (ReferenceEquals(Meter, Meter.SPT942))
			{
				if (String.IsNullOrEmpty(Model))
				{
					throw new Exception("не определена модель СПТ942");
				}
				// SPT942 needs a known Model. Models 4 and 6 have no channel 1, so such a request
				// ends at once with empty data, 100 % progress and a good result. Channel 2 of
				// these models is mapped to SPT942_MOD46_TV2_CHID.
				if (Model == "4" || Model == "6")
				{
					if (req.Item.Channel == 1)
					{
						// no channel is possible on device
						req.Data.Clear(); // empty it
						req.OnProgress(100.0);
						return isGood;
					}
					if (req.Item.Channel == 2)
					{
						archId = new ArchiveIdent(SPT942_MOD46_TV2_CHID, req.Item.ArchiveType);
					}
				}
			}
			Archive4 a;
			if (!ArchiveDict.TryGetValue(archId, out a))
			{
				return unableToDo;
			}
			return a.ProcessRequest(req);
		}

		/// <summary>
		/// Reads six RAM bytes as year counted from 2000, month, day, hour, minute and second,
		/// taken as local time; a byte out of range makes the DateTime constructor throw.
		/// </summary>
		internal override DateTime GetCurrentDateTime()
		{
			int address;
			if (ReferenceEquals(Meter, Meter.SPT941))
			{
				address = 100;
			}
			else
			{
				address = 243;
			}

			var b = ((Bus4)OwnerBus).ReadRAM(this, address, 6);
			return new DateTime(2000 + b[0], b[1], b[2], b[3], b[4], b[5], DateTimeKind.Local);
		}

		/// <summary>
		/// SPT941 returns fixed values. Other supported models read two consecutive
		/// serialnumber-sized fields from a model-specific FLASH address: the first gives s_rd and
		/// the second s_rh.
		/// </summary>
		internal override void internalGetRDRH(out string s_rd, out string s_rh)
		{
			int address = 0;
			if (ReferenceEquals(Meter, Meter.SPT941))
			{
				s_rd = "01";
				s_rh = "00";
				return;
			}
			else if (ReferenceEquals(Meter, Meter.SPG741))
			{
				address = 736;
			}
			else if (ReferenceEquals(Meter, Meter.SPT941_10))
			{
				address = 576;
			}
			else if (ReferenceEquals(Meter, Meter.SPT942))
			{
				address = 592;
			}
			else if (ReferenceEquals(Meter, Meter.SPT943))
			{
				address = 560;
			}
			else
			{
				throw new Exception("прибор не поддерживается");
			}

			var b = ((Bus4)OwnerBus).ReadFLASHBytes(this, address, Galsanor4L.SizeOf(Galsanor4L.BinaryType.serialnumber) * 2);
			s_rd = (string)Galsanor4L.GetValue(Galsanor4L.BinaryType.serialnumber, b, 0);
			s_rh = (string)Galsanor4L.GetValue(Galsanor4L.BinaryType.serialnumber, b, Galsanor4L.SizeOf(Galsanor4L.BinaryType.serialnumber));
		}

		internal override void checkReadEU()
		{
			// A filled dictionary means units are already loaded; euReset forces a reload.
			if (euDictionary.Count != 0)
			{
				return;
			}
			if (ReferenceEquals(Meter, Meter.SPT942) || ReferenceEquals(Meter, Meter.SPT943) || ReferenceEquals(Meter, Meter.SPT941_10))
			{
				// Reads the unit code at the FLASH address of this counter's .ОБЩ.ЕИ config item.
				var pi = (CItem4L)ReferenceConfig.Items[cfgNode.KeyPath + ".ОБЩ.ЕИ"];
				var b = ((Bus4)OwnerBus).ReadFLASHBytes(this, pi.pAddress.Value, Galsanor4L.SizeOf(pi.internalDataType));
				string s = Galsanor4L.GetValue(pi.internalDataType, b, 0).ToString();
				switch (s)
				{
					// Code 0 and any unknown code give kg/cm2 and Gcal; 1 gives MPa and GJ; 2
					// gives bar and MWh.
					case "0":
					default:
						euDictionary.Add("[P]", "кг/см2");
						euDictionary.Add("[Q]", "Гкал");
						break;
					case "1":
						euDictionary.Add("[P]", "МПа");
						euDictionary.Add("[Q]", "ГДж");
						break;
					case "2":
						euDictionary.Add("[P]", "бар");
						euDictionary.Add("[Q]", "MWh");
						break;
				}
				return;
			}
			else if (ReferenceEquals(Meter, Meter.SPG741))
			{
				var keys = new[] { "[dP1]", "[dP2]", "[dP3]", "[P1]", "[P2]", "[P3]", "[P4]", "[Pб]" };
				var pis = new CItem4L[keys.Length];
				// Each page is fetched once and shared by all keys on it; for example, address 130
				// gives page 2 and offset 2.
				Dictionary<int, byte[]> pages = new Dictionary<int, byte[]>();
				for (int i = 0; i < keys.Length; i++)
				{
					pis[i] = (CItem4L)ReferenceConfig.Items[cfgNode.KeyPath + ".ОБЩ." + keys[i]];
					int pageNo = pis[i].pAddress.Value / Counter4L.MAX_RAM_REQUEST_LENGTH;
					if (!pages.ContainsKey(pageNo))
					{
						pages.Add(pageNo, ((Bus4)OwnerBus).ReadFlashPages(this, pageNo, 1));
					}
				}
				for (int i = 0; i < pis.Length; i++)
				{
					CItem4L pi = pis[i];
					int pageNo = pi.pAddress.Value / Counter4L.MAX_RAM_REQUEST_LENGTH;
					int byteOffset = pi.pAddress.Value % Counter4L.MAX_RAM_REQUEST_LENGTH;
					// Only the low two bits of the stored byte select the pressure unit.
					string euName= Galsanor4.getGasPressureUnits(Convert.ToByte(Galsanor4L.GetValue(pi.internalDataType, pages[pageNo], byteOffset)) & 0x3);
					euDictionary.Add(keys[i], euName);
				}
				return;
			}
			else if (ReferenceEquals(Meter, Meter.SPT941))
			{
				// есть два варианта
				// определять жсоновским обработчиком и генерировать сообщение с EU
				// определять из идентификатора, как сейчас, и делать это поближе к устройству.
				byte[] idb = ((Bus4)OwnerBus).getMeterSelfIdent(this);
				byte confByte = idb[2];
				// When bit 3 of the third self-ident byte is set, the units are MPa and GJ;
				// otherwise they are kg/cm2 and Gcal.
				if ((confByte & 0x8) > 0)
				{
					euDictionary.Add("[P]", "МПа");
					euDictionary.Add("[Q]", "ГДж");
					return;
				}
				else
				{
					euDictionary.Add("[P]", "кг/см2");
					euDictionary.Add("[Q]", "Гкал");
					return;
				}
			}
			throw new NotImplementedException("прибор не поддерживается");
		}

	}



}
