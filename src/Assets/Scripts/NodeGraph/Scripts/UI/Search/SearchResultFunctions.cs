/*
 * Drives one search result button: hovering swaps its child Text colour between hoverColor and
 * normalColor, SetText stores the node name that Search filters on, and FindListNode hands that
 * name back to the owning Search.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SearchResultFunctions : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Color hoverColor;
    public Color normalColor;
    /// <summary>
    /// Kept beside the visible label because Search.DeleteResult and FindListNode read this field,
    /// not the Text.
    /// </summary>
    public string resultText;
    public Search search;

    // Start is called before the first frame update
    private void Start()
    {
    }


    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        Debug.Log("Pointer Entered");
        SetTextColor(true);
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        Debug.Log("Pointer Exited");
        SetTextColor(false);
    }


    /// <summary>
    /// Changes text color
    /// </summary>
    /// <param name="status">Onclick status</param>
    public void SetTextColor(bool status)
    {
        Button btn = gameObject.GetComponent<Button>();
        if (status)
        {
            btn.GetComponentInChildren<Text>().color = (hoverColor);
        }
        else
        {
            btn.GetComponentInChildren<Text>().color = (normalColor);
        }
    }

    public void SetText(string text)
    {
        Button btn = gameObject.GetComponent<Button>();
        btn.GetComponentInChildren<Text>().text = text;
        resultText = text;
    }

    /// <summary>
    /// search is set by Search when it creates the button; SearchList then looks for a node with
    /// exactly this name.
    /// </summary>
    public void FindListNode()
    {
        search.SearchList(resultText);
    }

    // Update is called once per frame
    private void Update()
    {

    }
}
