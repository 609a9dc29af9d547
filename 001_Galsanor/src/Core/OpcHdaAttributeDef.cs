/*
 * Defines two WCF data contracts: one describes an HDA attribute, the other carries its values as
 * parallel TimeStamps and Values arrays. KnownType lets int[] and string[] appear among the object values.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Galsanor.Core
{
	[DataContract]
	public class OpcHdaAttributeDef
	{
		[DataMember]
		public OPCHDA_AttributeID id;

		[DataMember]
		public string name;

		[DataMember]
		public string description;

		[DataMember]
		public short dataType;
	}

	[DataContract]
	[KnownType(typeof(int[]))]
	[KnownType(typeof(string[]))]
	public class OpcHdaAttribute
	{
		[DataMember]
		public OPCHDA_AttributeID AttributeID;

		[DataMember]
		public int ClientHandle;

		[DataMember]
		public DateTime[] TimeStamps;
		
		[DataMember]
		public object[] Values;
	}
}
