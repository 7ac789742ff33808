/*
 * Parent-side selector: after base setup, its link tangent points up and it reports Parent
 * interactions.
 */
using UnityEngine;


namespace NodeGraph {
    public class ParentSelectorInteractions : NodeSelector
    {
        protected override void Awake()
        {
            base.Awake();        

            bezierNormal = Vector2.up;
            iType = MouseInteractionType.Parent;
        }
    }    
}
