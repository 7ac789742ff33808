using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

/// <summary>
/// Trigger volume for marquee selection. Only colliders whose name contains "Parent" count, and
/// they select their parent node.
/// </summary>
public class MarqueeSelect : MonoBehaviour
{
	public GameObject controller;
	/// <summary>
	/// Names collected for a single undo entry. Exiting removes one matching name, so a node that
	/// enters and leaves leaves no record.
	/// </summary>
	private ArrayList marqueeSelectedItemNames;

	
	// Use this for initialization
	void Start()
	{
		// The DataController object must hold Controller, MaterialChange and UndoController.
		controller = GameObject.Find("DataController");
		marqueeSelectedItemNames = new ArrayList(); 
	}
	private void OnTriggerEnter(Collider other)
	{

		if (other.name.Contains("Parent"))
		{
            if (other.gameObject.transform.parent != null)
            {
				//add parent of node to list of selected items for movement
				controller.GetComponent<Controller>().AddToSelectedItems(other.gameObject.transform.parent.gameObject);
                controller.GetComponent<MaterialChange>().HighlightNode(other.gameObject.transform.parent.gameObject, true);
				marqueeSelectedItemNames.Add(other.gameObject.transform.parent.gameObject.name);
			}
           
		}

	}
	private void OnTriggerExit(Collider other)
	{
		if (other.name.Contains("Parent"))
		{
            if (other.gameObject.transform.parent != null)
            {
				//remove parent of node from list of selected items for movement
				controller.GetComponent<Controller>().RemoveFromSelectedItems(other.gameObject.transform.parent.gameObject);
				marqueeSelectedItemNames.Remove(other.gameObject.transform.parent.gameObject.name);
			}	
		}
	}

	/// <summary>
	/// Pushes one undo entry with every name gathered since the last push. Nothing is pushed when
	/// the list is empty, and the list is cleared afterwards.
	/// </summary>
	public void CreateMarqueeUndoAction()
    {
		if (marqueeSelectedItemNames.Count > 0)
		{
			UserUndo.UndoObject undoAction = new UserUndo.UndoObject();
			undoAction.eventType = UserUndo.UndoTypes.MarqueeSelect;
			//add all the nodes affected by marque to affected objects
			undoAction.affectedObjects.AddRange(marqueeSelectedItemNames);
			controller.GetComponent<UndoController>().PushToUndoList(undoAction);
            marqueeSelectedItemNames.Clear();
		}

	}

	// Update is called once per frame
	void Update()
	{

	}
}
