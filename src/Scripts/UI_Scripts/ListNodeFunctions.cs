using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.NodeGraph.Scripts;

/// <summary>
/// One entry in the node list UI. Hovering it fills the metadata panel, and collapsing or expanding
/// it resizes this entry and all its ancestors.
/// </summary>
public class ListNodeFunctions : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public GameObject childrenPanel;
	public GameObject arrowButton;
	public List<GameObject> childrenInPanel;
	public Color hoverColor;
	public GameObject ThreeDNodePrefab;
	public ListNodeFunctions parentNode;
	public int childCount = 0;

	private JsonController controller;
	private GameObject metaDataPnl;
	public string nodeTag {get;set;}
	public string nodeName {get; set;}
	public string nodeDescription {get; set;}
	public string nodeType {get;set;}
	public string nodeAction {get;set;}

	

	// Use this for initialization
	void Start()
	{
		//assign the controller
		controller = FindObjectOfType<JsonController>();
		childrenInPanel = new List<GameObject>();
		metaDataPnl = controller.gameObject.GetComponent<Controller>().metaDataPanel;
	}
	public void ToggleArrowButton(bool status)
	{
		//disable or enable the arrow button 
		arrowButton.GetComponent<Button>().interactable = status;
	}
	public void OnPointerEnter(PointerEventData pointerEventData)
	{
		SetTextColor(true);
		//control if the nodeName exist
		if (nodeName!=null && controller.gameObject.GetComponent<Controller>().showDetails)
		{
			//activate the meta data panel
			metaDataPnl.SetActive(true);
			SetMetaDataPoints();
		}
		
	}

	private IEnumerator CheckMetaDataPnl()
    {
		yield return new WaitForEndOfFrame();

    }

	public void OnPointerExit(PointerEventData pointerEventData)
	{
		SetTextColor(false);
		// Points are deleted before hiding because CreateNewPoint skips titles that already exist.
		// This lets the next hover rebuild them.
		if (nodeName != "" && (controller.gameObject.GetComponent<Controller>().showDetails))
		{
			metaDataPnl.GetComponent<MetaDataDisplayController>().DeleteAllPoints();
			metaDataPnl.SetActive(false);
		}
	}

	public void SetTextColor(bool status)
	{
		// buttons[1] is the second Button in child order, and its Text is the entry label. The
		// entry needs at least two buttons.
		Button[] buttons = gameObject.GetComponentsInChildren<Button>();
		if (status)
		{
			buttons[1].GetComponentInChildren<Text>().color = hoverColor;
		}
		else
		{
			buttons[1].GetComponentInChildren<Text>().color = Color.black;
		}
	}

	//sets a new text for the node
	public void SetText(string text)
    {
		Button[] buttons = gameObject.GetComponentsInChildren<Button>();
		buttons[1].GetComponentInChildren<Text>().text=text;
    }

	//sets new text points for the meta data panel
	public void SetMetaDataPoints()
    {
		if (nodeName != null)
		{
			MetaDataDisplayController metaController = metaDataPnl.GetComponent<MetaDataDisplayController>();
			if (metaController != null)
			{
				metaController.CreateNewPoint("Name", nodeName);
				metaController.CreateNewPoint("Tag", nodeTag);
				metaController.CreateNewPoint("Type", nodeType);
				metaController.CreateNewPoint("Description", nodeDescription);
				metaController.CreateNewPoint("Action", nodeAction);
			}
		}
    }

	//adds a node to the children panel
	public void AddToChildrenPanel(GameObject child)
	{
		ToggleArrowButton(true);
		//update number of children node the parent has 
		child.transform.SetParent(childrenPanel.transform);
		childrenInPanel.Add(child);
		child.GetComponent<ListNodeFunctions>().parentNode = this;
		// childCount sets how many size steps ChangeLayoutSize applies.
		childCount++;
    }

	//toggles the panel that the node is in
	public void ChangeLayoutSize(bool expand)
	{
		if (expand)
		{
			if (controller != null)
			{
				// Each child adds nodeExpandSize to this entry and to every ancestor. With 3
				// children and a size of 30, each of them grows by 90. Expand and collapse must
				// alternate or heights drift. Nothing happens while controller is unset.
				for (int i = 0; i < childCount; i++)
				{
					ChangeLayoutSizeByMargin(expand);
					ChangeSizeOfParentListNodes(expand);
				}
	
				childrenPanel.SetActive(true);
			}

		}
		else
		{
			if (controller != null)
			{
				for (int i = 0; i < childCount; i++)
				{
					ChangeLayoutSizeByMargin(expand);
					ChangeSizeOfParentListNodes(expand);
				}
				childrenPanel.SetActive(false);
			}
		}
	}

	public void ChangeLayoutSizeByMargin(bool status)
	{
		if (status)
		{
			//add size to this node
			gameObject.GetComponent<LayoutElement>().preferredHeight+=controller.nodeExpandSize;

		}
		else
		{
			//remove size from this node
			gameObject.GetComponent<LayoutElement>().preferredHeight-=controller.nodeExpandSize;

		}
	}

	//change the size of the parent layout nodes to give the child groups enough room to expand 
	public void ChangeSizeOfParentListNodes(bool status)
	{
		// The recursion stops at the root entry, whose parentNode is null.
		if (parentNode != null)
		{
			parentNode.ChangeLayoutSizeByMargin(status);
			parentNode.ChangeSizeOfParentListNodes(status);
		}
			
	}

	//this method is for when the user presses a button to create a new 3D node from the ui
	public void Create3dNode()
    {
		//spin up the node and drop it in space
		if (childCount == 0)
		{
			//find the gameObject to parent this node 
			GameObject parentGO = GameObject.Find("NodeManager");
			//instantiate the node
			GameObject node = Instantiate(ThreeDNodePrefab, parentGO.transform);

			//use the create panel to decide where in space to spawn the new node
			//find the create pannel in the scene
			GameObject createPnl = GameObject.Find("pnlCreate");
			//find its 3d world cords and set the depth component
			Vector3 pos = createPnl.transform.position;
			// ScreenToWorldPoint reads z as the distance from the camera. The same value is reused
			// as the node's world z.
			pos.z = 0.78313f;
			//convert the cords and add the same depth back to the z-value
			Vector3 toPanel = Camera.main.ScreenToWorldPoint(pos);
			//apply it to the node's position
			
			node.transform.position = new Vector3(toPanel.x, toPanel.y, 0.78313f);

			//set the data of the node
			StartCoroutine(node.GetComponent<NodeData>().InitNodeData(this, true));

			//add these 3d nodes to the names tab in the scene's controller
			var sceneController = controller.gameObject.GetComponent<Controller>();
			sceneController.created3dNodes.Add(node);
			sceneController.overNodePanel = false;

			//reset the cursor
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			metaDataPnl.SetActive(false);
		}
		else
		{
			//close the branch
			transform.Find("btnArrow").gameObject.GetComponent<Button>().onClick.Invoke();
			Debug.Log("Nothing will be created");
		}
		
	}
	//expands this node the way its arrow button does, when it is collapsed
	public void SelectNode()
	{
		// Only expands. An open panel is left as it is.
		if (!childrenPanel.activeSelf)
			arrowButton.GetComponent<Button>().onClick.Invoke();
	}

	public void ToggleNodePanel(bool status)
	{
		//activate or disable the node creation panel
		controller.gameObject.GetComponent<Controller>().nodeCreatePanel.SetActive(status);
		
	}
}
