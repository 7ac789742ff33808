using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NodeGraph {
	/// <summary>
	/// Pairs a selector with its interaction type.
	/// </summary>
	internal struct linkParam {
		public readonly NodeSelector g;
		public readonly MouseInteractionType m;
		public linkParam(NodeSelector _g, MouseInteractionType _m) {
			g = _g;
			m = _m;
		}
		public GameObject GetGameObject() {
			return g.gameObject;
		}
	}

	
    [RequireComponent (typeof(LineRenderer))]
    public class Node_Link : MouseOver {
		LineRenderer lr; // The Line Renderer
        CapsuleCollider[] colliders;
		float animSpeed = 0f; // The speed that the shader will animate along the uv
		float renderOutline = 1.0f;
		float f_vScale; // The initial vertex width scale before scaling on mouse over
        float totalLength; // Total distance value based on curve
        public bool isSelected = false;
        public BezierCurve Curve; // Implementation of the Bezier curve, a struct
        public LinkSettingsDO linkData;
		// Link check things
		public Graph_Node_Game startNode; // Represents the node that this link starts at
		public Graph_Node_Game endNode; // Represents the node that this link ends at
		public NodeSelector startSelector; // The child selector
		public NodeSelector endSelector; // The parent selector
		float highlightBlend = 0f; // The inOut Blend value, need to get current value in lerp
		Color otherColor; // The color to blend into for the inOut highlight
		public void init(NodeSelector start, NodeSelector end) {
			NodeGraphMaster lg = FindObjectOfType<NodeGraphMaster>();
			// The counter gives each link a distinct name, "Link 0", "Link 1", and so on.
			int lC = lg.linkCount;
			lg.linkCount++;
			name = "Link " + lC;

			lr = GetComponent<LineRenderer>();
			// The unscaled width, captured before any hover scaling, is the base both lerp
			// directions start from.
			f_vScale = lr.widthMultiplier;
			otherColor = linkData.outputHightlight;
			// Turn bezier tangents into Screen Space
			Vector2 startTan = start.transform.position;
			Vector2 endTan = end.transform.position;
			// The curve works in screen space; the Vector2 conversion drops z.
			startTan = cam.WorldToScreenPoint(startTan); endTan = cam.WorldToScreenPoint(endTan);

			startNode = start.node; endNode = end.node;
			startSelector = start; endSelector = end;

			totalLength = 0f;
			// Set up and draw the curve
			Curve.SetCurve(start.bezierNormal, end.bezierNormal, startTan, endTan);
			// SetupLRCurve must run before SetupColliders, which reads its positions back from the
			// line renderer.
			SetupLRCurve();
			// set up colliders
			SetupColliders();
		}

		// Updates this link's curve, recalling SetupLRCurve
		public void MoveUpdate(Vector2 _tangent1, Vector2 _tangent2, Vector2 _startPos, Vector2 _endPos) {
			Curve.SetCurve(_tangent1, _tangent2, _startPos, _endPos);
			SetupLRCurve();
		}

        // Sets up the Link's curve, drawing it in the proper place
        protected void SetupLRCurve() {
            Vector3[] positions = new Vector3[lr.positionCount];
            float pC = (float)lr.positionCount;
            for (int i = 0; i < lr.positionCount; i++) {
                positions[i] = cam.ScreenToWorldPoint(Curve.GetPoint(i/pC, 1000f/cam.orthographicSize));
				positions[i].z = startSelector.transform.position.z;
            }
            lr.SetPositions(positions);
            totalLength = 0f;
            for (int i = 0; i < positions.Length - 1; i++) {
                Vector3 pos = positions[i];
                Vector3 pos2 = positions[i+1];
                totalLength += Vector3.Distance(pos, pos2);
            }

            setMPB();
        }

		private float lerpWidth(int i, int count) {
			return Mathf.Lerp(lr.startWidth, lr.endWidth, (float)i/(float)count);
		}

        // Sets up the array of colliders with closest approximation to our curve
        public void SetupColliders() {
            // Destroy is deferred to the end of the frame, so the old collider children still
            // exist alongside the new ones until then.
            foreach (Transform child in transform) {
                Destroy(child.gameObject);
            }

            Vector3[] positions = new Vector3[lr.positionCount];
            // With n points there are n-1 capsules, one per segment, so positionCount must be at
            // least 1.
            colliders = new CapsuleCollider[positions.Length - 1];
            lr.GetPositions(positions);
            for (int i = 0; i < positions.Length - 1; i++) {
                Vector3 pos = positions[i];
                Vector3 pos2 = positions[i+1];
                GameObject g = new GameObject();
				g.name = "Link Collider " + i;
                g.transform.parent = transform;
                g.transform.position = (pos + pos2) * 0.5f;
                // LookAt aims the z axis at the next point, and direction 2 aligns the capsule
                // with z, so it lies along the segment.
                g.transform.LookAt(pos2);
                CapsuleCollider col = g.AddComponent<CapsuleCollider>();
                float dist = Vector3.Distance(pos, pos2);
                // Height is 1.25× the segment length so neighbouring capsules overlap. For
                // example, a 0.4 segment gives 0.5.
                col.height = dist * 1.25f;
                col.direction = 2;
                // The radius interpolates from startWidth to endWidth by i/count.
                col.radius = lerpWidth(i, positions.Length);
                colliders[i] = col;
            }
        }

		void setMPB(bool inOut, float lerpVal = 0f) {
			mpb.Clear();
			mpb.SetFloat("totalDist", totalLength);
			mpb.SetFloat("distMod", lr.widthMultiplier);
			mpb.SetFloat("moveSpeed", animSpeed);
			mpb.SetFloat("renderOutline", renderOutline);
			
			lr.SetPropertyBlock(mpb);

		}

        /// <summary>
        /// Pushes the full shader state each time, because Clear wipes the block first.
        /// </summary>
        void setMPB() {
            mpb.Clear();
            mpb.SetFloat("totalDist", totalLength);
            mpb.SetFloat("distMod", lr.widthMultiplier);
            mpb.SetFloat("moveSpeed", animSpeed);
			mpb.SetFloat("renderOutline", renderOutline);
			mpb.SetFloat("highlightBlend", highlightBlend);
			mpb.SetColor("otherColor", otherColor);
			lr.SetPropertyBlock(mpb);

        }

        // Highlights the link, scaling its width up
        // Takes a bool determining whether we are on a surface input or output
		public void SpecialHighlight(bool inOut) {
			// Selected links keep their selection colour; hover highlight changes skip them.
			if (isSelected)
				return;
			otherColor = inOut ? linkData.inputHighlight : linkData.outputHightlight;
			highlightBlend = 1f;

			base.Highlight();
		}

        public void SelectHighlight(bool selected) {
            otherColor = linkData.SelectedHighlight;
			highlightBlend = 1f;

            isOScale = true;
			base.Highlight();
        }

        // Removes the highlight and starts the dehighlight
        public void SpecialDeHighlight() {
            if (isSelected)
                return;
            Debug.Log(gameObject.name + " Is being Dehighlighted");
			highlightBlend = 0f;

			isOScale = false;
			
			base.DeHighlight();
		}

		// Lerps the line width and collider radii over scaleTime
        protected override IEnumerator lerpScaleOverTime(bool dir) {
			// Runs only when isOScale equals dir and then flips it, so a second start in the same
			// direction exits at once.
			if (isOScale != dir)
				yield break;
			isOScale = !dir;
			float startTime = Time.time;
			float endTime = startTime + scaleTime;
			
			// For example, f_vScale 0.2 with mouseScaleAmount 1.5 grows the width from 0.2 to 0.3,
			// and shrinks it from 0.3 back to 0.2.
			float start = (dir) ? f_vScale : f_vScale * mouseScaleAmount;
			float end = (dir) ? f_vScale * mouseScaleAmount : f_vScale;
			while (Time.time < endTime) {
				float t = timeForLerp(startTime, endTime);
				lr.widthMultiplier = Mathf.Lerp(start, end, t);
				for (int i = 0; i < colliders.Length; i++) {
                    colliders[i].radius = lerpWidth(i, colliders.Length);
                }
				setMPB();
				yield return null;				
			}

			// Snaps to the exact end, since the last frame's t may fall short of 1. The animation
			// and outline switch only after the width has settled.
			lr.widthMultiplier = end;
			animSpeed = (dir) ? 1f : 0f;
			renderOutline = (dir) ? 0.0f : 1.0f;
			setMPB();
			
        }
		
		
    }
	
}
