/*
 * Holds one node's tag, name, description, type and action as plain strings; NodeData fills it
 * from a panel or a struct and reads it back for display and metadata.
 */
using UnityEngine;
namespace Assets.Scripts.NodeGraph.Scripts
{
    public class NodeDataContainer  {
	private string _nodeTag;
	public string nodeTag{
		get{
			return _nodeTag;
		}
		set{
			_nodeTag = value;
		}
	}

	private string _nodeName;
	public string nodeName{
		get{
			return _nodeName;
		}
		set{
			_nodeName = value;
		}
	}

	private string _nodeDescription;
	public string nodeDescription{
		get{
			return _nodeDescription;
		}
		set{
			_nodeDescription = value;
		}
	}

	private string _nodeType;
	public string nodeType{
		get{
			return _nodeType;
		}
		set{
			_nodeType = value;
		}
	}

	private string _nodeAction;
	public string nodeAction{
		get{
			return _nodeAction;
		}
		set{
			_nodeAction = value;
		}
	}
}


}
