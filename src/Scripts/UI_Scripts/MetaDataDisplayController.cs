using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MetaDataDisplayController : MonoBehaviour
{
    public Transform pointParentPnl;
    public GameObject metaDataPointPrefab;
    ArrayList createdPoints = new ArrayList();
    public Vector3 offset = new Vector3(5, 0, 0);
    public int changeAmount=25;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void Awake()
    {


    }

    public void CreateNewPoint(string title, string text)
    {
        


        if (pointParentPnl != null)
        {
            //determine if the this titled point has already been made
            GameObject existingPoint = createdPoints.Cast<GameObject>().Where(go => go.name == "meta" + title).FirstOrDefault();

            if (existingPoint == null)
            {
                //intantiate the new STRUCTURE of its metaData
                GameObject newPoint = Instantiate(metaDataPointPrefab, pointParentPnl);
                newPoint.name = "meta" + title;
                //initialize the title
                newPoint.transform.GetChild(0).gameObject.GetComponent<Text>().text = title;
                // Null or empty text shows as "None".
                if (text == null || text == "")
                {
                    text = "None";
                }
                newPoint.transform.GetChild(1).gameObject.GetComponent<Text>().text = text;
                AdjustLayoutElement(newPoint, text);
                createdPoints.Add(newPoint);
            }
        }
    }

    public void AdjustLayoutElement(GameObject newPoint,string text)
    {
        int length = text.Count();

        if (length > 21)
        {
            // length / 21 is integer division before the float conversion. 21 characters or fewer
            // add nothing, 30 add 25, and 42 add 50 with changeAmount 25.
            float temp = length / 21;

            float adjustAmount = temp * changeAmount;

            newPoint.GetComponent<LayoutElement>().preferredHeight += adjustAmount;

        }

    }
    
    //clears the created points from the panel
    public void DeleteAllPoints()
    {
        foreach (GameObject item in createdPoints)
        {
            Destroy(item);
        }
        
        // Destroy takes effect at the end of the frame. Clearing the list now lets the same titles
        // be created again right away.
        createdPoints.Clear();

    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
