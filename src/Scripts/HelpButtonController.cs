using System.Collections.Generic;
using UnityEngine;

public class HelpButtonController : MonoBehaviour
{
        public List<GameObject> helpButtons;
        // Start is called before the first frame update
        void Start()
        {

        }

        /// <summary>
        /// Closes every help panel except the caller's, so at most that one stays open. Each entry
        /// needs a TogglePanel component.
        /// </summary>
        public void DisableHelpMenus(GameObject caller)
        {
                foreach(GameObject button in helpButtons)
                {
                        if(button != caller)
                        {
                                button.GetComponent<TogglePanel>().TogglePanle(false);
                        }
                }
        }

        // Update is called once per frame
        void Update()
        {
        
        }
}
