/*
 * Shows a short-lived status text on this object's Text component and hides the object again about
 * three seconds later; each new message restarts that countdown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GlobalStatusUpdate : MonoBehaviour
{
        // Start is called before the first frame update
        void Start()
        {

        }

        public void SetMessage(string message) {
                gameObject.GetComponent<Text>().text = message;
                gameObject.SetActive(true);
                // Earlier fades are stopped so a new message gets its full three seconds instead
                // of being hidden by an older timer; the object is activated first because Unity
                // cannot start a coroutine on an inactive object.
                StopAllCoroutines();
                StartCoroutine(FadeMessage());
        }

        private IEnumerator FadeMessage() {
                for (int i = 0; i < 3; i++)
                {
                        yield return new WaitForSeconds(1);
                }
                this.gameObject.SetActive(false);
                yield return null;
        }

        // Update is called once per frame
        void Update()
        {
        
        }
}
