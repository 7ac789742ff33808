/*
 * Turns a left click on empty space into a marquee selection. If no MouseOver is pressed and the
 * pointer is not over the move gizmo, a coroutine stretches an instance of spawnPrefab between the
 * press point and the pointer in world space until release. It then asks the rectangle's
 * MarqueeSelect to record an undo action and hides the rectangle. Finally it shrinks and forgets
 * every object in mouseObjects. MouseOver instances add themselves to activeObjects on press and
 * remove themselves on release, which suppresses the marquee.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NodeGraph
{
    public class MouseOverMaster : MonoBehaviour
    {

        private delegate void MouseClickDelegate();

        private event MouseClickDelegate MouseClickedEvent;

        private static MouseOverMaster _instance;

        public static MouseOverMaster Instance
        {
            get
            {
                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }

        HashSet<MouseOver> mouseObjects;
        HashSet<MouseOver> activeObjects;


        /// <summary>
        /// False from a marquee click until the frame the left button goes up; Update polls
        /// GetMouseButtonUp only while false, latching the release.
        /// </summary>
        bool mouseUp = true;

        public GameObject spawnPrefab;
        Transform selectionRectangle;

        Vector3 mPos = new Vector3();


        Camera cam;

        public void AddToMouseObjects(MouseOver m)
        {
            mouseObjects.Add(m);
        }

        public void RemoveFromMouseObjects(MouseOver m)
        {
            mouseObjects.Remove(m);
        }

        private void OnValidate()
        {
            if (Instance != null)
            {
                Debug.LogError("Multiple instances of singleton MouseOverMaster", gameObject);
            }
        }

        void Awake()
        {
            Instance = this;
            // Seeded with the MouseOver components below this object. The add and remove methods
            // change it later, and selectDrag empties it.
            mouseObjects = new HashSet<MouseOver>(GetComponentsInChildren<MouseOver>());
            activeObjects = new HashSet<MouseOver>();
            MouseClickedEvent += HandleMouseClick;

            selectionRectangle = Instantiate(spawnPrefab, Vector3.zero, Quaternion.identity).transform;
            selectionRectangle.gameObject.SetActive(false);
        }

        void Start()
        {
            cam = Camera.main;
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                MouseClickedEvent();
            }

            if (mouseUp == false)
            {
                mouseUp = Input.GetMouseButtonUp(0);
            }
        }

        private void HandleMouseClick()
        {
            // A pressed MouseOver means the click belongs to that object, not to empty space.
            if (activeObjects.Count > 0)
            {
                return;
            }
            mouseUp = false;
            Controller localController = GameObject.FindObjectOfType<Controller>();
            if (!localController.isOverMoveGizmo)
            {
                StartCoroutine(selectDrag());
            }
        }

        IEnumerator selectDrag()
        {
            selectionRectangle.gameObject.SetActive(true);
            Vector3 startPosition = cam.ScreenToWorldPoint(Input.mousePosition);
            Vector3 endPosition = startPosition;

            while (!mouseUp)
            {
                endPosition = cam.ScreenToWorldPoint(Input.mousePosition);

                // Center is the midpoint at z 40, and scale is half the absolute extent with z 50:
                // from (0,0) to (4,-2) this gives center (2,-1,40) and scale (2,1,50).
                Vector3 newCenter = (startPosition + endPosition) * 0.5f;
                newCenter.z = 40.0f;

                Vector3 newSize = startPosition - endPosition;
                newSize.x = Mathf.Abs(newSize.x);
                newSize.y = Mathf.Abs(newSize.y);
                newSize = newSize * 0.5f;
                newSize.z = 50.0f;

                selectionRectangle.position = newCenter;
                selectionRectangle.localScale = newSize;
                yield return null;
            }

            // add to undo stack before deactivating
            selectionRectangle.gameObject.GetComponent<MarqueeSelect>().CreateMarqueeUndoAction();

            selectionRectangle.gameObject.SetActive(false);

            foreach (var i in mouseObjects)
            {
                i.DeHighlight();
            }
            mouseObjects.Clear();
        }

        public void SetActive(MouseOver m)
        {

            activeObjects.Add(m);
        }
        public void SetUnActive(MouseOver m)
        {
            if (activeObjects.Contains(m))
            {
                activeObjects.Remove(m);
            }
        }
    }
}
