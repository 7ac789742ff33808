/*
 * Central singleton for agent selection and menu lists. It holds per-agent AgentInformation
 * indexed by agent id, the selected ids, one custom group and per-task sets. It also switches path
 * line renderers on and off together with matching flags in data.agentViewPath. Awake sizes
 * containers to AgentSpawn.spawnCount, and Start sorts the JPSComponent objects by CompID so
 * entities[id] matches agent id. AddAgent must fill an id before any select or list call touches
 * it, and task groups are created lazily on first use.
 */
using System.Collections.Generic;
using System;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.UI;

public class AgentToRenderers : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake only; later instances leave it and their own collections unset.
    /// </summary>
    public static AgentToRenderers Instance;

    public Material droneMat;
    public Material highlightMat;
    public Color hightlightTextBackgroundColor = new Color(0.3f, 0.3f, 0.3f, 0.4f);

    public GameObject menuAgent;
    public GameObject agentsByJobList;
    public GameObject customList;
    public GameObject taskGroup;

    public JPSDataSO data;
    public HashSet<int> selectedAgents;
    public HashSet<int> groupedAgents;
    public AgentInformation[] agentInformation;
    private List<string> tasks;
    private Dictionary<string, HashSet<int>> taskSets;

    private List<GameObject> taskGroups;
    private Dictionary<string, IndividualAgentTaskList> taskLists;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            selectedAgents = new HashSet<int>();
            groupedAgents = new HashSet<int>();
            agentInformation = new AgentInformation[AgentSpawn.spawnCount];
            tasks = new List<string>();
            taskSets = new Dictionary<string, HashSet<int>>();
            taskGroups = new List<GameObject>();
            taskLists = new Dictionary<string, IndividualAgentTaskList>();
        }
    }

    // Start is called before the first frame update
    private JPSComponent[] entities;
    private void Start()
    {
        // After sorting, entities[id] is that agent's component only if CompIDs run 0..n-1 without
        // gaps.
        entities = FindObjectsOfType<JPSComponent>();

        Array.Sort(entities, delegate (JPSComponent x, JPSComponent y) {
            // returns comparison of x and y 
            return x.CompID.CompareTo(y.CompID);
        });
    }

    public void AddAgent(Renderer renderer, int agentId)
    {
        agentInformation[agentId] = new AgentInformation(renderer);

        // The new entry takes the header's sibling index, pushing the header down, so agent
        // entries appear above it in the order added; each starts hidden.
        int index = agentsByJobList.transform.GetSiblingIndex();
        var go = Instantiate(menuAgent);
        go.transform.SetParent(agentsByJobList.transform.parent);
        go.transform.SetSiblingIndex(index);

        go.GetComponent<MenuAgentSelect>().agentId = agentId;
        go.GetComponentInChildren<Text>().text = agentId.ToString();
        agentInformation[agentId].allAgentListText = go;
        go.SetActive(false);
    }

    public Renderer GetAgentRenderer(int agentId)
    {
        return agentInformation[agentId].renderer;
    }

    public void SelectAgent(int agentId)
    {
        // HashSet.Add returns false for an already-selected id, so it is not highlighted again,
        // but its path is still shown.
        if (selectedAgents.Add(agentId))
        {
            HighlightAgent(agentId);
        }

        ShowSelectedAgentViewPath(agentId);
    }

    public void DeselectAgents()
    {
        // Restores the normal material and text colors for every selected agent, then applies the
        // global path setting.
        foreach (int id in selectedAgents)
        {
            agentInformation[id].SetMaterials(droneMat, Color.black, Color.clear);
        }

        selectedAgents.Clear();
        ShowHideAllViewPaths();
    }

    private void HighlightAgent(int agentId)
    {
        agentInformation[agentId].SetMaterials(highlightMat, Color.white, hightlightTextBackgroundColor);
    }

    // group candidates from the custom group
    public void GroupAgents()
    {
        // The old group's menu entries are destroyed first; the new group is a copy of the
        // selection, so later selection changes leave it alone.
        if(groupedAgents.Count > 0)
        {
            EmptyGroup();
        }
        groupedAgents = new HashSet<int>(selectedAgents);
        CreateGroup();
    }

    // create group by instantiating text prefabs
    public void CreateGroup()
    {
        foreach(int id in groupedAgents)
        {
            var go = Instantiate(menuAgent);
            go.transform.SetParent(agentsByJobList.transform.parent);

            // Entries go to the end of the list, and their visibility follows the shared
            // CustomGroupList.visible flag.
            go.transform.SetAsLastSibling();
            go.GetComponent<MenuAgentSelect>().agentId = id;
            go.GetComponentInChildren<Text>().text = id.ToString();
            go.SetActive(CustomGroupList.visible);

            agentInformation[id].group = go;

            go.GetComponentInChildren<Text>().color = Color.white;
            go.GetComponentInChildren<Image>().color = hightlightTextBackgroundColor;
        }
    }

    // destry group if group is to be removed
    public void EmptyGroup()
    {
        foreach (int id in groupedAgents)
        {
            Destroy(agentInformation[id].group);
        }
    }

    public void ShowAllAgentList()
    {
        foreach (AgentInformation ai in agentInformation)
        {
            ai.ShowAllAgentList();
        }
    }

    public void HideAllAgentList()
    {
        foreach (AgentInformation ai in agentInformation)
        {
            ai.HideAllAgentList();
        }
    }

    public void ShowTaskGroup(string taskName)
    {
        // The taskSets indexer throws KeyNotFoundException for a task never passed to
        // AddAgentToTaskGroup.
        foreach(int id in taskSets[taskName])
        {
            agentInformation[id].ShowTaskList(taskName);
        }
    }

    public void HideTaskGroup(string taskName)
    {
        foreach (int id in taskSets[taskName])
        {
            agentInformation[id].HideTaskList(taskName);
        }
    }

    public void ShowCustomGroupList()
    {
        foreach(int id in groupedAgents)
        {
            agentInformation[id].ShowCustomGroupList();
        }
    }

    public void HideCustomGroupList()
    {
        foreach (int id in groupedAgents)
        {
            agentInformation[id].HideCustomGroupList();
        }
    }

    public void ShowTaskGroups()
    {
        foreach (GameObject go in taskGroups)
        {
            go.SetActive(true);
        }

        // Group headers are always toggled, but member entries are shown only for tasks whose own
        // list is expanded.
        foreach(string task in tasks)
        {
            if(taskLists[task].visible)
            {
                foreach (int id in taskSets[task])
                {
                    agentInformation[id].ShowTaskList(task);
                }
            }
        }
    }

    public void HideTaskGroups()
    {
        foreach (GameObject go in taskGroups)
        {
            go.SetActive(false);
        }

        foreach (string task in tasks)
        {
            if (taskLists[task].visible)
            {
                foreach (int id in taskSets[task])
                {
                    agentInformation[id].HideTaskList(task);
                }
            }
        }
    }

    public void SelectAllAgents()
    {
        HideAllViewPath();

        // The existing selection is not cleared; already-selected agents keep their highlight and
        // just get their paths shown.
        for(int id = 0; id < agentInformation.Length; id++)
        {
            SelectAgent(id);
        }
    }

    public void SelectCustomGroup()
    {
        // DeselectAgents restores the global path view, and HideAllViewPath then clears it, so
        // only the new group's paths show.
        DeselectAgents();
        HideAllViewPath();

        foreach (int id in groupedAgents)
        {
            SelectAgent(id);
        }
    }

    public void SelectTaskGroup(string taskName)
    {
        DeselectAgents();
        HideAllViewPath();

        foreach (int id in taskSets[taskName])
        {
            SelectAgent(id);
        }
    }

    public void HideAllViewPath()
    {
        // Line renderers and data.agentViewPath flags are kept in step.
        foreach(JPSComponent e in entities)
        {
            e.lr.enabled = false;
        }

        for (int id = 0; id < data.agentViewPath.Length; id++)
        {
            data.agentViewPath[id] = false;
        }
    }

    private void ShowSelectedAgentViewPath(int agentId)
    {
        entities[agentId].lr.enabled = true;
        data.agentViewPath[agentId] = true;
    }

    public void ShowHideAllViewPaths()
    {
        foreach (JPSComponent e in entities)
        {
            e.lr.enabled = data.viewAllAgentPaths;
        }

        for (int id = 0; id < data.agentViewPath.Length; id++)
        {
            data.agentViewPath[id] = data.viewAllAgentPaths;
        }
    }

    private void CreateTaskGroup(string taskName)
    {
        // Each task header is inserted just before customList, so task groups appear above the
        // custom list in creation order.
        int index = customList.transform.GetSiblingIndex();
        var go = Instantiate(taskGroup);
        go.transform.SetParent(customList.transform.parent);
        go.transform.SetSiblingIndex(index);

        go.GetComponentInChildren<IndividualAgentTaskList>().taskName = taskName;
        go.GetComponentInChildren<Text>().text = taskName;
        go.SetActive(AgentJobList.visible);
        tasks.Add(taskName);
        taskGroups.Add(go);
        taskLists[taskName] = go.GetComponentInChildren<IndividualAgentTaskList>();

        CreateAgentTaskText(taskName);
    }

    private void CreateAgentTaskText(string taskName)
    {
        // One hidden entry is made for every agent, not just members; membership later only
        // toggles visibility. Already-selected agents get highlight colors.
        for (int agentId = 0; agentId < agentInformation.Length; agentId++)
        {
            var go = Instantiate(menuAgent);
            go.transform.SetParent(agentsByJobList.transform.parent);

            go.transform.SetSiblingIndex(customList.transform.GetSiblingIndex());
            go.GetComponent<MenuAgentSelect>().agentId = agentId;
            go.GetComponentInChildren<Text>().text = agentId.ToString();
            go.SetActive(false);

            agentInformation[agentId].taskTexts[taskName] = go;

            if (selectedAgents.Contains(agentId))
            {
                go.GetComponentInChildren<Text>().color = Color.white;
                go.GetComponentInChildren<Image>().color = hightlightTextBackgroundColor;
            }
        }
    }

    public void AddAgentToTaskGroup(string taskName, int agentId)
    {
        if(!taskSets.ContainsKey(taskName))
        {
            taskSets.Add(taskName, new HashSet<int>());
            CreateTaskGroup(taskName);
        }

        taskSets[taskName].Add(agentId);

        // An entry shows only if both its task list is expanded and the overall job list is
        // visible.
        bool show = taskLists[taskName].visible && AgentJobList.visible;
        agentInformation[agentId].taskTexts[taskName].SetActive(show);
    }

    public void RemoveAgentFromTaskGroup(string taskName, int agentId)
    {
        // Unknown task names are ignored.
        if(taskSets.ContainsKey(taskName))
        {
            taskSets[taskName].Remove(agentId);
            agentInformation[agentId].taskTexts[taskName].SetActive(false);
        }
    }

    private void OnDestroy()
    {
        selectedAgents.Clear();
        groupedAgents.Clear();
        tasks.Clear();
        taskGroups.Clear();
        taskLists.Clear();
        taskSets.Clear();
    }
}
