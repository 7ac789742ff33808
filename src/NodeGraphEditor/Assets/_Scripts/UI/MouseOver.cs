/*
 * Makes a collider-backed object react to the pointer. Hovering grows it by mouseScaleAmount over
 * scaleTime seconds, and leaving shrinks it back. A press selects it, or deselects it when left
 * Control is held, through the scene's Controller and records that change as an undo entry. A
 * press also registers the object with the shared MouseOverMaster, which then skips starting a
 * marquee, and release unregisters it. Equality and hashing use a per-instance counter id, not the
 * object reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

namespace NodeGraph
{
    public class MouseOver : MonoBehaviour, IEquatable<MouseOver>
    {
        public float mouseScaleAmount;
        public float scaleTime;

        /// <summary>
        /// Resting scale captured in Awake; both scale directions interpolate between this and this
        /// times mouseScaleAmount.
        /// </summary>
        protected Vector3 vScale;
        public bool debugDraw = false;

        private static bool mouseHeld = false;
        public static bool MouseHeld { get { return mouseHeld; } protected set { mouseHeld = value; } }

        private bool mouseClick = false;
        public bool MouseClicked { get { return mouseClick; } protected set { mouseClick = value; } }

        private bool mouseHover = false;
        public bool MouseHover { get { return mouseHover; } protected set { mouseHover = value; } }

        /// <summary>
        /// Shared by all instances; each Awake takes the next value, so ids are unique within a
        /// run.
        /// </summary>
        private static int counter = 0;
        protected int id;

        protected static MouseOverMaster mouseOverSelection;
        protected static MaterialPropertyBlock mpb;

        protected static Camera cam;

        /// <summary>
        /// True while the object rests at, or is heading back to, vScale; lerpScaleOverTime flips
        /// it to block repeated starts in the same direction.
        /// </summary>
        protected bool isOScale = true;

        private Controller localDataController;        //to dial into mouseover events

        // so we can use this for any function, passing a single function as a callback
        private delegate void CallBack();

        //Testing types
        System.Type currentType;
        System.Type baseType;
        //End Testing types

        protected virtual void Awake()
        {
            id = counter++;
            vScale = transform.localScale;

            if (mpb == null)
            {
                mpb = new MaterialPropertyBlock();
            }

            currentType = this.GetType();
            baseType = typeof(MouseOver);

        }

        protected virtual void Start()
        {
            localDataController = GameObject.FindObjectOfType<Controller>();        //to dial into mouseover events
            cam = Camera.main;
            if (mouseOverSelection == null)
            {
                mouseOverSelection = MouseOverMaster.Instance;
            }
        }


        /// <summary>
        /// dir true grows and false shrinks, and the routine only runs when isOScale equals dir.
        /// Flipping isOScale before the first yield means a second call in the same direction is
        /// ignored. With scaleTime 0.2 and mouseScaleAmount 1.5, a resting scale of 1 reaches 1.25
        /// at 0.1 s.
        /// </summary>
        protected virtual IEnumerator lerpScaleOverTime(bool dir)
        {
            if (isOScale == dir)
            {
                isOScale = !dir;
                float startTime = Time.time;
                float endTime = startTime + scaleTime;

                Vector3 targetScale = dir ? vScale * mouseScaleAmount : vScale;
                Vector3 sourceScale = dir ? vScale : vScale * mouseScaleAmount;

                while (Time.time < endTime)
                {
                    float tnorm = timeForLerp(startTime, endTime);
                    transform.localScale = Vector3.Lerp(sourceScale, targetScale, tnorm);
                    yield return null;
                }
                // The last frame's fraction is below 1, so the exact target is set here. This also
                // covers a scaleTime of zero or less, where the loop never runs.
                transform.localScale = targetScale;
            }
        }

        /// <summary>
        /// Fraction of the interval elapsed: start 2.0, end 2.2 and time 2.05 give 0.25.
        /// </summary>
        protected float timeForLerp(float startTime, float endTime)
        {
            return (Time.time - startTime) / (endTime - startTime);
        }

        protected virtual void Update()
        {
            // The block is static, so every instance's Update clears the same shared block.
            mpb.Clear();
        }

        protected virtual void OnMouseEnter()
        {
            // No highlight while the Controller reports the pointer over the node panel or the
            // move gizmo.
            if (!GameObject.FindObjectOfType<Controller>().overNodePanel && !GameObject.FindObjectOfType<Controller>().isOverMoveGizmo) // adding in the check to see if the rect panel is active. Probably a better way to do it...
            {
                MouseHover = true;
                Highlight();
            }
        }

        public virtual void Highlight()
        {
            StartCoroutine(lerpScaleOverTime(true));
        }

        public virtual void DeHighlight()
        {
            StartCoroutine(lerpScaleOverTime(false));
        }


        /// <summary>
        /// A parent transform means the parent is selected as a node, and no parent means this
        /// object is selected as a link. Undo entries store the affected object's name.
        /// </summary>
        protected virtual void OnMouseDown()
        {
            if (!GameObject.FindObjectOfType<Controller>().overNodePanel) // adding in the check to see if the node panel is active. Probably a better way to do it...
            {
                MouseClicked = true;
                // Being in the master's active set makes HandleMouseClick return early, so this
                // click does not also start a marquee.
                mouseOverSelection.SetActive(this);

                //Begin UserUndo tests
                UserUndo.UndoObject tempUndoObject = new UserUndo.UndoObject();

                if (transform.parent != null)
                {
                    GameObject tempParent = transform.parent.gameObject;

                    Debug.Log("Clicked " + transform.parent.name);
                    // Control-click pushes its Deselect entry here and returns before the shared
                    // push at the end.
                    if (Input.GetKey(KeyCode.LeftControl))
                    {
                        GameObject.FindObjectOfType<Controller>().RemoveFromSelectedItems(tempParent);

                        //Begin UserUndo tests
                        tempUndoObject.eventType = UserUndo.UndoTypes.Deselect;
                        tempUndoObject.affectedObjects.Add(tempParent.name);
                        this.localDataController.gameObject.GetComponent<UndoController>().PushToUndoList(tempUndoObject);
                        //End UserUndo tests
                        return;
                    }
                    else
                    {
                        GameObject.FindObjectOfType<Controller>().SetCurrentlySelectedNode(tempParent);

                        //Begin UserUndo tests
                        tempUndoObject.eventType = UserUndo.UndoTypes.Select;
                        tempUndoObject.affectedObjects.Add(tempParent.name);
                        //End UserUndo tests
                    }
                }
                else
                {
                    if (Input.GetKey(KeyCode.LeftControl))
                    {
                        GameObject.FindObjectOfType<Controller>().RemoveFromSelectedItems(gameObject);


                        //Begin UserUndo tests
                        tempUndoObject.eventType = UserUndo.UndoTypes.Deselect;
                        tempUndoObject.affectedObjects.Add(gameObject.name);
                        this.localDataController.gameObject.GetComponent<UndoController>().PushToUndoList(tempUndoObject);
                        //End UserUndo tests
                        return;
                    }
                    else
                    {
                        GameObject.FindObjectOfType<Controller>().SetCurrentlySelectedLink(gameObject);


                        //Begin UserUndo tests
                        tempUndoObject.eventType = UserUndo.UndoTypes.Select;
                        tempUndoObject.affectedObjects.Add(gameObject.name);
                        //End UserUndo tests
                    }
                }
                this.localDataController.gameObject.GetComponent<UndoController>().PushToUndoList(tempUndoObject);
                //End UserUndo tests

            }
        }

        protected virtual void OnMouseUpAsButton()
        {
        }

        protected virtual void OnMouseUp()
        {
            if (!GameObject.FindObjectOfType<Controller>().overNodePanel) // adding in the check to see if the node panel is active. Probably a more efficient way to do this...
            {
                // Clearing these ends OnMouseExit's wait and stops this object blocking marquee
                // selection.
                MouseHeld = false;
                MouseClicked = false;
                mouseOverSelection.SetUnActive(this);
            }
        }

        protected virtual void OnMouseDrag()
        {
            if (!GameObject.FindObjectOfType<Controller>().overNodePanel) // adding in the check to see if the node panel is active. Probably a more efficient way to do this...
            {
                MouseHeld = true;
            }
        }

        /// <summary>
        /// Unity runs this as a coroutine. It waits while the left button stays down on a clicked
        /// object, then marks hover off and waits 0.1 s. If OnMouseEnter set MouseHover again
        /// meanwhile, the shrink is skipped.
        /// </summary>
        private IEnumerator OnMouseExit()       //adding coroutine to check for whether it is already part of the selected items
        {
            while (Input.GetMouseButton(0) && MouseClicked)
            {
                yield return null;
            }
            MouseHover = false;
            yield return new WaitForSeconds(0.1f);
            if (!MouseHover)
            {
                OnMouseExitReal();
            }
        }

        protected virtual void OnMouseExitReal()
        {
            // A link in the Controller's current selection keeps its enlarged scale; anything else
            // shrinks.
            if (gameObject.GetComponent<Node_Link>() && GameObject.FindObjectOfType<Controller>().selectedGameObjects.Contains(gameObject))
            {
            }
            else
            {
                DeHighlight();
            }
        }

        protected virtual void OnDrawGizmos()
        {
        }

        /// <summary>
        /// Twice xors the high 16 bits into the low ones and multiplies by a constant, then xors
        /// once more. Products wrap in the default unchecked context, and 0 maps to 0.
        /// </summary>
        public int GenHashCode(int x)
        {
            x = ((x >> 16) ^ x) * 0x45d9f3b;
            x = ((x >> 16) ^ x) * 0x45d9f3b;
            x = (x >> 16) ^ x;
            return x;
        }

        public override int GetHashCode()
        {
            return GenHashCode(id);
        }

        /// <summary>
        /// Compares ids only; HashSet&lt;MouseOver&gt; uses this through IEquatable, so the
        /// master's sets treat equal ids as one entry.
        /// </summary>
        public bool Equals(MouseOver other)
        {
            return id == other.id;
        }
    }
}
