/*
 * Builds a collapsible tree of buttons from the data the JsonController holds. There are four
 * category buttons (Composite, Events, Tactics, Primitives), and each is followed by children
 * built from the matching controller collection. CreateListNode instantiates the prefab, names it
 * "btn" plus its text and records it in createdNodes. CreateChildrenListNodes then finds the
 * category button by that name and attaches children through ListNodeFunctions.AddToChildrenPanel,
 * copying tag, name, action and description onto each child. Tactics and primitives get an extra
 * level of buttons grouped by their Type.
 */
using System.Collections;
using UnityEngine;
using static Assets.Scripts.NodeGraph.Scripts.NodeStructs;
using System;
using System.Linq;
using UnityEngine.UI;

public class CreateIndenturedList : MonoBehaviour
{
    public GameObject buttonPrefab;
    public GameObject contentPanel;
    /// <summary>
    /// Holds every button CreateListNode makes, including category and type-group buttons, so
    /// ResetAllNodeColors reaches all of them.
    /// </summary>
    public ArrayList createdNodes;

    private JsonController controller;

    private void Start()
    {
        // Both must be set before CreateList runs: CreateListNode adds to createdNodes, and
        // CreateChildrenListNodes reads the controller's collections.
        createdNodes = new ArrayList();
        controller = FindObjectOfType<JsonController>();
        CreateList();
    }

    /// <summary>
    /// Calls SetTextColor(false) on every recorded button, so each entry must carry a
    /// ListNodeFunctions component.
    /// </summary>
    public void ResetAllNodeColors() {
        foreach (GameObject listnodes in createdNodes) {
            ListNodeFunctions listnodefunc = listnodes.GetComponent<ListNodeFunctions>();
            listnodefunc.SetTextColor(false);
        }
    }

    public void CreateList()
    {
        // Each category button has to exist before its children call, because
        // CreateChildrenListNodes finds it by the name "btn" plus the category.
        CreateListNode("Composite", contentPanel);
        CreateChildrenListNodes("Composite");
        CreateListNode("Events", contentPanel);
        CreateChildrenListNodes("Events");
        CreateListNode("Tactics", contentPanel);
        CreateChildrenListNodes("Tactics");
        CreateListNode("Primitives", contentPanel);
        CreateChildrenListNodes("Primitives");
    }

    public GameObject CreateListNode(string text, GameObject parent)
    {
        GameObject btn = Instantiate(buttonPrefab, parent.transform);
        // This name is what GameObject.Find and the type-group lookup match against; for example,
        // text "Events" gives "btnEvents".
        btn.name = "btn" + text;

        ListNodeFunctions listFunc = btn.GetComponent<ListNodeFunctions>();

        // Configure the button's text
        listFunc.SetText(text);
        // Add this new button to the central list of all buttons
        createdNodes.Add(btn);

        return btn;
    }

    public void CreateChildrenListNodes(string type) {
        // Find searches the scene by name, so the category button must already be created and
        // active.
        GameObject btn = GameObject.Find("btn" + type);
        GameObject childBtn;
        ListNodeFunctions childFunc;
        // A type string matching no case falls to default and creates nothing.
        switch(type)    {

            case "Composite":
                foreach (Composite comp in controller.comps.Composite) {
                    childBtn = CreateListNode(comp.Name, btn);
                    // The child is parented under the category button's transform by
                    // CreateListNode and also registered in that button's children panel.
                    btn.GetComponent<ListNodeFunctions>().AddToChildrenPanel(childBtn);
                    childFunc = childBtn.GetComponent<ListNodeFunctions>();
                    // The tag is this string, not the category label; events and tactics use the
                    // singular "Event" and "Tactic".
                    childFunc.nodeTag = "Composite";
                    childFunc.nodeName = comp.Name;
                    childFunc.nodeAction = comp.Action;
                    childFunc.nodeDescription = comp.Descriptor;
                }
                break;
            case "Events":
                foreach (Assets.Scripts.NodeGraph.Scripts.NodeStructs.Event evt in controller.events.Event) {
                    childBtn = CreateListNode(evt.Name, btn);
                    btn.GetComponent<ListNodeFunctions>().AddToChildrenPanel(childBtn);
                    childFunc = childBtn.GetComponent<ListNodeFunctions>();
                    childFunc.nodeTag = "Event";
                    childFunc.nodeName = evt.Name;
                    childFunc.nodeAction = evt.Action;
                    childFunc.nodeDescription = evt.Descriptor;
                }
                break;
            case "Tactics":
                // Tactics of types A, B, A: the first creates btnA under Tactics and puts the
                // tactic in it, the second creates btnB, the third finds btnA and reuses it.
                foreach (Tactic tac in controller.tactics.Tactic) {
                    string tacType = tac.Type;
                    // Group tactics under a sub button per type
                    GameObject typeBtn = btn.GetComponent<ListNodeFunctions>().childrenInPanel
                        .Cast<GameObject>()
                        .Where(s => s.name == "btn" + tacType)
                        .FirstOrDefault();
                    // The search covers only the category button's childrenInPanel, so type
                    // buttons are shared within one category only.
                    if (typeBtn != null) {
                        childBtn = CreateListNode(tac.Name, typeBtn);
                        typeBtn.GetComponent<ListNodeFunctions>().AddToChildrenPanel(childBtn);
                    }
                    else {
                        typeBtn = CreateListNode(tac.Type, btn);
                        btn.GetComponent<ListNodeFunctions>().AddToChildrenPanel(typeBtn);
                        childBtn = CreateListNode(tac.Name, typeBtn);
                        typeBtn.GetComponent<ListNodeFunctions>().AddToChildrenPanel(childBtn);
                    }
                    childFunc = childBtn.GetComponent<ListNodeFunctions>();
                    childFunc.nodeTag = "Tactic";
                    childFunc.nodeName = tac.Name;
                    childFunc.nodeAction = tac.Action;
                    childFunc.nodeDescription = tac.Descriptor;
                    // Only tactics and primitives record nodeType.
                    childFunc.nodeType = tac.Type;
                }
                break;
            case "Primitives":
                // Uses the same per-type grouping as the tactics case.
                foreach (Primitive prim in controller.prims.Primitive) {
                    string primType = prim.Type;
                    // Group primitives under a sub button per type
                    GameObject typeBtn = btn.GetComponent<ListNodeFunctions>().childrenInPanel
                        .Cast<GameObject>()
                        .Where(s => s.name == "btn" + primType)
                        .FirstOrDefault();
                    if (typeBtn != null) {
                        childBtn = CreateListNode(prim.Name, typeBtn);
                        typeBtn.GetComponent<ListNodeFunctions>().AddToChildrenPanel(childBtn);
                    }
                    else {
                        // The type button is also added to createdNodes, but it gets no tag, name
                        // or action.
                        typeBtn = CreateListNode(prim.Type, btn);
                        btn.GetComponent<ListNodeFunctions>().AddToChildrenPanel(typeBtn);
                        childBtn = CreateListNode(prim.Name, typeBtn);
                        typeBtn.GetComponent<ListNodeFunctions>().AddToChildrenPanel(childBtn);
                    }
                    childFunc = childBtn.GetComponent<ListNodeFunctions>();
                    childFunc.nodeTag = "Primitive";
                    childFunc.nodeName = prim.Name;
                    childFunc.nodeAction = prim.Action;
                    childFunc.nodeDescription = prim.Descriptor;
                    childFunc.nodeType = prim.Type;
                }
                break;

            default:

                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
