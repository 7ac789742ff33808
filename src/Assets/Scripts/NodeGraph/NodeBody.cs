using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NodeGraph {
    /// <summary>
    /// Draggable body of a node. It moves its parent object and redraws the links attached to it.
    /// </summary>
    public class NodeBody : MouseOverNode {

        protected float maxVel = 0.06f;
        protected Vector3 vel;

        protected ChildSelectorInteractions csi;
        protected ParentSelectorInteractions psi;
        protected HashSet<Node_Link> links; // All the links this node controls

        float oZ; // The original z value of this node
        private Vector3 previousNodePosition = new Vector3(0, 0, 0);

        Controller localController;

        protected override void Start() {
            base.Start();
            links = new HashSet<Node_Link>();
            // The z value is captured once, and dragging keeps the parent on this z plane.
            oZ = transform.parent.position.z;
            // The selectors are siblings under the same parent as this body.
            psi = transform.parent.GetComponentInChildren<ParentSelectorInteractions>();
            csi = transform.parent.GetComponentInChildren<ChildSelectorInteractions>();

            localController = FindObjectOfType<Controller>();
        }

        public override void Highlight () {
            base.Highlight();
            GetLinks(); // Retrieve all of the links this node controls 
            foreach (Node_Link l in links) {
                // Links that start at this node get SpecialHighlight(true), which means
                // linkData.inputHighlight; all others get outputHightlight.
                if (l.startNode != node)
                    l.SpecialHighlight(false);
                else {
                    l.SpecialHighlight(true);
                }
            }
        }

        public override void DeHighlight() {
            base.DeHighlight();
            GetLinks(); // Retrieve all of the links this node controls
            foreach (Node_Link l in links) {
                l.SpecialDeHighlight();
            }
        }

        // Retrieves the links from Graph_Nodes class and adds new ones we haven't accounted for 
        public void GetLinks() {
            // Graph links are merged into the local set, which only ever grows here.
            IEnumerable<Node_Link> ls = graph.GetLinks(node);
            if (ls != null) {
                foreach (Node_Link l in ls) {
                    if (!links.Contains(l))
                        links.Add(l);
                }
            }
            // Destroyed Unity objects compare equal to null, so this drops links that were
            // destroyed elsewhere.
            links.RemoveWhere(e => e == null);
        }

        protected override void OnMouseDrag() {
            if (FindObjectOfType<Controller>().overNodePanel == false) {
                base.OnMouseDrag();

                // The world point takes its z from the mouse position, so it is overwritten with
                // oZ.
                Vector3 mousePos = cam.ScreenToWorldPoint(Input.mousePosition);
                // Z needs to remain the same while zooming in and out
                mousePos.z = oZ;
                transform.parent.position = mousePos;
                MoveLinks();
            }
        }

        public void MoveLinks() {
            // Update the end position of any links we connect
            foreach (Node_Link l in links) {
                // Get the Selectors for this link
                NodeSelector start = l.startSelector;
                NodeSelector end = l.endSelector;
                // Get those selectors World Positions in screenspace
                Vector3 v = cam.WorldToScreenPoint(start.transform.position);
                Vector3 v2 = cam.WorldToScreenPoint(end.transform.position);
                l.MoveUpdate(start.bezierNormal, end.bezierNormal, v, v2);
            }
        }

        // Rebuilds the colliders of the links this node controls along their drawn lines
        public void SetupLinkColliders() {
            foreach(Node_Link nl in links) {
                nl.SetupColliders();
            }
        }

        protected override void OnMouseDown() {
			base.OnMouseDown();
			// Recorded on press so that release can tell whether the node actually moved.
			previousNodePosition = transform.parent.position;
		}

		protected override void OnMouseUp() {
			base.OnMouseUp();
            // Reset collider positions when we let go
            SetupLinkColliders();

			// Moves of 0.5 world units or less push no undo entry. The entry keys the previous
			// position by the parent's name, so node names need to be unique.
			if (Vector3.Distance(transform.parent.position, previousNodePosition) > 0.5f) {
				// Push single move event
				UserUndo.UndoObject uO = new UserUndo.UndoObject();
				uO.eventType = UserUndo.UndoTypes.MoveSingle;
				uO.moveDict.Add(transform.parent.gameObject.name, previousNodePosition);
				localController.gameObject.GetComponent<UndoController>().PushToUndoList(uO);

				Debug.Log("Single Move for " + transform.parent.name + " has been pushed");
			}
		}
    }
}
