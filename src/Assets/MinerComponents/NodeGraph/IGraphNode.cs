/*
 * Declares a tree node contract: id, head flag, settable parent, first and last child, adding and
 * removing children, and enumerations over children, siblings and a child walk.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace NodeGraph
{
    public interface IGraph_Node
    {
        bool IsHead { get; }
        int Id { get; }

        void AddChild(IGraph_Node c);
        void RemoveChild(IGraph_Node nodeToDelete);
        IGraph_Node Parent { get; set; }
        IGraph_Node LastChild { get; }
        IGraph_Node FirstChild { get; }

        IEnumerable<IGraph_Node> GetChildren();
        IEnumerable<IGraph_Node> GetSiblings();
        IEnumerable<IGraph_Node> WalkChildren();
    }
}
