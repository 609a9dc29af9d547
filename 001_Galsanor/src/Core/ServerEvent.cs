/*
 * Holds one server event record for transfer over WCF. Every field is a private [DataMember], so
 * the data contract serializer reads and writes the fields directly, while callers get only
 * read-only properties. All values are set once in the constructor, and nothing in the class
 * changes them afterwards.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Galsanor.Core
{
	[DataContract]
	public class ServerEvent
	{
		[DataMember]
		private DateTime timeStamp;
		public DateTime TimeStamp { get { return timeStamp; } }
		[DataMember]
		private Galsanor.Comms.CommsLogLevel messageClass;
		public Galsanor.Comms.CommsLogLevel Class { get { return messageClass; } }
		[DataMember]
		private Facilities facility;
		public Facilities Facility { get { return facility; } }
		[DataMember]
		private string entity;
		public string Entity { get { return entity; } }
		[DataMember]
		private string message;
		public string Message { get { return message; } }
		[DataMember]
		private string extendedInfo;
		public string ExtendedInfo { get { return extendedInfo; } }

		public ServerEvent(DateTime timeStamp, Galsanor.Comms.CommsLogLevel messageClass, Facilities facility, string entity, string message, string extendedInfo)
		{
			this.timeStamp = timeStamp;
			this.messageClass = messageClass;
			this.facility = facility;
			this.entity = entity;
			this.message = message;
			this.extendedInfo = extendedInfo;
		}

		/// <summary>
		/// Formats the time stamp, the message and the extended info with a colon and spaces
		/// between them; a null ExtendedInfo leaves a trailing space.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}: {1} {2}", TimeStamp, Message, ExtendedInfo);
		}
	}
}
