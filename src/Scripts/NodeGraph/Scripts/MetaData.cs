/*
 * Holds a string-to-string dictionary, created empty in the constructor so it starts non-null.
 */
using System.Collections.Generic;

namespace Assets.Scripts.NodeGraph.Scripts
{
	internal class MetaData
	{
		public Dictionary<string, string> dicMetaData { get; set; }

		public MetaData()
		{
			dicMetaData = new Dictionary<string, string>();
		}
	}
}
