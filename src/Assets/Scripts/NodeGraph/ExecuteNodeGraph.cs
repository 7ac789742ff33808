/*
 * Walks the node graph from NodeGraphMaster's head, depth-first or breadth-first, collecting each
 * reachable node once, and then runs every collected node's action. ExecuteAction reads the action
 * string from the node's NodeData and invokes the public method of that name on this class by
 * reflection, mapping "Do Stuff" to TestAction. Actions run after traversal ends, in the visited
 * HashSet's enumeration order, which is not guaranteed to follow the visit order.
 */
using static Assets.Scripts.NodeGraph.Scripts.NodeStructs;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace NodeGraph {
public class ExecuteNodeGraph : MonoBehaviour
{

    public void DepthFirstExecution()
    {
        // Set actions based on each node NodeData component information

        Graph_Node_Game head = NodeGraphMaster.Instance.GetNodeHead();
        // if head isn't null (dict not empty)
        if (head != null)
        {
            // The visited check skips a node popped a second time, so cycles and nodes with
            // several parents are handled once.
            HashSet<Graph_Node_Game> visited = new HashSet<Graph_Node_Game>();
            Stack<Graph_Node_Game> stack = new Stack<Graph_Node_Game>();

            stack.Push(head);
            while (stack.Count > 0)
            {
                Graph_Node_Game lastNode = stack.Pop();
                if (visited.Contains(lastNode)) 
                    continue;

                visited.Add(lastNode);

                foreach (IGraph_Node node in lastNode.GetChildren())
                {
                    // Children are cast to Graph_Node_Game, so a child of any other IGraph_Node
                    // type throws InvalidCastException.
                    if (!visited.Contains((Graph_Node_Game)node))
                    {
                        stack.Push((Graph_Node_Game)node);
                    }
                }
            }

            Debug.Log("DFS num nodes counted: " + visited.Count);

            foreach (Graph_Node_Game n in visited) {
                NodeData nodeData = n.gameObject.GetComponent<NodeData>();
                ExecuteAction(nodeData);
            }
        }
    }

    public void BreadthFirstExecution() {
        // Set actions based on each node NodeData component information

        Graph_Node_Game head = NodeGraphMaster.Instance.GetNodeHead();
        // if head isn't null (verts not empty)
        if (head != null) {
            // Same as the depth-first walk, but with a queue, so nodes are reached level by level.
            HashSet<Graph_Node_Game> visited = new HashSet<Graph_Node_Game>();
            Queue<Graph_Node_Game> queue = new Queue<Graph_Node_Game>();

            queue.Enqueue(head);
            while (queue.Count > 0) {
                Graph_Node_Game lastNode = queue.Dequeue();
                if (visited.Contains(lastNode))
                    continue;

                visited.Add(lastNode);

                foreach (IGraph_Node node in lastNode.GetChildren()) {
                    if (!visited.Contains((Graph_Node_Game)node)) {
                        queue.Enqueue((Graph_Node_Game)node);
                    }
                }
            }

            Debug.Log("BFS num nodes counted: " + visited.Count);

            foreach (Graph_Node_Game n in visited) {
                NodeData nodeData = n.gameObject.GetComponent<NodeData>();
                ExecuteAction(nodeData);
            }
        }
    }

    private void ExecuteAction(NodeData nodeData) {
        string nodeName = nodeData.localNodeData.nodeName;
        string nodeAction = nodeData.localNodeData.nodeAction;

        Debug.Log("Name: " + nodeName + " -- Action: " + nodeAction);

        string invokeThis = null;
        if (nodeAction.CompareTo("Do Stuff") == 0) {
            invokeThis = "TestAction";
        }
        else {
            invokeThis = nodeAction;
        }

        try {
            Type thisType = typeof(ExecuteNodeGraph);
            // GetMethod by name finds only public methods. An unknown name returns null, and
            // Invoke then throws, which the catch logs before moving on to the next node.
            MethodInfo theMethod = thisType.GetMethod(invokeThis);
            theMethod.Invoke(this, null);
        }
        catch (System.Exception e) {
            Debug.Log("Error invoking action: \"" + invokeThis + "\" -- " + e.Message);

        }
    }

    /// <summary>
    /// Reached through the "Do Stuff" action string.
    /// </summary>
    public void TestAction() {
        Debug.Log("Executed TestAction()");
    }
}
}
