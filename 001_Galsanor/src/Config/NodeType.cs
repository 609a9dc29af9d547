/*
 * Node kinds for the configuration tree, plus aliases sharing their values.
 */
namespace Galsanor.Config
{
	public enum NodeType
	{
		Root, Bus, Channel, Counter, Container, Item,
		RootNode = Root, BUS = Bus, ITEM = Item
	}
}
