/*
 * Turns its button into a toggle that shows or hides the task groups through the AgentToRenderers
 * instance, and swaps the button sprite between open and close to match.
 */
using UnityEngine;
using UnityEngine.UI;
public class AgentJobList : MonoBehaviour
{
    Button buttonComponent;
    /// <summary>
    /// This is static, so every instance shares one visibility flag, and each Start resets it to
    /// hidden.
    /// </summary>
    public static bool visible;
    Image imageComponent;
    public Sprite open;
    public Sprite close;
    AgentToRenderers agentRenderer;
    void Start()
    {
        imageComponent = gameObject.GetComponent<Image>();
        buttonComponent = gameObject.GetComponent<Button>();
        buttonComponent.onClick.AddListener(ShowHideList);
        agentRenderer = AgentToRenderers.Instance;
        visible = false;
    }
    public void ShowHideList()
    {
        if (visible)
        {
            agentRenderer.HideTaskGroups();
            visible = false;
            imageComponent.GetComponent<Image>().sprite = close;
        }
        else
        {
            agentRenderer.ShowTaskGroups();
            visible = true;
            imageComponent.GetComponent<Image>().sprite = open;
        }
    }
}
