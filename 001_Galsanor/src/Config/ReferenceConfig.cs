/*
 * Builds, once and on first demand, a reference tree of every supported meter and registers each
 * node in a lookup. The root holds two buses, each meter becomes a counter under the bus matching
 * its family, and each counter gets channel nodes. Channels are filled with items for data tags,
 * archive fields and whole archives. Every node goes through addLeafNode, so the tree and the
 * case-insensitive dictionary keyed by KeyPath stay in step. Channel contents are sorted per meter
 * and bus contents at the end. The Items getter is the only entry point and triggers the build.
 */
using Galsanor.Comms.Connections;
using Galsanor.Meters;
using Galsanor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galsanor.Config
{
	public sealed class ReferenceConfig : CConfig
	{
		/// <summary>
		/// Guards both the build and the lazy check in Items; the nested lock taken inside
		/// buildTree is the same Monitor, so re-entry from the getter does not block.
		/// </summary>
		static object rcfgLock = new object();
		static ReferenceConfig refConfig = default(ReferenceConfig);
		/// <summary>
		/// Stays null until the first build and is assigned at the start of buildTree; Items uses
		/// the null check to decide whether to build.
		/// </summary>
		static Dictionary<string, CNode> nodeDict = default(Dictionary<string, CNode>);

		public ReferenceConfig() : base(null)
		{
		}

		/// <summary>
		/// Attaches a child and indexes it by KeyPath; a second node whose KeyPath differs only by
		/// letter case from an existing one makes Dictionary.Add throw, so paths must be unique
		/// ignoring case.
		/// </summary>
		static void addLeafNode(CNode parent, CNode leaf)
		{
			parent.Leafs.Add(leaf);
			nodeDict.Add(leaf.KeyPath, leaf);
		}

		/// <summary>
		/// Only DataRW tags are writable; the other three listed kinds are read-only and any other
		/// kind throws.
		/// </summary>
		static OPCAccess getAccessPermissions(TagKind tKind) 
		{
			switch (tKind)
			{
				case TagKind.DataRW: return OPCAccess.READWRITEABLE;
				case TagKind.Data: return OPCAccess.READABLE;
				case TagKind.Power: return OPCAccess.READABLE;
				case TagKind.Correction: return OPCAccess.READABLE;
			}
			throw new Exception("unsupported TagKind");
		}
		/// <summary>
		/// Adds the tags of one channel of a type-6 meter. Only definitions without an Index are
		/// walked at the top level; indexed Var definitions are structure members and are placed
		/// under their structure's container instead.
		/// </summary>
		static void addTags6(Meter m, DataTagDef6[] allTags, CChannel cCh, ChannelDef ch)
		{
			var chTags = allTags.Where(x => x.ChannelDef == ch);
			foreach (var tagDef in chTags.Where(x => !x.Index.HasValue))
			{
				if (tagDef.NodeType == Meters.Tag6NodeType.Var)
				{
					// Index is -1 here because the loop only sees definitions without an Index.
					var t = new CItem6(cCh, tagDef, tagDef.Index.HasValue ? tagDef.Index.Value : -1, tagDef.Address,
						tagDef.Name, OpcArchiveType.undefined, tagDef.Description, getAccessPermissions(tagDef.Kind),
						tagDef.ElementType, "", tagDef.UpdateRate, "", tagDef.Kind, tagDef.DescriptionEx);
					addLeafNode(cCh, t);
				}
				else if(tagDef.NodeType==Tag6NodeType.Structure || tagDef.NodeType==Tag6NodeType.Array)
				{
					// Container name is the address plus the name in parentheses when one exists,
					// e.g. address "A1" and name "T" give "A1(T)".
					var nm = tagDef.Address;
					if(!string.IsNullOrEmpty(tagDef.Name)) nm += "(" + tagDef.Name + ")";
					var ct = new CContainer6(cCh, nm, tagDef.Address, tagDef.NodeType.ToString().ToLower(), tagDef.Ordinal, tagDef.Description);
					addLeafNode(cCh, ct);
					if (tagDef.NodeType == Tag6NodeType.Array)
					{
						// Count must have a value for arrays, since .Value is read without a
						// check.
						for (int i = 0; i < tagDef.Count.Value; i++)
						{
							// Element address is the array address plus a suffix letter and a
							// two-digit index, e.g. index 3 gives "н03" and index 12 gives "н12".
							string addr = tagDef.Address + "н" + (i).ToString("00");
							string desc = tagDef.Description + ", элемент " + (i).ToString();
							var t = new CItem6(ct, tagDef, i, addr, null, OpcArchiveType.undefined, desc,
								getAccessPermissions(tagDef.Kind), tagDef.ElementType, "", tagDef.UpdateRate, "", tagDef.Kind, tagDef.DescriptionEx);
							addLeafNode(ct, t);
						}
					}
					else //структура
					{
						// Structure members are the indexed Var definitions of this channel that
						// share the structure's Ordinal, ordered by Index.
						var items = chTags.Where(x => x.NodeType == Tag6NodeType.Var && x.Ordinal == tagDef.Ordinal && x.Index.HasValue).ToList();
						items.Sort(structureMembers6Comparer);
						foreach (var memberDef in items)
						{
							var t = new CItem6(cCh, memberDef, memberDef.Index.Value, memberDef.Address, memberDef.Name,
								OpcArchiveType.undefined, memberDef.Description, getAccessPermissions(memberDef.Kind),
								memberDef.ElementType, "", memberDef.UpdateRate, "", memberDef.Kind, memberDef.DescriptionEx);
							addLeafNode(ct, t);
						}
					}
				}
			}
		}

		/// <summary>
		/// Ascending by Index; both definitions must have an Index.
		/// </summary>
		static int structureMembers6Comparer(DataTagDef6 x, DataTagDef6 y)
		{
			return x.Index.Value - y.Index.Value;
		}
		
		/// <summary>
		/// Drops the first character of the meter's runtime class name, e.g. a class named "XAbc"
		/// yields "Abc".
		/// </summary>
		internal static string getMeterTypeName(Meter m)
		{
			return m.GetType().Name.Remove(0, 1);
		}

		/// <summary>
		/// Builds the whole tree under the lock and returns the root. Bus, counter, channel and
		/// item nodes are created in that order because each child is constructed with its parent
		/// and is registered right after.
		/// </summary>
		static ReferenceConfig buildTree()
		{
			lock (rcfgLock)
			{
				// Case-insensitive keys, so lookups by path ignore letter case.
				nodeDict = new Dictionary<string, CNode>(StringComparer.OrdinalIgnoreCase);
				ReferenceConfig root = new ReferenceConfig();
				root.Name = "ReferenceConfig";
				// The root is registered by Key, while every other node is registered by KeyPath
				// in addLeafNode.
				nodeDict.Add(root.Key, root);
				CBus6 spBus = new CBus6(root, "SPbus", "шина приборов, поддерживающих протокол СПСеть", false);
				CBus4 rsBus = new CBus4(root, "RSbus", "один или несколько приборов 94x-74x обьединенных в сеть", false);
				spBus.Name = BusProtocolType.СПСеть6.GetDescription();
				rsBus.Name = BusProtocolType.RS4.GetDescription();
				addLeafNode(root, spBus);
				addLeafNode(root, rsBus);
				foreach (var m in Meter.SupportedMeters)
				{
					CCounter cntr;
					var mTypeName = getMeterTypeName(m);
					var cntrDesc = "прибор " + m.Caption;
					if (m is Galsanor6) {
						cntr = new CCounter6(spBus, mTypeName, cntrDesc, m as Galsanor6);
						addLeafNode(spBus, cntr);
					}
					else if (m is Galsanor4L) {
						cntr = new CCounter4L(rsBus, mTypeName, cntrDesc, m as Galsanor4L, null);
						addLeafNode(rsBus, cntr);
					}
					else if (m is Galsanor4M) { 
						cntr = new CCounter4M(rsBus, mTypeName, cntrDesc, m as Galsanor4M, null);
						addLeafNode(rsBus, cntr);
					}
					else
					{
						// Any meter in SupportedMeters outside these three families stops the
						// whole build.
						throw new Exception("unsupported meter type");
					}
					var allTags = m.Tags.All;
					var allArchives = m.ArchiveFields.ToArray();
					// A missing setting is null, which Convert.ToBoolean turns into false; a value
					// other than true or false throws a FormatException.
					bool cfg_showArchivesAsDA = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["showX6archivesAsDA"]);
					foreach (var ch in m.Channels) {
						if (m is Galsanor4)
						{
							// This channel of SPT942 gets no node; the archive loop below skips
							// the same channel, otherwise its channel lookup would throw.
							if (m == Meter.SPT942 && ch.Start == 2)
								continue;
						}
						var cCh = new CChannel(cntr, ch.Prefix, ch.Description, ch.Start, ch.Count);
						addLeafNode(cntr, cCh);
						if(m is Galsanor6)
						{
							// The extra array view of archive fields applies only to type-6 meters
							// and only when the setting is on.
							addTags6(m, allTags.Cast<DataTagDef6>().ToArray(), cCh, ch);
							if (cfg_showArchivesAsDA)
								addFakeIndexedTagsForArchives(m, allArchives, ch, cCh);
						}
						var tags = allTags.Where(x => x.ChannelDef == ch);
						var archives = allArchives.Where(x => x.ChannelDef == ch);
						if (m is Galsanor4) {
							foreach (TagDef tag in tags) {
								CItem item = null;
								if (tag as TagDef4L != null) {
									var tg = (TagDef4L)tag;
									item = new CItem4L(cCh, tg, tg.Name, OpcArchiveType.undefined, tg.Description,
										getAccessPermissions(tg.Kind), tg.ElementType, tg.Units, tg.UpdateRate,
										tg.DisplayFormat, tg.Kind,tg.DescriptionEx);
								}
								else if (tag as TagDef4M != null) {
									var tg = (TagDef4M)tag;
									item = new CItem4M(cCh, tg, tg.Name, OpcArchiveType.undefined, tg.Description,
										getAccessPermissions(tg.Kind), tg.ElementType, tg.Units, tg.UpdateRate,
										tg.DisplayFormat, tg.Kind, tg.DescriptionEx);
								}
								addLeafNode(cCh, item);
							}
						}
						foreach (ArchiveFieldDef ad in archives) {
							CItem item = null;
							if (ad as ArchiveFieldDef4 != null) {
								// Field name gets the first letter of the archive acronym in lower
								// case, e.g. name "V" with acronym "H" becomes "V(h)".
								var name = ad.Name + "(" + ad.ArchiveType.Acronym.ToLower()[0] + ")";
								if (ad as ArchiveFieldDef4L != null) {
									var arField = (ArchiveFieldDef4L)ad;
									item = new CItem4L(cCh, arField, name, ConvertArchiveType(arField.ArchiveType), arField.Description,
										OPCAccess.READABLE, arField.ElementType, arField.Units, 10, arField.DisplayFormat, 0, "");
								}
								else if (ad as ArchiveFieldDef4M != null) {
									var arField = (ArchiveFieldDef4M)ad;
									item = new CItem4M(cCh, arField, name, ConvertArchiveType(arField.ArchiveType), arField.Description,
										OPCAccess.READABLE, arField.ElementType, arField.Units, 10, arField.DisplayFormat, 0, "");
								}
							}
							else if (ad as ArchiveFieldDef6 != null && !cfg_showArchivesAsDA) {
								var arField = (ArchiveFieldDef6)ad;
								item = new CItem6(cCh, arField, -1, arField.Address,
									arField.NameSuffixed, ConvertArchiveType(arField.ArchiveType),
									arField.Description, OPCAccess.READABLE, arField.ElementType,
									"", 10, arField.DisplayFormat, 0, "");
							}
							if (item != null)
								addLeafNode(cCh, item);
						}
					}
					// Second pass per meter: one item per archive definition, attached to the
					// channel already created for that archive's channel definition.
					foreach (ArchiveDef arDef in m.Archives)
					{
						if (m == Meter.SPT942 && arDef.ChannelDef.Start == 2)
							continue; //этот формат не поддерживал кузнечик
						CItem item = null;
						CChannel cCh = null;
						// Matches the channel node by Key against the definition's Prefix and
						// throws if none matches.
						foreach (CChannel ch in cntr.Leafs) {
							if (ch.Key == arDef.ChannelDef.Prefix) {
								cCh = ch;
								break;
							}
						}
						if (cCh == null)
							throw new Exception("channel not found");
						// Fields of this archive are those with the same channel definition and
						// archive type; their per-field arrays below share the same index.
						var fldsInArchive = allArchives.Where(x => x.ChannelDef == arDef.ChannelDef && x.ArchiveType == arDef.ArchiveType).ToArray();
						var arr_fields = new string[fldsInArchive.Length];
						var arr_aliases = new string[fldsInArchive.Length];
						var arr_offsets = new int[fldsInArchive.Length];
						var arr_units = new string[fldsInArchive.Length];
						for (var fIdx = 0; fIdx < fldsInArchive.Length; fIdx++)
						{
							// Type name with any "System." prefix removed.
							arr_fields[fIdx] = fldsInArchive[fIdx].ElementType.Name.Replace("System.", "");
							var fAlias = fldsInArchive[fIdx].Name;
							// Strips a trailing three-character "(x)" suffix, e.g. "Q(h)" becomes
							// "Q"; names without that exact shape are kept.
							if (fAlias.EndsWith(")") && fAlias[fAlias.Length - 3] == '(')
								fAlias = fAlias.Substring(0, fAlias.Length - 3);
							arr_aliases[fIdx] = fAlias;
							// Units exist only for type-4 fields; others get null. The offsets
							// array is passed as allocated, all zeros.
							arr_units[fIdx] = fldsInArchive[fIdx] is ArchiveFieldDef4 ? ((ArchiveFieldDef4)fldsInArchive[fIdx]).Units : null;
						}
						if (arDef as ArchiveDef4L != null) {
							var archDef = (ArchiveDef4L)arDef;
							item = new CItem4L(cCh, archDef, archDef.Name, ConvertArchiveType(archDef.ArchiveType), archDef.Description, OPCAccess.READABLE, archDef.ElementType, "", 10, "", 0, "", arr_fields, arr_aliases, arr_offsets, arr_units);
						}
						else if (arDef as ArchiveDef4M != null) {
							var archDef = (ArchiveDef4M)arDef;
							item = new CItem4M(cCh, archDef, archDef.Name, ConvertArchiveType(archDef.ArchiveType), archDef.Description, OPCAccess.READABLE, archDef.ElementType, "", 10, "", 0, "", arr_fields, arr_aliases, arr_offsets, arr_units);
						}
						else if (arDef as ArchiveDef6 != null) {
							var archDef = (ArchiveDef6)arDef;
							item = new CItem6(cCh, archDef, -1, archDef.Address, archDef.Name, 
								ConvertArchiveType(archDef.ArchiveType), archDef.Description, OPCAccess.READABLE, archDef.ElementType, "", 10, "", 0, "");
						}
						else if(arDef as MultipartArchiveDef6 != null) {
							var archDef = (MultipartArchiveDef6)arDef;
							// A multipart archive becomes one item per ordinal, named Name#1,
							// Name#2 and so on, addressed by the ordinal's text; each is added
							// here, so item stays null and nothing is added after the branch.
							for (int ms = 0; ms < archDef.Ordinals.Length; ms++) {
								var aOrdinal = archDef.Ordinals[ms];
								var partName = archDef.Name + "#" + (ms + 1);
								var partDesc = archDef.Description + ", часть " + (ms + 1);
								var subArDef = new ArchiveDef6(archDef.ChannelDef, archDef.ArchiveType, archDef.ElementType,
									archDef.Capacity, partName, partDesc, aOrdinal);
								var subArItem = new CItem6(cCh, subArDef, -1, aOrdinal.ToString(), partName,
									ConvertArchiveType(archDef.ArchiveType), partDesc, OPCAccess.READABLE, archDef.ElementType,
									"", 10, "",0, "");
								addLeafNode(cCh, subArItem);
							}
						}
						if (item != null)
							addLeafNode(cCh, item);
					}
					//сортируем теги в каждом каунтере
					foreach (CChannel ch in cntr.Leafs)
						ch.Leafs.Sort(rcItemComparison);
				}
				//сортируем св-ва каунтеров в шинах
				rsBus.Leafs.Sort(rcCounterComparison);
				// Counters in each bus are ordered by Name; any non-counter leaf in a bus makes
				// the comparison throw.
				spBus.Leafs.Sort(rcCounterComparison);
				return root;
			}
		}

		/// <summary>
		/// Shows each archive field of a type-6 channel as an array container of indexed items. A
		/// field is skipped when the meter has no archive of its type; otherwise the first archive
		/// of that type sets the element count. Every field must be an ArchiveFieldDef6, or the
		/// Cast throws.
		/// </summary>
		static void addFakeIndexedTagsForArchives(Meter m, ArchiveFieldDef[] fa, ChannelDef ch, CChannel cCh)
		{
			var allArchrs = fa.Where(x => x.ChannelDef == ch).Cast<ArchiveFieldDef6>().ToArray();
			for(int i = 0; i < allArchrs.Length; i++)
			{
				var afd6 = allArchrs[i];
				var archDef = m.Archives.FirstOrDefault(x => x.ArchiveType == afd6.ArchiveType);
				if (archDef != null)
				{
					var nm = afd6.Address;
					if (!string.IsNullOrEmpty(afd6.Name)) nm += "(" + afd6.Name + ")";
					var ct = new CContainer6(cCh, nm, afd6.Address, Tag6NodeType.Array.ToString().ToLower(), afd6.Ordinal, afd6.Description);
					addLeafNode(cCh, ct);
					// Capacity 250 gives 100 elements, capacity 40 gives 40.
					int ecount = Math.Min(archDef.Capacity, 100);
					// 20201013: обрезаем каждый массив до 100 записей, иначе OPC-сервер ранит отдает в форм. строке 0
					for (int k = 0; k < ecount; k++)
					{
						string addr = afd6.Address + "н" + (k).ToString("00");
						string desc = afd6.Description + ", элемент " + (k).ToString();
						// Elements are read-only power-profile items with update rate 600,
						// addressed like array tags.
						var t = new CItem6(ct, afd6, k, addr, null, OpcArchiveType.undefined, desc, OPCAccess.READABLE, 
							afd6.ElementType, "", 600, "", TagKind.PowerProfile, "");
						addLeafNode(ct, t);
					}
				}
			}
		}

		static int rcCounterComparison(CNode x, CNode y)
		{
			CCounter cx = x as CCounter, cy = y as CCounter;
			if (cx == null || cy == null)
				throw new ArgumentException("not a CCounter");
			return cx.Name.CompareTo(cy.Name);
		}

		/// <summary>
		/// Orders channel items. Type-6 items and containers sort by Ordinal ascending, except that
		/// two archive items sort by archive type and then by Ordinal descending. Type-4 items use
		/// a computed key, and any other pair compares equal.
		/// </summary>
		static int rcItemComparison(CNode x, CNode y)
		{
			if (x as CItem6 != null || x as CContainer6 != null) {
				if (x as CItem6 != null && y as CItem6 != null && ((CItem6)x).IsArchive && ((CItem6)y).IsArchive) {
					var xi = (CItem6)x;
					var yi = (CItem6)y;
					if (xi.ArchiveType == yi.ArchiveType)
						return yi.Ordinal - xi.Ordinal;
					else
						return (int)xi.ArchiveType - (int)yi.ArchiveType;
				}
				int xn = x as CItem6 != null ? ((CItem6)x).Ordinal : ((CContainer6)x).Ordinal;
				int yn = y as CItem6 != null ? ((CItem6)y).Ordinal : ((CContainer6)y).Ordinal;
				return xn - yn;
			}
			else if (x as CItem4 != null) {
				CItem4 xi = (CItem4)x;
				CItem4 yi = (CItem4)y;
				// Only the low five digits of the Ordinal are used as the base key.
				int xn = xi.Ordinal % 100000;
				int yn = yi.Ordinal % 100000;
				if (xi.IsArchive) {
					var narr = xi.ArrayNames != null && xi.ArrayNames.Length > 0 ? 9999 : xi.Ordinal;
					// Archives sort after plain tags: with archive type value 2 and Ordinal 5 the
					// key is 70005, and a whole-archive item with field names gets 79999, so it
					// follows its fields.
					xn = 50000 + 10000 * (int)xi.ArchiveType + narr;
				}
				if (yi.IsArchive) {
					var narr = yi.ArrayNames != null && yi.ArrayNames.Length > 0 ? 9999 : yi.Ordinal;
					yn = 50000 + 10000 * (int)yi.ArchiveType + narr;
				}
				// An Ordinal of 100000 or more adds 100 per hundred-thousand, e.g. Ordinal 200007
				// gives 7 + 200 = 207.
				if (x as CItem4M != null && ((CItem4M)x).Ordinal >= 100000) {
					int tNum = ((CItem4M)x).Ordinal / 100000;
					xn += tNum * 100;
				}
				if (y as CItem4M != null && ((CItem4M)y).Ordinal >= 100000) {
					int tNum = ((CItem4M)y).Ordinal / 100000;
					yn += tNum * 100;
				}
				return xn - yn;
			}
			return 0;
		}

		/// <summary>
		/// ErrorsLog and Diags share one OPC type; any type not listed throws.
		/// </summary>
		internal static OpcArchiveType ConvertArchiveType(ArchiveType arType) {
			if (arType == ArchiveType.Minute) return OpcArchiveType.minute;
			if (arType == ArchiveType.HalfHour) return OpcArchiveType.half_hour;
			if (arType == ArchiveType.Hour) return OpcArchiveType.hour;
			if (arType == ArchiveType.Day) return OpcArchiveType.day;
			if (arType == ArchiveType.Decade) return OpcArchiveType.decade;
			if (arType == ArchiveType.Month) return OpcArchiveType.month;
			if (arType == ArchiveType.Control) return OpcArchiveType.control;
			if (arType == ArchiveType.ParamsLog) return OpcArchiveType.async_param_chg;
			if (arType == ArchiveType.ErrorsLog || arType == ArchiveType.Diags) return OpcArchiveType.async_error_log;
			if (arType == ArchiveType.PowerLog) return OpcArchiveType.async_power_brk;
			if (arType == ArchiveType.Turn) return OpcArchiveType.async_shift;
			throw new Exception("unsupported archive type");
		}

		/// <summary>
		/// The first access builds the tree; later accesses return the same dictionary.
		/// </summary>
		public static Dictionary<string, CNode> Items
		{
			get
			{
				lock (rcfgLock)
				{
					if (nodeDict == null) refConfig = buildTree();
				}
				return nodeDict;
				
			}
		}
	}
}
