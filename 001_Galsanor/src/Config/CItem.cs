/*
 * Defines tag nodes, either a live device parameter or an archive, built from a definition object
 * of the reference configuration. Apart from the CNode properties Name and Comment, every
 * browsable property has a private setter. CConfig's storedProperties therefore skips these
 * values, and a loaded tag gets them by copying its reference node. CItem supplies the common
 * fields and finds its owning meter and channel by walking up Parent. CItem4 adds per-field arrays
 * for archive records, CItem4L copies memory-address details from a 4L definition, and CItem6
 * separates the parameter address (Key) from its device name.
 */
using System;
using System.ComponentModel;
using Galsanor.Meters;
using Galsanor.Utils;

namespace Galsanor.Config
{
	/// <summary>
	/// Тег: параметр прибора (DA) или архив (HDA, ArchiveType задан). Все, кроме имени и комментария,
	/// берется из определения (itemDef) справочной конфигурации.
	/// </summary>
	public class CItem : CNode
	{
		protected const string ItemCategory = "Тег";

		/// <summary>
		/// The name argument becomes Key through the base constructor, so for these tags Key and
		/// the initial Name are the same string.
		/// </summary>
		public CItem(CNode parent, object itemDef, string name, OpcArchiveType archiveType, string description, OPCAccess access,
			Type dataType, string units, int updateRate, string displayFormat, TagKind kind, string descriptionEx)
			: base(parent, name, description)
		{
			this.itemDef = itemDef;
			ArchiveType = archiveType;
			accessRights = access;
			DataType = dataType;
			defaultEU = units;
			ScanRate = updateRate;
			DisplayFormat = displayFormat;
			FuncGroup = kind;
			// A null extended description becomes an empty comment.
			Comment = descriptionEx ?? "";
			var tag = itemDef as TagDef;
			// TagDef is tested first, then ArchiveFieldDef6, then ArchiveDef6; any other
			// definition, or null, gives 0.
			Ordinal = tag != null ? tag.Ordinal : itemDef is ArchiveFieldDef6 ? ((ArchiveFieldDef6)itemDef).Ordinal
				: itemDef is ArchiveDef6 ? ((ArchiveDef6)itemDef).Ordinal : 0;
		}

		public override NodeType NodeType
		{
			get { return NodeType.Item; }
		}

		public override string BitmapName
		{
			get { return IsArchive ? "archive" : "tag"; }
		}

		/// <summary> определение тега в Galsanor.Meters </summary>
		[Browsable(false)]
		public object itemDef { get; private set; }

		[Category(ItemCategory), DisplayName("тип данных")]
		public Type DataType { get; private set; }

		/// <summary> период обновления, с </summary>
		[Category(ItemCategory), DisplayName("период обновления, с")]
		public int ScanRate { get; private set; }

		[Browsable(false)]
		public TimeSpan UpdateInterval
		{
			// ScanRate is whole seconds, so 0 gives TimeSpan.Zero and 60 gives one minute.
			get { return TimeSpan.FromSeconds(ScanRate); }
		}

		[Category(ItemCategory), DisplayName("архив"), TypeConverter(typeof(EnumTypeConverter))]
		public OpcArchiveType ArchiveType { get; private set; }

		[Browsable(false)]
		public bool IsArchive
		{
			// undefined marks a live parameter; every other value is an archive.
			get { return ArchiveType != OpcArchiveType.undefined; }
		}

		[Browsable(false)]
		public bool IsAsyncArchive
		{
			get
			{
				// Four archive types count as asynchronous; all other archives, and non-archives,
				// give false.
				return ArchiveType == OpcArchiveType.async_error_log || ArchiveType == OpcArchiveType.async_param_chg
					|| ArchiveType == OpcArchiveType.async_power_brk || ArchiveType == OpcArchiveType.async_shift;
			}
		}

		[Category(ItemCategory), DisplayName("доступ")]
		public OPCAccess accessRights { get; private set; }

		[Category(ItemCategory), DisplayName("единицы")]
		public string defaultEU { get; private set; }

		[Category(ItemCategory), DisplayName("формат")]
		public string DisplayFormat { get; private set; }

		[Category(ItemCategory), DisplayName("группа"), TypeConverter(typeof(EnumTypeConverter))]
		public TagKind FuncGroup { get; private set; }

		/// <summary> номер параметра в протоколе прибора </summary>
		[Category(ItemCategory), DisplayName("номер параметра")]
		public int Ordinal { get; private set; }

		/// <summary> прибор, которому принадлежит тег (null у тега шины) </summary>
		[Browsable(false)]
		public CCounter Counter
		{
			get
			{
				// Walks up through channels and containers; gives null when no ancestor is a
				// CCounter.
				CNode n = Parent;
				while (n != null && !(n is CCounter))
					n = n.Parent;
				return n as CCounter;
			}
		}

		/// <summary> номер экземпляра канала тега (CChannel.Index) </summary>
		[Category(ItemCategory), DisplayName("канал")]
		public int Channel
		{
			get
			{
				CNode n = Parent;
				while (n != null && !(n is CChannel))
					n = n.Parent;
				// 0 is returned both when there is no channel ancestor and when the nearest
				// channel is the system-wide one with Index 0.
				return n == null ? 0 : ((CChannel)n).Index;
			}
		}
	}

	/// <summary>
	/// Тег прибора семейства 4L или 4M. Тег архива целиком несет описание полей записи (Array*).
	/// </summary>
	public abstract class CItem4 : CItem
	{
		protected CItem4(CNode parent, object itemDef, string name, OpcArchiveType archiveType, string description, OPCAccess access,
			Type dataType, string units, int updateRate, string displayFormat, TagKind kind, string descriptionEx)
			: this(parent, itemDef, name, archiveType, description, access, dataType, units, updateRate, displayFormat, kind, descriptionEx,
				new string[0], new string[0], new int[0], new string[0])
		{
		}

		protected CItem4(CNode parent, object itemDef, string name, OpcArchiveType archiveType, string description, OPCAccess access,
			Type dataType, string units, int updateRate, string displayFormat, TagKind kind, string descriptionEx,
			string[] arrayTypes, string[] arrayNames, int[] arrayOrdinals, string[] arrayEUs)
			: base(parent, itemDef, name, archiveType, description, access, dataType, units, updateRate, displayFormat, kind, descriptionEx)
		{
			// The arrays are kept by reference, and Clone copies only ArrayEUs, so copies share
			// ArrayTypes, ArrayNames and ArrayOrdinals with the reference tag.
			ArrayTypes = arrayTypes;
			ArrayNames = arrayNames;
			ArrayOrdinals = arrayOrdinals;
			ArrayEUs = arrayEUs;
		}

		[Browsable(false)]
		public string[] ArrayTypes { get; private set; }

		[Browsable(false)]
		public string[] ArrayNames { get; private set; }

		[Browsable(false)]
		public int[] ArrayOrdinals { get; private set; }

		/// <summary> единицы полей; среда выполнения заменяет в них "[P]" и т.п. единицами прибора </summary>
		[Browsable(false)]
		public string[] ArrayEUs { get; private set; }

		/// <summary> копия со своими единицами полей, чтобы замена единиц не дошла до справочного тега </summary>
		public override object Clone(CNode newParent)
		{
			// CNode.Clone uses MemberwiseClone, which keeps the runtime type, so the cast holds
			// for any CItem4 subclass.
			var copy = (CItem4)base.Clone(newParent);
			copy.ArrayEUs = (string[])ArrayEUs.Clone();
			return copy;
		}
	}

	/// <summary>
	/// Тег прибора семейства 4L: где значение лежит в памяти прибора и как закодировано.
	/// </summary>
	public class CItem4L : CItem4
	{
		public CItem4L(CNode parent, object itemDef, string name, OpcArchiveType archiveType, string description, OPCAccess access,
			Type dataType, string units, int updateRate, string displayFormat, TagKind kind, string descriptionEx)
			: base(parent, itemDef, name, archiveType, description, access, dataType, units, updateRate, displayFormat, kind, descriptionEx)
		{
			// Both constructors end here so the address fields are filled whichever overload is
			// used.
			copyAddress(itemDef);
		}

		public CItem4L(CNode parent, object itemDef, string name, OpcArchiveType archiveType, string description, OPCAccess access,
			Type dataType, string units, int updateRate, string displayFormat, TagKind kind, string descriptionEx,
			string[] arrayTypes, string[] arrayNames, int[] arrayOrdinals, string[] arrayEUs)
			: base(parent, itemDef, name, archiveType, description, access, dataType, units, updateRate, displayFormat, kind, descriptionEx,
				arrayTypes, arrayNames, arrayOrdinals, arrayEUs)
		{
			copyAddress(itemDef);
		}

		private void copyAddress(object itemDef)
		{
			// A parameter definition supplies both the location and the encoding.
			var tag = itemDef as TagDef4L;
			if (tag != null) {
				InRAM = tag.InRAM;
				pAddress = tag.pAddress;
				pChannelOffset = tag.pChannelOffset;
				pAddonAddress = tag.pAddonAddress;
				pAddonOffset = tag.pAddonOffset;
				internalDataType = tag.internalDataType;
			}
			// An archive field definition supplies only the encoding; the address fields keep
			// their defaults: false and null.
			var field = itemDef as ArchiveFieldDef4L;
			if (field != null)
				internalDataType = field.InternalType;
		}

		[Category(ItemCategory), DisplayName("в ОЗУ")]
		public bool InRAM { get; private set; }

		/// <summary>
		/// Null means the definition gives no address.
		/// </summary>
		[Category(ItemCategory), DisplayName("адрес")]
		public int? pAddress { get; private set; }

		[Category(ItemCategory), DisplayName("смещение адреса канала 2")]
		public int? pChannelOffset { get; private set; }

		[Category(ItemCategory), DisplayName("адрес дробной части")]
		public int? pAddonAddress { get; private set; }

		[Category(ItemCategory), DisplayName("смещение дробной части канала 2")]
		public int? pAddonOffset { get; private set; }

		[Category(ItemCategory), DisplayName("кодировка")]
		public Galsanor4L.BinaryType internalDataType { get; private set; }
	}

	/// <summary>
	/// Adds nothing to CItem4; it exists so 4M tags have their own type.
	/// </summary>
	public class CItem4M : CItem4
	{
		public CItem4M(CNode parent, object itemDef, string name, OpcArchiveType archiveType, string description, OPCAccess access,
			Type dataType, string units, int updateRate, string displayFormat, TagKind kind, string descriptionEx)
			: base(parent, itemDef, name, archiveType, description, access, dataType, units, updateRate, displayFormat, kind, descriptionEx)
		{
		}

		public CItem4M(CNode parent, object itemDef, string name, OpcArchiveType archiveType, string description, OPCAccess access,
			Type dataType, string units, int updateRate, string displayFormat, TagKind kind, string descriptionEx,
			string[] arrayTypes, string[] arrayNames, int[] arrayOrdinals, string[] arrayEUs)
			: base(parent, itemDef, name, archiveType, description, access, dataType, units, updateRate, displayFormat, kind, descriptionEx,
				arrayTypes, arrayNames, arrayOrdinals, arrayEUs)
		{
		}
	}

	/// <summary>
	/// Тег прибора семейства 6. Key - адрес параметра ("024", элемент - "031н00"), Index - индекс
	/// элемента структуры или массива (-1 - нет), DevName - имя параметра в приборе.
	/// </summary>
	public class CItem6 : CItem
	{
		public CItem6(CNode parent, object itemDef, int index, string address, string name, OpcArchiveType archiveType, string description,
			OPCAccess access, Type dataType, string units, int updateRate, string displayFormat, TagKind kind, string descriptionEx)
			: base(parent, itemDef, address, archiveType, description, access, dataType, units, updateRate, displayFormat, kind, descriptionEx)
		{
			Index = index;
			DevName = name;
			// With no device name the address is shown instead: address "024" and a null name give
			// Name "024", while DevName stays null.
			Name = name ?? address;
		}

		[Category(ItemCategory), DisplayName("индекс")]
		public int Index { get; private set; }

		[Category(ItemCategory), DisplayName("имя в приборе")]
		public string DevName { get; private set; }
	}
}
