/*
 * Item6 tags carry an optional Index, where -1 means none. They convert text readings to their
 * configured data type and group consecutive indexed elements, at most 16 per group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Galsanor.Config;

namespace Galsanor.Core.Runtime
{
	public class Item6 : Item
	{
		public int Index
		{
			get { return (cfgNode as CItem6).Index; }
		}

		public Item6(CItem6 itm6) : base(itm6) { }

		internal object ConvertToNativeDatatype(String Value)
		{
			try
			{
				if (DataType == typeof(float) || DataType == typeof(double))
					Value = Value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
				return Convert.ChangeType(Value, DataType);
			}
			catch
			{
				return Value;
			}
		}

		public override bool IsAppendableTo(List<Item> itGroup)
		{
			if (itGroup.Count == 0) return true;
			// Accepts the tag if both it and the last one are unindexed, or if both are indexed
			// with the same Ordinal and consecutive indexes, e.g. last 3, this 4.
			if (itGroup.Count >= 16) return false;

			Item6 lastTag = itGroup[itGroup.Count - 1] as Item6;
			Item6 thisTag = this;

			return
					(lastTag.Index == -1 && thisTag.Index == -1)
					||
					(
						(lastTag.Index >= 0) && (thisTag.Index >= 0)
						&&
						(
							(lastTag.Ordinal == thisTag.Ordinal)
							&&
							(thisTag.Index == lastTag.Index + 1)
						)
					);
		}
	}
}
