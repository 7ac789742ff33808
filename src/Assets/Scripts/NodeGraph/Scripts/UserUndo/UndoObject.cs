/*
 * Holds one undoable action for UndoController: its event type, affected objects (names, or
 * UndoDelete entries for deletions) and name-to-previous-position pairs for moves; both
 * collections start empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UserUndo
{
    public class UndoObject
    {
        UndoTypes eventtype;
        public UndoObject()
        {
            affectedObjects = new ArrayList();
            moveDict = new Dictionary<string, Vector3>();
        }
        public UndoTypes eventType { get => eventtype; set => eventtype = value; }
        public ArrayList affectedObjects { get; set; }
        public Dictionary<string, Vector3> moveDict { get; set; }
        public Tuple<string, NodeGraph.Graph_Node_Game, NodeGraph.Node_Link, Vector3> deletedNodeData { get; set; }
    }
}
