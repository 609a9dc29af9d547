/*
 * Holds one start time for an archive, set at construction and publicly writable afterwards.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Galsanor.Core.Runtime
{
	public class ArchiveMContInfo
	{
		public DateTime start;

		public ArchiveMContInfo(DateTime start)
		{
			this.start = start;
		}
	}
}
