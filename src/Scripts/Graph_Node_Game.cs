/*
 * A graph node living on a scene object that keeps a set of child nodes, a parent link and cached
 * first and last children. Each instance takes an id from a static counter when Start runs, and
 * equality and hashing are both derived from that id. AddChild sets the child's parent and updates
 * the cached ends, while RemoveChild deletes by id and then has RearrangeChildren recompute both
 * ends from the set. WalkChildren is separate from the set and follows the Transform hierarchy
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NodeGraph
{
    public class Graph_Node_Game : MonoBehaviour, IGraph_Node, IEquatable<IGraph_Node>
    {

        private void Start()
        {
            // Ids count up from 0 in the order nodes start. The children set only exists after
            // this runs, so AddChild, RemoveChild and GetChildren need Start to have run first.
            id = counter++;
            children = new HashSet<Graph_Node_Game>();
        }

        #region Properties
        public bool IsHead => isHead;
        public IGraph_Node FirstChild => firstChild;
        public IGraph_Node LastChild => lastChild;
        public IGraph_Node Parent
        {
            get => parent;
            // Any assigned value that is not a Graph_Node_Game throws InvalidCastException; null
            // is accepted.
            set => parent = (Graph_Node_Game)value;
        }
        public int Id => id;
        #endregion

        #region ExposedProperties
        [SerializeField]
        public bool isHead;
        [SerializeField]
        public bool isOutput;
        #endregion

        #region Members
        private HashSet<Graph_Node_Game> children;
        private Graph_Node_Game lastChild;
        private Graph_Node_Game firstChild;
        private Graph_Node_Game parent;
        private int id;
        private static int counter;

        #endregion


        #region Actions
        public void AddChild(IGraph_Node g)
        {
            Graph_Node_Game gn = g as Graph_Node_Game;
            // firstChild changes only when the set was empty before this call, while lastChild
            // always becomes the node just passed in, even if the set already held it.
            if (children.Count == 0)
            {
                firstChild = gn;
            }
            gn.parent = this;
            children.Add(gn);
            lastChild = gn;
        }

        public void RemoveChild(IGraph_Node nodeToDelete)
        {
            Graph_Node_Game nodeToDeleteConversion = nodeToDelete as Graph_Node_Game;
            // Matching is by Id rather than by reference. A node that is not found leaves the set
            // as it was, but the first and last children are still recomputed.
            var deleteOBJ = children.Where((g) => g.Id == nodeToDeleteConversion.Id).FirstOrDefault();
            if (deleteOBJ != null)
            {
                children.Remove(deleteOBJ);
            }
            RearrangeChildren();
        }

        public void RearrangeChildren()
        {
            if (children.Count == 0)
            {
                lastChild = null;
                firstChild = null;
            } else
            {
                // These follow HashSet enumeration order, which is not guaranteed to be insertion
                // order once items have been removed, so the ends may differ from those AddChild
                // recorded.
                firstChild = children.ElementAt(0);
                lastChild = children.ElementAt(children.Count - 1);
            }
        }

        public IEnumerable<IGraph_Node> GetChildren()
        {
            return children;
        }

        public IEnumerable<IGraph_Node> GetSiblings()
        {
            // Requires parent to be set. This node is removed from a copy, so the parent's own set
            // is unchanged.
            var siblings = new HashSet<IGraph_Node>(parent.GetChildren());
            siblings.Remove(this);
            return siblings;
        }

        public IEnumerable<IGraph_Node> WalkChildren()
        {
            // Walks the Transform children, not the children set, and yields null for any child
            // object without an IGraph_Node component.
            foreach (Transform p in this.transform)
            {
                yield return p.GetComponent<IGraph_Node>();
            }
        }

        #endregion

        #region Overrides

        public bool Equals(IGraph_Node other)
        {
            return this.id == other.Id;
        }

        public override int GetHashCode()
        {
            // Mixes the id bits by twice folding the high 16 bits into the low ones and
            // multiplying, then folding once more; id 0 hashes to 0.
            int x = id;
            x = (((x >> 16) ^ x) * 0x45d9f3b);
            x = (((x >> 16) ^ x) * 0x45d9f3b);
            x = ((x >> 16) ^ x);
            return x;
        }

        #endregion

    }
}
