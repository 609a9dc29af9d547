/*
 * Defines the bus node of the configuration tree. A bus holds connection settings for every
 * supported connection type and bus-level options, and two concrete buses each add one option of
 * their own. The static connectionSettings table maps each ConnectionType to the names of the
 * properties it uses. BusConverter, attached to the class, filters the PropertyGrid view through
 * that table, and a change of ConnectionType in the grid makes it filter again. Hiding only
 * affects the grid: hidden settings keep their values and are still read and written by CConfig
 * through reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Galsanor.Comms;
using Galsanor.Comms.Connections;
using Galsanor.Meters;
using Galsanor.Utils;
using Galsanor.WinUtils;

namespace Galsanor.Config
{
	/// <summary>
	/// Шина: подключение, по которому опрашиваются ее приборы. PropertyGrid показывает из настроек
	/// подключения только те, что нужны выбранному ConnectionType (см. BusConverter).
	/// </summary>
	[TypeConverter(typeof(BusConverter))]
	public abstract class CBus : CNode
	{
		/// <summary>
		/// Private, so subclasses put their own options under BusCategory instead.
		/// </summary>
		private const string ConnectionCategory = "Подключение";
		protected const string BusCategory = "Шина";

		/// <summary>
		/// addressLessMode comes from the caller and the other settings get fixed defaults here; a
		/// loaded file then overwrites them attribute by attribute.
		/// </summary>
		protected CBus(CNode parent, string key, string description, bool addressLessMode)
			: base(parent, key, description)
		{
			AddressLessMode = addressLessMode;
			ComPort = "COM1";
			ComPortBaudRate = BaudRate.Baud9600;
			ComPortStopBits = StopBits.One;
			// Milliseconds, so the default 1000 is one second; InactivityTimeout, IPPort and
			// KeepaliveInterval are left at 0.
			Timeout = 1000;
			// Text settings start as empty strings rather than null, because CConfig's valueText
			// returns null for a null value and such a property is never written.
			PhoneNumber = ModemName = IPAddress = "";
			RadiusUsername = RadiusPassword = RadiusAdapterID = RadiusBusId = "";
		}

		public override NodeType NodeType
		{
			get { return NodeType.Bus; }
		}

		public override string BitmapName
		{
			get { return "bus"; }
		}

		public override bool Unique
		{
			// Several buses may share a parent, so CNode.CreateCopy does not refuse a copy just
			// because a sibling with the same key exists.
			get { return false; }
		}

		/// <summary>
		/// RefreshProperties.All makes the grid rebuild its property list after this value changes,
		/// which calls BusConverter.GetProperties again so the visible connection settings follow
		/// the new type.
		/// </summary>
		[Category(ConnectionCategory), DisplayName("тип подключения"), RefreshProperties(RefreshProperties.All), TypeConverter(typeof(EnumTypeConverter))]
		public ConnectionType ConnectionType { get; set; }

		/// <summary>
		/// Timeout is in no list of connectionSettings, so the grid shows it for every type,
		/// Offline included.
		/// </summary>
		[Category(ConnectionCategory), DisplayName("таймаут ответа, мс")]
		public int Timeout { get; set; }

		[Category(ConnectionCategory), DisplayName("COM-порт"), TypeConverter(typeof(SerialPortTypeConverter))]
		public string ComPort { get; set; }

		[Category(ConnectionCategory), DisplayName("скорость порта"), TypeConverter(typeof(EnumTypeConverter))]
		public BaudRate ComPortBaudRate { get; set; }

		[Category(ConnectionCategory), DisplayName("стоп-биты"), TypeConverter(typeof(EnumTypeConverter))]
		public StopBits ComPortStopBits { get; set; }

		[Category(ConnectionCategory), DisplayName("телефонный номер")]
		public string PhoneNumber { get; set; }

		[Category(ConnectionCategory), DisplayName("модем")]
		public string ModemName { get; set; }

		[Category(ConnectionCategory), DisplayName("разрыв при отсутствии обмена, с (0 - нет)")]
		public int InactivityTimeout { get; set; }

		[Category(ConnectionCategory), DisplayName("IP-адрес")]
		public string IPAddress { get; set; }

		[Category(ConnectionCategory), DisplayName("IP-порт")]
		public ushort IPPort { get; set; }

		[Category(ConnectionCategory), DisplayName("keepalive, с (0 - нет)")]
		public int KeepaliveInterval { get; set; }

		[Category(ConnectionCategory), DisplayName("Radius: пользователь")]
		public string RadiusUsername { get; set; }

		[Category(ConnectionCategory), DisplayName("Radius: пароль"), PasswordPropertyText(true)]
		public string RadiusPassword { get; set; }

		[Category(ConnectionCategory), DisplayName("Radius: адаптер")]
		public string RadiusAdapterID { get; set; }

		[Category(ConnectionCategory), DisplayName("Radius: шина")]
		public string RadiusBusId { get; set; }

		/// <summary>
		/// Not listed in connectionSettings, so it stays visible whatever the connection type.
		/// </summary>
		[Category(BusCategory), DisplayName("безадресный режим")]
		public bool AddressLessMode { get; set; }

		/// <summary> настройки подключения, которые нужны каждому ConnectionType </summary>
		private static readonly Dictionary<ConnectionType, string[]> connectionSettings = new Dictionary<ConnectionType, string[]>
		{
			{ ConnectionType.Offline, new string[0] },
			{ ConnectionType.SerialPort, new[] { "ComPort", "ComPortBaudRate", "ComPortStopBits" } },
			{ ConnectionType.Modem, new[] { "ModemName", "PhoneNumber", "InactivityTimeout" } },
			{ ConnectionType.TCPClient, new[] { "IPAddress", "IPPort", "KeepaliveInterval" } },
			{ ConnectionType.UDPClient, new[] { "IPAddress", "IPPort" } },
			{ ConnectionType.Radius, new[] { "IPAddress", "IPPort", "RadiusUsername", "RadiusPassword", "RadiusAdapterID", "RadiusBusId" } },
		};

		/// <summary>
		/// Свойства шины для PropertyGrid без настроек подключения других типов.
		/// </summary>
		public class BusConverter : TypeConverter
		{
			public override bool GetPropertiesSupported(ITypeDescriptorContext context)
			{
				// Returning true makes the grid ask GetProperties for the list instead of using
				// the default one.
				return true;
			}

			public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
			{
				// Every ConnectionType the grid can select needs an entry in connectionSettings,
				// because the dictionary indexer throws on a missing key.
				var shown = connectionSettings[((CBus)value).ConnectionType];
				// Union of all type-specific names; IPAddress appears in three lists, which does
				// not matter for Contains.
				var all = connectionSettings.Values.SelectMany(x => x);
				// A property is kept if the current type uses it or no type claims it; for
				// UDPClient, IPAddress and IPPort stay, KeepaliveInterval and ComPort are hidden,
				// and Timeout stays.
				return new PropertyDescriptorCollection(TypeDescriptor.GetProperties(value, attributes).Cast<PropertyDescriptor>()
					.Where(p => shown.Contains(p.Name) || !all.Contains(p.Name)).ToArray());
			}
		}
	}

	/// <summary> шина RS (приборы семейств 4L и 4M, кадры M4) </summary>
	public class CBus4 : CBus
	{
		public CBus4(CNode parent, string key, string description, bool addressLessMode)
			: base(parent, key, description, addressLessMode)
		{
			TargetBaudRate = BaudRate.Baud9600;
		}

		/// <summary> скорость, на которую протокол M4 переводит обмен с приборами </summary>
		[Category(BusCategory), DisplayName("скорость обмена M4"), TypeConverter(typeof(EnumTypeConverter))]
		public BaudRate TargetBaudRate { get; set; }
	}

	/// <summary> шина СПСеть (приборы семейства 6) </summary>
	public class CBus6 : CBus
	{
		public CBus6(CNode parent, string key, string description, bool addressLessMode)
			: base(parent, key, description, addressLessMode)
		{
			// A new bus starts in the Auto mode described on ServerNT.
			ServerNT = BusAddress.Auto;
		}

		/// <summary> сетевой адрес сервера на шине; Auto - узнать у адаптера </summary>
		[Category(BusCategory), DisplayName("адрес сервера (NT)")]
		public BusAddress ServerNT { get; set; }
	}
}
