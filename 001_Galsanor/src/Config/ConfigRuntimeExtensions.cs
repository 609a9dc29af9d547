using System;
using System.Collections.Generic;

namespace Galsanor.Config.ConfigRuntimeExtensions
{
	/// <summary>
	/// Обход конфигурационного дерева для среды выполнения.
	/// </summary>
	public static class NodeExtensions
	{
		/// <summary>
		/// Вызывает proc для узла и всех его потомков (узел раньше подузлов); подузлы, которые proc
		/// добавляет обходимому узлу, тоже обходятся.
		/// </summary>
		public static void Enumerate(this CNode node, Action<CNode> proc)
		{
			proc(node);
			foreach (CNode leaf in node.Leafs)
				leaf.Enumerate(proc);
		}

		/// <summary> добавляет в items все теги ветви </summary>
		public static void GetItemsFlat(this CNode node, ref List<CItem> items)
		{
			var list = items;
			node.Enumerate(n => { if (n is CItem) list.Add((CItem)n); });
		}

		/// <summary>
		/// Узел по OPC-адресу (именам через точку) от node; null, если такого нет.
		/// </summary>
		public static CNode FollowNamePath(this CNode node, string path)
		{
			foreach (var name in path.Split('.')) {
				if (node == null) break;
				node = node.Leafs.GetLeaf(name);
			}
			return node;
		}
	}
}
