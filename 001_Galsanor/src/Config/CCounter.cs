/*
 * Models a meter attached to a bus as a configuration node that keeps its Meter model object and
 * user settings. There is one subclass per device family; only the 4M variant adds a setting. The
 * 6 variant always passes a null comment, which becomes an empty one.
 */
using System.ComponentModel;
using Galsanor.Meters;

namespace Galsanor.Config
{
	/// <summary>
	/// Прибор на шине. Key - ключ модели (Meter), NT - его сетевой адрес.
	/// </summary>
	public abstract class CCounter : CNode
	{
		protected const string CounterCategory = "Прибор";

		protected CCounter(CNode parent, string key, string description, Meter meter, string comment)
			: base(parent, key, description)
		{
			Meter = meter;
			// A null comment is stored as an empty string, so Comment is never null after
			// construction.
			Comment = comment ?? "";
		}

		public override NodeType NodeType
		{
			get { return NodeType.Counter; }
		}

		public override string BitmapName
		{
			// The picture is chosen by key prefix: "SPG" gives "gas", "LGK" gives "flow", and any
			// other key gives "heat".
			get { return Key.StartsWith("SPG") ? "gas" : Key.StartsWith("LGK") ? "flow" : "heat"; }
		}

		public override bool Unique
		{
			get { return false; }
		}

		/// <summary>
		/// Browsable(false) and a private setter both keep CConfig from storing the model; it comes
		/// only from the reference node being copied.
		/// </summary>
		[Browsable(false)]
		public Meter Meter { get; private set; }

		/// <summary>
		/// A byte, so addresses range from 0 to 255; it defaults to 0 until set or loaded.
		/// </summary>
		[Category(CounterCategory), DisplayName("сетевой адрес (NT)")]
		public byte NT { get; set; }

		/// <summary> раз в сутки ставить часы прибора по часам сервера </summary>
		[Category(CounterCategory), DisplayName("синхронизация часов")]
		public bool TimeSync { get; set; }
	}

	public class CCounter4L : CCounter
	{
		public CCounter4L(CNode parent, string key, string description, Galsanor4L meter, string comment)
			: base(parent, key, description, meter, comment)
		{
		}
	}

	public class CCounter4M : CCounter
	{
		public CCounter4M(CNode parent, string key, string description, Galsanor4M meter, string comment)
			: base(parent, key, description, meter, comment)
		{
		}

		/// <summary> номер папки архивов в запросах архива M4 </summary>
		[Category(CounterCategory), DisplayName("папка архивов")]
		public ushort ArchiveFolder { get; set; }
	}

	public class CCounter6 : CCounter
	{
		public CCounter6(CNode parent, string key, string description, Galsanor6 meter)
			: base(parent, key, description, meter, null)
		{
		}
	}
}
