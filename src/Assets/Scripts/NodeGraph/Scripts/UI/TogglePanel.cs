using UnityEngine;

public class TogglePanel : MonoBehaviour
{

    public GameObject panelToToggle;
    public bool isActive = false;

    // Start is called before the first frame update
    private void Start()
    {
       
    }

    public void ToggleSelectedPanel()
    {
        // isActive is read back from activeSelf after toggling, so it always mirrors the panel.
        panelToToggle.SetActive(!panelToToggle.activeSelf);
        isActive = panelToToggle.activeSelf;
    }

    public void TogglePanle(bool status)
    {
        panelToToggle.SetActive(status);
        isActive = status;
    }

    // Update is called once per frame
    private void Update()
    {
        
    }
}
