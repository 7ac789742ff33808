/*
 * Keeps a bounded, newest-first list of UndoObject records and reverses the latest one when Left
 * Control is held and Z is pressed. HandleUndoActions picks the reversal by eventType: selection
 * changes are flipped through Controller and MaterialChange, moves put nodes back at stored
 * positions and refresh their links, creations are deleted, and deletions are rebuilt by a
 * coroutine that restores entries one per frame. Objects are found again by GameObject name, so
 * reinstated nodes get their old names back. ConfigInstantation and a Controller are read from
 * this GameObject, MaterialChange from the Controller found at Start.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NodeGraph;
using UserUndo;
using static Assets.Scripts.NodeGraph.Scripts.NodeStructs;

public class UndoController : MonoBehaviour
{
    /// <summary>
    /// Index 0 is the most recent action; at most numberOfUndos entries are kept.
    /// </summary>
    public ArrayList undoList;
    public int numberOfUndos = 20;

    public GameObject ThreeDNodePrefab;

    Controller controller;

    // Start is called before the first frame update
    void Start()
    {
        undoList = new ArrayList(numberOfUndos);
        controller = FindObjectOfType<Controller>();
    }

    public void PushToUndoList(UndoObject uObject)
    {
        // When full, the oldest entry at the end is dropped before inserting at the front: with 20
        // stored, index 19 goes and the count stays 20.
        if (undoList.Count == numberOfUndos) // if the undoList is already full. Pop off the back
        {
            undoList.RemoveAt(numberOfUndos - 1);
        }
        undoList.Insert(0, uObject);
        Debug.Log(uObject.eventType + " was just pushed");
    }

    /// <summary>
    /// Removes and returns the most recent entry, or null when the list is empty.
    /// </summary>
    public UndoObject PopFromUndoList()
    {
        UndoObject returnUndoObject;
        if (undoList.Count > 0)
        {
            returnUndoObject = undoList[0] as UndoObject;
            undoList.RemoveAt(0);
            Debug.Log(returnUndoObject.eventType + " was just popped");
            return returnUndoObject;
        }
        else
        {
            return null;
        }
    }

    public void ClearUndoList()
    {
        undoList.Clear();
    }

    // Update is called once per frame
    void Update()
    {
        // GetKeyDown fires only on the frame Z goes down, so holding both keys undoes one step,
        // not one per frame.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Z))
        {

            UndoObject uObject = PopFromUndoList();
            if (uObject != null)
            {
                HandleUndoActions(uObject);
            }
        }
    }

    /// <summary>
    /// Reverses one recorded action. For Delete and ClearAll, affectedObjects holds UndoDelete
    /// entries; for the other cases it holds GameObject names.
    /// </summary>
    public void HandleUndoActions(UndoObject undoObject)
    {
        switch (undoObject.eventType)
        {
            case UndoTypes.Deselect: //If an object is deselected. repeat on it reselecting the object

                foreach (string goName in undoObject.affectedObjects)
                {
                    GameObject uGameObject = GameObject.Find(goName);
                    controller.AddToSelectedItems(uGameObject);
                    // A found object without NodeData is treated as a link.
                    if (uGameObject.GetComponent<NodeData>() != null) // Node
                    {
                        controller.GetComponent<MaterialChange>().HighlightNode(uGameObject, true);
                    }
                    else // Link
                    {
                        controller.GetComponent<MaterialChange>().HighlightLink(uGameObject, true);
                    }
                }
                break;
            case UndoTypes.Select: //If an object is selected. Repeat on it and deselect the item

                foreach (string goName in undoObject.affectedObjects)
                {
                    GameObject uGameObject = GameObject.Find(goName);
                    controller.RemoveFromSelectedItems(uGameObject);
                    if (uGameObject.GetComponent<NodeData>() != null) // Node
                    {
                        controller.GetComponent<MaterialChange>().HighlightNode(uGameObject, false);
                    }
                    else // Link
                    {
                        controller.GetComponent<MaterialChange>().HighlightLink(uGameObject, false);
                    }
                }
                break;
                    
            case UndoTypes.MoveSingle: // If a single node is moves. Move the single node back
                
                // Only the first moveDict entry is used: its key is the node's GameObject name,
                // its value the position before the move.
                GameObject singleNode = GameObject.Find(undoObject.moveDict.ElementAt(0).Key); //Grab the pair from the list
                Vector3 previousPos = undoObject.moveDict.ElementAt(0).Value;
                singleNode.transform.position = previousPos; //reverse the position back
                // After the move, the Body child's links are gathered, moved and their colliders
                // set up again, in that order.
                singleNode.transform.Find("Body").gameObject.GetComponent<NodeBody>().GetLinks();
                singleNode.transform.Find("Body").gameObject.GetComponent<NodeBody>().MoveLinks();
                singleNode.transform.Find("Body").gameObject.GetComponent<NodeBody>().SetupLinkColliders();

                break;
            case UndoTypes.MoveGroup:// If a groups of nodes is moved. Move the group back to its original position
                GameObject groupRoot = GameObject.Find(undoObject.moveDict.ElementAt(0).Key);//get the group root
                Vector3 prevPos = undoObject.moveDict.ElementAt(0).Value;

                ArrayList groupNodes = new ArrayList();

                foreach(string s in undoObject.affectedObjects) //move the nodes with the parent again
                {
                    GameObject childObj = GameObject.Find(s);
                    // Children are reparented under the group root before it moves, so setting the
                    // root's position carries them back too.
                    childObj.transform.parent = groupRoot.transform;
                    groupNodes.Add(childObj);
                }

                groupRoot.transform.position = prevPos; //set the group back

                foreach (GameObject gameObject in groupNodes)
                {
                    NodeBody body = gameObject.transform.Find("Body").gameObject.GetComponent<NodeBody>();
                    body.GetLinks();
                    body.MoveLinks();
                    body.SetupLinkColliders();
                }
                groupRoot.GetComponent<MultiSelectActions>().PositionGizmo();
                break;
            case UndoTypes.Delete:
            case UndoTypes.ClearAll:
                Debug.Log(undoObject.affectedObjects.Count);
                StartCoroutine(ReinstateObjects(undoObject.affectedObjects));
                break;
            case UndoTypes.Create:
                // affectedObjects[0] names the created object; if it no longer exists, popping the
                // entry is the only effect.
                GameObject createdObject = GameObject.Find(undoObject.affectedObjects[0] as string);
                Debug.Log("will Destroy " + undoObject.affectedObjects[0]);
                if (createdObject != null)
                {
                    gameObject.GetComponent<Controller>().DeleteObject(createdObject,false);
                }
                break;
            case UndoTypes.MarqueeSelect:
                foreach (string goName in undoObject.affectedObjects)
                {
                    GameObject selectedGameObject = GameObject.Find(goName);
                    controller.RemoveFromSelectedItems(selectedGameObject);
                    // Unlike Select, only nodes are unhighlighted here; links leave the selection
                    // with no highlight change.
                    if (selectedGameObject.GetComponent<NodeData>() != null) // Node
                    {
                        controller.GetComponent<MaterialChange>().HighlightNode(selectedGameObject, false);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Entries are restored in list order: nodes wait for the next frame, links for end of frame. A
    /// link is only restored when both end nodes already exist, so nodes must come before their
    /// links.
    /// </summary>
    IEnumerator ReinstateObjects(ArrayList undoObjects)
    {
        foreach(UndoDelete ud in undoObjects)
        {
            if(ud.fieldType == FieldType.Node)
            {
                ReinstateNode(ud.data);
                yield return null;
            }
            else
            {
                ReinstateLink(ud.data);
                yield return new WaitForEndOfFrame();
            }
        }
    }

    public void ReinstateNode(object uData)
    {
        NodeConfiguration obj = (NodeConfiguration) uData;

        //Create the go
        GameObject Manager = GameObject.Find("NodeManager");
        // The node is instantiated under the object named NodeManager.
        GameObject ThreeDNode = Instantiate(ThreeDNodePrefab, Manager.transform);
        //Assign materials and information

        ThreeDNode.transform.position = gameObject.GetComponent<ConfigInstantation>().StringToVector3(obj.nodePosition);
        GenericNodeData genData = gameObject.GetComponent<ConfigInstantation>().GetNodeData(obj.nodeTag, obj.nodeName);
        // Data setup runs as a coroutine and may continue after this method returns; the name set
        // next is what later GameObject.Find lookups depend on.
        StartCoroutine(ThreeDNode.GetComponent<NodeData>().InitNodeDataFromStruct(genData));
        //Ensure that the go name is the same 
        ThreeDNode.name = obj.nodeGameObjectName;
        //Add itt to the proper collections
        gameObject.GetComponent<Controller>().AddNodeToCollection(ThreeDNode);

    }

    public void ReinstateLink(object undoLink)
    {
        // connectionStart names the parent and connectionEnd the child; the parent's ChildSelector
        // starts the link and the child's ParentSelector ends it.
        LinkConfiguration link = (LinkConfiguration)undoLink;
        GameObject parent = GameObject.Find(link.connectionStart);
        GameObject child = GameObject.Find(link.connectionEnd);
        NodeGraphMaster nodeGraphMaster = FindObjectOfType<NodeGraphMaster>();

        if (parent != null && child != null) //Ensure that both nodes are back and instantiated
        {
            nodeGraphMaster.SetLinkStart(parent.transform.Find("ChildSelector").GetComponent<ChildSelectorInteractions>(), MouseInteractionType.Child);
            nodeGraphMaster.SetLinkEnd(child.transform.Find("ParentSelector").GetComponent<ParentSelectorInteractions>(), MouseInteractionType.Parent);
            nodeGraphMaster.Link(false);
            // The new link is looked up by its two Graph_Node_Game components and given back its
            // recorded name.
            nodeGraphMaster.links[new LinkHash(parent.GetComponent<Graph_Node_Game>(), child.GetComponent<Graph_Node_Game>())].name = link.linkName;
        }
    }
}
