/*
 * Adds node context to the hover behaviour. Awake stores the resting and enlarged scales and finds
 * the Graph_Node_Game among the parents, logging an error if there is none. The first Start to run
 * fills a static NodeGraphMaster field shared by all instances.
 */
using UnityEngine;

namespace NodeGraph
{
    public class MouseOverNode : MouseOver
    {
        Vector3 oScale;
        Vector3 nScale;

        protected MouseInteractionType iType;

        Graph_Node_Game gp;
        public Graph_Node_Game node
        {
            get
            {
                return gp;
            }
            protected set
            {
                gp = value;
            }
        }

        // we're still putting this here because the NodeMaster is instantiated BEFORE any individual nodes
        protected static NodeGraphMaster graph;

        protected override void Awake()
        {
            base.Awake();
            oScale = transform.localScale;
            nScale = oScale * mouseScaleAmount;
            node = GetComponentInParent<Graph_Node_Game>();
            if (node == null)
            {
                Debug.LogError("Parent has no GraphNode Component", gameObject);
            }

        }

        protected override void Start()
        {
            base.Start();

            if (graph == null)
            {
                graph = NodeGraphMaster.Instance;
            }
        }

    }
}
