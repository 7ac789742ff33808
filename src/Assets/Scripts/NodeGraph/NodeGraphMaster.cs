/*
 * Keeps one scene-wide registry of node graph links and builds new links from two selections made
 * through SetLinkStart and SetLinkEnd. Link creates a link only after both ends are set. It then
 * spawns the prefab and wires parent and child on the nodes. It records the link in links under an
 * ordered (parent, child) key and in nodeLinkRef under each endpoint. Removal undoes these steps
 * by node or by single link, and Link can push a Create undo entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NodeGraph
{
    /// <summary>
    /// Ordered pair key for links. (a, b) and (b, a) hash alike because XOR is symmetric, but
    /// Equals tells them apart, so a link and its reverse get separate entries. Dictionary picks up
    /// this Equals through its default comparer.
    /// </summary>
    public struct LinkHash : System.IEquatable<LinkHash>
    {

        readonly internal Graph_Node_Game a;
        readonly internal Graph_Node_Game b;

        internal LinkHash(Graph_Node_Game _a, Graph_Node_Game _b)
        {
            a = _a;
            b = _b;
        }

        public bool Equals(LinkHash other)
        {
            return (a.Equals(other.a) && b == other.b);
        }

        /// <summary>
        /// Mixes the bits of x with xor-shift and multiply rounds so combined node hashes spread
        /// across buckets instead of clustering.
        /// </summary>
        public int GenHashCode(int x)
        {
            x = ((x >> 16) ^ x) * 0x45d9f3b;
            x = ((x >> 16) ^ x) * 0x45d9f3b;
            x = ((x >> 16) ^ x);
            return x;
        }

        public override int GetHashCode()
        {
            return GenHashCode(a.GetHashCode() ^ b.GetHashCode());
        }
    }


    public class NodeGraphMaster : MonoBehaviour
    {

        static NodeGraphMaster _instance;
        HashSet<Graph_Node_Game> nodes;
        /// <summary>
        /// For each node, every link it takes part in, as parent or as child; a node with no links
        /// has no entry.
        /// </summary>
        public Dictionary<Graph_Node_Game, HashSet<Node_Link>> nodeLinkRef;
        /// <summary>
        /// Links keyed by ordered (parent node, child node); Link uses it to refuse duplicates.
        /// </summary>
        public Dictionary<LinkHash, Node_Link> links;


        public GameObject linkPrefab;
        public int linkCount;

        /// <summary>
        /// Ends chosen by the user; Link reads them only while linkActive is true, which SetLinkEnd
        /// sets and SetLinkStart and ResetLinkEnd clear.
        /// </summary>
        linkParam linkStart;
        linkParam linkEnd;
        bool linkActive;

        public static NodeGraphMaster Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        /// <summary>
        /// Runs in the editor as well, so Instance can be set before play; a second component only
        /// logs an error and the first stays as Instance.
        /// </summary>
        void OnValidate()
        {
            if (Instance == null)
            {
                Instance = this;
            }

            if (Instance != null && Instance != this)
            {
                Debug.LogError("Multiple Instances of singleton class GraphMaster", gameObject);
            }
        }

        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;

            }
            // Nodes already under this object are gathered once here; both link maps start empty.
            nodes = new HashSet<Graph_Node_Game>(GetComponentsInChildren<Graph_Node_Game>());
            links = new Dictionary<LinkHash, Node_Link>();
            nodeLinkRef = new Dictionary<Graph_Node_Game, HashSet<Node_Link>>();
        }

        public void SetLinkStart(NodeSelector g, MouseInteractionType t)
        {
            linkStart = new linkParam(g, t);
            linkActive = false;
        }

        public void SetLinkEnd(NodeSelector g, MouseInteractionType t)
        {
            linkEnd = new linkParam(g, t);
            linkActive = true;
        }

        public void ResetLinkEnd()
        {
            linkActive = false;
        }

        /// <summary>
        /// Returns list of links that the given node is a part of.
        /// </summary>
        /// <returns>List of links that the given node is a part of.</returns>
        /// <param name="parent">Parent Node</param>
        public IEnumerable<Node_Link> GetLinks(Graph_Node_Game parent)
        {
            // Returns the stored set itself, so changes made through it alter the registry;
            // callers must handle null for a node without links.
            if (nodeLinkRef.ContainsKey(parent))
            {
                return nodeLinkRef[parent];
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Adds the link to reference dictionary.
        /// </summary>
        /// <param name="p">Parent Node</param>
        /// <param name="n">The link to add to the reference</param>
        protected void AddLinkToRef(Graph_Node_Game p, Node_Link n)
        {
            HashSet<Node_Link> l;
            if (nodeLinkRef.ContainsKey(p))
            {
                l = nodeLinkRef[p];
            }
            else
            {
                l = new HashSet<Node_Link>();
                nodeLinkRef[p] = l;
            }
            l.Add(n);
        }

        /// <summary>
        /// Removes the links to node.
        /// </summary>
        /// <param name="node">Node.</param>
        public void RemoveLinksToNode(Graph_Node_Game node)
        {
            RemoveLinkBasedOnNode(node);
        }

        protected void RemoveLinkBasedOnNode(Graph_Node_Game nodeToRemove)
        {
            // Keys are unique, so this finds at most one pair; ToList copies it so nodeLinkRef can
            // be changed inside the loop below.
            var enumerable = from pair in nodeLinkRef
                             where pair.Key == nodeToRemove
                             select pair;

            IList<KeyValuePair<Graph_Node_Game, HashSet<Node_Link>>> pairsToRemove = enumerable.ToList();
            if (pairsToRemove != null)
            {
                Debug.Log("Found " + pairsToRemove.Count + " Node in LinkRef:");
                foreach (var item in pairsToRemove)
                {
                    Debug.Log("The node has " + item.Value.Count + " links to remove:");
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        if(item.Value.ElementAt(i) != null)
                        {
                            var linkToRemove = new LinkHash(item.Value.ElementAt(i).startNode, item.Value.ElementAt(i).endNode);
                            if(links.ContainsKey(linkToRemove))
                            {
                               links.Remove(linkToRemove);
                            }
                            

                            // Each link is detached from both nodes, and PrepareLinkForDeletion
                            // receives the object before Destroy is called on it.
                            item.Value.ElementAt(i).startNode.RemoveChild(item.Value.ElementAt(i).endNode);
                            item.Value.ElementAt(i).endNode.Parent = null;
                            FindObjectOfType<Controller>().PrepareLinkForDeletion(item.Value.ElementAt(i).gameObject);
                            Destroy(item.Value.ElementAt(i).gameObject);
                        }
                        
                    }

                    // Only this node's entry goes; the same links stay in the other endpoint's set
                    // until RemoveIndividualLink or RemoveNullLinks clears them.
                    item.Value.RemoveWhere((link) => link == null);
                    nodeLinkRef.Remove(item.Key);
                }
            }
        }

        /// <summary>
        /// Removes the individual link.
        /// </summary>
        /// <param name="link">Link.</param>
        public void RemoveIndividualLink(Node_Link link){
            // Unlike RemoveLinkBasedOnNode this leaves the link's GameObject alive, and sets that
            // become empty stay in nodeLinkRef.
            foreach (var pair in nodeLinkRef)
            {
                pair.Value.RemoveWhere((e) => e == link );
            }
            // The key must match the (parent, child) order Link stored; a reversed pair would not
            // be found.
            var rem = new LinkHash(link.startNode, link.endNode);
            links.Remove(rem);
            link.startNode.RemoveChild(link.endNode);
            link.endNode.Parent = null;
        }

        /// <summary>
        /// Updates all Node-Link Pair incase there is a null link. 
        /// </summary>
        public void RemoveNullLinks(){
            // Destroyed Unity objects compare equal to null, so this drops links destroyed
            // elsewhere while keeping empty sets as keys.
            foreach (var pair in nodeLinkRef)
            {
                pair.Value.RemoveWhere((link) => link == null );
            }

        }

        /// <summary>
        /// Links the current assigned nodes together.
        /// </summary>
        /// <param name="trackUndo">If set to <c>true</c> track undo.</param>
        public void Link(bool trackUndo)
        {
            // Meant to follow SetLinkStart then SetLinkEnd; linkActive stays true afterwards, so a
            // repeat call reaches the duplicate check and stops there.
            if (!linkActive)
                return;

            if (linkStart.GetGameObject() == null || linkEnd.GetGameObject() == null){
                return;
            }
                

            // Two ends picked with the same interaction type, or on the same node, give no link.
            if (linkStart.m == linkEnd.m)
                return;

            if (linkStart.g.node == linkEnd.g.node)
                return;

            NodeSelector parent;
            NodeSelector child;

            // The end picked with Child becomes the parent. For example, start on A as Child and
            // end on B gives A -> B, and starting on B and ending on A as Child also gives A -> B.
            if (linkStart.m == MouseInteractionType.Child)
            {
                parent = linkStart.g;
                child = linkEnd.g;
            }
            else
            {
                parent = linkEnd.g;
                child = linkStart.g;
            }

            LinkHash lh = new LinkHash(parent.node, child.node);
            // Only the same ordered pair counts as a duplicate; B -> A is still allowed when A ->
            // B exists.
            if (links.ContainsKey(lh))
                return;

            GameObject linkGO = Instantiate(linkPrefab, Vector3.zero, Quaternion.identity);

            Node_Link link = linkGO.GetComponent<Node_Link>();

            link.init(parent, child);

            links.Add(lh, link);

            child.node.Parent = parent.node;
            parent.node.AddChild(child.node);

            AddLinkToRef(parent.node, link);
            AddLinkToRef(child.node, link);

            if (trackUndo)
            {
                //Create an Undo Change
                UserUndo.UndoObject undoCreateLink = new UserUndo.UndoObject();
                undoCreateLink.eventType = UserUndo.UndoTypes.Create;
                undoCreateLink.affectedObjects.Add(linkGO.name);

                FindObjectOfType<UndoController>().PushToUndoList(undoCreateLink);
            }

        }

        #region Obsolte Methods
        /// <summary>
        /// Returns the start node of the first link whose start has no parent, or null if none;
        /// dictionary order decides which when several qualify.
        /// </summary>
        public Graph_Node_Game GetNodeHead()
        {
            Graph_Node_Game head = null;
            Debug.Log("Links: " + links.Count);
            foreach (KeyValuePair<LinkHash, Node_Link> link in links)
            {
                Node_Link linkG = link.Value;

                if (linkG.startNode.Parent == null)
                {
                    head = linkG.startNode;
                    Debug.Log("NodeHead: " + head.GetComponent<NodeData>().localNodeData.nodeName);
                    return head;
                }
            }
            return head;
        }
        #endregion
    }
}
