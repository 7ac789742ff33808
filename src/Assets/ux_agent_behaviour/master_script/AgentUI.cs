/*
 * Four button behaviours for the side-menu lists; each registers a click listener in Start and
 * forwards to the AgentToRenderers singleton. The three list toggles flip a visible flag, ask the
 * singleton to show or hide the matching menu entries, and swap the button sprite. Their
 * SelectList methods select the whole list. MenuAgentSelect sits on each per-agent entry and makes
 * that agent the only selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class AllAgentList : MonoBehaviour
{
    private Button buttonComponent;
    private Image imageComponent;
    public Sprite open, close;
    private AgentToRenderers agentRenderer;
    /// <summary>
    /// Per-instance flag, reset to collapsed in Start.
    /// </summary>
    private bool visible = false;

    void Start()
    {
        imageComponent = this.gameObject.GetComponent<Image>();
        buttonComponent = this.gameObject.GetComponent<Button>();
        buttonComponent.onClick.AddListener(ShowHideList);
        agentRenderer = AgentToRenderers.Instance;
        visible = false;
    }

    private void ShowHideList()
    {
        if (visible)
        {
            agentRenderer.HideAllAgentList();
            visible = false;
            // Shows the close sprite while the list is collapsed and the open sprite while
            // expanded.
            imageComponent.GetComponent<Image>().sprite = close;
        }
        else
        {
            agentRenderer.ShowAllAgentList();
            visible = true;
            imageComponent.GetComponent<Image>().sprite = open;
        }
    }

    public void SelectList()
    {
        agentRenderer.SelectAllAgents();
    }
}

public class CustomGroupList : MonoBehaviour
{
    private Button buttonComponent;
    private Image imageComponent;
    public Sprite open, close;
    private AgentToRenderers agentRenderer;

    /// <summary>
    /// Static so AgentToRenderers.CreateGroup can read it when creating group entries; all
    /// instances share it.
    /// </summary>
    public static bool visible = false;

    void Start()
    {
        imageComponent = this.gameObject.GetComponent<Image>();
        buttonComponent = this.gameObject.GetComponent<Button>();
        buttonComponent.onClick.AddListener(ShowHideList);
        agentRenderer = AgentToRenderers.Instance;
        visible = false;
    }

    private void ShowHideList()
    {
        if (visible)
        {
            agentRenderer.HideCustomGroupList();
            visible = false;
            imageComponent.GetComponent<Image>().sprite = close;
        }
        else
        {
            agentRenderer.ShowCustomGroupList();
            visible = true;
            imageComponent.GetComponent<Image>().sprite = open;
        }
    }

    public void SelectList()
    {
        agentRenderer.SelectCustomGroup();
    }
}

public class IndividualAgentTaskList : MonoBehaviour
{
    private Button buttonComponent;
    private Image imageComponent;
    public Sprite open, close;
    private AgentToRenderers agentRenderer;

    public string taskName;
    /// <summary>
    /// AgentToRenderers reads this to decide whether members' entries show. It starts false, so new
    /// task lists open collapsed, and Start does not reset it.
    /// </summary>
    public bool visible = false;

    void Start()
    {
        imageComponent = this.gameObject.GetComponent<Image>();
        buttonComponent = this.gameObject.GetComponent<Button>();
        buttonComponent.onClick.AddListener(ShowHideList);
        agentRenderer = AgentToRenderers.Instance;
    }

    private void ShowHideList()
    {
        if (visible)
        {
            agentRenderer.HideTaskGroup(taskName);
            visible = false;
            imageComponent.GetComponent<Image>().sprite = close;
        }
        else
        {
            agentRenderer.ShowTaskGroup(taskName);
            visible = true;
            imageComponent.GetComponent<Image>().sprite = open;
        }
    }

    public void SelectList()
    {
        agentRenderer.SelectTaskGroup(taskName);
    }
}

public class MenuAgentSelect : MonoBehaviour
{
    public int agentId;

    private Button buttonComponent;
    private AgentToRenderers agentRenderer;

    void Start()
    {
        buttonComponent = this.gameObject.GetComponent<Button>();
        buttonComponent.onClick.AddListener(OnAgentClick);
        agentRenderer = AgentToRenderers.Instance;
    }

    private void OnAgentClick()
    {
        // Deselecting restores the global path view, hiding clears it, and selecting then shows
        // only this agent's path.
        agentRenderer.DeselectAgents();
        agentRenderer.HideAllViewPath();
        agentRenderer.SelectAgent(agentId);
    }
}
