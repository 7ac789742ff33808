/*
 * Holds the editor's shared state and handles its per-frame input. It tracks the created nodes,
 * the mixed selection of nodes and links, and a few UI flags. Selecting highlights through
 * MaterialChange and, unless LeftShift is held, first clears the previous selection. Once two or
 * more items are selected, the node objects are reparented under moveParentObject so they move
 * together, and deselection puts them back under nodeMaster. Deletion goes through DeleteObject,
 * which detaches links and, when tracked, snapshots the object as a configuration record for
 * UndoController. While ClearAll runs, the clearAll flag batches those records into one undo
 * entry. Start must run before anything else uses the lists.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Assets.Scripts.NodeGraph.Scripts.NodeStructs;
using NodeGraph;
using UnityEngine;

public class Controller : MonoBehaviour {

    public GameObject nodeCreatePanel;
    /// <summary>
    /// Nodes registered through AddNodeToCollection, kept unique by GameObject name.
    /// </summary>
    public ArrayList created3dNodes;

    public GameObject moveParentObject;
    public GameObject currentlySelected3dNode = null;
    public GameObject currentlySelectedLink = null;
    public GameObject currentlySelectedGo = null;
    /// <summary>
    /// Holds both node and link objects; callers tell them apart by checking for NodeData or
    /// Node_Link.
    /// </summary>
    public ArrayList selectedGameObjects;

    public NodeGraph.NodeGraphMaster nodeMaster;

    [SerializeField]
    private float nodePanelXOffset = 0;
    [SerializeField]
    private float nodePanelYOffset = 0;

    public Texture2D scrollIcon;
    private bool clearAll = false; //so undoStack doesn't get populated during clear all.

    public GameObject metaDataPanel;

    private CursorMode cursorMode = CursorMode.Auto;
    /// <summary>
    /// The scroll cursor's click point sits at the texture's top-left corner.
    /// </summary>
    private Vector2 hotSpot = Vector2.zero;
    /// <summary>
    /// Collects node and link configuration records while clearAll is set, so ClearAll can push
    /// them as one undo entry.
    /// </summary>
    private ArrayList clearAllCollection;
    public bool isDrawingLink = false;
    public bool overNodePanel;
    public bool overIndenturedList;
    public bool isOverMoveGizmo = false;
    public bool showDetails = true;

    // Use this for initialization
    void Start () {
        created3dNodes = new ArrayList();
        selectedGameObjects = new ArrayList();
        clearAllCollection = new ArrayList();
    }

    public void OverIndenturedList(bool status)
    {
        overIndenturedList = status;
    }

    public void OverNodePanel(bool status)
    {
        overNodePanel = status;
    }

    public void ToggleDetailsPanel()
    {
        showDetails = !showDetails;
        Debug.Log("Details: " + showDetails);
    }

    /*
     * Changes the cursor to the "pan up" cursor if outside of viewport 
     * and if the list is not fully fitted within the view area.
     * changes back to default if within bounds.
     */
    public void ChangeCursor(bool status)
    {
        // With either panel missing, the cursor is reset to the system default and no comparison
        // is made.
        if (GameObject.Find("Viewport") == null || GameObject.Find("pnlContent") == null)
        {
            Cursor.SetCursor(null, Vector2.zero, cursorMode);
            return;
        }

        var viewPort = GameObject.Find("Viewport").GetComponent<RectTransform>();
        var contentRect = GameObject.Find("pnlContent").GetComponent<RectTransform>();

        if (status)
        {
            // The scroll icon shows only when the content rect's lower edge lies below the
            // viewport's, meaning the list extends past the view. If the two edges are equal, the
            // cursor is left as it was.
            if (contentRect.rect.min.y < viewPort.rect.min.y)
            {
                Cursor.SetCursor(scrollIcon, hotSpot, cursorMode);
            }
            else if(contentRect.rect.min.y > viewPort.rect.min.y)
            {
                Cursor.SetCursor(null, Vector2.zero, cursorMode);
            }
        }
        else
        {
            Cursor.SetCursor(null, Vector2.zero, cursorMode);
        }
    }

    // set the currebtly selected node
    public void SetCurrentlySelectedNode(GameObject node)
    {
        // Without LeftShift the click replaces the selection. Each previously selected node is
        // unhighlighted, returned under nodeMaster, and its name is recorded in one Deselect undo
        // entry; links are only unhighlighted.
        if (!Input.GetKey(KeyCode.LeftShift))
        {
            var undo = new UserUndo.UndoObject();
            undo.eventType = UserUndo.UndoTypes.Deselect;

            foreach (GameObject obj in selectedGameObjects)
            {
                if (obj.GetComponent<NodeData>())
                {
                    this.gameObject.GetComponent<MaterialChange>().HighlightNode(obj, false);
                    obj.transform.parent = nodeMaster.gameObject.transform;
                    undo.affectedObjects.Add(obj.name);
                }
                else if (obj.GetComponent<Node_Link>())
                {
                    this.gameObject.GetComponent<MaterialChange>().HighlightLink(obj, false);
                }
            }

            this.gameObject.GetComponent<UndoController>().PushToUndoList(undo);
            selectedGameObjects.Clear();
        }

        // A null node only clears the selection, which is how ClearAll uses it.
        if (node == null)
            return;
        currentlySelected3dNode = node;
        this.gameObject.GetComponent<MaterialChange>().HighlightNode(node, true);
        currentlySelectedGo = node;
        AddToSelectedItems(node);
    }

    // set the currently selected link
    public void SetCurrentlySelectedLink(GameObject link)
    {
        // Same replace-unless-LeftShift rule as node selection, but no undo entry is recorded
        // here.
        if (!Input.GetKey(KeyCode.LeftShift))
        {
            foreach(GameObject obj in selectedGameObjects)
            {
                if (obj.GetComponent<Node_Link>())
                {
                    this.gameObject.GetComponent<MaterialChange>().HighlightLink(obj, false);
                }
                else if (obj.GetComponent<NodeData>())
                {
                    this.gameObject.GetComponent<MaterialChange>().HighlightNode(obj, false);
                    obj.transform.parent = nodeMaster.gameObject.transform;
                }
            }

            selectedGameObjects.Clear();
        }

        this.gameObject.GetComponent<MaterialChange>().HighlightLink(link, true);
        currentlySelectedGo = link;
        currentlySelectedLink = link;
        AddToSelectedItems(link);
    }

    //used for deleting all nodes.
    public void ClearAll()
    {
        // Set before any deletion so that PrepareNodeForDeletion and PrepareLinkForDeletion write
        // into clearAllCollection instead of pushing separate undo entries.
        clearAll = true;
        SetCurrentlySelectedNode(null);
        SetCurrentlySelectedLink(null);

        var undo = new UserUndo.UndoObject();
        undo.eventType = UserUndo.UndoTypes.ClearAll;
        foreach(GameObject node in created3dNodes)
        {
            // Links are detached and the node is snapshotted before Destroy, while its NodeData
            // and position can still be read.
            nodeMaster.RemoveLinksToNode(node.GetComponent<Graph_Node_Game>());
            PrepareNodeForDeletion(node);
            Destroy(node);
        }

        // Nulls are dropped, and records are sorted by descending type full name. The nested names
        // share the same prefix up to "+NodeConfiguration" and "+LinkConfiguration", and N sorts
        // after L, so all node records come before link records in the undo entry.
        var temp = clearAllCollection.Cast<object>().Where(o => o != null).OrderByDescending(i => i.GetType().FullName).ToList();
        undo.affectedObjects.AddRange(temp);

        this.gameObject.GetComponent<UndoController>().PushToUndoList(undo);
        clearAllCollection.Clear();
        created3dNodes.Clear();
        selectedGameObjects.Clear();
        clearAll = false;
    }

    public void RemoveFromCreatedNodeCollection(GameObject node)
    {
        if (created3dNodes.Contains(node))
        {
            created3dNodes.Remove(node);
        }
    }

    public void AddNodeToCollection(GameObject node)
    {
        // Duplicates are detected by name, not reference, so a second object with an
        // already-tracked name is silently not added.
        var temp = created3dNodes.Cast<GameObject>().Where(g => g.name == node.name).FirstOrDefault();
        if (temp == null)
        {
            created3dNodes.Add(node);
        }
    }

    public void AddToSelectedItems(GameObject item)
    {

        if (!selectedGameObjects.Contains(item))
        {
            selectedGameObjects.Add(item);
        }

        // Grouping starts only once two or more items are selected. Only nodes are reparented;
        // links stay where they are.
        if (selectedGameObjects.Count > 1)
        {
            moveParentObject.SetActive(true);
            foreach (GameObject obj in selectedGameObjects)
            {
                if (obj.GetComponent<NodeData>() != null)
                {
                    obj.transform.parent = moveParentObject.transform;
                }
            }
        }
    }

    public void RemoveFromSelectedItems(GameObject item)
    {
        // Reverses the grouping for one item: a node goes back under nodeMaster and is
        // unhighlighted. The matching "currently selected" field is cleared only if it pointed at
        // this item.
        if (selectedGameObjects.Contains(item))
        {
            selectedGameObjects.Remove(item);

            if (item.GetComponent<NodeData>())
            {
                this.gameObject.GetComponent<MaterialChange>().HighlightNode(item, false);
                item.transform.parent = nodeMaster.gameObject.transform;
                if (item == currentlySelected3dNode)
                    currentlySelected3dNode = null;
            }
            else if (item.GetComponent<Node_Link>())
            {
                this.gameObject.GetComponent<MaterialChange>().HighlightLink(item, false);
                if (item == currentlySelectedLink)
                    currentlySelectedLink = null;
            }

        }
    }

    public void DeleteObject(GameObject go, bool trackUndo)
    {
        // The steps run in this order: detach from the parent node, remove attached links,
        // snapshot for undo while the object is intact, untrack, destroy, then prune links left
        // with null ends.
        if (go.GetComponent<Graph_Node_Game>())
        {
            var goNode = go.GetComponent<Graph_Node_Game>();
            if (goNode.Parent != null)
            {
                goNode.Parent.RemoveChild(goNode);
            }

            nodeMaster.RemoveLinksToNode(goNode); //remove any linkes attached to the node.

            if (trackUndo)
            {
                PrepareNodeForDeletion(go);
            }

            //remove the node from collections and delete object
            RemoveFromCreatedNodeCollection(go);
            Destroy(go);

            nodeMaster.RemoveNullLinks();

            //clear currently selected stuff.
            currentlySelected3dNode = null;
            currentlySelectedGo = null;
        }

        else if (go.GetComponent<Node_Link>())
        {
            // A link is removed from the graph master before its snapshot is taken; the snapshot
            // reads only the link's endpoint objects and name.
            nodeMaster.RemoveIndividualLink(go.GetComponent<Node_Link>());

            if (trackUndo)
            {
                PrepareLinkForDeletion(go);
            }

            Destroy(go);

            //clear currently selected stuff.
            currentlySelectedGo = null;
            currentlySelectedLink = null;
        }
    }

    // Update is called once per frame
    void Update ()
    {
        // While the right button is held, the create panel follows the mouse each frame, shifted
        // by the serialized offsets.
        if (Input.GetMouseButton(1))
        {
            Vector3 mousePos = Input.mousePosition;
            mousePos.z = 0;
            nodeCreatePanel.transform.position = new Vector3(nodePanelXOffset, nodePanelYOffset, 0) + mousePos;
            nodeCreatePanel.SetActive(true);

        }

        if (Input.GetMouseButtonDown(0))
        {
            if (!overNodePanel)
            {
                if (nodeCreatePanel.activeSelf)
                {
                    nodeCreatePanel.SetActive(false);
                }

                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                // When the raycast misses, hit stays default with a null transform, so the inner
                // check passes. A hit on the marquee object counts as empty space unless the
                // pointer is over the move gizmo and the marquee's x scale is under 0.1.
                if (!Physics.Raycast(ray, out hit) || (hit.transform.gameObject.name.Contains("MarqueeSelectGO") && !isOverMoveGizmo))
                {
                    if (!isDrawingLink)
                    {
                        if (hit.transform == null || hit.transform.localScale.x < 0.1)
                        {
                            if (!(Input.GetKey(KeyCode.LeftShift)))
                            {
                                // Nodes are collected first and removed afterwards, because
                                // removing from selectedGameObjects while iterating it would
                                // throw.
                                var nodesToRemoveFromCollection = new ArrayList();
                                var undo = new UserUndo.UndoObject();
                                undo.eventType = UserUndo.UndoTypes.Deselect;

                                var values = selectedGameObjects.Cast<GameObject>().Select(obj => obj.name).ToList();
                                undo.affectedObjects.AddRange(values);

                                this.gameObject.GetComponent<UndoController>().PushToUndoList(undo);

                                foreach (GameObject obj in selectedGameObjects)
                                {
                                    if (obj.GetComponent<NodeData>())
                                    {
                                        nodesToRemoveFromCollection.Add(obj);
                                    }
                                }

                                foreach (GameObject obj in nodesToRemoveFromCollection)
                                {
                                    RemoveFromSelectedItems(obj);
                                    selectedGameObjects.Remove(obj);


                                }

                                // After the nodes are removed, only links remain in the list, so
                                // each is just unhighlighted.
                                foreach (GameObject obj in selectedGameObjects)
                                {
                                    this.gameObject.GetComponent<MaterialChange>().HighlightLink(obj, false);
                                    currentlySelectedGo = null;
                                }
                                selectedGameObjects.Clear();
                                currentlySelected3dNode = null;

                                //clear currently selected stuff.
                                currentlySelectedLink = null;
                                currentlySelectedGo = null;
                            }
                        }

                    }
                }

            }

        }

        if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace))
        {
            // Deletion is skipped while the create panel is open. Each selected item is deleted
            // with undo tracking, and the list is cleared afterwards because its objects are being
            // destroyed.
            if(selectedGameObjects.Count > 0 && !nodeCreatePanel.activeSelf)
            {
                foreach (GameObject go in selectedGameObjects)
                {
                  
                    DeleteObject(go, true);
                }

                selectedGameObjects.Clear();
            }
        }

        ChangeCursor(overIndenturedList);

        Vector3 pos = Input.mousePosition;
        // The metadata panel tracks the mouse each frame, 250 units to its right.
        metaDataPanel.transform.position = pos + new Vector3(250, 0, 0);
    }

    public void PrepareLinkForDeletion(GameObject go)
    {
        // Endpoints are stored by GameObject name, the same key InstantiateLinks resolves with
        // GameObject.Find.
        var name1 = go.GetComponent<Node_Link>().startNode.gameObject.name;
        var name2 = go.GetComponent<Node_Link>().endNode.gameObject.name;
        var temp = new Assets.Scripts.NodeGraph.Scripts.NodeStructs.LinkConfiguration();
        temp.connectionStart = name1;
        temp.connectionEnd = name2;
        temp.linkName = go.name;

        if (!clearAll)
        {
            UserUndo.UndoObject undo = new UserUndo.UndoObject();
            undo.eventType = UserUndo.UndoTypes.Delete;
            undo.affectedObjects.Add(temp);
            this.gameObject.GetComponent<UndoController>().PushToUndoList(undo);
        }
        else
        { 
            if (!clearAllCollection.Contains(temp))
            {
                clearAllCollection.Add(temp);
            }
        }
    }

    public void PrepareNodeForDeletion(GameObject go)
    {
        var node = go.GetComponent<NodeData>();
        // nodeName and nodeTag select the library entry in GetNodeData, while nodeGameObjectName
        // restores the object's own name.
        var name = node.localNodeData.nodeName;
        var tag = node.localNodeData.nodeTag;
        var temp = new Assets.Scripts.NodeGraph.Scripts.NodeStructs.NodeConfiguration();
        temp.nodeGameObjectName = go.name;
        temp.nodeName = name;
        temp.nodeTag = tag;
        // "F5" produces the "(x, y, z)" form that StringToVector3 parses. For example, a position
        // of (1, 2.5, -3) is stored as "(1.00000, 2.50000, -3.00000)".
        temp.nodePosition = go.transform.position.ToString("F5");

        if (!clearAll)
        {
            UserUndo.UndoObject undo = new UserUndo.UndoObject();
            undo.eventType = UserUndo.UndoTypes.Delete;
            undo.affectedObjects.Add(temp);
            this.gameObject.GetComponent<UndoController>().PushToUndoList(undo);
        } else {
            if (!clearAllCollection.Contains(temp))
            {
                clearAllCollection.Add(temp);
            }
        }
    }


    /// <summary>
    /// Yields once and then finishes at the end of the current frame.
    /// </summary>
    public IEnumerator WaitForEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
    }
}
