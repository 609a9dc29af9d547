using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Galsanor.Config
{
	/// <summary>
	/// Узел конфигурационного дерева. Key - неизменный ключ узла справочной конфигурации
	/// (ReferenceConfig), Name - имя узла в OPC-адресе (NamePath), его задает пользователь.
	/// Узел пользовательской конфигурации - копия узла справочной с тем же KeyPath.
	/// </summary>
	public abstract class CNode
	{
		protected CNode(CNode parent, string key, string description)
		{
			Parent = parent;
			Key = key;
			Name = key;
			Description = description;
			Comment = "";
			Leafs = new MemberCollection(this);
		}

		[Category("Общие"), DisplayName("ключ")]
		public string Key { get; private set; }

		[Category("Общие"), DisplayName("имя")]
		public string Name { get; set; }

		/// <summary> ключи от корня ("config") через точку: адрес узла в ReferenceConfig.Items </summary>
		[Browsable(false)]
		public string KeyPath
		{
			get { return Parent == null ? Key : Parent.KeyPath + "." + Key; }
		}

		/// <summary> имена без корня через точку: OPC-адрес узла </summary>
		[Category("Общие"), DisplayName("OPC-адрес")]
		public string NamePath
		{
			get { return Parent == null ? "" : Parent.Parent == null ? Name : Parent.NamePath + "." + Name; }
		}

		[Category("Общие"), DisplayName("описание")]
		public string Description { get; private set; }

		[Category("Общие"), DisplayName("комментарий")]
		public string Comment { get; set; }

		[Browsable(false)]
		public CNode Parent { get; internal set; }

		[Browsable(false)]
		public MemberCollection Leafs { get; private set; }

		[Browsable(false)]
		public abstract NodeType NodeType { get; }

		/// <summary> объект времени выполнения (шина, прибор, тег); не сохраняется </summary>
		[Browsable(false)]
		public object RuntimeElement { get; set; }

		/// <summary> узел дерева в окне конфигуратора; не сохраняется и не копируется </summary>
		[Browsable(false)]
		public object Tag { get; set; }

		/// <summary> ключ картинки узла в дереве конфигуратора </summary>
		[Browsable(false)]
		public abstract string BitmapName { get; }

		/// <summary> справочная конфигурация допускает у родителя один такой узел </summary>
		[Browsable(false)]
		public virtual bool Unique
		{
			get { return true; }
		}

		[Browsable(false)]
		public CConfig OwnerConfig
		{
			get
			{
				CNode n = this;
				while (n.Parent != null)
					n = n.Parent;
				return n as CConfig;
			}
		}

		/// <summary>
		/// Копия узла (без подузлов) для добавления в newParent; null, если справочная конфигурация
		/// не допускает его там: другой родитель или такой единственный узел уже есть.
		/// </summary>
		public virtual CNode CreateCopy(CNode newParent)
		{
			if (Parent == null || newParent == null || !string.Equals(Parent.KeyPath, newParent.KeyPath, StringComparison.OrdinalIgnoreCase))
				return null;
			if (Unique && newParent.Leafs.KeyExist(Key))
				return null;
			return (CNode)Clone(newParent);
		}

		/// <summary>
		/// Меняет имя так, чтобы среди соседей не было такого же.
		/// </summary>
		public void ConstrainNameUniqueness()
		{
			if (Parent == null) return;
			string baseName = Name;
			for (int n = 2; Parent.Leafs.Cast<CNode>().Any(x => x != this && string.Equals(x.Name, Name, StringComparison.OrdinalIgnoreCase)); n++)
				Name = baseName + "-" + n;
		}

		/// <summary>
		/// Копия узла с теми же ключом и описанием определения под newParent, без подузлов и связей
		/// с окном и объектами времени выполнения.
		/// </summary>
		public virtual object Clone(CNode newParent)
		{
			var copy = (CNode)MemberwiseClone();
			copy.Parent = newParent;
			copy.Leafs = new MemberCollection(copy);
			copy.Tag = null;
			copy.RuntimeElement = null;
			return copy;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Подузлы узла. Перечислитель идет по позициям, поэтому переживает добавление узлов во время
	/// обхода (поток шины держит его все время работы и сбрасывает Reset).
	/// </summary>
	public class MemberCollection : IEnumerable
	{
		private readonly CNode owner;
		private readonly List<CNode> items = new List<CNode>();

		internal MemberCollection(CNode owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return items.Count; }
		}

		public void Add(CNode node)
		{
			node.Parent = owner;
			items.Add(node);
			changed();
		}

		public bool Remove(CNode node)
		{
			if (!items.Remove(node)) return false;
			changed();
			return true;
		}

		internal void Clear()
		{
			items.Clear();
		}

		public bool KeyExist(string key)
		{
			return items.Any(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary> подузел по имени (Name) или null </summary>
		public CNode GetLeaf(string name)
		{
			return items.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public void Sort(Comparison<CNode> comparison)
		{
			items.Sort(comparison);
		}

		public IEnumerator GetEnumerator()
		{
			return new Enumerator(items);
		}

		private void changed()
		{
			var cfg = owner.OwnerConfig;
			if (cfg != null) cfg.Modified = true;
		}

		private class Enumerator : IEnumerator
		{
			private readonly List<CNode> items;
			private int index = -1;
			private CNode current;

			public Enumerator(List<CNode> items)
			{
				this.items = items;
			}

			public object Current
			{
				get { return current; }
			}

			public bool MoveNext()
			{
				if (index + 1 >= items.Count) return false;
				current = items[++index];
				return true;
			}

			public void Reset()
			{
				index = -1;
				current = null;
			}
		}
	}
}
