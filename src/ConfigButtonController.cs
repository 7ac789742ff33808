using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ConfigButtonController : MonoBehaviour
{
    //A dictionary of ConfigButton GameObjects and their names

    public Dictionary<string, GameObject> dicConfigButtons;

    //Need to reference the showing panel here so that any buttons added can populate it automatically.
    public GameObject loadContentPanel;
    public GameObject configButtonPrefab;

    private JsonController controller;
    private string configNameToLoad = "";

    private int previousConfigCount = 0;

    // Start is called before the first frame update
    void Start()
    {
        //This dictionary tracks the ConfigButtons created and allows us to easily manage their destory/deletion    
        dicConfigButtons = new Dictionary<string, GameObject>();
        controller = FindObjectOfType<JsonController>();
        //Fill dictionary with already exists JSON files in <ProjectDir>/JSON/Configs
        GenerateConfigList();
    }

    public void GenerateConfigList()
    //Read JSON files in <ProjectDir>/JSON/Configs and add a ConfigButton for these objects.
    {
        //Edit the following to be the desired path to a config
        string jpath = Application.dataPath + "/JSON/Configs";

        if (Directory.Exists(jpath))
        {
            var newnames = Directory.GetFiles(jpath);
            // Unity .meta files are dropped. Sorting by full path creates the buttons in file-name
            // order.
            var orderedList = newnames.Where(s => s.Contains(".meta") == false && s.EndsWith(".json")).OrderBy(s => s).ToList();
            foreach (string name in orderedList) //Creates a button for each config whose name is not yet in the dictionary
            {
                string extractedName = ExtractConfigName(name);
                // Only names not seen yet get a button, so repeated calls never duplicate buttons.
                if(!dicConfigButtons.Keys.Contains(extractedName))
                {
                    GameObject configGameObj = CreateConfigButtonGameObject(extractedName);
                    dicConfigButtons.Add(extractedName, configGameObj);
                }
                                                                   
            }
        }
    }

    public string ExtractConfigName(string name)
    {
        int startOfConfigName = name.LastIndexOf(Path.DirectorySeparatorChar);
        int endofFileName = name.IndexOf(".json");

        // For ".../Configs/demo.json" with the last separator at 20 and ".json" at 25, length is
        // 25 - 1 - 20 = 4, giving "demo". The first ".json" in the path is the one used.
        int lengthOfFileName = endofFileName - 1 - startOfConfigName;

        return name.Substring(startOfConfigName + 1, lengthOfFileName);
    }

    public GameObject CreateConfigButtonGameObject(string name)
    {
        Debug.Log("Creating Config Button for " + name);
        GameObject configButton = Instantiate(configButtonPrefab, loadContentPanel.transform);
        configButton.GetComponentInChildren<Text>().text = name;
        configButton.name = "btn" + name + "Config";

        return configButton;
    }

    /// <summary>
    /// On first enable this runs before Start, while the dictionary is still null. The list is then
    /// built by Start.
    /// </summary>
    private void OnEnable()
    {
        UpdateConfigList();
    }

    public void UpdateConfigList()
    {
        if (dicConfigButtons != null)
        {
            Debug.Log("Enabled");
            GenerateConfigList(); //fill dictionary with already exists JSON files in <ProjectDir>/JSON/Configs
        }
    }

    private void OnDisable()
    {
        // Buttons are destroyed and forgotten here, so the next enable rebuilds them from the
        // files on disk.
        DestroyConfigButtons();
    }

    private void DestroyConfigButtons()
    {
        foreach (KeyValuePair<string, GameObject> config in dicConfigButtons)
        {
            Destroy(config.Value);
        }
        dicConfigButtons.Clear();
    }

    public void LoadConfig()
    {
        // Loads whatever name SetConfigToLoad stored last. The name is empty until it is called.
        controller.LoadConfig(configNameToLoad);
        // The undo history is cleared after a load.
        controller.gameObject.GetComponent<UndoController>().ClearUndoList();
        // GameObject.Find only finds active objects, so pnlLoad must be active when this runs.
        GameObject.Find("pnlLoad").SetActive(false);
    }

    public void SetConfigToLoad(string name)
    {
        configNameToLoad = name;
    }


    // Update is called once per frame
    void Update()
    {

    }
}
