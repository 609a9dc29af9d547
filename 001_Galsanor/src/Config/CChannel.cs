using System.ComponentModel;
using System.Linq;

namespace Galsanor.Config
{
	/// <summary>
	/// Канал прибора. Key - префикс канала, Index - номер экземпляра из Start..Start+Count-1
	/// (0 - общесистемный); имя по умолчанию - префикс и номер ("ТВ1"), у канала 0 - префикс.
	/// </summary>
	public class CChannel : CNode
	{
		private readonly int start, count;

		public CChannel(CCounter parent, string key, string description, int start, int count)
			: base(parent, key, description)
		{
			this.start = start;
			this.count = count;
			setIndex(start);
		}

		public override NodeType NodeType
		{
			get { return NodeType.Channel; }
		}

		public override string BitmapName
		{
			get { return Index == 0 ? "sys_ch" : "pipe"; }
		}

		public override bool Unique
		{
			get { return count <= 1; }
		}

		[Category("Канал"), DisplayName("номер канала"), ReadOnly(true)]
		public int Index { get; set; }

		private void setIndex(int index)
		{
			Index = index;
			Name = index > 0 ? Key + index : Key;
		}

		/// <summary> копия с первым свободным у newParent номером; null, если свободных нет </summary>
		public override CNode CreateCopy(CNode newParent)
		{
			var copy = base.CreateCopy(newParent) as CChannel;
			if (copy == null) return null;
			for (int i = start; i < start + count; i++) {
				if (!newParent.Leafs.OfType<CChannel>().Any(x => x.Key == Key && x.Index == i)) {
					copy.setIndex(i);
					return copy;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Структура или массив параметров прибора семейства 6. Key - адрес параметра.
	/// </summary>
	public class CContainer6 : CNode
	{
		private readonly string kind;

		/// <param name="kind">"structure" или "array"</param>
		public CContainer6(CNode parent, string name, string address, string kind, int ordinal, string description)
			: base(parent, address, description)
		{
			Name = name;
			this.kind = kind;
			Ordinal = ordinal;
		}

		public override NodeType NodeType
		{
			get { return NodeType.Container; }
		}

		public override string BitmapName
		{
			get { return kind == "array" ? "tag_array" : "structure"; }
		}

		[Category("Тег"), DisplayName("номер параметра")]
		public int Ordinal { get; private set; }
	}
}
