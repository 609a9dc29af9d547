/*
 * Keeps one static registry of OPC DA item properties keyed by numeric ID. The static constructor
 * fills it once: standard IDs 1 to 6 come from the StandardProperties arrays, then vendor IDs 100,
 * 101, 5000 to 5004 and 5100 to 5102 follow. Instances only read this shared dictionary, by ID, as
 * a full array or as the non-standard subset.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Galsanor.Core.Runtime;
using Galsanor.Config;

namespace Galsanor.Core.Runtime
{	
	public class Property
	{
		public bool isStandard;
		public int id;
		public string name;
		public string description;
	}

	internal static class StandardProperties
	{
		/// <summary>
		/// Names and Descriptions are parallel. Index 0 holds an empty placeholder so that each
		/// array index equals its standard property ID.
		/// </summary>
		internal static string[] Names = new[]{String.Empty,
			"dataType", "value", "quality", "timestamp", "accessRights", "scanRate"};
		internal static string[] Descriptions = new[]{String.Empty,
			"Item Canonical DataType", "Item Value", "Item Quality", "Item Timestamp", "Item Access Rights", "Server Scan Rate"};
	}

	public class PropertyList
	{
		/// <summary>
		/// Static, so all PropertyList instances see the same entries.
		/// </summary>
		static Dictionary<int, Property> propertyList = new Dictionary<int, Property>();

		static PropertyList()
		{
			// Starts at 1 to skip the placeholder, giving IDs 1 to 6.
			for (int i = 1; i < StandardProperties.Names.Length; i++)
				propertyList.Add(i, new Property() { isStandard = true, id = i, name = StandardProperties.Names[i], description = StandardProperties.Descriptions[i] });

			propertyList.Add(100, new Property() { isStandard = false, id = 100 , name="EU Units", description="Item Engineering Units" });
			propertyList.Add(101, new Property() { isStandard = false, id = 101, name = "Description", description = "Item Description" });
			propertyList.Add(5000, new Property() { isStandard = false, id = 5000, name = "ChannelKind", description = "Item Channel Kind" });
			propertyList.Add(5001, new Property() { isStandard = false, id = 5001, name = "Channel", description = "Item Channel Number" });
			propertyList.Add(5004, new Property() { isStandard = false, id = 5004, name = "Name", description = "Item Name" });
			propertyList.Add(5002, new Property() { isStandard = false, id = 5002, name = "Ordinal", description = "Item Ordinal" });
			propertyList.Add(5003, new Property() { isStandard = false, id = 5003, name = "Index", description = "Item Index" });
			propertyList.Add(5100, new Property() { isStandard = false, id = 5100, name = "Comment", description = "Item Comment" });
			propertyList.Add(5101, new Property() { isStandard = false, id = 5101, name = "DisplayFormat", description = "Item Display Format" });
			propertyList.Add(5102, new Property() { isStandard = false, id = 5102, name = "Group", description = "Item functional group" });
		}

		public Property this[int propID]
		{
			get 
			{
				Property item = null;
				// An unknown ID leaves item null, so the indexer returns null instead of throwing.
				propertyList.TryGetValue(propID, out item);
				return item;        
			}
		}

		public Property[] AllProperties()
		{            
			Property[] properties = new Property[propertyList.Count];
			// Returns a fresh array each call; its order follows dictionary enumeration, not ID
			// order.
			propertyList.Values.CopyTo(properties, 0);
			return properties;
		}

		public Property[] UserProperties()
		{
			var ie = propertyList.GetEnumerator();
			ArrayList list = new ArrayList();
			while (ie.MoveNext())
				if (!ie.Current.Value.isStandard)
					list.Add(ie.Current.Value);

			return list.ToArray(typeof(Property)) as Property[];
		}
	}
}
