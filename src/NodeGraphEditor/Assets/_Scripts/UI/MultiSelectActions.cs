using UnityEngine;

/// <summary>
/// Shows the move gizmo while this group holds two or more children, and centres it on their
/// bounds.
/// </summary>
public class MultiSelectActions : MonoBehaviour
{
    public GameObject moveGizmo;    //move gizmo object
    int previousCount = 0;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if(this.transform.childCount > 1)   //if more than one node is selected, show move gizmo
        {
            moveGizmo.SetActive(true);

            // The gizmo is recentred only when the child count changes, not every frame, so a drag
            // can move it without being pulled back.
            if (previousCount != this.transform.childCount)     //if the number of children changed...
            {
                previousCount = this.transform.childCount;      //and update the previous number of children on record
                PositionGizmo();                                //FORCE a recenter of the gizmo, so that it tracks adding or removing items from the group of selections
            }
        }
        else
        {
            moveGizmo.SetActive(false);     //otherwise, turn off the Gizmo until the group selection regains 2 or more selections
            // Resetting to 0 makes sure the count differs when the group next reaches two
            // children, so the gizmo is recentred then.
            previousCount = 0;
        }
    }

    public void PositionGizmo()    //finds the center of the bounds of all child game objects within the MultiSelect object and position the Move Gizmo accordingly
    {
        moveGizmo.transform.position = CalculateCenterPointOfSelectedNodes();
    }

    /// <summary>
    /// Returns the centre of the box around all node children. z keeps the gizmo's current depth.
    /// For example, an x range of -3..5 gives x = 1.
    /// </summary>
    Vector3 CalculateCenterPointOfSelectedNodes()
    {
        float xMin = FindMinXPos();
        float xMax = FindMaxXPos();
        float yMin = FindMinYPos();
        float yMax = FindMaxYPos();
        float currentZ = moveGizmo.transform.position.z;
        float newX = (xMin + xMax) / 2;
        float newY = (yMin + yMax) / 2;
        return new Vector3(newX,newY,currentZ);
    }
    /// <summary>
    /// Children without NodeData are skipped. The first match seeds temp through instanceNum. With
    /// no matching child, the result is 0.
    /// </summary>
    public float FindMaxXPos()
    {
        float temp = 0.0f;
        int instanceNum = 0;
        foreach (Transform childTransform in transform)
        {
            if (childTransform.gameObject.GetComponent<NodeData>() != null)
            {
                float childXPos = childTransform.gameObject.transform.Find("ParentSelector").gameObject.GetComponent<BoxCollider>().bounds.max.x;
                if (instanceNum == 0)
                {
                    temp = childXPos;
                }
                if (childXPos > temp)
                {
                    temp = childXPos;
                }
                instanceNum++;
            }
        }
        return temp;
    }

    public float FindMinXPos()
    {
        float temp = 0.0f;
        int instanceNum = 0;
        foreach (Transform childTransform in transform)
        {
            if (childTransform.gameObject.GetComponent<NodeData>() != null)
            {
                float childXPos = childTransform.gameObject.transform.Find("ParentSelector").gameObject.GetComponent<BoxCollider>().bounds.min.x;
                if (instanceNum == 0)
                {
                    temp = childXPos;
                }
                if (childXPos < temp)
                {
                    temp = childXPos;
                }
                instanceNum++;
            }
        }
        return temp;
    }

    public float FindMaxYPos()
    {
        float temp = 0.0f;
        int instanceNum = 0;
        foreach (Transform childTransform in transform)
        {
            if (childTransform.gameObject.GetComponent<NodeData>() != null)
            {
                float childYPos = childTransform.gameObject.transform.Find("ParentSelector").gameObject.GetComponent<BoxCollider>().bounds.max.y;
                if (instanceNum == 0)
                {
                    temp = childYPos;
                }
                if (childYPos > temp)
                {
                    temp = childYPos;
                }
                instanceNum++;
            }
        }
        return temp;
    }

    public float FindMinYPos()
    {
        float temp = 0.0f;
        int instanceNum = 0;
        foreach (Transform childTransform in transform)
        {
            if (childTransform.gameObject.GetComponent<NodeData>() != null)
            {
                // The lower edge is read from the "ChildSelector" collider. The other three edges
                // use "ParentSelector".
                float childYPos = childTransform.gameObject.transform.Find("ChildSelector").gameObject.GetComponent<BoxCollider>().bounds.min.y;
                if (instanceNum == 0)
                {
                    temp = childYPos;
                }
                if (childYPos < temp)
                {
                    temp = childYPos;
                }
                instanceNum++;
            }
        }
        return temp;
    }
}
