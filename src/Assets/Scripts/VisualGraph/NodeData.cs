using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NodeGraph;
using UnityEngine;

public class NodeData : MonoBehaviour {
	public TextMesh tagText;
	public TextMesh descriptorText;
	public Assets.Scripts.NodeGraph.Scripts.NodeDataContainer localNodeData;
	
	// Controller 
	private Controller controller;

	// Called when object is initialized
	void Start ()
	{
		// controller is set only here. Undo tracking and both meta data methods need Start to have
		// run first.
		controller = FindObjectOfType<Controller>();
	}
	
	// InitNodeData initializes all the data of the NodeData object.
	public IEnumerator InitNodeData(ListNodeFunctions lnf, bool trackUndo){
		localNodeData = new Assets.Scripts.NodeGraph.Scripts.NodeDataContainer();
		localNodeData.nodeAction = lnf.nodeAction;
		localNodeData.nodeDescription = lnf.nodeDescription;
		localNodeData.nodeName = lnf.nodeName;
		localNodeData.nodeTag = lnf.nodeTag;
		localNodeData.nodeType = lnf.nodeType;
		
		// Set the Tag and Descriptor strings of the node
		SetTag(localNodeData.nodeTag);
		// A name "Add" with description "Sums" shows "Add: Sums". A null description gives "Add:
		// ".
		SetDescriptor(localNodeData.nodeName + ": " + localNodeData.nodeDescription);
		
		//Wait till the end of the frame to delete the Node Panel and set the node's name
		yield return new WaitForEndOfFrame();
		// Id is read only after the end-of-frame wait, and it is what makes each object name
		// distinct.
		int t = gameObject.GetComponent<Graph_Node_Game>().Id;
		gameObject.name = "Node-" + lnf.nodeName + "-"+ t;

		Debug.Log ("node name is " + gameObject.name);
		lnf.ToggleNodePanel (false);

		if (trackUndo) {
			//Create an Undo Change
			UserUndo.UndoObject undoCreateNode = new UserUndo.UndoObject ();
			undoCreateNode.eventType = UserUndo.UndoTypes.Create;
			// The undo entry refers to the node by its object name, so the rename above must come
			// first. For example, name "Add" with Id 3 is recorded as "Node-Add-3".
			undoCreateNode.affectedObjects.Add (gameObject.name);
			
			controller.gameObject.GetComponent<UndoController> ().PushToUndoList (undoCreateNode);
		}
	}

	/// <summary>
	/// Inits the node data from struct.
	/// </summary>
	/// <returns>The node data from struct.</returns>
	/// <param name="genericNodeData">Generic node data.</param>
	public IEnumerator InitNodeDataFromStruct(Assets.Scripts.NodeGraph.Scripts.NodeStructs.GenericNodeData genericNodeData){
		// Unlike InitNodeData, this neither renames the object, closes a node panel nor records an
		// undo entry.
		localNodeData = new Assets.Scripts.NodeGraph.Scripts.NodeDataContainer();
		localNodeData.nodeAction = genericNodeData.nodeAction;
		localNodeData.nodeDescription = genericNodeData.nodeDescription;
		localNodeData.nodeName = genericNodeData.nodeName;
		localNodeData.nodeTag = genericNodeData.nodeTag;
		localNodeData.nodeType = genericNodeData.nodeType;
		
		// Set the Tag and Descriptor strings of the node
		SetTag(localNodeData.nodeTag);
		SetDescriptor(localNodeData.nodeName + ": " + localNodeData.nodeDescription);
		
		//Wait till the end of the frame
		yield return new WaitForEndOfFrame();
	}

	

	/// <summary>
	/// Sets the meta data points.
	/// </summary>
	public void SetMetaDataPoints(){
		//Toggle the Meta Data Panel;
		controller.metaDataPanel.SetActive(true);
		
		MetaDataDisplayController mddc = controller.metaDataPanel.GetComponent<MetaDataDisplayController> ();

		// The panel is shown either way, but points are added only when it has this component.
		if (mddc != null) {

			mddc.CreateNewPoint ("Name", localNodeData.nodeName);
			mddc.CreateNewPoint ("Tag", localNodeData.nodeTag);
			mddc.CreateNewPoint ("Type", localNodeData.nodeType);
			mddc.CreateNewPoint ("Description", localNodeData.nodeDescription);
			mddc.CreateNewPoint ("Action", localNodeData.nodeAction);
		}
	}

	/// <summary>
	/// Turns the meta data panel off.
	/// </summary>
	public void TurnOffMetaData(){
	// The panel is cleared and hidden only while showDetails is true. Otherwise it is left as is.
	if(controller.gameObject.GetComponent<Controller>().showDetails == true ){
			controller.metaDataPanel.GetComponent<MetaDataDisplayController> ().DeleteAllPoints ();
			controller.metaDataPanel.SetActive(false);
		}
	}

	#region Getter and Setter Methods

	public void SetTag(string tag){
		//Set the try text of the node
		tagText.text = tag;
	}
	
	public void SetDescriptor(string descriptor){
		descriptorText.text = descriptor;
	}
	
	public void SetAction(string action){
	}
	#endregion
	// Update is called once per frame
	void Update () {
	
	}
}
