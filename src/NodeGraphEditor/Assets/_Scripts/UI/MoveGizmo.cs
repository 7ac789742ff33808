/*
 * Drags a multi-selection as one group. Entering the gizmo reparents the group object under it and
 * flags the Controller, so moving the gizmo to the pointer carries every selected node along. Each
 * child with a "Body" child then moves its links, and exiting reverses the reparenting and the
 * flag. Press records the group's position. Release resets link colliders and, if the group moved
 * more than 0.5 units, pushes a MoveGroup undo entry with that position and the child names.
 */
using UnityEngine;

public class MoveGizmo : MonoBehaviour
{
    public Controller controller;
    public GameObject mulstiselectParent;       //MultiSelect Group object
    private Vector3 previousPosition;

    // Start is called before the first frame update
    void Start()
    {
    }

    private void OnMouseDrag()
    {
        Vector3 mousePosNew = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Keeps the gizmo's own depth so only x and y follow the pointer.
        mousePosNew.z = transform.position.z;

        transform.position = mousePosNew;

        //move links
        foreach (Transform child in mulstiselectParent.transform)
        {
            if (child.Find("Body") != null)
            {
                (child.Find("Body")).GetComponent<NodeGraph.NodeBody>().GetLinks();
                (child.Find("Body")).GetComponent<NodeGraph.NodeBody>().MoveLinks();
            }
        }
    }

    void OnMouseUp()
    {
        //reset the colliders of the moved links, as NodeBody does after a drag
        foreach (Transform child in mulstiselectParent.transform)
        {
            if (child.Find("Body") != null)
            {
                (child.Find("Body")).GetComponent<NodeGraph.NodeBody>().SetupLinkColliders();
            }
        }
        if (Vector3.Distance(mulstiselectParent.transform.position,previousPosition) > 0.5) //Threshold for moving node
        {
            //Begin UserUndo tests
            UserUndo.UndoObject tempUndoObject = new UserUndo.UndoObject();
            tempUndoObject.eventType = UserUndo.UndoTypes.MoveGroup;
            tempUndoObject.moveDict.Add(mulstiselectParent.name,previousPosition);
            foreach (Transform child in mulstiselectParent.transform)
            {
                tempUndoObject.affectedObjects.Add(child.gameObject.name);
            }
            this.controller.gameObject.GetComponent<UndoController>().PushToUndoList(tempUndoObject);
            //End UserUndo tests
        }
    }

    void OnMouseDown()
    {
        previousPosition = mulstiselectParent.transform.position;
    }

    void OnMouseEnter()
    {
        // Parented here so moving the gizmo moves the whole group.
        mulstiselectParent.transform.parent = transform;
        controller.isOverMoveGizmo = true;
    }

    void OnMouseExit()
    {
        controller.isOverMoveGizmo = false;
        mulstiselectParent.transform.parent = null;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
