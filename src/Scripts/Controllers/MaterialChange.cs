using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using NodeGraph;
/// <summary>
/// Runs the highlight state of nodes and links. Each node part gets one outline pulse at a time.
/// </summary>
public class MaterialChange : MonoBehaviour
{
    public Material[] orginalMaterials;
    public Material[] selectedMaterials;
    public Material orginalLinkMaterial;
    public Material highlightedLinkMaterial;
    public Color inputColor;
    /// <summary>
    /// PulseOutline swaps color1 and color2 at the end of every cycle. Their values keep changing
    /// while any pulse runs.
    /// </summary>
    public Vector4 color1 = new Vector4(0, 1, .25f, 1);
    public Vector4 color2 = new Vector4(0, .5f, .5f, 1);
    public float changeInTime = .2f;
    //the outline animation running on each node part
    private Dictionary<GameObject, IEnumerator> pulses = new Dictionary<GameObject, IEnumerator>();

    // Start is called before the first frame update
    void Start()
    {
        
    }

   //highlights node by changing its material
    public void HighlightNode(GameObject node, bool highlight)
    {

        //if the node is null return
        if (node == null)
        {
            return;
        }

        //highlight mesh (first 3)
        Material[] temp;
        

        if (highlight)
        {
            //highlight body
            temp = selectedMaterials; 
        }
        else
        {
            //dehighlight body
            temp = orginalMaterials;
        }
        //applies materials 
        for (int i = 0; i <= 2; i++)//3 refers to the number of children the 3D node has 
        {
            //get a single material
            Material[] singleMaterialArray = new[] { temp[i] };
            // Each of the first three children gets the single material at the same index. Both
            // arrays need at least 3 entries, and the node needs at least 3 children with a
            // MeshRenderer.
            node.transform.GetChild(i).GetComponent<MeshRenderer>().materials = singleMaterialArray;
            //stop the part's running outline animation, so that they do not stack
            if (pulses.TryGetValue(node.transform.GetChild(i).gameObject, out IEnumerator pulse))
                StopCoroutine(pulse);
            //start the outline animation for 3d node selection group
            if(highlight)
                StartCoroutine(pulses[node.transform.GetChild(i).gameObject] = PulseOutline(node.transform.GetChild(i).gameObject));
        }

    }


    //Animates the outline (only works on 3D node selection group 
    public IEnumerator PulseOutline(GameObject nodeComponent)
    {
        // x climbs from 0 past 1 at changeInTime per second. With .2 one sweep takes about 5
        // seconds before the endpoints swap and it sweeps back.
        float x = 0;
        //to have a clean start
        float value1 = .07f;
        float value2 = .075f;

        while (true)
        {
            // A destroyed GameObject compares equal to null in Unity, so the pulse ends on its own
            // when the part is removed.
            if(nodeComponent == null)
                yield break;

            if (x > 1)
            {
                //switch the colors in the array
                float temp = value2;
                value2 = value1;
                value1 = temp;
                //reset start of polation address
                x = 0;

                //switch colors
                Vector4 tempColor = color1;
                color1 = color2;
                color2 = tempColor;
            }
            //polate between the 2 colors
                nodeComponent.GetComponent<MeshRenderer>().materials[0].SetFloat("_Outline2", Mathf.Lerp(value1, value2, x));

            //polate between each outline color
                nodeComponent.GetComponent<MeshRenderer>().materials[0].SetVector("_OutlineColor", Vector4.Lerp(color1, color2, x));

            
            //increase address polator
            x = x + changeInTime *Time.deltaTime;
            // wait for end of frame
            yield return new WaitForEndOfFrame();
            
        }
        
    }

    //highlights link by changing its selection state
    public void HighlightLink(GameObject link, bool highlight)
    {

        // A null link is ignored. Any other link must carry a Node_Link component.
        if (link != null)
        {
            if (highlight)
            {
                link.GetComponent<Node_Link>().isSelected = true;
                link.GetComponent<Node_Link>().SelectHighlight(true);
            }
                
            else
            {
                link.GetComponent<Node_Link>().isSelected = false;
                link.GetComponent<Node_Link>().SpecialDeHighlight();
            }
                
        }
    }


    // Update is called once per frame
    void Update()
    {
        
    }
}
