using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Galsanor.Config.ConfigRuntimeExtensions;

namespace Galsanor.Config
{
	/// <summary>
	/// Конфигурация сервера (корень дерева, ключ "config") и ее файл .ocf:
	/// &lt;config Name=".."&gt; с вложенными &lt;node key=".." Свойство=".." ..&gt; - ключ узла
	/// справочной конфигурации и свойства узла, которые задает пользователь (открытые, с открытой
	/// записью, видимые в PropertyGrid), если они отличаются от свойств справочного узла.
	/// При загрузке каждый узел заново копируется из ReferenceConfig.Items по KeyPath; узлы,
	/// которых там нет, пропускаются с сообщением.
	/// </summary>
	public class CConfig : CNode
	{
		public const string RootKey = "config";
		private const string NodeElement = "node", KeyAttribute = "key";

		private readonly Action<string, string, string> onMessage;

		/// <param name="onMessage">сообщения о загрузке: объект, сообщение, подробности</param>
		public CConfig(Action<string, string, string> onMessage)
			: base(null, RootKey, "конфигурация сервера")
		{
			this.onMessage = onMessage;
			Name = "конфигурация";
			FileName = "";
		}

		/// <summary>
		/// Загружает файл; файл, который не является конфигурацией, - исключение.
		/// </summary>
		public CConfig(string fileName, Action<string, string, string> onMessage)
			: this(onMessage)
		{
			XElement root;
			try {
				root = XDocument.Load(fileName).Root;
			}
			catch (XmlException ex) {
				throw new Exception("файл \"" + fileName + "\" не является файлом конфигурации", ex);
			}
			if (root.Name != RootKey)
				throw new Exception("файл \"" + fileName + "\" не является файлом конфигурации");
			readProperties(this, root);
			loadLeafs(this, root);
			FileName = fileName;
			Modified = false;
		}

		public override NodeType NodeType
		{
			get { return NodeType.Root; }
		}

		public override string BitmapName
		{
			get { return "server"; }
		}

		[Browsable(false)]
		public string FileName { get; private set; }

		/// <summary> есть несохраненные изменения: узлы добавлены, удалены или изменены </summary>
		[Browsable(false)]
		public bool Modified { get; internal set; }

		public void Save(string fileName)
		{
			var root = new XElement(RootKey);
			writeNode(this, root);
			new XDocument(root).Save(fileName);
			FileName = fileName;
			Modified = false;
		}

		/// <summary>
		/// Освобождает дерево: связи узлов с окном и объектами времени выполнения и сами узлы.
		/// </summary>
		public void Clear()
		{
			this.Enumerate(n => { n.Tag = null; n.RuntimeElement = null; });
			Leafs.Clear();
		}

		/// <summary> вызывается после правки свойств узла в PropertyGrid </summary>
		public void NodePropertiesChanged()
		{
			Modified = true;
		}

		#region файл
		/// <summary> свойства узла, которые хранит файл: Name первым </summary>
		private static PropertyInfo[] storedProperties(CNode node)
		{
			return node.GetType().GetProperties()
				.Where(p => p.GetSetMethod() != null && p.GetIndexParameters().Length == 0
					&& p.GetCustomAttributes(typeof(BrowsableAttribute), true).Cast<BrowsableAttribute>().All(b => b.Browsable))
				.OrderBy(p => { int depth = 0; for (var t = p.DeclaringType; t != null; t = t.BaseType) depth++; return depth; }).ToArray();
		}

		private static string valueText(PropertyInfo p, CNode node)
		{
			object value = p.GetValue(node, null);
			return value == null ? null : value is Enum ? value.ToString() : TypeDescriptor.GetConverter(p.PropertyType).ConvertToInvariantString(value);
		}

		/// <summary> пишет свойства, которые отличаются от тех, что узел получит при загрузке и без них </summary>
		private static void writeNode(CNode node, XElement el)
		{
			CNode origin = null;
			if (node.Parent == null)
				origin = new CConfig(null);
			else
				ReferenceConfig.Items.TryGetValue(node.KeyPath, out origin);
			foreach (var p in storedProperties(node)) {
				string text = valueText(p, node);
				if (text != null && (origin == null || text != valueText(p, origin)))
					el.SetAttributeValue(p.Name, text);
			}
			foreach (CNode leaf in node.Leafs) {
				var child = new XElement(NodeElement, new XAttribute(KeyAttribute, leaf.Key));
				writeNode(leaf, child);
				el.Add(child);
			}
		}

		private void readProperties(CNode node, XElement el)
		{
			var props = storedProperties(node);
			foreach (var a in el.Attributes().Where(x => x.Name != KeyAttribute)) {
				var p = props.FirstOrDefault(x => x.Name == a.Name.LocalName);
				try {
					if (p == null) throw new Exception("неизвестное свойство");
					p.SetValue(node, p.PropertyType.IsEnum ? Enum.Parse(p.PropertyType, a.Value)
						: TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString(a.Value), null);
				}
				catch (Exception ex) {
					message(node.NamePath, "свойство " + a.Name + "=\"" + a.Value + "\" не загружено", ex.Message);
				}
			}
		}

		private void loadLeafs(CNode parent, XElement el)
		{
			foreach (var x in el.Elements(NodeElement)) {
				string keyPath = parent.KeyPath + "." + (string)x.Attribute(KeyAttribute);
				CNode refNode, node = null;
				if (ReferenceConfig.Items.TryGetValue(keyPath, out refNode))
					node = refNode.CreateCopy(parent);
				if (node == null) {
					message(parent.NamePath + "." + (string)x.Attribute("Name"),
						refNode == null ? "элемент не найден в справочной конфигурации и пропущен" : "элемент не может быть добавлен и пропущен",
						keyPath);
					continue;
				}
				readProperties(node, x);
				parent.Leafs.Add(node);
				loadLeafs(node, x);
			}
		}

		private void message(string entity, string text, string extendedInfo)
		{
			if (onMessage != null) onMessage(entity.TrimStart('.'), text, extendedInfo);
		}
		#endregion
	}
}
