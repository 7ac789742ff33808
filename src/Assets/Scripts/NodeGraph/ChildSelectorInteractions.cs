/*
 * Child-side selector: after base setup, its link tangent points down and it reports Child
 * interactions.
 */
using UnityEngine;


namespace NodeGraph {
    public class ChildSelectorInteractions : NodeSelector
    {
        protected override void Awake()
        {
            base.Awake();

            bezierNormal = Vector2.down;
            iType = MouseInteractionType.Child;
        }
    }
}
