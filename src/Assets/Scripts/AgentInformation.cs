/*
 * Keeps the UI objects that stand for one agent: its renderer, its entry in the list of all
 * agents, an optional custom group entry and one entry per task, keyed by task name. These can be
 * recolored together and shown or hidden one list at a time. The constructor sets only the
 * renderer and the task map, so allAgentListText must be assigned before SetMaterials or the
 * all-agent show and hide calls are used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class AgentInformation
{
    //The different visualizations of the agent.
    public Renderer renderer;
    public GameObject allAgentListText;
    public GameObject group;
    public Dictionary<string, GameObject> taskTexts;
    public AgentInformation(Renderer _renderer)
    {
        taskTexts = new Dictionary<string, GameObject>();
        renderer = _renderer;
    }

    public void SetMaterials(Material material, Color textColor, Color textBackground)
    {
        renderer.material = material;
        allAgentListText.GetComponentInChildren<Text>().color = textColor;
        allAgentListText.GetComponentInChildren<Image>().color = textBackground;
        // The custom group entry is optional; Unity's bool conversion skips it when it is
        // unassigned or destroyed.
        if (group)
        {
            group.GetComponentInChildren<Text>().color = textColor;
            group.GetComponentInChildren<Image>().color = textBackground;
        }

        foreach (KeyValuePair<string, GameObject> text in taskTexts)
        {
            text.Value.GetComponentInChildren<Text>().color = textColor;
            text.Value.GetComponentInChildren<Image>().color = textBackground;
        }
    }

    public void HideAllAgentList()
    {
        allAgentListText.SetActive(false);
    }
    public void ShowAllAgentList()
    {
        allAgentListText.SetActive(true);
    }

    public void HideCustomGroupList()
    {
        group.SetActive(false);
    }
    public void ShowCustomGroupList()
    {
        group.SetActive(true);
    }
    public void HideTaskList(string taskName)
    {
        if (taskTexts.ContainsKey(taskName))
        {
            taskTexts[taskName].SetActive(false);
        }
    }

    public void ShowTaskList(string taskName)
    {
        if (taskTexts.ContainsKey(taskName))
        {
            taskTexts[taskName].SetActive(true);
        }
    }

    /// <summary>
    /// Dictionary.Add throws on a task name that is already present, so each task keeps at most one
    /// entry for this agent.
    /// </summary>
    public void AddToTaskGroup(string taskName, GameObject text)
    {
        taskTexts.Add(taskName, text);
    }

    public void RemoveFromTask(string taskName)
    {
        // Unknown task names are ignored here, as they are in HideTaskList and ShowTaskList.
        if (taskTexts.ContainsKey(taskName))
        {
            GameObject.Destroy(taskTexts[taskName]);
            taskTexts.Remove(taskName);
        }
    }
}
