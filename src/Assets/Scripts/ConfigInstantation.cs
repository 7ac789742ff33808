/*
 * Rebuilds a saved node graph from the configuration held in `nodes` and `links`.
 * InstantiateConfigObjects creates every node synchronously, then starts a coroutine that connects
 * them. Each node comes from nodePrefab under nodeManager. It is placed by parsing its stored
 * position string and filled from the matching library entry that GetNodeData looks up on the
 * sibling JsonController, then registered with the Controller. Links find their endpoint nodes by
 * GameObject name, so nodes must be named before linking starts. Start must have run first,
 * because it caches the JsonController that GetNodeData reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Assets.Scripts.NodeGraph.Scripts.NodeStructs;
using NodeGraph;
using UnityEngine;

public class ConfigInstantation : MonoBehaviour
{

    public GameObject nodePrefab;
    public GameObject linkPrefab;
    public GameObject nodeManager;
    private JsonController controller;

    public Links links;
    public Nodes nodes;

    // Use this for initialization
    void Start()
    {
        controller = this.gameObject.GetComponent<JsonController>();
    }

    public void InstantiateConfigObjects()
    {
        InstantiateNodes();
        StartCoroutine(InstantiateLinks());
    }

    /*
     * Instantiate all nodes
     */
    public void InstantiateNodes()
    {
        foreach (var node in nodes.NodeConfiguration)
        {
            Debug.Log(node.nodeName);
            // The node is named after its data coroutine starts but before it is registered;
            // AddNodeToCollection ignores a node whose name is already tracked.
            var go = Instantiate(nodePrefab, nodeManager.transform);
            var nodeData = GetNodeData(node.nodeTag, node.nodeName);
            go.transform.position = StringToVector3(node.nodePosition);
            // The coroutine runs on this component, not on the new node, so it stops if this
            // component is disabled or destroyed.
            StartCoroutine(go.GetComponent<NodeData>().InitNodeDataFromStruct(nodeData));
            go.name = node.nodeGameObjectName;
            this.gameObject.GetComponent<Controller>().AddNodeToCollection(go);
        }
    }


    /*
     * Converts string to Vector3
     */
    public Vector3 StringToVector3(string stringPos)
    {
        // Expects the "(x, y, z)" form: the first and last characters are dropped and the rest is
        // split on commas. For example, "(1.00000, 2.50000, -3.00000)" gives (1, 2.5, -3), and the
        // leading spaces are accepted by float.Parse. Fewer than three parts throws
        // IndexOutOfRangeException, and non-numeric parts throw FormatException.
        stringPos = stringPos.Substring(1, stringPos.Length - 2);
       
        string[] tempPos = stringPos.Split(',');
        return new Vector3(float.Parse(tempPos[0], CultureInfo.InvariantCulture), float.Parse(tempPos[1], CultureInfo.InvariantCulture), float.Parse(tempPos[2], CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Looks up the entry named objName in the JsonController list that matches tag. Only Tactic
    /// and Primitive copy a nodeType; Composite and Event leave it at its default. An unrecognised
    /// tag returns a GenericNodeData with every field unset.
    /// </summary>
    public GenericNodeData GetNodeData(string tag, string objName)
    {
        var nodeData = new GenericNodeData();

        switch (tag)
        {
            case "Composite":
                var comp = controller.comps.Composite.Cast<Composite>().Where(c => c.Name == objName).FirstOrDefault();
                if (!string.IsNullOrEmpty(comp.Name))
                {
                    nodeData.nodeAction = comp.Action;
                    nodeData.nodeDescription = comp.Descriptor;
                    nodeData.nodeName = comp.Name;
                    nodeData.nodeTag = "Composite";
                }
                break;

            case "Event":
                var evnt = controller.events.Event.Cast<Assets.Scripts.NodeGraph.Scripts.NodeStructs.Event>().Where(e => e.Name == objName).FirstOrDefault();
                if (!string.IsNullOrEmpty(evnt.Name))
                {
                    nodeData.nodeAction = evnt.Action;
                    nodeData.nodeDescription = evnt.Descriptor;
                    nodeData.nodeName = evnt.Name;
                    nodeData.nodeTag = "Event";
                }
                break;

            case "Tactic":
                var tact = controller.tactics.Tactic.Cast<Tactic>().Where(t => t.Name == objName).FirstOrDefault();
                if (!string.IsNullOrEmpty(tact.Name))
                {
                    nodeData.nodeAction = tact.Action;
                    nodeData.nodeDescription = tact.Descriptor;
                    nodeData.nodeName = tact.Name;
                    nodeData.nodeTag = "Tactic";
                    nodeData.nodeType = tact.Type;
                }
                break;

            case "Primitive":
                var prim = controller.prims.Primitive.Cast<Primitive>().Where(p => p.Name == objName).FirstOrDefault();
                if (!string.IsNullOrEmpty(prim.Name))
                {
                    nodeData.nodeAction = prim.Action;
                    nodeData.nodeDescription = prim.Descriptor;
                    nodeData.nodeName = prim.Name;
                    nodeData.nodeTag = "Primitive";
                    nodeData.nodeType = prim.Type;
                }
                break;
        }

        return nodeData;
    }

    public IEnumerator InstantiateLinks()
    {
        // Linking waits until the end of the frame, after the nodes made in the same call have
        // been created, named and had their setup coroutines started.
        yield return new WaitForEndOfFrame();
        foreach (var link in links.LinkConfiguration)
        {
            Debug.Log(link.linkName);
            // GameObject.Find returns the first active object with that name, so a link resolves
            // against whichever same-named node it finds.
            var startNode = GameObject.Find(link.connectionStart);
            var endNode = GameObject.Find(link.connectionEnd);

            var nodeMaster = FindObjectOfType<NodeGraphMaster>();
            // A link always runs from the start node's ChildSelector to the end node's
            // ParentSelector, set as a pair on the graph master before Link is called.
            nodeMaster.SetLinkStart(startNode.transform.Find("ChildSelector").GetComponent<ChildSelectorInteractions>(), MouseInteractionType.Child);
            nodeMaster.SetLinkEnd(endNode.transform.Find("ParentSelector").GetComponent<ParentSelectorInteractions>(), MouseInteractionType.Parent);
            nodeMaster.Link(true);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
