/*
 * Declares data shapes for node graph content. Composite, Event, Primitive and Tactic entries hold
 * name, descriptor and action strings, and Primitive and Tactic add a type. Plural structs wrap a
 * list of each, alongside saved node and link configurations. NodeConfiguration and
 * LinkConfiguration implement UserUndo.UndoDelete, so a deleted node or link can be kept as undo
 * data.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.NodeGraph.Scripts;
using System;

namespace Assets.Scripts.NodeGraph.Scripts
{
	public class NodeStructs {
		[Serializable]
		public struct Composite{
			public string Name;
			public string Descriptor;
			public string Action;	
		}
		[Serializable]
		public struct Composites{
			public List<Composite> Composite;
		}
		[Serializable]
		public struct Event{
			public string Name;
			public string Descriptor;
			public string Action;	
		}
		public struct Events{
			public List<Event> Event;
		}
		[Serializable]
		public struct LinkConfiguration : UserUndo.UndoDelete{
			public string linkName;
			public string connectionStart;
			public string connectionEnd;
			/// <summary>
			/// data boxes this struct, so the undo entry holds a copy and later changes to the
			/// original do not reach it.
			/// </summary>
			public UserUndo.FieldType fieldType => UserUndo.FieldType.Link;
			public object data => this;
		}
		public struct Links{
			public List<LinkConfiguration> LinkConfiguration;
		}
		[Serializable]
		public struct NodeConfiguration : UserUndo.UndoDelete{
			public string nodeName;
			public string nodeTag;
			/// <summary>
			/// Position is kept as text, so restoring the node means parsing it.
			/// </summary>
			public string nodePosition;
			public string nodeGameObjectName;
			public UserUndo.FieldType fieldType => UserUndo.FieldType.Node;
			public object data => this;
		}
		public struct Nodes{
			public List<NodeConfiguration> NodeConfiguration;
		}
		[Serializable]
		public struct Primitive{
			public string Name;
			public string Type;
			public string Descriptor;
			public string Action;	
		}
		public struct Primitives{
			public List<Primitive> Primitive;
		}
		[Serializable]
		public struct Tactic{
			public string Name;
			public string Type;
			public string Descriptor;
			public string Action;	
		}
		public struct Tactics{
			public List<Tactic> Tactic;
		}

		/// <summary>
		/// Same five fields as NodeDataContainer; NodeData.InitNodeDataFromStruct copies them
		/// across, and as a struct it is copied on each pass.
		/// </summary>
		public struct GenericNodeData{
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
}
