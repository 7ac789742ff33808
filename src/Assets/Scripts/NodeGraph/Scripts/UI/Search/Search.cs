/*
 * Lets the user type a prefix, shows matching node names as buttons in a results panel, and on
 * picking one reveals and scrolls to that node in the indentured list. SearchWithText clears old
 * buttons and calls InitiateSearch, which gathers matching names, adds one button per distinct
 * name and prunes buttons that no longer match. Each button calls back into SearchList, which
 * finds the node by exact name, collects its ancestors root first into the shared parents list,
 * then runs two coroutines: one calls SelectNode on each ancestor a frame apart, the other steps
 * the content panel until the node lies inside the viewport.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;



public class Search : MonoBehaviour
{
    public InputField ifSearchField;
    public GameObject pnlSearchResults;
    public GameObject searchResultPrefab;
    public CreateIndenturedList indenturedList;

    /// <summary>
    /// Distance in content local units that FocusListNode moves the content panel per frame while
    /// the node is out of view.
    /// </summary>
    public float scrollAmount = 5;
    string stringToSearchFor = "";
    /// <summary>
    /// Result buttons now shown, each named "btnSr" plus its node name; the name is how
    /// CreateSearchResultButtons spots duplicates.
    /// </summary>
    ArrayList existingResultButtons;
    /// <summary>
    /// Ancestors of the chosen node, root first; filled by CollectParents and read by
    /// ExpandParents.
    /// </summary>
    private ArrayList parents;

    // Start is called before the first frame update
    private void Start()
    {
        // Every search method uses these lists, so they depend on Start having run first.
        existingResultButtons = new ArrayList();
        parents = new ArrayList();
    }

    /// <summary>
    /// Does nothing when the field is empty; otherwise shows the panel, removes all old buttons and
    /// searches again.
    /// </summary>
    public void SearchWithText()
    {
        //Check text field for text & to see if panel is active
        if (ifSearchField.text != "")
        {
            if (pnlSearchResults.activeSelf == false)
            {
                pnlSearchResults.SetActive(true);
            }
            stringToSearchFor = ifSearchField.text;
            DestroyAllResults();
            InitiateSearch();
        }
    }



    public void InitiateSearch()
    {
        ArrayList returnedNames = new ArrayList();
        // Case-insensitive prefix match on nodeName, skipping null names; for "ab", "Abc" and
        // "abd" match but "cab" does not. The nodes come from the CreateIndenturedList found in
        // the scene, not from the indenturedList field.
        returnedNames.AddRange((
            from GameObject node in FindObjectOfType<CreateIndenturedList>().createdNodes as IEnumerable
            where node.GetComponent<ListNodeFunctions>().nodeName != null && node.GetComponent<ListNodeFunctions>().nodeName
                      .StartsWith(stringToSearchFor, System.StringComparison.OrdinalIgnoreCase)
            select node.GetComponent<ListNodeFunctions>().nodeName).ToList());
        Debug.Log("Stop");
        // Creating before pruning means that, when this runs without DestroyAllResults, older
        // buttons whose text no longer starts with the prefix are removed afterwards.
        CreateSearchResultButtons(returnedNames);
        DeleteResult();
    }

    public void DestroyAllResults()
    {

        foreach (GameObject btn in existingResultButtons)
        {
            Destroy(btn);
        }
        existingResultButtons.Clear();
    }

    public void CreateSearchResultButtons(ArrayList newButtonNames)
    {
        foreach (string newButtonName in newButtonNames)
        {
            //Check to insure the buttonToCreate does not already exists
            GameObject FoundBtn = (from GameObject btn in existingResultButtons as IEnumerable where btn.name == "btnSr" + newButtonName select btn).FirstOrDefault();
            if (FoundBtn == null)
            {
                //If it does not Create it
                GameObject btnSr = Instantiate(searchResultPrefab, pnlSearchResults.transform);
                btnSr.GetComponent<SearchResultFunctions>().SetText(newButtonName);
                btnSr.GetComponent<SearchResultFunctions>().search = this;
                btnSr.name = "btnSr" + newButtonName;
                existingResultButtons.Add(btnSr);
            }
        }
    }

    public void DeleteResult()
    {
        ArrayList resultsToDelete = new ArrayList();
        // Same case-insensitive prefix rule as InitiateSearch, applied to each button's stored
        // resultText.
        List<GameObject> results = (
            from GameObject result in existingResultButtons as IEnumerable
            where !result.GetComponent<SearchResultFunctions>().resultText
                .StartsWith(stringToSearchFor, System.StringComparison.OrdinalIgnoreCase)
            select result).ToList();
        resultsToDelete.AddRange(results);

        //if the search text is not equal in any of the current buttons delete them
        if (resultsToDelete.Count > 0)
        {
            // Removal goes through a separate list so existingResultButtons is not changed while
            // it is being enumerated.
            foreach (GameObject btn in resultsToDelete)
            {
                existingResultButtons.Remove(btn);
                Destroy(btn);
            }
        }
    }

    public void SearchList(string text)
    {
        // Exact, case-sensitive name match; only the first hit is used, and nothing happens when
        // there is none.
        ListNodeFunctions nodeToFind = (
            from GameObject node in indenturedList.createdNodes as IEnumerable
            where node.GetComponent<ListNodeFunctions>().nodeName == text
            select node.GetComponent<ListNodeFunctions>()).FirstOrDefault();

        if(nodeToFind != null)
        {
            // Cleared so ancestors from an earlier pick are not selected again.
            parents.Clear();
            CollectParents(nodeToFind);
            // StartCoroutine runs ExpandParents up to its first yield at once, so only the root
            // ancestor has had SelectNode called when FocusListNode makes its first check.
            StartCoroutine(ExpandParents());
            pnlSearchResults.SetActive(false);
            indenturedList.ResetAllNodeColors();
            nodeToFind.SetTextColor(true);
            StartCoroutine(FocusListNode(nodeToFind.gameObject));
        }

    }

    /// <summary>
    /// Recursively walks parentNode links, inserting each at the front: for C under B under A,
    /// parents ends as [A, B]. A node with no parent adds nothing.
    /// </summary>
    public void CollectParents( ListNodeFunctions node)
    {

        if (node.parentNode != null)
        {
            parents.Insert(0, node.parentNode);//Add To list
            CollectParents(node.parentNode);//Recursive call
        }
    }

    public IEnumerator ExpandParents()
    {
        foreach (ListNodeFunctions node in parents)
        {
            node.SelectNode();
            yield return new WaitForEndOfFrame();
        }
    }

    public IEnumerator FocusListNode(GameObject listNode)
    {
        // The viewport and content panel are found by GameObject name on every call, so both must
        // exist under these names.
        RectTransform viewPort = GameObject.Find("Viewport").GetComponent<RectTransform>();
        GameObject content = GameObject.Find("pnlContent");
        float contentBottom = viewPort.rect.min.y;
        float contentTop = viewPort.rect.max.y;
        Vector3[] viewWorldCorners = new Vector3[4];
        Vector3[] nodeWorldCorners = new Vector3[4];
        bool isInView = CheckNodePosition(listNode,viewPort, out viewWorldCorners, out nodeWorldCorners);
        Vector3 contentPosition = content.transform.localPosition;

        if (isInView)
        {
            yield return new WaitForEndOfFrame();
            Debug.Log("No Need to scroll");
        }

        //Means node is too high on screen. Move content down till it is in view
        else if ( nodeWorldCorners[1].y > viewWorldCorners[1].y)
        {
            isInView = false;
            while (!isInView)
            {
                Debug.Log("Too High");
                // Lowering content y moves the node down; with scrollAmount 5 and equal local and
                // world units, a node top 12 above the viewport top needs three steps (15).
                Vector3 newPos = new Vector3(contentPosition.x, contentPosition.y - scrollAmount, contentPosition.z);
                content.transform.localPosition = newPos;
                contentPosition = content.transform.localPosition;
                yield return new WaitForEndOfFrame();
                // Rechecked after the frame so the world corners reflect the new content position.
                isInView = CheckNodePosition(listNode, viewPort, out viewWorldCorners, out nodeWorldCorners);
            }
        }

        //Means node is too low on screen. Move content up till it is in View
        else if (nodeWorldCorners[1].y < viewWorldCorners[1].y)
        {
            isInView = false;
            while (!isInView)
            {
                Debug.Log("Too low");
                // This branch means the node top is below the viewport top yet not inside, so its
                // bottom is at or below the viewport bottom; raising content lifts it.
                Vector3 newPos = new Vector3(contentPosition.x, contentPosition.y + scrollAmount, contentPosition.z);
                content.transform.localPosition = newPos;
                contentPosition = content.transform.localPosition;
                yield return new WaitForEndOfFrame();
                isInView = CheckNodePosition(listNode, viewPort, out viewWorldCorners, out nodeWorldCorners);
            }
        }
    }

    /// <summary>
    /// Fills both out arrays with world corners and reports whether the node lies strictly between
    /// the viewport's bottom and top edges. GetWorldCorners orders corners bottom-left, top-left,
    /// top-right, bottom-right, so index 0 gives the bottom edge and index 1 the top; only y is
    /// compared, and touching an edge counts as out of view.
    /// </summary>
    private bool CheckNodePosition(GameObject node, RectTransform viewPort, out Vector3[] viewWorldCorners, out Vector3[] nodeWorldCorners)
    {
        Vector3[] newNodeWorldCorners = new Vector3[4];
        node.GetComponent<RectTransform>().GetWorldCorners(newNodeWorldCorners);
        Vector3 nodeBottomLeft = newNodeWorldCorners[0];
        Vector3 nodeTopRight = newNodeWorldCorners[1];

        Vector3[] viewArray = new Vector3[4];
        viewPort.GetWorldCorners(viewArray);
        Vector3 vpBottomLeft = viewArray[0];
        Vector3 vpTopRight = viewArray[1];

        viewWorldCorners = viewArray;
        nodeWorldCorners = newNodeWorldCorners;

        if (nodeBottomLeft.y > vpBottomLeft.y && nodeTopRight.y < vpTopRight.y)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        
    }
}
