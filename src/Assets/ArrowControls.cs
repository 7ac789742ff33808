/*
 * Holds an expand flag for a list node and shows it on an arrow. A mouse press rotates the arrow
 * over time. A UI click swaps the arrow's sprite and asks the parent's ListNodeFunctions to resize
 * its layout. Both paths flip the same ExpandChildrenText flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArrowControls : MonoBehaviour
{
    public Sprite rightArrow;
    public Sprite downArrow;

    public Button btnName;

    public bool ExpandChildrenText = false;
    public float duration = 1.0f;

    // Start is called before the first frame update
    void Start()
    {

    }

    private void OnMouseDown()
    {
        ExpandChildrenText = !ExpandChildrenText;
        StartCoroutine(RotateArrow());
    }

    public void OnClick()
    {
        ExpandChildrenText = !ExpandChildrenText;
        if (ExpandChildrenText)
        {
            gameObject.GetComponent<Image>().sprite = downArrow;
        }
        else
        {
            gameObject.GetComponent<Image>().sprite = rightArrow;
        }
        gameObject.transform.parent.gameObject.GetComponent<ListNodeFunctions>().ChangeLayoutSize(ExpandChildrenText);
    }


    /// <summary>
    /// Turns the arrow from its current rotation toward the target over duration seconds. t grows
    /// by deltaTime/duration each frame, so with duration 1 at 60 fps it takes about 60 frames. The
    /// final line then snaps exactly to endRot.
    /// </summary>
    IEnumerator RotateArrow()
    {
        Quaternion startRot = transform.rotation;
        Quaternion endRot = Quaternion.identity;

        if (ExpandChildrenText)
        {
            endRot = Quaternion.Euler(90.0f, 0.0f, 0.0f);
        }

        else
        {
            endRot = Quaternion.Euler(0.0f, 90.0f, 90.0f);
        }

        float t = 0.0f;

        while (t <= 1.0f)
        {
            t += Time.deltaTime / duration;
            transform.rotation = Quaternion.Slerp(startRot, endRot, t);
            yield return null;
        }

        transform.rotation = endRot;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
