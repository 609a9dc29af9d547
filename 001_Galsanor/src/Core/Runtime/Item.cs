/*
 * Holds the live state of one tag: its value, quality, timestamp and engineering units. That state
 * sits next to a configuration node, a CItem, and most other properties read straight from that
 * node. The constructor copies array-element metadata from CItem4 configs, picks a typed empty
 * default value and calls Reset. GetPropertyValue and GetHDAAttributeValue map OPC DA property IDs
 * and HDA attribute IDs onto these values, and return null for IDs they don't handle. Subclasses
 * decide through IsAppendableTo which items may share one request group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Galsanor.Config;
using Galsanor.Utils;
using Galsanor.Meters;
using Galsanor.Comms.Protocols;

namespace Galsanor.Core.Runtime
{
	public abstract class Item : RuntimeNode
	{
		/// <summary>
		/// Defaults to 0.
		/// </summary>
		internal int daHandle = 0;
		private object value = null;
		private OPCQuality quality;
		private DateTime timestamp;
		private string eu = null;

		/// <summary>
		/// Parallel per-element metadata for array items, filled only from CItem4 configs; for
		/// other configs they stay empty arrays rather than null.
		/// </summary>
		internal string[] ArrayElementsTypes = new string[0];
		internal string[] ArrayElementsNames = new string[0];
		internal int[] ArrayElementsOrdinals = new int[0];
		internal string[] ArrayElementsUnits = new string[0];

		private DateTime euTime = DateTime.MinValue;
		/// <summary>
		/// A typed empty value used by Reset and reported as the DA data type; set once in the
		/// constructor.
		/// </summary>
		private readonly object defTypeValue;

		public Item(CItem cfgNode)
			: base(cfgNode)
		{
			#region array metadata
			if (cfgNode is CItem4)
			{
				CItem4 itm4 = cfgNode as CItem4;
				this.ArrayElementsTypes = itm4.ArrayTypes;
				CChannel chann = cfgNode.Parent as CChannel;
				if (chann.Index > 0)
				{
					// When the channel index is positive, each element name is prefixed with the
					// channel key and index, e.g. key "T", index 2, name "P" gives "T2_P". The
					// names are first cloned so the config's own array is not rewritten.
					this.ArrayElementsNames = (string[])itm4.ArrayNames.Clone();
					for (int i = 0; i < this.ArrayElementsNames.Length; i++)
						this.ArrayElementsNames[i] = string.Format("{0}{1}_{2}", chann.Key, chann.Index.ToString(), this.ArrayElementsNames[i]);
				}
				else this.ArrayElementsNames = itm4.ArrayNames;
				this.ArrayElementsOrdinals = itm4.ArrayOrdinals;
				this.ArrayElementsUnits = itm4.ArrayEUs;
			}
			#endregion

			// Strings and the listed array types get explicit empty instances because
			// Activator.CreateInstance needs a parameterless constructor, which string and arrays
			// lack; value types fall through and get their zero value.
			if (DataType == typeof(string))
				defTypeValue = "";
			else if (DataType == typeof(string[]))
				defTypeValue = new string[0];
			else if (DataType == typeof(byte[]))
				defTypeValue = new byte[0];
			else if (DataType == typeof(int[]))
				defTypeValue = new int[0];
			else if (DataType == typeof(object[]))
				defTypeValue = new object[0];
			else
				defTypeValue = Activator.CreateInstance(DataType);
			// Must run after defTypeValue is set, since Reset copies it into Value.
			Reset();
		}

		#region IItem impl

		public Type DataType
		{
			get { return (cfgNode as CItem).DataType; }
		}

		public int ScanRate
		{
			get { return (cfgNode as CItem).ScanRate; }
		}

		public TimeSpan UpdateInterval
		{
			get { return (cfgNode as CItem).UpdateInterval; }
		}

		public bool IsArchive
		{
			get { return (cfgNode as CItem).IsArchive; }
		}

		public bool IsAsyncArchive
		{
			get { return (cfgNode as CItem).IsAsyncArchive; }
		}

		public OpcArchiveType ArchiveType
		{
			get { return (cfgNode as CItem).ArchiveType; }
		}

		public Counter OwnerCounter
		{
			get { return (cfgNode as CItem).Counter.RuntimeElement as Counter; }
		}

		public string DisplayFormat
		{
			get { return (cfgNode as CItem).DisplayFormat; }
		}

		public OPCAccess AccessRights
		{
			get { return (cfgNode as CItem).accessRights; }
		}

		public int Channel
		{
			get { return (cfgNode as CItem).Channel; }
		}

		public int Ordinal
		{
			get { return (cfgNode as CItem).Ordinal; }
		}

		public string FuncGroup
		{
			get { return EnumDescription.GetDescription((cfgNode as CItem).FuncGroup); }
		}

		public object Value
		{
			get { return value; }
			// Stores any object without checking it against DataType.
			set { this.value = value; }
		}

		public OPCQuality Quality
		{
			get { return quality; }
			set { quality = value; }
		}

		public DateTime TimeStamp
		{
			get { return timestamp; }
			set { timestamp = value; }
		}

		/// <summary>
		/// Static, so every item shares one property registry.
		/// </summary>
		private static PropertyList propList = new PropertyList();

		public string EU
		{
			get
			{
				// Only Item4L and Item4M items translate units. A unit written in square brackets
				// is resolved through the owning Counter4; any other unit is returned as stored.
				if
					(
						(this is Item4L)
						||
						(this is Item4M)
					)
				{
					if
						(
							!string.IsNullOrEmpty(eu)
							&&
							eu.StartsWith("[")
							&&
							eu.EndsWith("]")
						)
					{
						return ((Counter4)OwnerCounter).getTranslatedEU(eu);
					}
				}
				return eu;
			}
			set
			{
				// Stores the text form and records the local time of the change in euTime.
				eu = value.ToString();
				euTime = DateTime.Now;
			}
		}

		public DateTime EUTime
		{
			get { return euTime; }
		}

		public static PropertyList Properties
		{
			get { return propList; }
		}

		public void Reset()
		{
			Value = defTypeValue;
			Quality = OPCQuality.WAITING_FOR_INITIAL_DATA;
			// The sentinel timestamp is midnight, 1 Jan 2000, local time, converted to UTC. The EU
			// is restored from the config's defaultEU without touching euTime.
			TimeStamp = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local).ToUniversalTime();
			eu = (cfgNode as CItem).defaultEU;
		}

		#endregion

		#region DA getters
		/// <summary>
		/// Switches on the integer ID cast to DAProperties. RE_DataType returns the default value
		/// instance, not a Type object. RE_ScanRate multiplies the configured rate by 1000, e.g. 5
		/// becomes 5000.
		/// </summary>
		internal object GetPropertyValue(int pID)
		{
			switch ((DAProperties)pID)
			{
				case DAProperties.RE_DataType: return defTypeValue;
				case DAProperties.RE_Value: return Value;
				case DAProperties.RE_Quality: return (int)Quality;
				case DAProperties.RE_Timestamp: return TimeStamp;
				case DAProperties.RE_AccessRights: return (short)AccessRights;
				case DAProperties.RE_ScanRate: return ScanRate * 1000;

				case DAProperties.EngUnits: return EU;
				case DAProperties.Description: return Description;
				case DAProperties.Comment: return Comment;
				case DAProperties.DisplayFormat: return DisplayFormat;
				case DAProperties.FuncGroup: return FuncGroup;

				case DAProperties.Name:
					// CItem6 configs report their DevName; every other config reports its key.
					if (cfgNode is CItem6)
						return (cfgNode as CItem6).DevName;
					else
						return cfgNode.Key;
				case DAProperties.Ordinal:
					return Ordinal;

				case DAProperties.Index:
					// A negative Index means the item has no index, so null is returned.
					if (this is Item6 && ((Item6)this).Index >= 0)
						return ((Item6)this).Index;
					else
						return null;

				case DAProperties.ChannelKind:
				case DAProperties.Channel:
					Galsanor.Config.CNode n = cfgNode;
					// Walks up the parents to the nearest CChannel. If there is none, both
					// ChannelKind and Channel give null. A channel key of "0" also gives null for
					// ChannelKind.
					while (n != null && !(n is CChannel))
						n = n.Parent;
					if (n != null)
					{
						if ((DAProperties)pID == DAProperties.ChannelKind)
						{
							string s = (n as CChannel).Key;
							if (s == "0")
								return null;
							else
								return s;
						}
						else return (n as CChannel).Index;
					}
					else
						return null;

				default:
					return null;
			}
		}

		internal object GetHDAAttributeValue(OPCHDA_AttributeID HdaAttrID)
		{
			switch (HdaAttrID)
			{
				case OPCHDA_AttributeID.OPCHDA_DATA_TYPE:
					// Maps the lowercased CLR type name to a VARIANT type code, returned as a
					// short; array types OR in VT_ARRAY. Any other name, e.g. "int64", throws
					// NotImplementedException.
					switch (DataType.Name.ToLower())
					{
						case "string": return (short)VarEnum.VT_BSTR;
						case "sbyte": return (short)VarEnum.VT_I1;
						case "byte": return (short)VarEnum.VT_UI1;
						case "int16": return (short)VarEnum.VT_I2;
						case "uint16": return (short)VarEnum.VT_UI2;
						case "int32": return (short)VarEnum.VT_I4;
						case "uint32": return (short)VarEnum.VT_UI4;
						case "single": return (short)VarEnum.VT_R4;
						case "double": return (short)VarEnum.VT_R8;
						case "boolean": return (short)VarEnum.VT_BOOL;
						case "string[]": return (short)(VarEnum.VT_BSTR | VarEnum.VT_ARRAY);
						case "byte[]": return (short)(VarEnum.VT_UI1 | VarEnum.VT_ARRAY);
						case "object[]": return (short)(VarEnum.VT_VARIANT | VarEnum.VT_ARRAY);
						default: throw new NotImplementedException("unsupported HDA item data type");
					}

				case OPCHDA_AttributeID.OPCHDA_DESCRIPTION:
					return Description;

				case OPCHDA_AttributeID.OPCHDA_ENG_UNITS:
					return EU;

				case OPCHDA_AttributeID.OPCHDA_ITEMID:
					return Name;

				case OPCHDA_AttributeID.OPCHDA_GALSANOR_ELEMENTS_DATATYPES:
					return ArrayElementsTypes;
				case OPCHDA_AttributeID.OPCHDA_GALSANOR_ELEMENTS_NAMES:
					return ArrayElementsNames;
				case OPCHDA_AttributeID.OPCHDA_GALSANOR_ELEMENTS_ORDINALS:
					return ArrayElementsOrdinals;
				case OPCHDA_AttributeID.OPCHDA_GALSANOR_ELEMENTS_UNITS:
					// Bracketed units are translated through the owning Counter4 and written back
					// into ArrayElementsUnits in place, so later calls find them already
					// translated.
					if (ArrayElementsUnits != null)
					{
						for (int i = 0; i < ArrayElementsUnits.Length; i++)
						{
							var eu = ArrayElementsUnits[i];
							if (eu.StartsWith("[") && eu.EndsWith("]"))
							{
								ArrayElementsUnits[i] = ((Counter4)OwnerCounter).getTranslatedEU(eu);
							}
						}
					}
					return ArrayElementsUnits;


				default:
					return null;
			}
		}
		#endregion

		#region virtual
		/// <summary>
		/// Lets each item kind decide whether it can join an existing group of items.
		/// </summary>
		public abstract Boolean IsAppendableTo(List<Item> itGroup);
		#endregion
	}



}
