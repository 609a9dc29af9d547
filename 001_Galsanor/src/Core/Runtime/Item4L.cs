/*
 * Provides runtime tags for two meter families. Item4L tags sit at byte addresses in RAM or in
 * flash made of 64-byte pages. Their address comes from config or a mapping table, and channel 2
 * adds an offset. IsAppendableTo bounds a group by RAM span or by page window. Item4Sorter orders
 * the Item4L tags of one counter RAM first, then by ascending address. Item4M tags group only by
 * count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Galsanor.Config;
using Galsanor.Meters;

namespace Galsanor.Core.Runtime
{
	public class Item4L : Item
	{
		private CItem4L cfg4;
		internal float addonValue;
		public Item4L(CItem cfgItem) : base(cfgItem) 
		{
			// The cast throws if the config node is not a CItem4L.
			cfg4 = (CItem4L)cfgNode;
		}

		public Meters.Galsanor4L.BinaryType internalDataType { get { return cfg4.internalDataType; } }
		public Boolean InRAM { get { return cfg4.InRAM; } }
		internal int Address
		{
			get
			{
				// Archive items have no address.
				if (IsArchive) throw new Exception("Item4: 'Address' in undefined for archive items");                

				int itemAddress = -1;

				// An explicit pAddress wins. Otherwise, for a TSPG741 meter whose counter has an
				// SP value, the address is looked up by key and SP. If neither applies, it stays
				// -1 and the getter throws.
				if (cfg4.pAddress != null)
					itemAddress = cfg4.pAddress.Value;
				else if(this.OwnerCounter.Meter is TSPG741)
				{
					var spVal = (this.OwnerCounter as Counter4L).SP;
					if (spVal.HasValue)
						itemAddress = TSPG741.GetMappedDBParamAddr(cfgNode.Key, spVal.Value);
				}

				if (itemAddress < 0)
					throw new Exception("DA Item4: отсутствует адрес тега");

				// Channel 2 shifts the address by the configured offset, e.g. 100 + 256 = 356.
				if (Channel == 2)
				{
					if (cfg4.pChannelOffset == null) 
						throw new Exception("DA Item4: channel offset is required, but undefined");

					itemAddress += cfg4.pChannelOffset.Value;
				}

				return itemAddress;
			}
		}
		internal int AddonAddress
		{
			get
			{
				int itemAddress = cfg4.pAddonAddress.Value;

				if(Channel ==2)
				{
					if (cfg4.pAddonOffset == null) throw new Exception("addon offset undefined for second channel");
					itemAddress += cfg4.pAddonOffset.Value;
				}

				return itemAddress;
			}
		}

		[Browsable(false)]
		internal int StartPage
		{
			get
			{
				if (InRAM) throw new Exception("RAM vars are not paged");
				// Page number of the first byte, e.g. address 130 is on page 2.
				return Address / 64;
			}
		}

		[Browsable(false)]
		internal int EndPage
		{
			get
			{
				if (InRAM) throw new Exception("RAM vars are not paged");
				// Page of the last byte, e.g. address 126 with size 4 gives (126+4-1)/64 = 2,
				// while StartPage is 1, so the tag spans two pages.
				return (Address + Meters.Galsanor4L.SizeOf(internalDataType) - 1) / 64;
			}
		}

		public override bool IsAppendableTo(List<Item> itGroup)
		{
			if (itGroup.Count == 0) return true;
                        
			Item4L firstTag = itGroup[0] as Item4L;
			Item4L thisTag = this;

			// RAM: the tag may not precede the group's first address, and the bytes from the first
			// address to the end of this tag must fit MAX_RAM_REQUEST_LENGTH. Flash: the tag must
			// end within 3 pages of the last tag's start page, not start before the first tag's
			// page, and keep the total span under 16 pages. A mix of RAM and flash is refused.
			if (firstTag.InRAM && thisTag.InRAM)
			{
				if (thisTag.Address < firstTag.Address) return false;
				return (thisTag.Address + Meters.Galsanor4L.SizeOf(thisTag.internalDataType) - firstTag.Address) <= Counter4L.MAX_RAM_REQUEST_LENGTH;
			}
			else if (!firstTag.InRAM && !thisTag.InRAM)
			{
				Item4L lastTag = itGroup[itGroup.Count - 1] as Item4L;
				if (thisTag.EndPage - lastTag.StartPage > 3) return false;
				if (thisTag.StartPage < firstTag.StartPage) return false;
				return (thisTag.EndPage - firstTag.StartPage) < 16;
			}
			return false;
		}

		public override string ToString()
		{
			return GetType().Name + " " + NamePath;
		}
	}

	public class Item4Sorter:IComparer<Item>
	{
		public int Compare(Item item1, Item item2)
		{
			// Item4M pairs compare equal. Item4L tags from different counters, or a mix of the two
			// kinds, throw.
			if (item1 is Item4M && item2 is Item4M)
				return 0;
			else if (item1 is Item4L && item2 is Item4L)
			{
				if (item1.OwnerCounter != item2.OwnerCounter)
					throw new Exception("items should have common parent");
				Item4L tag1 = item1 as Item4L;
				Item4L tag2 = item2 as Item4L;

				// RAM first, FLASH second
				if (tag1.InRAM && !tag2.InRAM) return -1;
				else if (!tag1.InRAM && tag2.InRAM) return 1;

				// если у обоих тегов задан адрес в паспорте, то сортировка по адресу
				Counter4L cntL = tag1.OwnerCounter as Counter4L;
				CItem4L a = tag1.cfgNode as CItem4L;
				CItem4L b = tag2.cfgNode as CItem4L;
				if (cntL.Meter == Meters.Meter.SPG741 && !cntL.SP.HasValue)
				{
					// For an SPG741 counter without SP, a tag lacking pAddress would make Address
					// throw, so such pairs compare equal instead.
					if (a.pAddress == null || b.pAddress == null)
						return 0; 
				}                               

				// Ascending address order.
				return tag1.Address - tag2.Address;
			}
			else
				throw new Exception("internal error: x4 and M4 tags cannot be combined");
		}
	}

	public class Item4M : Item
	{
		public Item4M(CItem cfgNode) : base(cfgNode) { }

		public override bool IsAppendableTo(List<Item> itGroup)
		{
			// Groups are bounded only by Counter4M.MAX_TAGS_AT_ONCE.
			return (itGroup.Count < Counter4M.MAX_TAGS_AT_ONCE);
		}	
	}
}
