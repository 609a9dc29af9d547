/*
 * Base for runtime objects: it keeps the configuration node given at construction in a readonly
 * field and exposes that node's name, path, description and comment by reading it on each access.
 */
using System;
using Galsanor.Config;

namespace Galsanor.Core.Runtime
{    
	public abstract class RuntimeNode
	{
		internal readonly CNode cfgNode;

		public RuntimeNode(CNode configNode)
		{
			cfgNode = configNode;
		}

		public String Name
		{
			get { return cfgNode.Name; }
		}

		public String NamePath
		{
			get { return cfgNode.NamePath; }
		}

		public String Description
		{
			get { return cfgNode.Description; }
		}

		public String Comment
		{
			get { return cfgNode.Comment; }
		}
	}
}
