/*
 * Drag handle on a node that draws a live Bezier preview from itself to the mouse and reports link
 * endpoints to the graph. Mouse down registers it as link start, entering a selector while
 * MouseHeld sets the end, leaving resets it, and mouse up hides the preview and calls graph.Link.
 * Every mouse handler does nothing while the controller's overNodePanel is true. Subclasses set
 * bezierNormal and iType in Awake after calling this Awake.
 */
using UnityEngine;

namespace NodeGraph {
    // A child class for Node Selection behavior
    // Setting up MouseOver stuff here so inherited classes refer to the  correct actions

    /// <summary>
    /// Handles Interactions with this NodeSelector. The link
    /// bezier curve is drawn with the Line Renderer
    /// component attached to this selector.
    /// </summary>
    [RequireComponent(typeof(LineRenderer))]
    public class NodeSelector : MouseOverNode {
        private Controller dataController;
        protected BezierCurve curve;
        private LineRenderer lr;
        // The "normal" direction for the tangents
        public Vector2 bezierNormal { get; protected set; }

        protected override void Awake() {
            base.Awake();
            lr = GetComponent<LineRenderer>();
            // The preview line stays hidden until a drag starts.
            lr.enabled = false;
            dataController = FindObjectOfType<Controller>();
        }

        protected override void OnMouseDrag() {
            if (dataController.overNodePanel == false) {
                // Cleared again in OnMouseUp.
                dataController.isDrawingLink = true;
                base.OnMouseDrag();
                lr.enabled = true;
                SetBCurve();
            }
        }

        void SetBCurve() {
            Vector3 origin = transform.position;
            Vector2 toScreenPosOrigin = cam.WorldToScreenPoint(origin);
            // The curve lives in screen space, from this selector's screen position to the mouse.
            // The end tangent is the negated normal, so a child selector's curve leaves downward
            // and arrives at the mouse from above.
            curve.SetCurve(bezierNormal, -bezierNormal, toScreenPosOrigin, Input.mousePosition);
            Vector3[] positions = new Vector3[lr.positionCount];
            float pC = (float)lr.positionCount;
            for (int i = 0; i < lr.positionCount; i++) {
                // Samples run at t=i/n, so the last point is at (n-1)/n rather than 1. The tangent
                // magnitude 1000/orthographicSize is 200 at size 5 and grows as the camera zooms
                // in.
                positions[i] = cam.ScreenToWorldPoint(curve.GetPoint(i / pC, 1000f / cam.orthographicSize));
                // Every point is placed at the selector's depth.
                positions[i].z = origin.z;
            }
            lr.SetPositions(positions);

            // The summed segment lengths and the width go to the material through the property
            // block as totalDist and distMod.
            float totalLength = 0f;
            for (int i = 0; i < positions.Length - 1; i++) {
                Vector3 pos = positions[i];
                Vector3 pos2 = positions[i + 1];
                float distance = Vector3.Distance(pos, pos2);
                totalLength += distance;
            }

            mpb.Clear();
            mpb.SetFloat("distMod", lr.widthMultiplier);
            mpb.SetFloat("totalDist", totalLength);
            mpb.SetFloat("moveSpeed", 1f);
            lr.SetPropertyBlock(mpb);
        }

        protected override void OnMouseUp() {
            if (dataController.overNodePanel == false) {
                base.OnMouseUp();
                lr.enabled = false;
                // The graph decides whether the stored start and end form a link.
                graph.Link(true);
                dataController.isDrawingLink = false;
            }
        }

        protected override void OnMouseDown() {
            if (dataController.overNodePanel == false) {
                base.OnMouseDown();
                // iType tells the graph which side of a node the drag started from.
                graph.SetLinkStart(this, iType);
            }
        }

        protected override void OnMouseEnter() {
            if (dataController.overNodePanel == false) {
                base.OnMouseEnter();
        
                if (MouseHeld) 
                {
                    graph.SetLinkEnd(this, iType);
                }

                // Only child selectors show node metadata on hover, and only when showDetails is
                // on.
                if (gameObject.GetComponent<NodeSelector>().iType == MouseInteractionType.Child) {
                    if (dataController.showDetails == true) {
                        transform.parent.gameObject.GetComponent<NodeData>().SetMetaDataPoints();
                    }
                }
            }
        }

		protected override void OnMouseExitReal() {
            if (dataController.overNodePanel == false) {
                base.OnMouseExitReal();

                // Undoes the end proposal made in OnMouseEnter.
                if (MouseHeld)
                    graph.ResetLinkEnd();

                if (gameObject.GetComponent<NodeSelector>().iType == MouseInteractionType.Child) {
                    if (dataController.gameObject.GetComponent<Controller>().showDetails == true) {
                        transform.parent.gameObject.GetComponent<NodeData>().TurnOffMetaData();
                    }
                }
            }
		}

        protected override void OnDrawGizmos() {
            // Drawn only when debugDraw is on; the stored screen-space values are converted to
            // world space and offset 4 units along z.
            if (debugDraw == false)
                return;
            base.OnDrawGizmos();
            Camera cam = Camera.main;
            Vector3 offset = Vector3.forward * 4f;
            Gizmos.DrawWireCube(offset + cam.ScreenToWorldPoint(curve.endPos), Vector3.one);
            Gizmos.DrawWireCube(
                offset + cam.ScreenToWorldPoint(curve.startPos),
                Vector3.one);
            Gizmos.DrawWireCube(
                offset + cam.ScreenToWorldPoint(curve.tangent1),
                Vector3.one * 0.5f);
            Gizmos.DrawWireCube(
                offset + cam.ScreenToWorldPoint(curve.tangent2),
                Vector3.one * 0.5f);
        }
    }
}
