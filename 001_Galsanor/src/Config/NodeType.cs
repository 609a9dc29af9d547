namespace Galsanor.Config
{
	public enum NodeType
	{
		Root, Bus, Channel, Counter, Container, Item
	}
}
